/*
 * Popup with a text box. SetValues fills in the default text and the length limit, and OK passes
 * the box's current text to onTextEntered, if set, before the base OK handling runs.
 */
using System;
using UnityEngine;

namespace ZenriRo
{
    public class InputTextPopupWindow : PopupWindow
    {
        public dfTextbox inputText;

        public Action<string> onTextEntered;

        protected override void OnOkButtonMouseDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            if (onTextEntered != null)
            {
                onTextEntered(inputText.Text);
            }

            base.OnOkButtonMouseDown(control, mouseEvent);
        }

        public void SetValues(string defaultInput, int maxLength)
        {
            inputText.Text = defaultInput;
            inputText.MaxLength = maxLength;
        }
    }
}

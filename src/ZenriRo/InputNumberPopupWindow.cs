/*
 * Popup for picking an integer with next and previous buttons. SetValues sets the start value,
 * range and step. Each button press moves the value by the step and clamps it to the range. OK
 * passes the current value to onNumberEntered before the base OK handling runs.
 */
using UnityEngine;
using System;

namespace ZenriRo
{
    public class InputNumberPopupWindow : PopupWindow
    {
        public dfLabel numberLabel;

        public dfButton nextValueButton;
        public dfButton prevValueButton;

        public Action<int> onNumberEntered;

		private int _numberEntered;
		private int _minVal;
		/// <summary>
		/// Until SetValues is called, _minVal is 0 and _maxVal is 1, so the buttons keep the value
		/// within 0 to 1.
		/// </summary>
		private int _maxVal = 1;
		private int _step = 1;

        protected override void OnOkButtonMouseDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            if (onNumberEntered != null)
            {
                onNumberEntered(_numberEntered);
            }

            base.OnOkButtonMouseDown(control, mouseEvent);
        }

        protected override void SubscribeToEvents()
        {
            nextValueButton.MouseDown += OnNextValueMouseDown;
            prevValueButton.MouseDown += OnPrevValueMouseDown;

            base.SubscribeToEvents();
        }

        protected override void UnSubscribeFromEvents()
        {
            nextValueButton.MouseDown -= OnNextValueMouseDown;
            prevValueButton.MouseDown -= OnPrevValueMouseDown;

            base.UnSubscribeFromEvents();
        }
        
        private void OnPrevValueMouseDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            _numberEntered -= _step;
            // Example: with min 1, step 3 and value 2, the value drops to -1 and is clamped to 1.
            if (_numberEntered < _minVal)
			{
                _numberEntered = _minVal;
			}

            numberLabel.Text = "" + _numberEntered;
        }

        private void OnNextValueMouseDown(dfControl control, dfMouseEventArgs mouseEvent)
        {
            _numberEntered += _step;
            if (_numberEntered > _maxVal)
			{
                _numberEntered = _maxVal;
			}

            numberLabel.Text = "" + _numberEntered;
        }

        public void SetValues(int defaultValue, int minVal, int maxVal, int step)
        {
            // The default is shown as given and is brought into range only by the next button
            // press.
            _numberEntered = defaultValue;
            numberLabel.Text = "" + _numberEntered;

			_minVal = minVal;
			_maxVal = maxVal;
			_step = step;

			// A zero or negative step becomes 1, so each press still moves the value.
			if (step <= 0)
			{
				_step = 1;
			}
        }
    }
}

/*
 * A GUI effect that shows a colored text message. SetText sets the label and the fade tween's
 * length before the base Start plays the effect.
 */
using UnityEngine;

namespace ZenriRo
{
	public class TextGUIFX : BaseGUIFX
	{
		
		public dfLabel messageLabel;
		public dfTweenFloat fadeOutTween;


		public void SetText(string text, Color color, float length)
		{
			messageLabel.Text = text; 
			messageLabel.Color = color; 
			fadeOutTween.Length = length; 
		}

		protected override void Start()
		{
			base.Start();
		}
		
		
	}
}

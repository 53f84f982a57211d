using UnityEngine;
using System;

namespace ZenriRo
{
	/// <summary>
	/// A base window with optional ok and cancel; either button fires its callback and then closes.
	/// </summary>
	public class PopupWindow : MonoBehaviour 
	{

		public dfControl windowRoot;
		public dfLabel	 messageLabel;
		public dfButton	 okButton;
		public dfButton	 nokButton;
		
		public Action okButtonClick;
		public Action nokButtonClick;
		
		//-------------------------------------------------------------------
		// Unity mehtods
		//-------------------------------------------------------------------
		
		/// <summary>
		/// Start this instance.
		/// </summary>
		protected virtual void Start()
		{
			SubscribeToEvents();		
		}
		
		/// <summary>
		/// Raises the destroy event.
		/// </summary>
		protected virtual void OnDestroy()
		{
			UnSubscribeFromEvents();	
		}
		
		/// <summary>
		/// Sets the text.
		/// </summary>
		/// <param name="text">Text.</param>
		public void SetText(string text)
		{
			if (messageLabel != null)
			{
				messageLabel.Text = text;
			}
		}
		
		//-------------------------------------------------------------------
		// Events
		//-------------------------------------------------------------------
		protected virtual void SubscribeToEvents()
		{
			if (okButton != null)
			{
				okButton.MouseDown += OnOkButtonMouseDown;
			}
			
			if (nokButton != null)
			{
				nokButton.MouseDown += OnNokButtonMouseDown;
			}	
		}
		
		protected virtual void UnSubscribeFromEvents()
		{
			if (okButton != null)
			{
				okButton.MouseDown -= OnOkButtonMouseDown;
			}
			
			if (nokButton != null)
			{
				nokButton.MouseDown -= OnNokButtonMouseDown;
			}	
		}
		
		//-------------------------------------------------------------------
		// GUI callbacks
		//-------------------------------------------------------------------
		/// <summary>
		/// Raises the nok button mouse down event.
		/// </summary>
		/// <param name="control">Control.</param>
		/// <param name="mouseEvent">Mouse event.</param>
		protected virtual void OnNokButtonMouseDown(dfControl control, dfMouseEventArgs mouseEvent)
		{
			if (nokButtonClick != null)
			{
				// The callback runs before Close, so it can still read the window's state.
				nokButtonClick();
			}
			
			this.Close();
		}
		
		/// <summary>
		/// Raises the ok button mouse down event.
		/// </summary>
		/// <param name="control">Control.</param>
		/// <param name="mouseEvent">Mouse event.</param>
		protected virtual void OnOkButtonMouseDown(dfControl control, dfMouseEventArgs mouseEvent)
		{
			if (okButtonClick != null)
			{
				okButtonClick();
			}

			this.Close();
		}
		
		//-------------------------------------------------------------------
		// Another own methods
		//-------------------------------------------------------------------
		/// <summary>
		/// Hide this instance.
		/// </summary>
		public virtual void Hide()
		{
			if (windowRoot != null)
			{
				windowRoot.IsVisible = false;
			}	
		}
		
		/// <summary>
		/// Show this instance.
		/// </summary>
		public virtual void Show()
		{
			if (windowRoot != null)
			{
				// Toggling off then on makes the visibility change fire even when the window is
				// already visible.
				windowRoot.IsVisible = false;
				windowRoot.IsVisible = true;
			}	
		}
		
		public virtual void Close()
		{
			if (windowRoot != null)
			{
				// Destroys windowRoot's object; if that is not this object, this component lives
				// on.
				Destroy(windowRoot.gameObject);
			}
	    }
	}
}

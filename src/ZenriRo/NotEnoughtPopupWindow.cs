/*
 * Popup with a buy button and a watch-ads button. The subscription hooks wire their mouse-down
 * handlers alongside the base window's, and each handler invokes its optional callback before
 * closing the window.
 */
using UnityEngine;

namespace ZenriRo {
	public class NotEnoughtPopupWindow : PopupWindow {
		public dfButton buyButton;
		public dfButton adsButton;

		public System.Action onWatchAds;
		public System.Action onBuy;

		protected override void SubscribeToEvents()
		{
			buyButton.MouseDown += OnBuyButtonMouseDown;
			adsButton.MouseDown += OnAdsButtonMouseDown;
			
			
			// The base hooks run after the buttons are wired, and unsubscribing keeps the same
			// order.
			base.SubscribeToEvents ();
		}
		
		protected override void UnSubscribeFromEvents()
		{
			buyButton.MouseDown -= OnBuyButtonMouseDown;
			adsButton.MouseDown -= OnAdsButtonMouseDown;
			
			base.UnSubscribeFromEvents ();
		}

		void OnAdsButtonMouseDown(dfControl control, dfMouseEventArgs mouseEvent){
			if (onWatchAds != null) {
				onWatchAds();
			}
			Close ();
		}

		void OnBuyButtonMouseDown(dfControl control, dfMouseEventArgs mouseEvent){
			if (onBuy != null) {
				onBuy();
			}
			Close ();
		}
	}
}

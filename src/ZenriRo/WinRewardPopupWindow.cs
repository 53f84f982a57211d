/*
 * Reward popup with two states. The roulette panel shows on start, and ShowItem fills in the icon,
 * name and +amount, then switches to the flash panel.
 */
using UnityEngine;

namespace ZenriRo {
	public class WinRewardPopupWindow : PopupWindow {
		public dfPanel roulettePanel;
		public dfPanel flashPanel;
		public dfLabel amountLabel;
		public dfLabel nameLabel;
		public dfTextureSprite itemSprite;

		protected override void Start () {
			// The roulette state is set before the base window's own start logic runs.
			ShowRoulette ();
			base.Start ();
		
		}

		public void ShowRoulette(){
			roulettePanel.IsVisible = true;
			flashPanel.IsVisible = false;
		}

		public void ShowItem(string name, int amount, Texture2D icon){
			itemSprite.Texture = icon;
			nameLabel.Text = name;
			amountLabel.Text = "+" + amount;
			
			roulettePanel.IsVisible = false;
			flashPanel.IsVisible = true;
		}
	}
}

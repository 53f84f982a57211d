/*
 * Runs the bank screen, which lists in-app purchase packs under an Energy tab and a Coins tab.
 * Showing it loads and binds GameUI/BankUI, closes the last waiting popup and fills the list for
 * Energy, and switching tabs refills the list for the chosen tab. Each fill disables the tab
 * strip, asks IAPController for that tab's packs and rebuilds the list when they arrive. Clicking
 * a pack shows a waiting popup and starts a purchase by the pack's ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZenriRo;
using SmartBinder.Unity;
using SmartBinder.Unity.DFGUI;


namespace ZenriRo.MPShooter
{
	public class BankUIViewController : UIViewController
	{
		/// <summary>
		/// Member order must match the tab strip: tab indices are cast straight to this enum, so
		/// Energy is tab 0 and Coins is tab 1.
		/// </summary>
		public enum BankTabs
		{
			Energy,
			Coins
		}
		
		BankTabs _selectedTab;
		
		#region Init
		public override string GetViewObjectName ()
		{
			return "NewScene_UIRoot";
		}

		public override void Show(Action onUIShowed)
		{
			LoadUIPrefab("GameUI/BankUI");
			if (_uiInstance != null)
			{
				MakeUIVisible( true );//show is show -> not only bind, but make visible
				BindTo( _uiInstance );
				Started();
				if (onUIShowed != null)
				{
					onUIShowed();
				}
			}
		}
		
		private void Started()
		{
        	PopUps.CloseLastWaitingPopup();
			_selectedTab = BankTabs.Energy; // the strip shows Energy: list its packs, not the last visit's tab
			_bankTabStrip.SelectedIndex = (int)BankTabs.Energy;
			FillBankList();
		}
		#endregion


		#region BinderMessageHandlers
		#region Locals
		[BindGetComponent( typeof( dfTabstrip ), "BankTabstrip" ) ]
		dfTabstrip _bankTabStrip;

		[BindGetComponent( typeof( BasicListController ), "BankScrollPanel" ) ]
		BasicListController _bankListController;
		#endregion
		#endregion


		#region UIControlsEvents

		[ BindToControlMouseDown( "BackButton" ) ]
		void BackButtonDown( dfControl control, dfMouseEventArgs mouseEvent )
		{
			ProjectAnalytics.UsedButton("Bank", "BackButton");
			Env.gui.CloseAllUIWindows();
			Env.gui.mainUI.Show();
		}

		[BindToComponentEvent( "SelectedIndexChanged",  typeof( dfTabstrip ), "BankTabstrip" )]
    	void OnTabStripIndexChanged( dfControl control, int index )
		{
			_selectedTab = (BankTabs) index;
			FillBankList();
		}

		private void EnableTabs(bool isEnable)
		{
			_bankTabStrip.IsEnabled = isEnable;
		}

		[BindToComponentEvent( "onElementClicked",  typeof( BasicListController ), "BankScrollPanel" )]
		void OnElementClicked( int index, BaseListElement element)
		{
			PopUps.ShowWaitingPopup( dfLanguageManager.Localize("Processing") );
			IAPController.BuyItem(  ( (BankListElement)element ).itemId);
		}
		#endregion
		
		
		#region UtilityMethods

		private void FillBankList()
		{
			// The tabs stay disabled until the packs arrive, so the user can't switch tabs while a
			// request is pending.
			EnableTabs(false);
			switch (_selectedTab)
			{
				case BankTabs.Energy:
					IAPController.GetEnergyIAPs( ( List<IAPEntry> iaps ) =>
					{
						FillBankListOption(iaps, "energy_48");
						EnableTabs(true);
					}, (string text) =>
					{
						PopUps.ShowInfoPopup( text );
					} );
					break;
				case BankTabs.Coins:
					IAPController.GetCoinsIAPs( ( List<IAPEntry> iaps ) =>
					{
						FillBankListOption(iaps, "coin_48");
						EnableTabs(true);
					}, (string text) =>
					{
						PopUps.ShowInfoPopup( text );
					} );
					break;
			}
		}

		private void FillBankListOption (List<IAPEntry> iaps, string spriteName)
		{
			// Clearing first means each fill shows only the packs from the latest request.
			_bankListController.ClearList();
			foreach (IAPEntry iap in iaps)
			{
				BankListElement newElement = _bankListController.AddElementToListFromResources( "ListElements/BankListElement" ) as BankListElement;
				if (newElement != null)
				{
					// The amount label begins with a space, followed by the formatted amount and
					// the localized currency name.
					string coins = string.Format(" {0} {1}", UIUtils.GetFormatedStringForBigValues(iap.ingameCurrencyValue), dfLanguageManager.Localize( iap.currencyNameKey ));
					string bonus = string.Format("+{0} {1}", UIUtils.GetFormatedStringForBigValues(iap.bonus), dfLanguageManager.Localize("BONUS"));
					// A pack with a bonus of 0 or less gets an empty bonus label instead of "+0
					// BONUS".
					if (iap.bonus <= 0)
					{
						bonus = string.Empty;
					}
                    newElement.SetValues(coins, bonus, iap.localizedPrice, iap.isHit, spriteName);
					newElement.itemId = iap.iapID;
				}
			}
		}

		#endregion
		
		#region Utils
		private void SelectElementInList(int index)
		{
			_bankListController.SelectElement( index );
		}
		#endregion
	}
}

using UnityEngine;
using System;
using System.Xml.Serialization;
using ZenriRo.MPShooter;

namespace ZenriRo.MPShooter
{
		public static class Env
		{
				public static float serverVersion = 1.0f; // cashed var -- server version
		public static string storePath = "http://app.store";  // app in store url

				//private					
				private static GameConfigs _configs = new GameConfigs ();//cashed var
		public static GameConfigs configs
		{
		get {
			return _configs;
		}
		}
				private static GUIManager _gui = new GUIManager ();//cashed var
		public static GUIManager gui
		{
		get {
			return _gui;
		}
		}
				private static LocalUserData _localUser = new LocalUserData ();//cashed var
		public static LocalUserData localUser
		{
		get {
			return _localUser;
		}
		}
				// functions

				public static void Init ()
				{				
						Init(string.Empty);
				}

				/// <summary>
				/// Call once per run: each call subscribes the IAP and ad handlers again, so a
				/// second call would show every purchase popup twice.
				/// </summary>
				public static void Init (string cfgFilePath)
				{
						_configs.Load (cfgFilePath);
						var userName = SystemInfo.deviceName;
						
						//Step 1: Load local user

						if (!localUser.LocalLoad()) {
								var defaultWeapon = "Pistol_1";
								var defaultBombs = "Bomb";
								
								// set user default energy
								localUser.name = userName;
								localUser.SetEnergy(5);
								localUser.inventory.money.AddSC(1000); // 1000 free coins for start
								
								//give default weapons
								localUser.inventory.AddItem(defaultWeapon, 1, true);
								localUser.inventory.AddItem(defaultBombs, 10, true);

								// auto equip
								localUser.EquipItem (defaultWeapon);
								localUser.EquipItem (defaultBombs);
				
								localUser.LocalSave(); // save default user
				}

				// Runs whether IAP values load or fail, so the main menu is reached either way.
				// ServerLoad's callback loads the scene without checking success.
				System.Action loadUser = () => {
						localUser.ServerLoad (success => {
								//Step      : show main menu
								Application.LoadLevel ("IntermissionUI");
						});
				};

				// Handlers are attached before AdsController and IAPController are initialised.
				IAPController.onItemBuySuccess += localUser.ApplyIAP; // when iap bought success then update user data 
				IAPController.onItemBuySuccess += OnIAPSuccessMsgBox;
				IAPController.onItemBuyFail += OnIAPFailMsgBox;
				IAPController.onAdsCurrencyAddSuccess += localUser.ApplyAdReward; // update user when ad video success
				AdsController.Init();

						Debug.Log ("Trying init IAPController...");
						IAPController.Init (success => {
								Debug.Log ("Unibill initialized: " + success);
								IAPController.LoadIAPValues (loadUser, err => loadUser ());
						}, timeout: 10.0f);
				}

				static void OnIAPSuccessMsgBox (IAPEntry iap, string currency, int amount)
				{
			PopUps.CloseLastWaitingPopup ();
			// Format slot {0} gets the amount and {1} the currency name key.
			PopUps.ShowInfoPopup (string.Format(dfLanguageManager.Localize("Purchase_ok"), amount,iap.currencyNameKey));
				}

				static void OnIAPFailMsgBox (IAPEntry iap, string error)
				{
						PopUps.CloseLastWaitingPopup ();
				PopUps.ShowInfoPopup (dfLanguageManager.Localize("Purchase_failed"));
				}
		}
}

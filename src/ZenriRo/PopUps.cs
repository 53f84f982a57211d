using UnityEngine;
using System;

namespace ZenriRo
{
	/// <summary>
	/// Static helpers that load pop-up prefabs from Resources and put them on the GUI root.
	/// </summary>
	public class PopUps : MonoBehaviour
	{

		/// <summary>
		/// Shows the waiting popup.
		/// </summary>
		/// <returns>The waiting popup.</returns>
		/// <param name="text">Text.</param>
		public static PopupWindow ShowWaitingPopup(string text)
		{
			// try instantinate popup
			PopupWindow popup  = InstantinatePopUp("PopUps/WaitingPopup");	
			if (popup != null)
			{
				// set text
				popup.SetText(text);
			}

			// Stored even when null, so a failed load clears the earlier waiting pop-up reference.
			_lastWaitPopup = popup;

			return popup;
		}

		/// <summary>
		/// Shows the info popup.
		/// </summary>
		/// <returns>The info popup.</returns>
		/// <param name="text">Text.</param>
		public static PopupWindow ShowInfoPopup(string text)
		{
			return ShowInfoPopup(text, null);
		}

		/// <summary>
		/// Shows the info popup.
		/// </summary>
		/// <returns>The info popup.</returns>
		/// <param name="text">Text.</param>
		/// <param name="onOK">On ok.</param>
		public static PopupWindow ShowInfoPopup(string text, Action onOK)
		{
			// try instantinate popup
			PopupWindow popup  = InstantinatePopUp("PopUps/InfoPopup");	
			if (popup != null)
			{
				// set text
				popup.SetText(text);

				// set callbacks, if any
				popup.okButtonClick += onOK;
			}

			// Only the latest pop-up is kept; CloseLastPopup cannot reach older ones.
			_lastPopup = popup;
			
	        return popup;
		}

		/// <summary>
		/// Shows the yes no popup.
		/// </summary>
		/// <returns>The yes no popup.</returns>
		/// <param name="text">Text.</param>
		/// <param name="onOK">On O.</param>
		/// <param name="nok">Nok.</param>
		public static PopupWindow ShowYesNoPopup(string text, Action onOK, Action nok = null)
		{
			// try instantinate popup
			PopupWindow popup  = InstantinatePopUp("PopUps/YesNoPopup");	
			if (popup != null)
			{
				// set text
				popup.SetText(text);
				
				// set callbacks, if any
				popup.okButtonClick += onOK;
				popup.nokButtonClick += nok;
			}
			
			_lastPopup = popup;
			
	        return popup;
		}

		public static InputTextPopupWindow ShowInputTextPopup(string caption, Action<string> onOK, Action nok)
		{
			// Defaults: empty input and at most 20 characters.
			return ShowInputTextPopup(caption, string.Empty, 20, onOK, nok);
		}

		public static InputTextPopupWindow ShowInputTextPopup(string caption, string defaultInput, int maxLength, Action<string> onOK, Action nok = null)
		{
			// try instantinate popup
			InputTextPopupWindow popup  = InstantinatePopUp("PopUps/InputTextPopup") as InputTextPopupWindow;
			if (popup != null)
			{
				// set text
				popup.SetText(caption);
				popup.SetValues(defaultInput, maxLength);

				// set callbacks, if any
				popup.onTextEntered += onOK;
				popup.nokButtonClick += nok;
			}
			
			_lastPopup = popup;
			
	        return popup;
		}

		public static InputNumberPopupWindow ShowInputNumberPopup(string caption, int startValue, Action<int> onOK, Action nok)
		{
			// Defaults: range 0 to int.MaxValue with step 1.
			return ShowInputNumberPopup(caption, startValue, 0, int.MaxValue, 1, onOK, nok);
		}

		public static InputNumberPopupWindow ShowInputNumberPopup(string caption, int startValue, int minValue, int maxValue, int step, Action<int> onOK, Action nok)
		{
			// try instantinate popup
			InputNumberPopupWindow popup  = InstantinatePopUp("PopUps/InputNumberPopup") as InputNumberPopupWindow;
			if (popup != null)
			{
				// set text
				popup.SetText(caption);
				popup.SetValues(startValue, minValue, maxValue, step);

				// set callbacks, if any
				popup.onNumberEntered += onOK;
				popup.nokButtonClick += nok;
			}
			
			_lastPopup = popup;
			
	        return popup;
		}

		public static NotEnoughtPopupWindow ShowEnergyNotEnoughPopup(Action onBuy, Action onAds, Action nok = null)
		{
				// try instantinate popup
			NotEnoughtPopupWindow popup  = InstantinatePopUp("PopUps/NotEnoughtEnergyPopup") as NotEnoughtPopupWindow;
			if (popup != null)
			{
				// set callbacks, if any
				popup.onWatchAds += onAds;
				popup.onBuy += onBuy;
				popup.nokButtonClick += nok;
			}
			
			_lastPopup = popup;
			
	        return popup;
		}

		public static EndMatchPopupWindow ShowEndMatchPopup(string text, bool isWin, Action onOK)
		{
				// try instantinate popup
			EndMatchPopupWindow popup  = InstantinatePopUp("PopUps/EndMatchPopup") as EndMatchPopupWindow;
			if (popup != null)
			{
				// set text
				popup.SetText(text);
				popup.SetValues(isWin);

				// set callbacks, if any
				popup.okButtonClick += onOK;
			}
			
			_lastPopup = popup;
			
	        return popup;
		}

		public static LootPopupWindow ShowLootPopup(int xpBarStart, int xpBarEnd, int xpCurrent, int xpAddition, int scAddition, Action onOK = null)
		{
				// try instantinate popup
			LootPopupWindow popup  = InstantinatePopUp("PopUps/LootPopup") as LootPopupWindow;
			if (popup != null)
			{
				popup.SetValues(xpBarStart, xpBarEnd, xpCurrent, xpAddition, scAddition);

				// set callbacks, if any
				popup.okButtonClick += onOK;
			}
			
			_lastPopup = popup;
			
	        return popup;
		}

		public static WinRewardPopupWindow ShowWinRoulettePopup(Action onOK)
		{
				// try instantinate popup
			WinRewardPopupWindow popup  = InstantinatePopUp("PopUps/WinRewardPopup") as WinRewardPopupWindow;
			if (popup != null)
			{

				// set callbacks, if any
				popup.okButtonClick += onOK;
			}
			
			_lastPopup = popup;
			
	        return popup;
		}
		
		/// <summary>
		/// Closes the last popup.
		/// </summary>
		public static void CloseLastPopup()
		{
			// Unity's null check is false after Close destroyed the object, so calling twice does
			// no harm.
			if (_lastPopup != null)
			{
				_lastPopup.Close();
			}
		}
		
		/// <summary>
		/// Closes all popups.
		/// </summary>
		public static void CloseAllPopups()
		{
		    // Closes only scripts with a PopupWindow component, whatever their root.
		    PopupWindow[] popupScripts = FindObjectsOfType(typeof(PopupWindow)) as PopupWindow[];	
		    
		    foreach (PopupWindow popup in popupScripts)
		    {
		        popup.Close();
		    }
		}
		
		/// <summary>
		/// Closes the last waiting popup.
		/// </summary>
		public static void CloseLastWaitingPopup()
		{
			if (_lastWaitPopup != null)
			{
				_lastWaitPopup.Close();
			}
		}
		
		//-----------------------------------------------------------------------
		// Private methods
		//-----------------------------------------------------------------------
		private static PopupWindow InstantinatePopUp(string prefabName)
		{
			PopupWindow retVal = null;
			
	        //try get uiRoot
			dfGUIManager uiRoot = null;
			GameObject popupGo = null;
			
			uiRoot = GetUIRoot();
	        
			//if ok - add new gui element
			if (uiRoot != null)
			{
				// Instantiate fails with an exception if no prefab exists at prefabName; it does
				// not return null.
				popupGo = Instantiate(Resources.Load(prefabName, typeof(GameObject))) as GameObject;
				if (popupGo != null)
				{
					retVal = popupGo.GetComponent<PopupWindow>();
					dfControl uiControl = popupGo.GetComponent<dfControl>();
					// Adding to the root makes the pop-up follow the GUI manager's layout;
					// BringToFront puts it above existing controls.
					uiRoot.AddControl(uiControl);
	                uiControl.BringToFront();
					
					uiControl.PerformLayout();
				}
				else
				{
					Debug.LogError("Can't instantinate Popup from prefab " + prefabName);
				}
			}
			
			return retVal;
		}
		
		/// <summary>
		/// Gets the user interface root.
		/// </summary>
		/// <returns>The user interface root.</returns>
		private static dfGUIManager GetUIRoot()
		{
			dfGUIManager retVal = null;
			
			// The first dfGUIManager found is used; if there are several, which one is not set.
			retVal = FindObjectOfType(typeof(dfGUIManager)) as dfGUIManager;
			if (retVal == null)
			{
				retVal = InstantinatePredefinedUIRoot();
			}
			
			return retVal;
		}
		
		/// <summary>
		/// Instantinates the predefined User interface root.
		/// </summary>
		/// <returns>The predefined User interface root.</returns>
		private static dfGUIManager InstantinatePredefinedUIRoot()
		{
			GameObject instanse = null;
			dfGUIManager retVal = null;
			
			string predefinedUIRootPrefab = @"UI/UIRoot";
			
			instanse = Instantiate(Resources.Load(predefinedUIRootPrefab, typeof(GameObject))) as GameObject;
			if (instanse != null)
			{
				retVal = instanse.GetComponent<dfGUIManager>();
			}		
			else
			{
				Debug.LogError("Can't instantinate UIRoot from prefab " + predefinedUIRootPrefab);
			}		
			
			return retVal;
		}
		
		private static PopupWindow _lastPopup = null;
		private static PopupWindow _lastWaitPopup = null;
	}
}

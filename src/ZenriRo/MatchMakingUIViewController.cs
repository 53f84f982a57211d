/*
 * Shows the matchmaking screen and guards it with a ten-second watchdog; if the watchdog is not
 * stopped in time, a network error popup appears, and confirming it disconnects from Photon and
 * loads the intermission scene. Started arms the watchdog and subscribes to the matchmaker's
 * room-join failure event. Close stops the watchdog and removes that handler, so each Show needs a
 * matching Close.
 */
using UnityEngine;
using SmartBinder;
using SmartBinder.Unity;
using SmartBinder.Unity.DFGUI;
using System.Collections;
using ZenriRo.MPShooter;
using ZenriRo.UnityExtentions;

namespace ZenriRo
{
	public class MatchMakingUIViewController : UIViewController
	{
		private StopableCoroutine _watchdogCoroutine;

		public MatchMakingUIViewController ()
		{
		}
		
		public override string GetViewObjectName ()
		{
			return "NewScene_UIRoot";
		}
		
		public override void Show (System.Action onUIShowed)
		{
			LoadUIPrefab("GameUI/MatchMakingUI");
			
			if (_uiInstance != null)
			{
				MakeUIVisible(true);
				BindTo(_uiInstance);
								
				Started();
				
				if (onUIShowed != null)
				{
					onUIShowed();
				}
			}
		}

		public override void Close ()
		{
			if (_watchdogCoroutine != null)
			{
				_watchdogCoroutine.Stop();
			}

			// Closed runs after base.Close, so the failure handler is removed even though the UI
			// is already gone.
			base.Close ();	
			Closed();
		}

		void Started()
		{
			// Watchdog
			SetWatchDog(10f);
			Matchmaker.onRoomJoinFailed += OnRoomJoinFailed;
		}

		void Closed()
		{
			Matchmaker.onRoomJoinFailed -= OnRoomJoinFailed;
		}

		void OnRoomJoinFailed()
		{
			// Stopping the watchdog first keeps the network error popup from also appearing over
			// the room error.
			if (_watchdogCoroutine != null)
			{
				_watchdogCoroutine.Stop();
			}
			PopUps.ShowInfoPopup(dfLanguageManager.Localize("No_such_room"), ExitToMainMenu);
		}

		IEnumerator ShowPopupAfterDelay(float timeDuration)
		{
			Debug.Log("ShowPopupAfterDelay " + timeDuration);
			YieldInstruction period = new WaitForSeconds(timeDuration);

			yield return period;

			PopUps.ShowInfoPopup(dfLanguageManager.Localize("Network_error"), ExitToMainMenu);
		}

		void SetWatchDog(float time)
		{
			if (_watchdogCoroutine != null)
			{
				_watchdogCoroutine.Stop();
			}
			// Any earlier watchdog is stopped, so only one delayed popup can be pending.
			_watchdogCoroutine = ExternalCoroutine.Start(ShowPopupAfterDelay(time));
		}

		void ExitToMainMenu()
		{
			ZenriRo.MPShooter.Env.gui.CloseAllUIWindows();
			PhotonNetwork.Disconnect();
			Application.LoadLevel("IntermissionUI_Preload");
		}

		[BindToControlMouseDown("BackButton")]
		void BackButtonDown(dfControl control, dfMouseEventArgs mouseEvent)
		{
			ProjectAnalytics.UsedButton("Matchmake", "BackButton");
			ExitToMainMenu();
		}
	}
}

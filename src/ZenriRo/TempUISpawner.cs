/*
 * On start, optionally closes every UI window, then shows the one window selected by uiWindow from
 * the shared GUI environment.
 */
using UnityEngine;

namespace ZenriRo {
	public class TempUISpawner : MonoBehaviour {
		public enum UIForSpawn {
			HUD, Equip, Main, Respawn, MatchMake
		}
		public UIForSpawn uiWindow;
		public bool closeAllOtherWndows;
		// Use this for initialization
		void Start () {
			ShowUI ();
		}

		private void ShowUI(){
			if (closeAllOtherWndows) {
				ZenriRo.MPShooter.Env.gui.CloseAllUIWindows();
			}

			// Every enum value has a case, so each choice shows exactly one window.
			switch (uiWindow) {
			
			case UIForSpawn.HUD :
				ZenriRo.MPShooter.Env.gui.battleHUD.Show();
				break;
			case UIForSpawn.Equip :
				ZenriRo.MPShooter.Env.gui.equipUI.Show();
				break;
			case UIForSpawn.Main :
				ZenriRo.MPShooter.Env.gui.mainUI.Show();
				break;
			case UIForSpawn.Respawn :
				ZenriRo.MPShooter.Env.gui.respawnUI.Show();
				break;
			case UIForSpawn.MatchMake :
				ZenriRo.MPShooter.Env.gui.matchmakeUI.Show();
				break;
			}
		}
	}
}

using UnityEngine;
using ZenriRo;
using MPShooter = ZenriRo.MPShooter;

public class TestUISpawner : MonoBehaviour {
	// Use this for initialization
	void Start () {
		MPShooter.Env.gui.battleHUD.Show ();
		// Opens three popups and closes the last to exercise the popup stack.
		PopUps.ShowInfoPopup ("Test", null);
		PopUps.ShowInfoPopup ("Test1", null);
		PopUps.ShowInfoPopup ("Test2", null);
		PopUps.CloseLastPopup ();
		
		
		// The nested call checks that a hit effect can be chained from the completion callback of
		// another.
		GUIFXController.ShowHitFX (()=>{GUIFXController.ShowHitFX(null);});
	}

	static System.Action hz;
	
	// Update is called once per frame
	void Update () {
	
	}
}

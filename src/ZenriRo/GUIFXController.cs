/*
 * Spawns GUI effect prefabs from Resources on top of the scene's dfGUIManager root, creating the
 * root from UI/UIRoot when none exists. Each Show method instantiates a prefab and adds its
 * dfControl to the root, then sets up the returned effect. The effect's own Start plays it later,
 * so any text and callbacks set here are in place before playback.
 */
using System;
using UnityEngine;

namespace ZenriRo
{
	public class GUIFXController : MonoBehaviour
	{
		
		public static void ShowHitFX(Action onFXEnded = null)
		{
			BaseGUIFX hitFX = InstantinateFX("GUIFX/HitFX");
			hitFX.onFXEnded += onFXEnded;
		}

		public static void ShowTextFX(string text)
		{
			//default parameters
			ShowTextFX (text, Color.white, 1.0f, null);
		}

		public static void ShowTextFX(string text, Color color, float length, Action onFXEnded)
		{
			TextGUIFX textFX = InstantinateFX("GUIFX/TextFX") as TextGUIFX;
			textFX.SetText(text, color, length);
			textFX.onFXEnded += onFXEnded;
		}

		private static BaseGUIFX InstantinateFX (string prefabName)
		{
			BaseGUIFX guiFX = null;
			dfGUIManager uiRoot = null;
			GameObject prefabObject = null;
			uiRoot = GetUIRoot();
			if (uiRoot != null)
			{
				prefabObject = UnityEngine.Object.Instantiate( Resources.Load( prefabName, typeof( GameObject ) ) ) as GameObject;
				if (prefabObject != null)
				{
					guiFX = prefabObject.GetComponent<BaseGUIFX>();
					dfControl fxControl = prefabObject.GetComponent<dfControl>();
					uiRoot.AddControl(fxControl);
					// Puts the effect above controls already on the root and lays it out before
					// its first frame.
					fxControl.BringToFront();
					fxControl.PerformLayout();
				}
				else
				{
					Debug.LogError("Can't instantinate GUIFX from prefab " + prefabName);
				}
			}
			return guiFX;
		}
		
		
		private static dfGUIManager GetUIRoot()
		{
			dfGUIManager uiManager = null;
			uiManager = UnityEngine.Object.FindObjectOfType( typeof( dfGUIManager ) ) as dfGUIManager;
			if ( uiManager == null )
			{
				uiManager = InstantinatePredefinedUIRoot();
			}
			
			return uiManager;
		}
		
		//if no ui root in the scene
		private static dfGUIManager InstantinatePredefinedUIRoot()
		{
			GameObject uiRootPrefab = null;
			dfGUIManager uiManager = null;
			string uiRootPrefabPath = "UI/UIRoot";
			uiRootPrefab = UnityEngine.Object.Instantiate( Resources.Load( uiRootPrefabPath, typeof( GameObject ) ) ) as GameObject;
			if ( uiRootPrefab != null )
			{
				uiManager = uiRootPrefab.GetComponent<dfGUIManager>();
			}
			
			else
			{
				Debug.LogError( "Can't instantinate UIRoot from prefab " + uiRootPrefabPath );
			}
			
			return uiManager;
		}

	}
}

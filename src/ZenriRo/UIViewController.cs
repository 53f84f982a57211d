/*
 * Base for screen controllers that each own one UI prefab instance under the scene's dfGUIManager
 * root. Subclasses call LoadUIPrefab, which loads the prefab once and caches it in _uiInstance,
 * and then make it visible and bind to it. Hide, UnHide and Close act on that cached object. The
 * root is found in the scene or, if there is none, created from UI/UIRoot.
 */
using System;
using UnityEngine;
using SmartBinder.Unity.DFGUI;

namespace ZenriRo
{
	public class UIViewController : BaseSelfBindModel
	{
		protected GameObject _uiInstance;
		protected dfGUIManager _uiRoot;

		#region Message handlers
		public virtual void Binder_OnBindFinished()
		{
			_binder.UpdateAllBindings();
		}
		#endregion
		
		public virtual void Show( Action onUIShowed )
		{
			// This loads nothing, so for a controller that has no loaded prefab it only logs that
			// _uiInstance is null before calling onUIShowed.
			MakeUIVisible( true );//show is show -> not only bind, but make visible
			if ( onUIShowed != null )
			{
				onUIShowed();
			}
		}
		
		public virtual void Show()
		{
			Show(null);
		}
		

		protected GameObject LoadUIPrefab( string resourcePath )
		{
			// Returning the cached instance keeps repeated Show calls from adding duplicate copies
			// to the root.
			if ( _uiInstance != null )
			{
				return _uiInstance;
			}

			if ( string.IsNullOrEmpty( resourcePath ) )
			{
				Debug.LogError( "UIViewController :LoadUIPrefab ( resourcePath ) -> resourcePath is empty" );
				return null;
			}

			dfGUIManager uiRoot = GetUIRoot();
			if ( uiRoot == null )
			{
				Debug.LogError( "There is no uiRoot in scene (no object with dfGUIManager component) -> can't show any UI" );
				return null;
			}

			GameObject uiPrefabAsset = ( GameObject ) Resources.Load( resourcePath );
			if ( uiPrefabAsset == null )
			{
				Debug.LogError( "Can't load UI prefab at path " + resourcePath );
				return null;
			}

			dfControl uiComponent = uiRoot.AddPrefab( uiPrefabAsset );
			uiComponent.PerformLayout();

			_uiInstance = uiComponent.gameObject;
					
			return _uiInstance;
		}
		
		protected dfGUIManager GetUIRoot()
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
		protected dfGUIManager InstantinatePredefinedUIRoot()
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
		
		#region UI modification and management
		
		public virtual void MakeUIVisible( bool visible )
		{
			if ( _uiInstance != null )
			{
				// A hidden screen stays in the hierarchy, unlike one removed by Close.
				_uiInstance.SetActive( visible );
			}
			else
			{
				Debug.LogError( "_uiInstance is null" );
			}
		}
		
		public virtual void Hide()
		{
			MakeUIVisible( false );
		}
		public virtual void UnHide()
		{
			MakeUIVisible( true );
		}
		public virtual void Close()
		{
			if ( _uiInstance != null )
			{
				// Unity destroys the object at the end of the frame. After that the object
				// compares equal to null, so the next LoadUIPrefab builds a fresh copy.
				UnityEngine.Object.Destroy( _uiInstance );
			}
		}
		#endregion
	}
}

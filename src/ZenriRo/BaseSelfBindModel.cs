using UnityEngine;
using SmartBinder.Unity;
using SmartBinder;

namespace ZenriRo
{
	// Base class for binding to gameObjects in scene (or prefabs) by known names
	public class BaseSelfBindModel
	{
		/// <summary>
		/// Keeps the binder from binding its own bookkeeping fields.
		/// </summary>
		[BindIgnore] 
		protected GameObject _viewGameObject;

		[BindIgnore] 
		protected UnitySmartBinder     _binder;

		public BaseSelfBindModel()
		{
		}

		/// <summary>
		/// Gets the name of the view object.
		/// </summary>
		/// <returns>The view object name.</returns>
		public virtual string GetViewObjectName()
		{
			return "!!UNDEFINED!!";
		}

		/// <summary>
		/// Binds to view object.
		/// </summary>
		/// <param name="viewGO">View G.</param>
		protected void BindTo(GameObject viewGO)
		{
			// Rebinding drops old binds first, so a model is bound to one view at a time.
			if (_binder != null)
			{
				_binder.UnbindAll();
			}
			else
			{
				_binder = new UnitySmartBinder();
			}
			
			_viewGameObject = null;
			
			// The view is stored only after a successful bind, so UpdateBind tries again on
			// failure.
			if (viewGO != null && _binder.AddBind(this, viewGO))
			{
				_binder.UpdateAllBindings();			
				_viewGameObject = viewGO;
			}	
		}
		
		/// <summary>
		/// Binds to.
		/// </summary>
		/// <param name="viewGOName">View G.</param>
		protected void BindTo(string viewGOName)
		{
			// Looks up GetViewObjectName(), not the parameter; the parameter is only used in the
			// warning.
			GameObject targetGO = GameObject.Find(GetViewObjectName());
			if (targetGO != null)
			{
				BindTo(targetGO);
			}
			else
			{
				Debug.LogWarning(string.Format("{0}.BindTo can't find  view game object [{1}]", GetType().Name, viewGOName));
			}
		}	

		/// <summary>
		/// Updates the binding.
		/// </summary>
		public virtual void UpdateBind()
		{
			// Binds lazily and does nothing if already bound; a destroyed view counts as null and
			// rebinds.
			if (_viewGameObject == null)
			{
				BindTo(GetViewObjectName());
			}
		}
		
		public virtual void Init()
		{
		}
	}
}

/*
 * A clickable list entry that carries its own index. A click first reports the index and element
 * to any itemClicked subscriber, then selects the element; Select and UnSelect set the flag and
 * then call overridable hooks that do nothing here. Visibility goes through a dfControl that Start
 * or Enable looks up when none is assigned.
 */
using UnityEngine;
using System;

namespace ZenriRo
{
	public class BaseListElement : MonoBehaviour 
	{
		public int index = 0;
		public dfControl rootElement;
		
		public Action< int, BaseListElement > itemClicked;
		
		protected bool _isSelected;

		//--------------------------------------------------------------------
		// Unity callbacks
		//--------------------------------------------------------------------
		private void Start()
		{
			if (rootElement == null)
			{
				rootElement = GetComponent<dfControl>();
			}
		}
		
		/// <summary>
		/// If rootElement is still null, as when this runs before Start, it is looked up here; when
		/// none exists only an error is logged.
		/// </summary>
		public virtual void Enable( bool enable )
		{
			if (rootElement != null)
			{
				rootElement.IsVisible = enable;
			}
			else
			{
				rootElement = GetComponent<dfControl>();
				if (rootElement != null)
				{
					rootElement.IsVisible = enable;
				}
				else
				{
					Debug.LogError("BaseListElement: rootElement is null");
				}
			}
		}
		
		/// <summary>
		/// Destroy this instance.
		/// </summary>
		public virtual void Destroy()
		{
			Destroy(this.gameObject);
		}
		
		//--------------------------------------------------------------------
		// GUI Callbacks
		//--------------------------------------------------------------------
		public virtual void OnClick()
		{
			if (itemClicked != null)
			{
				itemClicked(index, this);
			}
			
			// Subscribers are told of the click before Select runs.
			Select();
		}
		
		//--------------------------------------------------------------------
		// Another own methods
		//--------------------------------------------------------------------
		/// <summary>
		/// Select this instance.
		/// </summary>
		public virtual void Select()
		{
			_isSelected = true;
			OnSelected();
		}
		
		/// <summary>
		/// Uns the select.
		/// </summary>
		public virtual void UnSelect()
		{
			_isSelected = false;
			OnUnSelected();
		}
		
		/// <summary>
		/// Raises the selected event.
		/// </summary>
		protected virtual void OnSelected()
		{
		}
		
		/// <summary>
		/// Raises the non selected event.
		/// </summary>
		protected virtual void OnUnSelected()
		{
		}
	}
}

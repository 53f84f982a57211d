/*
 * Keeps a scrollable list of prefab-built elements, numbers each with the next free index, and can
 * show them one page at a time. Elements are found on every use by searching child components, not
 * kept in a stored list. A click on an element goes through OnElementClicked into SelectElement,
 * which unselects every element, selects one, scrolls it into view and raises onElementSelected.
 * Paging stores the current page and its first index, and hides every element outside the range
 * from page*itemsPerPage up to, but not including, (page+1)*itemsPerPage.
 */
using System;
using UnityEngine;

namespace ZenriRo
{
	/// <summary>
	/// Basic list controller.
	/// </summary>
	public class BasicListController : MonoBehaviour 
	{
		public GameObject		listElementPrefab;
		public dfScrollPanel	scrollPanel;

		public bool				usePages				= false;

		public bool				useAutoPagesUpdate		= false;
		public int 				startPage				= 0;

		public int				itemsPerPage			= 10;

			
		/// <summary>
		/// Counts elements added since the last ClearList, not the children present right now.
		/// </summary>
		public int 				itemsCount
		{
			get 
			{ 
				return _nextItemIndex; 
			}
		}
		
		public int 				lastPageIndex
		{
			get 
			{
				// The getter writes back: an itemsPerPage of zero or less is set to 1 so the
				// division below is never by zero.
				if (itemsPerPage <= 0)
				{
					itemsPerPage = 1;
				}
				
				// With 25 items and 10 per page, ceil(2.5) - 1 gives 2, the last of pages 0 to 2.
				// With 20 items the result is 1. With no items ceil(0) - 1 is -1, which is clamped
				// to 0 below.
				int pageNum = Mathf.CeilToInt( ((float)itemsCount / (float)itemsPerPage) )  - 1;
				if (pageNum < 0)
				{
					pageNum = 0;
				}
				
				return pageNum;
			}
		}
		
		public int 				currentPageIndex
		{
			get 
			{
				// Returns -1 when paging is off, so this value is not a usable page then.
				if (!usePages)
				{
					return -1;
				}
				
				return _currentPageIndex; 
			}
		}
		
		public int 				firstIndexOnPage
		{
			get
			{
				if (!usePages)
				{
					return 0;
				}
				
				return _elementsStartIndex;
			}
		}
		
		public int 				currentPage
		{
			get 
			{ 
				if (!usePages)
				{
					return -1;
				}
				
				// One-based page number for display, or -1 when paging is off.
				return _currentPageIndex + 1; 
			}
		}
		
		public BaseListElement[] elements
		{
			// Builds a new array on every read, so the loops below read it once into a local.
			get { return GetComponentsInChildren<BaseListElement>(); }
		}

		public event Action<int, BaseListElement> onElementClicked;
		public event Action<int, BaseListElement> onElementSelected;
		/// <summary>
		/// A plain delegate field, unlike the two events above, so outside code can also invoke or
		/// replace it.
		/// </summary>
		public Action<int>						  onPageChanged;
		
		private int	_currentPageIndex		= 0;
		private int	_elementsStartIndex		= 0;
		
		private int _nextItemIndex			= 0;
		
		/// <summary>
		/// Index of the element last selected through SelectElement; SelectNextElement and
		/// SelectPrevElement step from it.
		/// </summary>
		private int _currentSelectedIndex	= 0;

		
		//--------------------------------------------------------------------
		// Unity events
		//--------------------------------------------------------------------
		protected virtual void Start()
		{
			//get panel, if isn't setuped
			if (scrollPanel == null)
			{
				scrollPanel = GetComponent<dfScrollPanel>();
			}
		}
		
		protected virtual void OnDestroy()
		{		
			ClearList();
		}
		
		/// <summary>
		/// Adds the element.
		/// </summary>
		public void AddElement()
		{
			AddElementToList();
		}
		
		//--------------------------------------------------------------------
		// GUI callbacks and draw
		//--------------------------------------------------------------------
		/// <summary>
		/// Raises the element clicked event.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <param name="element">Element.</param>
		protected void OnElementClicked( int index, BaseListElement element )
		{
			if (onElementClicked != null)
			{
				onElementClicked(index, element);
			}
			
			// onElementClicked subscribers run before the selection changes.
			SelectElement(element);
		}

		/// <summary>
		/// Disables all elements.
		/// </summary>
		private void DisableAllElements()
		{
			BaseListElement[] elementsList = this.elements;
			
			foreach(BaseListElement element in elementsList)
			{
				element.Enable(false);
			}
		}

		// --------------------------------------------------------------------
		// Pages related
		// --------------------------------------------------------------------
		/// <summary>
		/// Switchs to start page.
		/// </summary>
		public virtual void SwitchToStartPage()
		{
			SwitchToPage(startPage);
		}

		/// <summary>
		/// Finds the element page.
		/// </summary>
		/// <returns>The element page.</returns>
		public int FindElementPage<T>(Predicate<T> elementPredicate) where T : BaseListElement
		{
			// Returns page 0 when the predicate is null, when itemsPerPage is not positive, or
			// when nothing matches.
			int enabledElementIndex = 0;

			if (elementPredicate == null)
				return 0;

			if (itemsPerPage <= 0)
				return 0;
			
			BaseListElement[] elementsList = this.elements;
			foreach(BaseListElement element in elementsList)
			{
				// Elements that are not of type T reach the predicate as null through the as cast,
				// so the predicate has to accept null.
				if (elementPredicate(element as T))
				{
					enabledElementIndex = element.index;
					break;
				}
			}

			// Integer division maps an index to its page: index 23 with 10 per page is page 2.
			return enabledElementIndex / itemsPerPage;
		}

		public void SelectFoundElement<T>(Predicate<T> elementPredicate) where T : BaseListElement
		{
			if (elementPredicate != null)
			{
				BaseListElement[] elementsList = this.elements;
				foreach (BaseListElement element in elementsList)
				{
					if (elementPredicate(element as T))
					{
						int pageIndex = 0;
						if (itemsPerPage > 0)
						{
							pageIndex = element.index / itemsPerPage;
						}

						// Switching first makes the element's page visible before SelectElement
						// scrolls it into view. With no match or a null predicate, index 0 is
						// selected instead.
						SwitchToPage(pageIndex);
						SelectElement(element);

						return;
					}
				}
			}

			SelectElement(0);
		}

		/// <summary>
		/// Switchs to page.
		/// </summary>
		/// <param name="pageNum">Page number.</param>
		public virtual void SwitchToPage(int pageNum)
		{
			// When paging is off, nothing is hidden and onPageChanged is not raised.
			if (!usePages)
			{
				return;
			}
			
			if (itemsPerPage <= 0)
			{
				itemsPerPage = 1;
			}

			//show only list on current page
			int elementsStartIndex = pageNum * itemsPerPage;
			// Page 2 with 10 per page shows indexes 20 to 29, since the end bound is exclusive. A
			// pageNum below 0 or past lastPageIndex hides every element.
			int elementsEndIndex = elementsStartIndex + itemsPerPage;

			Debug.Log("SwitchToPage " + pageNum +"elementsStartIndex " + elementsStartIndex + " -> elementsEndIndex " + elementsEndIndex);
			
			BaseListElement[] elementsList = this.elements;
			foreach(BaseListElement element in elementsList)
			{
				if ( (element.index >= elementsStartIndex) && (element.index < elementsEndIndex) )
				{
					element.Enable(true);
				}
				else
				{
					element.Enable(false);
				}
			}

			_elementsStartIndex = elementsStartIndex;

			if (onPageChanged != null)
			{
				// onPageChanged fires before _currentPageIndex is stored, so handlers should rely
				// on the argument. currentPageIndex holds the new page only when the caller
				// already updated it, as the next and prev paths do.
				onPageChanged(pageNum);
				Debug.Log("page changed");
			}

			_currentPageIndex = pageNum;
		}
		
		/// <summary>
		/// Switchs to the next page.
		/// </summary>
		/// <returns>The to next page.</returns>
		public virtual int SwitchToNextPage()
		{
			if (!usePages)
			{
				return -1;
			}
			
			// At or past the last page, the last page is applied again instead of moving on, and
			// onPageChanged is still raised.
			if (_currentPageIndex >= lastPageIndex)
			{
				SwitchToPage(lastPageIndex);
				return _currentPageIndex;
			}
			
			_currentPageIndex++;
			
			this.SwitchToPage(_currentPageIndex);
			
			return _currentPageIndex;
		}
		
		/// <summary>
		/// Switchs to the previous page.
		/// </summary>
		/// <returns>The to previous page.</returns>
		public virtual int SwitchToPrevPage()
		{
			if (!usePages)
			{
				return -1;
			}
			
			// At page 0 or below, page 0 is applied again and onPageChanged is still raised.
			if (_currentPageIndex <= 0)
			{
				SwitchToPage(0);
				return 0;
			}
			
			_currentPageIndex--;
			
			this.SwitchToPage(_currentPageIndex);
			
			return _currentPageIndex;
		}
		
		/// <summary>
		/// Selects the element.
		/// </summary>
		public virtual void SelectElement( int index )
		{
			// Matches on each element's index field, not its array position. An index with no
			// element unselects all elements.
			BaseListElement[] elementsList = this.elements;
			foreach(BaseListElement element in elementsList)
			{
				if (element.index == index)
				{
					SelectElement(element);
					return;
				}
			}
			
			//if we here - there is no element with such index, unselect all elements
			UnSelectAllElements();
		}
		
		/// <summary>
		/// Selects the element.
		/// </summary>
		protected virtual void SelectElement( BaseListElement element )
		{
			// Unselecting every element first leaves this one as the only element selected through
			// this path.
			UnSelectAllElements();
			element.Select();
			
			_currentSelectedIndex = element.index;

			dfControl elementControl = element.gameObject.GetComponent<dfControl>();
			if (elementControl != null)
			{
				// scrollPanel must be set by now, either assigned or found in Start.
				scrollPanel.ScrollIntoView(elementControl);
			}
			
			if (onElementSelected != null)
			{
				onElementSelected(element.index, element);
			}
		}
		
		/// <summary>
		/// Selects the next element.
		/// </summary>
		/// <returns>The next element.</returns>
		public virtual int SelectNextElement()
		{
			// With 5 items and the current index at 4, ++ gives 5, which is clamped back to 4.
			// With no items the clamp gives -1, and SelectElement(-1) then unselects all.
			_currentSelectedIndex ++;
			if (_currentSelectedIndex >= _nextItemIndex)
			{
				_currentSelectedIndex = _nextItemIndex - 1;
			}
			
			SelectElement(_currentSelectedIndex);
			
			return _currentSelectedIndex;
		}
		
		/// <summary>
		/// Selects the previous element.
		/// </summary>
		/// <returns>The prev element.</returns>
		public virtual int SelectPrevElement()
		{
			// Clamps at 0, so stepping back from element 0 selects element 0 again.
			_currentSelectedIndex --;
			if (_currentSelectedIndex < 0)
			{
				_currentSelectedIndex = 0;
			}
			
			SelectElement(_currentSelectedIndex);
			
			return _currentSelectedIndex;
		}
		
		/// <summary>
		/// Uns the select all elements.
		/// </summary>
		public virtual void UnSelectAllElements()
		{
			BaseListElement[] elementsList = this.elements;
			foreach(BaseListElement element in elementsList)
			{
				element.UnSelect();
			}
		}
		
		/// <summary>
		/// Uns the select all elements.
		/// </summary>
		public virtual void UnSelectAllElementsExcept( int index )
		{
			BaseListElement[] elementsList = this.elements;
			foreach(BaseListElement element in elementsList)
			{
				if (element.index != index)
				{
					element.UnSelect();
				}
			}
		}
		
		/// <summary>
		/// Adds the element to list.
		/// </summary>
		public BaseListElement AddElementToList()
		{
			BaseListElement retVal = null;
			
			if (scrollPanel != null)
			{
				dfControl newElement = scrollPanel.AddPrefab(listElementPrefab);
				newElement.PerformLayout();
				
				retVal = newElement.gameObject.GetComponent<BaseListElement>();
				if (retVal == null)
				{
					Debug.LogError("listElementPrefab " + listElementPrefab.name + "has no BaseListElement or inherited component on it");
					return null;
				}
				
				// Clicks are routed back to this controller, and ClearList removes the handler
				// again. Indexes come from _nextItemIndex, so they run 0, 1, 2 and on in the order
				// elements are added.
				retVal.itemClicked += OnElementClicked;
				retVal.index = _nextItemIndex;
				_nextItemIndex ++;
			}
			else
			{
				Debug.LogError("BasicListcontroller scrollPanel is null");
			}
			
			// This runs even when no element was added. Each run applies startPage again and
			// raises onPageChanged.
			if ( (usePages) && (useAutoPagesUpdate) )
			{
				SwitchToPage(startPage);
			}
			
			return retVal;
		}

		/// <summary>
		/// Adds the element to list from resources.
		/// </summary>
		/// <returns>The element to list from resources.</returns>
		/// <param name="path">Path.</param>
		public BaseListElement AddElementToListFromResources(string path)
		{
			BaseListElement retVal = null;
			
			//prefab setuped?
			GameObject listElementPrefab = (GameObject)Resources.Load(path);
			// A missing resource returns null without changing the counter.
			if (listElementPrefab == null) 
			{
				Debug.LogError("BasicListcontroller listPrefab not found at " + path);
				return retVal;
			}
			
			//scroll panel ok?
			if (scrollPanel != null)
			{
				//create new element
				dfControl newElement = scrollPanel.AddPrefab(listElementPrefab);
				newElement.PerformLayout();		
				
				//add component and make all setups
				retVal = newElement.gameObject.GetComponent<BaseListElement>();
				if (retVal == null)
				{
					Debug.LogError("listElementPrefab " + listElementPrefab.name + "has no BaseListElement or inherited component on it");
					return null;
				}
				
				retVal.itemClicked += OnElementClicked;
				retVal.index = _nextItemIndex;
				
				if (usePages)
				{
					// Unlike AddElementToList, this hides new elements when paging is on. They
					// appear only once a SwitchToPage range covers their index.
					retVal.Enable(false);
				}
				
				_nextItemIndex ++;
			}
			else
			{
				Debug.LogError("BasicListcontroller scrollPanel is null");
			}
			
			if ( (usePages) && (useAutoPagesUpdate) )
			{
				SwitchToPage(startPage);
			}
			
			return retVal;
		}

		/// <summary>
		/// Clears the list.
		/// </summary>
		public virtual void ClearList()
		{
			BaseListElement[] existingElements = this.elements;
			foreach(BaseListElement element in existingElements)
			{
				// Unity destroys objects at the end of the frame, so these elements can still turn
				// up in elements until then. Index -1 keeps them out of every page range.
				element.index = -1;
				element.itemClicked -= OnElementClicked;
				element.Destroy();
			}
			
			// Restarts numbering so the next added element gets index 0.
			_nextItemIndex = 0;
		}		
	}
}

using UnityEngine;

namespace ZenriRo
{
	/// <summary>
	/// Keeps next/previous buttons and the "current/total" label in step with a paged list.
	/// </summary>
	public class BaseListPagesController : MonoBehaviour
	{
		//-----------------------------------------------------------------------
		// PUBLIC DATA
		//-----------------------------------------------------------------------
		public BasicListController 	listController;
		
		//var next page switcher
		public dfControl 		nextPageButton;
		public dfControl 		prevPageButton;
		
		public dfLabel 			pageNumLabel;

		public bool selectFirstElementOnPage = false;
		
		//-----------------------------------------------------------------------
		// MonoBehaviour methods
		//-----------------------------------------------------------------------
		/// <summary>
		/// Start this instance.
		/// </summary>
		private void Start()
		{
			CheckIsAllSetuped();
			// Reads the page state right away, so the label and buttons are correct before the
			// first page change.
			GetCurrentListState();
			
			// Must be undone in OnDestroy; the list keeps a reference to this handler.
			SubscribeToEvents();
		}
		
		/// <summary>
		/// Raises the destroy event.
		/// </summary>
		private void OnDestroy()
		{
			UnsubscribeFromEvents();
		}
		
		private void CheckIsAllSetuped()
		{
			if (nextPageButton == null)
			{
				Debug.LogError("BaseListPagesController: nextPageButton isn't setuped on " + this.gameObject.name);
			}
			
			if (prevPageButton == null)
			{
				Debug.LogError("BaseListPagesController: prevPageButton isn't setuped on " + this.gameObject.name);
			}
			
			if (listController == null)
			{
				Debug.LogError("BaseListPagesController: listController isn't setuped on " + this.gameObject.name);
			}

			if (pageNumLabel == null)
			{
				Debug.LogError("BaseListPagesController: pageNumLabel isn't setuped on " + this.gameObject.name);
			}
		}
		
		//-----------------------------------------------------------------------
		// Events
		//-----------------------------------------------------------------------
		private void SubscribeToEvents()
		{
			if (nextPageButton != null)
			{
				nextPageButton.MouseDown += OnNextPageMouseDown;
			}
			
			if (prevPageButton != null)
			{
				prevPageButton.MouseDown += OnPrevMouseDown;
			}
			
			if (listController != null)
			{
				listController.onPageChanged += OnPageChanged;
			}
		}
		
		/// <summary>
		/// Gets the current state of the list.
		/// </summary>
		private void GetCurrentListState()
		{
			// Runs without a null check, so a missing listController stops Start here after the
			// error was logged.
			OnPageChanged(listController.currentPageIndex);
		}
		
		/// <summary>
		/// Unsubscribes from events.
		/// </summary>
		private void UnsubscribeFromEvents()
		{
			if (nextPageButton != null)
			{
				nextPageButton.MouseDown -= OnNextPageMouseDown;
			}
			
			if (prevPageButton != null)
			{
				prevPageButton.MouseDown -= OnPrevMouseDown;
			}
			
			if (listController != null)
			{
				listController.onPageChanged -= OnPageChanged;
			}
		}
		
		/// <summary>
		/// Raises the button mouse down event.
		/// </summary>
		/// <param name="control">Control.</param>
		/// <param name="mouseEvent">Mouse event.</param>
		private void OnPrevMouseDown(dfControl control, dfMouseEventArgs mouseEvent)
		{
			if (listController != null)
			{
				listController.SwitchToPrevPage();
			}
		}
		
		/// <summary>
		/// Raises the button mouse down event.
		/// </summary>
		/// <param name="control">Control.</param>
		/// <param name="mouseEvent">Mouse event.</param>
		private void OnNextPageMouseDown(dfControl control, dfMouseEventArgs mouseEvent)
		{
			if (listController != null)
			{
				listController.SwitchToNextPage();
			}
		}
		
		//-----------------------------------------------------------------------
		// Callbacks
		//-----------------------------------------------------------------------
		/// <summary>
		/// Raises the page changed event.
		/// </summary>
		private void OnPageChanged(int pageIndex)
		{
			if (selectFirstElementOnPage && listController != null)
			{
				// Selection happens before the label updates; it follows the first index of the
				// page just shown.
				listController.SelectElement(listController.firstIndexOnPage);
			}

			if (pageNumLabel != null)
			{
				// Shows one-based numbers, e.g. page index 2 of indices 0..4 reads "3/5". With
				// paging off the index is -1 and reads "0/..".
				pageNumLabel.Text = (pageIndex + 1) + "/" + (listController.lastPageIndex + 1);
			}

			// Check, maybe we can't switch to next page anymore
			if (listController.lastPageIndex <= pageIndex)
			{
				if (nextPageButton != null)
				{
					nextPageButton.IsVisible = false;
				}
			}
			else
			{
				if (nextPageButton != null)
				{
					nextPageButton.IsVisible = true;
				}
			}
			
			// Check, maybe we can't switch to previous page anymore
			if (0 >= pageIndex)
			{
				if (prevPageButton != null)
				{
					prevPageButton.IsVisible = false;
				}
			}
			else
			{
				if (prevPageButton != null)
				{
					prevPageButton.IsVisible = true;
				}
			}
		}
	}
}

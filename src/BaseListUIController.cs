using UnityEngine;

/// <summary>
/// Attribute makes Unity add a dfScrollPanel when this component is added, so the Start lookup has
/// one to find.
/// </summary>
[RequireComponent(typeof(dfScrollPanel))]
public class BaseListUIController : MonoBehaviour
{
	public dfScrollPanel scrollPanel;
	public string uiEntryPrefabPath = string.Empty;
	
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
	
	/// <summary>
	/// Destroys every child entry with this controller, so entries never outlive their list.
	/// </summary>
	protected virtual void OnDestroy()
	{		
		ClearList();
	}

	/// <summary>
	/// Adds the element to the list from resources.
	/// </summary>
	/// <returns>The element to list from resources.</returns>
	/// <param name="path">Path.</param>
	protected BaseListUIElement AddElementToListFromResources(string path)
	{
		// Stays null when the prefab is missing or the panel is unset; callers must check the
		// result.
		BaseListUIElement retVal = null;

		//prefab setuped?
		GameObject listElementPrefab = (GameObject)Resources.Load(path);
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
			// Laying out right away gives the new entry its size before any code reads it.
			newElement.PerformLayout();		
			
			//add component and make all setups
			retVal = newElement.gameObject.GetComponent<BaseListUIElement>();
			// Added controls with no BaseListUIElement are left in the panel; only the return
			// value becomes null.
			if (retVal == null)
			{
				Debug.LogError("listElementPrefab " + listElementPrefab.name + "has no BaseListUIElement or inherited component on it");
				return null;
			}
		}
		else
		{
			Debug.LogError("BaseListUIController scrollPanel is null");
		}
		
		return retVal;
	}
		
	public virtual void ClearList()
	{
		// Entries are found by walking children on every call, so anything nested under this
		// object counts as an entry.
		BaseListUIElement[] existingEnries = GetComponentsInChildren<BaseListUIElement>();
		foreach(BaseListUIElement entryElement in existingEnries)
		{
			entryElement.Destroy();
		}
	}

	/// <summary>
	/// Hides all entries.
	/// </summary>
	protected virtual void HideAllEntries()
	{
		BaseListUIElement[] existingEnries = GetComponentsInChildren<BaseListUIElement>();
		foreach(BaseListUIElement entryElement in existingEnries)
		{
			entryElement.Hide();
		}
	}

	/// <summary>
	/// Shows the directory entries.
	/// </summary>
	/// <param name="path">Path.</param>
	protected virtual void ShowEntriesInFolder(string path)
	{
		BaseListUIElement[] existingEnries = GetComponentsInChildren<BaseListUIElement>();
		foreach(BaseListUIElement entryElement in existingEnries)
		{
			// Compares the entry's folder exactly, so an entry in a subfolder of path is hidden,
			// not shown.
			if (path == entryElement.pathRoot)
			{
				entryElement.Show();
			}
			else
			{
				entryElement.Hide();
			}
		}
	}

	/// <summary>
	/// Uns the select all elements.
	/// </summary>
	protected virtual void UnselectAllEntries()
	{
		BaseListUIElement[] existingEnries = GetComponentsInChildren<BaseListUIElement>();
		foreach(BaseListUIElement entryElement in existingEnries)
		{
			entryElement.UnSelect();
		}
	}

	/// <summary>
	/// Selects the entrie with path.
	/// </summary>
	/// <param name="path">Path.</param>
	protected virtual void SelectEntrieWithPath(string path)
	{
		BaseListUIElement[] existingEnries = GetComponentsInChildren<BaseListUIElement>();
		foreach(BaseListUIElement entryElement in existingEnries)
		{
			// Exactly one pass both selects matches and unselects the rest, so each entry fires
			// one of its two callbacks.
			if (path == entryElement.fullPath)
			{
				entryElement.Select();
			}
			else
			{
				entryElement.UnSelect();
			}
		}
	}
}

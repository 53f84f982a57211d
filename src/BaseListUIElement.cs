using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Base list UI element.
/// </summary>
[RequireComponent(typeof(dfControl))]
public class BaseListUIElement : MonoBehaviour {
	public Action<BaseListUIElement> onSelected;
	public Action<BaseListUIElement> onUnSelected;
	public Action<BaseListUIElement> onActivated;

	public int positionInGroup = -1;
	public string toolTip = string.Empty;

	public string caption = "Entry";

	protected bool _isSelected;
	protected dfControl _rootControl;

	protected string _fullPath = string.Empty;
	public string fullPath { get { return _fullPath; } }

	protected string _pathRoot = string.Empty;
	public string pathRoot { get { return _pathRoot; }}
	
	protected string _elementID = string.Empty;
	public string elementID { get { return _elementID; }}

	/// <summary>
	/// Sets the path.
	/// </summary>
	/// <param name="path">Path.</param>
	public virtual void SetPath(string path)
	{
		_fullPath = path;
		// For "a/b/c" the root becomes "a/b" and the id "c"; a path with no folder gives an empty
		// root.
		_pathRoot = Path.GetDirectoryName(path);
		_elementID = Path.GetFileName(path);
		
		// Renames the scene object after the id, so entries sharing a file name share a name.
		gameObject.name = _elementID;
	}

	/// <summary>
	/// Start this instance.
	/// </summary>
	protected virtual void Start()
	{
		//NOTHING FOR NOW
	}

	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected virtual void Awake()
	{
		// Cached in Awake; Show, Hide and IsVisible rely on it and run into a null if no dfControl
		// exists.
		_rootControl = GetComponent<dfControl>();
	}

	/// <summary>
	/// Select this instance.
	/// </summary>
	public virtual void Select()
	{
		// Callbacks fire even when the state does not change, so handlers must tolerate repeats.
		_isSelected = true;

		if (onSelected != null)
		{
			onSelected(this);
		}
	}

	/// <summary>
	/// Uns the select.
	/// </summary>
	public virtual void UnSelect()
	{
		_isSelected = false;
		
		if (onUnSelected != null)
		{
			onUnSelected(this);
		}
	}

	/// <summary>
	/// Show this instance.
	/// </summary>
	public virtual void Show()
	{
		_rootControl.IsVisible = true;
	}

	/// <summary>
	/// Hide this instance.
	/// </summary>
	public virtual void Hide()
	{
		_rootControl.IsVisible = false;
	}

	/// <summary>
	/// Determines if this element is visble.
	/// </summary>
	/// <returns><c>true</c> if this instance is visble; otherwise, <c>false</c>.</returns>
	public virtual bool IsVisible()
	{
		return _rootControl.IsVisible;
	}

	/// <summary>
	/// Activate this instance.
	/// </summary>
	public virtual void Activate()
	{
		if (onActivated != null)
		{
			onActivated(this);
		}
	}

	/// <summary>
	/// Destroy this instance.
	/// </summary>
	public void Destroy()
	{
		// Calls the static Object.Destroy on the whole game object, not only this component.
		Destroy(this.gameObject);
	}	
}

using UnityEngine;

/// <summary>
/// Base class for a tile.
/// </summary>
public abstract class UITile : MonoBehaviour
{
    [SerializeField]
	public UITile Left;
    [SerializeField]
	public UITile Right;
    [SerializeField]
	public UITile Up;
    [SerializeField]
	public UITile Down;

    
	/// <summary>
	/// Called when the menu cursor enters a tile.
	/// </summary>
	public abstract void Highlight();

	/// <summary>
	/// Called when the menu cursor exits a tile.
	/// </summary>
	public abstract void Unhighlight();

	/// <summary>
	/// Called when player selects a tile.
	/// </summary>
	public abstract void Select();

	/// <summary>
	/// Called when menu opens, closes or the tile is deselected in some other way.
	/// </summary>
	public abstract void Deselect();

	/// <summary>
	/// Every tile starts unhighlighted; subclasses must be ready to unhighlight in Awake.
	/// </summary>
	private void Awake()
	{
		Unhighlight();
	}
}

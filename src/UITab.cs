using UnityEngine;

/// <summary>
/// One tab of a UITabGroup.
/// </summary>
public abstract class UITab : MonoBehaviour
{
	public abstract void Select();

	public abstract void Deselect();
}

using UnityEngine;

public static class GameObjectExtensions
{
	/// <summary>
	/// Instantiates the object under parent (null: at the root). Each flag keeps the original's local
	/// position, rotation or scale under the new parent; a cleared flag resets it to zero, identity
	/// or one.
	/// </summary>
	public static GameObject Clone(this GameObject original, Transform parent, bool keepLocalPosition = true, bool keepLocalRotation = true, bool keepLocalScale = true)
	{
		Transform source = original.transform;
		GameObject clone = (GameObject)Object.Instantiate(original);
		Transform transform = clone.transform;
		transform.parent = parent;
		transform.localPosition = keepLocalPosition ? source.localPosition : Vector3.zero;
		transform.localRotation = keepLocalRotation ? source.localRotation : Quaternion.identity;
		transform.localScale = keepLocalScale ? source.localScale : Vector3.one;
		return clone;
	}
}

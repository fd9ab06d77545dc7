/*
 * Each helper reads the position into a local Vector3, changes one component and assigns the whole
 * vector back, because the position property returns a struct copy whose fields cannot be set in
 * place.
 */
using UnityEngine;

/// <summary>
/// Sets one coordinate of a transform's world (SetX/SetY/SetZ) or local (SetLocalY) position.
/// </summary>
public static class TransformExtensions
{
	public static void SetX(this Transform transform, float x)
	{
		Vector3 position = transform.position;
		position.x = x;
		transform.position = position;
	}

	public static void SetY(this Transform transform, float y)
	{
		Vector3 position = transform.position;
		position.y = y;
		transform.position = position;
	}

	public static void SetZ(this Transform transform, float z)
	{
		Vector3 position = transform.position;
		position.z = z;
		transform.position = position;
	}

	public static void SetLocalY(this Transform transform, float y)
	{
		// Local position is relative to the parent, so the world y of a child can differ from the
		// value set here.
		Vector3 position = transform.localPosition;
		position.y = y;
		transform.localPosition = position;
	}
}

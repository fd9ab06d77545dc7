using UnityEngine;

public static class BoundsExtensions
{
	/// <summary>
	/// True when other lies wholly inside bounds (touching faces count as inside).
	/// </summary>
	public static bool Contains(this Bounds bounds, Bounds other)
	{
		return bounds.Contains(other.min) && bounds.Contains(other.max);
	}
}

using UnityEngine;
using System;

/// <summary>
/// Trigger relay: calls Action with the collider that entered this object's trigger, so another
/// behaviour (e.g. FallingPlatform) can react to a trigger on a different object.
/// </summary>
public class OnTriggerEnterAction : MonoBehaviour
{
	public Action<Collider> Action;

	private void OnTriggerEnter(Collider other)
	{
		if (Action != null)
		{
			Action(other);
		}
	}
}

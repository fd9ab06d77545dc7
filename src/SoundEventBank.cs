/*
 * A ScriptableObject asset that stores a serialized list of sound events.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundEventBank : ScriptableObject
{
	public List<SoundEvent> SoundEvents;
}

using UnityEngine;

[System.Serializable]
public class SoundEvent
{
	public float Weight = 1.0f;
	public float Volume = 1.0f;
	public AudioClip AudioClip;
	public string EventName;
	public bool Loop;
	public bool StopWhenSourceDies;
	public int Priority = 1;
	public int GroupID;

	// Each sound event has a back-reference to the event bank that holds it.
	[System.NonSerialized]
	public string BankName;
	
	/// <summary>
	/// Copies every field except BankName, so the clone's BankName stays null until set. The
	/// AudioClip reference is shared.
	/// </summary>
	public SoundEvent Clone()
	{
		return new SoundEvent( )
		{
			Weight = Weight,
			Volume = Volume,
			AudioClip = AudioClip,
			EventName = EventName,
			Loop = Loop,
			StopWhenSourceDies = StopWhenSourceDies,
			Priority = Priority,
			GroupID = GroupID
		};
	}
}

/*
 * Plays one SoundEvent through an AudioSource parented under the SoundManager, optionally
 * following a transform. Create either builds a new object or copies a given emitter, then sets
 * the attachment, event, channel and flags; Play must come after that, because it reads the clip,
 * loop and priority from the event. Each frame Update moves the emitter to the attached transform
 * unless the Static flag is set. It then either stops playback, when the event asks to stop once
 * its source is gone, or recomputes the volume.
 */
using UnityEngine;

[AddComponentMenu("Ralritor/Sound Emitter")]
public class SoundEmitter : MonoBehaviour
{
	public float Pitch
	{
		get
		{
			return Source.pitch;
		}
		
		set
		{
			Source.pitch = value;
		}
	}
	
	public static SoundEmitter Create( SoundEmitter emitterToClone, Transform attachedTo, SoundEvent ev, SoundManager.Channel channel, SoundManager.PlaybackFlags flags )
	{
		GameObject emitterGameObject;
		SoundEmitter emitter;
		
		if( !emitterToClone ) 
		{
			emitterGameObject = new GameObject( "SoundEmitter" );
			emitter = emitterGameObject.AddComponent<SoundEmitter>();
			emitter.Source = emitterGameObject.AddComponent<AudioSource>();
		}
		else
		{
			emitterGameObject = emitterToClone.gameObject.Clone( null, false, false, false );
			emitterGameObject.SetActive( true );
			emitter = emitterGameObject.GetComponent<SoundEmitter>();
			emitter.Source = emitterGameObject.GetComponent<AudioSource>();
			if( !emitter.Source ) emitter.Source = emitterGameObject.AddComponent<AudioSource>();
		}
		
		
		emitterGameObject.name = "SoundEmitter";
		emitterGameObject.transform.parent = SoundManager.Instance.transform;
		// The position is copied once here; after that, Update only re-syncs it on frames where
		// the transform reports hasChanged.
		emitterGameObject.transform.position = attachedTo.position;
		emitter.AttachedTo = attachedTo;
		emitter.SoundEvent = ev;
		
		emitter.Channel = channel;
		emitter.Flags = flags;
		
		return emitter;
	}
	
	public string SoundEventName { get { return SoundEvent.EventName; } }

	protected Transform AttachedTo;
	protected AudioSource Source;
	protected SoundEvent SoundEvent;

	protected SoundManager.Channel Channel;
	protected SoundManager.PlaybackFlags Flags;

	float _localVolume = 1.0f;
	public float LocalVolume
	{
		get { return _localVolume; }
		set { _localVolume = value; UpdateVolume(); }
	}
	
	public void Awake()
	{
		Source = gameObject.AddComponent<AudioSource>();
	}

	public void Update()
	{
		if( ( Flags & SoundManager.PlaybackFlags.Static ) == 0)
		{
			if( AttachedTo != null )
			{
				if( AttachedTo.hasChanged )
					transform.position = AttachedTo.position;

			}
		}
		// Unity's overloaded == makes a destroyed transform compare equal to null, so this also
		// catches the source object being destroyed.
		if( SoundEvent.StopWhenSourceDies && AttachedTo == null )
		{
			Source.Stop();
		}
		else
		{
			UpdateVolume();
		}
	}
	
	public void Play()
	{ 
		Source.clip = SoundEvent.AudioClip;
		Source.loop = SoundEvent.Loop;
		Source.priority = SoundEvent.Priority;
		UpdateVolume();		
		Source.Play();
		
	}

	public void UpdateVolume()
	{
		if( Source != null )
		{
			// The channel enum value indexes both manager arrays. For example, LocalVolume 0.5,
			// event Volume 0.8, channel volume 1 and duck 0.5 give 0.2.
			float volume = LocalVolume * SoundEvent.Volume * SoundManager.Instance.ChannelVolumes[ (int)Channel ] * SoundManager.Instance.ChannelDucks[ (int)Channel ];
			Source.volume = volume;
		}
	}
	
	public void Stop()
	{
		if( Source )
			Source.Stop();
	}
	
	/// <summary>
	/// A looping source keeps this false until it is stopped.
	/// </summary>
	public bool Finished { get { return (Source == null) || (! Source.isPlaying ); } }
}

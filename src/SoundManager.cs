using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays the events of the loaded sound banks through SoundEmitters parented under this object.
/// Each channel has a volume and a duck, and an emitter's volume is event volume × channel volume
/// × channel duck. Banks are counted: a bank loaded twice stays loaded until unloaded twice. One
/// music track plays at a time. Finished emitters are destroyed each frame.
/// </summary>
public class SoundManager : ManualSingleton<SoundManager>
{
	// The numbers index ChannelVolumes and ChannelDucks. No caller uses 1, so it has no name but
	// keeps its slot in the arrays.
	public enum Channel
	{
		Music = 0,
		VO = 2,
		FX = 3
	}

	[System.Flags]
	public enum PlaybackFlags
	{
		None = 0,
		// The emitter stays where it was created instead of following its target.
		Static = 1
	}

	private const int ChannelCount = (int)Channel.FX + 1;

	public float[] ChannelVolumes = NewChannelArray();
	public float[] ChannelDucks = NewChannelArray();

	private readonly Dictionary<string, int> _bankRefCounts = new Dictionary<string, int>();
	// Events of every loaded bank by event name; each event's BankName says which bank holds it.
	private readonly Dictionary<string, List<SoundEvent>> _events = new Dictionary<string, List<SoundEvent>>();
	private readonly List<SoundEmitter> _emitters = new List<SoundEmitter>();
	private SoundEmitter _music;

	private static float[] NewChannelArray()
	{
		float[] values = new float[ChannelCount];
		for( int i = 0; i < values.Length; i++ )
		{
			values[i] = 1f;
		}
		return values;
	}

	/// <summary>
	/// Loads the bank from Resources on its first load; later loads only count. A bank that cannot
	/// be found is not counted.
	/// </summary>
	public void LoadEventBank( string bankName )
	{
		int count;
		if( _bankRefCounts.TryGetValue( bankName, out count ) )
		{
			_bankRefCounts[bankName] = count + 1;
			return;
		}

		SoundEventBank bank = Resources.Load<SoundEventBank>( bankName );
		if( bank == null )
		{
			Debug.LogWarning( string.Format( "Sound bank '{0}' not found", bankName ) );
			return;
		}

		_bankRefCounts[bankName] = 1;
		if( bank.SoundEvents == null )
		{
			return;
		}
		foreach( SoundEvent bankEvent in bank.SoundEvents )
		{
			SoundEvent ev = bankEvent.Clone();
			ev.BankName = bankName;
			List<SoundEvent> sameName;
			if( !_events.TryGetValue( ev.EventName, out sameName ) )
			{
				sameName = new List<SoundEvent>();
				_events[ev.EventName] = sameName;
			}
			sameName.Add( ev );
		}
	}

	/// <summary>
	/// Drops the bank's events when its count reaches zero. Sounds already playing carry on.
	/// </summary>
	public void UnloadEventBank( string bankName )
	{
		int count;
		if( !_bankRefCounts.TryGetValue( bankName, out count ) )
		{
			Debug.LogWarning( string.Format( "Sound bank '{0}' is not loaded", bankName ) );
			return;
		}
		if( count > 1 )
		{
			_bankRefCounts[bankName] = count - 1;
			return;
		}

		_bankRefCounts.Remove( bankName );
		List<string> emptied = new List<string>();
		foreach( KeyValuePair<string, List<SoundEvent>> entry in _events )
		{
			entry.Value.RemoveAll( ev => ev.BankName == bankName );
			if( entry.Value.Count == 0 )
			{
				emptied.Add( entry.Key );
			}
		}
		foreach( string eventName in emptied )
		{
			_events.Remove( eventName );
		}
	}

	public int GetEventBankRefCount( string bankName )
	{
		int count;
		return _bankRefCounts.TryGetValue( bankName, out count ) ? count : 0;
	}

	/// <summary>
	/// Plays one of the loaded events named eventName, chosen by Weight, following attachTo (this
	/// object when null). A non-empty bankName limits the choice to that bank. An unknown event
	/// gives an emitter that is already finished, never null.
	/// </summary>
	public SoundEmitter Play( string eventName, Channel channel = Channel.FX, PlaybackFlags flags = PlaybackFlags.None, Transform attachTo = null, string bankName = "" )
	{
		if( attachTo == null )
		{
			attachTo = transform;
		}

		SoundEvent ev = PickEvent( eventName, bankName );
		bool known = ev != null;
		if( !known )
		{
			Debug.LogWarning( string.Format( "Sound event '{0}' is not in a loaded bank", eventName ) );
			ev = new SoundEvent { EventName = eventName };
		}

		SoundEmitter emitter = SoundEmitter.Create( null, attachTo, ev, channel, flags );
		_emitters.Add( emitter );
		if( known )
		{
			emitter.Play();
		}
		return emitter;
	}

	/// <summary>
	/// Plays on the VO channel.
	/// </summary>
	public SoundEmitter PlaySpeech( string eventName )
	{
		return Play( eventName, Channel.VO );
	}

	/// <summary>
	/// Stops the current music and plays this track, unless keepIfPlaying is set and this track is
	/// already the one playing, which then carries on uninterrupted.
	/// </summary>
	public SoundEmitter PlayMusic( string eventName, bool keepIfPlaying = false )
	{
		if( _music != null && !_music.Finished )
		{
			if( keepIfPlaying && _music.SoundEventName == eventName )
			{
				return _music;
			}
			_music.Stop();
		}
		_music = Play( eventName, Channel.Music );
		return _music;
	}

	/// <summary>
	/// Sets the music channel's duck and applies it to the playing music at once.
	/// </summary>
	public void SetMusicDuck( float duck )
	{
		ChannelDucks[(int)Channel.Music] = duck;
		if( _music != null )
		{
			_music.UpdateVolume();
		}
	}

	public static SoundEmitter PlaySound( string eventName, Transform attachTo, string bankName, Channel channel )
	{
		return Instance.Play( eventName, channel, PlaybackFlags.None, attachTo, bankName );
	}

	private SoundEvent PickEvent( string eventName, string bankName )
	{
		List<SoundEvent> sameName;
		if( eventName == null || !_events.TryGetValue( eventName, out sameName ) )
		{
			return null;
		}

		List<SoundEvent> candidates = string.IsNullOrEmpty( bankName ) ? sameName : sameName.FindAll( ev => ev.BankName == bankName );
		if( candidates.Count == 0 )
		{
			return null;
		}

		float total = 0f;
		foreach( SoundEvent ev in candidates )
		{
			total += Mathf.Max( ev.Weight, 0f );
		}
		// With no positive weight every event is equally likely.
		if( total <= 0f )
		{
			return candidates[Random.Range( 0, candidates.Count )];
		}

		float pick = Random.value * total;
		SoundEvent chosen = null;
		foreach( SoundEvent ev in candidates )
		{
			if( ev.Weight <= 0f )
			{
				continue;
			}
			chosen = ev;
			pick -= ev.Weight;
			if( pick < 0f )
			{
				break;
			}
		}
		return chosen;
	}

	private void Update()
	{
		for( int i = _emitters.Count - 1; i >= 0; i-- )
		{
			SoundEmitter emitter = _emitters[i];
			if( emitter == null )
			{
				_emitters.RemoveAt( i );
			}
			else if( emitter.Finished )
			{
				_emitters.RemoveAt( i );
				Destroy( emitter.gameObject );
			}
		}
	}
}

// Engine stand-in (UnityEngine replacement for running the game on .NET): audio sources (nothing is heard; playback time is kept).
namespace UnityEngine
{
	// Plays in real time scaled by pitch; a non-looping clip stops after its length, and a clip
	// of length 0 (the blank placeholders) stops on the next frame.
	public class AudioSource : Behaviour
	{
		private bool _playing;
		private float _position;
		private float _lastTime;
		private int _startFrame;
		private float _pitch = 1f;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public int priority { get; set; } = 128;
		public float volume { get; set; } = 1f;

		public float pitch
		{
			get { return _pitch; }
			set { Advance(); _pitch = value; }
		}

		public void Play()
		{
			_playing = true;
			_position = 0f;
			_lastTime = Time.realtimeSinceStartup;
			_startFrame = Time.frameCount;
		}

		public void Stop()
		{
			_playing = false;
			_position = 0f;
		}

		public bool isPlaying
		{
			get
			{
				Advance();
				return _playing;
			}
		}

		private void Advance()
		{
			if (!_playing)
			{
				return;
			}
			float now = Time.realtimeSinceStartup;
			_position += (now - _lastTime) * Mathf.Abs(_pitch);
			_lastTime = now;
			float length = clip != null ? clip.length : 0f;
			if (clip == null || (!loop && Time.frameCount > _startFrame && _position >= length))
			{
				_playing = false;
				_position = 0f;
			}
		}
	}
}

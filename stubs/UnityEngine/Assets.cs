// Engine stand-in (UnityEngine replacement for running the game on .NET): plain asset classes (materials, textures, sprites, fonts, clips).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		// Property tables are copied before the first write by a material that did not create them,
		// so a member-wise copy (Instantiate, Renderer.material) never writes into its source.
		private Dictionary<string, object> _props;
		private Material _propsOwner;
		// The renderer this material is the own copy of (Renderer.material).
		internal Renderer instanceOwner;

		public Material()
		{
		}

		internal Material Copy()
		{
			Material m = (Material)MemberwiseClone();
			m.name = name + " (Instance)";
			return m;
		}

		private Dictionary<string, object> Writable()
		{
			if (_props == null || _propsOwner != this)
			{
				_props = _props == null ? new Dictionary<string, object>() : new Dictionary<string, object>(_props);
				_propsOwner = this;
			}
			return _props;
		}

		private T Get<T>(string property, T fallback)
		{
			object v;
			return _props != null && _props.TryGetValue(property, out v) && v is T ? (T)v : fallback;
		}

		// A blank material has the usual main colour and texture; any other property exists once set.
		public bool HasProperty(string propertyName)
		{
			return propertyName == "_Color" || propertyName == "_MainTex" || (_props != null && _props.ContainsKey(propertyName));
		}

		public void SetColor(string propertyName, Color color) { Writable()[propertyName] = color; }
		public void SetFloat(string propertyName, float value) { Writable()[propertyName] = value; }
		public void SetTexture(string propertyName, Texture texture) { Writable()[propertyName] = texture; }

		public Color color
		{
			get { return Get("_Color", Color.white); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return Get<Texture>("_MainTex", null); }
		}

		public Vector2 mainTextureScale
		{
			get { return Get("_MainTex_Scale", new Vector2(1f, 1f)); }
			set { Writable()["_MainTex_Scale"] = value; }
		}
	}

	public class Texture : Object
	{
	}

	public class Texture2D : Texture
	{
	}

	// A movie plays in real time for its duration; a blank movie (duration 0) ends on the next frame.
	public class MovieTexture : Texture
	{
		internal float duration;
		private bool _playing;
		private float _startTime;
		private int _startFrame;

		public void Play()
		{
			_playing = true;
			_startTime = Time.realtimeSinceStartup;
			_startFrame = Time.frameCount;
		}

		public bool isPlaying
		{
			get
			{
				if (_playing && Time.frameCount > _startFrame && Time.realtimeSinceStartup - _startTime >= duration)
				{
					_playing = false;
				}
				return _playing;
			}
		}
	}

	public class Sprite : Object
	{
	}

	public class Font : Object
	{
	}

	public class AudioClip : Object
	{
		// Seconds; blank placeholder clips are 0 long.
		public float length { get; internal set; }
	}
}

// Engine stand-in (UnityEngine replacement for running the game on .NET): the animator (parameters and current states, nothing is posed).
using System.Collections.Generic;

namespace UnityEngine
{
	// Each layer is in one state at a time. A state is entered by a trigger, or by a bool
	// parameter turning true, and is left for the layer's default state once it has played for
	// its length (at least one frame). The states come from AddState, as the controller asset would
	// hold them; an animator with none described enters, on layer 0, a state named and tagged after
	// each trigger set, one frame long. Time is the scaled game time times speed.
	public class Animator : Behaviour
	{
		private sealed class StateDef
		{
			public int Layer;
			public string Tag;
			public float Length;
			public string Parameter;
		}

		private sealed class Runtime
		{
			public Animator Owner;
			public Dictionary<string, object> Parameters = new Dictionary<string, object>();
			public Dictionary<int, float> LayerWeights = new Dictionary<int, float>();
			public Dictionary<int, Current> Layers = new Dictionary<int, Current>();
			public float LastTime;
		}

		private sealed class Current
		{
			public StateDef Def;
			public float Elapsed;
			public int EnteredFrame;
		}

		// The controller's states are shared by copies (as the controller asset is); the runtime
		// values belong to the animator that made them.
		private List<StateDef> _states = new List<StateDef>();
		private Runtime _runtime;
		private float _speed = 1f;

		// Host hook (not Unity API): describes one state of the animator controller, as the
		// controller asset would. parameter is the trigger or bool that enters the state; null
		// makes it the layer's default state.
		public void AddState(int layer, string tag, float length, string parameter)
		{
			List<StateDef> states = new List<StateDef>(_states);
			states.Add(new StateDef { Layer = layer, Tag = tag, Length = length, Parameter = parameter });
			_states = states;
		}

		private Runtime State
		{
			get
			{
				if (_runtime == null || _runtime.Owner != this)
				{
					_runtime = new Runtime { Owner = this, LastTime = Time.time };
				}
				return _runtime;
			}
		}

		public float speed
		{
			get { return _speed; }
			set { Advance(); _speed = value; }
		}

		public void SetTrigger(string name)
		{
			Advance();
			State.Parameters[name] = true;
			Enter(name, true);
		}

		public void ResetTrigger(string name)
		{
			State.Parameters[name] = false;
		}

		public void SetBool(string name, bool value)
		{
			Advance();
			object old;
			bool was = State.Parameters.TryGetValue(name, out old) && old is bool && (bool)old;
			State.Parameters[name] = value;
			if (value && !was)
			{
				Enter(name, false);
			}
		}

		public void SetFloat(string name, float value)
		{
			State.Parameters[name] = value;
		}

		public void SetLayerWeight(int layerIndex, float weight)
		{
			State.LayerWeights[layerIndex] = weight;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			Advance();
			Current current;
			StateDef def = State.Layers.TryGetValue(layerIndex, out current) ? current.Def : DefaultState(layerIndex);
			return new AnimatorStateInfo(def != null ? def.Tag : string.Empty);
		}

		private StateDef DefaultState(int layer)
		{
			foreach (StateDef def in _states)
			{
				if (def.Layer == layer && def.Parameter == null)
				{
					return def;
				}
			}
			return null;
		}

		private void Enter(string parameter, bool trigger)
		{
			bool entered = false;
			foreach (StateDef def in _states)
			{
				if (def.Parameter == parameter)
				{
					State.Layers[def.Layer] = new Current { Def = def, EnteredFrame = Time.frameCount };
					entered = true;
				}
			}
			if (_states.Count == 0 && trigger)
			{
				State.Layers[0] = new Current { Def = new StateDef { Tag = parameter, Parameter = parameter }, EnteredFrame = Time.frameCount };
				entered = true;
			}
			if (entered && trigger)
			{
				State.Parameters[parameter] = false;
			}
		}

		private void Advance()
		{
			Runtime rt = State;
			float now = Time.time;
			float dt = (now - rt.LastTime) * _speed;
			rt.LastTime = now;
			List<int> finished = null;
			foreach (KeyValuePair<int, Current> layer in rt.Layers)
			{
				Current c = layer.Value;
				c.Elapsed += dt;
				if (Time.frameCount > c.EnteredFrame && c.Elapsed >= c.Def.Length && _speed != 0f)
				{
					(finished ?? (finished = new List<int>())).Add(layer.Key);
				}
			}
			if (finished != null)
			{
				foreach (int layer in finished)
				{
					rt.Layers.Remove(layer);
				}
			}
		}
	}

	public struct AnimatorStateInfo
	{
		private readonly string _tag;

		internal AnimatorStateInfo(string tag)
		{
			_tag = tag;
		}

		public bool IsTag(string tag)
		{
			return (_tag ?? string.Empty) == tag;
		}
	}
}

// Engine stand-in (UnityEngine replacement for running the game on .NET): keyboard input and typed text set by the host.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		private static readonly HashSet<KeyCode> _pending = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
		private static string _pendingString = string.Empty;
		private static string _inputString = string.Empty;

		public static bool GetKey(KeyCode key)
		{
			return _held.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return _down.Contains(key);
		}

		// Characters typed during this frame ('\b' for backspace, '\n' for return).
		public static string inputString
		{
			get { return _inputString; }
		}

		// Host hooks (not Unity API), called by EngineHost. Key and string changes show from the next frame.
		internal static void HostSetKey(KeyCode key, bool down)
		{
			if (down)
			{
				_pending.Add(key);
			}
			else
			{
				_pending.Remove(key);
			}
		}

		internal static void HostSetString(string s)
		{
			_pendingString = s ?? string.Empty;
		}

		internal static void HostBeginFrame()
		{
			_down.Clear();
			foreach (KeyCode k in _pending)
			{
				if (!_held.Contains(k))
				{
					_down.Add(k);
				}
			}
			_held.Clear();
			_held.UnionWith(_pending);
			_inputString = _pendingString;
			_pendingString = string.Empty;
		}

		internal static void HostReset()
		{
			_pending.Clear();
			_held.Clear();
			_down.Clear();
			_pendingString = string.Empty;
			_inputString = string.Empty;
		}
	}
}

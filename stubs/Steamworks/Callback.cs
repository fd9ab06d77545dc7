// Steam client stand-in (Steamworks replacement for running the game on .NET): callback registration.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public sealed class Callback<T> where T : struct
	{
		public delegate void DispatchDelegate(T param);

		private Callback()
		{
		}

		// The handler stays registered until SteamAPI.Shutdown; queued data of type T reaches it
		// through SteamAPI.RunCallbacks.
		public static Callback<T> Create(DispatchDelegate func)
		{
			List<Delegate> list;
			if (!SteamAPI.Handlers.TryGetValue(typeof(T), out list))
			{
				list = new List<Delegate>();
				SteamAPI.Handlers[typeof(T)] = list;
			}
			list.Add(func);
			return new Callback<T>();
		}
	}
}

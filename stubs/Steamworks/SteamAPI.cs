// Steam client stand-in (Steamworks replacement for running the game on .NET): the client in this process.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamAPI
	{
		internal static readonly Dictionary<Type, List<Delegate>> Handlers = new Dictionary<Type, List<Delegate>>();
		private static readonly Queue<Action> pending = new Queue<Action>();
		internal static bool Initialized;

		public static bool Init()
		{
			Initialized = true;
			return true;
		}

		public static bool IsSteamRunning()
		{
			return Initialized;
		}

		// Delivers the callbacks queued before this call; ones queued by the handlers wait for the
		// next call.
		public static void RunCallbacks()
		{
			int count = pending.Count;
			for (int i = 0; i < count; i++)
			{
				pending.Dequeue()();
			}
		}

		// Ends this process's Steam session: this user leaves every lobby (and, being their only
		// member, they are gone), pending callbacks are dropped and handlers are released.
		public static void Shutdown()
		{
			Initialized = false;
			pending.Clear();
			Handlers.Clear();
			SteamMatchmaking.LeaveAll();
			SteamHost.InviteDialogLobby = CSteamID.Nil;
		}

		internal static void Post<T>(T data) where T : struct
		{
			Post(() => data);
		}

		// The data is made when the callback is delivered.
		internal static void Post<T>(Func<T> make) where T : struct
		{
			pending.Enqueue(() =>
			{
				T data = make();
				List<Delegate> list;
				if (Handlers.TryGetValue(typeof(T), out list))
				{
					foreach (Delegate d in list.ToArray())
					{
						((Callback<T>.DispatchDelegate)d)(data);
					}
				}
			});
		}
	}
}

// Engine stand-in (UnityEngine replacement for running the game on .NET): legacy networking on a machine with no peers.
using System;
using System.Reflection;

namespace UnityEngine
{
	public enum RPCMode
	{
		Server = 0,
		Others = 1,
		All = 2,
		OthersBuffered = 5,
		AllBuffered = 6
	}

	public enum NetworkConnectionError
	{
		NoError = 0,
		ConnectionFailed = 15
	}

	public enum NetworkDisconnection
	{
		Disconnected = 19
	}

	public enum MasterServerEvent
	{
		HostListReceived = 4
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RPC : Attribute
	{
	}

	// A connection endpoint; this process is player 0 (the server's number).
	public struct NetworkPlayer : IEquatable<NetworkPlayer>
	{
		private readonly int _index;

		internal NetworkPlayer(int index)
		{
			_index = index;
		}

		public bool Equals(NetworkPlayer other) { return _index == other._index; }
		public override bool Equals(object obj) { return obj is NetworkPlayer && Equals((NetworkPlayer)obj); }
		public override int GetHashCode() { return _index; }
		public override string ToString() { return _index.ToString(); }
		public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a._index == b._index; }
		public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a._index != b._index; }
	}

	public struct NetworkMessageInfo
	{
		internal NetworkMessageInfo(NetworkPlayer sender, double timestamp)
		{
			this.sender = sender;
			this.timestamp = timestamp;
		}

		public NetworkPlayer sender { get; private set; }
		public double timestamp { get; private set; }
	}

	public sealed class HostData
	{
	}

	// Nothing is ever connected: a server has no clients, connecting fails, and messages meant only
	// for other machines go nowhere.
	public static class Network
	{
		private static bool _server;

		// Called by EngineHost.Reset: back to offline.
		internal static void Reset()
		{
			_server = false;
			isMessageQueueRunning = true;
		}

		public static bool isServer { get { return _server; } }
		public static bool isClient { get { return false; } }
		public static NetworkPlayer player { get { return new NetworkPlayer(0); } }
		public static NetworkPlayer[] connections { get { return new NetworkPlayer[0]; } }
		public static double time { get { return Time.realtimeSinceStartup; } }
		public static bool isMessageQueueRunning { get; set; } = true;

		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			_server = true;
			EngineHost.SendToAll("OnServerInitialized");
			return NetworkConnectionError.NoError;
		}

		public static NetworkConnectionError Connect(string IP, int remotePort)
		{
			return FailConnect();
		}

		public static NetworkConnectionError Connect(HostData hostData)
		{
			return FailConnect();
		}

		private static NetworkConnectionError FailConnect()
		{
			EngineHost.SendToAll("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
			return NetworkConnectionError.ConnectionFailed;
		}

		public static void Disconnect()
		{
			if (_server)
			{
				_server = false;
				EngineHost.SendToAll("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
			}
		}

		// No client is connected, so there is no one to close.
		public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
		{
		}

		public static bool HavePublicAddress()
		{
			return false;
		}

		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
		{
			if (!_server)
			{
				Debug.LogError("Failed Network.Instantiate because we are not connected.");
				return null;
			}
			return Object.Instantiate(prefab, position, rotation);
		}

		public static void Destroy(GameObject gameObject)
		{
			Object.Destroy(gameObject);
		}

		// No RPC is buffered for later clients, so there is nothing to remove.
		public static void RemoveRPCsInGroup(int group)
		{
		}

		public static void SetLevelPrefix(int prefix)
		{
		}

		public static void SetSendingEnabled(int group, bool enabled)
		{
		}
	}

	public class NetworkView : Behaviour
	{
		// Runs at once here for All, AllBuffered, and Server when this process is the server.
		public void RPC(string name, RPCMode mode, params object[] args)
		{
			if (mode == RPCMode.All || mode == RPCMode.AllBuffered || (mode == RPCMode.Server && Network.isServer))
			{
				Run(name, args);
			}
		}

		// Runs at once when the target is this process.
		public void RPC(string name, NetworkPlayer target, params object[] args)
		{
			if (target == Network.player)
			{
				Run(name, args);
			}
		}

		// Calls the named [RPC] method (any access level) of each script on this object; a last
		// NetworkMessageInfo parameter gets this process as sender. Failures are logged, as the
		// engine does.
		private void Run(string name, object[] args)
		{
			args = args ?? new object[0];
			bool found = false;
			foreach (MonoBehaviour script in gameObject.GetComponents<MonoBehaviour>())
			{
				MethodInfo method = FindRPC(script.GetType(), name);
				if (method == null)
				{
					continue;
				}
				found = true;
				ParameterInfo[] parameters = method.GetParameters();
				object[] callArgs = args;
				if (parameters.Length == args.Length + 1 && parameters[args.Length].ParameterType == typeof(NetworkMessageInfo))
				{
					callArgs = new object[args.Length + 1];
					Array.Copy(args, callArgs, args.Length);
					callArgs[args.Length] = new NetworkMessageInfo(Network.player, Network.time);
				}
				if (!Fits(parameters, callArgs))
				{
					Debug.LogError("Sending RPC '" + name + "' failed because the number or type of supplied parameters does not match the RPC declaration.");
					continue;
				}
				try
				{
					method.Invoke(script, callArgs);
				}
				catch (TargetInvocationException e)
				{
					Debug.LogExceptionInternal(e.InnerException ?? e);
				}
			}
			if (!found)
			{
				Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to'" + gameObject.name + "'");
			}
		}

		private static MethodInfo FindRPC(Type type, string name)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && m.IsDefined(typeof(RPC), true))
					{
						return m;
					}
				}
			}
			return null;
		}

		private static bool Fits(ParameterInfo[] parameters, object[] args)
		{
			if (parameters.Length != args.Length)
			{
				return false;
			}
			for (int i = 0; i < args.Length; i++)
			{
				Type p = parameters[i].ParameterType;
				if (args[i] == null ? p.IsValueType : !p.IsInstanceOfType(args[i]))
				{
					return false;
				}
			}
			return true;
		}
	}

	// There is no master server to register with or to send a host list.
	public static class MasterServer
	{
		public static void RegisterHost(string gameTypeName, string gameName)
		{
		}

		public static void UnregisterHost()
		{
		}

		public static void RequestHostList(string gameTypeName)
		{
		}

		public static HostData[] PollHostList()
		{
			return new HostData[0];
		}
	}
}

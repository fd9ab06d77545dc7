// Steam client stand-in (Steamworks replacement for running the game on .NET): the game server API.
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Steamworks
{
	public static class GameServer
	{
		internal static bool Initialized;

		public static bool Init(uint unIP, ushort usSteamPort, ushort usGamePort, ushort usQueryPort, EServerMode eServerMode, string pchVersionString)
		{
			Initialized = true;
			return true;
		}

		// Nothing here queues game server callbacks, so there is never anything to deliver.
		public static void RunCallbacks()
		{
		}

		public static void Shutdown()
		{
			SteamGameServer.LogOff();
			Initialized = false;
		}
	}

	public static class SteamGameServer
	{
		// Anonymous game server IDs: public universe, anonymous game server account type.
		private const ulong ANON_SERVER_ID_BASE = (1UL << 56) | (4UL << 52);

		private static uint nextServerNumber = 1;
		private static uint publicIP;
		private static CSteamID steamID;

		public static void LogOnAnonymous()
		{
			if (GameServer.Initialized)
			{
				publicIP = MachineAddress();
				steamID = new CSteamID(ANON_SERVER_ID_BASE + nextServerNumber++);
			}
		}

		// Steam sees this machine at its first IPv4 network address (loopback if it has none),
		// first octet in the high byte.
		private static uint MachineAddress()
		{
			foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
				{
					continue;
				}
				foreach (UnicastIPAddressInformation address in nic.GetIPProperties().UnicastAddresses)
				{
					if (address.Address.AddressFamily == AddressFamily.InterNetwork)
					{
						byte[] b = address.Address.GetAddressBytes();
						return (uint)b[0] << 24 | (uint)b[1] << 16 | (uint)b[2] << 8 | b[3];
					}
				}
			}
			return 0x7F000001;
		}

		public static void LogOff()
		{
			publicIP = 0;
			steamID = CSteamID.Nil;
		}

		// 0 until logged on.
		public static uint GetPublicIP()
		{
			return publicIP;
		}

		public static CSteamID GetSteamID()
		{
			return steamID;
		}
	}
}

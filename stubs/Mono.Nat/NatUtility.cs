// UPnP router stand-in (Mono.Nat replacement for running the game on .NET): discovery, which finds no router here
// unless the host gives one (NatHost.Router).
using System;

namespace Mono.Nat
{
	public static class NatUtility
	{
#pragma warning disable 0067
		// This machine has no UPnP router, so discovery raises these only for NatHost.Router.
		public static event EventHandler<DeviceEventArgs> DeviceFound;
		public static event EventHandler<DeviceEventArgs> DeviceLost;
#pragma warning restore 0067

		// No router answers the search on this machine unless the host gave one.
		public static void StartDiscovery()
		{
			if (NatHost.Router != null && DeviceFound != null)
			{
				DeviceFound(null, new DeviceEventArgs(NatHost.Router));
			}
		}

		public static void StopDiscovery()
		{
		}
	}
}

// UPnP router stand-in (Mono.Nat replacement for running the game on .NET): discovery, which finds no router here.
using System;

namespace Mono.Nat
{
	public static class NatUtility
	{
#pragma warning disable 0067
		// This machine has no UPnP router, so discovery never raises these.
		public static event EventHandler<DeviceEventArgs> DeviceFound;
		public static event EventHandler<DeviceEventArgs> DeviceLost;
#pragma warning restore 0067

		// No router answers the search on this machine, so there is nothing to start or stop.
		public static void StartDiscovery()
		{
		}

		public static void StopDiscovery()
		{
		}
	}
}

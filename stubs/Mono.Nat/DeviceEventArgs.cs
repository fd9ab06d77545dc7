// UPnP router stand-in (Mono.Nat replacement for running the game on .NET): device event data.
using System;

namespace Mono.Nat
{
	public class DeviceEventArgs : EventArgs
	{
		public DeviceEventArgs(INatDevice device)
		{
			Device = device;
		}

		public INatDevice Device { get; private set; }
	}
}

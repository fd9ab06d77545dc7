// UPnP router stand-in (Mono.Nat replacement for running the game on .NET): a router device.
using System;
using System.Net;

namespace Mono.Nat
{
	public interface INatDevice
	{
		IPAddress LocalAddress { get; }

		IAsyncResult BeginCreatePortMap(Mapping mapping, AsyncCallback callback, object asyncState);
	}
}

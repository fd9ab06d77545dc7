// UPnP router stand-in: host hook for the program and tests (NOT Mono.Nat API).
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace Mono.Nat
{
	public static class NatHost
	{
		// The router the next discovery finds; null (the default): this machine has no router.
		public static INatDevice Router;
	}

	// A router that maps every port asked for at once and sees this machine at LocalAddress.
	public class NatHostRouter : INatDevice
	{
		public readonly List<Mapping> Mappings = new List<Mapping>();

		public NatHostRouter(IPAddress localAddress)
		{
			LocalAddress = localAddress;
		}

		public IPAddress LocalAddress { get; private set; }

		public IAsyncResult BeginCreatePortMap(Mapping mapping, AsyncCallback callback, object asyncState)
		{
			Mappings.Add(mapping);
			IAsyncResult result = new Done(asyncState);
			if (callback != null)
			{
				callback(result);
			}
			return result;
		}

		private class Done : IAsyncResult
		{
			public Done(object state) { AsyncState = state; }
			public object AsyncState { get; private set; }
			public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
			public bool CompletedSynchronously { get { return true; } }
			public bool IsCompleted { get { return true; } }
		}
	}
}

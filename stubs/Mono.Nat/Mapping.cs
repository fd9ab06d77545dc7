// UPnP router stand-in (Mono.Nat replacement for running the game on .NET): port mappings.
namespace Mono.Nat
{
	public enum Protocol
	{
		Tcp,
		Udp,
	}

	public class Mapping
	{
		public Mapping(Protocol protocol, int privatePort, int publicPort)
		{
			Protocol = protocol;
			PrivatePort = privatePort;
			PublicPort = publicPort;
		}

		public Protocol Protocol { get; private set; }
		public int PrivatePort { get; private set; }
		public int PublicPort { get; private set; }
	}
}

// Steam client stand-in (Steamworks replacement for running the game on .NET): the signed-in user.
namespace Steamworks
{
	public static class SteamUser
	{
		// Individual account in the public universe, account number 1.
		internal static readonly CSteamID Me = new CSteamID(76561197960265728UL + 1);

		public static bool BLoggedOn()
		{
			return SteamAPI.Initialized;
		}

		public static CSteamID GetSteamID()
		{
			return SteamAPI.Initialized ? Me : CSteamID.Nil;
		}
	}
}

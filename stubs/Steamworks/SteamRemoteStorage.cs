// Steam client stand-in (Steamworks replacement for running the game on .NET): cloud storage, which is off.
namespace Steamworks
{
	public static class SteamRemoteStorage
	{
		public static bool IsCloudEnabledForAccount()
		{
			return false;
		}

		public static bool IsCloudEnabledForApp()
		{
			return false;
		}
	}
}

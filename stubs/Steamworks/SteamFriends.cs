// Steam client stand-in (Steamworks replacement for running the game on .NET): persona and overlay.
using System;

namespace Steamworks
{
	public static class SteamFriends
	{
		// The persona name is a setting: environment variable STEAM_PERSONA_NAME, default "Player".
		public static string GetPersonaName()
		{
			string name = Environment.GetEnvironmentVariable("STEAM_PERSONA_NAME");
			return string.IsNullOrEmpty(name) ? "Player" : name;
		}

		// The overlay is not drawn; the lobby it was opened for is kept in SteamHost.InviteDialogLobby.
		public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby)
		{
			SteamHost.InviteDialogLobby = steamIDLobby;
		}
	}
}

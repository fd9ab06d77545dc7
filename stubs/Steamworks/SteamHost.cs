// Steam client stand-in: host hooks for the program and tests (NOT Steamworks API).
namespace Steamworks
{
	public static class SteamHost
	{
		// The lobby of the last ActivateGameOverlayInviteDialog call (Nil if none since Shutdown).
		public static CSteamID InviteDialogLobby { get; internal set; }

		// What the overlay delivers when the user accepts an invite or "Join game" for a lobby:
		// queues GameLobbyJoinRequested_t for the next RunCallbacks.
		public static void AcceptInvite(CSteamID lobby)
		{
			SteamAPI.Post(new GameLobbyJoinRequested_t { m_steamIDLobby = lobby });
		}
	}
}

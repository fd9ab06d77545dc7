// Steam client stand-in (Steamworks replacement for running the game on .NET): callback data.
namespace Steamworks
{
	public struct LobbyCreated_t
	{
		public EResult m_eResult;
		public ulong m_ulSteamIDLobby;
	}

	public struct LobbyEnter_t
	{
		public ulong m_ulSteamIDLobby;
		// 1 success, 2 lobby does not exist, 3 not allowed (not joinable), 4 full.
		public uint m_EChatRoomEnterResponse;
	}

	public struct LobbyDataUpdate_t
	{
		public ulong m_ulSteamIDLobby;
	}

	public struct LobbyMatchList_t
	{
		public uint m_nLobbiesMatching;
	}

	public struct GameLobbyJoinRequested_t
	{
		public CSteamID m_steamIDLobby;
	}
}

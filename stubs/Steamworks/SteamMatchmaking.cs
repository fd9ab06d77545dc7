// Steam client stand-in (Steamworks replacement for running the game on .NET): lobbies kept in this process.
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamMatchmaking
	{
		private class Lobby
		{
			public CSteamID Id;
			public ELobbyType Type;
			public int MemberLimit;
			public bool Joinable = true;
			public readonly List<CSteamID> Members = new List<CSteamID>();
			public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
			public uint ServerIP;
			public ushort ServerPort;
			public CSteamID ServerId;
		}

		// Lobby IDs: public universe, chat account type, lobby instance flags, then a running number.
		private const ulong LOBBY_ID_BASE = (1UL << 56) | (8UL << 52) | (0x60000UL << 32);
		private const int DEFAULT_RESULT_COUNT = 50;

		private static readonly List<Lobby> lobbies = new List<Lobby>();
		private static readonly List<CSteamID> lobbyList = new List<CSteamID>();
		private static uint nextLobbyNumber = 1;
		private static int filterSlotsAvailable;
		private static int filterResultCount = DEFAULT_RESULT_COUNT;

		public static void CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
		{
			Lobby lobby = new Lobby();
			lobby.Id = new CSteamID(LOBBY_ID_BASE + nextLobbyNumber++);
			lobby.Type = eLobbyType;
			lobby.MemberLimit = cMaxMembers;
			lobby.Members.Add(SteamUser.Me);
			lobbies.Add(lobby);
			SteamAPI.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = lobby.Id.m_SteamID });
			SteamAPI.Post(new LobbyEnter_t { m_ulSteamIDLobby = lobby.Id.m_SteamID, m_EChatRoomEnterResponse = 1 });
		}

		public static void JoinLobby(CSteamID steamIDLobby)
		{
			Lobby lobby = Find(steamIDLobby);
			uint response;
			if (lobby == null)
			{
				response = 2;
			}
			else if (lobby.Members.Contains(SteamUser.Me))
			{
				response = 1;
			}
			else if (!lobby.Joinable)
			{
				response = 3;
			}
			else if (lobby.Members.Count >= lobby.MemberLimit)
			{
				response = 4;
			}
			else
			{
				lobby.Members.Add(SteamUser.Me);
				response = 1;
			}
			SteamAPI.Post(new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_EChatRoomEnterResponse = response });
			// The lobby's data arrives with the entry.
			if (response == 1)
			{
				SteamAPI.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID });
			}
		}

		// A lobby is gone once its last member has left; ownership passes to the next member.
		public static void LeaveLobby(CSteamID steamIDLobby)
		{
			Lobby lobby = Find(steamIDLobby);
			if (lobby != null && lobby.Members.Remove(SteamUser.Me) && lobby.Members.Count == 0)
			{
				lobbies.Remove(lobby);
			}
		}

		internal static void LeaveAll()
		{
			foreach (Lobby lobby in lobbies.ToArray())
			{
				LeaveLobby(lobby.Id);
			}
			lobbyList.Clear();
			filterSlotsAvailable = 0;
			filterResultCount = DEFAULT_RESULT_COUNT;
		}

		public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
		{
			Lobby lobby = Owned(steamIDLobby);
			if (lobby == null)
			{
				return false;
			}
			lobby.Data[pchKey] = pchValue;
			SteamAPI.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = lobby.Id.m_SteamID });
			return true;
		}

		public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
		{
			Lobby lobby = Find(steamIDLobby);
			string value;
			return lobby != null && lobby.Data.TryGetValue(pchKey, out value) ? value : string.Empty;
		}

		public static bool SetLobbyMemberLimit(CSteamID steamIDLobby, int cMaxMembers)
		{
			Lobby lobby = Owned(steamIDLobby);
			if (lobby == null)
			{
				return false;
			}
			lobby.MemberLimit = cMaxMembers;
			return true;
		}

		public static bool SetLobbyJoinable(CSteamID steamIDLobby, bool bLobbyJoinable)
		{
			Lobby lobby = Owned(steamIDLobby);
			if (lobby == null)
			{
				return false;
			}
			lobby.Joinable = bLobbyJoinable;
			return true;
		}

		public static bool SetLobbyType(CSteamID steamIDLobby, ELobbyType eLobbyType)
		{
			Lobby lobby = Owned(steamIDLobby);
			if (lobby == null)
			{
				return false;
			}
			lobby.Type = eLobbyType;
			return true;
		}

		// Members are visible only to members.
		public static int GetNumLobbyMembers(CSteamID steamIDLobby)
		{
			Lobby lobby = Find(steamIDLobby);
			return lobby != null && lobby.Members.Contains(SteamUser.Me) ? lobby.Members.Count : 0;
		}

		public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
		{
			Lobby lobby = Find(steamIDLobby);
			if (lobby == null || !lobby.Members.Contains(SteamUser.Me) || iMember < 0 || iMember >= lobby.Members.Count)
			{
				return CSteamID.Nil;
			}
			return lobby.Members[iMember];
		}

		public static void SetLobbyGameServer(CSteamID steamIDLobby, uint unGameServerIP, ushort unGameServerPort, CSteamID steamIDGameServer)
		{
			Lobby lobby = Owned(steamIDLobby);
			if (lobby != null)
			{
				lobby.ServerIP = unGameServerIP;
				lobby.ServerPort = unGameServerPort;
				lobby.ServerId = steamIDGameServer;
				SteamAPI.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = lobby.Id.m_SteamID });
			}
		}

		// False while no game server is set (or it was set to none: no address and no ID).
		public static bool GetLobbyGameServer(CSteamID steamIDLobby, out uint punGameServerIP, out ushort punGameServerPort, out CSteamID psteamIDGameServer)
		{
			Lobby lobby = Find(steamIDLobby);
			punGameServerIP = lobby != null ? lobby.ServerIP : 0;
			punGameServerPort = lobby != null ? lobby.ServerPort : (ushort)0;
			psteamIDGameServer = lobby != null ? lobby.ServerId : CSteamID.Nil;
			return punGameServerIP != 0 || punGameServerPort != 0 || psteamIDGameServer != CSteamID.Nil;
		}

		// List filters apply to the next RequestLobbyList only.
		public static void AddRequestLobbyListFilterSlotsAvailable(int nSlotsAvailable)
		{
			filterSlotsAvailable = nSlotsAvailable;
		}

		public static void AddRequestLobbyListResultCountFilter(int cMaxResults)
		{
			filterResultCount = cMaxResults;
		}

		// Every lobby is in this process, so any distance filter takes them all in.
		public static void AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter eLobbyDistanceFilter)
		{
		}

		// Lists public, joinable lobbies with the free slots asked for, oldest first; this process
		// is the only user, so its own lobbies are listed too. The list is made, and replaces the
		// one GetLobbyByIndex reads, when LobbyMatchList_t is delivered.
		public static void RequestLobbyList()
		{
			int slots = filterSlotsAvailable;
			int maxResults = filterResultCount;
			filterSlotsAvailable = 0;
			filterResultCount = DEFAULT_RESULT_COUNT;
			SteamAPI.Post(() =>
			{
				lobbyList.Clear();
				foreach (Lobby lobby in lobbies)
				{
					if (lobbyList.Count < maxResults && lobby.Type == ELobbyType.k_ELobbyTypePublic && lobby.Joinable && lobby.MemberLimit - lobby.Members.Count >= slots)
					{
						lobbyList.Add(lobby.Id);
					}
				}
				return new LobbyMatchList_t { m_nLobbiesMatching = (uint)lobbyList.Count };
			});
		}

		public static CSteamID GetLobbyByIndex(int iLobby)
		{
			return iLobby >= 0 && iLobby < lobbyList.Count ? lobbyList[iLobby] : CSteamID.Nil;
		}

		private static Lobby Find(CSteamID id)
		{
			return lobbies.Find(l => l.Id == id);
		}

		// Lobby settings can be changed only by the owner, the first member.
		private static Lobby Owned(CSteamID id)
		{
			Lobby lobby = Find(id);
			return lobby != null && lobby.Members.Count > 0 && lobby.Members[0] == SteamUser.Me ? lobby : null;
		}
	}
}

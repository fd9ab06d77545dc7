namespace Ralritor.Infrastructure
{
	/// <summary>
	/// The platform's online lobby service that the game reaches through Environment.NetworkServices.
	/// </summary>
	public interface INetworkServices
	{
		bool IsOnline { get; }

		bool IsInLobby { get; }

		LobbyTypes LobbyType { get; }

		bool CanInvitePlayer { get; }

		void CreateLobby(bool isFriendsOnly, int playerCount);

		void StartSearchForLobby(int slots, int maxResultCount);

		void JoinLobbyFromInvite(ulong lobbyID);

		void LeaveLobby();

		void ServerDropped();

		void OpenLobbyToNewPlayers();

		void CloseLobbyToNewPlayers();

		void InviteFriends();

		void SwitchLobbyType();
	}
}

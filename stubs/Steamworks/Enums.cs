// Steam client stand-in (Steamworks replacement for running the game on .NET): enums, with Steam's values.
namespace Steamworks
{
	public enum EResult
	{
		k_EResultOK = 1,
	}

	public enum ELobbyType
	{
		k_ELobbyTypeFriendsOnly = 1,
		k_ELobbyTypePublic = 2,
	}

	public enum ELobbyDistanceFilter
	{
		k_ELobbyDistanceFilterDefault = 1,
	}

	public enum EServerMode
	{
		eServerModeNoAuthentication = 1,
	}
}

namespace Ralritor.Infrastructure
{
	/// <summary>
	/// Who may find and join the online lobby.
	/// </summary>
	public enum LobbyTypes
	{
		Public,
		Private
	}
}

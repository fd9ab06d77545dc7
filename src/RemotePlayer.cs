/*
 * Extends Player with the NetworkPlayer that owns it, which PlayerManager matches to find a peer's
 * characters and rewrites when a host drops. Its copy constructor also carries
 * CharacterDefinition, which the base copy leaves out.
 */
using UnityEngine;

[System.Serializable]
public class RemotePlayer : Player
{
	public NetworkPlayer networkPlayer;

	public RemotePlayer(NetworkPlayer networkPlayer, string name, Ralritor.InputType inputType, int number) : base(name, inputType, number)
    {
		this.networkPlayer = networkPlayer;
	}

	public RemotePlayer(NetworkPlayer networkPlayer, Player  player) : base(player)
    {
		CharacterDefinition = player.CharacterDefinition;
		this.networkPlayer = networkPlayer;
	}

	public RemotePlayer(NetworkPlayer networkPlayer, string name, int deviceNumber, int playerNumber) : base(name, deviceNumber, playerNumber)
	{
		this.networkPlayer = networkPlayer;
	}

}

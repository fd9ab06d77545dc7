/*
 * Keeps a scalp count for each player character, starting every character the GameplayManager
 * lists at zero in StartAll. When online on the server, AddScalp and ResetScalps send the new
 * total to other peers as a buffered RPC keyed by player name and network player.
 * RPCSetPlayerScalps maps that back to the character.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeadhunterScalpTraker : NetworkMonoBehaviour
{
    private Dictionary<PlayerCharacter, int> scalps = new Dictionary<PlayerCharacter, int>();

    protected override void StartAll()
    {
        scalps = new Dictionary<PlayerCharacter, int>();

        foreach (var pc in ManualSingleton<GameplayManager>.Instance.PlayerCharacters)
        {
            scalps.Add(pc, 0);
        }
    }

    public int GetScalpNumber(PlayerCharacter pc)
    {
        // The indexer throws KeyNotFoundException for a character that was not listed at StartAll.
        return scalps[pc];
    }

    public void AddScalp(PlayerCharacter pc)
    {
        scalps[pc]++;

        if (ManualSingleton<NetworkManager>.Instance.isOnline && _server)
        {
            // Requires pc.Player to be a RemotePlayer, because the cast throws otherwise.
            networkView.RPC("RPCSetPlayerScalps", RPCMode.OthersBuffered, pc.Player.Name, ((RemotePlayer)pc.Player).networkPlayer, scalps[pc] );
        }       
    }

    public void ResetScalps(PlayerCharacter pc)
    {
        scalps[pc] = 0;

        if (ManualSingleton<NetworkManager>.Instance.isOnline && _server)
        {
            networkView.RPC("RPCSetPlayerScalps", RPCMode.OthersBuffered, pc.Player.Name, ((RemotePlayer)pc.Player).networkPlayer, scalps[pc]);
        }
    }

    [RPC]
    void ParentToStorage()
    {
        this.transform.parent = ManualSingleton<GameplayManager>.Instance.RoundObjectStorage;
    }

    [RPC]
    void RPCSetPlayerScalps(string playerName, NetworkPlayer netPlayer, int scalpNumber)
    {
        PlayerCharacter pc = ManualSingleton<GameplayManager>.Instance.GetPlayerCharacter(ManualSingleton<PlayerManager>.Instance.GetRemotePlayer( netPlayer, playerName ) );

        scalps[pc] = scalpNumber;
    }
}

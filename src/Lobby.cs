/*
 * Keeps the character-select lobby in either local or networked mode and routes player adds and
 * removals to PlayerManager and the menu logic to match. In local mode, players come from input
 * devices and get an offline menu item. In remote mode, the server adds players, spawns online
 * menu items and broadcasts RPCAddRemotePlayer. Clients instead send a request RPC, which the
 * server accepts or rejects depending on free slots. ConvertLobbyRemote switches to network mode
 * and re-registers existing players, and ConvertLobbyLocal reverts to offline. The server also
 * replays player state to newly connected clients and drops the menu items of disconnecting ones.
 */
using UnityEngine;

public class Lobby : ManualSingleton<Lobby>
{

    /// <summary>
    /// Starts true. AddPlayer and RemovePlayer branch on this flag.
    /// </summary>
    private bool _localLobby = true;

    /// <summary>
    /// Raised only on clients, and only at the end of ConvertLobbyRemote.
    /// </summary>
    public System.Action OnJoinedRemoteLobby;

    #region Properties

    public bool LobbyLocal
    {
        get { return _localLobby; }
        set { _localLobby = value; }
    }

    #endregion

    #region Lobby Management

    public void ConvertLobbyRemote()
    {
        // Sending on group 0 and delivery of incoming messages are held off while players are
        // converted and menu items destroyed, then resumed before the players are re-announced.
        Network.SetSendingEnabled(0, false);
        Network.isMessageQueueRunning = false;

        ManualSingleton<PlayerManager>.Instance.ConvertLocalToRemote();
        ManualSingleton<MenuItemSelectBase>.Instance.DestroyAllMenuInputItems();

        _localLobby = false;

        Network.SetSendingEnabled(0, true);
        Network.isMessageQueueRunning = true;

        //Add new items to the lobby for all players if there are any
        for (int i = 0; i < ManualSingleton<PlayerManager>.Instance.Players.Length; i++)
        {
            // The server spawns online menu items directly. A client asks the server to add each
            // of its players, and the server answers through RPCServerRequestAddRemotePlayer.
            if (Network.isServer)
            {
                ((CharacterSelectLogic)ManualSingleton<MenuItemSelectBase>.Instance).SpawnOnlineMenuItem(ManualSingleton<PlayerManager>.Instance.Players[i], true);
            }
            else
            {
                networkView.RPC("RPCServerRequestAddRemotePlayer", RPCMode.Server, Network.player, ManualSingleton<PlayerManager>.Instance.Players[i].Name, ManualSingleton<PlayerManager>.Instance.Players[i].CharacterDefinition.Handle);
            }
        }

        if (!Network.isServer && OnJoinedRemoteLobby != null)
        {
            OnJoinedRemoteLobby.Invoke();
        }
    }

    public void ConvertLobbyLocal()
    {
        // Acts only when the lobby is currently remote, so calling this again in local mode does
        // nothing.
        if (!_localLobby)
        {
            Debug.Log("ConvertLobby");
            ManualSingleton<NetworkManager>.Instance.CurrentNetworkState = NetworkManager.NetworkState.OFFLINE;
            _localLobby = true;
            ManualSingleton<PlayerManager>.Instance.ConvertRemoteToLocal();
        }
    }
    #endregion

    #region Interface

    public void AddPlayer(int inputDeviceNumber, string characterDefHandle)
    {
        if (_localLobby)
        {
            AddLocalPlayer(inputDeviceNumber);
        }
        else
        {
            AddRemotePlayer(inputDeviceNumber, characterDefHandle);
        }
    }

    /// <summary>
    /// Returns PlayerManager's result. In remote mode, the other peers are told to remove the
    /// player first, and the cast requires the player to be a RemotePlayer.
    /// </summary>
    public bool RemovePlayer(Player player)
    {
        if (_localLobby)
        {
            return ManualSingleton<PlayerManager>.Instance.RemovePlayer(player.Name, player.InputType);
        }
        else
        {
            networkView.RPC("RPCRemoveRemotePlayer", RPCMode.Others, ((RemotePlayer)player).networkPlayer, player.Name);
            return ManualSingleton<PlayerManager>.Instance.RemoveRemotePlayer(((RemotePlayer)player).networkPlayer, player.Name);
        }
    }

    #endregion

    #region Private Methods
    private void AddLocalPlayer(int inputDeviceNumber)
    {
        // PlayerManager can return null, in which case no menu item is spawned.
        Player newPlayer = ManualSingleton<PlayerManager>.Instance.AddPlayer(inputDeviceNumber);

        if (newPlayer != null)
        {
            ((CharacterSelectLogic)ManualSingleton<MenuItemSelectBase>.Instance).SpawnOfflineMenuItem(newPlayer);
        }
    }

    private void AddRemotePlayer(int inputDeviceNumber, string characterDefHandle)
    {
        RemotePlayer newPlayer = ManualSingleton<PlayerManager>.Instance.AddRemotePlayer(inputDeviceNumber);
        if (newPlayer != null)
        {
            // The character is set before any broadcast, so peers and the spawned menu item see
            // the chosen handle.
            newPlayer.CharacterDefinition = ManualSingleton<Config>.Instance.GetCharacterDefinition(characterDefHandle);
            if (Network.isServer)
            {
                // The server announces the player with its own Network.player as owner, then
                // spawns the online menu item.
                networkView.RPC("RPCAddRemotePlayer", RPCMode.Others, Network.player, newPlayer.Name, characterDefHandle);
                ((CharacterSelectLogic)ManualSingleton<MenuItemSelectBase>.Instance).SpawnOnlineMenuItem(newPlayer, true);
            }
            else
            {
                // A client only requests the add. The server confirms by broadcasting
                // RPCAddRemotePlayer, or rejects with RPCRemoveRemotePlayer.
                networkView.RPC("RPCServerRequestAddRemotePlayer", RPCMode.Server, Network.player, newPlayer.Name, characterDefHandle);
            }
        }
    }

    //Server only RPCs
    void OnPlayerConnected(NetworkPlayer player)
    {
        //Send the player states to all connecting players
        for (int i = 0; i < ManualSingleton<PlayerManager>.Instance.Players.Length; i++)
        {
            // Every player is cast to RemotePlayer, so the cast throws if any player in the list
            // is still local when a client connects.
            RemotePlayer remotePlayer = (RemotePlayer)ManualSingleton<PlayerManager>.Instance.Players[i];
            // Sent only to the connecting player, one RPC per existing player.
            networkView.RPC("RPCAddRemotePlayer", player, remotePlayer.networkPlayer, remotePlayer.Name, remotePlayer.CharacterDefinition.Handle);
        }
    }

    //Remove the menu items of disconnecting players
    void OnPlayerDisconnected(NetworkPlayer player)
    {
        // Scans every RemoteMenuInput in the scene and removes each one whose owner is the
        // disconnecting player.
        RemoteMenuInput[] items = FindObjectsOfType<RemoteMenuInput>();
        foreach (RemoteMenuInput item in items)
        {
            if (((RemotePlayer)item.Player).networkPlayer == player)
            {
                ManualSingleton<MenuItemSelectBase>.Instance.RemovePlayer(item);
            }
        }
    }

    #endregion

    #region RPCs
    [RPC]
    void RPCServerRequestAddRemotePlayer(NetworkPlayer player, string playerName, string CharacterDef)
    {
        bool add = false;
        // If no slot is free, or the add returns null, add stays false and the removal RPC tells
        // the clients, including the requester, to drop the player they added locally.
        if (ManualSingleton<PlayerManager>.Instance.GetAvailablePlayerSlotCount() > 0)
        {
            RemotePlayer newPlayer = ManualSingleton<PlayerManager>.Instance.AddRemotePlayer(player, playerName, Ralritor.InputType.Remote);
            if (newPlayer != null)
            {
                newPlayer.CharacterDefinition = ManualSingleton<Config>.Instance.GetCharacterDefinition(CharacterDef);

                // The broadcast carries the requesting client as owner, so each peer records the
                // player under that client.
                networkView.RPC("RPCAddRemotePlayer", RPCMode.Others, player, playerName, CharacterDef);
                ((CharacterSelectLogic)ManualSingleton<MenuItemSelectBase>.Instance).SpawnOnlineMenuItem(newPlayer, true);
                add = true;
            }
        }

        if (!add)
        {
            networkView.RPC("RPCRemoveRemotePlayer", RPCMode.Others, player, playerName);
        }
    }

    [RPC]
    void RPCAddRemotePlayer(NetworkPlayer player, string playerName, string CharacterDef)
    {
        // If the add returns null, an already-registered player with this owner and name gets its
        // character refreshed. A repeated announcement therefore updates the player rather than
        // duplicating it.
        RemotePlayer newPlayer = ManualSingleton<PlayerManager>.Instance.AddRemotePlayer(player, playerName, Ralritor.InputType.Remote);

        if (newPlayer != null)
        {
            Debug.Log("player added");
            newPlayer.CharacterDefinition = ManualSingleton<Config>.Instance.GetCharacterDefinition(CharacterDef);
        }
        else
        {
            RemotePlayer existingPlayer = ManualSingleton<PlayerManager>.Instance.GetRemotePlayer(player, playerName);
            if (existingPlayer != null)
            {
                existingPlayer.CharacterDefinition = ManualSingleton<Config>.Instance.GetCharacterDefinition(CharacterDef);
            }
        }
    }

    [RPC]
    void RPCRemoveRemotePlayer(NetworkPlayer player, string name)
    {
        // Logs only when PlayerManager reports that a player was actually removed.
        if (ManualSingleton<PlayerManager>.Instance.RemoveRemotePlayer(player, name))
        {
            Debug.Log("remove player ");
        }
    }

    #endregion
}

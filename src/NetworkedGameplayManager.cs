/*
 * Runs a networked match in which the server owns the gameplay state and clients mirror it through
 * RPCs. Each frame only the server advances the game type and respawn timers, while every peer
 * plays timer beeps. Server-side changes (game type, rule changes, vetoes, respawn progress and
 * character spawning) go out as buffered RPCs, so peers that connect later replay them. When a
 * client loses the server, OnDisconnectedFromServer saves each player's rule changes, destroys
 * networked objects and empties the character list. RestartGame on the new host then respawns the
 * characters, returns their cards and broadcasts RPCRestartGame to resume timers everywhere.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Overrule.GameTypes;
using UnityEngine;

public class NetworkedGameplayManager : MultiplayerGameplayManager {
    /// <summary>
    /// This is null until OnDisconnectedFromServer fills it. RestartGame reads it, so that
    /// disconnect handling must have run first.
    /// </summary>
    private Dictionary<Player, List<BaseRuleChange>> _playerItemList;

    public NetworkedGameplayManager() : base() {
    }

    /// <summary>
    /// Clients skip game-type and respawn updates because they receive both from the server through
    /// RPCs.
    /// </summary>
    protected override void updateGameplayManager() {
        if (Network.isServer) {
            updateCurrentGameType();
            assessRespawn();
        }
        assessTimerBeeps();
    }

    /// <summary>
    /// Clients do nothing here. They reset their timers when RPCOnGameTypeFinished arrives, and
    /// that RPC carries the server's remaining match time so the client clocks resynchronise.
    /// </summary>
    protected override void GameTypeFinished() {
        if (Network.isServer) {
            base.GameTypeFinished();
            
            networkView.RPC("RPCOnGameTypeFinished", RPCMode.OthersBuffered, _matchTimer.timeRemaining);
        }
    }

    /// <summary>
    /// This runs only on the server, through updateGameplayManager. It sends one RPC per respawning
    /// character every frame: if RespawnTime is 3 at 60 frames per second, about 180 updates go out
    /// before the spawn. The cast requires every player to be a RemotePlayer.
    /// </summary>
    protected override void assessRespawn() {
        foreach (PlayerCharacter playerCharacter in this.PlayerCharacters) {
            if (playerCharacter.InRespawn) {
                playerCharacter.TimeInRespawn += Time.deltaTime;
                RemotePlayer rPlayer = (RemotePlayer)playerCharacter.Player;
                networkView.RPC("RPCUpdatePlayerTimeInReSpawn", RPCMode.OthersBuffered, rPlayer.Name, rPlayer.networkPlayer, playerCharacter.TimeInRespawn);

                if (playerCharacter.TimeInRespawn >= RespawnTime) {
                    // The time is reset before the spawn RPC so the next frame does not trigger a
                    // second spawn.
                    playerCharacter.TimeInRespawn = 0f;
                    // AllBuffered includes the server, so the server spawns the character through
                    // the same RPC path as the clients.
                    networkView.RPC("RPCSpawnPlayer", RPCMode.AllBuffered, rPlayer.Name, rPlayer.networkPlayer);
                }
            }
        }
    }

    
    /* LOCAL FUNCTIONS */
    public override void SetStartingGameType() {
        if (Network.isServer) {
            // The integer overload of Random.Range excludes its maximum, so any index from 0 to
            // Length-1 can be picked.
            _currentGameTypeHandle = GameTypeRotationHandles[UnityEngine.Random.Range(0, GameTypeRotationHandles.Length)];
            networkView.RPC("RPCSetGameType", RPCMode.OthersBuffered, CurrentGameType.Handle, false);
            CurrentGameType.Setup(Level);
            SetGameTypeUI(CurrentGameType, false);
            _gui.GameTypeRuleIconStartingTween();
        }
        else {
            // Clients only play the tween. Their game type arrives through RPCSetGameType.
            _gui.GameTypeRuleIconStartingTween();
        }
    }

    public override void StartMatch() {
        if (Network.isServer) {
            // Only the server spawns items: the first after ItemSpawnTime seconds and then
            // repeatedly, for example at 10, 20 and 30 seconds with the default of 10.
            InvokeRepeating("spawnRuleChangeItem", Settings.ItemSpawnTime, Settings.ItemSpawnTime);
        }

        ResetPointValue();
        
        Level.Initialise();
        Level.enableCamera();
        _hasGameStarted = true;
        _gui.SetGameStarted(true);
        _matchTimer.Begin();
        _gameTypeTimer.Begin();
        
        foreach (PlayerCharacter pc in PlayerCharacters) {
            pc.StartMatch();
        }
    }

    /// <summary>
    /// Clients change nothing and return false. The server broadcasts the name before calling base,
    /// so clients receive it even if base then returns false.
    /// </summary>
    public override bool SetGameType(string gameTypeName, bool ruleplayed) {
        if (Network.isServer) {
            // propagate the game type name throughout the other players.
            networkView.RPC("RPCSetGameType", RPCMode.OthersBuffered, gameTypeName, ruleplayed);
            return base.SetGameType(gameTypeName, ruleplayed);
        }
        return false;
    }

    /// <summary>
    /// This is a coroutine. The match timer exists before the half-second wait, and only the
    /// server's game-type timer gets the OnGameTypeFinished callback.
    /// </summary>
    public override IEnumerator InitialiseManager(Level level) {
        Level = level;

        // Setup match time
        _matchTimer = CountdownTimer.AddTo(this.gameObject, Settings.MatchTime, OnMatchFinished);
        yield return new WaitForSeconds(0.5f);
        SetupMatch();
        if (Network.isServer) {
            // Setup game type time
            _gameTypeTimer = CountdownTimer.AddTo(this.gameObject, Settings.GameTypeRotationTime, OnGameTypeFinished);
            CreateCharacters();
            initTeamArrays();
        }
        else {
            // Setup game type time
            _gameTypeTimer = CountdownTimer.AddTo(this.gameObject, Settings.GameTypeRotationTime, null);
        }

        _loaded = true;
        Debug.Log("NetworkedGameplayManager Loaded");
    }

    public override void CreateCharacters() {
        // only the server spawns players.
        if (Network.isServer) {
            int playerCount = ManualSingleton<PlayerManager>.Instance.Players.Length;
            // Spawn points are indexed by player order, so this must return at least playerCount
            // transforms.
            Transform[] availableSpawnPoints = Level.GetUniquePlayerSpawns(playerCount);

            for (int i = 0; i < playerCount; i++) {
                Player player = ManualSingleton<PlayerManager>.Instance.Players[i];
                NetworkPlayer networkPlayer = ((RemotePlayer)player).networkPlayer;

                // Each character is spawned with an RPCSetUpPlayer call buffered to all peers. The
                // call carries the network player and name that identify its owner.
                ManualSingleton<PrefabFactory>.Instance.Spawn("PlayerCharacterNet", availableSpawnPoints[i].position, null, "RPCSetUpPlayer", RPCMode.AllBuffered, new object[] { networkPlayer, player.Name });
            }
        }
    }

    /// <summary>
    /// Every peer pauses its characters and closes its dialogs, but only the server triggers the
    /// level change.
    /// </summary>
    protected override void OnMatchFinished() {
        foreach (PlayerCharacter character in PlayerCharacters) {
            character.ActionPaused(true);
        }

        ManualSingleton<DialogManager>.Instance.CloseAllDialogs();
        if (Network.isServer) {
            ManualSingleton<NetworkManager>.Instance.LoadLevelEventTrigger("MatchEnded", ManualSingleton<NetworkManager>.Instance.nextLevelPrefix);
        }
    }

    public override bool ApplyRuleChange(PlayerCharacter playerCharacter, BaseRuleChange ruleChange) {
        if (base.ApplyRuleChange(playerCharacter, ruleChange)) {
            RemotePlayer player = (RemotePlayer)playerCharacter.Player;
            // Peers rebuild the card from its handle. RPCApplyRuleChange then calls the base
            // method directly, so receiving it does not broadcast again.
            networkView.RPC("RPCApplyRuleChange", RPCMode.OthersBuffered, player.Name, player.networkPlayer, ruleChange.Handle);
            return true;
        }
        return false;
    }


    public override bool ApplyVeto(PlayerCharacter playerCharacter, Veto veto) {
        if (base.ApplyVeto(playerCharacter, veto)) {
            RemotePlayer player = (RemotePlayer)playerCharacter.Player;
            // The RPC name string must match the RPCApplyVito method below.
            networkView.RPC("RPCApplyVito", RPCMode.OthersBuffered, player.Name, player.networkPlayer, veto.Handle);
            return true;
        }
        return false;
    }



    public override void SwitchPlayersPositions() {
        if (Network.isServer) {
            base.SwitchPlayersPositions();
        }
    }

    public override void SetTeamGame(bool teamGameOn) {
        if (Network.isServer) {
            base.SetTeamGame(teamGameOn);
        }
    }

    /// <summary>
    /// Pausing is disabled in networked play, so both Pause and Resume do nothing.
    /// </summary>
    public override void Pause() {
    }

    public override void Resume() {
    }

    protected override void BackToMainMenu() {
        // Setting OFFLINE before leaving makes OnDisconnectedFromServer skip its host-recovery
        // branch.
        ManualSingleton<NetworkManager>.Instance.CurrentNetworkState = NetworkManager.NetworkState.OFFLINE;
        Environment.NetworkServices.LeaveLobby();
        ManualSingleton<PlayerManager>.Instance.clearPlayers();
        base.BackToMainMenu();
    }

    public override void RemovePlayerCharacter(PlayerCharacter playerCharacter) {
        if (Network.isServer && _hasGameStarted) {
            // Mitigation runs before base removal, while the character is still registered.
            this.CurrentGameType.PlayerDisconnectedMitigation(playerCharacter);
        }
        base.RemovePlayerCharacter(playerCharacter);
    }

    void OnDisconnectedFromServer() {
        // This is a Unity message raised on a client that loses its server. The OFFLINE check
        // keeps a deliberate exit from starting recovery.
        if (_hasGameStarted && ManualSingleton<NetworkManager>.Instance.CurrentNetworkState != NetworkManager.NetworkState.OFFLINE) {
            _hasGameStarted = false;
            _gui.ServerHasLeft();
            //dont start timer anymore.
            _gameTypeTimer.isStarted = false;
            _matchTimer.isStarted = false;
            

                _playerItemList = new Dictionary<Player, List<BaseRuleChange>>();
                foreach (PlayerCharacter pc in PlayerCharacters) {
                    // Each list is keyed by the Player object, so RestartGame only finds entries
                    // for the same Player instances.
                    _playerItemList.Add(pc.Player, pc.RuleChanges);
                }

                NetworkView[] netviews = (NetworkView[])GameObject.FindObjectsOfType(typeof(NetworkView));
                foreach (NetworkView nv in netviews) {
                    // throw away the netview stuff, but keep the network manager
                    if (nv.gameObject != this.gameObject && nv.gameObject.GetComponent<NetworkManager>() == null) {
                        Debug.Log("destroy  " + nv.gameObject.name);
                        GameObject.Destroy(nv.gameObject);
                    }
                }

                //reset the player characters to re-initiate the process of reconnection
                _playerCharacters = new List<PlayerCharacter>();
            
        }
    }

    public void AllPlayersLeft() {
        _gui.HostMitigationComplete();
    }

    /// <summary>
    /// This is a coroutine for the new host. It reattaches the game-type callback and respawns the
    /// characters. After 2.5 seconds it returns each saved card to its player. After another 2.5
    /// seconds it sends RPCRestartGame to every peer, itself included.
    /// </summary>
    public IEnumerator RestartGame() {
        _gui.NewServerFound();
        networkView.RPC("RPCNewHostFound", RPCMode.Others);
        _gameTypeTimer.AddListener(OnGameTypeFinished);
        CreateCharacters();
        initTeamArrays();
        CurrentGameType.Setup(Level);
        
        yield return new WaitForSeconds(2.5f);

        foreach (PlayerCharacter pc in this.PlayerCharacters) {
            if (_playerItemList.ContainsKey(pc.Player)) {
                foreach (BaseRuleChange ruleChange in _playerItemList[pc.Player]) {
                    pc.AddAndSelect(ruleChange);
                }
            }
        }

        yield return new WaitForSeconds(2.5f);

        networkView.RPC("RPCRestartGame", RPCMode.All);
    }


    /* RPCS */





    [RPC]
    private void RPCOnGameTypeFinished(float matchTimeRemaining) {
        // Rollover is cleared only while more than one second of match time remains.
        if (this.IsGameTypeRollover && _matchTimer.timeRemaining > 1f) {
            this.IsGameTypeRollover = false;
            _gui.EndModeLock();
        }
        _matchTimer.ResetTo(matchTimeRemaining);
        _gameTypeTimer.ResetTo(Settings.GameTypeRotationTime);

        // Restarts the beep countdown used by assessTimerBeeps for the new game-type period.
        secondToBeep = 6;
    }

    [RPC]
    private void RPCSetGameType(string gametypeHandle, bool rulePlayed) {
        _currentGameTypeHandle = gametypeHandle;
        // Clients only store the handle and update the UI. The game type's Setup is not run here.
        SetGameTypeUI(CurrentGameType, rulePlayed);
    }

    [RPC]
    private void RPCUpdatePlayerTimeInReSpawn(string playerName, NetworkPlayer netPlayer, float timeInRespawn) {
        RemotePlayer remotePlayer = ManualSingleton<PlayerManager>.Instance.GetRemotePlayer(netPlayer, playerName);
        PlayerCharacter playerChar = GetPlayerCharacter(remotePlayer);
        playerChar.TimeInRespawn = timeInRespawn;
    }

    [RPC]
    private void RPCSpawnPlayer(string playerName, NetworkPlayer netPlayer) {
        RemotePlayer remotePlayer = ManualSingleton<PlayerManager>.Instance.GetRemotePlayer(netPlayer, playerName);
        PlayerCharacter playerChar = GetPlayerCharacter(remotePlayer);
        // Every peer, the server included, runs this through the AllBuffered RPC.
        spawnPlayerAt(playerChar, Vector3.zero);
    }

    [RPC]
    private void RPCApplyRuleChange(string playerName, NetworkPlayer netPlayer, string ruleChangeHandle) {
        Player p = ManualSingleton<PlayerManager>.Instance.GetRemotePlayer(netPlayer, playerName);
        PlayerCharacter playerCharacter = GetPlayerCharacter(p);

        BaseRuleChange ruleChange = RuleChangeFactory.CreateRuleChange(ruleChangeHandle);
        base.ApplyRuleChange(playerCharacter, ruleChange);
    }

    [RPC]
    private void RPCApplyVito(string playerName, NetworkPlayer netPlayer, string vetoruleChangeHandle) {
        Player p = ManualSingleton<PlayerManager>.Instance.GetRemotePlayer(netPlayer, playerName);
        PlayerCharacter playerCharacter = GetPlayerCharacter(p);

        // The cast throws if the factory returns anything other than a Veto for this handle.
        Veto ruleChange = (Veto)RuleChangeFactory.CreateRuleChange(vetoruleChangeHandle);
        base.ApplyVeto(playerCharacter, ruleChange);
    }

    [RPC]
    private void RPCNewHostFound() {
        _gui.NewServerFound();
    }
    [RPC]
    private void RPCRestartGame() {
        // Recovery states become SERVER or CLIENT again. Any other state is left unchanged.
        if (ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.MIT_SERVER) {
            ManualSingleton<NetworkManager>.Instance.CurrentNetworkState = NetworkManager.NetworkState.SERVER;
        } else if (ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.MIT_CLIENT) {
            ManualSingleton<NetworkManager>.Instance.CurrentNetworkState = NetworkManager.NetworkState.CLIENT;
        }
        if (Network.isServer) {
            // Only whichever peer is now server restarts item spawning.
            InvokeRepeating("spawnRuleChangeItem", Settings.ItemSpawnTime, Settings.ItemSpawnTime);
        }
        _gui.HostMitigationComplete();
        Level.enableCamera();
        _hasGameStarted = true;
        // Setting the flags resumes the timers from the time they held at disconnect.
        _matchTimer.isStarted = true;
        _gameTypeTimer.isStarted = true;
        
        foreach (PlayerCharacter pc in PlayerCharacters) {
            pc.StartMatch();
        }
    }
}

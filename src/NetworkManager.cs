/*
 * Runs multiplayer sessions on Unity's legacy Network and MasterServer APIs, or on
 * Environment.NetworkServices when that is set and ForceUnityMasterServer is off. One NetworkState
 * value decides how each Unity network callback reacts: a connection from OFFLINE starts a new
 * session as CS_SERVER or CS_CLIENT, and a connection from DISCONNECTED moves to MIT_SERVER or
 * MIT_CLIENT to rebuild a session. Every peer keeps networkPlayers, filled and emptied by buffered
 * RPCs in the order the host broadcasts them, host first. When the host drops mid-match,
 * hostMitigation uses that order to pick the next host, and peers re-announce their characters by
 * RPC until all are back or a timeout ends the attempt. Level changes go out as a buffered RPC
 * that pauses network traffic while the level prefix and game state change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NetworkManager : ManualSingleton<NetworkManager>
{
	/// <summary>
	/// OnDisconnectedFromServer handles the client states differently: CS_CLIENT, LS_CLIENT,
	/// LOADING_CLIENT and MIT_CLIENT end in an error dialog, CLIENT starts host mitigation, and
	/// RESULTS_CLIENT only leaves the lobby.
	/// </summary>
	public enum NetworkState { OFFLINE, CS_SERVER, CS_CLIENT, LS_SERVER, LS_CLIENT, LOADING_SERVER, LOADING_CLIENT, SERVER, CLIENT, RESULTS_SERVER, RESULTS_CLIENT, MIT_SERVER, MIT_CLIENT, DISCONNECTED }

	/// <summary>
	/// One above the prefix LoadLevelCoroutine last applied; with prefix 3 applied it returns 4.
	/// </summary>
	public int nextLevelPrefix { get { return _levelPrefix + 1; } }
	/// <summary>
	/// Counts connections, so a server with no peers yet reads as offline.
	/// </summary>
	public bool isOnline { get { return Network.connections != null && Network.connections.Length > 0; } }

	public NetworkManager.NetworkState CurrentNetworkState {	
		get {
			return _currentNetworkState;
		}
		set {
			_currentNetworkState = value;
		}
	}

	/// <summary>
	/// Last list polled from the master server; only its first entry is ever joined.
	/// </summary>
	private HostData[] _hostList;
	private int _levelPrefix = 0;

	/// <summary>
	/// Key used both to register a host and to request the host list, so only hosts under the same
	/// name are found.
	/// </summary>
	public string gameName = "OverruleGame";
	public string roomName = "Ralritor Production";
	/// <summary>
	/// Passed to Network.InitializeServer by both startServer and tryStartNewServer.
	/// </summary>
	public int maxConnections = 4;
	public int connectionPort = 25000;

	// Use unity Master Servers instead of our custom Steam Lobbies/LAN
	public bool ForceUnityMasterServer = false;

	//RUN TIME VAR////////////////////////////////////
	public NetworkState _currentNetworkState;
	/// <summary>
	/// Peer identities in arrival order of the host's buffered RPCs, host first; hostMitigation
	/// treats index 0 as the lost host and index 1 as its successor.
	/// </summary>
	private List<NetworkPlayer> networkPlayers;

	/// <summary>
	/// This machine's identity on the previous connection; after a reconnect, the players still
	/// owned by it are this machine's own, to be re-announced under the new Network.player.
	/// </summary>
	private NetworkPlayer _connectedNetworkPlayer;
	/// <summary>
	/// Counts re-announced characters on the new host, compared against the roster size.
	/// </summary>
	private int _reconnectedPlayers = 0;
	/// <summary>
	/// True from hostMitigation until every character returns or the timeout has run.
	/// </summary>
	private bool _mitigating = false;
	private float _timeLeftInMitigation;
	/// <summary>
	/// Counted down with Time.deltaTime, so the timeout stands still while Time.timeScale is 0.
	/// </summary>
	private float _maxMitigationTime = 25f;
	/// <summary>
	/// Handles reported through RPCMitigateRemotePlayers; at timeout, players whose handle is
	/// missing are removed.
	/// </summary>
	private List<string> _mitigatedCharacters;

	void Start()
	{
		networkPlayers = new List<NetworkPlayer>();
	}

	/// <summary>
	/// With the lobby service, searches for a lobby sized to the local player count, where zero
	/// players counts as one; otherwise requests hosts, and OnMasterServerEvent joins or hosts.
	/// </summary>
	public void GoOnline()
	{
		if (Environment.NetworkServices != null && ! ForceUnityMasterServer)
		{
			int numberOfPlayers = ManualSingleton<PlayerManager>.Instance.Players.Length == 0 ? 1 : ManualSingleton<PlayerManager>.Instance.Players.Length;
			Environment.NetworkServices.StartSearchForLobby(numberOfPlayers, 10);
		}
		else
			CheckHostList();
	}

	/// <summary>
	/// Lobby size is the free slot count plus one, capped at 4: 3 free slots ask for 4, and 4 free
	/// slots stay 4.
	/// </summary>
	public void StartPrivateOnlineMatch()
	{
		if (Environment.NetworkServices != null && ! ForceUnityMasterServer)
		{
			int numberOfPlayers = ManualSingleton<PlayerManager>.Instance.GetAvailablePlayerSlotCount();
			if (numberOfPlayers < 4)
				numberOfPlayers++;

			Environment.NetworkServices.CreateLobby(true, numberOfPlayers);
		}
		else
			startServer();
	}

	void CheckHostList ()
	{
		MasterServer.RequestHostList(gameName);
	}

	/// <summary>
	/// The first host listed is joined; an empty list makes this machine host instead.
	/// </summary>
	void OnMasterServerEvent(MasterServerEvent msEvent)
	{
		if (msEvent == MasterServerEvent.HostListReceived)
		{
			_hostList = MasterServer.PollHostList();

			if (_hostList.Length > 0) { // We found a host
				Debug.Log("[NetworkManager] Join host");
				joinServer(_hostList[0]);
			} else { // No host was found, make our own
				Debug.Log("[NetworkManager] start server");
				startServer();
			}
		}
	}

	/// <summary>
	/// NAT punchthrough is requested only when there is no public address; registering under
	/// gameName lets other machines find this host through CheckHostList.
	/// </summary>
	void startServer ()
	{
		//To be able to send RPC's
		gameObject.AddComponent<NetworkView>();

		//Start a server
		Network.InitializeServer(maxConnections, connectionPort, !Network.HavePublicAddress());
		MasterServer.RegisterHost(gameName, roomName);
	}

	/// <summary>
	/// Acts only on a server with at least one peer; each peer is notified as it is dropped before
	/// disconnecting and unregistering.
	/// </summary>
	public void CloseDownSever()
	{
		if (isOnline && Network.isServer)
		{
			// Close connections
			foreach (NetworkPlayer p in Network.connections)
				Network.CloseConnection(p, true);

			Network.Disconnect();
			MasterServer.UnregisterHost();
		}
	}

	void joinServer (HostData hostData)
	{
		// The view must exist before connecting so the host's buffered RPCs can be received.
		AddNetworkView();
		Network.Connect(hostData);
	}

	/// <summary>
	/// Adds a view only when none exists, so repeated calls keep a single view.
	/// </summary>
	public void AddNetworkView ()
	{
		NetworkView nView = gameObject.GetComponent<NetworkView>();
		
		if (!nView)
			gameObject.AddComponent<NetworkView>();
	}
	
	public void DestroyNetworkView ()
	{
		NetworkView nView = gameObject.GetComponent<NetworkView>();	
		if (nView)
			Destroy(nView);
	}

	/// <summary>
	/// From OFFLINE this is a fresh host whose own identity is sent first, landing at index 0 of
	/// every networkPlayers list; from DISCONNECTED this machine is the successor and re-announces
	/// itself and each character it owned under its old identity.
	/// </summary>
	void OnServerInitialized() 
	{
		Debug.Log("[NetworkManager] server initialised");

		if (_currentNetworkState == NetworkState.OFFLINE)	// Starting a new session
		{	
			ManualSingleton<Lobby>.Instance.ConvertLobbyRemote ();
			_currentNetworkState = NetworkState.CS_SERVER;
			networkView.RPC ("RPCSendNetworkPlayerData", RPCMode.AllBuffered, Network.player);
		}
		else if (_currentNetworkState == NetworkState.DISCONNECTED)   // was above or client
		{
			_currentNetworkState = NetworkState.MIT_SERVER;
			// The peer list is built again under the new identities, this host first.
			networkView.RPC ("RPCSendNetworkPlayerData", RPCMode.AllBuffered, Network.player);
			
			foreach (RemotePlayer p in ManualSingleton<PlayerManager>.Instance.GetRemotePlayersFromOwner (_connectedNetworkPlayer))
			{
				// AllBuffered also runs the call locally, so the host's own characters count
				// toward _reconnectedPlayers.
				networkView.RPC ("RPCMitigateRemotePlayers", RPCMode.AllBuffered, p.CharacterDefinition.Handle, Network.player);
			}
		}
		// Must follow the loops, which look up players by the old identity.
		_connectedNetworkPlayer = Network.player;
	}

	/// <summary>
	/// Client-side counterpart of OnServerInitialized: from DISCONNECTED it re-announces the
	/// characters owned under its old identity so the new host can count them.
	/// </summary>
	void OnConnectedToServer()
	{
		Debug.Log("[NetworkManager] connected to server");

		if (_currentNetworkState == NetworkState.OFFLINE)	// Just connected a new server
		{
			ManualSingleton<Lobby>.Instance.ConvertLobbyRemote ();
			_currentNetworkState = NetworkState.CS_CLIENT;
		}
		else if (_currentNetworkState == NetworkState.DISCONNECTED)   // was above or client
		{
			_currentNetworkState = NetworkState.MIT_CLIENT;

			// Massage remote characters
			foreach (RemotePlayer p in ManualSingleton<PlayerManager>.Instance.GetRemotePlayersFromOwner (_connectedNetworkPlayer))
			{
				networkView.RPC ("RPCMitigateRemotePlayers", RPCMode.AllBuffered, p.CharacterDefinition.Handle, Network.player);
			}
		}
		_connectedNetworkPlayer = Network.player;
	}

	/// <summary>
	/// States not listed here, including all server states, ignore the disconnect.
	/// </summary>
	void OnDisconnectedFromServer()
	{
		if (_currentNetworkState == NetworkState.CS_CLIENT || _currentNetworkState == NetworkState.LS_CLIENT || _currentNetworkState == NetworkState.LOADING_CLIENT)
		{
			DisconnectedFromServerDialog ("networkerror_hostleft_title", "networkerror_hostleft_message");
		}
		else if (_currentNetworkState == NetworkState.CLIENT)
		{
			// Set before hostMitigation so the next connection callback takes the mitigation
			// branch.
			_currentNetworkState = NetworkState.DISCONNECTED;
			hostMitigation ();
			// Middle of a Show
		}
		else if (_currentNetworkState == NetworkState.RESULTS_CLIENT)
		{
			_currentNetworkState = NetworkState.DISCONNECTED;
			//We are at fault!
			if (Environment.NetworkServices != null)
				Environment.NetworkServices.LeaveLobby();
		}
		else if (_currentNetworkState == NetworkState.MIT_CLIENT)
		{
			DisconnectedFromServerDialog ("networkerror_hostleft_title", "networkerror_hostleft_message");
		}
	}

	//HOST LEFT RESTART//
	void hostMitigation()
	{
		// Runs on a client that lost the host mid-match: it removes the lost host's characters,
		// then either ends the match if at most one player remains or hands over to the lobby
		// service or to the successor election below.
		_mitigating = true;
		_mitigatedCharacters = new List<string> ();
		StartCoroutine (mitigationTimeOut ());
		
		_reconnectedPlayers = 0;
		// The lost host is networkPlayers[0], so its characters are the ones removed here.
		foreach (RemotePlayer p in ManualSingleton<PlayerManager>.Instance.GetRemotePlayersFromOwner (networkPlayers [0]))
		{
			PlayerCharacter playerCharacter = ManualSingleton<GameplayManager>.Instance.GetPlayerCharacter (p);
			ManualSingleton<GameplayManager>.Instance.RemovePlayerCharacter (playerCharacter);
			ManualSingleton<PlayerManager>.Instance.RemoveRemotePlayer (p.networkPlayer, p.Name);
		}

		if (ManualSingleton<PlayerManager>.Instance.Players.Length <= 1)
		{
			//CATER FOR WHEN ALL PLAYERS HAVE LEFT
			allPlayersLeftCloseServer ();
			((NetworkedGameplayManager)ManualSingleton<GameplayManager>.Instance).AllPlayersLeft();
		}
		else
		{
			if (Environment.NetworkServices != null && ! ForceUnityMasterServer) {
				Environment.NetworkServices.ServerDropped();
			} else {
				// Every client drops the same first entry from the same list, so all agree on the
				// successor; on B, [H, A, B] becomes [A, B], A is not B, so B waits and connects.
				networkPlayers.RemoveAt (0);
				if (networkPlayers [0] == Network.player)
				{
					StartCoroutine (tryStartNewServer ());
				}
				else
				{
					StartCoroutine (tryToConnect ());
				}
			}
			// The identities change on reconnect; the new host sends the list again.
			networkPlayers.Clear ();
		}
	}

	/// <summary>
	/// Waits 2 s of real time, ignoring timeScale, so the successor is hosting 4 s before the other
	/// peers poll the host list in tryToConnect.
	/// </summary>
	IEnumerator tryStartNewServer()
	{
		float started = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup < started + 2f)
		{
			yield return 0;
		}

		Debug.Log ("trying to start server");
		// We start a server
		Network.InitializeServer(maxConnections, connectionPort, !Network.HavePublicAddress());
		// Reaching OnServerInitialized while DISCONNECTED takes the mitigation branch there.
		MasterServer.RegisterHost(gameName, roomName);
	}

	/// <summary>
	/// After 6 s of real time, CheckHostList joins the first listed host, or hosts if none is
	/// listed.
	/// </summary>
	IEnumerator tryToConnect() {
		float started = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup < started + 6f)
		{
			yield return 0;
		}

		Debug.Log ("trying to connect");
		// We connect to a server
		CheckHostList ();
	}

	IEnumerator mitigationTimeOut ()
	{
		_timeLeftInMitigation = _maxMitigationTime;
		// Loops until the time left goes below zero, one frame per step.
		while (_timeLeftInMitigation >= 0)
		{
			_timeLeftInMitigation -= Time.deltaTime;
			yield return null;
		}

		// False here means RPCMitigateRemotePlayers already restarted the match, so nothing is
		// cleaned up.
		if (_mitigating)
		{
			// Clean up characters not responded
			_mitigating = false;
			// MIT_CLIENT peers do nothing at timeout; only the new host prunes, and a peer still
			// DISCONNECTED never reached a host.
			if (_currentNetworkState == NetworkState.MIT_SERVER)
			{
				// Remove characters not found
				foreach (RemotePlayer rPlayer in ManualSingleton<PlayerManager>.Instance.Players)
				{
					if (!_mitigatedCharacters.Contains (rPlayer.CharacterDefinition.Handle))
					{
						ManualSingleton<PlayerManager>.Instance.RemovePlayer (rPlayer);
					}      
				}
				// continue on with the show
				if (ManualSingleton<PlayerManager>.Instance.Players.Length > 1)
				{
					Debug.Log (ManualSingleton<PlayerManager>.Instance.Players.Length + " PLAYERS CONNECTED LOAD Game");
					StartCoroutine (((NetworkedGameplayManager)ManualSingleton<GameplayManager>.Instance).RestartGame ());
				}
				else
				{
					// Host found but no players left
					DisconnectedFromServerDialog ("networkerror_noserverfound_title", "networkerror_noserverfound_message");
				}
			}
			else if (_currentNetworkState == NetworkState.DISCONNECTED)
			{
				// Host not found
				DisconnectedFromServerDialog ("networkerror_noserverfound_title", "networkerror_noserverfound_message");
			}
		}
	}

	void OnPlayerConnected(NetworkPlayer player)
	{
		// Because the RPC is buffered to all, the newcomer also gets the earlier entries, host
		// first, so its list matches everyone else's; in other states joiners are not added to
		// networkPlayers.
		if (_currentNetworkState == NetworkState.CS_SERVER || _currentNetworkState == NetworkState.MIT_SERVER)
		{
			//send to new player the server player list.
			networkView.RPC ("RPCSendNetworkPlayerData", RPCMode.AllBuffered, player);
		}
	}
	
	/// <summary>
	/// Pauses the game, leaves the lobby and shows a confirm-only dialog whose confirm and cancel
	/// both return to character select.
	/// </summary>
	public void DisconnectedFromServerDialog(string title, string desc)
	{
		Time.timeScale = 0;
		_currentNetworkState = NetworkState.DISCONNECTED;
		if (Environment.NetworkServices != null)
			Environment.NetworkServices.LeaveLobby();
		QuitGameDialog dialog = QuitGameDialog.ShowDialog( Ralritor.Localisation.LocalisedText(title), Ralritor.Localisation.LocalisedText( desc ), QuitGameDialog.iconSprites.warning, QuitGameDialog.exitOptions.justConfirm, true );
		dialog.ConfirmInputEvent += BackToCharacterSelect;
		dialog.CancelInputEvent += BackToCharacterSelect;

		ManualSingleton<PlayerManager>.Instance.clearPlayers (); // all players have been removed by host - shouldnt happen
		DestroyNetworkView ();
	}

	/// <summary>
	/// Resetting to OFFLINE makes the next connection callback start a new session.
	/// </summary>
	void BackToCharacterSelect ()
	{
		Time.timeScale = 1;
		_currentNetworkState = NetworkState.OFFLINE;
		ManualSingleton<GameStateManager>.Instance.StateMachine.SetCurrentState("CharacterSelect", true);
	}
	
	/// <summary>
	/// Server side: drops the peer locally, tells the others, and removes its characters.
	/// </summary>
	void OnPlayerDisconnected(NetworkPlayer player) 
	{
		// OthersBuffered below skips this machine, so the local removal happens here.
		networkPlayers.Remove (player);
		// Tell all the remaining players your gonzoed!
		networkView.RPC ("RPCRemoveNetworkPlayerData", RPCMode.OthersBuffered, player);

		foreach (RemotePlayer p in ManualSingleton<PlayerManager>.Instance.GetRemotePlayersFromOwner (player))
		{
			ManualSingleton<PlayerManager>.Instance.RemoveRemotePlayer (p.networkPlayer, p.Name);
		}

		// Only in LS_SERVER, LOADING_SERVER and SERVER do too few remaining players close the
		// session; AllPlayersLeft is called only during SERVER.
		if (_currentNetworkState == NetworkState.LS_SERVER || _currentNetworkState == NetworkState.LOADING_SERVER || _currentNetworkState == NetworkState.SERVER)
		{
			if (ManualSingleton<PlayerManager>.Instance.Players.Length <= 1)
			{
				//CATER FOR WHEN ALL PLAYERS HAVE LEFT
				allPlayersLeftCloseServer (); 
				if (_currentNetworkState == NetworkState.SERVER)
					((NetworkedGameplayManager)ManualSingleton<GameplayManager>.Instance).AllPlayersLeft();
			}
		}
	}

	/// <summary>
	/// Stops the session without disconnecting: empties the peer list, pauses, halts sending and
	/// message processing on group 0, drops its buffered RPCs so nothing replays, leaves the lobby
	/// and clears the roster.
	/// </summary>
	void allPlayersLeftCloseServer ()
	{
		networkPlayers = new List<NetworkPlayer>();
		Time.timeScale = 0;
		Network.SetSendingEnabled(0, false);
		Network.isMessageQueueRunning = false;
		Network.RemoveRPCsInGroup (0);

		if (Environment.NetworkServices != null)
			Environment.NetworkServices.LeaveLobby();

		ManualSingleton<PlayerManager>.Instance.clearPlayers (); // all players have been removed by host - shouldnt happen
		QuitGameDialog dialog = QuitGameDialog.ShowDialog( Ralritor.Localisation.LocalisedText("networkerror_allplayersleft_title"), Ralritor.Localisation.LocalisedText("networkerror_allplayersleft_message"), 
		                                                  QuitGameDialog.iconSprites.warning, QuitGameDialog.exitOptions.justConfirm, true );
		dialog.ConfirmInputEvent += BackToCharacterSelect;
		dialog.CancelInputEvent += BackToCharacterSelect;
	}

	/// <summary>
	/// Returns true and tears down only when no connections remain; otherwise changes nothing and
	/// returns false.
	/// </summary>
	public bool CloseServerNoPeers ()
	{
		if (Network.connections.Length == 0) {
			if (Environment.NetworkServices != null) {
				Environment.NetworkServices.LeaveLobby();
			}
			Network.Disconnect();
			MasterServer.UnregisterHost();
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Buffered to all, the caller included, so the load runs here too.
	/// </summary>
	public void LoadLevelEventTrigger (string eventTrigger, int newLevelPrefix)
	{
		networkView.RPC("RPCLoadLevel", RPCMode.AllBuffered, eventTrigger, newLevelPrefix);

	}
	
	/// <summary>
	/// Runs on every peer, the sender included: repoints the character to its owner's new identity
	/// and records its handle, and only the new host counts arrivals; with three players left, the
	/// third call makes the count 3 and restarts before the timeout.
	/// </summary>
	[RPC]
	private void RPCMitigateRemotePlayers(string characterHandle, NetworkPlayer newPlayer)
	{
		Debug.Log ("Player mitigated");
		ManualSingleton<PlayerManager>.Instance.MigrateRemotePlayers (characterHandle, newPlayer);
		_mitigatedCharacters.Add (characterHandle);
		if (_currentNetworkState == NetworkState.MIT_SERVER)
		{
			_reconnectedPlayers ++;
			if ( _reconnectedPlayers ==  ManualSingleton<PlayerManager>.Instance.Players.Length)
			{
				//all players conencted pass the hosting duties
				_mitigating = false;
				Debug.Log ("ALL PLAYERS CONNECTED LOAD SOME SHIT " + _reconnectedPlayers);
				StartCoroutine (((NetworkedGameplayManager)ManualSingleton<GameplayManager>.Instance).RestartGame ());
			}
		}
	}

	/// <summary>
	/// Appends without a duplicate check; arrival order is what hostMitigation relies on.
	/// </summary>
	[RPC]
	private void RPCSendNetworkPlayerData(NetworkPlayer player)
	{
		networkPlayers.Add (player);
	}
	
	[RPC]
	private void RPCRemoveNetworkPlayerData(NetworkPlayer player)
	{
		networkPlayers.Remove (player);
	}

	[RPC]
	private void RPCLoadLevel(string eventTrigger, int levelPrefix)
	{
		Debug.Log(string.Format("RPCLoadLevel - EventTrigger:{0} LevelPrefix{1}", eventTrigger, levelPrefix));
		StartCoroutine(LoadLevelCoroutine(eventTrigger, levelPrefix));
	}
	
	private IEnumerator LoadLevelCoroutine(string eventTrigger, int levelPrefix)
	{
		// Sending and incoming processing stop before the prefix changes, so no messages are
		// handled mid-switch.
		Network.SetSendingEnabled(0, false);
		Network.isMessageQueueRunning = false;

		// Not sure why but is required to keep killing the actorVarsSync network view.
		yield return new WaitForSeconds(0.2f);
		if (Network.isServer)
		{
			// Only the server holds the buffer; clearing group 0 also drops this load RPC, so late
			// joiners do not replay earlier loads.
			Network.RemoveRPCsInGroup(0);
		}

		_levelPrefix = levelPrefix;
		Network.SetLevelPrefix(_levelPrefix);
		ManualSingleton<GameStateManager>.Instance.StateMachine.TriggerEvent (eventTrigger);

		// One frame passes after the state event before traffic resumes.
		yield return new WaitForEndOfFrame();
		Network.isMessageQueueRunning = true;
		Network.SetSendingEnabled(0, true);
	}

}

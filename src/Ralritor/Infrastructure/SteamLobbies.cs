/*
 * Runs Steam lobby matchmaking for up to four players and starts or joins a legacy Unity Network
 * game server whose address is published in the lobby. A host creates a lobby, closes it, maps a
 * UPnP port, starts the Unity server and then a Steam game server, and reopens the lobby once a
 * public IP is known. Clients find the server through lobby data updates and connect with
 * Network.Connect. If the server drops, members take turns hosting in the order of a shared index
 * kept in lobby data. Steam callbacks are registered in Start and pumped elsewhere, except game
 * server callbacks, which FixedUpdate runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Steamworks;
using JsonFx.Json;
using Mono.Nat;



namespace Ralritor.Infrastructure
{
    public class SteamLobbies : MonoBehaviour, INetworkServices
    {
        #region Constants
        /// <summary>
        /// Compared with the current state's name to decide whether a Steam invite can be accepted
        /// right away.
        /// </summary>
        private const string LOBBY_STATE_NAME = "Lobby";
        /// <summary>
        /// State machine event fired after the invite scene loads; a state that has this event can
        /// also accept invites.
        /// </summary>
        private const string LOBBY_INVITE_EVENT_NAME = "InviteAccepted";
        private const int CONNECTION_PORT = 26111;
        private const string LOBBY_TYPE_NAME = "lobbytype";
        /// <summary>
        /// Lobby data key holding the index of the lobby member who should try to host next after
        /// the server drops; every member reads it in OnLobbyDataUpdate.
        /// </summary>
        private const string LOBBY_MITIGATION_INDEX = "lobbyMitInd";
        #endregion

        #region Fields
        /// <summary>
        /// Seconds left for repeated lobby searches, counted down in FixedUpdate; while positive,
        /// an empty search result triggers another search instead of creating a lobby.
        /// </summary>
        private float _lobbySearchTimeRemaining;
        /// <summary>
        /// True while this client is rehosting after a dropped server, so server start failures go
        /// to HostMitigationFail and the lobby stays closed once registered.
        /// </summary>
        private bool _hostMitigation;
        /// <summary>
        /// Set when the server is lost or the shared mitigation index changes; the next lobby data
        /// update consumes it and decides whether this client hosts.
        /// </summary>
        private bool _droppedServer;
        /// <summary>
        /// Index into the lobby member list of the member whose turn it is to host; it rises by one
        /// on each failed attempt.
        /// </summary>
        private int _lobbyMemberToAttemptMitigation;
        private string lastIPConnectedToString = string.Empty;
        /// <summary>
        /// True once GameServer.Init has succeeded; it gates callback pumping, shutdown and reuse
        /// of the Steam game server.
        /// </summary>
        private bool GameServerInit;
        /// <summary>
        /// The lobby this client is in; the default id means no lobby, which IsInLobby checks.
        /// </summary>
        private CSteamID currentLobbyID;
        private int lobbyCount;
        private bool IsSteamStartingServer;
        private bool _canJoinALobby;
        /// <summary>
        /// The last lobby type set or read from lobby data; it starts as public.
        /// </summary>
        private ELobbyType _lobbyType = ELobbyType.k_ELobbyTypePublic;

        /// <summary>
        /// Callback objects are kept in fields so the Steam callback registrations stay alive for
        /// the lifetime of this component.
        /// </summary>
        private Callback<LobbyCreated_t> LobbyCreatedCallback;
        private Callback<LobbyEnter_t> LobbyEnterCallback;
        private Callback<LobbyMatchList_t> MatchListUpdate;
        private Callback<LobbyDataUpdate_t> LobbyDataUpdateCallback;
        private Callback<GameLobbyJoinRequested_t> GameLobbyJoinRequestCallback;

        /// <summary>
        /// UPnP router found by NAT discovery; it stays set across hosting attempts and is cleared
        /// only when the device is reported lost.
        /// </summary>
        private INatDevice device { get; set; }
        /// <summary>
        /// Starts at the base port and is replaced with a per-machine port each time
        /// StartUnityServer runs.
        /// </summary>
        public int ConnectionPort = CONNECTION_PORT;
        public int ServerSteamPort = 25000;
        public int ServerQueuryPort = 23000;
        public bool WaitingForConnection;
        #endregion

        #region Properties
        public bool CanJoinALobby { get { return _canJoinALobby; } }
        /// <summary>
        /// Relies on LeaveLobby resetting the id to the default value, which equals CSteamID.Nil.
        /// </summary>
        public bool IsInLobby { get { return currentLobbyID != CSteamID.Nil; } }

        /// <summary>
        /// Any type other than public, friends-only included, is reported as Private.
        /// </summary>
        public LobbyTypes LobbyType
        {
            get { return _lobbyType == ELobbyType.k_ELobbyTypePublic ?  LobbyTypes.Public : LobbyTypes.Private; }
        }

        public string LobbyTypeName
        {
            get { return _lobbyType == ELobbyType.k_ELobbyTypePublic ? "PUBLIC" : "PRIVATE"; }
        }

        public bool CanInvitePlayer
        {
            // Four is the player cap, matching the connection count passed to
            // Network.InitializeServer.
            get { return IsInLobby && ManualSingleton<PlayerManager>.Instance.Players.Length < 4; }
        }

        public bool IsLobbyPublic
        {
            get { return _lobbyType == ELobbyType.k_ELobbyTypePublic; }
        }

        public bool IsOnline
        {
            get { return SteamUser.BLoggedOn(); }
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Registers the Steam callbacks; the On* handlers below only run after this has happened.
        /// </summary>
        void Start ()
        {
            //lets set up our events
            LobbyCreatedCallback = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
            LobbyEnterCallback = Callback<LobbyEnter_t>.Create(OnLobbyEnter);
            MatchListUpdate = Callback<LobbyMatchList_t>.Create(OnMatchListUpdate);
            LobbyDataUpdateCallback = Callback<LobbyDataUpdate_t>.Create(OnLobbyDataUpdate);

            GameLobbyJoinRequestCallback = Callback<GameLobbyJoinRequested_t>.Create(OnGameLobbyJoinRequest);
        }

        /// <summary>
        /// Handles an invite accepted from the Steam overlay; an invite to the lobby already joined
        /// is ignored, and one arriving in an unsuitable state is only logged.
        /// </summary>
        void OnGameLobbyJoinRequest(GameLobbyJoinRequested_t param)
        {
            if (IsOnline)
            {
                Debug.Log("OnGameLobbyJoinRequest");
                Debug.Log(string.Format("IsInLobby = {0}, currentLobbyID != param.m_steamIDLobby = {1}, !IsInLobby || currentLobbyID != param.m_steamIDLobby = {2}", IsInLobby, currentLobbyID != param.m_steamIDLobby, !IsInLobby || currentLobbyID != param.m_steamIDLobby));

                // Comparing ids here stops a rejoin, which would otherwise clear players and leave
                // the lobby in use.
                if (currentLobbyID == param.m_steamIDLobby)
                {
                    Debug.Log("Current Lobby ID is equal to the Lobby ID in the Steam Invite");
                }
                else if (ManualSingleton<GameStateManager>.Instance.StateMachine.CurrentState.Name == LOBBY_STATE_NAME || ManualSingleton<GameStateManager>.Instance.StateMachine.CurrentState.HasEvent(LOBBY_INVITE_EVENT_NAME))
                {
                    Debug.Log("Join the lobby!");
                    JoinLobbyFromInvite(param.m_steamIDLobby.m_SteamID);
                }
                else
                {
                    Debug.Log("Cannot accept invite from this Scene/State");
                }
            }
            else
            {
                GeneralDialog.ShowWarningDialog(Localisation.LocalisedText("networkerror_failedtofindserver_title"), Localisation.LocalisedText("networkerror_failedtofindserver_message"));
            }
        }

        /// <summary>
        /// Clears local players and forces the OFFLINE state before leaving any current lobby, so
        /// the coroutine's wait loop can tell when this join has connected.
        /// </summary>
        public void JoinLobbyFromInvite(ulong lobbyID)
        {
            ManualSingleton<PlayerManager>.Instance.clearPlayers();
            ManualSingleton<NetworkManager>.Instance.CurrentNetworkState = NetworkManager.NetworkState.OFFLINE;

            if (IsInLobby)
            {
                LeaveLobby();
                Debug.Log("Leaving existing lobby");
            }
            CSteamID steamLobbyID = new CSteamID(lobbyID);

            StartCoroutine(LoadCharacterSelectSceneAndJoinInvite(steamLobbyID));
        }

        /// <summary>
        /// Loads the character select scene, joins the lobby and gives the connection five seconds
        /// to move out of OFFLINE before treating the join as failed.
        /// </summary>
        private IEnumerator LoadCharacterSelectSceneAndJoinInvite(CSteamID lobbyID)
        {
            Debug.Log("Loading CharacterSelect scene");
            // Loading is awaited frame by frame so the scene's objects exist before the invite
            // event fires and CharacterSelectLogic is looked up.
            AsyncOperation op = Application.LoadLevelAsync("CharacterSelect");
            while (!op.isDone)
            {
                yield return null;
            }
            ManualSingleton<GameStateManager>.Instance.StateMachine.TriggerEvent(LOBBY_INVITE_EVENT_NAME);

            CharacterSelectLogic charSelectLogic = FindObjectOfType<CharacterSelectLogic>();
            if (charSelectLogic)
            {
                charSelectLogic.DisableGoOnline();
            }

            Debug.Log("[SteamLobbies] Joining Lobby");
            // The actual server connection happens later, when OnLobbyEnter records the lobby and
            // OnLobbyDataUpdate reads the game server and calls Network.Connect.
            SteamMatchmaking.JoinLobby(lobbyID);

            // Counted in scaled frame time, so about five seconds at a normal time scale.
            var joinTime = 5f;
            while (ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.OFFLINE && joinTime > 0)
            {
                joinTime -= Time.deltaTime;
                yield return null;
            }

            // Still OFFLINE after the wait means no connection; the failure dialog is shown and
            // the lobby is left.
            if (ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.OFFLINE)
            {
                NetworkingFail("networkerror_failedtoconnect_title", "networkerror_failedtoconnect_message");
                if (charSelectLogic)
                {
                    charSelectLogic.OnServerConnectionFailed();
                }
                LeaveLobby();
            }
        }

        /// <summary>
        /// Friends-only or public is stored first because OnLobbyCreated applies _lobbyType to the
        /// new lobby; the call is ignored while already in a lobby.
        /// </summary>
        public void CreateLobby(bool isFriendsOnly, int playerCount)
        {
            if (!IsInLobby)
            {
                _lobbyType = isFriendsOnly ? ELobbyType.k_ELobbyTypeFriendsOnly : ELobbyType.k_ELobbyTypePublic;
                SteamMatchmaking.CreateLobby(_lobbyType, playerCount);
            }
            else
            {
                Debug.Log("Did not Create Lobby as already in a lobby");
            }
        }

        /// <summary>
        /// Completes hosting: only if the Lobby singleton still exists and Steam reports OK does it
        /// record the lobby, keep it closed, start the server and track slot changes; a failed
        /// result with the scene alive does nothing.
        /// </summary>
        void OnLobbyCreated(LobbyCreated_t param)
        {
            if (ManualSingleton<Lobby>.Exists())
            {
                if (param.m_eResult == EResult.k_EResultOK)
                {
                    currentLobbyID = new CSteamID(param.m_ulSteamIDLobby);
                    SteamMatchmaking.SetLobbyData(currentLobbyID, "gameName", "Overruled!");

                    // Closed until RegisterServerWithSteam has posted a reachable server, so
                    // nobody joins a lobby that has no address yet.
                    CloseLobbyToNewPlayers();
                    SetLobbyType(_lobbyType);
                    ManualSingleton<PlayerManager>.Instance.OnPlayerListUpdate += OnPlayerListUpdate;

                    StartCoroutine(StartUnityServer());
                }
            }
            else
            {
                // The scene is gone, so the id is stored only so LeaveLobby can leave the lobby
                // that was just created.
                Debug.Log("Lobby created but closing lobby in OnLobbyCreated() as no longer needed");
                currentLobbyID = new CSteamID(param.m_ulSteamIDLobby);
                LeaveLobby();
            }
        }

        /// <summary>
        /// Leaves the lobby before showing the dialog, so every failure path also disconnects and
        /// shuts down the game server.
        /// </summary>
        private void NetworkingFail(string title, string message)
        {
            Debug.Log("[SteamLobbies] Networking fail: " + message);
            LeaveLobby();
            GeneralDialog.ShowMessageDialog(Localisation.LocalisedText(title), Localisation.LocalisedText(message), closeNetworkFail, Localisation.LocalisedText("networkerror_ok"));
        }

        /// <summary>
        /// Closes all dialogs and tells the character select screen the connection failed, assuming
        /// the registered menu singleton is a CharacterSelectLogic.
        /// </summary>
        private void closeNetworkFail()
        {
            ManualSingleton<DialogManager>.Instance.CloseAllDialogs();
            if (ManualSingleton<MenuItemSelectBase>.Exists())
            {
                ((CharacterSelectLogic)ManualSingleton<MenuItemSelectBase>.Instance).OnServerConnectionFailed();
            }
        }

        /// <summary>
        /// Passes the hosting turn on by publishing the next member index; the lobby data update
        /// that follows makes each member check whether it is now its turn.
        /// </summary>
        private void HostMitigationFail(string title, string message)
        {
            Debug.Log("HOST MIT FAIL  :" + message);
            _lobbyMemberToAttemptMitigation++;

            SteamMatchmaking.SetLobbyData(currentLobbyID, LOBBY_MITIGATION_INDEX, _lobbyMemberToAttemptMitigation.ToString());
        }

        /// <summary>
        /// Finds a UPnP router, derives a port from the local IPv4 address, maps it for TCP and UDP
        /// and starts a four-connection Unity server; OnServerInitialized carries on once Unity
        /// reports success.
        /// </summary>
        private IEnumerator StartUnityServer(Action<string, string> onNetworkFail = null)
        {
            if (onNetworkFail == null)
            {
                onNetworkFail = NetworkingFail;
            }

            // Discovery runs only when no device is cached from an earlier attempt.
            if (device == null)
            {
                // Removing before adding keeps each handler registered only once across repeated
                // attempts.
                NatUtility.DeviceFound -= NatUtility_DeviceFound;
                NatUtility.DeviceLost -= NatUtility_DeviceLost;
                NatUtility.DeviceFound += NatUtility_DeviceFound;
                NatUtility.DeviceLost += NatUtility_DeviceLost;
                NatUtility.StartDiscovery();
                Debug.Log("Start search for NAT device");

                // Uses real time, so a 15 second limit holds regardless of time scale.
                var timeoutStamp = Time.realtimeSinceStartup + 15;
                while (device == null)
                {
                    if (Time.realtimeSinceStartup > timeoutStamp)
                    {
                        NatUtility.StopDiscovery();
                        onNetworkFail(
                            "networkerror_failedtostartlobby_title",
                            "networkerror_upnp_error_message"
                        );
                        break;
                    }
                    yield return null;
                }
            }

            // Reached after a timeout; the failure callback has already run, so this only stops
            // the coroutine.
            if(device == null)
            {
                Debug.LogError("No device found with UPnP");
                yield break;
            }

            Debug.Log("Connection Port: " + ConnectionPort);

            var localIp = IPAddress.Any;

            // A router bound to the wildcard address gives no usable local IP, so the first IPv4
            // address from DNS is used instead.
            if(device.LocalAddress.ToString() == IPAddress.Any.ToString())
            {
                localIp = LocalIPAddress();
                Debug.Log("DNS IP");

            }
            else
            {
                localIp = device.LocalAddress;
                Debug.Log("DEVICE IP");
            }
            Debug.Log("Local IP: " + localIp);

            // IPAddress.Any here means no IPv4 address was found, and there is nothing to derive a
            // port from.
            if (localIp == IPAddress.Any)
            {
                onNetworkFail(
                    "networkerror_failedtostartlobby_title",
                    "networkerror_failedtostartlobby_message"
                );
                yield break;
            }

            byte[] addressBytes = localIp.GetAddressBytes();

            ConnectionPort = CONNECTION_PORT + addressBytes[addressBytes.Length - 1]; //generate unique port
            Debug.Log("Unique Port: " + ConnectionPort);

            Debug.Log("Mapping Ports");
            // The same port number is used inside and outside, and the server starts only after
            // both mappings finish.
            yield return StartCoroutine(MapPorts(device, ConnectionPort, ConnectionPort));
            Debug.Log("Finished Mapping Ports");

            // Presumably the network view must exist before the server starts so networked
            // messages have a target.
            ManualSingleton<NetworkManager>.Instance.AddNetworkView();
            IsSteamStartingServer = true;
            // No NAT punchthrough is requested, since the port was opened through UPnP.
            Network.InitializeServer(4, ConnectionPort, false);
        }

        /// <summary>
        /// Returns the first IPv4 address for this machine's host name, or IPAddress.Any if none is
        /// found or the DNS lookup throws.
        /// </summary>
        public IPAddress LocalIPAddress()
        {
            try
            {
                IPHostEntry host;
                IPAddress localIP = IPAddress.Any;
                string hostName = Dns.GetHostName();
                Debug.Log("hostname " + hostName);
                host = Dns.GetHostEntry(hostName);
                // IPv6 entries are skipped because the port is derived from the last octet of an
                // IPv4 address.
                foreach (IPAddress ip in host.AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        localIP = ip;
                        break;
                    }
                }
                return localIP;
            }
            catch (Exception e)
            {
                Debug.Log("dns exception, type: " + e.GetType().ToString() + "   message: " + e.Message);
                return IPAddress.Any;
            }
        }

        /// <summary>
        /// Creates TCP and then UDP mappings one after the other, polling each asynchronous result
        /// once per frame; no timeout is applied and errors are not checked.
        /// </summary>
        private IEnumerator MapPorts(INatDevice Device, int PrivatePort, int PublicPort)
        {
            object asyncState = new object();
            Debug.Log("Setting up first mapping TCP");
            IAsyncResult result = Device.BeginCreatePortMap(new Mapping(Mono.Nat.Protocol.Tcp, PrivatePort, PublicPort), null, asyncState);
            while (!result.IsCompleted)
            {
                yield return null;
            }
            Debug.Log("Setting up first mapping UDP");
            result = Device.BeginCreatePortMap(new Mapping(Mono.Nat.Protocol.Udp, PrivatePort, PublicPort), null, asyncState);
            while (!result.IsCompleted)
            {
                yield return null;
            }
            Debug.Log("Mappings set up");
        }

        /// <summary>
        /// Clears the cached device only when the lost one is the one in use, so the next server
        /// start runs discovery again.
        /// </summary>
        void NatUtility_DeviceLost(object sender, DeviceEventArgs e)
        {
            Debug.Log("Device lost at localAddress " + e.Device.LocalAddress);
            if (this.device == e.Device)
            {
                this.device = null;
            }
        }

        /// <summary>
        /// Keeps the first device reported and stops discovery, which ends the wait loop in
        /// StartUnityServer.
        /// </summary>
        void NatUtility_DeviceFound(object sender, DeviceEventArgs e)
        {
            Debug.Log("Device found with localAddress " + e.Device.LocalAddress);

            device = e.Device;

            NatUtility.StopDiscovery();
        }

        /// <summary>
        /// Unity message sent after Network.InitializeServer succeeds; the flag keeps servers not
        /// started by this component from being registered.
        /// </summary>
        private void OnServerInitialized()
        {
            if (IsSteamStartingServer == true)
            {
                Debug.Log("Unity Server Initialized by SteamLobbies");
                Action<string, string> onNetworkFail = NetworkingFail;
                var serverTimeout = 10;
                var openLobby = true;

                // A rehost leaves the lobby closed and sends failures to HostMitigationFail, so
                // the turn moves on instead of everyone leaving the lobby.
                if (_hostMitigation)
                {
                    onNetworkFail = HostMitigationFail;
                    serverTimeout = 10;
                    openLobby = false;
                }

                StartCoroutine(RegisterServerWithSteam(onNetworkFail, serverTimeout, openLobby));
            }
        }

        /// <summary>
        /// Subscribed while hosting; keeps the Steam member limit in line with the free player
        /// slots.
        /// </summary>
        private void OnPlayerListUpdate(Player[] players, int availableSlotCount)
        {
            SetAvailableSlots(availableSlotCount);
        }

        /// <summary>
        /// Starts or reuses the Steam game server, logs it on anonymously and waits for a public
        /// IP; it then posts IP, port and server id to the lobby or calls the failure action once
        /// the timeout passes.
        /// </summary>
        private IEnumerator RegisterServerWithSteam(Action<string, string> onNetworkFail, int serverTimeout, bool openWhenComplete)
        {
            // Init runs once per hosting session; LeaveLobby clears the flag after shutting the
            // server down.
            if (!GameServerInit)
            {
                GameServerInit = GameServer.Init(0, (ushort)ServerSteamPort, (ushort)ConnectionPort, (ushort)ServerQueuryPort, EServerMode.eServerModeNoAuthentication, "0.1.0.0");
            }

            SteamGameServer.LogOnAnonymous();

            // A zero public IP means the logon has not completed yet.
            float timeoutStamp = Time.realtimeSinceStartup + serverTimeout;
            bool timedOut = false;
            while (SteamGameServer.GetPublicIP() == 0)
            {
                if (Time.realtimeSinceStartup > timeoutStamp)
                {
                    timedOut = true;
                    break;
                }
                yield return null;
            }

            if (timedOut)
            {
                onNetworkFail("Server Fail", "Could not create Lobby");
            }
            else
            {
                var ip = IPAddressAsString(SteamGameServer.GetPublicIP());
                var port = ConnectionPort.ToString();
                Debug.Log(String.Format("[SteamLobbies] Server created posting details to lobby [{0}:{1}]", ip, port));
     
                // Posting the server triggers a lobby data update on members, which prompts
                // clients to connect.
                SteamMatchmaking.SetLobbyGameServer(currentLobbyID, SteamGameServer.GetPublicIP(), (ushort)ConnectionPort, SteamGameServer.GetSteamID());
                IsSteamStartingServer = false;
                _hostMitigation = false;
                if (openWhenComplete)
                {
                    OpenLobbyToNewPlayers();
                }
            }
        }

        /// <summary>
        /// Runs game server callbacks while a server exists, so logon and public IP can make
        /// progress; it also counts the lobby search window down.
        /// </summary>
        void FixedUpdate()
        {
            if (GameServerInit == true)
            {
                GameServer.RunCallbacks();
            }

            // Time.deltaTime inside FixedUpdate is the fixed step, so the search window drains in
            // fixed steps.
            if (_lobbySearchTimeRemaining > 0)
            {
                _lobbySearchTimeRemaining -= Time.deltaTime;
            }
        }

        /// <summary>
        /// Detaches the static NAT handlers so they do not call into a destroyed component, and
        /// shuts the game server down if it is running.
        /// </summary>
        void OnDestroy()
        {
            NatUtility.DeviceFound -= NatUtility_DeviceFound;
            NatUtility.DeviceLost -= NatUtility_DeviceLost;
            if (GameServerInit)
            {
                GameServer.Shutdown();
            }
        }

        /// <summary>
        /// Turns a host-order IPv4 uint into dotted text: on a little-endian machine the bytes come
        /// out lowest first, so reversing them puts the top byte first, and 0xC0A80114 becomes
        /// 192.168.1.20.
        /// </summary>
        public static string IPAddressAsString(uint ip)
        {
            byte[] bytes = (BitConverter.GetBytes(ip));
            Array.Reverse(bytes);
            IPAddress ipaddress = new IPAddress(bytes);

            return ipaddress.ToString();
        }

        /// <summary>
        /// Records the lobby on a successful entry; the game server address is picked up by
        /// OnLobbyDataUpdate.
        /// </summary>
        private void OnLobbyEnter(LobbyEnter_t param)
        {
            Debug.Log("[SteamLobbies] Lobby enter");

            // 1 is k_EChatRoomEnterResponseSuccess; a refused entry leaves this client outside the lobby.
            if (param.m_EChatRoomEnterResponse == 1)
            {
                currentLobbyID = new CSteamID(param.m_ulSteamIDLobby);
            }
        }

        /// <summary>
        /// Marks the server as lost and restarts the hosting turn order from the first lobby
        /// member; the next lobby data update acts on it.
        /// </summary>
        public void ServerDropped()
        {
            _droppedServer = true;
            _lobbyMemberToAttemptMitigation = 0;
        }

        /// <summary>
        /// Full teardown: stops coroutines, clears mitigation state, disconnects, shuts down any
        /// game server and leaves the Steam lobby; outside a lobby, or without Steam running, it
        /// only disconnects.
        /// </summary>
        public void LeaveLobby()
        {
            if (SteamAPI.IsSteamRunning() && IsInLobby)
            {
                // Stopping coroutines cancels any pending search, server start or invite join that
                // would otherwise keep using the old lobby id.
                StopAllCoroutines();
                _hostMitigation = false;
                _droppedServer = false;
                _lobbyMemberToAttemptMitigation = 0;

                Network.Disconnect();

                if (GameServerInit)
                {
                    SteamGameServer.LogOff();
                    GameServer.Shutdown();
                    GameServerInit = false;
                }

                ManualSingleton<PlayerManager>.Instance.OnPlayerListUpdate -= OnPlayerListUpdate;
                SteamMatchmaking.LeaveLobby(currentLobbyID);
                // The default id equals Nil, so IsInLobby reads false from here on.
                currentLobbyID = new CSteamID();
                Debug.Log("[SteamLobbies] Left current lobby");
            }
            else
            {
                Network.Disconnect(); 
            }
        }

        /// <summary>
        /// Clears the posted server and marks the lobby unjoinable, so searches and invites cannot
        /// join while no server address is available.
        /// </summary>
        public void CloseLobbyToNewPlayers()
        {
            Debug.Log("[SteamLobbies] Closing current Lobby to new players");
            SteamMatchmaking.SetLobbyGameServer(currentLobbyID, 0, 0, CSteamID.Nil);
            SteamMatchmaking.SetLobbyJoinable(currentLobbyID, false);
        }

        /// <summary>
        /// Reposts the current game server address and port and makes the lobby joinable again; it
        /// needs a logged-on game server to have a valid IP.
        /// </summary>
        public void OpenLobbyToNewPlayers()
        {
            Debug.Log("[SteamLobbies] Opening current Lobby to new players");
            SteamMatchmaking.SetLobbyGameServer(currentLobbyID, SteamGameServer.GetPublicIP(), (ushort)ConnectionPort, SteamGameServer.GetSteamID());
            SteamMatchmaking.SetLobbyJoinable(currentLobbyID, true);
        }

        public void SetAvailableSlots(int slotCount)
        {
            // CurrentMembers (from Steam) = RemoteOwners + NonJoinedPlayers
            // - RemoteOwners are the number of unique IPs owning Game Players
            // - NonJoinedPlayers are the number of connections minus the total count of RemoteOwners

            // (We should have 0 NonJoinedPlayers when we refresh player data, so this just comes to 4 - (PlayerManager.Players.Length - RemoteOwners))

            var RemoteOwners = ManualSingleton<PlayerManager>.Instance.NumberRemoteConnections();
            // These two values feed only the log line below; the limit comes from OpenSlots.
            var NonJoinedPlayers = Network.connections.Length + 1 - RemoteOwners;
            var CurrentMembers = RemoteOwners + Mathf.Max(NonJoinedPlayers, 0);

            Debug.Log(string.Format("Unique Owners = {0} | NonJoinedPlayers = {1} | CurrentMembers = {2}", RemoteOwners, NonJoinedPlayers, CurrentMembers));

            // Local players are all players minus those owned by remote connections; with 3
            // players and 1 remote owner the limit is 4 - (3 - 1) = 2.
            var OpenSlots = 4 - (ManualSingleton<PlayerManager>.Instance.Players.Length - RemoteOwners);

            Debug.Log(string.Format("Updateing max lobby member count to {0}", OpenSlots));
            if (!SteamMatchmaking.SetLobbyMemberLimit(currentLobbyID, OpenSlots))
            {
                Debug.LogWarning("Lobby Member Limit was not set");
            }
        }

        /// <summary>
        /// Opens the Steam overlay invite dialog for the current lobby only when in a lobby with
        /// fewer than four players.
        /// </summary>
        public void InviteFriends()
        {
            if (CanInvitePlayer)
            {
                SteamFriends.ActivateGameOverlayInviteDialog(currentLobbyID);
            }
        }

        /// <summary>
        /// Toggles between friends-only and public; any other stored type becomes friends-only.
        /// </summary>
        public void SwitchLobbyType()
        {
            if(_lobbyType == ELobbyType.k_ELobbyTypeFriendsOnly)
            {
                SetLobbyType(ELobbyType.k_ELobbyTypePublic);
            }
            else
            {
                SetLobbyType(ELobbyType.k_ELobbyTypeFriendsOnly);
            }
        }

        public void SetFriendsOnly(bool isFriendsOnly)
        { 
            SetLobbyType(isFriendsOnly ? ELobbyType.k_ELobbyTypeFriendsOnly : ELobbyType.k_ELobbyTypePublic);
        }

        /// <summary>
        /// Writes the type to Steam and mirrors it in lobby data, so members learn it through
        /// OnLobbyDataUpdate; _lobbyType itself is not changed here.
        /// </summary>
        private void SetLobbyType(ELobbyType lobbyType)
        {
            if (SteamMatchmaking.SetLobbyType(currentLobbyID, lobbyType))
            {
                // Stored as the enum's integer value, which OnLobbyDataUpdate parses back.
                SteamMatchmaking.SetLobbyData(currentLobbyID, LOBBY_TYPE_NAME, ((int)lobbyType).ToString());
            }
            else
            {
                Debug.LogWarning("Failed to set LobbyType");
            }
        }

        /// <summary>
        /// Handles a lobby list result: it joins the first match, searches again while the search
        /// window lasts, or creates a public lobby once the window runs out.
        /// </summary>
        void OnMatchListUpdate(LobbyMatchList_t param)
        {
            if (ManualSingleton<Lobby>.Exists())
            {
                // Stored only for the log message below.
                lobbyCount = (int)param.m_nLobbiesMatching;

                if (lobbyCount > 0)
                {
                    Debug.Log(String.Format("Found {0} {1}, joining first lobby", lobbyCount, ((lobbyCount == 1) ? "lobby" : "lobbies")));
                    SteamMatchmaking.JoinLobby(SteamMatchmaking.GetLobbyByIndex(0));
                }
                else
                {
                    if (_lobbySearchTimeRemaining > 0)
                    {
                        // Asks for lobbies with room for every local player, or at least one slot
                        // when none exist yet, and up to 10 results.
                        SearchForLobby(ManualSingleton<PlayerManager>.Instance.Players.Length == 0 ? 1 : ManualSingleton<PlayerManager>.Instance.Players.Length, 10);
                    }
                    else
                    {
                        Debug.Log("No lobbies found starting a new lobby");
                        int openSlots = ManualSingleton<PlayerManager>.Instance.GetAvailablePlayerSlotCount();
                        // A lobby smaller than four is sized one above the open slot count; with 2
                        // open slots the lobby allows 3 members.
                        CreateLobby(false, openSlots == 4 ? openSlots : openSlots + 1);
                        GeneralDialog.ShowMessageDialog(Localisation.LocalisedText("characterselect_nolobbyfound"), Localisation.LocalisedText("characterselect_creatingnewlobby"), null);
                    }
                }
            }
            else
            {
                Debug.Log("Aborted Lobby search in OnMatchListUpdate as no longer in scene");
            }
        }

        /// <summary>
        /// Resets the search window from config before the first request, and OnMatchListUpdate
        /// keeps searching until it runs out.
        /// </summary>
        public void StartSearchForLobby(int slots, int maxResultCount)
        {
            _lobbySearchTimeRemaining = ManualSingleton<Config>.Instance.NetworkSettings.lobbySearchTime;
            SearchForLobby(slots, maxResultCount);
        }

        /// <summary>
        /// Filters are added again before every request because Steam applies them only to the next
        /// lobby list request.
        /// </summary>
        private void SearchForLobby(int slots, int maxResultCount)
        {
            SteamMatchmaking.AddRequestLobbyListFilterSlotsAvailable(slots);
            SteamMatchmaking.AddRequestLobbyListResultCountFilter(maxResultCount);
            SteamMatchmaking.AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter.k_ELobbyDistanceFilterDefault);
            SteamMatchmaking.RequestLobbyList();
        }

        /// <summary>
        /// Acts on changes to the current lobby: it syncs the lobby type, follows the shared
        /// hosting index, and either rehosts or connects to the posted game server.
        /// </summary>
        void OnLobbyDataUpdate(LobbyDataUpdate_t param)
        {
            var lobbyID = new CSteamID(param.m_ulSteamIDLobby);
            var isMyLobby = lobbyID == currentLobbyID;

            //ignore data update if not for this client's current steam lobby
            if (!isMyLobby)
            {
                Debug.LogWarning("Receiving message from another lobby!");
                return;
            }

            // Updates to other lobbies returned early above, so this reads only the current
            // lobby's data.
            var lobbytypeString = SteamMatchmaking.GetLobbyData(currentLobbyID, LOBBY_TYPE_NAME);

            if (!string.IsNullOrEmpty(lobbytypeString))
            {
                int value;
                if (int.TryParse(lobbytypeString, out value))
                {
                    _lobbyType = (ELobbyType)value;
                }
            }

            // A changed index from another member means the host turn has moved, which is treated
            // the same as a dropped server.
            var lobbyMitigationIndexString = SteamMatchmaking.GetLobbyData(currentLobbyID, LOBBY_MITIGATION_INDEX);

            if (!string.IsNullOrEmpty(lobbyMitigationIndexString))
            {
                int value;
                if(int.TryParse(lobbyMitigationIndexString, out value))
                {
                    // Comparing first keeps repeated updates with the same index from starting a
                    // second attempt.
                    if(_lobbyMemberToAttemptMitigation != value)
                    {
                        _lobbyMemberToAttemptMitigation = value;
                        _droppedServer = true;
                    }
                }
            }

            // The flag is cleared before acting so one change leads to one hosting attempt.
            if(_droppedServer == true)
            {
                _droppedServer = false;
                var numLobbyMembers = SteamMatchmaking.GetNumLobbyMembers(currentLobbyID);
                // An index at or past the member count means every member has tried, so the
                // no-server dialog is shown.
                if (_lobbyMemberToAttemptMitigation >= numLobbyMembers)
                {
                    ManualSingleton<NetworkManager>.Instance.DisconnectedFromServerDialog("networkerror_noserverfound_title", "networkerror_noserverfound_message");
                }
                Debug.Log("Steam user at " + _lobbyMemberToAttemptMitigation + " attempting index");
                // Only the member at the current index starts a server; the others wait for its
                // address to be posted or for the index to move on.
                if (SteamUser.GetSteamID() == SteamMatchmaking.GetLobbyMemberByIndex(currentLobbyID, _lobbyMemberToAttemptMitigation))
                {
                    _hostMitigation = true;
                    StartCoroutine(StartUnityServer(HostMitigationFail));
                }
            }
            else
            {
                // With no server posted, for example while the lobby is closed, nothing happens
                // here.
                if (SteamMatchmaking.GetLobbyGameServer(currentLobbyID, out uint ip, out ushort port, out CSteamID serverSteamID))
                {
                    // The host gets updates about its own posted server too; matching its game
                    // server id stops it from connecting to itself.
                    if (GameServerInit == true)
                    {
                        if (SteamGameServer.GetSteamID().Equals(serverSteamID))
                        {
                            Debug.Log("[Lobby Server Updated]");
                            return;
                        }
                    }

                    // A client connects only if it has no connections, so repeated data updates do
                    // not open more than one.
                    if (Network.connections.Length <= 0)
                    {
                        var ipString = SteamLobbies.IPAddressAsString(ip);
                        Debug.Log(String.Format("[Lobby Server Found] IP: {0} : {1}", ipString, port));
                        ManualSingleton<NetworkManager>.Instance.AddNetworkView();
                        Network.Connect(ipString, port);
                    }
                }
            }
        }
        #endregion

        #region Monobehaviour Overrides
        void OnConnectedToServer()
        {
            Debug.Log("Connected to server");
        }

        void OnDisconnectedFromServer()
        {
            Debug.Log("Disconnected from server");
        }

        /// <summary>
        /// Treated as a failure only while still OFFLINE; the dialog path then leaves the lobby.
        /// </summary>
        void OnFailedToConnect(NetworkConnectionError error)
        {
            if (ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.OFFLINE)
            {
                NetworkingFail("networkerror_failedtoconnect_title", "networkerror_failedtoconnect_message");
            }
        }
        #endregion
    }
}

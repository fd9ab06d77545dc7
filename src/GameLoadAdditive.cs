/*
 * Runs the loading screen between selection and a match. Start switches the network state to its
 * loading variant and shows control hints that match the local players' input types. LoadAndSetup
 * then plays the level music, adds the offline or networked gameplay manager, loads missing
 * character sound banks, and additively loads the level until the GameplayManager reports it is
 * loaded. Offline, AllPlayersReady follows at once. Online, each peer broadcasts a ready RPC and
 * the list of ready peers is compared with the remote connection count. After that, an OK press
 * from any local player starts the countdown. At zero the countdown moves the network state to
 * SERVER or CLIENT. isLoaded and isCountdown gate Update and StartGame so the countdown starts
 * once.
 */
using System;
using System.Collections.Generic;
using Ralritor;
using UnityEngine;

public class GameLoadAdditive : MonoBehaviour
{
    [SerializeField]
    private float _loadingPauseTime = 5f;

    /// <summary>
    /// Set by AllPlayersReady; lets Update accept the OK press.
    /// </summary>
    private bool isLoaded = false;
    /// <summary>
    /// Set by StartGame; blocks a second start and stops Update's input polling.
    /// </summary>
    private bool isCountdown = false;

    [SerializeField]
    private Transform loadingScreen;

    [SerializeField]
    private Transform keyboardControls;

    [SerializeField]
    private Transform joypadControls;

    [SerializeField]
    private Transform bothControls;

    [SerializeField]
    private Transform keyboardContinue;

    [SerializeField]
    private Transform joypadContinue;

    [SerializeField]
    private Transform bothContinue;

    [SerializeField]
    private Transform continueOverlay;

    [SerializeField]
    private GameObject countdownCard;

    [SerializeField]
    private Transform loadingOverlay;

    [SerializeField]
    private Transform loadingAnim;

    private bool hasKeyboardPlayer = false;
    private bool hasJoypadPlayer = false;

    /// <summary>
    /// Network players that have reported readiness, without duplicates; created at the start of
    /// LoadAndSetup.
    /// </summary>
    private List<NetworkPlayer> _playersReady;

    private void Start()
    {
        // LS_SERVER becomes LOADING_SERVER and LS_CLIENT becomes LOADING_CLIENT; CountdownTimer
        // later turns these into SERVER and CLIENT.
        if (ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.LS_SERVER)
        {
            ManualSingleton<NetworkManager>.Instance.CurrentNetworkState = NetworkManager.NetworkState.LOADING_SERVER;
        }
        if (ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.LS_CLIENT)
        {
            ManualSingleton<NetworkManager>.Instance.CurrentNetworkState = NetworkManager.NetworkState.LOADING_CLIENT;
        }
        loadingScreen.gameObject.SetActive(true);

        countdownCard.gameObject.SetActive(false);


        foreach (Player player in ManualSingleton<PlayerManager>.Instance.Players)
        {
            InputType inputType = ManualSingleton<PlayerManager>.Instance.GetPlayerInputType(player);

            if (inputType == InputType.Keyboard)
            {
                this.hasKeyboardPlayer = true;
            }
            else if (inputType == InputType.Controller)
            {
                this.hasJoypadPlayer = true;
            }
        }

        // At most one hint set is shown: keyboard only, joypad only, or the combined one when both
        // types are present; with neither, all three stay hidden.
        joypadControls.gameObject.SetActive(!hasKeyboardPlayer && hasJoypadPlayer);
        keyboardControls.gameObject.SetActive(hasKeyboardPlayer && !hasJoypadPlayer);

        // The combined hint starts offset to y -2 and is tweened back to the origin in
        // TweenContinue.
        Vector3 pos = bothControls.gameObject.transform.localPosition;
        pos.y = -2;
        bothControls.transform.localPosition = pos;
        bothControls.gameObject.SetActive(hasKeyboardPlayer && hasJoypadPlayer);

        StartCoroutine(LoadAndSetup());

    }

    private System.Collections.IEnumerator LoadAndSetup()
    {
        _playersReady = new List<NetworkPlayer>();

        // Each end-of-frame wait spreads the setup steps over separate frames.
        yield return new WaitForEndOfFrame();
        // play background music
        ManualSingleton<SoundManager>.Instance.PlayMusic(ManualSingleton<PlayerManager>.Instance.SelectedLevel.LevelMusicHandle);

        yield return new WaitForEndOfFrame();

        // Local play (OFFLINE) gets the local gameplay manager; every other network state gets the
        // networked one.
        if (ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.OFFLINE)
        {
            gameObject.AddComponent<MultiplayerGameplayManager>();
        }
        else
        {
            gameObject.AddComponent<NetworkedGameplayManager>();
        }

        yield return new WaitForEndOfFrame();

        //wait for all character sooundbanks to be loaded first
        Player[] players = ManualSingleton<PlayerManager>.Instance.Players;
        for (int i = 0; i < players.Length; i++)
        {
            string characterHandle = players[i].CharacterDefinition.Handle;
            //remove name formatting modifier
            characterHandle = (characterHandle.EndsWith("Alt"))? characterHandle.Replace("Alt", string.Empty) : characterHandle;

            // A bank is loaded only when its ref count is not positive, and one frame is yielded
            // after each load.
            if (ManualSingleton<SoundManager>.Instance.GetEventBankRefCount(string.Format("{0}SoundBank", characterHandle)) <= 0)
            {
                ManualSingleton<SoundManager>.Instance.LoadEventBank(string.Format("{0}SoundBank", characterHandle));
                yield return new WaitForEndOfFrame();
            }
        }

        if (ManualSingleton<PlayerManager>.Instance.SelectedLevel == null)
        {
            Debug.LogError("level handle does not exist in player manager");
        }
        AsyncOperation op = Application.LoadLevelAdditiveAsync(ManualSingleton<PlayerManager>.Instance.SelectedLevel.Handle);

        // Waits first for the scene load, then for the gameplay manager's own loaded flag, before
        // reporting readiness.
        while (!op.isDone)
            yield return null;

        while (!ManualSingleton<GameplayManager>.Instance.IsLoaded)
            yield return null;


        if (ManualSingleton<NetworkManager>.Instance.isOnline)
        {
            // RPCMode.All also runs the RPC locally, so this peer counts itself in _playersReady.
            networkView.RPC("RPCPlayerReady", RPCMode.All, Network.player);
        }
        else
        {
            AllPlayersReady();

        }
    }

    private void Update()
    {
        // Input is polled only between loading finishing and the countdown starting; remote
        // players are skipped, and the first local OK press ends the loop.
        if (this.isLoaded && !this.isCountdown)
        {
            foreach (Player player in ManualSingleton<PlayerManager>.Instance.Players)
            {
                if (player.InputType == InputType.Remote) 
                {
                    continue;
                }

                if (ManualSingleton<InputManager>.Instance.GetButtonDown("OK", player.DeviceNumber))
                {
                    if (ManualSingleton<NetworkManager>.Instance.isOnline)
                    {
                        // Online the start is broadcast so every peer runs StartGame; StartGame's
                        // guard ignores repeats.
                        networkView.RPC("RPCStartGame", RPCMode.All);
                    }
                    else
                    {
                        StartGame();
                    }
                    break;
                }
            }
        }

        // The loading spinner turns at 180 degrees per second on every frame.
        loadingAnim.Rotate(0, Time.deltaTime * 180, 0);
    }

    [RPC]
    private void RPCStartGame()
    {
        StartGame();
    }

    [RPC]
    private void RPCPlayerReady(NetworkPlayer player)
    {
        // Duplicate ready messages from one peer do not raise the count.
        if (!_playersReady.Contains(player))
        {
            _playersReady.Add(player);
        }
        
        Debug.Log("Player ready received. Players Ready " + _playersReady.Count + " of" + ManualSingleton<PlayerManager>.Instance.NumberRemoteConnections());
 
        // AllPlayersReady runs when the ready count equals the remote connection count.
        if (_playersReady.Count == ManualSingleton<PlayerManager>.Instance.NumberRemoteConnections())
        {
            AllPlayersReady();
        }
    }

    private void AllPlayersReady()
    {
        isLoaded = true;
        // The overlay tween runs as a coroutine so the hint objects can be switched on one frame
        // later.
        StartCoroutine(TweenContinue());
        Debug.Log("Game Ready");
    }

    private System.Collections.IEnumerator TweenContinue()
    {

        //move loading overlay offfff

        LeanTween.moveLocalX(loadingOverlay.gameObject, 35f, 0.25f);
        // One frame passes after the loading overlay starts sliding out to x 35.
        yield return null;

        joypadContinue.gameObject.SetActive(!hasKeyboardPlayer && hasJoypadPlayer);
        keyboardContinue.gameObject.SetActive(hasKeyboardPlayer && !hasJoypadPlayer);
        // Uses the same hint selection rule as the control hints in Start.
        bothContinue.gameObject.SetActive(hasKeyboardPlayer && hasJoypadPlayer);

        //Calculate a "from" offset position

        Vector3 finishPosition = continueOverlay.gameObject.transform.localPosition;
        Vector3 startPosition = finishPosition;
        // The continue overlay is placed at y -15.25 and slides up to its saved position over 0.25
        // seconds.
        startPosition.y = -15.25f;
        continueOverlay.gameObject.transform.localPosition = startPosition;


        continueOverlay.gameObject.SetActive(true);

        LeanTween.moveLocal(continueOverlay.gameObject, finishPosition, 0.25f);
        // Brings the combined control hint back from y -2 to the origin.
        LeanTween.moveLocal(bothControls.gameObject, Vector3.zero, 0.25f);


    }

    private void StartGame()
    {
        // Reached from Update and from RPCStartGame; the flag makes only the first call run the
        // countdown.
        if (!this.isCountdown)
        {
            ManualSingleton<GameplayManager>.Instance.CountDownStarted();
            ManualSingleton<SoundManager>.Instance.Play("MenuForward");
            
            loadingScreen.gameObject.SetActive(false);
            countdownCard.gameObject.SetActive(true);
            this.isCountdown = true;
            StartCoroutine(TweenCardDeckToCenter());
        }
    }

    private System.Collections.IEnumerator TweenCardDeckToCenter()
    {
        // The card starts at 0.18 scale in x and y and at y 7.94. Over 0.5 seconds it slides to
        // its normal position, scales back after a 0.1 second delay, and half-turns after a 0.5
        // second delay. The countdown starts 0.75 seconds in, while that turn is still running.
        Vector3 cardNormalSize = countdownCard.transform.localScale;
        
        Vector3 cardNewSize = cardNormalSize;
        cardNewSize.y = 0.18f;
        cardNewSize.x = 0.18f;
        
        Vector3 cardNormalPosition = countdownCard.transform.localPosition;

        Vector3 cardStartingPosition = cardNormalPosition;
        cardStartingPosition.y = 7.94f;

        countdownCard.transform.localScale = cardNewSize;
        countdownCard.transform.localPosition = cardStartingPosition;

        LeanTween.moveLocal(countdownCard, cardNormalPosition, 0.5f);
        LeanTween.scale(countdownCard, cardNormalSize, 0.5f).delay = 0.1f;
        LeanTween.rotateAround(countdownCard, Vector3.up, 180f, 0.5f).delay = 0.5f;

        yield return new WaitForSeconds(0.75f);

        StartCoroutine(CountdownTimer());
    }

    private System.Collections.IEnumerator CountdownTimer()
    {
        //Get 4 random characters for a pre race vo, don't want repeats

        int index = UnityEngine.Random.Range(0, ManualSingleton<GameplayManager>.Instance.PlayerCharacters.Length);
        string[] VOHandles = new string[4];
        // Takes four consecutive characters from a random start, wrapping to 0. Example with three
        // characters starting at index 2: indices 2, 0, 1, 2.
        for (int i = 0; i < 4; i++)
        {
            if (index == ManualSingleton<GameplayManager>.Instance.PlayerCharacters.Length)
            {
                index = 0;
            }
            VOHandles[i] = ManualSingleton<GameplayManager>.Instance.PlayerCharacters[index++].Player.CharacterDefinition.Handle;
        }
        

        // Truncating to int maps the time to the displayed second: above 3 gives 3, 2 to 3 gives
        // 2, and so on, with 0 for the final second.
        float countdownTime = 4f;

        bool bl_played3 = false;
        bool bl_played2 = false;
        bool bl_played1 = false;
        bool bl_playedGo = false;

        float cardSpinToFrontTime = 0.5f;

        while (countdownTime > 0)
        {
            countdownTime -= Time.deltaTime;

            int seconds = (int)countdownTime;

            // The flags make each branch fire once; only 3 and 0 act here, and the 2 and 1 flags
            // are set without further action.
            if (seconds == 3 && !bl_played3)
            {
                bl_played3 = true;
                ManualSingleton<SoundManager>.Instance.PlaySpeech(VOHandles[2] + ":Countdown3");
            }
            if (seconds == 2 && !bl_played2)
            {
                bl_played2 = true;
            }
            if (seconds == 1 && !bl_played1)
            {
                bl_played1 = true;
            }
            if(seconds == 0 && !bl_playedGo)
            {
                // At zero the game type is set, the card is hidden and any loading network state
                // is promoted to its playing state.
                bl_playedGo = true;
                ManualSingleton<GameplayManager>.Instance.SetStartingGameType();
                countdownCard.gameObject.SetActive(false);

                if (ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.LOADING_SERVER)
                {
                    ManualSingleton<NetworkManager>.Instance.CurrentNetworkState = NetworkManager.NetworkState.SERVER;
                }
                if (ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.LOADING_CLIENT)
                {
                    ManualSingleton<NetworkManager>.Instance.CurrentNetworkState = NetworkManager.NetworkState.CLIENT;
                }
            }

            // The card flips only when the shown number differs from the current second, and only
            // for seconds above zero; the new number is set at half spin when the card is edge-on,
            // then the matching voice line plays. The flip's waits hold the loop, so their time is
            // taken off the timer.
            if (seconds > 0 && seconds != float.Parse(countdownCard.GetComponentInChildren<TextMesh>().text))
            {
                // The card text is parsed as a number on every frame, so it must always hold
                // digits.
                LeanTween.rotateAround(countdownCard.gameObject, Vector3.up, 360f, cardSpinToFrontTime);
                yield return new WaitForSeconds(cardSpinToFrontTime / 2);
                countdownCard.GetComponentInChildren<TextMesh>().text = (seconds == 0)? "1" : seconds.ToString();
                yield return new WaitForSeconds(cardSpinToFrontTime / 2);
                countdownTime -= cardSpinToFrontTime;
                // The voice index is one below the second. Example: at 2 it plays VOHandles[1]
                // with ":Countdown2".
                ManualSingleton<SoundManager>.Instance.PlaySpeech(VOHandles[seconds - 1] + ":Countdown" + seconds);
            }


            // Yields one frame so countdownTime drops by that frame's deltaTime on the next pass.
            yield return 0;
        }
    }

    private void OnPlayerDisconnected(NetworkPlayer player)
    {
        Debug.Log("Player disconnected");
        // Tells every peer, including this one, to remove the departed player.
        networkView.RPC("RPCPlayerLeftParty", RPCMode.All, player);
    }

    [RPC]
    private void RPCPlayerLeftParty(NetworkPlayer netPlayer)
    {

        // Only characters of RemotePlayers can belong to the peer; only the server destroys the
        // network object.
        foreach (PlayerCharacter p in ManualSingleton<GameplayManager>.Instance.PlayerCharacters)
        {
            if (p.Player is RemotePlayer && ((RemotePlayer)p.Player).networkPlayer == netPlayer)
            {
                string playerName = p.Player.Name;
                // The character is removed from the gameplay manager and the remote player from
                // the player manager, the latter by network id and name.
                ManualSingleton<GameplayManager>.Instance.RemovePlayerCharacter(p);
                ManualSingleton<PlayerManager>.Instance.RemoveRemotePlayer(netPlayer, playerName);
                if (Network.isServer)
                {
                    Network.Destroy(p.gameObject);
                }
            }

        }


        // Check if the player was disconnected during the loading screen to attempt to proceed further
        if (!isLoaded)
        {
            // During loading, a departed peer no longer counts as ready, and the count is checked
            // again against the reduced connection count.
            if (_playersReady.Contains(netPlayer))
            {
                _playersReady.Remove(netPlayer);
            }
            Debug.Log("Player ready received. Players Ready " + _playersReady.Count + " of" + ManualSingleton<PlayerManager>.Instance.NumberRemoteConnections());

            if (_playersReady.Count == ManualSingleton<PlayerManager>.Instance.NumberRemoteConnections())
            {
                AllPlayersReady();
            }
        }
    }

    private void LeaveCurrentParty()
    {
        // Restores sending on group 0 and message processing before leaving the lobby and
        // returning to CharacterSelect.
        Network.SetSendingEnabled(0, true);
        Network.isMessageQueueRunning = true;

        Environment.NetworkServices.LeaveLobby();
        ManualSingleton<PlayerManager>.Instance.clearPlayers();

        ManualSingleton<GameStateManager>.Instance.StateMachine.SetCurrentState("CharacterSelect");
    }
}

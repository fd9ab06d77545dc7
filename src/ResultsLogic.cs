/*
 * Drives the end-of-match results screen. On Start it switches the network state to its results
 * variant, sends player scores to the other peers when online, and starts the intro coroutine. The
 * intro slides the title bar, shelf and bookends in, then the podiums, and only then configures
 * one ResultsPanel per player with the top score and the bar-fill time. Update counts time in the
 * scene and, two seconds after the bar time, marks the winners and shows the button prompt. After
 * that, an OK press either plays the exit animation and fires a Rematch event when offline, or
 * sends a rematch RPC to all peers. allowInput blocks OK presses while either coroutine runs.
 */
using UnityEngine;
using System.Collections;

public class ResultsLogic : MonoBehaviour
{
    [SerializeField]
    private ResultsPanel[] _resultsPanels;
    [SerializeField]
    private float _barUpdateTime = 4f;

    /// <summary>
    /// Counted from the first Update, intro included, so the bars start filling a little after this
    /// clock.
    /// </summary>
    private float _timeInScene;
    private bool _displayFinished;
    /// <summary>
    /// Guards RPCRematch so that repeated calls, such as several players pressing OK, act only
    /// once.
    /// </summary>
    private bool _moveOn;

    [SerializeField]
    private GameObject _titleBar;
    [SerializeField]
    private GameObject _podiums;
    [SerializeField]
    private GameObject _shelf;
    [SerializeField]
    private GameObject _leftBookend;
    [SerializeField]
    private GameObject _rightBookend;
    [SerializeField]
    private GameObject _characterSelectBackground;
    [SerializeField]
    private GameObject _buttomPrompt;

    [SerializeField]
    private TextMesh[] _winnerText;
    [SerializeField]
    private GameObject[] _medals;

    /// <summary>
    /// Local Y values used as the start of intro tweens and the end of exit tweens.
    /// </summary>
    private float offScreenTopYPosition = 20f;
    private float offScreenBottomYPosition = -30f;

    bool allowInput = true;

    float screenEnterTime = 0.55f;
    /// <summary>
    /// The wait before firing Rematch. The longest exit tween, the background with a 0.5 s delay
    /// and a 1 s move, ends at 1.5 s.
    /// </summary>
    float screenExitTime = 2f;
    
    void Start()
    {
        // Server and client states become their results variants. Other states, such as OFFLINE,
        // are left unchanged.
        if(NetworkManager.Instance.CurrentNetworkState == NetworkManager.NetworkState.SERVER)
        {
            NetworkManager.Instance.CurrentNetworkState = NetworkManager.NetworkState.RESULTS_SERVER;
        }
        if(NetworkManager.Instance.CurrentNetworkState == NetworkManager.NetworkState.CLIENT)
        {
            NetworkManager.Instance.CurrentNetworkState = NetworkManager.NetworkState.RESULTS_CLIENT;
        }

        // With no keyboard players, the prompt icon stops animating and switches to the controller
        // type.
        if(!PlayerManager.Instance.AnyPlayersUsingInputType(Ralritor.InputType.Keyboard))
        {
            _buttomPrompt.GetComponent<Ralritor.InputIcon>().StopAnimation();
            _buttomPrompt.GetComponent<Ralritor.InputIcon>().InputType = Ralritor.InputType.Controller;
        }
        
        syncScores();
        StartCoroutine(TweenResultsOn());
    }

    void syncScores()
    {
        // Online only, each Players entry is cast to RemotePlayer, and its name and score are sent
        // to every other peer, which stores them through RPCSyncPlayerScoreWithServer.
        if(NetworkManager.Instance.isOnline)
        {
            for(int i = 0; i < PlayerManager.Instance.Players.Length; ++i)
            {
                var player = (RemotePlayer)PlayerManager.Instance.Players[i];
                networkView.RPC("RPCSyncPlayerScoreWithServer", RPCMode.Others, player.networkPlayer, player.Name, player.Score);
            }
        }
    }

    void CalculateAndConfigure()
    {
        // Start music
        SoundManager.Instance.PlayMusic("MenuMusic", false);

        // The music channel is ducked to 0.2 while scores tally. It returns to 1 on leaving, or
        // from ResultsPanel once the last panel sound finishes.
        SoundManager.Instance.ChannelDucks[(int)SoundManager.Channel.Music] = 0.2f;
        
        // All panels are hidden first. ConfigurePanel re-enables only the ones matching a player,
        // so unused slots stay hidden.
        foreach(var panel in _resultsPanels)
        {
            panel.gameObject.SetActive(false);
        }
        
        int numPlayersInGame = PlayerManager.Instance.Players.Length;
        // A copy is sorted in ascending score order, so the last entry holds the top score and
        // PlayerManager's array keeps its order.
        var players = new Player[numPlayersInGame];
        PlayerManager.Instance.Players.CopyTo(players, 0);
        System.Array.Sort(players, delegate(Player x, Player y) { return x.Score.CompareTo(y.Score); });

        int maxScore = players[players.Length - 1].Score;

        // With a top score of 0, a fill time of 0 makes ResultsPanel skip its fill branch, which
        // divides by the top score.
        if(maxScore == 0)
        {
            _barUpdateTime = 0f;
        }

        for(int i = 0; i < numPlayersInGame; i ++)
        {
            // Panels are chosen by the 1-based player Number, so player 1 uses panel 0.
            Player player = PlayerManager.Instance.Players[i];
            getPanelFromPlayerNumber(player.Number).ConfigurePanel(player, maxScore, _barUpdateTime);
        }
    }

    private void CalculateAndDisplayWinner()
    {
        int numPlayersInGame = PlayerManager.Instance.Players.Length;
        var players = new Player[numPlayersInGame];
        PlayerManager.Instance.Players.CopyTo(players, 0);
        System.Array.Sort(players, delegate(Player x, Player y) { return x.Score.CompareTo(y.Score); });

        string enteredText = Ralritor.Localisation.LocalisedText("resultsscreen_winner");

        int maxScore;

        bool wonOutright = true;

        // A single player wins outright. Otherwise the top two sorted scores decide: for example,
        // scores 3, 5, 5 give a draw.
        if (numPlayersInGame <= 1)
        {
            maxScore = players[0].Score;
        }
        else
        {
            maxScore = players[players.Length - 1].Score;

            wonOutright = players[players.Length - 1].Score > players[players.Length - 2].Score;
        }

        // No winner text or medals are shown when the top score is 0.
        if(maxScore > 0)
        {
            if (!wonOutright)
            {
                enteredText = Ralritor.Localisation.LocalisedText("resultsscreen_draw");
            }

            // Every player tied on the top score gets the text and a medal, indexed by Number - 1.
            for (int i = 0; i < numPlayersInGame; i++)
            {
                Player player = PlayerManager.Instance.Players[i];
                if (player.Score == maxScore)
                {
                    _winnerText[player.Number - 1].text = enteredText;
                    _medals[player.Number - 1].gameObject.SetActive(true);
                }

            }
        }
    }

    void TweenWinnerText(GameObject winnerTextField)
    {

        Vector3 newScale = winnerTextField.transform.localScale;
        newScale.x += 0.01f;
        newScale.y += 0.01f;

        LeanTween.scale(winnerTextField, newScale, 0.1f).setLoopPingPong();
    }

    private IEnumerator TweenResultsOn()
    {
        allowInput = false;

        _podiums.gameObject.SetActive(false);

        // The title bar starts 0.1 s after the shelf and bookends. All four move from their start
        // Y to their current positions over 0.5 s.
        TweenGameObjectToPosition(_titleBar.gameObject, false, 0.5f, offScreenTopYPosition, LeanTweenType.linear, 0.1f);
        TweenGameObjectToPosition(_shelf.gameObject, false, 0.5f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
        TweenGameObjectToPosition(_leftBookend.gameObject, false, 0.5f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
        TweenGameObjectToPosition(_rightBookend.gameObject, false, 0.5f, offScreenBottomYPosition, LeanTweenType.linear, 0f);

        yield return new WaitForSeconds(0.5f);

        // The podiums drop in over 0.15 s once the first wave has had its 0.5 s.
        TweenGameObjectToPosition(_podiums.gameObject, false, 0.15f, offScreenTopYPosition, LeanTweenType.linear, 0f);

        yield return new WaitForSeconds(0.15f); // need to delay because the drop shadow of the avatar animator isn't synced with the first frame of animation.
        _podiums.gameObject.SetActive(true);

        // Panels are configured only after the podiums are shown, so the bar fill starts here
        // while _timeInScene has been counting since the scene began.
        CalculateAndConfigure();
        allowInput = true;
    }

    private IEnumerator TweenResultsOff()
    {
        allowInput = false;

        TweenGameObjectToPosition(_titleBar.gameObject, true, 0.5f, offScreenTopYPosition, LeanTweenType.linear, 0.1f);
        TweenGameObjectToPosition(_shelf.gameObject, true, 0.5f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
        TweenGameObjectToPosition(_podiums.gameObject, true, 0.5f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
        TweenGameObjectToPosition(_leftBookend.gameObject, true, 0.5f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
        TweenGameObjectToPosition(_rightBookend.gameObject, true, 0.5f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
        TweenGameObjectToPosition(_buttomPrompt.gameObject,  true, 0.5f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
        TweenGameObjectToPosition(_characterSelectBackground.gameObject, true, 1f, 0f, LeanTweenType.linear, 0.5f);

        yield return new WaitForSeconds(screenExitTime);

        // The state machine moves on only after screenExitTime, once the exit tweens have had time
        // to finish.
        GameStateManager.Instance.StateMachine.TriggerEvent("Rematch");

        allowInput = true;
    }

    /// <summary>
    /// Tweens a local position. Forward mode snaps Y to startYPosition and moves back to the
    /// position the object had at call time, while reverse mode moves from the current position to
    /// startYPosition. Example: a shelf at y 0 in forward mode with -30 jumps to -30 and then rises
    /// to 0.
    /// </summary>
    void TweenGameObjectToPosition(GameObject go, bool reverse, float timeToTween, float startYPosition, LeanTweenType tweenType = LeanTweenType.linear, float delay = 0)
    {
        Vector3 endPosition = go.transform.localPosition;

        if (!reverse)
        {
            go.transform.SetY(startYPosition);
        }
        else
        {
            endPosition.y = startYPosition;
        }

        LeanTween.moveLocal(go, endPosition, timeToTween).setEase(tweenType).delay = delay;
    }

    void Update()
    {
        // Example: with the default 4 s, winners show 6 s after the scene starts; with 0 s, they
        // show at 2 s.
        float totalTime = _barUpdateTime + 2;

        if(_timeInScene >= totalTime && _displayFinished == false)
        {
            _displayFinished = true;

            CalculateAndDisplayWinner();
            _buttomPrompt.gameObject.SetActive(true);
        }

        // Any connected device can confirm, and each device's SortOrder is passed to the OK check.
        for(int i = 0; i < InControl.InputManager.Devices.Count; ++i)
        {
            if(Ralritor.InputManager.Instance.GetButtonDown("OK", InControl.InputManager.Devices[i].SortOrder) && _displayFinished == true && allowInput)
            {
                // Offline or disconnected play leaves locally. Any networked state, including the
                // results states, asks every peer, this one included, to run RPCRematch.
                if(NetworkManager.Instance.CurrentNetworkState == NetworkManager.NetworkState.OFFLINE || 
                    NetworkManager.Instance.CurrentNetworkState == NetworkManager.NetworkState.DISCONNECTED)
                {
                    SoundManager.Instance.Play("MenuForward");
                    SoundManager.Instance.ChannelDucks[(int)SoundManager.Channel.Music] = 1f;
                    StartCoroutine(TweenResultsOff());
                }
                else
                {
                    networkView.RPC("RPCRematch", RPCMode.All);
                }
            }
        }

        _timeInScene += Time.deltaTime;
    }

    /// <summary>
    /// Unity calls this on the server when a peer drops. The removal RPC is buffered, so peers
    /// joining later also apply it.
    /// </summary>
    private void OnPlayerDisconnected(NetworkPlayer player)
    {
        networkView.RPC("RPCPlayerLeftParty", RPCMode.OthersBuffered, player);
    }

    [RPC]
    private void RPCSyncPlayerScoreWithServer(NetworkPlayer player, string playerName, int score)
    {
        PlayerManager.Instance.GetRemotePlayer(player, playerName).Score = score;
    }

    [RPC]
    private void RPCPlayerLeftParty(NetworkPlayer netPlayer)
    {
        var remotePlayers = PlayerManager.Instance.GetRemotePlayersFromOwner(netPlayer);

        // Removes every remote player owned by the peer that left.
        foreach (var remotePlayer in remotePlayers)
        {
            PlayerManager.Instance.RemoveRemotePlayer(remotePlayer.networkPlayer, remotePlayer.Name);
        }
    }

    [RPC]
    private void RPCRematch()
    {
        if (_moveOn == false)
        {
            _moveOn = true;
            SoundManager.Instance.Play("MenuForward");
            SoundManager.Instance.ChannelDucks[(int)SoundManager.Channel.Music] = 1f;

            // Only the server triggers the level load. Clients just set the flag and play the
            // sound.
            if (Network.isServer)
            {
                NetworkManager.Instance.LoadLevelEventTrigger("Rematch", 0);
            }
        }
    }

    private ResultsPanel getPanelFromPlayerNumber(int number)
    {
        // Number is 1-based, so the panel index is Number - 1.
        return _resultsPanels[number - 1];
    }
}

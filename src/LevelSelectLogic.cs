/*
 * Runs a level-voting screen. Panels are filled from the configured level list into a jagged grid,
 * each player moves a marker over it and votes by selecting a panel, and a countdown ends voting.
 * Votes per level handle live in _selectedLevels, and _playersReady counts the players holding a
 * vote. When that count reaches the player count and there is more than one player, the voted
 * panels are gathered. If several remain, an arrow hops among them at random before the winner
 * slides to a central point and the game starts. Online, the server runs setup and the draw, and
 * RPCs repeat moves, votes and the result on other peers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Ralritor;

/// <summary>
/// Overrides the per-player menu actions of MenuItemSelectBase; everything below is per-instance
/// state for one visit to the screen.
/// </summary>
public class LevelSelectLogic : MenuItemSelectBase
{
    [SerializeField]
    private GameObject _titleBar;
    [SerializeField]
    private GameObject _bottomBar;
    [SerializeField]
    private GameObject _charSelectBackground;
    [SerializeField]
    private GameObject _corkboard;
    [SerializeField]
    private InputIcon _confirmInputIcon;
    [SerializeField]
    private InputIcon _cancelInputIcon;
    [SerializeField]
    private LevelPanelArray2D _levelPanels;
    [SerializeField]
    private Transform _winningPanelPoint;
    [SerializeField]
    private Transform _randomSelect2points;
    [SerializeField]
    private Transform _randomSelect3points;
    [SerializeField]
    private Transform _randomSelect4points;
    [SerializeField]
    private GameObject _inputDescription;
    [SerializeField]
    private GameObject _randomArrow;

    /// <summary>
    /// Copy of the configured level handles; their order decides which panel each level fills, row
    /// by row.
    /// </summary>
    private string[] _levelHandles;
    /// <summary>
    /// Players currently holding a vote: raised by select, lowered by deselect, and forced to the
    /// player count when the timer runs out.
    /// </summary>
    private int _playersReady;
    /// <summary>
    /// Each player's cursor, stored with x as row and y as column and cast back to int on every
    /// read.
    /// </summary>
    private Dictionary<Player, Vector2> _playerGridIndex = new Dictionary<Player,Vector2>();
    /// <summary>
    /// Vote count per level handle; deselecting lowers a count to zero but keeps the key, so
    /// determineWinningLevel keeps only counts of at least 1.
    /// </summary>
    public Dictionary<string, int> _selectedLevels = new Dictionary<string,int>();
    /// <summary>
    /// Set once voting is final; from then on select, deselect, player removal and the countdown do
    /// nothing.
    /// </summary>
    private bool _choosingLevel;

    public GameObject timerObj;
    private TextMesh timerText;
    /// <summary>
    /// Seconds left to vote, lowered by frame time each Update until it reaches 0.
    /// </summary>
    public float timeLeft;

    /// <summary>
    /// Y positions that panels are snapped to before sliding in, and that they slide to when the
    /// screen leaves.
    /// </summary>
    private float offScreenTopYPosition = 20.0f;
    private float offScreenBottomYPosition = -30.0f;

    private float _screenEnterTime = 0.5f;
    private float _tweenDelayTime = 0.1f;
    private float screenExitTime = 2f;

    /// <summary>
    /// Keeps Countdown from repeating its end-of-vote work after the timer has run out once.
    /// </summary>
    private bool _countdownFunctionsComplete;
    protected const int secondToBeepStartingValue = 6;
    /// <summary>
    /// Next whole second below which a beep plays; assessTimerBeeps lowers it after each beep.
    /// </summary>
    protected int secondToBeep = secondToBeepStartingValue;
    /// <summary>
    /// Row and column of the panel whose handle is "Random", found by configurePanels and used when
    /// time runs out with no votes.
    /// </summary>
    private int[] _randomBoxPos = new int[2];

    private void Start()
    {
        // Input stays blocked until TweenLevelSelectOn has finished sliding the screen in.
        InputManager.Instance.BlockInput = true;

        // Character-select network states map to their level-select counterparts; StartGame and
        // FindRandomLevel act only on OFFLINE or LS_SERVER. Any other state is left as it is.
        if (NetworkManager.Instance.CurrentNetworkState == NetworkManager.NetworkState.CS_SERVER)
        {
            NetworkManager.Instance.CurrentNetworkState = NetworkManager.NetworkState.LS_SERVER;
        }

        if (NetworkManager.Instance.CurrentNetworkState == NetworkManager.NetworkState.CS_CLIENT)
        {
            NetworkManager.Instance.CurrentNetworkState = NetworkManager.NetworkState.LS_CLIENT;
        }

        _levelHandles = Config.Instance.AvailableLevelHandles;
        // Must run before the tween, because it hides unused panels and trims the rows that the
        // tween and all movement iterate.
        configurePanels();
        StartCoroutine(TweenLevelSelectOn());

        timerText = timerObj.GetComponent<TextMesh>();
        
        // With no keyboard user present, both prompt icons stop animating and show controller
        // glyphs.
        if (!PlayerManager.Instance.AnyPlayersUsingInputType(InputType.Keyboard))
        {
            _confirmInputIcon.StopAnimation();
            _confirmInputIcon.InputType = InputType.Controller;
            _cancelInputIcon.StopAnimation();
            _cancelInputIcon.InputType = InputType.Controller;
        }
    }
#region Countdown
    private void Update()
    {
        Countdown();
    }

    /// <summary>
    /// While voting is open, each frame either ticks the clock or, at zero, closes the vote. When
    /// it closes, every player is counted as ready, so playersReady starts the draw even for
    /// players who never voted.
    /// </summary>
    private void Countdown()
    {
        if (!_countdownFunctionsComplete && !_choosingLevel)
        {
            if (timeLeft <= 0)
            {
                timeLeft = 0;
                timerText.text = "Voting Over";

                // Only when nobody holds a vote does the Random panel get one. Otherwise the
                // existing votes stand and non-voters are simply counted ready.
                if (_playersReady == 0)
                {
                    SelectRandomLevel();
                }

                _playersReady = PlayerManager.Instance.Players.Length;
                playersReady();
                _countdownFunctionsComplete = true;
            }
            else
            {
                RefreshCountdown();
            }
        }
    }

    /// <summary>
    /// Beeps during the last four seconds. Starting from 6, the check passes on three consecutive
    /// frames just after timeLeft drops below 4, as secondToBeep goes 6, 5, 4. It then beeps once
    /// each below 3 and 2, and plays the long beep below 1.
    /// </summary>
    protected void assessTimerBeeps()
    {
        if ((timeLeft > 0) && (timeLeft < 4) && (timeLeft < secondToBeep))
        {
            SoundManager.Instance.Play(secondToBeep == 1 ? "LongBeep":"Beep");
            secondToBeep--;

            if (secondToBeep == 0)
            {
                // Parks the counter below zero, where timeLeft > 0 and timeLeft < secondToBeep can
                // no longer both hold.
                secondToBeep = -1;
            }
        }
    }

    private void RefreshCountdown()
    {
        timeLeft -= Time.deltaTime;
        // Rounds up, so 2.3 seconds left shows "3" and the display reaches "0" only when timeLeft
        // is 0 or less.
        timerText.text = Mathf.Ceil(timeLeft).ToString();

        assessTimerBeeps();
    }

    /// <summary>
    /// Replaces all votes with one vote for the Random panel. Clearing drops zero-count keys left
    /// by deselects, so determineWinningLevel finds a single panel and skips the arrow draw.
    /// </summary>
    private void SelectRandomLevel()
    {
        _selectedLevels.Clear();
        string randomHandle = _levelPanels[_randomBoxPos[0], _randomBoxPos[1]].LevelDef.Handle;
        _selectedLevels.Add(randomHandle, 1);
        _playersReady = PlayerManager.Instance.Players.Length;
    }
#endregion

#region Configuring and Moving Panels In
    /// <summary>
    /// Every item is snapped off-screen and slides back to the position it had in the scene. All
    /// items move together after a 0.1 s delay.
    /// </summary>
    private IEnumerator TweenLevelSelectOn()
    {
        TweenGameObjectToPosition(_corkboard.gameObject, false, _screenEnterTime, offScreenTopYPosition, LeanTweenType.linear, _tweenDelayTime);
        TweenGameObjectToPosition(_titleBar.gameObject, false, _screenEnterTime, offScreenTopYPosition, LeanTweenType.linear, _tweenDelayTime);
        TweenGameObjectToPosition(_bottomBar.gameObject, false, _screenEnterTime, offScreenBottomYPosition, LeanTweenType.linear, _tweenDelayTime);

        for (int r = 0; r < _levelPanels.rows.Length; r++)
        {
            for (int c = 0; c < _levelPanels.rows[r].cols.Length; c++)
            {
                GameObject levelPanel = _levelPanels.rows[r].cols[c].gameObject;
                TweenGameObjectToPosition(levelPanel, false, _screenEnterTime, offScreenTopYPosition, LeanTweenType.linear, _tweenDelayTime);

            }
        }
        yield return new WaitForSeconds(_screenEnterTime);
        // Clients spawn no player items here; their markers arrive through RPCAddIcon from the
        // server.
        if (!NetworkManager.Instance.isOnline || Network.isServer)
        {
            configurePlayers();
        }
        InputManager.Instance.BlockInput = false;
    }

    /// <summary>
    /// Mirrors the entry: items slide off and the character-select background slides to y 0. Only
    /// after the full exit time is input released and the "Back" event fired on the state machine.
    /// </summary>
    private IEnumerator TweenLevelSelectOff()
    {
        InputManager.Instance.BlockInput = true;

        TweenGameObjectToPosition(_corkboard.gameObject, true, 0.5f, offScreenTopYPosition, LeanTweenType.linear, 0.1f);
        TweenGameObjectToPosition(_titleBar.gameObject, true, 0.5f, offScreenTopYPosition, LeanTweenType.linear, 0.1f);
        TweenGameObjectToPosition(_bottomBar.gameObject, true, 0.5f, offScreenBottomYPosition, LeanTweenType.linear, 0.1f);
        
        for (int r = 0; r < _levelPanels.rows.Length; r++)
        {
            for (int c = 0; c < _levelPanels.rows[r].cols.Length; c++)
            {
                GameObject levelPanel = _levelPanels.rows[r].cols[c].gameObject;
                TweenGameObjectToPosition(levelPanel, true, 0.5f, offScreenTopYPosition, LeanTweenType.linear, 0.1f);

            }
        }
        TweenGameObjectToPosition(_charSelectBackground.gameObject, true, 1.0f, 0.0f, LeanTweenType.linear, 0.5f);

        yield return new WaitForSeconds(screenExitTime);
        InputManager.Instance.BlockInput = false;
        GameStateManager.Instance.StateMachine.TriggerEvent("Back");
    }

    /// <summary>
    /// When not reversed, the target is the current position, read before the object is snapped to
    /// startYPosition. The object then slides back onto screen from there. When reversed, it slides
    /// from where it is to startYPosition. Reading endPosition after SetY would make the entry tween go
    /// nowhere.
    /// </summary>
    private void TweenGameObjectToPosition(GameObject go, bool reverse, float timeToTween, float startYPosition, LeanTweenType tweenType = LeanTweenType.linear, float delay = 0)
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

        // The delay is set on the LeanTween descriptor, so a delay of 0 starts the move at once.
        LeanTween.moveLocal(go, endPosition, timeToTween).setEase(tweenType).delay = delay;
    }

    /// <summary>
    /// Fills panels in row-major order, one per handle. When the handles run out, the rest of the
    /// grid is hidden and rows are shortened. For example, with three rows of 3 and 7 handles, row
    /// 2 keeps only column 0. A row whose first cell is already past the list is trimmed to length
    /// 0.
    /// </summary>
    private void configurePanels()
    {
        int idx = 0;
        bool randomPanelFound = false;
        for (int r = 0; r < _levelPanels.rows.Length; r++)
        {
            for (int c = 0; c < _levelPanels.rows[r].cols.Length; c++)
            {
                if (idx < _levelHandles.Length)
                {
                    _levelPanels[r, c].gameObject.SetActive(true);
                    LevelDefinition currentDef = Config.Instance.GetLevelDefinition(_levelHandles[idx]);
                    _levelPanels[r, c].ConfigurePanel(currentDef);
                    _levelPanels[r, c].ConfigurePlayerStamps();
                    idx++;

                    // The Random panel's cell is remembered for the no-vote fallback; if none
                    // exists, an error is logged and _randomBoxPos stays at its initial (0, 0).
                    if (currentDef.Handle == "Random")
                    {
                        _randomBoxPos[0] = r;
                        _randomBoxPos[1] = c;
                        randomPanelFound = true;
                    }
                }
                else
                {
                    _levelPanels[r, c].gameObject.SetActive(false);

                    // Cuts the row to the c panels already filled. The loop condition then reads
                    // the new, shorter length, so the row ends here.
                    LevelSelectPanel[] trimmedArray = new LevelSelectPanel[c];
                    System.Array.Copy(_levelPanels.rows[r].cols, trimmedArray, c);
                    _levelPanels.rows[r].cols = trimmedArray;
                }
            }
        }

        if (!randomPanelFound)
        {
            Debug.LogError("There is no random panel in the level select");
        }
    }

    /// <summary>
    /// Online games use the remote menu item prefab. Every player's cursor starts at cell (0, 0),
    /// and online the other peers are told to place the same marker.
    /// </summary>
    private void configurePlayers()
    {
        string menuItemType = "PlayerMenuItem";
        if(NetworkManager.Instance.isOnline) {
            menuItemType = "RemotePlayerMenuItem";
        }

        for (int i = 0; i < PlayerManager.Instance.Players.Length; i++)
        {
            Player player = PlayerManager.Instance.Players[i];

            SpawnPlayerMenuItem(player , menuItemType);
            _playerGridIndex[player] = new Vector2(0, 0);
            _levelPanels[(int)_playerGridIndex[player].x, (int)_playerGridIndex[player].y].AddPlayerMarker(player.Number);

            if (NetworkManager.Instance.isOnline) {
                // The cast assumes every player is a RemotePlayer when online.
                base.networkView.RPC("RPCAddIcon", RPCMode.Others, player.Name, ((RemotePlayer)player).networkPlayer, 0, 0);
            }
        }
    }


    /// <summary>
    /// Local players keep a default NetworkPlayer. The spawn request also carries the RPC name,
    /// buffered mode, owner and player name, and the callback binds the spawned MenuInput to this
    /// player.
    /// </summary>
    private void SpawnPlayerMenuItem(Player player, string itemPrefab)
    {
        NetworkPlayer netPlayer = new NetworkPlayer();
        if(player is RemotePlayer) {
            netPlayer = ((RemotePlayer)player).networkPlayer;
        }

        PrefabFactory.Instance.Spawn(itemPrefab, Vector3.zero,
            delegate(GameObject go)
            {
                MenuInput remoteMenuItemInput = go.GetComponent<MenuInput>();

               remoteMenuItemInput.Configure(player, true);            
            }
            , "RPCSetOwner", RPCMode.AllBuffered, netPlayer, player.Name);      
    }
#endregion

#region MenuItemSelectBase Functions
    /// <summary>
    /// Moves a cursor one row up or down with wraparound, keeping the column and skipping rows too
    /// short to hold it. For example, with row lengths 3, 3, 1, moving down from (1, 2) skips row 2
    /// and wraps to (0, 2).
    /// </summary>
    public override void MoveVertical(Player player, bool up)
    {
        int rowIndex = (int)_playerGridIndex[player].x;
        int colIndex = (int)_playerGridIndex[player].y;
        _levelPanels[rowIndex, colIndex].RemovePlayerMarker(player.Number);

        if (up)
        {
            rowIndex--;

            if (rowIndex < 0)
            {
                rowIndex = _levelPanels.rows.Length - 1;
            }

            while (colIndex >= _levelPanels.rows[rowIndex].cols.Length)
            {
                rowIndex--;
                if (rowIndex < 0)
                {
                    rowIndex = _levelPanels.rows.Length - 1;
                }
            }
        }
        else
        {
            rowIndex++;

            if (rowIndex >= _levelPanels.rows.Length)
            {
                rowIndex = 0;
            }

            while (colIndex >= _levelPanels.rows[rowIndex].cols.Length)
            {
                rowIndex++;
                if (rowIndex >= _levelPanels.rows.Length)
                {
                    rowIndex = 0;
                }
            }
        }

        _playerGridIndex[player] = new Vector2(rowIndex, colIndex);
        _levelPanels[rowIndex, colIndex].AddPlayerMarker(player.Number);
        SoundManager.Instance.Play("MenuTick");

        // Only moves by remote players are sent to other peers.
        if(player is RemotePlayer) {
            base.networkView.RPC("RPCMoveIcon", RPCMode.Others, player.Name, ((RemotePlayer)player).networkPlayer, rowIndex, colIndex);
        }
    }

    /// <summary>
    /// Wraps within the current row's own length, so rows of different sizes wrap at different
    /// columns.
    /// </summary>
    public override void MoveHorizontal(Player player, bool right)
    {
        int rowIndex = (int)_playerGridIndex[player].x;
        int colIndex = (int)_playerGridIndex[player].y;
        _levelPanels[rowIndex, colIndex].RemovePlayerMarker(player.Number);

        if (right)
        {
            colIndex++;
            if (colIndex >= _levelPanels.rows[rowIndex].cols.Length)
            {
                colIndex = 0;
            }
        }
        else
        {
            colIndex--;
            if (colIndex < 0)
            {
                colIndex = _levelPanels.rows[rowIndex].cols.Length - 1;
            }
        }

        _playerGridIndex[player] = new Vector2(rowIndex, colIndex);
        _levelPanels[rowIndex, colIndex].AddPlayerMarker(player.Number);
        SoundManager.Instance.Play("MenuTick");

        if(player is RemotePlayer) {
            base.networkView.RPC("RPCMoveIcon", RPCMode.Others, player.Name, ((RemotePlayer)player).networkPlayer, rowIndex, colIndex);
        }
    }

    /// <summary>
    /// Adds one vote to the handle under the cursor, marks the panel and, for remote players,
    /// repeats the vote on other peers. It then checks whether everyone is ready.
    /// </summary>
    public override void SelectMenuItem(Player player)
    {
        if (!_choosingLevel)
        {
            _playersReady++;

            int r = (int)_playerGridIndex[player].x;
            int c = (int)_playerGridIndex[player].y;
            _levelPanels[r, c].LevelSelected(player.Number);
            string levelHandle = _levelPanels[r, c].LevelDef.Handle;

            if (_selectedLevels.ContainsKey(levelHandle))
            {
                _selectedLevels[levelHandle]++;
            }
            else
            {
                _selectedLevels.Add(levelHandle, 1);
            }

            if(player is RemotePlayer) {
                base.networkView.RPC("RPCSelectLevel", RPCMode.Others, player.Name, ((RemotePlayer)player).networkPlayer, levelHandle);
            }
            SoundManager.Instance.Play("MenuForward");
            playersReady();
        }
    }

    /// <summary>
    /// Withdraws one vote from the handle under the cursor. Readiness is not re-checked here, since
    /// the ready count only falls.
    /// </summary>
    public override void DeselectMenuItem(Player player)
    {
        if (!_choosingLevel)
        {
            _playersReady--;

            int r = (int)_playerGridIndex[player].x;
            int c = (int)_playerGridIndex[player].y;
            _levelPanels[r, c].LevelDeselected(player.Number);
            string levelHandle = _levelPanels[r, c].LevelDef.Handle;

            if (_selectedLevels.ContainsKey(levelHandle))
            {
                _selectedLevels[levelHandle]--;   
            }
  
            SoundManager.Instance.Play("MenuBack");
            if(player is RemotePlayer) {
                base.networkView.RPC("RPCDeselectLevel", RPCMode.Others, player.Name, ((RemotePlayer)player).networkPlayer, levelHandle);
            }
        }
    }

    /// <summary>
    /// Online, the player's own machine shows the leave-party dialog; for another peer's player,
    /// that peer is asked by RPC to show it. Offline, the dialog returns to character select.
    /// </summary>
    public override void RemovePlayer(MenuInput playerMI)
    {
        if (!_choosingLevel)
        {
            if (NetworkManager.Instance.isOnline)
            {
                RemotePlayer rplayer = (RemotePlayer)playerMI.Player;

                if(rplayer.networkPlayer == Network.player) {
                    leaveOnlineDialog();
                } else {
                    base.networkView.RPC("RPCQuitPartyDialog", rplayer.networkPlayer);
                }
            }
            else
            {
                leaveOfflineDialog();
            }
        }
    }

    private void leaveOfflineDialog()
    {
        string title = Localisation.LocalisedText("levelselect_leaveoffline_title");
        string message = Localisation.LocalisedText("levelselect_leaveoffline_message");
        QuitGameDialog dialog = QuitGameDialog.ShowDialog(title, message, QuitGameDialog.iconSprites.confirm, QuitGameDialog.exitOptions.both, true);
        // Confirming slides this screen away, which ends in the "Back" event.
        dialog.ConfirmInputEvent += BackToCharacterSelect;
    }

    private void leaveOnlineDialog()
    {
        string title = Localisation.LocalisedText("levelselect_leaveonline_title");
        string message = Localisation.LocalisedText("levelselect_leaveonline_message");
        QuitGameDialog dialog = QuitGameDialog.ShowDialog(title, message, QuitGameDialog.iconSprites.confirm, QuitGameDialog.exitOptions.both, true);
        // Confirming leaves the lobby and clears all players before the screen exits.
        dialog.ConfirmInputEvent += LeaveCurrentParty;
    }

    private void BackToCharacterSelect()
    {
        StartCoroutine(TweenLevelSelectOff());
    }
#endregion

#region Online Network Functions
    /// <summary>
    /// The network state is set to OFFLINE before leaving, so later StartGame and FindRandomLevel
    /// checks treat this machine as offline.
    /// </summary>
    private void LeaveCurrentParty()
    {
        NetworkManager.Instance.CurrentNetworkState = NetworkManager.NetworkState.OFFLINE;
        Environment.NetworkServices.LeaveLobby();
        PlayerManager.Instance.clearPlayers();
        StartCoroutine(TweenLevelSelectOff());
    }

    /// <summary>
    /// Handles a peer disconnecting. Each RemoteMenuInput owned by that peer withdraws its vote if
    /// its panel shows a selection and loses its marker. It is announced to others and then
    /// destroyed, after which readiness is re-checked.
    /// </summary>
    private void OnPlayerDisconnected(NetworkPlayer player)
    {
        /** Remove player who left the game */
        RemoteMenuInput[] menuInputs = (RemoteMenuInput[])FindObjectsOfType(typeof(RemoteMenuInput));

        foreach(RemoteMenuInput mInput in menuInputs)
        {
            if(((RemotePlayer)mInput.Player).networkPlayer == player)
            {
                int r = (int)_playerGridIndex[mInput.Player].x;
                int c = (int)_playerGridIndex[mInput.Player].y;
                
                if (_levelPanels[r, c].IsLevelSelected)
                {
                    DeselectMenuItem(mInput.Player);
                }

                _levelPanels[r, c].RemovePlayerMarker(mInput.Player.Number);

                if (NetworkManager.Instance.isOnline)
                {
                    base.networkView.RPC("RPCPlayerLeftParty", RPCMode.Others, mInput.Player.Name, player);
                }

                Network.Destroy(mInput.gameObject);
            }
        }

        playersReady();
    }
#endregion

#region Random Level Select
    /// <summary>
    /// Needs more than one player and every player counted ready. It then locks voting, closes any
    /// open dialog such as a pending leave prompt, hides the hints and bottom bar, and starts the
    /// draw.
    /// </summary>
    private void playersReady()
    {
        if (PlayerManager.Instance.Players.Length > 1 && _playersReady == PlayerManager.Instance.Players.Length)
        {
            DialogManager.Instance.CloseAllDialogs();
            _choosingLevel = true;
            _inputDescription.SetActive(false);
            _bottomBar.SetActive(false);
            StartCoroutine(determineWinningLevel());
        }
    }

    /// <summary>
    /// After a short pause, collects the handles with at least one vote and numbers the matching
    /// panels in column-major order. For example, with rows [A B C] and [D E] and votes on B and D,
    /// the result is {0: D, 1: B}. Unvoted panels are hidden.
    /// </summary>
    private IEnumerator determineWinningLevel()
    {
        yield return new WaitForSeconds(0.75f);

        List<string> levels = new List<string>();

        foreach (string key in _selectedLevels.Keys)
        {
            if (_selectedLevels[key] >= 1)
            {
                levels.Add(key);
            }
        }

        int randomPointInd = 0;
        Dictionary<int, LevelSelectPanel> panelTweenIndexes = new Dictionary<int,LevelSelectPanel>();

        // Columns are bounded by row 0's length, and shorter rows are skipped per column through
        // the check below.
        for (int c = 0; c < _levelPanels.rows[0].cols.Length; c++)
        {
            for (int r = 0; r < _levelPanels.rows.Length; r++)
            {
                if (c < _levelPanels.rows[r].cols.Length)
                {
                    if (levels.Contains(_levelPanels[r, c].LevelDef.Handle))
                    {
                        panelTweenIndexes.Add(randomPointInd, _levelPanels[r, c]);
                        randomPointInd++;
                        _levelPanels[r, c].PrepPanelForTween();
                    }
                    else
                    {
                        _levelPanels[r, c].gameObject.SetActive(false);
                    }
                }
            }
        }

        if (panelTweenIndexes.Count != levels.Count)
        {
            Debug.LogError("count mismatch on panels");
        }

        // A single voted panel wins directly, with no arrow draw.
        if (panelTweenIndexes.Count == 1)
        {
            StartCoroutine(tweenWinningPanel(panelTweenIndexes[0]));
        }
        else
        {
            StartCoroutine(tweenLevelPanels(panelTweenIndexes));
        }
    }

    /// <summary>
    /// Chooses the point set by panel count: 2, 3, or otherwise the 4-point set. Each panel is
    /// reparented under point i and slid to its local origin, so the dictionary must hold a key for
    /// every child index of the chosen set.
    /// </summary>
    private IEnumerator tweenLevelPanels(Dictionary<int, LevelSelectPanel> panelTweenIndexes)
    {
        yield return new WaitForSeconds(0.25f);

        Transform tweenPoints = panelTweenIndexes.Count == 2 ? _randomSelect2points : panelTweenIndexes.Count == 3 ? _randomSelect3points : _randomSelect4points;
        float tweenTime = 1.0f;

        for (int i = 0; i < tweenPoints.childCount; i++)
        {
            panelTweenIndexes[i].transform.parent = tweenPoints.GetChild(i);
            LeanTween.moveLocal(panelTweenIndexes[i].gameObject, Vector3.zero, tweenTime);
        }

        SoundManager.Instance.Play("MenuSwoosh");
        
        yield return new WaitForSeconds(tweenTime);

        int index = 0;
        _randomArrow.gameObject.transform.localPosition = tweenPoints.GetChild(index).localPosition;
        _randomArrow.SetActive(true);

        // Only the offline game or the server runs the draw. Clients follow through
        // RPCUpdateArrowPosition and RPCTweenWinningPanel.
        if (!NetworkManager.Instance.isOnline || Network.isServer)
        {
            // Makes 15 to 24 hops, since the upper bound is exclusive. The first hop comes after
            // 0.5 s and each later one after 0.125 s, so 20 hops take about 0.5 + 19 × 0.125 ≈ 2.9
            // s. The point where the arrow stops wins.
            int changeNumber = Random.Range(15, 25);
            float changeTime = 0.5f;
            while (changeNumber > 0)
            {
                if (changeTime <= 0)
                {
                    changeNumber--;
                    SoundManager.Instance.Play("MenuRandomArrowTick");

                    int newIndex = Random.Range(0, tweenPoints.childCount);
                    // Rerolls until the arrow lands on a different point, so every hop visibly
                    // moves it.
                    while (index == newIndex)
                    {
                        newIndex = Random.Range(0, tweenPoints.childCount);
                    }
                    index = newIndex;
                    _randomArrow.gameObject.transform.localPosition = tweenPoints.GetChild(index).localPosition;

                    changeTime = 0.125f;

                    if (NetworkManager.Instance.isOnline)
                    {
                        base.networkView.RPC("RPCUpdateArrowPosition", RPCMode.Others, tweenPoints.GetChild(index).localPosition);
                    }
                }

                changeTime -= Time.deltaTime;

                yield return null;
            }

            yield return new WaitForSeconds(0.25f);

            _randomArrow.SetActive(false);

            foreach (int key in panelTweenIndexes.Keys)
            {
                if (key != index)
                {
                    panelTweenIndexes[key].gameObject.SetActive(false);
                }
            }

            if (NetworkManager.Instance.isOnline)
            {
                // Clients get the set size and winning index so they can find the same panel under
                // their own copy of the point set.
                base.networkView.RPC("RPCTweenWinningPanel", RPCMode.Others, tweenPoints.childCount, index);
            }

            StartCoroutine(tweenWinningPanel(panelTweenIndexes[index]));
        }
    }

    /// <summary>
    /// A winning "Random" panel draws a real level instead. The panel is reparented to the winning
    /// point, moved to its origin and scaled to 1 over one second, and the game starts after one
    /// more second.
    /// </summary>
    private IEnumerator tweenWinningPanel(LevelSelectPanel panel)
    {
        if (panel.LevelDef.Handle.Equals("Random"))
        {
            FindRandomLevel();
        }
        else
        {
            PlayerManager.Instance.SelectedLevel = panel.LevelDef;
        }

        float tweenTime = 1.0f;

        panel.transform.parent = _winningPanelPoint;
        LeanTween.moveLocal(panel.gameObject, Vector3.zero, tweenTime);
        LeanTween.scale(panel.gameObject, Vector3.one, tweenTime);

        SoundManager.Instance.Play("MenuSwoosh");

        yield return new WaitForSeconds(tweenTime);
        yield return new WaitForSeconds(1.0f);

        StartGame();
    }

    /// <summary>
    /// Only the offline game or the level-select server draws a level; clients receive it through
    /// RPCLevelToLoad. The draw rerolls while it lands on "Random", for up to 100 tries.
    /// </summary>
    private void FindRandomLevel()
    {
        if (NetworkManager.Instance.CurrentNetworkState == NetworkManager.NetworkState.OFFLINE ||
            NetworkManager.Instance.CurrentNetworkState == NetworkManager.NetworkState.LS_SERVER)
        {
            int breaker = 0;
            LevelDefinition def = null;

            do
            {
                int i = Random.Range(0, Config.Instance.AvailableLevelHandles.Length);
                def = Config.Instance.GetLevelDefinition(_levelHandles[i]);
                breaker++;
            } while (def.Handle.Equals("Random") && breaker < 100);

            PlayerManager.Instance.SelectedLevel = def;
        }
    }

    /// <summary>
    /// Offline, the state machine is told to start the game. The server first sends the level
    /// handle to every peer, itself included and buffered, and then triggers the networked load;
    /// clients take no action here.
    /// </summary>
    private void StartGame()
    {
        if (NetworkManager.Instance.CurrentNetworkState == NetworkManager.NetworkState.OFFLINE)
        {
            GameStateManager.Instance.StateMachine.TriggerEvent("StartGame");
        }
        else if (NetworkManager.Instance.CurrentNetworkState == NetworkManager.NetworkState.LS_SERVER)
        {
            base.networkView.RPC("RPCLevelToLoad", RPCMode.AllBuffered, PlayerManager.Instance.SelectedLevel.Handle);
            NetworkManager.Instance.LoadLevelEventTrigger("StartGame", NetworkManager.Instance.nextLevelPrefix);
        }
    }
#endregion

#region Online - RPC Functions
    /// <summary>
    /// Checks against each row's trimmed length, so RPC coordinates outside this peer's grid are
    /// dropped.
    /// </summary>
    private bool IsPanelIndexInRange(int indexRow, int indexCol)
    {
        return indexRow >= 0 && indexRow < _levelPanels.rows.Length &&
               indexCol >= 0 && indexCol < _levelPanels.rows[indexRow].cols.Length;
    }

    [RPC]
    private void RPCAddIcon(string playerName, NetworkPlayer netPlayer, int indexRow, int indexCol)
    {
        if (!IsPanelIndexInRange(indexRow, indexCol))
        {
            return;
        }

        RemotePlayer player = PlayerManager.Instance.GetRemotePlayer(netPlayer, playerName);

        _playerGridIndex[player] = new Vector2(indexRow, indexCol);
        _levelPanels[indexRow, indexCol].AddPlayerMarker(player.Number);
    }

    [RPC]
    private void RPCMoveIcon(string playerName, NetworkPlayer netPlayer, int indexRow, int indexCol)
    {
        if (!IsPanelIndexInRange(indexRow, indexCol))
        {
            return;
        }

        RemotePlayer player = PlayerManager.Instance.GetRemotePlayer(netPlayer, playerName);

        int r = (int)_playerGridIndex[player].x;
        int c = (int)_playerGridIndex[player].y;
        _levelPanels[r, c].RemovePlayerMarker(player.Number);

        r = indexRow;
        c = indexCol;

        _playerGridIndex[player] = new Vector2(r, c);
        _levelPanels[r, c].AddPlayerMarker(player.Number);
        SoundManager.Instance.Play("MenuTick");
    }

    [RPC]
    private void RPCSelectLevel(string playerName, NetworkPlayer netPlayer, string levelHandle)
    {
        if (_selectedLevels.ContainsKey(levelHandle))
        {
            _selectedLevels[levelHandle]++;
        }
        else
        {
            _selectedLevels.Add(levelHandle, 1);
        }

        RemotePlayer player = PlayerManager.Instance.GetRemotePlayer(netPlayer, playerName);

        int r = (int)_playerGridIndex[player].x;
        int c = (int)_playerGridIndex[player].y;
        
        SoundManager.Instance.Play("MenuForward");

        _levelPanels[r, c].LevelSelected(player.Number);
        _playersReady++;

        playersReady();
    }

    [RPC]
    private void RPCDeselectLevel(string playerName, NetworkPlayer netPlayer, string levelHandle)
    {
        if (_selectedLevels.ContainsKey(levelHandle))
        {
            _selectedLevels[levelHandle]--;
        }

        RemotePlayer player = PlayerManager.Instance.GetRemotePlayer(netPlayer, playerName);

        int r = (int)_playerGridIndex[player].x;
        int c = (int)_playerGridIndex[player].y;

        SoundManager.Instance.Play("MenuBack");
        _levelPanels[r, c].LevelDeselected(player.Number);
        _playersReady--;
    }

    [RPC]
    private void RPCUpdateArrowPosition(Vector3 position)
    {
        _randomArrow.gameObject.transform.localPosition = position;
        SoundManager.Instance.Play("MenuRandomArrowTick");
    }

    [RPC]
    private void RPCTweenWinningPanel(int spawnPointCount, int index)
    {
        Transform tweenPoints = spawnPointCount == 2 ? _randomSelect2points : spawnPointCount == 3 ? _randomSelect3points : _randomSelect4points;
        if (index < 0 || index >= tweenPoints.childCount || tweenPoints.GetChild(index).childCount == 0)
        {
            return;
        }
        LevelSelectPanel panel = tweenPoints.GetChild(index).GetChild(0).GetComponent<LevelSelectPanel>();

        _randomArrow.gameObject.SetActive(false);
        
        for (int i = 0; i < tweenPoints.childCount; i++)
        {
            if (i != index)
            {
                // Expects every other point in the set to hold a panel as its first child.
                tweenPoints.GetChild(i).GetChild(0).gameObject.SetActive(false);
            }
        }

        StartCoroutine(tweenWinningPanel(panel));
    }

    [RPC]
    private void RPCLevelToLoad(string levelToLoad)
    {
        PlayerManager.Instance.SelectedLevel = Config.Instance.GetLevelDefinition(levelToLoad);
    }

    [RPC]
    private void RPCQuitPartyDialog()
    {
        leaveOnlineDialog();
    }

    [RPC]
    private void RPCPlayerLeftParty(string playerName, NetworkPlayer netPlayer)
    {
        RemotePlayer player = PlayerManager.Instance.GetRemotePlayer(netPlayer, playerName);

        int r = (int)_playerGridIndex[player].x;
        int c = (int)_playerGridIndex[player].y;
        
        _levelPanels[r, c].RemovePlayerMarker(player.Number);
        PlayerManager.Instance.RemoveRemotePlayer(netPlayer, playerName);

        playersReady();
    }
#endregion
}

/// <summary>
/// Serializable jagged grid of panels: indexing with [row, column] reads rows[row].cols[column].
/// Rows may differ in length once configurePanels trims them, and an index outside a row throws
/// IndexOutOfRangeException.
/// </summary>
[System.Serializable]
public class LevelPanelArray2D
{
    public LevelPanelArray1D[] rows;
    public LevelSelectPanel this[int indexr,int indexc]{
        get { return rows[indexr][indexc]; }
        set { rows[indexr][indexc] = value; }
    }

    /// <summary>
    /// One row of panels; its cols array may be replaced with a shorter copy at runtime.
    /// </summary>
    [System.Serializable]
    public class LevelPanelArray1D
    {
        public LevelSelectPanel[] cols;
        public LevelSelectPanel this[int index]{
            get { return cols[index]; }
            set { cols[index] = value; }
        }
    }
}

/*
 * Runs the character select screen, where players join boxes with OK, cycle through characters and
 * lock one in; once every joined player has locked a box, a countdown runs and the scene moves to
 * level select. Offline, all state lives here. Online, the host runs the selection logic and
 * pushes each box's state, the reserved box count, timer start and stop, and random picks to
 * clients through RPCs, which call the same panel methods locally. _selectedCharacterDefs holds
 * the locked characters that others must skip, _activePlayerPanels maps player numbers to panels,
 * and _selectedPlayers counts locked boxes. When the countdown ends, AssignRandoms, RevealRandoms
 * and TweenCharacterSelectOff run in that order before StartGame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public class CharacterSelectLogic : MenuItemSelectBase
{
	[SerializeField] private OnlineGui _onlineGUI = null;
	[SerializeField] private GameObject _goOnlineText = null;
	[SerializeField] private GameObject _onlineText = null;
	[SerializeField] private GameObject _connectingText = null;

	[SerializeField] private UIProgressBar _readyTimer = null;

	[SerializeField] private CharacterSelectPanel[] _characterPanels = null;

	/// <summary>
	/// Every character from Config, in the order of its handle list; MoveHorizontal and
	/// nextAvailableCharacterDef walk this order.
	/// </summary>
	private List<CharacterDefinition> _availableCharacterDefs;
	/// <summary>
	/// Characters currently locked in by some box, excluding "Random", which any number of players
	/// may hold; joining, cycling and random assignment skip these.
	/// </summary>
	private List<CharacterDefinition> _selectedCharacterDefs;

	/// <summary>
	/// Players whose "Random" pick was replaced by a real character, in assignment order;
	/// RevealRandoms shows only these.
	/// </summary>
	private List<Player> _randomsToReveal;

	/// <summary>
	/// Count of locked boxes, raised by SelectMenuItem and lowered by DeselectMenuItem and
	/// RemovePlayer; the countdown can only run when it equals the player count.
	/// </summary>
	private int _selectedPlayers;
	// minimum number of players before the match can start
	private static int MIN_PLAYER_NUMBER = 2;

	/// <summary>
	/// Panel shown for each player, keyed by player number; added by AddPanel and removed when the
	/// player leaves.
	/// </summary>
	private Dictionary<int, CharacterSelectPanel> _activePlayerPanels = new Dictionary<int, CharacterSelectPanel>();

	/// <summary>
	/// Set when a go-online request is made or disabled, so StartOnlineGame acts at most once until
	/// OnServerConnectionFailed clears it.
	/// </summary>
	private bool _onlineAttempted;

	private bool _startGameTimerStarted;
	[SerializeField]
	private float _timeTillStart = 3f;
	/// <summary>
	/// Seconds left in the countdown: StartTimer sets it to _timeTillStart and updateUI subtracts
	/// frame time from it.
	/// </summary>
	private float _timeSinceReady;
	/// <summary>
	/// Set once the countdown finishes; it keeps the finish branch in Update from running twice and
	/// makes DeselectMenuItem ignore calls during the reveal and exit.
	/// </summary>
	private bool _exitScene;


	//Tweening stuff	
	[SerializeField]
	private GameObject _titleBar;
	[SerializeField]
	private GameObject _selectionGridUI;
	[SerializeField]
	private GameObject _startMatchUI;
	[SerializeField]
	//Online UIs
	private GameObject _inviteFriendUI;
	[SerializeField]
	//Left Online Container With Status Message
	private GameObject _onlineElementsUI;
	[SerializeField]
	private GameObject _levelSelectBG;
	/// <summary>
	/// Local Y positions that UI blocks start from when tweening on and move to when tweening off.
	/// </summary>
	private float offScreenTopYPosition = 20f;
	private float offScreenBottomYPosition = -30f;
	private float screenEnterTime = 1f;
	private float screenExitTime = 2f;
	[SerializeField]
	private GameObject _mainMenuBG;

	[SerializeField]
	private GameObject _roomTypeUI;
	[SerializeField]
	private GameObject _roomTypeKey;

	[SerializeField]
	private GameObject _leftBookend;
	[SerializeField]
	private GameObject _rightBookend;

	[SerializeField]
	private GameObject _matchSettings;
	[SerializeField]
	private GameObject _raceStyleProgressBar;
	[SerializeField]
	private GameObject _avatarProgressBarContainer;
	[SerializeField]
	private GameObject _lobbyOptions;

	[SerializeField]
	private GameObject[] _characterAvatarProgressIcons;
	/// <summary>
	/// Kept so StopAndResetProgressBar can cancel the running bar tween.
	/// </summary>
	private LTDescr raceProgressTween;

	[SerializeField]
	private MatchSettingSelection _settingsSelection;

	[SerializeField]
	private GameObject InviteFriendsUI;
	[SerializeField]
	private GameObject GuestStatusUI;
	[SerializeField]
	private UILabel _lobbyTypeLabel;
	[SerializeField]
	private GameObject go_countdownObj;
	private TextMesh timerText;
	private bool timerFinished;
	[SerializeField]
	private string endTimerText;

	private bool processedRandoms;
	private float timeToRevealRandoms;
	private bool indicatorIsSpinning;

	/// <summary>
	/// True only when no pausing dialog is up and InputManager is not blocking input; Start blocks
	/// input until the intro tween ends.
	/// </summary>
	private bool HasInputFocus
	{
		get
		{
			return (!ManualSingleton<DialogManager>.Instance.PauseWhileActiveDialog &&
				!ManualSingleton<Ralritor.InputManager>.Instance.BlockInput);
		}
	}

	/// <summary>
	/// Blocks repeated lobby type switches for _lobbySwitchCooldown seconds.
	/// </summary>
	private bool _lobbySwitchCoolingDown = false;

	/// <summary>
	/// Empty boxes held for network peers that have no player yet, minus this machine's own box; a
	/// local join needs more free slots than this.
	/// </summary>
	private int _boxesReservedOnline;

	private float _lobbySwitchCooldown = 0.75f;

	/// <summary>
	/// Only the host or an offline game may change match settings; online clients may only view
	/// them.
	/// </summary>
	public bool CanEditSettings
	{
		get 
		{ 
			return ManualSingleton<NetworkManager>.Instance._currentNetworkState == NetworkManager.NetworkState.CS_SERVER 
				|| ManualSingleton<NetworkManager>.Instance._currentNetworkState == NetworkManager.NetworkState.OFFLINE; 
		}
	}
	
	void Start()
	{
		ManualSingleton<Ralritor.InputManager>.Instance.BlockInput = true;

		foreach (CharacterSelectPanel panel in _characterPanels)
			panel.CreateSelectionPanel();

		StartCoroutine(TweenCharacterSelectOn());

		// A dropped connection shows the host-left dialog; coming back from a results screen
		// switches to the matching character select role and keeps the lobby networked.
		if(ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.DISCONNECTED)
		{
			ManualSingleton<NetworkManager>.Instance.DisconnectedFromServerDialog("networkerror_hostleft_title", "networkerror_hostleft_message");
		}
		else if(ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.RESULTS_SERVER)
		{
			ManualSingleton<Lobby>.Instance.LobbyLocal = false;
			ManualSingleton<NetworkManager>.Instance.CurrentNetworkState = NetworkManager.NetworkState.CS_SERVER;
			OnlineStatusCheck();
		}
		else if(ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.RESULTS_CLIENT)
		{
			ManualSingleton<Lobby>.Instance.LobbyLocal = false;
			ManualSingleton<NetworkManager>.Instance.CurrentNetworkState = NetworkManager.NetworkState.CS_CLIENT;
			OnlineStatusCheck();
		}

		_availableCharacterDefs = new List<CharacterDefinition>();
		_selectedCharacterDefs = new List<CharacterDefinition>();

		_randomsToReveal = new List<Player>();

		// Definitions are looked up once here in the configured order, which fixes the cycling
		// order used by MoveHorizontal.
		string[] availableCharacterHandles = ManualSingleton<Config>.Instance.AvailableCharacterHandles;
		foreach (var characterHandle in availableCharacterHandles)
		{
			_availableCharacterDefs.Add(ManualSingleton<Config>.Instance.GetCharacterDefinition(characterHandle));
		}


		// Players kept from a previous match get their boxes back after the intro and start with
		// cleared scores; otherwise the player list starts empty.
		if (ManualSingleton<PlayerManager>.Instance.Players.Length > 0)
		{
			StartCoroutine(assignCharacters());
			ManualSingleton<PlayerManager>.Instance.ClearScores();
		}
		else
		{
			ManualSingleton<PlayerManager>.Instance.clearPlayers();
		}

		ManualSingleton<SoundManager>.Instance.PlayMusic("MenuMusic", true);

		timerText = go_countdownObj.GetComponent<TextMesh>();
		processedRandoms = false;
		timeToRevealRandoms = 3f;

		_readyTimer.gameObject.SetActive(false);
		_raceStyleProgressBar.gameObject.SetActive(false);

		// Clears finish particles so none from an earlier showing remain when the race bar first
		// appears.
		foreach(ParticleSystem finishParticles in _raceStyleProgressBar.GetComponentsInChildren<ParticleSystem>(true))
		{
			finishParticles.Clear();
		}
	}

	/// <summary>
	/// Moves each UI block in from above or below over half a second, then frees input once
	/// screenEnterTime has passed.
	/// </summary>
	IEnumerator TweenCharacterSelectOn()
	{
		//Tween On 
		TweenGameObjectToPosition
			(_titleBar.gameObject, false, .5f, offScreenTopYPosition, LeanTweenType.linear, .1f);
		TweenGameObjectToPosition
			(_onlineElementsUI.gameObject, false, .5f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
		TweenGameObjectToPosition
			(_selectionGridUI.gameObject, false, .5f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
		TweenGameObjectToPosition
			(_leftBookend.gameObject, false, .5f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
		TweenGameObjectToPosition
			(_rightBookend.gameObject, false, .5f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
		TweenGameObjectToPosition
			(_inviteFriendUI.gameObject, false, .5f, offScreenBottomYPosition, LeanTweenType.linear, .1f);
		TweenGameObjectToPosition
			(_startMatchUI.gameObject, false, .5f, offScreenBottomYPosition, LeanTweenType.linear, .1f);
		TweenGameObjectToPosition
			(_matchSettings.gameObject, false, .5f, offScreenBottomYPosition, LeanTweenType.linear, .1f);

		yield return new WaitForSeconds(screenEnterTime);

		ManualSingleton<Ralritor.InputManager>.Instance.BlockInput = false;
	}

	/// <summary>
	/// Runs after the reveal: locked avatars jump out, then after 0.8 s every block slides off
	/// while the level select background slides to Y 0; after screenExitTime, StartGame runs and
	/// input is freed again.
	/// </summary>
	IEnumerator TweenCharacterSelectOff()
	{
		MakeCharacterAvatarsJumpOutOfBox();

		yield return new WaitForSeconds(.8f);
		//Tween Off 
		TweenGameObjectToPosition
			(_titleBar.gameObject, true, .4f, offScreenTopYPosition, LeanTweenType.linear, .1f);
		TweenGameObjectToPosition
			(_onlineElementsUI.gameObject, true, .4f, offScreenTopYPosition, LeanTweenType.linear, 0f);
		TweenGameObjectToPosition
			(_lobbyOptions.gameObject, true, .4f, offScreenTopYPosition, LeanTweenType.linear, 0f);
		TweenGameObjectToPosition
			(_selectionGridUI.gameObject, true, .4f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
		TweenGameObjectToPosition
			(_leftBookend.gameObject, true, .4f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
		TweenGameObjectToPosition
			(_rightBookend.gameObject, true, .4f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
		TweenGameObjectToPosition
			(_inviteFriendUI.gameObject, true, .4f, offScreenBottomYPosition, LeanTweenType.linear, .1f);
		TweenGameObjectToPosition
			(_startMatchUI.gameObject, true, .4f, offScreenBottomYPosition, LeanTweenType.linear, .1f);
		TweenGameObjectToPosition
			(_matchSettings.gameObject, true, .4f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
		TweenGameObjectToPosition
			(go_countdownObj.gameObject, true, .4f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
		TweenGameObjectToPosition
			(_readyTimer.gameObject, true, .4f, offScreenBottomYPosition, LeanTweenType.linear, 0f);
		//Tween Level Select on
		TweenGameObjectToPosition
			(_levelSelectBG.gameObject, true, 1f, 0, LeanTweenType.linear, .5f);

		yield return new WaitForSeconds(screenExitTime);

		StartGame();

		ManualSingleton<Ralritor.InputManager>.Instance.BlockInput = false;
	}

	/// <summary>
	/// Boxes without a locked character are hidden instead of animated.
	/// </summary>
	void MakeCharacterAvatarsJumpOutOfBox()
	{
		foreach (var panel in _characterPanels)
		{
			if (panel.BoxLockedDown)
			{
				panel.MakeCharacterJumpOutOfBox();
			}
			else
				panel.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// With reverse false, the object is placed at startYPosition and tweened back to where it was,
	/// so it enters; with reverse true, it is tweened from where it is to startYPosition, so it
	/// leaves. Example: a bar at local Y 5 with startYPosition 20 jumps to 20 and slides down to 5
	/// when entering, or slides from 5 up to 20 when leaving. Only Y changes.
	/// </summary>
	void TweenGameObjectToPosition
		(GameObject go, bool reverse, float timeToTween, float startYPosition, LeanTweenType tweenType = LeanTweenType.linear, float delay = 0)
	{
		Vector3 endPosition = go.transform.localPosition;

		if (!reverse)
			go.transform.SetY(startYPosition);
		else
			endPosition.y = startYPosition;

		LeanTween.moveLocal
			(go, endPosition, timeToTween).setEase(tweenType).setDelay(delay);
	}
	
	/// <summary>
	/// Waits for the intro so boxes appear once the screen is in place. Offline, each player gets a
	/// local menu item; on the host, each gets a networked one without its own state push, and a
	/// single UpdateOnlineState follows after a short wait. Clients spawn nothing here.
	/// </summary>
	IEnumerator assignCharacters()
	{
		//Delay for intro screen and def set
		yield return new WaitForSeconds(screenEnterTime);

		for (int playerCount = 0; playerCount < ManualSingleton<PlayerManager>.Instance.Players.Length; ++playerCount) 
		{
			// spawn items
			if (ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.OFFLINE) 
			{
				SpawnOfflineMenuItem(ManualSingleton<PlayerManager>.Instance.Players[playerCount]);
			} 
			else if (Network.isServer) 
			{
				SpawnOnlineMenuItem(ManualSingleton<PlayerManager>.Instance.Players[playerCount], false);

				//This was in PlayerConnected, but the spawning doesn't happen before this (so your item isn't there), so it's been moved here.
				Environment.NetworkServices.OpenLobbyToNewPlayers();
			}
		}

		//This is here to be sure that the items have spawned properly (this is the case with an unlucky few).  Need to receive more of a 'finished spawning callback' to know for sure.
		yield return new WaitForSeconds(0.25f);
		UpdateOnlineState();
	}

	/// <summary>
	/// First a per-device pass: OK on a device with no player adds a new one with the first free
	/// character, and Cancel on a device with no player offers to quit to the main menu. Then,
	/// online, local players can invite friends with Back or Select, and the host can switch lobby
	/// type with ContextLB.
	/// </summary>
	public void ProcessInput()
	{
		// Start opens the match settings editor ("EDIT SETTINGS"): anyone may look, CanEditSettings decides who may change.
		if (HasInputFocus && ManualSingleton<Ralritor.InputManager>.Instance.GetButtonDown("Start"))
			_settingsSelection.Open();

		// Ignores input when a dialog is active
		for (int i = 0; i < InControl.InputManager.Devices.Count; ++i)
		{
			if (ManualSingleton<Ralritor.InputManager>.Instance.GetButtonDown("OK", InControl.InputManager.Devices[i].SortOrder) && HasInputFocus && !ManualSingleton<PlayerManager>.Instance.DeviceInuse(InControl.InputManager.Devices[i].SortOrder)) 
			{
				// Free slots must exceed the boxes held for online peers. Example: 3 free slots
				// and 2 reserved leave 1, so the join goes ahead; 2 and 2 play the refusal sound.
				if (ManualSingleton<PlayerManager>.Instance.GetAvailablePlayerSlotCount() - _boxesReservedOnline > 0) 
				{
					ManualSingleton<Lobby>.Instance.AddPlayer(InControl.InputManager.Devices[i].SortOrder, nextAvailableCharacterDef().Handle);
				}
				else 
				{
					ManualSingleton<SoundManager>.Instance.Play("MenuNo", SoundManager.Channel.FX, SoundManager.PlaybackFlags.None);
				}
			}
			if (ManualSingleton<Ralritor.InputManager>.Instance.GetButtonDown("Cancel", InControl.InputManager.Devices[i].SortOrder) && ManualSingleton<PlayerManager>.Instance.PlayerFromInputDeviceNumber(InControl.InputManager.Devices[i].SortOrder) == null) 
			{
				string _exitTitle = Ralritor.Localisation.LocalisedText("characterselect_exitpopup_title");
				string _exitText = Ralritor.Localisation.LocalisedText("characterselect_exitpopup_text");
				QuitGameDialog _quitDialog = QuitGameDialog.ShowDialog(_exitTitle, _exitText, QuitGameDialog.iconSprites.confirm, QuitGameDialog.exitOptions.both,false);
				// BackToMainMenu runs only on the dialog's confirm event.
				_quitDialog.ConfirmInputEvent += BackToMainMenu;
			}
		}

		foreach (var player in ManualSingleton<PlayerManager>.Instance.Players) 
		{
			if (player.IsLocal && ManualSingleton<NetworkManager>.Instance.CurrentNetworkState != NetworkManager.NetworkState.OFFLINE) 
			{
				if (ManualSingleton<Ralritor.InputManager>.Instance.GetButtonDown("Back", player.DeviceNumber) || ManualSingleton<Ralritor.InputManager>.Instance.GetButtonDown("Select", player.DeviceNumber)) 
				{
					if(Environment.NetworkServices != null)
					{
						Environment.NetworkServices.InviteFriends();
					}
				}

				
				if (ManualSingleton<Ralritor.InputManager>.Instance.GetButtonDown("ContextLB", player.DeviceNumber)) 
				{
					if(Environment.NetworkServices != null)
					{
						// Only the host switches, and the cooldown starts first, so further
						// presses within 0.75 s are ignored.
						if (ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.CS_SERVER && !_lobbySwitchCoolingDown) 
						{
							StartCoroutine(LobbySwitchCooldown());
							Environment.NetworkServices.SwitchLobbyType();
						}
					}
				}
			}
		}
		
	}

	IEnumerator LobbySwitchCooldown()
	{
		_lobbySwitchCoolingDown = true;
		
		yield return new WaitForSeconds(_lobbySwitchCooldown);
		
		_lobbySwitchCoolingDown = false;
	}

	// Update is called once per frame
	void Update()
	{
		// While the match settings editor is open it takes the input instead of the boxes.
		if (_settingsSelection.IsOpen)
		{
			// Settings input gets the edit permission, so clients can browse settings but not
			// change them.
			if (HasInputFocus)
				_settingsSelection.ProcessInput(CanEditSettings);
		}
		else if (AllowInput && !ManualSingleton<DialogManager>.Instance.PauseWhileActiveDialog) 
		{
			ProcessInput();
		}
		updateUI();

		// The countdown may only run when every player has locked a box, there are at least
		// MIN_PLAYER_NUMBER of them, and no box is held for a peer without a player. Example: 3
		// players with 3 locked boxes and nothing reserved starts it; one of them unlocking stops
		// it.
		if (_selectedPlayers == ManualSingleton<PlayerManager>.Instance.Players.Length && _selectedPlayers >= MIN_PLAYER_NUMBER && numberReserved() == 0) 
		{
			if (!_exitScene) 
			{
				// On the host, the lobby closes to newcomers and clients start their own countdown
				// by RPC; each side then counts down locally in updateUI.
				if (!_startGameTimerStarted) 
				{
					// start timer
					if(ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.CS_SERVER)
					{
						Environment.NetworkServices.CloseLobbyToNewPlayers();	
						networkView.RPC("RPCStartTimer", RPCMode.Others);
					}
					StartTimer();
				} 
				else if (_timeSinceReady <= 0f) 
				{
					// Countdown over: input is blocked and _exitScene is set, so this branch runs
					// once and no late deselect undoes a lock. Random picks are resolved first,
					// and AssignRandoms sends the real characters to the others before the reveal
					// RPC goes out.
					ManualSingleton<Ralritor.InputManager>.Instance.BlockInput = true;
					_exitScene = true;
					_timeSinceReady = 0f;

					if (_settingsSelection.IsOpen)
						_settingsSelection.Close();

					AssignRandoms();

					if(ManualSingleton<NetworkManager>.Instance.isOnline)
						networkView.RPC("RPCRevealRandoms", RPCMode.Others);

					StartCoroutine(RevealRandoms());
				}
			}
		} 
		else 
		{
			// stop timer
			if (_startGameTimerStarted)
			{
				// Stopping is decided only by the host or offline; clients stop when RPCStopTimer
				// arrives, and the host reopens the lobby to newcomers.
				if(ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.CS_SERVER)
				{
					Environment.NetworkServices.OpenLobbyToNewPlayers();	
					StopTimer();
					networkView.RPC("RPCStopTimer", RPCMode.Others);
				}
				else if(ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.OFFLINE)
				{
					StopTimer();
				}
			}
		}
	}

	/// <summary>
	/// Shows the race bar with one randomly chosen avatar running and slides the container to local
	/// X 40 over _timeTillStart minus 0.08 s, 2.92 s by default, so it arrives just before the
	/// countdown ends.
	/// </summary>
	void AvatarIconProgressBar()
	{
		_raceStyleProgressBar.gameObject.SetActive(true);

		ResetRaceAvatarIcon();

		//Choose one of the random character avatars to fake as a progress indicator
		int randomAvatar = UnityEngine.Random.Range(0, _characterAvatarProgressIcons.Length);
		RevealOneAvatarHideRest(randomAvatar);
		Animator animator = _characterAvatarProgressIcons[randomAvatar].GetComponentInChildren<CharacterAvatar>().Animator;
		animator.SetFloat("MovementSpeed", 1);

		raceProgressTween = LeanTween.moveLocalX(_avatarProgressBarContainer.gameObject, 40, _timeTillStart - .08f);
	}

	void RevealOneAvatarHideRest(int randomAvatarNumber)
	{
		for (int i = 0; i < _characterAvatarProgressIcons.Length; i ++)
		{
			_characterAvatarProgressIcons[i].gameObject.SetActive(i == randomAvatarNumber);
		}
	}

	void ResetRaceAvatarIcon()
	{
		//Handle case where timer is stopped before game start and bar needs to be hidden and reset its position
		_avatarProgressBarContainer.gameObject.transform.localPosition = Vector3.zero;

	}

	/// <summary>
	/// Starts the countdown at full length with an empty bar; updateUI fills it.
	/// </summary>
	void StartTimer()
	{
		_readyTimer.SetProgress(0f);
		_readyTimer.gameObject.SetActive(true);

		_timeSinceReady = _timeTillStart;
		_startGameTimerStarted = true;

		AvatarIconProgressBar();
	}

	void StopTimer()
	{
		_readyTimer.gameObject.SetActive(false);
		_startGameTimerStarted = false;

		StopAndResetProgressBar();
	}

	void StopAndResetProgressBar()
	{
		//Handle case where timer is stopped before game start and bar needs to be hidden and reset its position
		raceProgressTween.cancel();
		
		foreach(ParticleSystem finishParticles in _raceStyleProgressBar.GetComponentsInChildren<ParticleSystem>(true))
		{
			finishParticles.Clear();
		}
		
		_raceStyleProgressBar.gameObject.SetActive(false);
		ResetRaceAvatarIcon();
	}

	/// <summary>
	/// Replaces each "Random" pick with a random character that is neither locked nor "Random"
	/// itself, by drawing until one fits. Each pick is added to _selectedCharacterDefs so later
	/// randoms differ, queued for the reveal, and sent to clients when the player is remote.
	/// </summary>
	void AssignRandoms()
	{
		for (int i = 0; i < ManualSingleton<PlayerManager>.Instance.Players.Length; i++) 
		{
			Player player = ManualSingleton<PlayerManager>.Instance.Players[i];
			if(player.CharacterDefinition.Handle == "Random")
			{
				bool found = false;
				while(!found)
				{
					CharacterDefinition potentialDef = _availableCharacterDefs[UnityEngine.Random.Range(0, _availableCharacterDefs.Count)];
					
					if(!_selectedCharacterDefs.Contains(potentialDef) && potentialDef.Handle != "Random")
					{
						found = true;
						player.CharacterDefinition = potentialDef;
						
						_selectedCharacterDefs.Add(potentialDef);
						
						_randomsToReveal.Add(player);
						
						if(player is RemotePlayer)
							networkView.RPC("RPCAssignRandomCharacter", RPCMode.Others, player.Name, ((RemotePlayer)player).networkPlayer, potentialDef.Handle);
					}
				}
			}
		}
	}
	/// <summary>
	/// Reveals resolved randoms in player-number order, one per second after a half-second wait,
	/// then starts the exit tween. Example: if players 2 and 4 were on Random, 2 is revealed at 0.5
	/// s, 4 at 1.5 s, and the tween-off starts at 2.5 s.
	/// </summary>
	private IEnumerator RevealRandoms()
	{
		Player[] sortedPlayers = new Player[ManualSingleton<PlayerManager>.Instance.Players.Length];
		ManualSingleton<PlayerManager>.Instance.Players.CopyTo(sortedPlayers,0); // duplicate the list so we don't actually sort the players (which can cause issues)
		
		System.Array.Sort(sortedPlayers, delegate(Player x, Player y) {
			return x.Number.CompareTo(y.Number);
		});
		
		yield return new WaitForSeconds(0.5f); // Small delay to ensure that the final player gets updated before we reveal randoms
		
		for(int i = 0; i < sortedPlayers.Length; i++)
		{
			if(_randomsToReveal.Contains(sortedPlayers[i]))
			{
				_activePlayerPanels[sortedPlayers[i].Number].SetCharacter(sortedPlayers[i].CharacterDefinition);
				yield return new WaitForSeconds(1f);
			}
		}
		StartCoroutine(TweenCharacterSelectOff());
	}

	/// <summary>
	/// Turns each "Random" lock into a real character: the box is unlocked, a character whose
	/// handle matches no locked one is drawn, shown on the panel and sent to clients, then the box
	/// is locked again with it, which also adds it to _selectedCharacterDefs.
	/// </summary>
	void CheckForRandoms()
	{
		for (int i = 0; i < ManualSingleton<PlayerManager>.Instance.Players.Length; i++) 
		{
			Player player = ManualSingleton<PlayerManager>.Instance.Players[i];
			if(player.CharacterDefinition.Handle == "Random")
			{
				DeselectMenuItem(player);
				CharacterDefinition potentialDef;
				bool found = false;
				while(!found)
				{
					potentialDef = _availableCharacterDefs[UnityEngine.Random.Range(0, _availableCharacterDefs.Count)];
					
					found = true;
					for (int j = 0; j < _selectedCharacterDefs.Count; j++) 
					{
						if(potentialDef.Handle == _selectedCharacterDefs[j].Handle || potentialDef.Handle == "Random")
						{
							i--;
							found = false;
							break;
						}
					}

					if(found)
					{
						player.CharacterDefinition = potentialDef;
						_activePlayerPanels[player.Number].ToggleSelection(true, player.CharacterDefinition);
						if(player is RemotePlayer)
						{
							networkView.RPC("RPCAssignRandomCharacter", RPCMode.Others, player.Name, ((RemotePlayer)player).networkPlayer, player.CharacterDefinition.Handle);
						}
					}
				}
				SelectMenuItem(player);
			}
		}
	}

	/// <summary>
	/// Refreshes online labels and button visibility each frame and advances the countdown; lobby
	/// options show only while going online is offered, someone has joined, and no countdown runs.
	/// </summary>
	void updateUI()
	{
		OnlineStatusCheck();

		_lobbyOptions.gameObject.SetActive(_goOnlineText.activeInHierarchy 
		                                   && ManualSingleton<PlayerManager>.Instance.Players.Length > 0
		                                   && !_startGameTimerStarted);
		
		if (Environment.NetworkServices != null && Environment.NetworkServices.IsInLobby && ManualSingleton<NetworkManager>.Instance.CurrentNetworkState != NetworkManager.NetworkState.OFFLINE) 
		{
			// Invites are offered only inside a network lobby, while the race bar is hidden and
			// after someone has joined.
			InviteFriendsUI.SetActive(Environment.NetworkServices.CanInvitePlayer && !_raceStyleProgressBar.activeInHierarchy
			                          && ManualSingleton<PlayerManager>.Instance.Players.Length > 0);
		} 
		else 
		{
			InviteFriendsUI.SetActive(false);
		}

		if(_startGameTimerStarted)
		{
			// Progress is the elapsed share of the countdown: with _timeTillStart 3 and 1.5 s
			// left, it is (3 - 1.5) / 3 = 0.5.
			_timeSinceReady -= Time.deltaTime;
			_readyTimer.SetProgress((_timeTillStart - _timeSinceReady) / _timeTillStart);
		}
	}

	/// <summary>
	/// Returns the first character in configured order that nobody has locked, or logs an error and
	/// returns null once all are taken.
	/// </summary>
	CharacterDefinition nextAvailableCharacterDef()
	{
		foreach (CharacterDefinition characterDef in _availableCharacterDefs) 
		{
			if (!_selectedCharacterDefs.Contains(characterDef))
				return characterDef;
		}

		Debug.LogError("no more available character defs");
		return null;
	}

	/// <summary>
	/// Drops the online state, the players and the lobby before signalling the state machine to
	/// quit.
	/// </summary>
	void BackToMainMenu()
	{	
		if(ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.CS_CLIENT || ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.CS_SERVER)
		{
			ManualSingleton<NetworkManager>.Instance.CurrentNetworkState = NetworkManager.NetworkState.OFFLINE;
		}
		ManualSingleton<PlayerManager>.Instance.clearPlayers();
		Environment.NetworkServices.LeaveLobby();
		ManualSingleton<GameStateManager>.Instance.StateMachine.TriggerEvent("Quit");
	}

	public void SpawnOfflineMenuItem(Player player)
	{
		SpawnPlayerMenuItem(player, "PlayerMenuItem");
		AddPanel(player);
	}

	public void SpawnOnlineMenuItem(Player player, bool updateOnlineState = true)
	{
		SpawnPlayerMenuItem(player, "RemotePlayerMenuItem");
		AddPanel(player);
		if (updateOnlineState)
			UpdateOnlineState();
	}
	
	/// <summary>
	/// A missing or already locked character is swapped for the first free one before spawning.
	/// Local players pass a default NetworkPlayer; PrefabFactory gets an "RPCSetOwner" call in
	/// AllBuffered mode with that NetworkPlayer and the player's name, and the spawn callback
	/// configures the item's MenuInput for the player.
	/// </summary>
	private void SpawnPlayerMenuItem(Player player, string itemPrefab)
	{
		if (player.CharacterDefinition == null || _selectedCharacterDefs.Contains(player.CharacterDefinition))
			player.CharacterDefinition = nextAvailableCharacterDef();
		
		NetworkPlayer np = new NetworkPlayer();
		if (player is RemotePlayer) {
			np = ((RemotePlayer)player).networkPlayer;
		}
		
		ManualSingleton<PrefabFactory>.Instance.Spawn
			(itemPrefab,Vector3.zero,delegate(GameObject go) {
				go.GetComponent<MenuInput>().Configure(player,true);
			}, "RPCSetOwner", RPCMode.AllBuffered,np,player.Name);
	}

	/// <summary>
	/// Host only: sends each player's character and lock state to clients with no toggle animation,
	/// then the reserved box count. The loop casts each player to RemotePlayer.
	/// </summary>
	public void UpdateOnlineState()
	{
		// server tells client state and server state of each player box also tell number of reserved boxes
		if (ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.CS_SERVER) 
		{
			foreach(RemotePlayer p in ManualSingleton<PlayerManager>.Instance.Players)
			{
				networkView.RPC("RPCUpdatePlayerBoxState",RPCMode.Others,p.Name,p.networkPlayer,p.CharacterDefinition.Handle,_activePlayerPanels[p.Number].BoxLockedDown,false,false);
			}

			UpdateReservedBoxes();
		}
	}

	/// <summary>
	/// Outside the host, numberReserved gives 0, so only the host's RPCUpdateReserved sets a
	/// nonzero count on clients.
	/// </summary>
	void UpdateReservedBoxes()
	{
		int reserved = numberReserved();
		if(ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.CS_SERVER)
		{
			networkView.RPC("RPCUpdateReserved",RPCMode.Others, reserved);
		}
		tagReservedBoxes(reserved);
	}

	/// <summary>
	/// Counts machines holding no player yet, the host included, so a box can be kept for each.
	/// Example: a host with one player and two clients, one of them with none, gives 1. Returns 0
	/// unless this machine is the host.
	/// </summary>
	public int numberReserved()
	{
		int reserved = 0;
		if(ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.CS_SERVER)
		{
			// First Check Host
			if(ManualSingleton<PlayerManager>.Instance.GetRemotePlayersFromOwner(Network.player).Count == 0)
			{
				reserved++;
			}
			// Now the clients
			foreach(NetworkPlayer np in Network.connections)
			{
				if(ManualSingleton<PlayerManager>.Instance.GetRemotePlayersFromOwner(np).Count == 0)
				{
					reserved++;
				}
			}
		}
		return reserved;
	}

	/// <summary>
	/// In panel order, marks as reserved the first panels not in use, up to the given count, and
	/// clears the mark on all others.
	/// </summary>
	private void tagReservedBoxes(int reserved)
	{
		_boxesReservedOnline = reserved;
		for(int i = 0; i < _characterPanels.Length; i ++)
		{
			if(!_activePlayerPanels.ContainsValue(_characterPanels[i]) && reserved > 0)
			{
				_characterPanels[i].ReserveBox(true);
				reserved--;
			}
			else
			{
				_characterPanels[i].ReserveBox(false);
			}
		}
		// If this machine has no player, one reserved box is its own, so it is left out of the
		// count ProcessInput checks, letting this machine join. Example: 2 reserved and no local
		// player leave _boxesReservedOnline at 1.
		if(_boxesReservedOnline > 0 && ManualSingleton<PlayerManager>.Instance.GetRemotePlayersFromOwner(Network.player).Count == 0)
		{
			_boxesReservedOnline--;
		}
	}
	
	/// <summary>
	/// Destroys the player's menu item locally, or across the network after telling others to drop
	/// the panel; then frees a locked character, releases the panel, tells Lobby, and refreshes
	/// reserved boxes.
	/// </summary>
	public override void RemovePlayer(MenuInput playerMI)
	{
		Player player = playerMI.Player;
		if(ManualSingleton<Lobby>.Instance.LobbyLocal)
		{
			Destroy(playerMI.gameObject);
		}
		else
		{
			networkView.RPC("RPCRemovePanel",RPCMode.Others,player.Name,((RemotePlayer)player).networkPlayer);
			Network.Destroy(playerMI.gameObject);
		}

		// The selection count drops only when the box was locked, keeping _selectedPlayers equal
		// to the number of locked boxes; the locked character is freed for the others.
		if (_activePlayerPanels[player.Number].BoxLockedDown) 
		{
			if (player.CharacterDefinition.Handle != "Random")
				_selectedCharacterDefs.Remove(player.CharacterDefinition);
			_selectedPlayers--;
			_activePlayerPanels[player.Number].CharacterDeselected();
		}

		_activePlayerPanels[player.Number].DeactivateSelectionPanel();
		_activePlayerPanels.Remove(player.Number);
		ManualSingleton<Lobby>.Instance.RemovePlayer(player);
		UpdateReservedBoxes();
	}

	/// <summary>
	/// Steps through the configured characters in the chosen direction, wrapping at both ends and
	/// skipping locked ones. Example: with 5 characters at index 4, moving right wraps to 0, or to
	/// 1 if 0 is locked. A character not in the list starts from -1, so right gives 0 and left
	/// gives the last one.
	/// </summary>
	public override void MoveHorizontal(Player player, bool right)
	{
		int characterIndex = _availableCharacterDefs.IndexOf(player.CharacterDefinition);

		do
		{
			if (right)
			{
				characterIndex++;

				if (characterIndex >= _availableCharacterDefs.Count)
					characterIndex = 0;
			}
			else
			{
				characterIndex--;

				if (characterIndex < 0)
					characterIndex = _availableCharacterDefs.Count - 1;
			}
		} 
		while (_selectedCharacterDefs.Contains(_availableCharacterDefs[characterIndex]));

		player.CharacterDefinition = _availableCharacterDefs[characterIndex];

		_activePlayerPanels[player.Number].ToggleSelection(right, player.CharacterDefinition);
		
		// send RPC to client to change their current character def to whatever is passed
		if (player is RemotePlayer) 
		{
			networkView.RPC("RPCUpdatePlayerBoxState", RPCMode.Others, player.Name, ((RemotePlayer)player).networkPlayer, player.CharacterDefinition.Handle, _activePlayerPanels[player.Number].BoxLockedDown, true,right);
		}
	}

	/// <summary>
	/// Binds a player number to its fixed panel once; RPCUpdatePlayerBoxState calls this on every
	/// update, so repeated calls must do nothing.
	/// </summary>
	public void AddPanel(Player player)
	{
		//Server only method, rpc call these methods for clients
		if(!_activePlayerPanels.ContainsKey(player.Number))
		{
			_activePlayerPanels.Add(player.Number, getPanelFromPlayerNumber(player.Number));
			_activePlayerPanels[player.Number].ActivateSelectionPanel(player);
		}
	}

	/// <summary>
	/// Locks the player's current character and counts the box; any other player showing the same
	/// non-Random character is moved one step right, which now skips the locked one. Example: if
	/// players 1 and 2 both show the same character and 1 locks it, 2 moves to the next free one.
	/// </summary>
	public override void SelectMenuItem(Player player)
	{
		if (player.CharacterDefinition.Handle != "Random")
			_selectedCharacterDefs.Add(player.CharacterDefinition);

		_activePlayerPanels[player.Number].CharacterSelected(player);
		
		_selectedPlayers++;
		
		List<Player> playersToMove = new List<Player>();
		foreach (var p in ManualSingleton<PlayerManager>.Instance.Players) {
			if(p.Number != player.Number && p.CharacterDefinition.Handle == player.CharacterDefinition.Handle && p.CharacterDefinition.Handle != "Random")
			{
				playersToMove.Add(p);
			}
		}
		for (int i = 0; i < playersToMove.Count; i++) {
			MoveHorizontal(playersToMove[i],true);
		}

		UpdateOnlineState();
	}

	/// <summary>
	/// Ignored once the countdown has ended, so the exit sequence keeps every lock.
	/// </summary>
	public override void DeselectMenuItem(Player player)
	{
		if(!_exitScene)
		{
			if (player.CharacterDefinition.Handle != "Random")
				_selectedCharacterDefs.Remove(player.CharacterDefinition);
			
			_activePlayerPanels[player.Number].CharacterDeselected();
			
			_selectedPlayers--;
			
			UpdateOnlineState();
		}
	}

	/// <summary>
	/// Unlocks each selected item first so the count and locked characters are released, then
	/// destroys it locally or over the network.
	/// </summary>
	public override void DestroyAllMenuInputItems()
	{
		MenuInput[] items = FindObjectsOfType<MenuInput>();
		
		foreach (MenuInput item in items)
		{
			if (item.ItemSelected)
				DeselectMenuItem(item.Player);

			if (ManualSingleton<Lobby>.Instance.LobbyLocal)
			{
				Destroy(item.gameObject);
			}
			else
			{
				Network.Destroy(item.gameObject);
			}
		}
	}

	/// <summary>
	/// Player 1 uses the first panel; numbers must stay between 1 and the panel count.
	/// </summary>
	private CharacterSelectPanel getPanelFromPlayerNumber(int number)
	{
		return _characterPanels[number - 1];
	}

	/// <summary>
	/// When CloseServerNoPeers returns true, the lobby is converted to local and level select opens
	/// through the state machine; otherwise the host loads it for everyone through NetworkManager,
	/// and clients do nothing here.
	/// </summary>
	void StartGame()
	{	
		if(ManualSingleton<NetworkManager>.Instance.CloseServerNoPeers())
		{
			ManualSingleton<Lobby>.Instance.ConvertLobbyLocal();
			ManualSingleton<GameStateManager>.Instance.StateMachine.TriggerEvent("LevelSelect");
		}
		else if(Network.isServer)
		{
			ManualSingleton<NetworkManager>.Instance.LoadLevelEventTrigger("LevelSelect",ManualSingleton<NetworkManager>.Instance.nextLevelPrefix);
		}
	}
	
	/// <summary>
	/// X goes online into a public match and Y into a private one; if network services are offline,
	/// a warning is shown instead.
	/// </summary>
	public override void SelectContextXbutton(Player player)
	{
		if(Environment.NetworkServices.IsOnline)
		{	
			StartOnlineGame(false);
		}
		else
		{
			GeneralDialog.ShowWarningDialog(Ralritor.Localisation.LocalisedText("networkerror_failedtofindserver_title"),Ralritor.Localisation.LocalisedText("networkerror_failedtofindserver_message"));
		}
	}

	public override void SelectContextYbutton(Player player)
	{
		if(Environment.NetworkServices.IsOnline)
		{	
			StartOnlineGame(true);
		}
		else
		{
			GeneralDialog.ShowWarningDialog(Ralritor.Localisation.LocalisedText("networkerror_failedtofindserver_title"),Ralritor.Localisation.LocalisedText("networkerror_failedtofindserver_message"));
		}
	}

	// The shoulder buttons cycle the match settings presets.
	public override void SelectContextRBbutton(Player player)
	{
		if (CanEditSettings)
			_settingsSelection.NextSetting();
	}

	// Online, LB belongs to the lobby type switch in ProcessInput.
	public override void SelectContextLBbutton(Player player)
	{
		if (ManualSingleton<NetworkManager>.Instance.CurrentNetworkState == NetworkManager.NetworkState.OFFLINE)
			_settingsSelection.PreviousSetting();
	}

	/// <summary>
	/// Allows one attempt at a time, only from offline, not during the countdown, and with fewer
	/// than four boxes in use; the labels show connecting until a connect or failure callback
	/// changes them.
	/// </summary>
	private void StartOnlineGame(bool isPrivate)
	{
		if(!_onlineAttempted && ManualSingleton<NetworkManager>.Instance._currentNetworkState == NetworkManager.NetworkState.OFFLINE
		   && !_startGameTimerStarted && _activePlayerPanels.Count < 4)
		{
			_onlineAttempted = true;
			if(isPrivate) {
				ManualSingleton<NetworkManager>.Instance.StartPrivateOnlineMatch();
			} else {
				ManualSingleton<NetworkManager>.Instance.GoOnline();
			}
			_goOnlineText.SetActive(false);
			_connectingText.SetActive(true);
		}
	}
	
	/// <summary>
	/// Online elements hide while the countdown runs; the go-online label shows only when offline
	/// and not connecting.
	/// </summary>
	private void OnlineStatusCheck()
	{
		_onlineElementsUI.gameObject.SetActive(!_startGameTimerStarted);

		_goOnlineText.gameObject.SetActive(ManualSingleton<NetworkManager>.Instance._currentNetworkState == NetworkManager.NetworkState.OFFLINE &&!_connectingText.gameObject.activeInHierarchy);
		
		_onlineText.gameObject.SetActive((ManualSingleton<NetworkManager>.Instance._currentNetworkState == NetworkManager.NetworkState.CS_SERVER
		                                  || ManualSingleton<NetworkManager>.Instance._currentNetworkState == NetworkManager.NetworkState.CS_CLIENT));
	}
	
	/// <summary>
	/// Stops going online from here: StartOnlineGame refuses until OnServerConnectionFailed resets
	/// the flag.
	/// </summary>
	public void DisableGoOnline()
	{
		_onlineAttempted = true;
		_goOnlineText.SetActive(false);
	}
	
	/// <summary>
	/// Unity network callbacks: hosting or joining succeeded, so the connecting label gives way to
	/// the online one.
	/// </summary>
	private void OnServerInitialized()
	{
		_connectingText.SetActive(false);
		_onlineText.SetActive(true);
	}
	
	private void OnConnectedToServer()
	{
		_connectingText.SetActive(false);
		_onlineText.SetActive(true);
	}

	/// <summary>
	/// On the host, this resends every box state and the reserved count; elsewhere it does nothing.
	/// </summary>
	private void OnPlayerConnected(NetworkPlayer player)
	{
		UpdateOnlineState();
	}
	
	private void OnPlayerDisconnected(NetworkPlayer player)
	{
		//Hack - was seeing that some players were not getting updated properly about reserved boxes.  Adding extra time should help.
		StartCoroutine(hackWaitReserverUpdate());
	}

	/// <summary>
	/// Recomputes reserved boxes one second after a peer leaves.
	/// </summary>
	IEnumerator hackWaitReserverUpdate()
	{
		yield return new WaitForSeconds(1);
		UpdateReservedBoxes();
	}
	
	/// <summary>
	/// Restores the go-online label and allows another attempt.
	/// </summary>
	public void OnServerConnectionFailed()
	{
		_connectingText.SetActive(false);
		_onlineText.SetActive(false);
		_goOnlineText.SetActive(true);
		_onlineAttempted = false;
	}
	
	/// <summary>
	/// Called on clients by the host so their countdown and bar follow the host's.
	/// </summary>
	[RPC]
	private void RPCStartTimer()
	{
		StartTimer();
	}
	
	[RPC]
	private void RPCStopTimer()
	{
		StopTimer();
	}
	
	[RPC]
	private void RPCRevealRandoms()
	{
		StartCoroutine(RevealRandoms());
	}
	
	/// <summary>
	/// Client side of box sync: sets the remote player's character, makes sure a panel exists, then
	/// makes the panel's lock match AvatarSelected; if the lock already matches, Toggle animates
	/// the character change. A final toggle corrects a panel still showing a different character.
	/// </summary>
	[RPC]
	void RPCUpdatePlayerBoxState(string playerName, NetworkPlayer netPlayer, string CharacterDefHandle, bool AvatarSelected, bool Toggle, bool rightToggle)
	{
		RemotePlayer rPlayer = ManualSingleton<PlayerManager>.Instance.GetRemotePlayer(netPlayer, playerName);
		rPlayer.CharacterDefinition = ManualSingleton<Config>.Instance.GetCharacterDefinition(CharacterDefHandle);
		AddPanel(rPlayer);
		if(AvatarSelected && !_activePlayerPanels[rPlayer.Number].BoxLockedDown)
		{
			_activePlayerPanels[rPlayer.Number].CharacterSelected(rPlayer);
		}
		else if(!AvatarSelected && _activePlayerPanels[rPlayer.Number].BoxLockedDown)
		{
			_activePlayerPanels[rPlayer.Number].CharacterDeselected();
		}
		else if(Toggle)
		{
			_activePlayerPanels[rPlayer.Number].ToggleSelection(rightToggle,
				rPlayer.CharacterDefinition);
		}
		
		if(_activePlayerPanels[rPlayer.Number].CharacterDefinition != rPlayer.CharacterDefinition)
		{
			_activePlayerPanels[rPlayer.Number].ToggleSelection(rightToggle,
				rPlayer.CharacterDefinition);
		}
	}
	
	[RPC] 
	void RPCUpdateReserved(int reserved)
	{
		tagReservedBoxes(reserved);
	}
	
	/// <summary>
	/// Mirrors RemovePlayer's panel cleanup on the receiving side.
	/// </summary>
	[RPC]
	void RPCRemovePanel(string playerName, NetworkPlayer netPlayer)
	{
		RemotePlayer rPlayer = ManualSingleton<PlayerManager>.Instance.GetRemotePlayer(netPlayer, playerName);
		if(_activePlayerPanels[rPlayer.Number].BoxLockedDown)
		{
			_activePlayerPanels[rPlayer.Number].CharacterDeselected();
		}
		_activePlayerPanels[rPlayer.Number].DeactivateSelectionPanel();
		_activePlayerPanels.Remove(rPlayer.Number);
		Debug.Log("Delete panel at "+rPlayer.Number);

	}
	
	/// <summary>
	/// Receives a random pick from the host and queues it, so the local RevealRandoms shows it.
	/// </summary>
	[RPC]
	private void RPCAssignRandomCharacter(string playerName, NetworkPlayer netPlayer, string charDefHandle)
	{
		CharacterDefinition characterDef = ManualSingleton<Config>.Instance.GetCharacterDefinition(charDefHandle);
		RemotePlayer player = ManualSingleton<PlayerManager>.Instance.GetRemotePlayer(netPlayer, playerName);
		player.CharacterDefinition = characterDef;
		_randomsToReveal.Add(player);
	}
}

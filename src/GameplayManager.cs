/*
 * Runs one match as a scene singleton. When created, it caches the match settings and the playable
 * game types from Config and takes the ability-disable timers from GameplayTimers.
 * InitialiseManager then sets up timers, the match and the characters, and StartMatch starts the
 * clocks and schedules card spawns. After that, LateUpdate drives the current game type, respawns
 * and countdown beeps. A picked-up rule card goes through DisplayWaitApply, which freezes time,
 * opens a veto window, then applies or discards the rule before a cooldown. The player list, team
 * arrays, free spawn list and card pool are shared by these paths.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Overrule.GameTypes;

public class GameplayManager : ManualSingleton<GameplayManager>
{
	/// <summary>
	/// Reset value for secondToBeep after each game type rotation; the beep checks compare the
	/// remaining seconds against the counter, so it must start above the highest beep threshold of
	/// 6.
	/// </summary>
	protected const int secondToBeepStartingValue = 6;

    /// <summary>
    /// These three timers come from the scene's GameplayTimers in OnSingletonCreate; once
    /// SetupDisableTimers has hooked them, their OnFinished handlers turn the matching ability back
    /// on.
    /// </summary>
    private CountdownTimer _doubleJumpDisabledTimer;
    private CountdownTimer _rangedDisabledTimer;
    private CountdownTimer _meleeDisabledTimer;


	// Are we in focus or not?
	protected bool _InFocus = true;
	
	protected bool _loaded;
    /// <summary>
    /// True only once InitialiseManager has finished and the GUI also reports that it has loaded.
    /// </summary>
    public bool IsLoaded { get { return _loaded && _gui.IsLoaded; } }
	
	protected bool _hasGameStarted;
	
    [SerializeField]private MatchSettings _settings = new MatchSettings( );
    public MatchSettings Settings { get { return _settings; } protected set { _settings = value; } }
	public Overrule.GameTypes.BaseGameType[] GameTypes { get { return Settings.GameTypes; } } 
    /// <summary>
    /// Keyed by game type handle; built in cacheFromConfig from the settings' game types plus any
    /// types named by SetGameType cards in the deck, keeping the first entry for each handle.
    /// </summary>
    public Dictionary< string, Overrule.GameTypes.BaseGameType > AvailableGameTypes { get; private set; }
    /// <summary>
    /// Builds a new array on every read, including each pass of the re-roll loop in
    /// GameTypeFinished.
    /// </summary>
    public string[] GameTypeRotationHandles { get { return Settings.GameTypeHandles.ToArray( ); } }

	/// <summary>
	/// Key into AvailableGameTypes; CurrentGameType returns null while this is empty or names an
	/// unknown handle.
	/// </summary>
	protected string _currentGameTypeHandle;
	
	private int _pointValue = 0;
	
	private bool _isDoubleJumpEnabled = true;
	public bool IsDoubleJumpEnabled 
	{ 
		get 
		{ 
			return _isDoubleJumpEnabled; 
		} 
		set 
		{
			if (value != _isDoubleJumpEnabled) 
			{
				_isDoubleJumpEnabled = value; 
			}
		} 
	}
	
	private bool _isRangedEnabled = true;
	public bool IsRangedEnabled 
	{ 
		get 
		{ 
			return _isRangedEnabled; 
		} 
		set 
		{
			if (value != _isRangedEnabled) 
			{
				_isRangedEnabled = value; 
			}
		} 
	}
	
	private bool _isMeleeEnabled = true;
	public bool IsMeleeEnabled 
	{ 
		get 
		{ 
			return _isMeleeEnabled; 
		} 
		set 
		{
			if (value != _isMeleeEnabled) 
			{
				_isMeleeEnabled = value; 
				
				// Switching melee off also breaks every melee attack in progress; switching it
				// back on does nothing extra.
				if(!_isMeleeEnabled)
				{
				    for (int i = 0; i < PlayerCharacters.Length; ++i) 
				    {
					    PlayerCharacters[i].CharacterCombat.BreakMelee();
				    }
                }
			}
		} 
	}
	
	public bool HasGameStarted 
	{ 
		get { return _hasGameStarted; }
	}
	
	private bool _isTeamGame; 
	public bool IsTeamGame { get { return _isTeamGame; } }
	/// <summary>
	/// Two teams, indexed 0 and 1; the inner arrays are sized by initTeamArrays and filled by
	/// populateTeams.
	/// </summary>
	private PlayerCharacter[][] _teams = new PlayerCharacter[2][];
	
	// Whether a rollover is happening or not.
	private bool _isGameTypeRollover = false; 
	public bool IsGameTypeRollover 
	{ 
		get { return _isGameTypeRollover; } 
		set { _isGameTypeRollover = value; }
	}
	
	private bool _isOpenForVeto = false;
	public bool IsOpenForVeto 
	{ 
		get
		{
			return _isOpenForVeto;
		} 
		private set
		{
			_isOpenForVeto = value;
		}
	}
	
	private bool _isVetoed;
	
	private int _respawnTime = 5;
    public int RespawnTime
    {
		get 
		{
	        return _respawnTime;
		}
		
		set 
		{
			if (_respawnTime != value) 
			{
				_respawnTime = value;
			}
		}
    }
	
	private int _rangedAttackCooldown = 5;
    public int RangedAttackCooldown
    {
		get 
		{
	        return _rangedAttackCooldown;
		}
		
		set 
		{
			if (_rangedAttackCooldown != value) 
			{
				_rangedAttackCooldown = value;
			}
		}
    }
	
    protected Level _level;
    public Level Level { get { return _level; } protected set { _level = value; } }

	public Transform RoundObjectStorage
	{
		get { return Level.RoundObjectStorage; }
	}
	
	protected List< PlayerCharacter > _playerCharacters;
	/// <summary>
	/// Returns a fresh copy of the roster on each access, so changing the returned array never
	/// alters _playerCharacters.
	/// </summary>
	public PlayerCharacter[] PlayerCharacters { get { return _playerCharacters.ToArray(); } }
	/// <summary>
	/// Spawn points currently free to use; GetRandomPlayerSpawn takes one out for five seconds, and
	/// it is then appended again.
	/// </summary>
	protected List< Transform >	_availablePlayerSpawns;
	
	protected GameplayUI _gui;
	
	public bool IsItemCooldown
	{
		private set;
		get;
	}
	
	/// <summary>
	/// Counts down as beeps play; the beep checks only fire while the timer is below this value.
	/// </summary>
	protected int secondToBeep = secondToBeepStartingValue;
	
	public int PointValue 
	{ 
		get { return _pointValue; } 
		set
		{ 
			_pointValue = value; 
		} 
	}
	
	public Overrule.GameTypes.BaseGameType 		CurrentGameType 
	{ 
		get 
		{ 
			// Both checks guard the dictionary lookup, so callers get null instead of an exception
			// before a game type is chosen.
			if(!string.IsNullOrEmpty(_currentGameTypeHandle) && AvailableGameTypes.ContainsKey(_currentGameTypeHandle))
			{
				return AvailableGameTypes[ _currentGameTypeHandle ];
			}
			return null;
		} 
	}
	
	/// <summary>
	/// The getters near the end of the class fall back to defaults while these timers are null.
	/// </summary>
	protected CountdownTimer 		_matchTimer;
	protected CountdownTimer		_gameTypeTimer;
	
	/// <summary>
	/// Cards that can still appear on the map; each spawn removes one card, and SetupMatch refills
	/// the pool from the deck.
	/// </summary>
	protected List< BaseRuleChange > _ruleChangePool = new List< BaseRuleChange >();
	/// <summary>
	/// Records every rule card played and every veto used, whether or not the rule survived.
	/// </summary>
	protected List< BaseRuleChange > _usedRuleChanges = new List< BaseRuleChange >();
	
	private PlayerCharacter _lastRuleChangeBy;
	public PlayerCharacter LastRuleChangeBy { get { return _lastRuleChangeBy; } protected set { _lastRuleChangeBy = value; } }
	
	private bool _isSpotlight = false;
	
	/// <summary>
	/// Defaults only; cacheFromConfig overwrites all of these from GamePlaySettings.
	/// </summary>
	private float _vetoTime = 1.25f;
	private float _rulePlayTime = 0.5f;
	private float _ruleApplyTime = 0.5f;
	private float _vetoedRuleTime = 0.4f;
	private float _vetoOffset = 0.75f;
	
	private Color[] _teamColours;
	private float _normalOutlineWidth = 0.005f;
	private float _teamOutlineWidth = 0.007f;
	
    public override void OnSingletonCreate( )
    {
        base.OnSingletonCreate( );
        DestroyOnSceneChange = true;
		
		// Settings and AvailableGameTypes must be filled before anything reads CurrentGameType.
		// The scene must contain a GameplayTimers, because its timers are read straight after the
		// lookup.
		cacheFromConfig();
		
		_playerCharacters = new List< PlayerCharacter >( );
		
		Level = FindObjectOfType< Level >( );
	
		_gui = FindObjectOfType< GameplayUI >();

		GameplayTimers timers = FindObjectOfType<GameplayTimers>();
		_doubleJumpDisabledTimer = timers.DoubleJumpDisabledTimer;
		_meleeDisabledTimer = timers.MeleeDisabledTimer;
		_rangedDisabledTimer = timers.RangedDisabledTimer;
    }
	
	private void LateUpdate( )
	{
		if ( _hasGameStarted )
		{
			// Nothing advances until StartMatch sets the flag, so no game type update, respawn or
			// beep runs during setup.
			updateGameplayManager();
		}
	}
	
	void OnApplicationFocus( bool focusStatus ) 
	{
		_InFocus = focusStatus;
		// Losing focus pauses through the GUI; regaining focus does not resume, so the player must
		// unpause.
		if (_InFocus == false)
		{
			_gui.PauseGame();
		}
	}
	
	private void cacheFromConfig()
	{
		Settings = Config.Instance.CurrentMatchSettings;
		AvailableGameTypes = new Dictionary< string, Overrule.GameTypes.BaseGameType >(); 
		foreach( Overrule.GameTypes.BaseGameType gameType in Settings.GameTypes ) 
		{
			// A handle that appears twice in the settings keeps its first game type.
			if( !AvailableGameTypes.ContainsKey( gameType.Handle ) )
			{
				AvailableGameTypes.Add( gameType.Handle, gameType );
			}
		}
		foreach( BaseRuleChange ruleChange in Settings.RuleChangeDeck ) 
		{
			if( ruleChange is SetGameType )
			{
				string gameTypeName = ( ruleChange as SetGameType ).GameTypeHandle;
				if( !AvailableGameTypes.ContainsKey( gameTypeName ) )
				{
					// Card-only game types are built from their handle; a handle that resolves to
					// null is left out, so such a card's type cannot be looked up.
					Overrule.GameTypes.BaseGameType gameType = MatchSettings.GameTypeFromHandle( gameTypeName );
					if( gameType != null )
					{
						AvailableGameTypes.Add( gameTypeName, gameType );
					}
				}
			}
		}
		
		_vetoTime = Config.Instance.GamePlaySettings.VetoTime;
		_rulePlayTime = Config.Instance.GamePlaySettings.RulePlayTime;
		_ruleApplyTime = Config.Instance.GamePlaySettings.RuleApplyTime;
		_vetoedRuleTime = Config.Instance.GamePlaySettings.VetoedRuleTime;
		_vetoOffset = Config.Instance.GamePlaySettings.VetoOffset;
		
		_teamColours = Config.Instance.GamePlaySettings.TeamColours;
		_normalOutlineWidth = Config.Instance.GamePlaySettings.NormalOutlineWidth;
		_teamOutlineWidth = Config.Instance.GamePlaySettings.TeamOutlineWidth;
	}
	
	protected void initTeamArrays()
	{
		// Team 0 takes the extra player on an odd count: 5 players gives team sizes 3 and 2, and 4
		// gives 2 and 2.
		_teams[0] = (PlayerCharacters.Length % 2 == 0) ? new PlayerCharacter[PlayerCharacters.Length / 2] : new PlayerCharacter[PlayerCharacters.Length / 2 + 1];
		_teams[1] = new PlayerCharacter[PlayerCharacters.Length / 2];
	}
	
	private void populateTeams()
	{
		List<PlayerCharacter> remainingPlayers = new List<PlayerCharacter>();
		remainingPlayers.AddRange(PlayerCharacters);
		
		initTeamArrays();
		
		// Assign random players to teams
		for(int i = 0; i < _teams.Length; ++i)
		{
			for(int j = 0; j < _teams[i].Length; ++j)
			{
				// Draws without replacement, so each player lands on exactly one team in random
				// order.
				int pIndex = Random.Range(0, remainingPlayers.Count);
				_teams[i][j] = remainingPlayers[pIndex];
				remainingPlayers.RemoveAt(pIndex);
			}
		}
		
		if(remainingPlayers.Count > 0)
		{
			Debug.LogWarning(string.Format("{0} player(s) remain after team assignment", remainingPlayers.Count));
		}
	}
	
	private void resetPlayerOutline()
	{
		for(int i = 0; i < PlayerCharacters.Length; ++i)
		{
			PlayerCharacters[i].ChangeOutline(Color.black, _normalOutlineWidth);
		}
	}
	
	private void setTeamOutline()
	{
		for(int i = 0; i < _teams.Length; ++i)
		{
			for(int j = 0; j < _teams[i].Length; ++j)
			{
				// Team index i picks colour i, so _teamColours needs at least two entries.
				_teams[i][j].ChangeOutline(_teamColours[i], _teamOutlineWidth);
			}
		}
	}

    #region EVENT METHODS

    protected virtual void OnMatchFinished()
    {
        // The match end is handed to the game state machine rather than handled here.
        GameStateManager.Instance.StateMachine.TriggerEvent("MatchEnded");
    }

    protected void OnGameTypeFinished()
    {
        GameTypeFinished();
    }
	
	#endregion
	
	#region PUBLIC METHODS
	
    // Toggle teaming mode
	public virtual void SetTeamGame( bool teamGameOn )
	{
		// Set a variable which controls toggling
		_isTeamGame = teamGameOn;
		// Teams are redrawn at random on every switch to team mode, so earlier team membership is
		// not kept.
		if(_isTeamGame)
		{
			// Toggle on
			populateTeams();
			setTeamOutline();
		}
		else
		{
			// Toggle off
			resetPlayerOutline();
		}
	}
	
	// Calls required methods when a game type ends
	protected virtual void GameTypeFinished( )
	{	
		// Only acts while more than a second of the match remains, so a game type ending with the
		// match triggers no rotation.
		if ( _matchTimer.timeRemaining > 1.0f )
		{
			// During a rollover the current game type runs for another full rotation: the flag is
			// cleared and the GUI mode lock ended instead of switching.
			if ( !IsGameTypeRollover )
			{
				string currentGameType = CurrentGameType.Handle;
				string nextGameType = currentGameType;
				
				// With at least two handles it re-rolls until the pick differs, e.g. rotation {A,
				// B} with A current always yields B. With one handle the same type is set up
				// again.
				if (GameTypeRotationHandles.Length >= 2) 
				{
					while (nextGameType == currentGameType) 
					{
						nextGameType = GameTypeRotationHandles[ Random.Range ( 0, GameTypeRotationHandles.Length ) ];
					}
				}
				// Passing false makes SetGameTypeUI also play the game type's spoken announcement.
				SetGameType( nextGameType, false );
			}
			else
			{
				IsGameTypeRollover = false;
				_gui.EndModeLock();
			}
			// Restarts the rotation clock and the beep counter for the next game type in both
			// branches.
			_gameTypeTimer.ResetTo( Settings.GameTypeRotationTime );
			secondToBeep = secondToBeepStartingValue;
		}
	}
	
    /// <summary>
    /// Coroutine started by ApplyRuleChange. It freezes players and time, shows the played card,
    /// and waits _vetoTime seconds of real time for ApplyVeto to set _isVetoed. It then applies the
    /// rule or discards it, unfreezes, and keeps IsItemCooldown set for ItemCooldownTime so no
    /// other card can be played meanwhile.
    /// </summary>
    private IEnumerator DisplayWaitApply( PlayerCharacter playerCharacter, BaseRuleChange ruleChange )
    {
		// Pause game
		foreach(PlayerCharacter pc in PlayerCharacters)
		{
			pc.ActionPaused(true);
		}
		// With timeScale at 0, scaled waits stop, which is why the veto window below is measured
		// with realtimeSinceStartup.
		Time.timeScale = 0f;
		
        IsItemCooldown = true;
        IsOpenForVeto = true;
		
		// Start rule play sequence
        _gui.StartPlayRuleAnim(playerCharacter, ruleChange, _rulePlayTime);
		
		// Play rule sound
		string characterHandle = playerCharacter.Player.CharacterDefinition.Handle;
		// Drops "Alt" from alternate character handles so both variants share one speech set, e.g.
		// "XAlt" becomes "X"; Replace removes every occurrence, not only the suffix.
		characterHandle = characterHandle.EndsWith("Alt") ? characterHandle.Replace("Alt", string.Empty) : characterHandle;
		SoundEmitter sound = SoundManager.Instance.PlaySpeech(string.Format("{0}:{1}", characterHandle, ruleChange.SoundEventName));
		
		// If not vetoed, wait for rule play time before applying rule (stay frozen)
		// If vetoed when sound is still playing, stop it
		float futureTimeStamp = Time.realtimeSinceStartup + _vetoTime;
		// Polls once per frame; yield return 0 resumes on the next frame even while time is
		// frozen.
		while (Time.realtimeSinceStartup < futureTimeStamp)
		{
			if (IsOpenForVeto)
			{
				if(_isVetoed)
				{
					if(sound && !sound.Finished) sound.Stop();
					
					// Closing the window here means the veto is handled only once, and later
					// ApplyVeto calls are refused.
					IsOpenForVeto = false;

					// Add _vetoOffset seconds extra to play through rule after veto 
					if (futureTimeStamp - Time.realtimeSinceStartup < _vetoOffset) 
					{
						futureTimeStamp += _vetoOffset;
					}
				}
			}
			yield return 0;
		}
		
        IsOpenForVeto = false;
		
        // Is rule change point vetoed?
        if (!_isVetoed)
        {
            ruleChange.Apply( );
			
			// Items that have a dynamic applying time
			if((ruleChange.RuleFlags & RuleFlags.Timer) == RuleFlags.Timer)
			{
				// Matches the exact runtime type to one of the three disable timers so the GUI can
				// show its countdown; any other timed rule gets null and an error log.
				System.Type t = ruleChange.GetType();
				CountdownTimer timer = t == typeof(MeleeOnOff) ? _meleeDisabledTimer :
									   t == typeof(RangedOnOff) ? _rangedDisabledTimer :
									   t == typeof(DoubleJumpOnOff) ? _doubleJumpDisabledTimer : null;
				if(timer == null) Debug.LogError(string.Format("Timed rule change '{0}' does not match a rule type with a timer", ruleChange.Handle));
			
				_gui.StartApplyRuleAnim(_ruleApplyTime, timer);
			}
			else // Standard items with fixed applying time
			{
            	_gui.StartApplyRuleAnim(_ruleApplyTime);
			}
        }
        else
        {
            _gui.StartDiscardRulesAnim(_vetoedRuleTime);
        }

        // Cleared before the next card so a veto only ever affects the rule it was played against.
        _isVetoed = false;
		
		// Unpause game
		foreach(PlayerCharacter pc in PlayerCharacters)
		{
			pc.ActionPaused(false);
		}
		Time.timeScale = 1f;
		
		// Cooldown time
		yield return new WaitForSeconds( Settings.ItemCooldownTime );
		
        IsItemCooldown = false;
    }
    #endregion

    #region PROTECTED/PRIVATE METHODS
	
	// Performs Updating Tasks that are required for this gameplayManager
    protected virtual void updateGameplayManager()
    {
		updateCurrentGameType();
		
		assessRespawn();
		
		assessTimerBeeps();
    }
	
	protected void updateCurrentGameType()
	{
		// Forwards the frame to the active game type, which must be set by SetStartingGameType
		// before StartMatch.
		CurrentGameType.LateUpdate();
	}
	
	// Asserts whether the player can currently respawn themselves
	protected virtual void assessRespawn()
	{
        foreach (PlayerCharacter character in PlayerCharacters)
        {
            if (character.InRespawn)
            {
				// Respawn delay runs on scaled frame time, so it stops while the game is paused,
				// e.g. with RespawnTime 5 a character returns after 5 unpaused seconds.
				character.TimeInRespawn += Time.deltaTime;
				if (character.TimeInRespawn >= RespawnTime)
				{
                	character.TimeInRespawn = 0.0f;
                
					// Taking a spawn also blocks it for five seconds, so players respawning close
					// together get different points.
					Vector3 spawnPos = ManualSingleton<GameplayManager>.Instance.GetRandomPlayerSpawn().position;
					spawnPlayerAt(character, spawnPos);
				}
            }
        }
	}
	
	// Toggles Player Character to spawn mode
    protected void spawnPlayerAt( PlayerCharacter pc, Vector3 pos )
    {
        pc.SpawnPlayer( );
    }
	
	// Assess Timer Beeps
	protected void assessTimerBeeps() 
	{
			// Finishing mode beeps
			if(_hasGameStarted && _gameTypeTimer.timeRemaining > 0 && _gameTypeTimer.timeRemaining < 4 && _gameTypeTimer.timeRemaining < secondToBeep) 
			{
				SoundManager.Instance.Play( secondToBeep == 1 ? "LongBeep" : "Beep" );
				secondToBeep--;
				if(secondToBeep == 0)
				{
					secondToBeep = -1;
				}
			}
			
			// Match end beeps
			else if(_hasGameStarted && _matchTimer.timeRemaining > 4 && _matchTimer.timeRemaining < 6 && _matchTimer.timeRemaining < secondToBeep)
			{
				SoundManager.Instance.Play( "Beep" );
				secondToBeep--;
			}
	}
	
	// Creates a Rule Cange
    protected void spawnRuleChangeItem( )
    {
        // Early exit if there are no spawnable rule changes left.
        if ( _ruleChangePool.Count <= 0 )
            return;

        // The card is chosen first but only removed from the pool once a free slot exists, so a
        // full map leaves the pool unchanged.
        int iRule = Random.Range ( 0, _ruleChangePool.Count );
		BaseRuleChange ruleChange = _ruleChangePool[ iRule ];

		List<int> availableSpawns = new List<int>();
        for ( int i = 0; i < Level.ItemSpawns.childCount; ++i )
		{
			// A slot counts as free when it has no children; spawned cards are parented under
			// their slot, which marks it taken.
			if(Level.ItemSpawns.GetChild(i).childCount == 0)
			{
				availableSpawns.Add(i);
			}
		}
		
		if(availableSpawns.Count <= 0)
		{
			return;
		}
		
        int iSpawn = availableSpawns[ Random.Range( 0, availableSpawns.Count ) ];
        Transform rTrans = Level.ItemSpawns.GetChild( iSpawn );
       	_ruleChangePool.RemoveAt( iRule );
		
		GameObject card = null;
		ManualSingleton< PrefabFactory >.Instance.Spawn( "RuleChangePickUp", rTrans.position, ( GameObject go ) => 
		{ 
			RuleChangePickUp rcpu = go.GetComponent< RuleChangePickUp >(); 
			rcpu.RuleChange = ruleChange; 
			// Parenting under the spawn slot is what keeps later spawns from reusing it while the
			// card remains.
			rcpu.transform.parent = rTrans; 
			rcpu.ShowContents = Settings.ShowRuleItemContents; 
            SoundManager.Instance.Play("CardAppear");
			card = go; 

		} );
    }
	
	// Instant switch of player positions
	private void switchPositions(PlayerCharacter pc1, PlayerCharacter pc2)
	{
		// Caches the first position before it is overwritten so the two players truly swap.
		Vector3 tmpPos = pc1.transform.position;
		pc1.SetPlayerPosition(pc2.transform.position);
		pc2.SetPlayerPosition(tmpPos);
	}
	#endregion
	
	/// <summary>
	/// GAME SETUP METHODS
	/// </summary>
    #region GAME SETUP METHODS

    public void SetupMatch()
    {
        //Start off with filled pool to pick from
        _ruleChangePool.AddRange( Settings.RuleChangeDeck );
		
		_respawnTime = Settings.RespawnTime;
		_rangedAttackCooldown = Settings.RangedCooldown;

        // Every level spawn point starts out free; GetUniquePlayerSpawns is asked for as many as
        // the level has.
        _availablePlayerSpawns = new List<Transform>(Level.GetUniquePlayerSpawns(Level.PlayerSpawns.childCount));
        // Adds OnFinished handlers each time it is called, so it belongs to one-time match setup.
        SetupDisableTimers();
    }

    public void CountDownStarted( )
    {
        _gui.PauseEnabled = true;
		if (!_InFocus)
		{
			// Covers focus lost before pausing was enabled, which the focus callback alone could
			// not pause.
			_gui.PauseGame();
		}
    }
    
    public virtual void SetStartingGameType( )
    {
		// Picks any rotation handle at random; it must be a key of AvailableGameTypes or the next
		// line meets a null game type.
		_currentGameTypeHandle = GameTypeRotationHandles[ Random.Range( 0, GameTypeRotationHandles.Length ) ];
		CurrentGameType.Setup( Level );
		SetGameTypeUI( CurrentGameType, false );
		_gui.GameTypeRuleIconStartingTween();
    }

    /// <summary>
    /// Start and Finish the game
    /// </summary>
    public virtual void StartMatch()
    {
        // Reset points 
        ResetPointValue();
	    // ResetPointValue may read CurrentGameType, so SetStartingGameType has to run before this
	    // method.
	    Level.Initialise();

	    Level.enableCamera();
		
		_hasGameStarted = true;
        _gui.SetGameStarted( true );

        // Start the timers for the current GameType and the Match 
        _matchTimer.Begin( );
        _gameTypeTimer.Begin( );

        // Start the PlayerCharacters
        foreach ( PlayerCharacter playerCharacter in PlayerCharacters )
        {
            playerCharacter.StartMatch( );
        }

        // Start Spawning Rule Changes
        InvokeRepeating( "spawnRuleChangeItem", Settings.ItemSpawnTime, Settings.ItemSpawnTime );
    }
	
	protected void SetGameTypeUI( Overrule.GameTypes.BaseGameType gameType, bool rulePlayed )
	{
	    // The rule definition is looked up by game type handle, so each game type needs a matching
	    // entry in Config.
	    RuleDefinition definition = Config.Instance.GetRuleDefinition( gameType.Handle );
        _gui.DisplayGameTypeDescription( definition );
        _gui.StartSwitchGameTypeAnim( gameType.Handle );
	    if ( !rulePlayed )
	    {
	        // Speech is skipped when a card caused the switch, since the card already played its
	        // own line.
	        SoundManager.Instance.PlaySpeech( gameType.Handle );
	    }
	}

    /// <summary>
    /// Set the CurrentGameType for the match and update UI elements.
    /// </summary>
    public virtual bool SetGameType( string gameTypeName, bool ruleplayed )
    {
        // Cleans up the old game type before changing the handle, so a current game type must
        // already exist; the new handle must be in AvailableGameTypes. It returns true in every
        // case.
        CurrentGameType.Cleanup( );
		
		_currentGameTypeHandle = gameTypeName;
        CurrentGameType.Setup( Level );
		
		SetGameTypeUI( CurrentGameType, ruleplayed );
		return true;
    }

    /// <summary>
    /// Reset the point value.
    /// </summary>
    public void ResetPointValue()
    {
        // A positive configured start value wins, e.g. 3 gives 3; zero or less falls back to the
        // current game type's PointsValue.
        PointValue = Config.Instance.GamePlaySettings.StartingPointValue > 0 ? Config.Instance.GamePlaySettings.StartingPointValue : CurrentGameType.PointsValue;
    }

	/// <summary>
	/// Coroutine that runs setup in order: timers, then match setup after a half-second scaled
	/// wait, then characters and team arrays, and only then marks the manager loaded.
	/// </summary>
	public virtual IEnumerator InitialiseManager( Level level )
	{
		Level = level;
		
		SetupTimers();
		
		yield return new WaitForSeconds( 0.5f );
		
		SetupMatch();
		CreateCharacters( );
		initTeamArrays();
		
		_loaded = true;
		
		Debug.Log ("GameplayManager Loaded");
	}
	/// <summary>
	/// Empty hook that derived managers override to create their timers.
	/// </summary>
	protected virtual void SetupTimers(){}
	#endregion
	
	/// <summary>
	/// GETTERS
	/// </summary>
    #region GETTERS

	public int GetPlayerTeamNumber( PlayerCharacter playerCharacter )
	{
		for(int i = 0; i < _teams.Length; ++i)
		{
			for( int j = 0; j < _teams[i].Length; ++j )
			{
				if( playerCharacter == _teams[i][j] )
				{
					return i;
				}
			}
		}
		// -1 means the character is on no team, for example when team mode was never populated.
		return -1;
	}
	
    public PlayerCharacter GetPlayerCharacter( Player player )
    {
        for ( int i = 0; i < _playerCharacters.Count; ++i )
        {
            if ( player == _playerCharacters[i].Player )
            {
                return _playerCharacters[ i ];
            }
        }
        return null;
    }
	
	public PlayerCharacter[] GetPlayerTeam( Player player )
	{
		// Search team PL
		for(int i = 0; i < _teams.Length; ++i)
		{
			for(int j = 0; j < _teams[i].Length; ++j)
			{
				if( player == _teams[i][j].Player )
				{
					return _teams[i];
				}
			}
		}
		return null;
	}
	
	public PlayerCharacter[] GetPlayerTeam( PlayerCharacter playerCharacter )
	{
		// Search team PL
		for(int i = 0; i < _teams.Length; ++i)
		{
			for(int j = 0; j < _teams[i].Length; ++j)
			{
				if( playerCharacter == _teams[i][j] )
				{
					return _teams[i];
				}
			}
		}
		return null;
	}
	
	public PlayerCharacter[] GetTeam( int teamNumber )
	{
		// teamNumber must be 0 or 1; anything else throws.
		return _teams[teamNumber];
	}
	
	public string GetPrettyMatchTime()
	{
		if(_matchTimer == null) return "0:00";
		return _matchTimer.NiceTime();
	}
	
	public float GetMatchTime()
	{
		// Before the timer exists this reports the full configured match length instead of time
		// left.
		if(_matchTimer == null) return Settings.MatchTime;
		return _matchTimer.timeRemaining;
	}
	
	public float GetGameTypeRemaining()
	{
		if(_gameTypeTimer == null) return 0f;
		// Returns the fraction of the rotation left, e.g. 30 seconds left of 60 gives 0.5.
		return _gameTypeTimer.timeRemaining / _gameTypeTimer.initialTime;
	}
	
	// Grabs a PlayerSpawn point at random
	public virtual Transform GetRandomPlayerSpawn()
	{
		// Needs at least one free spawn; the chosen point is taken out of the list for five
		// seconds.
		Transform spawn = _availablePlayerSpawns[Random.Range(0, _availablePlayerSpawns.Count)];
		StartCoroutine(disableSpawnPointAvailability(spawn, 5));
		return spawn;
	}
	
	private IEnumerator disableSpawnPointAvailability(Transform spawnPoint, float disableTime)
	{
		_availablePlayerSpawns.Remove(spawnPoint);
		// Scaled wait, so a point stays blocked longer while the game is paused.
		yield return new WaitForSeconds(disableTime);
		_availablePlayerSpawns.Add(spawnPoint);
	}
    #endregion

    #region GAMEPLAY

    public virtual bool ApplyRuleChange( PlayerCharacter playerCharacter, BaseRuleChange ruleChange )
    {
        // Refused while another card is resolving or cooling down, so only one rule change runs at
        // a time.
        if ( IsItemCooldown )
            return false;

        LastRuleChangeBy = playerCharacter;

        StartCoroutine( DisplayWaitApply( playerCharacter, ruleChange ) );
        // Recorded as used at once, even if a veto later cancels the rule.
        _usedRuleChanges.Add( ruleChange );
        
        return true;
    }

    public virtual bool ApplyVeto( PlayerCharacter playerCharacter, Veto veto )
    {
        // Accepted only during DisplayWaitApply's open window; the flag set below is what that
        // coroutine checks.
        if ( IsOpenForVeto )
        {
			// The character handle is used as-is here, without the "Alt" stripping used for rule
			// speech.
			SoundManager.Instance.PlaySpeech(string.Format("{0}:{1}", playerCharacter.Player.CharacterDefinition.Handle, veto.SoundEventName));
			
            _isVetoed = true;
            _gui.StartOverruledAnim( playerCharacter, veto, 0.5f );
            _usedRuleChanges.Add( veto );
            return true;
        }
        return false;
    }
    #endregion

    #region PLAYERS
    
    // Creates Player Characters based on the amount of players
    // and is a place holder method for character selecting
    public virtual void CreateCharacters( )
    {
        int playerCount = PlayerManager.Instance.Players.Length;
        // Each player gets a distinct start point, indexed in the same order as PlayerManager's
        // players.
        Transform[] uniquePlayerSpawns = Level.GetUniquePlayerSpawns( playerCount );
        for ( int i = 0; i < playerCount; ++i )
        {
            Player player = PlayerManager.Instance.Players[ i ];
            PrefabFactory.Instance.Spawn( "PlayerCharacter", uniquePlayerSpawns[ i ].position, ( GameObject go ) => 
            {
                PlayerCharacter pc = go.GetComponent< PlayerCharacter >( );
                pc.Player = player;
                // The avatar prefab is named after the character handle plus "Avatar" and becomes
                // a child of the character.
                PrefabFactory.Instance.Spawn( string.Format( "{0}Avatar", pc.Player.CharacterDefinition.Handle ), pc.transform.position, ( GameObject avatar ) => 
                {
                    avatar.transform.parent = pc.transform;
                    pc.Avatar = avatar.GetComponent< CharacterAvatar >( );
                } );
                AddPlayerCharacter( pc );
            } );
        }
    }
	
	// Add required functionality for adding a player
	public virtual void AddPlayerCharacter( PlayerCharacter playerCharacter )
	{
	}
	
	// Remove required functionality for removing a player
	public virtual void RemovePlayerCharacter( PlayerCharacter playerCharacter )
	{
		_gui.PlayerDisconnected(playerCharacter);
		// The GUI is notified before the character leaves the roster.
		_playerCharacters.Remove( playerCharacter ); 
	}
	
	// Special lighting that focuses light on no-one BUT the players
	public void SetSpotlightMode( bool isSpotLight )
	{
		if(_level.Lighting == null)
		{
			Debug.LogWarning("Current level does not possess a LevelLighting reference!");
			return;
		}
		// Repeating the current mode is a no-op, so illumination objects are never doubled.
		if(_isSpotlight == isSpotLight) return;
		
		if ( isSpotLight )
		{
			_level.Lighting.DisableLights();
			_level.Lighting.TurnOffAmbientLighting();
			
			foreach( PlayerCharacter pc in PlayerCharacters )
			{
                ManualSingleton<PrefabFactory>.Instance.SpawnLocal("Illumination", Vector3.zero, Quaternion.identity, (go) =>
                    {
                        pc.ParentToPlayerCharacter( go.transform );
                        go.transform.localPosition = Vector3.zero;
                        // The fixed name is how the switch-off branch finds these objects again.
                        go.name = "Illumination";
                    });
			}
		}
		else
		{
			_level.Lighting.EnableLights();
			_level.Lighting.TurnOnAmbientLighting();
			
			// Search for Illumination objects and destroy them
			foreach( PlayerCharacter pc in PlayerCharacters )
			{
				for( int i = 0; i < pc.transform.childCount; ++i )
				{
					// Only the first child named "Illumination" is destroyed per player, matching
					// the one spawned per player above.
					if(pc.transform.GetChild(i).name == "Illumination")
					{
						Destroy(pc.transform.GetChild(i).gameObject);
						break;
					}
				}
			}
		}
		
		_isSpotlight = isSpotLight;
	}
	
	public virtual void SwitchPlayersPositions()
	{
		List<PlayerCharacter> activePlayers = new List<PlayerCharacter>();
		
		foreach(PlayerCharacter pc in PlayerCharacters)
		{
			// Players waiting to respawn keep their spot and are left out of the shuffle.
			if(!pc.InRespawn) activePlayers.Add(pc);
		}
		
		int pCount = activePlayers.Count;
		
		switch(pCount)
		{
		// Only 2, 3 or 4 active players trigger a swap; any other count changes nothing.
		case 2: switchPositions(activePlayers[0], activePlayers[1]); break;
		case 3:
			// Switch one way OR other way
			Vector3 firstPos = activePlayers[0].transform.position;
			Vector3 secondPos = activePlayers[1].transform.position;
			Vector3 thirdPos = activePlayers[2].transform.position;
			
			// Both choices are full rotations, so each of the three players always ends up
			// somewhere new.
			if(Random.Range(0, 2) == 0)
			{
				activePlayers[0].SetPlayerPosition(secondPos);
				activePlayers[1].SetPlayerPosition(thirdPos);
				activePlayers[2].SetPlayerPosition(firstPos);
			}
			else
			{
				activePlayers[0].SetPlayerPosition(thirdPos);
				activePlayers[1].SetPlayerPosition(firstPos);
				activePlayers[2].SetPlayerPosition(secondPos);
			}
			
			break;
		case 4:
			// The order is shuffled, then players are swapped in pairs, so all four move to
			// another player's position.
			int[] playerIndices = new int[4] {0, 1, 2, 3};
			
			// Fisher-Yates style shuffle
			for (int i = playerIndices.Length; i > 1; i--) 
			{
				int pos = Random.Range(0, i);
				int playerIndiceTmp = playerIndices[pos];
				playerIndices[pos] = playerIndices[i - 1];
				playerIndices[i - 1] = playerIndiceTmp;
			}
			
			// Now that the list is assigned randomly, just switch positions accordingly
			switchPositions(activePlayers[playerIndices[0]], activePlayers[playerIndices[1]]);
			switchPositions(activePlayers[playerIndices[2]], activePlayers[playerIndices[3]]);
			
			break;
		}
	}
	
	// Returns the values modified by the current game mode.
	public BasePlayerStatus GetModifiedPlayerStatusForCurrentGameMode()
	{
		// Requires a current game type; otherwise this dereferences null.
		return CurrentGameType.GetModifiedPlayerStatus();
	}
	#endregion
	
	/// <summary>
    /// OTHER METHODS
    /// </summary>
    #region OTHER METHODS

    public void SetupDisableTimers()
    {
        // When a disable timer runs out, its ability is switched back on; the melee setter does
        // nothing extra in that direction.
        _meleeDisabledTimer.OnFinished += () => 
		{ 
			IsMeleeEnabled = true; 
		};
		
        _rangedDisabledTimer.OnFinished += () => 
		{ 
			IsRangedEnabled = true; 
		};

        _doubleJumpDisabledTimer.OnFinished += () => 
		{ 
			IsDoubleJumpEnabled = true; 
		};
    }

    // Pause
    public virtual void Pause( )
    {  
        // Freezing players as well as time stops actions that do not depend on scaled time.
        Time.timeScale = 0f;
		
		foreach( PlayerCharacter pc in PlayerCharacters )
		{
			pc.ActionPaused(true);
		}
    }
	
    // Resume
    public virtual void Resume( )
    {
		Time.timeScale = 1f;
		
		// Before the match starts, players stay frozen even after time resumes.
		if(HasGameStarted)
		{
			foreach( PlayerCharacter pc in PlayerCharacters )
			{
				pc.ActionPaused(false);
			}
		}
    }

    public void LeaveGame( )
    {
        string title = Ralritor.Localisation.LocalisedText( "gameplay_leavegame_title" );
        string description = Ralritor.Localisation.LocalisedText( "gameplay_leavegame_message" );
        QuitGameDialog.exitOptions dialogType = QuitGameDialog.exitOptions.both;
        bool includeSwitchButtons = true;
        QuitGameDialog quitGameDialog = QuitGameDialog.ShowDialog( title, description, QuitGameDialog.iconSprites.confirm, dialogType, includeSwitchButtons );
        // Only the confirm choice is wired to leave the match; dismissing the dialog does nothing
        // here.
        quitGameDialog.ConfirmInputEvent += BackToMainMenu;
    }

    protected virtual void BackToMainMenu()
    {
        // Time is restored first because the quit may come from a paused game with timeScale at 0.
        Time.timeScale = 1f;
        SoundManager.Instance.SetMusicDuck(1f);
        GameStateManager.Instance.StateMachine.TriggerEvent("ForceQuit");
    }

    public void DisableMeleeFor( float duration )
    {
        // Calling again while disabled restarts the timer with the new duration instead of adding
        // to the time left.
        IsMeleeEnabled = false;
        _meleeDisabledTimer.ResetTo( duration );
        _meleeDisabledTimer.Begin( );
    }

    public void DisableRangedFor( float duration )
    {
        IsRangedEnabled = false;
        _rangedDisabledTimer.ResetTo( duration );
        _rangedDisabledTimer.Begin( );
    }

    public void DisableDoubleJumpFor( float duration )
    {
        IsDoubleJumpEnabled = false;
        _doubleJumpDisabledTimer.ResetTo( duration );
        _doubleJumpDisabledTimer.Begin( );
    }
    #endregion

}

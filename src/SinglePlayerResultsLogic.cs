using UnityEngine;
using System.Collections.Generic;
using Ralritor;

/// <summary>
/// Results screen for a single-player challenge level: counts the score up on a podium, awards a
/// medal, saves the result, then waits for continue, restart or quit.
/// </summary>
public class SinglePlayerResultsLogic : MonoBehaviour
{
	private float _currentTime;
	
	[SerializeField]
	private Transform _goldTrophy;
	
	[SerializeField]
	private Transform _silverTrophy;
	
	[SerializeField]
	private Transform _bronzeTrophy;

	[SerializeField]
	private float _barUpdateTime = 6f;

	public Dictionary<string, int> _gameTypeScores;
	
	private CampaignLevelResult.MedalType _currentMedal;
	
	/// <summary>
	/// Defaults used only when no ChallengeManager exists; Start overwrites them from it. GoldScore
	/// is a divisor in the podium and progress maths, so it must be non-zero, and tiers must rise
	/// Bronze &lt; Silver &lt; Gold for GetMedalForScore to work.
	/// </summary>
	public int GoldScore = 100;
    public int SilverScore = 75;
    public int BronzeScore = 50;

    public int EnemiesKilled  = 5;
    public int CardsPlayed = 2;
	
	[SerializeField]
	private GameObject _inputGameObject;
	
	/// <summary>
	/// The Stats on the Leaderboard
	/// </summary>
	[SerializeField]
	private SinglePlayerResultsGameStat[] _resultStatBoxes;
    
    [SerializeField]
    private float _maxPodiumHeight = 8f;
    
    [SerializeField]
    private float _minPodiumHeight = 2f;
    
    /// <summary>
	/// The amount shown on the progress bar at a score of zero
	/// </summary>
	[SerializeField]
	private float _minProgressAmount = 0.2f;

    /// <summary>
    /// The Podiums
    /// </summary>
    [SerializeField]
    private GameObject _goldPodium;
    
    [SerializeField]
    private GameObject _silverPodium;

    [SerializeField]
    private GameObject _bronzePodium;
    
    /// <summary>
    /// The representation of the player/character and how they're doing
    /// </summary>
    [SerializeField]
    private SinglePlayerResultsPanel _playerPodium;
    
    /// <summary>
    /// The button icons for continuing, restarting and quitting
    /// </summary>
    [SerializeField]
    private InputIcon _continueIcon;
    
    [SerializeField]
    private InputIcon _restartIcon;
    
    [SerializeField]
    private InputIcon _quitIcon;
    
    [SerializeField]
    private float _goldProgressAmount = 0.9f;

    private SoundEmitter _soundEmitterMain;
	private SoundEmitter _soundEmitterVO;
    private bool _tickBar;
    /// <summary>
    /// The only player
    /// </summary>
    public Player _player;

	/// <summary>
	/// Trophies are hidden before Start so none shows until the count-up reaches its tier.
	/// </summary>
	private void Awake(){

		hideAllTrophies();
	}
	/// <summary>
    /// Performs some basic configurations on start up
    /// </summary>
    private void Start()
    {
    	// We do some ChallengeManager related stuff
		if (ManualSingleton<ChallengeManager>.Exists())
		{
			GoldScore = ManualSingleton<ChallengeManager>.Instance.PointsForGold;
    		SilverScore = ManualSingleton<ChallengeManager>.Instance.PointsForSilver;
    		BronzeScore = ManualSingleton<ChallengeManager>.Instance.PointsForBronze;
    	} 
    	else Debug.LogWarning("No ChallengeManager present.");
    	
    	// The result is saved here, before the count-up animation, so quitting mid-animation still
    	// keeps progress.
    	_player = ManualSingleton<PlayerManager>.Instance.Players[0];
        registerResult();
        _playerPodium.gameObject.SetActive(false);
        ManualSingleton<SoundManager>.Instance.PlayMusic("MenuMusic", false);
        // Input stays blocked until the count-up finishes; Update unblocks it.
        ManualSingleton<InputManager>.Instance.BlockInput = true;
        ManualSingleton<SoundManager>.Instance.ChannelDucks[(int)SoundManager.Channel.Music] = 0.2f;
        configureScoreTiers();
        configurePlayerPodium();
        populateStatsBox();
        configureButtonIcons();
        // The ChallengeManager is destroyed at the end of this same Start, so everything that
        // reads it (score tiers, populateStatsBox) must run before this line.
        StartCoroutine(forceWait());
    	// Destroy takes effect at end of frame, so populateStatsBox above still sees the instance.
    	if (ManualSingleton<ChallengeManager>.Exists())
    		Destroy(ManualSingleton<ChallengeManager>.Instance.gameObject);
    }
    
    private void registerResult()
    {
		if (ManualSingleton<ProfileManager>.Exists())
        {
			CampaignLevelResult result = new CampaignLevelResult
			{ Handle = ProfileManager.Instance.CurrentCampaignLevelHandle, 
				Score = _player.Score, 
				Medal = GetMedalForScore( _player.Score ) };
			
        	ProfileManager.Instance.RegisterLevelResult(result);
        	ProfileManager.Instance.SaveProfile();
        }
        else
        {
        	Debug.LogWarning("No Profile manager present to register results");
        }
    }
    
    /// <summary>
    /// Holds the bar at zero for one second before counting starts; the tally sound begins with the
    /// count so Update can stop it at the end.
    /// </summary>
    private System.Collections.IEnumerator forceWait()
    {
    	yield return new WaitForSeconds( 1f );
    	
    	_tickBar = true;
    	
    	_currentTime = 0f;

		_soundEmitterMain = ManualSingleton<SoundManager>.Instance.Play("PointsTallyP"  + 1);
    }
    
    // Configure the respective buttons
    private void configureButtonIcons()
    {
    	_continueIcon.GetComponent<InputIcon>().StopAnimation();
    	_continueIcon.GetComponent<InputIcon>().InputType = ManualSingleton<PlayerManager>.Instance.AnyPlayersUsingInputType(InputType.Keyboard) ? 
    		InputType.Keyboard : 
			InputType.Controller;
    		
    	_restartIcon.GetComponent<InputIcon>().StopAnimation();
    	_restartIcon.GetComponent<InputIcon>().InputType =  ManualSingleton<PlayerManager>.Instance.AnyPlayersUsingInputType(InputType.Keyboard) ? 
    		InputType.Keyboard : 
			InputType.Controller;
    		
    	_quitIcon.GetComponent<InputIcon>().StopAnimation();
    	_quitIcon.GetComponent<InputIcon>().InputType =  ManualSingleton<PlayerManager>.Instance.AnyPlayersUsingInputType(InputType.Keyboard) ? 
    		InputType.Keyboard : 
			InputType.Controller;
    }
    
    /// <summary>
    /// Places silver and bronze podiums by linear interpolation between _minPodiumHeight and the
    /// gold podium's height. Example: gold at 8, min 2, scores 100/75/50 give silver 2 + 6*0.75 =
    /// 6.5 and bronze 2 + 6*0.5 = 5.
    /// </summary>
    private void configureScoreTiers()
    {
    	// The silver podium can be proportionately found over the Gold score just my y being at silver score
    	float silverHeight = (_goldPodium.transform.localPosition.y - _minPodiumHeight) * 
    		SilverScore / GoldScore +
    			_minPodiumHeight;
    			
		// Same as silver
		float bronzeHeight = (_goldPodium.transform.localPosition.y - _minPodiumHeight) * 
    		BronzeScore  / GoldScore + 
    			_minPodiumHeight;
    			
    	_silverPodium.transform.localPosition = new Vector3(0f, silverHeight, 0f);
    	_bronzePodium.transform.localPosition = new Vector3(0f, bronzeHeight, 0f);
    	
    }

    /// <summary>
    /// Configures and updates the player podium
    /// </summary>
    private void configurePlayerPodium()
    {
    	_playerPodium.ConfigurePanel(_player);
    	_playerPodium.UpdatePodium(_minPodiumHeight, _minProgressAmount, 0);
    	
    	_playerPodium.gameObject.SetActive(true);
    }
    
    /// <summary>
    /// Shows the results that we mapped out
    /// </summary>
    private void populateStatsBox()
    {
    	MatchStatistic[] statsToShow = ManualSingleton<ChallengeManager>.Exists() ? ManualSingleton<ChallengeManager>.Instance.StatsToShow : null;
    	float amountOfStat = 0f;	// For some reason it wants me to initialise this
    	
    	for(int i = 0; i < _resultStatBoxes.Length; i++)
    	{
    		if(statsToShow != null && i < statsToShow.Length)
    		{
    			// If we can print the stat then we do so. otherwise we print 0/
    			if (ManualSingleton<ChallengeManager>.Instance.TryGetStat(statsToShow[i], out amountOfStat))
    			{
    				 _resultStatBoxes[i].PopulateStatData(statsToShow[i], amountOfStat);
    			}
    			else
    			{
    				_resultStatBoxes[i].PopulateStatData(statsToShow[i], 0);
    			}
    		}
    		else _resultStatBoxes[i].gameObject.SetActive(false);
    	}
    }

    /// <summary>
    /// Counts the score up over time, updating the trophies and the podium, and then waits for input.
    /// </summary>
    void Update ()
    {
    	if (_tickBar)
    	{
    		// Rate in points per second so gold is reached after _barUpdateTime seconds whatever
    		// the final score. Example: 100 gold over 6 s is about 16.7 points/s, so 60 points
    		// finish at 3.6 s.
    		var pointsPerSecond = (float)GoldScore / _barUpdateTime;
    		
    		var currentScore = _currentTime * pointsPerSecond;

    		// Clamping to the real score is what makes the equality test below fire exactly once
    		// the count reaches it.
    		if (currentScore >= (float)_player.Score)
    		{
    			currentScore = (float)_player.Score;
    		}
    		var medal = GetMedalForScore((int)currentScore);
    		
   			// Check if we have bumped up a class of Medal, and check if we need to unlock to next trophy
   			// to the collection
   			if (medal != _currentMedal)
   			{
   				unlockTrophyFor(medal);
   			}
   			
    		_currentMedal = medal;
    		
    		// Update the space that the podiums can take up, as well as the progress bar
    		// First update the score bit
    		var podiumHeight = (_goldPodium.transform.localPosition.y - _minPodiumHeight) * currentScore / GoldScore + _minPodiumHeight;
    		// Cap this value so we never go over the y point for the trophy
    		podiumHeight = Mathf.Min(_maxPodiumHeight,podiumHeight);
    	
    		// Then update the progress bar
    		var progressAmount = (_goldProgressAmount - _minProgressAmount) * currentScore / GoldScore + _minProgressAmount;
    		// As above
    		progressAmount = Mathf.Min(1, progressAmount);
    		
    		_playerPodium.UpdatePodium(podiumHeight, progressAmount, (int)currentScore);
    		
    		// Runs once: _tickBar is cleared here, so the win/lose sounds and animation are not
    		// retriggered.
    		if (currentScore == (float)_player.Score)
    		{
    			_inputGameObject.SetActive(true);
				ManualSingleton<InputManager>.Instance.BlockInput = false;
				_soundEmitterMain.Stop();

				_tickBar = false;
				// Any medal, even bronze, counts as a win.
				if ( _player.Score >= BronzeScore )
				{
					_playerPodium.PlayWinAnim();
					_soundEmitterMain = ManualSingleton<SoundManager>.Instance.Play(_player.CharacterDefinition.Handle + ":Victory");
					_soundEmitterVO = ManualSingleton<SoundManager>.Instance.PlaySpeech(_player.CharacterDefinition.Handle + ":Win");
				}
				else
				{
					_playerPodium.PlayLoseAnim();
					_soundEmitterMain = ManualSingleton<SoundManager>.Instance.Play(_player.CharacterDefinition.Handle + ":Defeat");
					_soundEmitterVO = ManualSingleton<SoundManager>.Instance.PlaySpeech(_player.CharacterDefinition.Handle + ":Loss");
				}
			}
    		_currentTime += Time.deltaTime;
    	}
    	else if(_soundEmitterMain != null && _soundEmitterMain.Finished == true)
		  ManualSingleton<SoundManager>.Instance.ChannelDucks[(int)SoundManager.Channel.Music] = 1f;
    	
    	if(!ManualSingleton<InputManager>.Instance.BlockInput)
		{ 
			// Any connected device may continue, restart or quit, not just the player's own.
			for (int i = 0; i < InControl.InputManager.Devices.Count; i++)
			{
				if(ManualSingleton<InputManager>.Instance.GetButtonDown("OK", InControl.InputManager.Devices[i].SortOrder))
				{
					// The last campaign level leads to character select instead of level select.
					leaveScreenEvent(ProfileManager.Instance.IsCurrentLevelLastInCampaign() ?
						"CharacterSelect" :
							"LevelSelect");
				}
				
				else if(ManualSingleton<InputManager>.Instance.GetButtonDown("Cancel", InControl.InputManager.Devices[i].SortOrder))
				{
					leaveScreenEvent("Quit");
				}
				
				else if(ManualSingleton<InputManager>.Instance.GetButtonDown("ContextX", InControl.InputManager.Devices[i].SortOrder) )
				{
					leaveScreenEvent("Restart");
				}
			}
    	}	
    }
    
    
    private CampaignLevelResult.MedalType GetMedalForScore( int score )
	{
		if ( score < BronzeScore )
			return CampaignLevelResult.MedalType.None;
		if ( score < SilverScore )
			return CampaignLevelResult.MedalType.Bronze;
		if ( score < GoldScore )
			return CampaignLevelResult.MedalType.Silver;
		
		return CampaignLevelResult.MedalType.Gold;
	}
	
	/// <summary>
	/// Medals are cumulative: gold shows all three trophies, silver shows silver and bronze. Relies
	/// on the MedalType enum values rising None &lt; Bronze &lt; Silver &lt; Gold.
	/// </summary>
	private void unlockTrophyFor(CampaignLevelResult.MedalType medal)
	{
		_goldTrophy.gameObject.SetActive((int)medal >= (int)CampaignLevelResult.MedalType.Gold);
		_silverTrophy.gameObject.SetActive((int)medal >= (int)CampaignLevelResult.MedalType.Silver);
		_bronzeTrophy.gameObject.SetActive((int)medal >= (int)CampaignLevelResult.MedalType.Bronze);
	}
	
	private void hideAllTrophies()
	{

		_goldTrophy.gameObject.SetActive(false);
		_silverTrophy.gameObject.SetActive(false);
		_bronzeTrophy.gameObject.SetActive(false);
	}
	/// <summary>
	/// Start to leave this screen via the main game
	/// </summary>
	private void leaveScreenEvent(string eventName)
	{
	    // Score is reset before leaving so the next level or restart starts at zero.
	    ManualSingleton<PlayerManager>.Instance.Players[0].Score = 0;

		ManualSingleton<SoundManager>.Instance.Play("MenuForward");
        if (_soundEmitterMain != null)
        {
            _soundEmitterMain.Stop();
        }

        if (_soundEmitterVO != null)
        {
            _soundEmitterVO.Stop();
        }
		// Restores the music volume ducked to 0.2 in Start, since the screen may be left before
		// the sting ends.
		ManualSingleton<SoundManager>.Instance.ChannelDucks[(int)SoundManager.Channel.Music] = 1f;
		ManualSingleton<GameStateManager>.Instance.StateMachine.TriggerEvent(eventName);
	}
}

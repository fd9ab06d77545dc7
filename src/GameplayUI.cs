/*
 * Runs the match HUD: it activates one CharacterDisplay per player, drives the match clock, rotor
 * and final-seconds countdown, handles pause and indicator-toggle input, and forwards rule,
 * game-type and host-loss events to MatchStatusUI, RuleChangeUI and HostMitigationUI.
 * InitialiseGameplayUI must be called to start the delayed Initialise coroutine. Until that
 * finishes, _initialised stays false, Update ignores the clock and input, and IsLoaded reports
 * false. Per-player calls find their display either by Player.Number or by matching the
 * PlayerCharacter reference set earlier through SetupPlayerUI.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Overrule.GameTypes;
using Ralritor;

public class GameplayUI : MonoBehaviour {

    [SerializeField]
    Camera _uiCamera;

    [SerializeField]
    GameObject _characterDisplayPrefab;
    [SerializeField]
    Transform[] _characterDisplayContainers;

    [SerializeField]
    CharacterDisplay[] _characterDisplays;

    [SerializeField]
    private PlayerIndicator[] _playerIndicators;

    [SerializeField]
    TextMesh _matchTimeText;
    [SerializeField]
    Transform _matchTimeRotor;

    [SerializeField]
    MatchStatusUI _matchStatus;
    [SerializeField]
    RuleChangeUI _ruleChanges;

    [SerializeField]
    TextMesh _ruleText;
    [SerializeField]
    Color _defaultColour;

    [SerializeField]
    private GameObject _gameTypeDescription;
    [SerializeField]
    private SpriteRenderer _gameTypeIconRendererLeft;
    [SerializeField]
    private SpriteRenderer _gameTypeIconRendererRight;
    [SerializeField]
    private TextMesh _gameTypeDescriptionText;
    [SerializeField]
    private GameObject _gameTypeDescriptionBackgroundBar;

    [SerializeField]
    private GameObject _endGameCountdownContainer;
    [SerializeField]
    private GameObject _endGameCountdownDial;
    [SerializeField]
    private GameObject [] _endGameCountdownNumbers;

    [SerializeField]
    private HostMitigationUI _hostMitigationUI;

    /// <summary>
    /// _initialised gates Update's clock and input handling, and _loaded backs IsLoaded. Both are
    /// set only at the end of Initialise.
    /// </summary>
    private bool _loaded;
    private bool _initialised;
    private bool _pauseEnabled;

    /// <summary>
    /// This is set when the dial tween starts and is never cleared here, so the dial spins once for
    /// the life of this component.
    /// </summary>
    private bool endGameCountdownDialTweening = false;

    public bool IsLoaded
    {
        get{return _loaded;}
    }

    public bool PauseEnabled
    {
        set{_pauseEnabled = value;}
    }

    void Awake ()
    {
        // Turn off all the display icons
        for(int i=0; i<_characterDisplays.Length; i++)
        {
            _characterDisplays[i].gameObject.SetActive(false);
        }

        // This placeholder is sized to the player count. Initialise replaces it with only the
        // indicators it actually finds.
        _playerIndicators = new PlayerIndicator[PlayerManager.Instance.Players.Length];
    }

    /// <summary>
    /// Initialises the gameplay user interface.
    /// </summary>
    public void InitialiseGameplayUI()
    {
        StartCoroutine(Initialise());
    }

    IEnumerator Initialise()
    {
        // Two frame ends plus 1.5 s of scaled time pass before the character list is read, so only
        // characters present by then get indicators.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        yield return new WaitForSeconds(1.5f);

        List<PlayerIndicator> indicators =  new List<PlayerIndicator>();
        foreach (PlayerCharacter player in GameplayManager.Instance.PlayerCharacters)
        {
            PlayerIndicator indicator = player.GetComponentInChildren<PlayerIndicator>();
            if (indicator)
            {
                indicators.Add(indicator);
            }
        }
        // The array can be shorter than the player count, because characters without a
        // PlayerIndicator child are skipped.
        _playerIndicators = indicators.ToArray();

        _initialised = true;
        _matchStatus.SetStartingRules();
        _matchTimeText.text = GameplayManager.Instance.GetPrettyMatchTime();
        _loaded = true;
        Debug.Log("GameplayUI Loaded");
    }

    private void EndGameCountdown()
    {
        if( _initialised && GameplayManager.Instance.HasGameStarted)
        {
            // The countdown shows in the last six seconds; before that its container is hidden.
            if( GameplayManager.Instance.GetMatchTime() <= 6.0f )
            {
                _endGameCountdownContainer.SetActive(true);
                if(!endGameCountdownDialTweening)
                {                                                                                                       
                    Vector3 tweenTo = Vector3.zero;
                    // −2160 degrees is six full turns, made over five seconds.
                    tweenTo.z = -2160.0f;
                    endGameCountdownDialTweening = true;
                    LeanTween.rotateLocal(_endGameCountdownDial.gameObject, tweenTo, 5.0f);
                }

                float matchTime = GameplayManager.Instance.GetMatchTime();
                // Worked example: matchTime 4.5 truncates to 4, so index 3 is shown and index 4 is
                // hidden. Times up to 6 reach index 5, so the array needs at least six entries.
                if(matchTime - 1.0f > 0.0f )
                {
                    GameObject endGameCountdownNumber = _endGameCountdownNumbers[(int)matchTime-1];
                    endGameCountdownNumber.SetActive(true);
                }
                if( matchTime < _endGameCountdownNumbers.Length)
                {
                    GameObject endGameCountdownNumber = _endGameCountdownNumbers[(int)matchTime];
                    endGameCountdownNumber.SetActive(false);
                }
            }
            else
            {
                _endGameCountdownContainer.SetActive(false);
            }
        }
    }

    void Update()
    {
        if( _initialised && GameplayManager.Instance.HasGameStarted)
        {
            EndGameCountdown();
            _matchTimeText.text = GameplayManager.Instance.GetPrettyMatchTime();
            // The rotor sweeps from −90° at the start to 90° at the end. For example, 150 s left
            // of 300 gives t = 0.5 and an angle of 0°.
            float rotorZ = Mathf.Lerp(-90f, 90f, 1f - (GameplayManager.Instance.GetMatchTime() / GameplayManager.Instance.Settings.MatchTime));
            _matchTimeRotor.eulerAngles = new Vector3(0, 0, rotorZ);  
        }

        if (_initialised)
        {
            foreach (Player player in PlayerManager.Instance.Players)
            {
                // Any player's Pause button, or Escape, opens the pause dialog. The break stops
                // the loop, so one frame opens it at most once.
                if (InputManager.Instance.GetButtonDown("Pause", player.DeviceNumber) || Input.GetKeyDown(KeyCode.Escape))
                {
                    PauseGame();
                    break;
                }

                // Remote players' Back and Select presses are ignored here.
                if (player.InputType != InputType.Remote)
                {

                    if (InputManager.Instance.GetButtonDown("Back", player.DeviceNumber)
                       || InputManager.Instance.GetButtonDown("Select", player.DeviceNumber))
                    {
                        foreach (PlayerIndicator playerIndicator in _playerIndicators)
                        {
                            // Every indicator flips visibility. An indicator that has just been
                            // shown for a respawning character keeps its renderers disabled, so it
                            // stays invisible. This expects each indicator's direct parent to
                            // carry the PlayerCharacter.
                            playerIndicator.gameObject.SetActive(!playerIndicator.gameObject.activeSelf);

                            if (playerIndicator.transform.parent.GetComponent<PlayerCharacter>().InRespawn && playerIndicator.gameObject.activeSelf)
                            {
                                foreach (Renderer rend in playerIndicator.GetComponentsInChildren<Renderer>())
                                {
                                    rend.enabled = false;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public void PauseGame()
    {
        if (_pauseEnabled)
        {
            // While paused, the UI camera draws only the Pause layer. ResumeGame restores the GUI
            // layer too.
            _uiCamera.cullingMask = 1 << LayerMask.NameToLayer("Pause");
            PauseGameDialog dialog = PauseGameDialog.ShowDialog();
            if (dialog != null)
            {
                // The game pauses only if a dialog actually opened, and cancelling that dialog
                // calls ResumeGame.
                dialog.CancelInputEvent += ResumeGame;
                GameplayManager.Instance.Pause();
            }
        }
    }

    public void pointValueChanged(int PointValue)
    {
        _matchStatus.SetPointValue(PointValue);
    }

    /// <summary>
    /// Setups the player user interfaces.
    /// </summary>
    public void SetupPlayerUI(PlayerCharacter playerCharacter)
    {
        // Player numbers start at 1, so player 1 uses display 0.
        int index = playerCharacter.Player.Number-1;
        // Assigning the character runs the display's initialise before the display is activated.
        _characterDisplays[index].PlayerCharacter = playerCharacter;
        _characterDisplays[index].gameObject.SetActive(true);
    }
    /// <summary>
    /// Setups the player uis.
    /// </summary>
    void setupPlayerUIs()
    {
        SetGameStarted(false);
    }
    /// <summary>
    /// Displays the game type description.
    /// </summary>
    public void DisplayGameTypeDescription(RuleDefinition ruleDef)
    {
        _gameTypeIconRendererLeft.sprite = SpriteManager.Instance.GetSprite(ruleDef.IconHandle);
        _gameTypeIconRendererRight.sprite = SpriteManager.Instance.GetSprite(ruleDef.IconHandle);


        string descriptionText =  Localisation.LocalisedText(ruleDef.Description);
        _gameTypeDescriptionText.text = descriptionText;
        _gameTypeDescription.gameObject.SetActive(true);
        // The bar width and icon spacing are both derived from the character count of the
        // localised text.
        ChangeBackgroundBarSize(descriptionText);
        positionGameTypeIcon(descriptionText);

        TweenGameDescriptionScaleUp();
    }

    void TweenGameDescriptionScaleUp()
    {
        Vector3 scaleBy = _gameTypeDescription.transform.localScale;
        scaleBy.x += 0.25f;
        scaleBy.y += 0.25f;
        // The description grows by 0.25 in x and y over 0.25 s. When that finishes, the shrink
        // step reads the enlarged scale and removes the same 0.25 after a 0.1 s delay, returning
        // to the starting size.
        LeanTween.scale(_gameTypeDescription.gameObject,  scaleBy, 0.25f )
            .setOnComplete(TweenGameDescriptionScaleDown);
    }

    void TweenGameDescriptionScaleDown()
    {
        Vector3 scaleBy = _gameTypeDescription.transform.localScale;
        scaleBy.x -= 0.25f;
        scaleBy.y -= 0.25f;
        LeanTween.scale(_gameTypeDescription.gameObject,  scaleBy, 0.25f).delay = 0.1f;
    }

    void ChangeBackgroundBarSize( string desc )
    {
        if(desc != null && desc.Length > 0)
        {
            Vector3 BGScale = _gameTypeDescriptionBackgroundBar.transform.localScale;
            // This is integer division before negation. For example, 30 characters give 30 / 4 =
            // 7, stored as −7, and fewer than 4 characters give 0.
            BGScale.x = desc.Length/4*-1;
            _gameTypeDescriptionBackgroundBar.transform.localScale = BGScale;
        }
    }

    void positionGameTypeIcon( string desc)
    {
        if(desc != null && desc.Length > 0)
        {
            Vector3 leftIconPos =  _gameTypeIconRendererLeft.transform.localPosition;
            // The icons sit mirrored about the centre. For example, 30 characters place them at
            // about −10.17 and +10.17.
            _gameTypeIconRendererLeft.transform.localPosition = new Vector3(desc.Length/2.95f*-1f,leftIconPos.y,leftIconPos.z);
            Vector3 rightIconPos =  _gameTypeIconRendererRight.transform.localPosition;
            _gameTypeIconRendererRight.transform.localPosition = new Vector3(desc.Length/2.95f,rightIconPos.y,rightIconPos.z);
        }
    }

    public void GameTypeRuleIconStartingTween()
    {
        _matchStatus.GetGameTypeIcon().gameObject.SetActive(false);
        StartCoroutine( _matchStatus.GameTypeRuleIconStartingPosition() );
    }

    public void StartSwitchGameTypeAnim(string gameTypeHandle)
    {
        StartCoroutine(_matchStatus.SwitchGameTypes(gameTypeHandle));
    }

    public void EndModeLock()
    {
        _matchStatus.EndModeLock();
    }

    public void StartDiscardRulesAnim(float animTime)
    {
        _ruleChanges.Reset();
    }

    public void StartPlayRuleAnim(PlayerCharacter playerCharacter, BaseRuleChange ruleChange, float animTime)
    {
        Transform rulePoint = null;
        for(int i=0; i<_characterDisplays.Length; i++)
        {
            if (_characterDisplays[i].PlayerCharacter == playerCharacter)
            {
                rulePoint = _characterDisplays[i].RuleCardTransform;
                // The card flies from the player's centre rule icon. If no display holds this
                // character, no animation plays.
                _ruleChanges.PlayRuleChangeAnim(ruleChange, rulePoint, _defaultColour, animTime);
                break;
            }
        }

    }

    public void StartOverruledAnim(PlayerCharacter playerCharacter, Veto veto, float animTime)
    {
        Transform rulePoint = null;
        for(int i=0; i<_characterDisplays.Length; i++)
        {
            if (_characterDisplays[i].PlayerCharacter == playerCharacter)
            {
                rulePoint = _characterDisplays[i].RuleCardTransform;
                // An overrule animates in the overruling player's colour, while a played rule uses
                // _defaultColour.
                _ruleChanges.PlayOverruledAnim(veto, rulePoint, playerCharacter.Player.CharacterDefinition.Colour, animTime);
                break;
            }
        }
    }

    public void StartApplyRuleAnim(float animTime)
    {
        _ruleChanges.ApplyRuleAnim(_matchStatus, animTime);
    }

    public void StartApplyRuleAnim(float animTime, CountdownTimer timer)
    {
        _ruleChanges.ApplyRuleAnim(_matchStatus, animTime, timer);
    }

    public Bounds GetSpriteBounds(SpriteRenderer[] sprites)
    {
        // The array must hold at least one renderer. The box starts from the first one and grows
        // to enclose each other renderer's corners.
        Bounds bounds = sprites[0].bounds;
        for(int i=1;i<sprites.Length;i++)
        {
            bounds.Encapsulate(sprites[i].bounds.min);
            bounds.Encapsulate(sprites[i].bounds.max);
        }
        return bounds;
    }

    public void SetGameStarted(bool hasStarted)
    {
        // Displays are addressed by position up to the number of characters, so there must be at
        // least as many displays as characters.
        for(int i=0; i<GameplayManager.Instance.PlayerCharacters.Length; i++)
        {
            _characterDisplays[i].SetGameStarted(hasStarted);
        }
    }

    public void ResumeGame()
    {
        _uiCamera.cullingMask = 1 << LayerMask.NameToLayer("Pause") | 1 << LayerMask.NameToLayer("GUI");
    }

    public void PlayerDisconnected(PlayerCharacter playerCharacter)
    {
        for(int i=0; i<_characterDisplays.Length; i++)
        {
            if (_characterDisplays[i].PlayerCharacter == playerCharacter)
            {
                _characterDisplays[i].PlayerDisconnected();
                break;
            }
        }
    }

    public void ServerHasLeft()
    {
        // The panel is activated before ServerLost so that the spinner's container is active in
        // the hierarchy. HostMitigationComplete hides the panel again.
        _hostMitigationUI.gameObject.SetActive(true);
        _hostMitigationUI.ServerLost();
    }
    public void NewServerFound()
    {
        _hostMitigationUI.ServerFound();
    }

    public void HostMitigationComplete()
    {
        _hostMitigationUI.gameObject.SetActive(false);
    }

}

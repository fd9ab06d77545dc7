/*
 * Drives one player's on-screen panel every frame from a PlayerCharacter and the GameplayManager
 * singleton: health, ranged charge, score, respawn countdown, headhunter trophies, the veto prompt
 * and a carousel of up to three rule cards. Assigning PlayerCharacter runs initialise, which
 * colours the panel, sets the input icons and avatar and subscribes to the character's cycle
 * events. Update does nothing until a character is assigned. Score pulses and trophy pops come
 * from comparing current values with what the panel last showed, which is kept in the score text
 * itself and in _previousHeadCount.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Ralritor;
using Overrule.GameTypes;

public class CharacterDisplay : MonoBehaviour {

    [SerializeField]
    TextMesh _nameTextMesh;
    [SerializeField]
    TextMesh _scoreTextMesh;

    [SerializeField]
    SpriteRenderer _avatarRenderer;

    [SerializeField]
    UISpriteBar _healthBar;

    [SerializeField]
    UISpriteSliced _healthBarSliced;

    [SerializeField]
    SpriteRenderer[] _colouredSprites;

    [SerializeField]
    Ralritor.InputIcon _previousCardIcon;
    [SerializeField]
    Ralritor.InputIcon _nextCardIcon;
    [SerializeField]
    Ralritor.InputIcon _playCardIcon;
    [SerializeField]
    Ralritor.InputIcon _overruleIcon;

    [SerializeField]
    TextMesh _selectedRuleText;
    [SerializeField]
    GameObject _selectedRuleTextBackgroundBar;

    [SerializeField]
    UISpriteBar _rangedChargeBar;

    [SerializeField]
    Transform _overrulePrompt;

    [SerializeField]
    Transform _itemDisplay;

    [SerializeField]
    RuleIcon _previousRuleIcon;
    [SerializeField]
    RuleIcon _selectedRuleIcon;
    [SerializeField]
    RuleIcon _nextRuleIcon;

    [SerializeField]
    TextMesh _respawnTextMesh;

    [SerializeField]
    UISpriteSliced _rangedBar;
    [SerializeField]
    SpriteRenderer _rangedReadyGlow;
    [SerializeField]
    SpriteRenderer _rangedReadyIcon;

    [SerializeField]
    SpriteRenderer[] _headhunterIcons;

    [SerializeField]
    SpriteRenderer _kingOfTheHillCrown;

    [SerializeField]
    GameObject _disconnectedText;

    [SerializeField]
    private PlayerCharacter _playerCharacter;
    public PlayerCharacter PlayerCharacter
    {
        get
        {
            return _playerCharacter;
        }
        set
        {
            // Setting the character wires this display to it: colours, input icons, avatar and
            // event handlers are all applied here.
            // The previous character's cycle handlers are removed first, so each cycle tween runs
            // once and only for the current character.
            if (_playerCharacter != null)
            {
                _playerCharacter.OnCycleNextRule -= PlayerCharacter_OnCycleNextRule;
                _playerCharacter.OnCyclePreviousRule -= PlayerCharacter_OnCyclePreviousRule;
            }
            _playerCharacter = value;
            initialise();
        } 
    }

    public Transform RuleCardTransform
    {
        get{ return _selectedRuleIcon.transform;}
    }

    /// <summary>
    /// Rest scale of the card-cycle buttons, read from the previous-card icon in Awake. Both cycle
    /// tweens grow from it and return to it, so the two arrow icons are expected to share one
    /// scale.
    /// </summary>
    private Vector3 _buttonScale;

    private bool _wasCooldownOn;
    /// <summary>
    /// Phase in radians of the ready-glow sine wave. It advances only while the glow shows and is
    /// never reset, so a later pulse resumes at whatever phase the last one reached.
    /// </summary>
    private float _flashTime;
    /// <summary>
    /// Trophy count from the last headhunter update. Only the icon at this index pops when the
    /// count grows.
    /// </summary>
    private int _previousHeadCount;
    /// <summary>
    /// Score pulse state: _scoreChanged requests a pulse, _scalingText marks one in progress, and
    /// _timeToScaleFor counts down the seconds held at _scaleSize before shrinking back. Each grow
    /// or shrink tween takes _timeToMaxScale seconds.
    /// </summary>
    private bool _scoreChanged;
    private bool _scalingText = false;
    private float _scaleSize = 1.25f;
    private float _timeToScaleFor = 2.0f;
    private float _timeToMaxScale = 0.25f;


    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake()
    {
        // The cached scale must be read before any cycle tween runs. Trophies and the crown start
        // hidden, and this class never turns the crown on.
        _buttonScale = _previousCardIcon.transform.localScale;
        for(int i=0; i<_headhunterIcons.Length; i++)
        {
            _headhunterIcons[i].gameObject.SetActive(false);
        }
        _kingOfTheHillCrown.gameObject.SetActive(false);
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    void Update()
    {
        if(_playerCharacter != null)
        {
            // A disconnected player's bar stays empty.
            if (!_disconnectedText.activeSelf)
            {
                updateHealthBar();
            }
            updateRangedBar();
            updateScoreText();
            updateHeadhunterIcons();

            if(_scoreChanged){
                scaleScore();

            }

            if(PlayerCharacter.InRespawn)
            {
                // Worked example: RespawnTime 5 and TimeInRespawn 3.2 give CeilToInt(1.8) = 2. The
                // number hides at 0 or below, but the avatar stays grey until InRespawn clears.
                int countdown = Mathf.CeilToInt(GameplayManager.Instance.RespawnTime - PlayerCharacter.TimeInRespawn);
                
                _respawnTextMesh.gameObject.SetActive(countdown > 0);

                _avatarRenderer.color = Color.grey;
                _respawnTextMesh.text = countdown.ToString();
            }
            else
            {
                _respawnTextMesh.gameObject.SetActive(false);
                _avatarRenderer.color = Color.white;
            }

            // The prompt shows only while a veto window is open, the player holds a veto card, and
            // the player did not make the rule change being vetoed. The two lines below are
            // complements, so exactly one of the item display and the overrule prompt is active
            // each frame; a player without health keeps the item display.
            bool drawVetoPrompt = GameplayManager.Instance.IsOpenForVeto && PlayerCharacter.HasVetoCard() && PlayerCharacter != GameplayManager.Instance.LastRuleChangeBy;
            _itemDisplay.gameObject.SetActive(!drawVetoPrompt || (drawVetoPrompt && !PlayerCharacter.HasHealth));
            _overrulePrompt.gameObject.SetActive(drawVetoPrompt && PlayerCharacter.HasHealth);

            HorribleUpdateTint();

            // The play icon appears only when items are off cooldown, the player holds a card, and
            // the selected card is not in the Overrule category.
            _playCardIcon.gameObject.SetActive(!GameplayManager.Instance.IsItemCooldown && PlayerCharacter.RuleChangeCount > 0 && PlayerCharacter.SelectedRuleChange.RuleType != RuleCatagory.Overrule);

            // updateSelectedRuleIcon sets the centre card, and updateRuleIcons then sets all three
            // slots again from the card count.
            updateSelectedRuleIcon();
            updateRuleIcons();

            // With fewer than two cards, cycling has nothing to move to, so both arrows are drawn
            // at half alpha.
            _previousCardIcon.SetColour(PlayerCharacter.RuleChangeCount < 2 ? new Color(1f, 1f, 1f, .5f) : Color.white);
            _nextCardIcon.SetColour(PlayerCharacter.RuleChangeCount < 2 ? new Color(1f, 1f, 1f, .5f) : Color.white);
        }
    }

    /// <summary>
    /// Initialise this instance.
    /// </summary>
    void initialise ()
    {
        // This expects _playerCharacter to be set, with a Player and a CharacterDefinition; the
        // setter calls it straight after assignment.
        Player player = PlayerCharacter.Player;
        Color playerColour = player.CharacterDefinition.Colour;

        InputType inputType = PlayerManager.Instance.GetPlayerInputType(player);

        _playCardIcon.InputType = inputType;
        _nextCardIcon.InputType = inputType;
        _previousCardIcon.InputType = inputType;
        _overruleIcon.InputType = inputType;

        // Colour some of the sprites
        foreach(SpriteRenderer sprite in _colouredSprites)
        {
            sprite.color = playerColour;
        }
        
        // Set the player name
        _nameTextMesh.text = string.Format("P{0}", PlayerCharacter.Player.Number);
        _nameTextMesh.color = playerColour;
        _scoreTextMesh.color = playerColour;
        
         

        // Listen to character events
        PlayerCharacter.OnCycleNextRule += PlayerCharacter_OnCycleNextRule;
        PlayerCharacter.OnCyclePreviousRule += PlayerCharacter_OnCyclePreviousRule;

        // Get the avatar
        _avatarRenderer.sprite = SpriteManager.Instance.GetSprite(string.Format("{0}_Avatar", PlayerCharacter.Player.CharacterDefinition.Handle));

        // updateScoreText parses the current score text as an int, so the score mesh must start
        // with an integer string. A positive score above that starting number triggers a pulse on
        // the first frame.
        updateScoreText();

        // The bar starts full. Reposition keeps the sliced sprite in step with the new Progress,
        // as updateHealthBar does.
        _healthBar.Progress = 1f;
        _healthBarSliced.Reposition();
    }
    public void PlayerDisconnected()
    {
        // Emptying the bar marks the player as gone; Update leaves it empty while the
        // disconnected text shows.
        _healthBar.Progress = 0f;
        _disconnectedText.SetActive(true);
    }

    /// <summary>
    /// Raises the cycle previous rule event.
    /// </summary>
    void PlayerCharacter_OnCyclePreviousRule ()
    {
        // The button grows to 110% of its rest scale over 0.2 s, then a second tween, delayed 0.2
        // s, shrinks it back over 0.3 s, so one bump lasts 0.5 s.
        LeanTween.scale(_previousCardIcon.gameObject, _buttonScale*1.1f, 0.2f);
        LeanTween.scale(_previousCardIcon.gameObject, _buttonScale, 0.3f).delay = 0.2f;
    }

    /// <summary>
    /// Raises the cycle next rule event.
    /// </summary>
    void PlayerCharacter_OnCycleNextRule ()
    {
        LeanTween.scale(_nextCardIcon.gameObject, _buttonScale*1.1f, 0.2f);
        LeanTween.scale(_nextCardIcon.gameObject, _buttonScale, 0.3f).delay = 0.2f;
    }

    /// <summary>
    /// Horribles the update tint.
    /// </summary>
    void HorribleUpdateTint ()
    {
        if (_wasCooldownOn != GameplayManager.Instance.IsItemCooldown)
        {
        }
        _wasCooldownOn = GameplayManager.Instance.IsItemCooldown;
    }

    /// <summary>
    /// Sets the game started.
    /// </summary>
    /// <param name="hasStarted">If set to <c>true</c> has started.</param>
    public void SetGameStarted(bool hasStarted)
    {
    }

    void updateHeadhunterIcons ()
    {
        // Trophy icons appear only in the HeadHunter game type. The count comes from
        // GetScalpNumber for this character.
        if(GameplayManager.Instance.CurrentGameType != null && GameplayManager.Instance.CurrentGameType is HeadHunter)
        {
            HeadHunter gameType = GameplayManager.Instance.CurrentGameType as HeadHunter;
            int headCount = gameType.GetScalpNumber(PlayerCharacter);

            for(int i=0; i<_headhunterIcons.Length; i++){
                // Worked example: going from 2 to 3 trophies pops index 2. A jump from 2 to 4 pops
                // only index 2, and index 3 just appears. When the count drops, icons hide without
                // popping.
                if(i < headCount && i == _previousHeadCount) 
                {
                    PopHeadhunterIcon (_headhunterIcons[i]);
                }
                _headhunterIcons[i].gameObject.SetActive(i < headCount);
            }

            _previousHeadCount = headCount;

        }
        else
        {
            // In other game types every trophy is hidden, and _previousHeadCount keeps its last
            // value.
            for(int i=0; i<_headhunterIcons.Length; i++){
                _headhunterIcons[i].gameObject.SetActive(false);
            }
        }
    }

    void updateRuleIcons()
    {
        // have no card, don't display
        // have one card, reset and display icon for current card
        // have two card, don't reset and display current card and next card
        // have more than two card, display previous, current and next.

        switch(PlayerCharacter.RuleChangeCount)
        {
        default: // 3+ cards
            int selectedIndex = PlayerCharacter.SelectedRuleIndex;
            // Neighbours wrap round, e.g. with 4 cards and index 3 the next is 0 and the one before is 2.
            int nextIndex = selectedIndex+1 >= PlayerCharacter.RuleChangeCount ? 0 : selectedIndex+1;
            int previousIndex = selectedIndex-1 < 0 ? PlayerCharacter.RuleChangeCount - 1 : selectedIndex-1;
            
            _previousRuleIcon.RuleChange = PlayerCharacter.RuleChangeAtIndex(previousIndex);
            _selectedRuleIcon.RuleChange = PlayerCharacter.RuleChangeAtIndex(selectedIndex);
            _nextRuleIcon.RuleChange = PlayerCharacter.RuleChangeAtIndex(nextIndex);
            break;

        case 0:
            _previousRuleIcon.RuleChange = null;
            _selectedRuleIcon.RuleChange = null;
            _nextRuleIcon.RuleChange = null;
            break;

        case 1:
            _previousRuleIcon.RuleChange = null;
            _selectedRuleIcon.RuleChange = PlayerCharacter.SelectedRuleChange;
            _nextRuleIcon.RuleChange = null;
            break;

        case 2:
            // With two cards, the unselected one goes in the previous slot and the next slot stays
            // empty. For example, with index 1 selected, card 0 shows as previous.
            if(PlayerCharacter.SelectedRuleIndex == 0)
            {
                _previousRuleIcon.RuleChange = PlayerCharacter.RuleChangeAtIndex(1);
                _selectedRuleIcon.RuleChange = PlayerCharacter.RuleChangeAtIndex(0);
            }
            else
            {
                _previousRuleIcon.RuleChange = PlayerCharacter.RuleChangeAtIndex(0);
                _selectedRuleIcon.RuleChange = PlayerCharacter.RuleChangeAtIndex(1);
            }
            _nextRuleIcon.RuleChange = null;
            break;
        }
        // The label shows the localised name of whatever card ended up in the centre slot. Its
        // background bar is hidden when the label is empty and resized to the text otherwise.
        _selectedRuleText.text = _selectedRuleIcon.RuleChange == null ? string.Empty : Localisation.LocalisedText(_selectedRuleIcon.RuleChange.Name);
        if(_selectedRuleText.text == string.Empty)
        {
            _selectedRuleTextBackgroundBar.gameObject.SetActive(false);
        }
        else
        {
            _selectedRuleTextBackgroundBar.gameObject.SetActive(true);
            resizeBackgroundBar(_selectedRuleText.text);
        }
    }

    void resizeBackgroundBar (string desc)
    {
        if(desc != null && desc.Length > 0)
        {
            Vector3 BGScale = _selectedRuleTextBackgroundBar.transform.localScale;
            // The width is proportional to the character count and negative. For example, 16
            // characters give 16 / 8.02 ≈ 1.995, stored as −1.995.
            BGScale.x = desc.Length/8.02f * -1.0f;
            _selectedRuleTextBackgroundBar.transform.localScale = BGScale;
        }
    }

    void updateSelectedRuleIcon()
    {
        _selectedRuleIcon.RuleChange = PlayerCharacter.SelectedRuleChange;
    }

    /// <summary>
    /// Updates the health bar.
    /// </summary>
    void updateHealthBar ()
    {
        // The fill is the share of maximum health; for example, 30 health with a maximum of 100
        // gives 0.3.
        _healthBar.Progress = _playerCharacter.Health / GameplayManager.Instance.Settings.MaxPlayerHealth;
        _healthBarSliced.Reposition();
    }

    /// <summary>
    /// Updates the ranged bar.
    /// </summary>
    void updateRangedBar ()
    {
        float progress = PlayerCharacter.CharacterCombat.ChargeProgress;
        _rangedChargeBar.Progress = progress;
        // The bar tint fades from black at no charge to white at full charge; at 0.5 charge it is
        // mid grey.
        _rangedBar.SetTint(Color.Lerp(Color.black, Color.white, progress));
        _rangedBar.Reposition();

        // The glow flashes only when charge is exactly 1 and ranged attacks are enabled.
        bool drawFlash = progress == 1f && GameplayManager.Instance.IsRangedEnabled;

        if(drawFlash){
            // The phase advances 10 radians per second, so one sine cycle takes about 0.63 s.
            // Color.Lerp clamps its t, so the glow stays fully transparent during the negative
            // half of each cycle.
            _flashTime += Time.deltaTime*10f;
            float lerpVal = Mathf.Sin(_flashTime);
            _rangedReadyGlow.color = Color.Lerp(new Color(1f,1f,1f,0f), Color.white, lerpVal);
        }
        _rangedReadyGlow.gameObject.SetActive(drawFlash);

        // The ready icon takes the player's colour only while the glow flashes; otherwise it is
        // grey.
        _rangedReadyIcon.color = drawFlash ? PlayerCharacter.Player.CharacterDefinition.Colour : Color.grey;
    }

    IEnumerator WaitForRealTimeSeconds(float duration)
    {
        float started = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < started + duration)
        {
            yield return 0;
        }
    }

    void PopHeadhunterIcon(SpriteRenderer icon)
    {
        // The pop starts at 0.1 scale, overshoots to 1 over 0.5 s, then settles at 0.3 over 0.2 s
        // after a 0.5 s delay. Settled trophies therefore rest at 0.3 scale.
        icon.transform.localScale = new Vector3(0.1f, 0.1f, 1.0f);
        LeanTween.scale(icon.gameObject, Vector3.one, 0.5f);
        LeanTween.scale(icon.gameObject, new Vector3(0.3f, 0.3f, 1.0f), 0.2f).delay = 0.5f;
    }

    void scaleScore()
    {
        // On the first frame of a pulse, the score grows to 1.25 in x and y over 0.25 s. On later
        // frames, the hold timer counts down.
        if(!_scalingText)
        {
            _scalingText = true;
            Vector3 scaler = _scoreTextMesh.transform.localScale;
            scaler.x = _scaleSize;
            scaler.y = _scaleSize;
            LeanTween.scale(_scoreTextMesh.gameObject, scaler, _timeToMaxScale);
        }
        else
        {
            // updateScoreText runs before this each frame and resets the timer to 2 s on any
            // further rise, so repeated scoring keeps the score enlarged.
            _timeToScaleFor -= Time.deltaTime;
            if(_timeToScaleFor <= 0.0f)
            {
                Vector3 scaler = _scoreTextMesh.transform.localScale;
                scaler.x = 1f;
                scaler.y = 1f;
                LeanTween.scale(_scoreTextMesh.gameObject, scaler, _timeToMaxScale);
                _scalingText = false;
                // Clearing both flags lets the next score rise start a fresh grow tween.
                _scoreChanged = false;
            }
        }   
    }

    void updateScoreText ()
    {
        float playerCharacterScore = PlayerCharacter.Player.Score;
        // The previous score is read back from the displayed text rather than stored separately.
        float ScoreTextMeshScore = int.Parse(_scoreTextMesh.text);
        // Only a rise to a positive score pulses. A drop, an unchanged score or a score of zero
        // just rewrites the text.
        if(playerCharacterScore > 0  && ScoreTextMeshScore < playerCharacterScore)
        {
            _scoreChanged = true;
            _timeToScaleFor = 2.0f;
        }
        _scoreTextMesh.text = playerCharacterScore.ToString(); 
    }


}

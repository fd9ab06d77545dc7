/*
 * Drives one player's character: reads input, tracks health, death and respawn, and holds a list
 * of rule-change cards with a selected index. Awake caches components, Start sets defaults with
 * the game paused, and Update handles movement input and then item input each frame until
 * StartMatch unpauses. Damage lowers health, and reaching zero runs a death coroutine that hides
 * the character and moves it to a random spawn; SpawnPlayer shows it again and refills health
 * after the spawn animation. An optional status object changes melee, ranged, blocking, speed and
 * strength, and many members are virtual so a subclass can share changes over a network.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Ralritor;

public class PlayerCharacter : MonoBehaviour
{
	/// <summary>
	/// Player record for this character, holding at least its input device number, score and
	/// character definition.
	/// </summary>
	public Player Player;

    public delegate void OnDamageHandler( PlayerCharacter dmgDealer, PlayerCharacter dmgReceiver, float damageAmount, DamageTypes damageType );
    public delegate void OnCycleNextRuleHandler();
    public delegate void OnCyclePreviousRuleHandler();
    public delegate void OnAwardedPointsHandler( PlayerCharacter playerCharacter, int valueAwarded, int postAwardTotalScore );

    public event OnDamageHandler OnDamage;
    public event OnCycleNextRuleHandler OnCycleNextRule;
    public event OnCyclePreviousRuleHandler OnCyclePreviousRule;
    public event OnAwardedPointsHandler OnAwardedPoints;

	protected float _health;
	private bool _inRespawn;
	private float _timeInRespawn;

	/// <summary>
	/// Visual model of the character; Animator and the mesh and bone transforms are read through it
	/// and return null while it is unset.
	/// </summary>
	private CharacterAvatar _avatar;
    /// <summary>
    /// Filled by the Avatar setter; ChangeOutline iterates it, so an avatar must be assigned before
    /// outlines are changed.
    /// </summary>
    protected ModelOutline[] _modelOutlines;
    protected CharacterMovement _characterMovement;
    private CharacterCombat _characterCombat;

	/// <summary>
	/// Starts true in setupCharacter; while true, movement input is ignored and only the veto
	/// window accepts item input.
	/// </summary>
	protected bool _gamePaused;
    protected bool _playerMovementEnabled;

    /// <summary>
    /// Optional modifier from the gameplay manager; null means no extra limits and neutral
    /// multipliers.
    /// </summary>
    private BasePlayerStatus _status;

	/// <summary>
	/// Index into _ruleChanges of the card that UseItem would play; the removal methods clamp it
	/// back into range.
	/// </summary>
	private int _selectedRuleIndex;
	private List<BaseRuleChange> _ruleChanges = new List<BaseRuleChange>();

	public CharacterAvatar Avatar
	{
		get{
			return _avatar;
		}
        set{
            _avatar = value;
            _modelOutlines = value.gameObject.GetComponentsInChildren<ModelOutline>();
        }
	}

	public Animator Animator
	{
		get{
			return ( Avatar ? _avatar.Animator : null);
		}
	}

	public float Health
	{
		get{
			return _health;
		}
	}

	public bool HasHealth
    {
        get
        {
            return _health > 0;
        }
    }

	public bool InRespawn
	{
		get{
			return _inRespawn;
		}
	}

	public float TimeInRespawn
	{
		get{
			return _timeInRespawn;
		}
		set{
			_timeInRespawn = value;
		}
	}

	public Transform CharacterMesh
	{
		get{
			return ( Avatar ? Avatar.Mesh : null );
		}
	}

    public Transform HandTransform
    {
        get
        {
            return (Avatar ? Avatar.HandTransform : null);
        }
    }

    public Transform ChestTransform
    {
        get
        {
            return (Avatar ? Avatar.ChestTransform : null);
        }
    }

    public bool IsGrounded
    {
        get
        {
            return _characterMovement.IsGrounded;
        }
    }

    public CharacterMovement CharacterMovement
    {
        get
        {
            return _characterMovement;
        }
    }
    public CharacterCombat CharacterCombat
    {
        get
        {
            return _characterCombat;
        }
    }

    public bool CanMelee
    {
        get
        {
            // Melee needs both the global gameplay switch and, if a status is set, the status's
            // own switch.
            return ManualSingleton<GameplayManager>.Instance.IsMeleeEnabled && (_status == null || _status.IsMeleeEnabled);
        }
    }

    public bool CanShoot
    {
        get
        {
            return ManualSingleton<GameplayManager>.Instance.IsRangedEnabled && (_status == null || _status.IsRangedEnabled);
        }
    }
    public bool CanBeBlocked
    {
        get
        {
            return _status == null ? true : _status.CanBeBlocked;
        }
    }

    public float SpeedMultiplier
    {
        get
        {
            // Example: a combat multiplier of 0.5 with a status multiplier of 1.2 gives 0.6;
            // without a status only the combat multiplier applies.
            return _status == null ? _characterCombat.CombatSpeedMultiplier : _status.SpeedMultiplier * _characterCombat.CombatSpeedMultiplier;
        }
    }

    public float StrengthMultiplier
    {
        get
        {
            return _status == null ? 1 : _status.StrengthMultiplier;
        }
    }

	public List<BaseRuleChange> RuleChanges
	{
		get{
			return _ruleChanges;
		}
	}

	public int RuleChangeCount
	{
		get{
			return _ruleChanges.Count;
		}
	}

	public int SelectedRuleIndex
	{
		get{
			return _selectedRuleIndex;
		}
	}

	public BaseRuleChange SelectedRuleChange
	{
		get{
			return RuleChangeAtIndex( _selectedRuleIndex );
		}
	}

	public BaseRuleChange RuleChangeAtIndex( int index )
	{
		// Returns null for an index past the end or for an empty list, so SelectedRuleChange is
		// null when no cards are held.
		return ( ( index >= _ruleChanges.Count || _ruleChanges.Count == 0 ) ? null : _ruleChanges[ index ] );
	}

	private void Awake()
	{
        setComponents();
	}

	void Start()
	{
        setupCharacter();
	}

    protected virtual void setupCharacter()
    {
        _health = ManualSingleton<GameplayManager>.Instance.Settings.MaxPlayerHealth;
        _timeInRespawn = 0.0f;
        _inRespawn = false;
        _selectedRuleIndex = 0;

        _gamePaused = true;
        _playerMovementEnabled = true;
    }

    protected virtual void setComponents()
    {
        _characterMovement = GetComponent<CharacterMovement>();
        _characterCombat = GetComponent<CharacterCombat>();
    }

	void Update()
	{
		// Movement input runs before item input every frame.
		UpdateCharacterMovementInput();
        UpdateCharacterItemInput();
	}

    protected virtual void UpdateCharacterMovementInput()
    {
		// We won't take in any input if the game is paused
		if( !_gamePaused ){
			// We're not dead or in respawn
            if( HasHealth && !ManualSingleton<DialogManager>.Instance.PauseWhileActiveDialog)
            {
                if (_playerMovementEnabled)
                {
                    CharacterMovement.HorizontalMovement = InputManager.Instance.GetAxis("Horizontal", Player.DeviceNumber);
                    CharacterMovement.VerticalMovement = InputManager.Instance.GetAxis("Vertical", Player.DeviceNumber);
                    CharacterMovement.JumpPressed = InputManager.Instance.GetButtonDown("Jump", Player.DeviceNumber);
                    // JumpReleased is true on every frame the button is not held, not only on the
                    // release frame.
                    CharacterMovement.JumpReleased = !InputManager.Instance.GetButton("Jump", Player.DeviceNumber);
                }
				CharacterCombat.ParryButton(InputManager.Instance.GetAxis("Parry", Player.DeviceNumber));
                if(InputManager.Instance.GetButtonDown("Melee", Player.DeviceNumber))
                {
                    CharacterCombat.MeleeInputDown();
                    StatusMelee(true);
                }
                // Runs on every frame the melee button is not held, so the combat and status
                // release calls repeat while it stays up.
                if (!InputManager.Instance.GetButton("Melee", Player.DeviceNumber))
                {
                    CharacterCombat.MeleeInputUp();
                    StatusMelee(false);
                }
                if (InputManager.Instance.GetButtonDown("RangedAttack", Player.DeviceNumber))
                {
                    CharacterCombat.RangedInputPressed(true);
                    StatusRanged();
                }
            }
            else
            {
                // Without health or during a pausing dialog the axes are zeroed, but the movement
                // update below still runs with that zero input.
                CharacterMovement.HorizontalMovement = 0.0f;
                CharacterMovement.VerticalMovement = 0.0f;
            }

			// Call this to update the character's movement each (update) frame
			if( !_inRespawn ) { _characterMovement.UpdatePlayerMovement(); }
		}
    }

    protected virtual void UpdateCharacterItemInput()
    {
        if( !_gamePaused && HasHealth ){
            // Increment or decrement our selected item
            if( InputManager.Instance.GetButtonDown( "NextItem", this.Player.DeviceNumber ) ){
                SelectNextItem();
            }
            if( InputManager.Instance.GetButtonDown( "PreviousItem", this.Player.DeviceNumber ) ){
                SelectPreviousItem();
            }
            // Veto cards are skipped here and can only be played through UseVetoCard while the
            // game is paused.
            if( InputManager.Instance.GetButtonDown( "UseItem", this.Player.DeviceNumber ) && !(SelectedRuleChange is Veto)){
                UseSelectedItem();
            }
        } else if( _gamePaused && HasHealth && ManualSingleton<GameplayManager>.Instance // Manager reference 
                    && InputManager.Instance.GetButtonDown( "UseItem", this.Player.DeviceNumber )
                    && ManualSingleton<GameplayManager>.Instance.IsOpenForVeto ){
            // The veto window is open only while the game is paused and the gameplay manager
            // allows vetoes.
            UseVetoCard();
        }
    }

    protected virtual void UpdateCharacterMovement(){
    }

    public void ActionPaused( bool paused ){
        _gamePaused = paused;
    }

    /// <summary>
    /// Clears the axes and jump flag as well, so the character does not keep moving on input stored
    /// before the block.
    /// </summary>
    public void BlockPlayerMovement(bool block, bool throwObject = false)
    {
        _playerMovementEnabled = !block;
        CharacterMovement.HorizontalMovement = 0f;
        CharacterMovement.VerticalMovement = 0f; 
        CharacterMovement.JumpPressed = false;

        if (throwObject)
        {
            Debug.Log("rangestatus");
            this.StatusRanged();
        }
    }


    public virtual void ChangeOutline( Color colour, float width )
    {
        foreach(ModelOutline model in _modelOutlines)
        {
            model.OutlineColour = colour;
            model.OutlineWidth = width;
        }
    }

	public virtual void AwardScore( int score )
	{
        if (HasHealth)
        {
            // Points are added only while the character has health; listeners get the added amount
            // and the new total.
            Player.Score += score;
            if( OnAwardedPoints != null ){
                OnAwardedPoints( this, score, Player.Score );
            }
        }
	}

    public virtual void StartMatch()
    {
        _characterMovement.faceCharacterInHorVelDirection(1);   //face right when match starts
        _gamePaused = false;
    }

    public virtual void SpawnPlayer()
    {
        StartCoroutine(SpawnPlayerCoroutine());
    }

    /// <summary>
    /// Health stays at zero until the spawn animation finishes, so HasHealth blocks input during
    /// it. The coroutine waits first for the animator to enter a state tagged Spawn and then for it
    /// to leave.
    /// </summary>
    IEnumerator SpawnPlayerCoroutine()
    {
        ActivatePlayer();

        // Tints every particle system of the spawn effect with the character's colour.
        ManualSingleton<PrefabFactory>.Instance.SpawnLocal( "Spawn", this.transform.position, Quaternion.identity, delegate( GameObject go ){
            foreach(ParticleSystem p in go.GetComponentsInChildren<ParticleSystem>()){
                p.startColor = this.Player.CharacterDefinition.Colour;
            }
        });
        Animator.SetTrigger("Spawn");
    
        while(!Animator.GetCurrentAnimatorStateInfo(0).IsTag("Spawn"))
            yield return null;

        while(Animator.GetCurrentAnimatorStateInfo(0).IsTag("Spawn"))
            yield return null;

		_timeInRespawn = 0.0f;
		_health = ManualSingleton<GameplayManager>.Instance.Settings.MaxPlayerHealth;
    }

    private void ActivatePlayer()
    {
        _inRespawn = false;

        // CharacterController is enabled again here after DeactivatePlayer disabled it on death.
        GetComponent<CharacterController>().enabled = true;

        // Enable all renderers so all of our effects happen! Because hey, this game is all about them!
        foreach(Renderer rendererComp in GetComponentsInChildren<Renderer>(true)){
            rendererComp.enabled = true;
        }
    }

    protected void DeactivatePlayer()
    {
        // Marks the character as in respawn, which stops the movement update in
        // UpdateCharacterMovementInput.
        _inRespawn = true;

        GetComponent<CharacterController>().enabled = false;

        // Disable all renderers, hide meshes, show respawn FX
        foreach(Renderer rendererComp in GetComponentsInChildren<Renderer>(true)){
            rendererComp.enabled = false;
        }
    }

    public virtual void ReceiveDamage(PlayerCharacter attacker, float damage, DamageTypes damageType)
    {
        // Listeners are notified before health changes, even when the character is already at zero
        // health.
        if (OnDamage != null)
        {
            OnDamage(attacker, this, damage, damageType);
        }
		DeductHealth(damage);
    }
	
	private void DeductHealth(float damage)
    {
        // Damage only counts while health is above zero, so the kill runs once. Example: 30 health
        // and 45 damage clamp to 0 and start KillPlayer; later hits do nothing.
        if ( _health > 0 ){
            _health = Mathf.Max(Health - damage, 0);

            if( _health == 0 ){
                KillPlayer(); // Actually do something underneath this function call
            }
        }
	}
	
	protected virtual void KillPlayer(){
        StartCoroutine(KillPlayerCoroutine());
	}

    protected virtual IEnumerator KillPlayerCoroutine()
    {
        // Layer 2 weight is set to 0 while dying and restored to 1 after the Death animation ends.
        Animator.SetLayerWeight(2, 0.0f);
        CharacterMovement.HorizontalMovement = 0f;                
        Animator.SetTrigger("Death");

		while(!Animator.GetCurrentAnimatorStateInfo(0).IsTag("Death"))
			yield return 0;

		// Waits a further 0.2 s after the Death state is entered before checking for its end.
		yield return new WaitForSeconds(0.2f);

		while(Animator.GetCurrentAnimatorStateInfo(0).IsTag("Death"))
			yield return 0;
        Animator.SetLayerWeight(2, 1.0f);

        _characterMovement.ResetMovement();
        ManualSingleton<PrefabFactory>.Instance.Spawn("Death", transform.position );

		// Hides the character and disables its CharacterController before moving it to a random
		// spawn point.
		DeactivatePlayer();
		// Virtual, so a subclass override can change how this move is applied or shared.
		SetPlayerPosition(ManualSingleton<GameplayManager>.Instance.GetRandomPlayerSpawn().position);
	}

    public void ParentToPlayerCharacter( Transform trans ){
        // Reads the enabled flag of the first renderer found, so a newly attached object is hidden
        // while the character is hidden and shown otherwise.
        bool renderersEnabled = this.GetComponentInChildren<Renderer>().enabled;

        trans.parent = this.transform;
        
        foreach(Renderer rend in this.GetComponentsInChildren<Renderer>())
        {
            rend.enabled = renderersEnabled;
        }
    }

    public virtual void SetPlayerPosition (Vector3 pos)
    {
        this.transform.position = pos;
    }

    public void KillPlayerImmediate (){
        // Sets health to zero directly, so the death runs even though DeductHealth would ignore
        // further damage.
        _health = 0;
        KillPlayer();
    }

	public virtual void AddAndSelect( BaseRuleChange ruleChange )
	{
		_ruleChanges.Add( ruleChange );
	}

    public bool HasVetoCard()
    {
        return GetVetoIndex() >= 0;
    }

	protected virtual void SelectPreviousItem()
    {
		// Nothing happens with one card or none: no index change, event or sound. Moves the index
		// forward with wrap-around; with 3 cards, index 2 goes to 0.
		if( _ruleChanges.Count > 1 ){
			_selectedRuleIndex ++;
			if( _selectedRuleIndex >= _ruleChanges.Count ){
				_selectedRuleIndex = 0;
			}
            if (OnCycleNextRule != null)
            {
                OnCycleNextRule();
            }
            ManualSingleton<SoundManager>.Instance.Play("CardSwitch", SoundManager.Channel.FX);
		}
	}

	protected virtual void SelectNextItem()
	{
		if( _ruleChanges.Count > 1 ){
			// Moves the index back with wrap-around; with 3 cards, index 0 goes to 2.
			_selectedRuleIndex --;
			if( _selectedRuleIndex < 0 ){
				_selectedRuleIndex = Mathf.Max( 0, _ruleChanges.Count - 1 );
			}
            if (OnCyclePreviousRule != null)
            {
                OnCyclePreviousRule();
            }
            ManualSingleton<SoundManager>.Instance.Play("CardSwitch", SoundManager.Channel.FX);
        }
	}

	protected virtual bool UseSelectedItem()
	{
        // The gameplay manager decides whether the rule applies; the card is removed only when it
        // does.
        if ( (SelectedRuleChange != null) && ManualSingleton<GameplayManager>.Instance.ApplyRuleChange(this, SelectedRuleChange) )
        {
            RemoveUsedRule();
            return true;
		}
        return false;
	}

    protected void RemoveUsedRule()
    {
        if (_ruleChanges[_selectedRuleIndex] != null)
        {
            _ruleChanges.RemoveAt(_selectedRuleIndex);
            // Keeps the index on the card that slid into the removed slot, or steps back one at
            // the end. Example: 3 cards with index 2 leave 2 cards and index 1; an empty list
            // gives index 0.
            _selectedRuleIndex = (_selectedRuleIndex < _ruleChanges.Count ? _selectedRuleIndex : (_ruleChanges.Count == 0 ? 0 : _selectedRuleIndex - 1));
        }
        else
        {
            Debug.Log("rule at  " + _selectedRuleIndex + " not found");
        }
    }

    public void RemoveAllCards(){
        // Removes the selected card once per card held; the clamping moves the index down as the
        // list shrinks, ending with an empty list and index 0.
        int count = _ruleChanges.Count;
        for (int i = 0; i < count; ++i)
        {
            Debug.Log(count + Player.CharacterDefinition.Handle);
            _ruleChanges.RemoveAt(_selectedRuleIndex);
            _selectedRuleIndex = (_selectedRuleIndex < _ruleChanges.Count ? _selectedRuleIndex : (_ruleChanges.Count == 0 ? 0 : _selectedRuleIndex - 1));
        }
    }

    /// <summary>
    /// Appends the cards after the existing ones without changing the selected index.
    /// </summary>
    public void RecieveNewCards( List<BaseRuleChange> newList )
    {
        int newListCount = newList.Count;
        for( int i = 0; i < newListCount; ++i ){
            _ruleChanges.Add( newList[i] );
        }
    }

    protected virtual bool UseVetoCard(){
        // The player whose rule change is being voted on cannot veto it.
        if( ManualSingleton<GameplayManager>.Instance.LastRuleChangeBy != this )
        {
            int vetoIndex = GetVetoIndex();
            if (vetoIndex >= 0 && ManualSingleton<GameplayManager>.Instance.ApplyVeto(this, (_ruleChanges[vetoIndex] as Veto)))
            {
                _ruleChanges.RemoveAt(vetoIndex);
                // Shifts the selection down when the removed veto was before it, so the same card
                // stays selected. Example: [A, Veto, B] with B selected at 2 becomes [A, B] with B
                // at 1.
                if (vetoIndex < _selectedRuleIndex)
                    _selectedRuleIndex--;
                _selectedRuleIndex = (_selectedRuleIndex < _ruleChanges.Count ? _selectedRuleIndex : (_ruleChanges.Count == 0 ? 0 : _selectedRuleIndex - 1));
                return true;
            }
        }
        return false;
    }

    protected void RemoveVetoRule()
    {
        // Removes the first veto card without asking the gameplay manager, so the list is expected
        // to hold at least one Veto.
        int vetoIndex = GetVetoIndex();
        _ruleChanges.RemoveAt(vetoIndex);
        if (vetoIndex < _selectedRuleIndex)
            _selectedRuleIndex--;
        _selectedRuleIndex = (_selectedRuleIndex < _ruleChanges.Count ? _selectedRuleIndex : (_ruleChanges.Count == 0 ? 0 : _selectedRuleIndex - 1));
    }

    /// <summary>
    /// Index of the first Veto card, or -1 when none is held.
    /// </summary>
    protected int GetVetoIndex()
    {
        for (int i = 0; i < _ruleChanges.Count; i++)
        {
            if (_ruleChanges[i] is Veto)
            {
                return i;
            }
        }
        return -1;
    }

    public virtual void AddPlayerStatus(){
        // The status comes from the gameplay manager for the current game mode and replaces any
        // status already set.
        BasePlayerStatus status = ManualSingleton<GameplayManager>.Instance.GetModifiedPlayerStatusForCurrentGameMode();
        SetPlayerStatus(status);
    }

    protected void SetPlayerStatus(BasePlayerStatus status)
    {
        if (this._status != null)
        {
            // RemovePlayerStatus is virtual, so a subclass override also runs when a status is
            // replaced.
            RemovePlayerStatus();
        }
        this._status = status;
    }
	
	public virtual void RemovePlayerStatus(){
        this._status = null;
	}

    private void StatusMelee( bool isButtonDown )
    {
        if (_status != null)
        {
            // Forwards melee presses and releases to the status, if any; isButtonDown tells which
            // one this is.
            _status.Melee(this, isButtonDown);
        }
    }

    protected void StatusRanged()
    {
        if (_status != null)
        {
            _status.Ranged(this);
        }
    }
}

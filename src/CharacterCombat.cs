/*
 * Runs one character's melee, parry and ranged combat. Input methods start a melee charge or a
 * shot, and LateUpdate advances the combo, charge, parry-cooldown and ranged-recharge timers each
 * frame. When the melee button is released, a hold shorter than the heavy cutoff gives a light
 * combo hit and a longer hold gives a heavy hit; the attacker calls receiveMeleeAttack directly on
 * the nearest valid target's component. A light hit opens a window in which the defender's parry
 * press sets _parry, which the receiving coroutine turns into a stun on the attacker and a
 * counter-punch chance for the defender. _inMelee is shared by all these paths and blocks new
 * melee charges and shots.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class CharacterCombat : MonoBehaviour {
	
	protected PlayerCharacter _playerCharacter;


	
	/// <summary>
	/// Read once in Awake from the Config singleton; every melee timing, damage, knockback and
	/// range value in this class comes from here.
	/// </summary>
	private MeleeSettings _meleeSettings;
	
	/// <summary>
	/// Spawned charge-up effect; updateMeleeCharge starts the heavy wind-up only while this is
	/// null.
	/// </summary>
	private GameObject _chargeEffect;

	/// <summary>
	/// Set on each attack to the chosen target, and by counterMeleeActivated so doCounterMelee
	/// knows whom to hit.
	/// </summary>
	protected CharacterCombat _meleeTarget;

	/// <summary>
	/// True from charge start until meleeAttackOver sees the animator back in its neutral states,
	/// and during hit or parry stuns; blocks starting a melee charge and firing.
	/// </summary>
	protected bool _inMelee;

	private bool _chargingMelee;

	/// <summary>
	/// Seconds held since the charge began; compared with _heavyTimeCutoff to pick light or heavy,
	/// and with _maxHeavyTime to cap knockback.
	/// </summary>
	private float _meleeChargeTime;

	private float _comboChainTime = 1;

	/// <summary>
	/// Refilled to _comboChainTime on each landed hit; when it runs out, _comboNumber drops back to
	/// 1.
	/// </summary>
	private float _timeLeftInCombo;

	/// <summary>
	/// Cycles 1, 2, 3, 1 on landed hits; selects the LightMelee trigger and makes the third hit
	/// land as heavy on the receiver.
	/// </summary>
	private int _comboNumber = 1;


	protected bool _isRangedCharged;
	/// <summary>
	/// Counts up while recharging; ChargeProgress divides it by the GameplayManager cooldown.
	/// </summary>
	protected float _timeInRangedCharge;

	/// <summary>
	/// _parryButtonDown tracks the held state for edge detection, _waitingForParry is raised by a
	/// received light hit during its window, and _parry is the signal that coroutine consumes.
	/// </summary>
	private bool _parryButtonDown;
	private bool _waitingForParry;
	private bool _parry;
	private float _timeRemainingInParryCooldown;

	private bool _pauseOnHit;




	/// <summary>
	/// Passed as the raycast layer mask in isPlayerInRange, so only colliders on these layers can
	/// be hit.
	/// </summary>
	[SerializeField]
	private LayerMask _combatLayersToIgnore;

	[SerializeField]
	private LayerMask _combatBlockLayers; //raycast target and miss when reaching these layers


	private Animator Animator {  get { return _playerCharacter ? _playerCharacter.Animator : null; } }

    /// <summary>
    /// Fraction of the ranged cooldown elapsed, or 1 when charged; with a 2 s cooldown and 0.5 s
    /// elapsed it reads 0.25.
    /// </summary>
    public float ChargeProgress
    {
        get { return _isRangedCharged ? 1 : _timeInRangedCharge / ManualSingleton<GameplayManager>.Instance.RangedAttackCooldown; }
    }

	public float CombatSpeedMultiplier
	{ get { return _chargingMelee ? _meleeSettings._chargeSpeedMultiplier : 1; } }

	public Player Player
	{ get { return _playerCharacter.Player; } }

	/// <summary>
	/// _parryOn enables the parry window on received light hits; _parried stays true while this
	/// character is stunned after being parried.
	/// </summary>
	private bool _parryOn;
	protected bool _parried;


	/// <summary>
	/// After a successful parry, _parryPunch stays true for _parryPunchTime seconds, and a melee
	/// press during that time runs doCounterMelee instead of a charge.
	/// </summary>
	private bool _parryPunch;
	private float _timeLeftForParryPunch;

	private GameObject punchEffect;

	#region Unity Event
	
	void Awake()
	{
		_playerCharacter = GetComponent< PlayerCharacter >();
		_meleeSettings = ManualSingleton<Config>.Instance.MeleeSettings;

		_chargeEffect = null;

		_meleeTarget = null;
	}
	
	// Use this for initialization
	void Start ()
	{
		_inMelee = false;

		_chargingMelee = false;
		_meleeChargeTime = 0;

		_isRangedCharged = true;
		_timeInRangedCharge = 0;

		_waitingForParry = false;
		_parry = false;
		_timeRemainingInParryCooldown = 0;

		_pauseOnHit = true;

		_parryOn = true;
		_parryPunch = false;

		_parryButtonDown = false;



	}


	/// <summary>
	/// Advances the timers once per frame in a fixed order: combo, melee charge, parry, ranged.
	/// </summary>
	void LateUpdate()
	{

		updateMeleeCombo ();
		updateMeleeCharge ();
		updateParryTime ();
		updateRangedAction ();

	}







	#endregion


	#region Controls

	/// <summary>
	/// A pending counter-punch takes priority; otherwise a new charge starts only when melee is
	/// allowed and none is in progress. The refusal sound plays only when melee is disabled
	/// globally.
	/// </summary>
	public void MeleeInputDown()
	{
		if (_parryPunch && !_inMelee) {
			StartCoroutine (doCounterMelee ());
						
		} else if (_playerCharacter.CanMelee) {
			if (!_inMelee) {
				beginMeleeCharge();
			}
		} else if(!ManualSingleton<GameplayManager>.Instance.IsMeleeEnabled ){
            ManualSingleton<SoundManager>.Instance.Play("CantPunch");
        }
			
	}
	


	/// <summary>
	/// Release attacks only if a charge is still active and melee is still allowed.
	/// </summary>
	public void MeleeInputUp()
	{
		if (_chargingMelee && _playerCharacter.CanMelee)
			beginMeleeAttack(getTarget());
	}

	/// <summary>
	/// Takes an analog value and acts only on the press edge, when it goes above 0 after being
	/// released. A press off cooldown plays the block animation and, if a light hit is waiting,
	/// sets _parry. The cooldown restarts on every such press, whether or not a hit was pending.
	/// </summary>
	public void ParryButton(float down)
	{
		if (!_parryButtonDown && down > 0) {
			_parryButtonDown = true;

			if (!_parry && _timeRemainingInParryCooldown <= 0) {
				attempParry();
				if (_waitingForParry) {
					_parry = true;
					_waitingForParry = false;
				}
				_timeRemainingInParryCooldown = _meleeSettings._parryCooldownTime;
			}
				

		} else if (_parryButtonDown && down <= 0) {
			_parryButtonDown = false;
		}
	}


	/// <summary>
	/// Starts and fires in the same call, so the charge time is 0 and the attack is always light,
	/// using the ObjectMelee trigger.
	/// </summary>
	public void HoldingObjectMelee()
	{
		if (!_inMelee) {
			beginMeleeCharge();
			beginMeleeAttack (getTarget (), true);
		}
	}

	#endregion


	#region Melee Attacks

	protected virtual void beginMeleeCharge()
	{
		_inMelee = true;
		_chargingMelee = true;
		_meleeChargeTime = 0;
	}

	/// <summary>
	/// Clears stale heavy and cancel triggers before starting the generic melee wind-up animation.
	/// </summary>
	protected virtual void beginMeleeAnim()
	{
		Animator.ResetTrigger("HeavyMelee");
		Animator.ResetTrigger("Cancel");
		Animator.SetTrigger("Melee");
	}




	/// <summary>
	/// Only counts down while positive, so the combo resets once, on the frame the timer crosses
	/// zero.
	/// </summary>
	private void updateMeleeCombo()
	{
		if (_timeLeftInCombo > 0) {
			_timeLeftInCombo -= Time.deltaTime;
			if(_timeLeftInCombo <= 0)
				_comboNumber = 1;
		}

	}

	/// <summary>
	/// On the first frame the held time reaches the heavy cutoff, the wind-up animation and charge
	/// effect start; the effect then checks every frame for the max charge.
	/// </summary>
	private void updateMeleeCharge()
	{
		if (_chargingMelee) {
			_meleeChargeTime += Time.deltaTime;
			
			
			if(_meleeChargeTime >= _meleeSettings._heavyTimeCutoff && _chargeEffect == null)
			{
				beginMeleeAnim();
				addChargeEffect();
			}
				
		}
		if (_chargeEffect)
			updateMeleeChargeEffect ();
		
	}
	


	
	/// <summary>
	/// Also forces the charge state on and snaps the charge time to exactly the cutoff, so callers
	/// enter the heavy stage at its lower bound. The effect is parented to the hand at zero offset
	/// so it follows the fist.
	/// </summary>
	protected virtual void addChargeEffect()
	{
		_chargingMelee = true;
		_meleeChargeTime = _meleeSettings._heavyTimeCutoff;
		ManualSingleton<PrefabFactory>.Instance.SpawnLocal("ChargeUp", _playerCharacter.HandTransform.position, Quaternion.identity, delegate(GameObject go)
     	{
			go.transform.parent = _playerCharacter.HandTransform;
			go.transform.localPosition = Vector3.zero;
			
			_chargeEffect = go;
		}
		);


	}
	


	/// <summary>
	/// Once the hold reaches _maxHeavyTime, the effect turns red and grows to mark full charge.
	/// </summary>
	private void updateMeleeChargeEffect()
	{
		if (_meleeChargeTime >= _meleeSettings._maxHeavyTime) {
			_chargeEffect.transform.Find("PulseingSphere").GetComponent< ParticleSystem >().startColor = Color.red;
			_chargeEffect.transform.Find("PulseingSphere").GetComponent< ParticleSystem >().startSize = 3.5f;
		}
	}
	
	/// <summary>
	/// Cancels any charge and frees the character for new actions; receivers call this first, so
	/// being hit interrupts a wind-up.
	/// </summary>
	public virtual void BreakMelee()
	{
		_inMelee = false;
		
		_chargingMelee = false;
		_meleeChargeTime = 0;

		Animator.SetTrigger("Cancel");
		
		RemoveChargeEffect();
	}
	
	private void RemoveChargeEffect()
	{
		_chargingMelee = false;
		
		if (_chargeEffect != null) {
			Destroy(_chargeEffect);
			_chargeEffect = null;
		}
	}
	


	


	protected virtual void beginMeleeAttack(CharacterCombat target, bool holdingObject = false)
	{
		_chargingMelee = false;
		doMeleeAttack (target, holdingObject);
	}
	
	/// <summary>
	/// Light hits pass knockback 0, which the receiver reads as light. Damage blends from light to
	/// max heavy by knockback; with light 5, max 20 and knockback 0.5 it is 12.5. The combo
	/// advances only on a hit, and a miss resets it to 1. meleeAttackOver runs in every case to
	/// release _inMelee.
	/// </summary>
	private void doMeleeAttack(CharacterCombat target, bool holdingObject)
	{
		_meleeTarget = target;




		float knockBackPercentage = 0;



		if (_meleeChargeTime < _meleeSettings._heavyTimeCutoff) {
			StartCoroutine (doLightMelee (holdingObject, _comboNumber));
		} else {
			doHeavyMelee ();
			// Charge past the heavy cutoff maps linearly onto 0..1 and is capped at 1; a release at
			// the cutoff itself stays just above 0, so the receiver still takes the heavy path. With
			// cutoff 0.5 and max 1.5, a 1.0 hold gives (1.0-0.5)/(1.5-0.5) = 0.5.
			knockBackPercentage = Mathf.Clamp ((_meleeChargeTime - _meleeSettings._heavyTimeCutoff) / (_meleeSettings._maxHeavyTime - _meleeSettings._heavyTimeCutoff), Mathf.Epsilon, 1);

		}

		
		
		
		
		if (_meleeTarget) {
			float damage = _meleeSettings._lightMeleeDamage + knockBackPercentage * (_meleeSettings._maxHeavyDamage - _meleeSettings._lightMeleeDamage);
			_meleeTarget.receiveMeleeAttack (this, damage, knockBackPercentage, _comboNumber);
			
			
			
			// Freezes the attacker for the same light pause the receiver gets, so both stall
			// together.
			if (_pauseOnHit && _meleeChargeTime < _meleeSettings._heavyTimeCutoff)
				_playerCharacter.CharacterMovement.FreezePlayer (_meleeSettings._lightMeleepauseTime);
			
			_comboNumber++;
			if (_comboNumber > 3)
				_comboNumber = 1;
			
			_timeLeftInCombo = _comboChainTime;
		}

		else {
			_comboNumber = 1;
		}

		StartCoroutine (meleeAttackOver());

	}

	
	/// <summary>
	/// The third combo hit waits for the hit pause minus 0.05 s before its sound, so the sound
	/// lands near the end of the pause.
	/// </summary>
	protected virtual IEnumerator doLightMelee(bool holdingObject, int comboNumber)
	{
		Animator.ResetTrigger ("Melee");

		string meleeTrigger = holdingObject ? "ObjectMelee" : "LightMelee" + comboNumber;

        Animator.SetTrigger(meleeTrigger);

		if (comboNumber == 3)
			yield return new WaitForSeconds (_meleeSettings._lightMeleepauseTime - 0.05f);

		if(!holdingObject)
			ManualSingleton<SoundManager>.Instance.Play(_playerCharacter.Player.CharacterDefinition.Handle + ":Melee");
		else
			ManualSingleton<SoundManager>.Instance.Play("SwagBagMelee");
    }
	
	protected virtual void doHeavyMelee()
	{
		
		RemoveChargeEffect ();
		
		Animator.SetTrigger ("HeavyMelee");
        
        ManualSingleton<SoundManager>.Instance.Play(_playerCharacter.Player.CharacterDefinition.Handle + ":Melee");
	}

	protected virtual void doParryMelee()
	{

        Animator.SetTrigger("ParryPunch");
        
        ManualSingleton<SoundManager>.Instance.Play(_playerCharacter.Player.CharacterDefinition.Handle + ":Melee");
    }


	

	/// <summary>
	/// The 0.1 s delay lets the animator leave its neutral states first; then it waits until layer
	/// 1 is back to CombatNullState and layer 2 to ItemCarryDefaultState before clearing _inMelee.
	/// </summary>
	private IEnumerator meleeAttackOver()
	{

		
		yield return new WaitForSeconds (.1f);
		while (!Animator.GetCurrentAnimatorStateInfo(1).IsTag("CombatNullState")) {
			yield return 0;
		}
		while (!Animator.GetCurrentAnimatorStateInfo(2).IsTag("ItemCarryDefaultState")) {
			yield return 0;
		}

		_inMelee = false;

		if (punchEffect != null) {
			Destroy(punchEffect);
			punchEffect = null;
		}

	}

	#endregion

	/// <summary>
	/// Any positive knockback, even the epsilon floor of a cutoff release, sends the hit down the
	/// heavy path.
	/// </summary>
	protected virtual void receiveMeleeAttack(CharacterCombat attacker, float damage, float knockBackPercentage, int comboNumber)
	{
		BreakMelee();
		
		if (_playerCharacter.HasHealth) {
			if (knockBackPercentage > 0) {
				receiveHeavyAttack(attacker, damage);
			} else {
				
				
				StartCoroutine(receiveLightMeleeAttack(attacker, damage, comboNumber));
			}
		}
	}

	/// <summary>
	/// Damage is held back for a parry window of _lightMeleepauseTime seconds. A parry during the
	/// window stuns the attacker, grants this character a counter-punch and skips all damage. The
	/// third combo hit skips the light impact animation because it resolves as a heavy attack.
	/// </summary>
	private IEnumerator receiveLightMeleeAttack(CharacterCombat attacker, float damage, int comboNumber)
	{


		_inMelee = true;
		
		


		if (_pauseOnHit)
			_playerCharacter.CharacterMovement.FreezePlayer(_meleeSettings._lightMeleepauseTime);
		
		if (comboNumber < 3) {
			StartCoroutine(lightMeleeImpact(comboNumber));
		}

		
		// The window opens only when the attacker's CanBeBlocked allows it.
		if (_parryOn && attacker._playerCharacter.CanBeBlocked) {
			_waitingForParry = true;
			
			
			float timeLeftToParry = _meleeSettings._lightMeleepauseTime;
			
			
			
			
			while (timeLeftToParry > 0) {
				
				if (_parry) {
					_inMelee = false;
					
					attacker.Parry (this);
                    counterMeleeActivated(attacker);
					
					_parry = false;
					_waitingForParry = false;
					yield break;
				}
				
				timeLeftToParry -= Time.deltaTime;
				yield return 0;
			}
			_waitingForParry = false;

		}
		
		
		// Health is checked again because the window may have lasted long enough for it to change.
		if (_playerCharacter.HasHealth) {


			if (comboNumber == 3) {
				receiveHeavyAttack (attacker, damage);
			} else {
				
				//Knockback the player but not kill them
				_playerCharacter.CharacterMovement.KnockBackPlayer (attacker.transform.position, _meleeSettings._lightMeleeImpactStunTime,
                    _meleeSettings._lightMeleeKnockBack* attacker._playerCharacter.StrengthMultiplier);
				
				
				_playerCharacter.ReceiveDamage(attacker._playerCharacter, damage, DamageTypes.Melee);
				
			}
        }

        _inMelee = false;
	}
	
	private void receiveHeavyAttack(CharacterCombat attacker, float damage)
	{
		if (_playerCharacter.HasHealth) {
			_playerCharacter.CharacterMovement.KnockBackPlayer(attacker.transform.position, _meleeSettings._heavyMeleeStunTime, 
				_meleeSettings._heavyMeleeKnockBack);
			StartCoroutine(heavyMeleeImpact());
			
			
			
			_playerCharacter.ReceiveDamage(attacker._playerCharacter, damage, DamageTypes.Melee);
		}
	}


		
	/// <summary>
	/// Knockback is measured from the given position, not from the attacker's transform.
	/// </summary>
	public virtual void ReceiveRangedAttack(PlayerCharacter attacker, float damage, Vector3 position)
	{
		if (_playerCharacter.HasHealth) {
			_playerCharacter.CharacterMovement.KnockBackPlayer (position, _meleeSettings._rangedStunTime,
				_meleeSettings._rangedKnockBack);
			projectileImpact();
			_playerCharacter.ReceiveDamage(attacker, damage, DamageTypes.Projectile);
		}


	}

	#region HitEffects

	/// <summary>
	/// Lowers layer 2 to 0.7 weight while layer 1 plays its Impact state, waiting first for it to
	/// enter and then to leave before restoring full weight.
	/// </summary>
	protected virtual IEnumerator lightMeleeImpact(int comboNumber)
	{
		
		Animator.SetLayerWeight(2, 0.7f);
		
		Animator.SetTrigger("LightImpact" + comboNumber);
		
		_playerCharacter.Avatar.Flash(0.1f, 0);
        
        ManualSingleton<SoundManager>.Instance.Play("ImpactSmall");

        ManualSingleton<PrefabFactory>.Instance.SpawnLocal("ImpactSmall", Vector3.zero, Quaternion.identity, delegate(GameObject go)
        {
			go.transform.parent = _playerCharacter.ChestTransform;
			// Offsets the effect 0.2 units on local z opposite the sign of the facing direction.
			go.transform.localPosition = new Vector3(0, 0, -_playerCharacter.CharacterMovement.DirectionInX*0.2f);
		}
        );
		
		
		while (!Animator.GetCurrentAnimatorStateInfo(1).IsTag("Impact")) {
			yield return 0;
		}
		while (Animator.GetCurrentAnimatorStateInfo(1).IsTag("Impact")) {
			yield return 0;
		}
		Animator.SetLayerWeight(2, 1);
	}

	/// <summary>
	/// Same as the light impact but watches layer 0, after a 0.01 s delay so the HeavyImpact flag
	/// can take effect.
	/// </summary>
	protected virtual IEnumerator heavyMeleeImpact()
	{
		
		Animator.SetBool("HeavyImpact", true);
		
		Animator.SetLayerWeight(2, 0.5f);
		
		_playerCharacter.Avatar.Flash(0.2f, 0);

        ManualSingleton<SoundManager>.Instance.Play("ImpactBig");

        ManualSingleton<PrefabFactory>.Instance.SpawnLocal("ImpactBig", Vector3.zero, Quaternion.identity, delegate(GameObject go)
        {
			go.transform.parent = _playerCharacter.ChestTransform;
			go.transform.localPosition = new Vector3(0, 0, -_playerCharacter.CharacterMovement.DirectionInX*0.2f);
		}
        );
		
		yield return new WaitForSeconds (.01f);
		
		while (!Animator.GetCurrentAnimatorStateInfo(0).IsTag("Impact")) {
			yield return 0;
		}
		while (Animator.GetCurrentAnimatorStateInfo(0).IsTag("Impact")) {
			yield return 0;
		}
		Animator.SetLayerWeight(2, 1);
	}
		
	protected virtual void projectileImpact()
	{
		
		Animator.SetBool("HeavyImpact", true);
		
		BreakMelee();
	}
	
	#endregion




	#region Parry


	private void updateParryTime()
	{

		// Keeps counting down while at or above zero, so the cooldown settles just below 0, which
		// ParryButton treats as ready.
		if (_timeRemainingInParryCooldown >= 0) {
			_timeRemainingInParryCooldown -= Time.deltaTime;
		}

		if (_timeLeftForParryPunch > 0) {
						_timeLeftForParryPunch -= Time.deltaTime;
						if (_timeLeftForParryPunch <= 0) {
								_parryPunch = false;
						}
				}





	}

		
	protected virtual void attempParry()
	{
		Animator.SetTrigger("Blocked");
	}
	
	public virtual void Parry(CharacterCombat attacker)
	{
		StartCoroutine(parried(attacker));
	}
	
	/// <summary>
	/// Freezes this character, knocks it back from the defender and holds _inMelee and _parried for
	/// _parryStunTime seconds.
	/// </summary>
	private IEnumerator parried(CharacterCombat attacker)
	{
		_inMelee = true;
		_parried = true;
		
		parriedEffect();
		
		_playerCharacter.CharacterMovement.FreezePlayer(0f);
		_playerCharacter.CharacterMovement.KnockBackPlayer(attacker.transform.position, _meleeSettings._parryStunTime,
		                                                   _meleeSettings._parryKnockBack);
		
		float timeLeftInPause = _meleeSettings._parryStunTime;
		
		while (timeLeftInPause >0) {
			timeLeftInPause -= Time.deltaTime;
			yield return 0;
		}
		
		_parried = false;
		_inMelee = false;
	}
	
	protected virtual void parriedEffect()
    {
		ManualSingleton<PrefabFactory>.Instance.SpawnLocal("Stalemate", _playerCharacter.ChestTransform.position, Quaternion.identity, null);
		
		Animator.SetTrigger("Missed");
		Animator.SetBool("MissedIdle", true);
	}

    private void counterMeleeActivated(CharacterCombat target)
	{
		
		_parryPunch = true;
		_timeLeftForParryPunch = _meleeSettings._parryPunchTime;

		_meleeTarget = target;

	}
	
	/// <summary>
	/// The knockback origin is this position mirrored away from the target; with self at x=2 and
	/// target at x=5 it is x=-1. The counter always passes knockback 1 and combo 3, so the receiver
	/// takes the heavy path with full heavy damage.
	/// </summary>
	private IEnumerator doCounterMelee()
	{
		
		_inMelee = true;
		_parryPunch = false;

		Vector3 dirTrans = (_playerCharacter.transform.position - _meleeTarget.transform.position) 
			+ _playerCharacter.transform.position;

		_playerCharacter.CharacterMovement.FreezePlayer (0);
		_playerCharacter.CharacterMovement.KnockBackPlayer (dirTrans, _meleeSettings._parryStunTime*0.5f,
		                                                    _meleeSettings._parryKnockBack*2);
		
		
		yield return new WaitForSeconds (_meleeSettings._parryStunTime*0.2f);
		
		doParryMelee ();
		
		float damage = _meleeSettings._lightMeleeDamage + (_meleeSettings._maxHeavyDamage- _meleeSettings._lightMeleeDamage);
		
		_meleeTarget.receiveMeleeAttack (this, damage, 1, 3);

		yield return new WaitForSeconds (.2f);

		StartCoroutine (meleeAttackOver ());
		
	}
	
	#endregion

	#region Helper Methods
	
	/// <summary>
	/// Picks the nearest living other character that this one faces and can reach; the strict
	/// comparison keeps the first of equally distant candidates. Returns null when none qualify.
	/// </summary>
	private CharacterCombat getTarget()
	{
		CharacterCombat target = null;
		
		float distance = float.MaxValue;
		
		for (int i =0; i < ManualSingleton<GameplayManager>.Instance.PlayerCharacters.Length; i++) {
			GameObject player = ManualSingleton<GameplayManager>.Instance.PlayerCharacters[i].gameObject;
			
			if (ManualSingleton<GameplayManager>.Instance.PlayerCharacters[i].HasHealth &&
			    !player.Equals(gameObject) && isFacingPlayer(player) && isPlayerInRange(player) 
			    && distanceToPlayer(player) < distance) {
				
				distance = distanceToPlayer(player);
				target = player.GetComponent <CharacterCombat>();
			}
		}
		
		return target;
	}
	
	/// <summary>
	/// A target at exactly the same x never counts as faced.
	/// </summary>
	private bool isFacingPlayer(GameObject player)
	{
		if (player.transform.position.x > transform.position.x && _playerCharacter.CharacterMovement.DirectionInX > 0) {
			return true;
		}  else if (player.transform.position.x < transform.position.x && _playerCharacter.CharacterMovement.DirectionInX < 0) {
			return true;
		}
		
		return false;
	}
	

	

	
	/// <summary>
	/// The ray starts at the chest but aims along the transform-to-transform direction, up to 10
	/// units. With no hit, or a first hit on a block layer, the target is out of range; otherwise
	/// the transform distance must be within _meleeRange.
	/// </summary>
	private bool isPlayerInRange(GameObject player)
	{
		//try raycast
		
		RaycastHit hit;
		
		
		if ((Physics.Raycast (_playerCharacter.ChestTransform.position,
		                      player.transform.position - transform.position, out hit, 10, _combatLayersToIgnore))) {
			// A single-bit mask of the hit layer is tested against the whole block mask. The hit
			// counts as blocked when the block mask holds that layer.
			int layer = 1 << hit.collider.gameObject.layer;
			if ((layer & _combatBlockLayers) == 0) {
				return (player.transform.position - transform.position).magnitude <= _meleeSettings._meleeRange;
			}
		}
		
		return false;
	}

	
	private float distanceToPlayer(GameObject player)
	{
		return (player.transform.position - transform.position).magnitude;
	}
	
	#endregion

	#region Ranged 

	// trigger action button pressed
	public void RangedInputPressed(bool user=true)
	{
		if (_playerCharacter.CanShoot && _isRangedCharged && !_inMelee) {
			
			
			StartCoroutine(rangedAttackCoroutine());
			
			
			
			
			_isRangedCharged = false;
			_timeInRangedCharge = 0;

		} else if ((!_playerCharacter.CanShoot && !_inMelee) || (!_isRangedCharged && !_inMelee && user)) {
			
            ManualSingleton<SoundManager>.Instance.Play("CantShoot");

        }
	}

	/// <summary>
	/// When respawning, the recharge effect is skipped but the shot is still marked charged.
	/// </summary>
	private void updateRangedAction()
	{
		
		
		if (!_isRangedCharged) {
			_timeInRangedCharge+=Time.deltaTime;
			
			if(_timeInRangedCharge > ManualSingleton<GameplayManager>.Instance.RangedAttackCooldown){


				if(!_playerCharacter.InRespawn){
					rangeRecharged();
				}


				_isRangedCharged = true;
			}
		}
	}

	protected virtual void rangeRecharged() {

		ManualSingleton<PrefabFactory>.Instance.SpawnLocal("RangedRecharge", _playerCharacter.ChestTransform.position,
		                                                   Quaternion.identity, delegate(GameObject go)
		                                                   {
			go.transform.parent = transform;
		}
		);

	}


	
	/// <summary>
	/// Direction is read after the delay, so turning during the wind-up changes where the shot
	/// goes.
	/// </summary>
	private IEnumerator rangedAttackCoroutine()
	{
		fireRangedEffect(); //anim and sound effect


		yield return new WaitForSeconds (ManualSingleton<Config>.Instance.RangedSettings._rangedTimeDelay);


		
		int direction = _playerCharacter.CharacterMovement.DirectionInX;

		fireProjectile(direction);
	}
	



	#endregion

	#region Ranged fire Methods

	/// <summary>
	/// Spawns the generic Ranged holder 0.1 ahead and 0.5 up, then the character-specific visual
	/// inside it, and only then configures the Projectile with direction, owner and network player.
	/// </summary>
	protected virtual void fireProjectile(int direction)
	{
		


        Vector3 position = transform.position + new Vector3(direction * 0.1f, 0.5f, 0);

		ManualSingleton<PrefabFactory>.Instance.SpawnLocal("Ranged", position, Quaternion.identity, delegate(GameObject go) {
			
			
			ManualSingleton<PrefabFactory>.Instance.Spawn(String.Format("Ranged{0}", _playerCharacter.Player.CharacterDefinition.Handle), go.transform.position, 
                                                          delegate(GameObject projectile) {
				
				projectile.transform.parent = go.transform;
				go.GetComponent<Projectile>().setView(projectile.transform);
				go.GetComponent<Projectile>().ConfigureLocal(direction, _playerCharacter, Network.player);
				
			});
			
		});
	}


	
	
	

	
	protected virtual void fireRangedEffect()
	{
		
		Animator.SetTrigger("Ranged");
        
        ManualSingleton<SoundManager>.Instance.Play(_playerCharacter.Player.CharacterDefinition.Handle + ":Shoot");
	}

	#endregion

}

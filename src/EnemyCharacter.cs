using UnityEngine;

/// <summary>
/// A computer-driven character of a single-player challenge. No device drives it: each frame it
/// picks the nearest opponent and feeds the same movement, jump, melee, ranged and card inputs a
/// player's character reads from its controller.
/// </summary>
public class EnemyCharacter : PlayerCharacter
{
	[SerializeField]
	private float _heightToJump = 1.5f; // The opponent this much higher (or lower) makes it jump (or drop)
	[SerializeField]
	private float _jumpInterval = 0.75f;
	[SerializeField]
	private float _jumpHoldTime = 0.2f;
	[SerializeField]
	private float _attackInterval = 0.8f;
	[SerializeField]
	private float _meleeHoldTime = 0.1f;
	[SerializeField]
	private float _cardPlayDelay = 5f; // How long a card is held before it is played

	private float _jumpCooldown;
	private bool _jumpHeld;
	private float _jumpHeldFor;
	private float _attackCooldown;
	private bool _meleeHeld;
	private float _meleeHeldFor;
	private float _cardHeldFor;
	private BasePlayerStatus _heldStatus;

	protected override void UpdateCharacterMovementInput()
	{
		if (_gamePaused)
		{
			return;
		}

		if (HasHealth && !ManualSingleton<DialogManager>.Instance.PauseWhileActiveDialog)
		{
			PlayerCharacter target = nearestOpponent();
			if (_playerMovementEnabled)
			{
				steerTowards(target);
			}
			CharacterCombat.ParryButton(0f);
			attack(target);
		}
		else
		{
			CharacterMovement.HorizontalMovement = 0.0f;
			CharacterMovement.VerticalMovement = 0.0f;
		}

		if (!InRespawn)
		{
			_characterMovement.UpdatePlayerMovement();
		}
	}

	/// <summary>
	/// Plays a held card once it has been held for a while, and vetoes an opponent's card while
	/// play is frozen for it.
	/// </summary>
	protected override void UpdateCharacterItemInput()
	{
		if (!_gamePaused && HasHealth)
		{
			if (RuleChangeCount == 0 || SelectedRuleChange is Veto)
			{
				_cardHeldFor = 0f;
				return;
			}
			_cardHeldFor += Time.deltaTime;
			if (_cardHeldFor >= _cardPlayDelay && UseSelectedItem())
			{
				_cardHeldFor = 0f;
			}
		}
		else if (_gamePaused && HasHealth && HasVetoCard() && ManualSingleton<GameplayManager>.Instance.IsOpenForVeto
			&& isOpponent(ManualSingleton<GameplayManager>.Instance.LastRuleChangeBy))
		{
			UseVetoCard();
		}
	}

	public override void AddPlayerStatus()
	{
		BasePlayerStatus status = ManualSingleton<GameplayManager>.Instance.GetModifiedPlayerStatusForCurrentGameMode();
		SetPlayerStatus(status);
		_heldStatus = status;
	}

	public override void RemovePlayerStatus()
	{
		base.RemovePlayerStatus();
		_heldStatus = null;
	}

	/// <summary>
	/// Opponents are the other team's characters in a team game, otherwise the characters that
	/// are not enemies.
	/// </summary>
	private bool isOpponent(PlayerCharacter other)
	{
		if (other == null || other == this)
		{
			return false;
		}
		GameplayManager manager = ManualSingleton<GameplayManager>.Instance;
		if (manager.IsTeamGame)
		{
			return manager.GetPlayerTeamNumber(other) != manager.GetPlayerTeamNumber(this);
		}
		return !(other is EnemyCharacter);
	}

	private PlayerCharacter nearestOpponent()
	{
		PlayerCharacter nearest = null;
		float nearestDistance = float.MaxValue;
		foreach (PlayerCharacter other in ManualSingleton<GameplayManager>.Instance.PlayerCharacters)
		{
			if (isOpponent(other) && other.HasHealth && !other.InRespawn)
			{
				float distance = (other.transform.position - transform.position).sqrMagnitude;
				if (distance < nearestDistance)
				{
					nearestDistance = distance;
					nearest = other;
				}
			}
		}
		return nearest;
	}

	/// <summary>
	/// Runs at the opponent until within melee reach, turns to face it, jumps when it is higher
	/// and drops through the platform (down and jump) when it is lower.
	/// </summary>
	private void steerTowards(PlayerCharacter target)
	{
		float horizontal = 0f;
		float vertical = 0f;
		bool wantsJump = false;
		if (target != null)
		{
			Vector3 offset = target.transform.position - transform.position;
			int side = offset.x >= 0f ? 1 : -1;
			if (Mathf.Abs(offset.x) > meleeReach() * 0.75f || CharacterMovement.DirectionInX != side)
			{
				horizontal = side;
			}
			if (offset.y < -_heightToJump)
			{
				vertical = -1f;
				wantsJump = IsGrounded;
			}
			else if (offset.y > _heightToJump)
			{
				wantsJump = true;
			}
		}

		_jumpCooldown -= Time.deltaTime;
		bool pressed = false;
		if (_jumpHeld)
		{
			_jumpHeldFor += Time.deltaTime;
			_jumpHeld = _jumpHeldFor < _jumpHoldTime;
		}
		else if (wantsJump && _jumpCooldown <= 0f)
		{
			pressed = true;
			_jumpHeld = true;
			_jumpHeldFor = 0f;
			_jumpCooldown = _jumpInterval;
		}

		CharacterMovement.HorizontalMovement = horizontal;
		CharacterMovement.VerticalMovement = vertical;
		CharacterMovement.JumpPressed = pressed;
		CharacterMovement.JumpReleased = !_jumpHeld;
	}

	/// <summary>
	/// Punches an opponent in reach at about its own height and facing it, otherwise shoots one
	/// level with it once the shot has recharged; the melee button is held briefly for a light punch.
	/// </summary>
	private void attack(PlayerCharacter target)
	{
		_attackCooldown -= Time.deltaTime;

		if (_meleeHeld)
		{
			_meleeHeldFor += Time.deltaTime;
			if (_meleeHeldFor < _meleeHoldTime)
			{
				return;
			}
			_meleeHeld = false;
		}
		CharacterCombat.MeleeInputUp();
		statusMelee(false);

		if (target == null || _attackCooldown > 0f)
		{
			return;
		}

		Vector3 offset = target.transform.position - transform.position;
		bool facing = (offset.x >= 0f ? 1 : -1) == CharacterMovement.DirectionInX;
		if (!facing || Mathf.Abs(offset.y) > 1f)
		{
			return;
		}

		if (Mathf.Abs(offset.x) <= meleeReach())
		{
			if (CanMelee)
			{
				CharacterCombat.MeleeInputDown();
				statusMelee(true);
				_meleeHeld = true;
				_meleeHeldFor = 0f;
				_attackCooldown = _attackInterval;
			}
		}
		else if (CanShoot && CharacterCombat.ChargeProgress >= 1f)
		{
			CharacterCombat.RangedInputPressed();
			StatusRanged();
			_attackCooldown = _attackInterval;
		}
	}

	private void statusMelee(bool isButtonDown)
	{
		if (_heldStatus != null)
		{
			_heldStatus.Melee(this, isButtonDown);
		}
	}

	private float meleeReach()
	{
		return ManualSingleton<Config>.Instance.MeleeSettings._meleeRange;
	}
}

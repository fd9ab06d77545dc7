/// <summary>
/// Bundles a character's ability flags and speed and strength multipliers with optional melee and
/// ranged callbacks, so a game type can give a character its own ruleset. Melee and Ranged forward
/// input to whichever handlers were supplied and do nothing when none was.
/// </summary>
public class BasePlayerStatus
{
    public delegate void OnMeleeHandler(PlayerCharacter playerCharacter, bool isButtonDown);

    public delegate void OnRangedHandler(PlayerCharacter playerCharacter);

    public bool IsMeleeEnabled = true;

    public bool IsRangedEnabled = true;

    public bool CanBeBlocked = true;

    public float SpeedMultiplier = 1f;

    public float StrengthMultiplier = 1f;

    /// <summary>
    /// Builds a status with no handlers, so Melee and Ranged stay silent until someone subscribes;
    /// both multipliers default to 1, which leaves speed and strength unchanged.
    /// </summary>
    public BasePlayerStatus(bool isMeleeEnabled, bool isRangedEnabled, bool canBeBlocked, float speedMultiplier = 1f, float strengthMultiplier = 1f)
    {
        IsMeleeEnabled = isMeleeEnabled;
        IsRangedEnabled = isRangedEnabled;
        CanBeBlocked = canBeBlocked;
        SpeedMultiplier = speedMultiplier;
        StrengthMultiplier = strengthMultiplier;
    }

    public BasePlayerStatus(bool isMeleeEnabled, bool isRangedEnabled, bool canBeBlocked, float speedMultiplier, float strengthMultiplier, OnMeleeHandler onMelee, OnRangedHandler onRanged)
    {
        IsMeleeEnabled = isMeleeEnabled;
        IsRangedEnabled = isRangedEnabled;
        CanBeBlocked = canBeBlocked;
        SpeedMultiplier = speedMultiplier;
        StrengthMultiplier = strengthMultiplier;
        OnMelee = onMelee;
        OnRanged = onRanged;
    }

    /// <summary>
    /// Supplies only the ranged handler; Hoops builds its ball holder's status with this form,
    /// passing its throw callback.
    /// </summary>
    public BasePlayerStatus(bool isMeleeEnabled, bool isRangedEnabled, bool canBeBlocked, float speedMultiplier, float strengthMultiplier, OnRangedHandler onRanged)
    {
        IsMeleeEnabled = isMeleeEnabled;
        IsRangedEnabled = isRangedEnabled;
        CanBeBlocked = canBeBlocked;
        SpeedMultiplier = speedMultiplier;
        StrengthMultiplier = strengthMultiplier;
        OnRanged = onRanged;
    }

    public event OnRangedHandler OnRanged;

    public event OnMeleeHandler OnMelee;

    public void Melee(PlayerCharacter playerCharacter, bool isButtonDown)
    {
        // The null check lets a status built without a melee handler ignore the call instead of
        // throwing.
        if (this.OnMelee != null)
        {
            this.OnMelee(playerCharacter, isButtonDown);
        }
    }

    public void Ranged(PlayerCharacter playerCharacter)
    {
        if (this.OnRanged != null)
        {
            this.OnRanged(playerCharacter);
        }
    }
}

/*
 * Serializable melee tuning values, read through Config.MeleeSettings: damage, range, heavy charge
 * timing, parry timing, stun times and knockback vectors.
 */
using UnityEngine;

[System.Serializable]
public class MeleeSettings
{

	public float _lightMeleeDamage = 20f; 
	public float _meleeRange = 1.5f;

	public float _heavyTimeCutoff = 0.5f; 
	public float _maxHeavyTime = 1.5f; 
	public float _maxHeavyDamage = 65f;
    public float _chargeSpeedMultiplier = 0.5f;

	public float _parryCooldownTime = 1f;
	public float _parryPunchTime = 0.5f;

    public float _lightMeleepauseTime = 0.3f;
    public float _lightMeleeImpactStunTime = 0.05f;
    /// <summary>
    /// The light and parry knockbacks point only along x, while the heavy-melee and ranged
    /// knockbacks also have an upward y part.
    /// </summary>
    public Vector3 _lightMeleeKnockBack = new Vector3(20f,0f,0f);

	public float _parryStunTime = 0.4f; 
	public Vector3 _parryKnockBack = new Vector3(5f,0f,0f);

	public float _heavyMeleeStunTime = 0.4f; 
	public Vector3 _heavyMeleeKnockBack = new Vector3(2f,5f,0f);

	public float _rangedStunTime = 0.4f; 
	public Vector3 _rangedKnockBack = new Vector3(2f,5f,0f);

};

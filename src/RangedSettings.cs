/*
 * Serializable values for ranged attack delay, blast radius, blast damage and projectile speed.
 */
using UnityEngine;

[System.Serializable]
public class RangedSettings
{
	public float _rangedTimeDelay = 0.3f; 
	public float _maxBlastRadius = 2f;
	public float _maxBlastDamage = 35f; 
	public float _projectileSpeed = 20f;
};

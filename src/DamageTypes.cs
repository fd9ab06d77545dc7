/// <summary>
/// How a hit was dealt; sent over the network as its int value.
/// </summary>
public enum DamageTypes
{
	Melee,
	Projectile
}

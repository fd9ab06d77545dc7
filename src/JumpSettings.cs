/*
 * Serializable values for jump speed, the double-jump multiplier and the drop-through dead zone.
 */
using UnityEngine;

[System.Serializable]
public class JumpSettings
{
    public float InitialJumpSpeed = 10f;
    public float DoubleJumpMultiplier = 0.85f;
    public float _dropThroughPlatformDeadZone = -0.5f;
}

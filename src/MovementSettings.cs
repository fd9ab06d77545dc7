using UnityEngine;

[System.Serializable]
public class MovementSettings
{
    /// <summary>
    /// Stick values with a magnitude below 0.1 are ignored.
    /// </summary>
    public float ControllerDeadZone = 0.1f;
    public float Gravity = 20f;
    public float MaxFallSpeeed = 16f;
    public float MoveSpeed = 5.5f; //Set at runtime when character selected
}

using UnityEngine;

/// <summary>
/// Defaults apply only for fields that the JSON leaves out.
/// </summary>
[System.Serializable]
public class GameplaySettings
{
	public float VetoTime = 2.5f; // Time to choose the Vetoed card
	public float RulePlayTime = 1f; // Time to show rule being played
	public float RuleApplyTime = 1f;
	public float VetoedRuleTime = 0.4f;

	public float VetoOffset = 1f; //How far up the vetoed rule will animate

	public int StartingPointValue = 5;

	/// <summary>
	/// Two entries by default. Code that indexes by team needs one colour per team.
	/// </summary>
	public Color[] TeamColours = {Color.red, Color.blue};
	public float NormalOutlineWidth = 0.005f;
	public float TeamOutlineWidth = 0.007f;

	public float ActiveRuleIconsScale = 0.5f;
	public float ActiveRuleIconsPositionOffset = 1.4f;

	/// <summary>
	/// Multipliers, so 1 leaves a value unchanged. Here 5.5 move speed times 1.2 gives 6.6.
	/// </summary>
	public float FireTagSpeedMultiplier = 1.2f;
	public float FireTagStrengthMultiplier = 1.5f;
	public float SwagBagSpeedMultiplier = 0.75f;
	public float SwagBagStrengthMultiplier = 1f;
}

using System;

/// <summary>
/// The player's result on one campaign level, as kept in the profile.
/// </summary>
[Serializable]
public class CampaignLevelResult
{
	/// <summary>
	/// Ordered: a higher value is a better medal.
	/// </summary>
	public enum MedalType
	{
		None,
		Bronze,
		Silver,
		Gold
	}

	public string Handle;
	public int Score;
	public MedalType Medal;
}

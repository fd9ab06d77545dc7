using System.Collections.Generic;
using UnityEngine;
using Overrule.GameTypes;

/// <summary>
/// The challenge of the current campaign level: its rules, taken from the campaign data when the
/// manager is created, and the statistics counted while it is played. It lives on into the results
/// scene; the results screen, a restart and quitting destroy it.
/// </summary>
public class ChallengeManager : ManualSingleton<ChallengeManager>
{
	private Dictionary<MatchStatistic, float> _stats = new Dictionary<MatchStatistic, float>();

	public float ChallengeTime { get; private set; }
	public string StartingGametype { get; private set; }
	public int StartingPointValue { get; private set; }
	public MatchStatistic[] StatsToShow { get; private set; }
	public int PointsForGold { get; private set; }
	public int PointsForSilver { get; private set; }
	public int PointsForBronze { get; private set; }

	public override void OnSingletonCreate()
	{
		base.OnSingletonCreate();

		CampaignLevelDefinition level = ManualSingleton<ProfileManager>.Instance.CurrentCampaignLevel;
		ChallengeTime = level.ChallengeTime;
		StartingGametype = level.StartingGametype;
		StartingPointValue = level.StartingPointValue;
		StatsToShow = level.StatsToShow;
		PointsForGold = level.PointsForGold;
		PointsForSilver = level.PointsForSilver;
		PointsForBronze = level.PointsForBronze;
	}

	/// <summary>
	/// Called once the level is loaded: clears the statistics and gives the single-player gameplay
	/// manager the challenge's starting point value.
	/// </summary>
	public void SetupChallengeRules()
	{
		_stats.Clear();

		SinglePlayerGameplayManager manager = ManualSingleton<GameplayManager>.Instance as SinglePlayerGameplayManager;
		if (manager == null)
		{
			Debug.LogError("A challenge needs the single-player gameplay manager");
			return;
		}
		manager.SetStartingPointValue(StartingPointValue);
	}

	/// <summary>
	/// Sets the challenge's game type up on the level; it is played for the whole challenge.
	/// </summary>
	public void SetupGameType(BaseGameType gameType, Level level)
	{
		if (gameType == null)
		{
			Debug.LogError(string.Format("Game type '{0}' is not available in the current match settings", StartingGametype));
			return;
		}
		gameType.Setup(level);
	}

	public void AddOrIncrementStat(MatchStatistic stat, float amount)
	{
		float current;
		_stats.TryGetValue(stat, out current);
		_stats[stat] = current + amount;
	}

	/// <summary>
	/// False when nothing was counted for the stat.
	/// </summary>
	public bool TryGetStat(MatchStatistic stat, out float amount)
	{
		return _stats.TryGetValue(stat, out amount);
	}
}

using System;
using UnityEngine;
using Ralritor;

/// <summary>
/// Holds and displays the stat amd the players score for the stat
/// </summary>
public class SinglePlayerResultsGameStat : MonoBehaviour
{

    [SerializeField]
    private UILabel _statName;
    [SerializeField]
    private UILabel _statScore;

	// use PopulateStatData(MatchStatistic stat, float statScore) instead
	[System.Obsolete("Use the other constructor with Enum for statistic instead", true)]
	public void PopulateStatData(string statName, float statScore)
	{
		// The raw text is shown as given, with no localisation.
		_statName.Text = statName;
        _statScore.Text = ((int)statScore).ToString();
	}
	
    public void PopulateStatData(MatchStatistic stat, float statScore)
    {
		_statName.Text = Localisation.LocalisedText(stat.ToString());
        // The score is cut toward zero, so 9.9 shows as 9.
        _statScore.Text = ((int)statScore).ToString();
    }
}

/// <summary>
/// What a challenge counts for the player. The names are also the localisation keys of the results
/// screen, and stat_&lt;gametype&gt;_points is looked up from a game type handle ignoring case.
/// </summary>
public enum MatchStatistic
{
	stat_cards_played,
	stat_kill_count,
	stat_death_count,
	stat_total_damage_dealt,
	stat_total_damage_taken,
	stat_kingofthehill_points,
	stat_swagbag_points,
	stat_smashandgrab_points,
	stat_firetag_points,
	stat_hoops_points,
	stat_headhunter_points,
	stat_race_points,
	stat_domination_points,
	stat_deathmatch_points
}

/// <summary>
/// What a rule card changes; the match HUD groups and replaces icons by it.
/// </summary>
public enum RuleCatagory
{
	GameType,
	Overrule,
	Permanent,
	Reset,
	Score
}

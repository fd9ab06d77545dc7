/// <summary>
/// Colour group of a rule card; Config maps each group to its background colour.
/// </summary>
public enum RuleColourCatagoryType
{
	GameType,
	Score,
	Combat,
	Movement,
	Match,
	Overrule,
	Reset
}

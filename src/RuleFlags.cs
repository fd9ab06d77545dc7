using System;

/// <summary>
/// Extra behaviour of a rule card; several can be combined, e.g. "Score, Consumable".
/// </summary>
[Flags]
public enum RuleFlags
{
	Consumable = 1,
	Score = 2,
	Timer = 4
}

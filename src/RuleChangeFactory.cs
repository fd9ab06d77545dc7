using System.Globalization;

/// <summary>
/// Builds the rule card for a handle and takes its handle, name, icon, sound, category, colour
/// group and flags from the config's definition when there is one. An unknown handle gives null.
/// </summary>
public static class RuleChangeFactory
{
	/// <summary>
	/// The data gives no length for the timed disable cards, so they last this many seconds.
	/// </summary>
	public const int DisableDuration = 10;

	public static BaseRuleChange CreateRuleChange(string handle)
	{
		BaseRuleChange ruleChange = build(handle);
		RuleDefinition definition = ruleChange == null ? null : Config.Instance.GetRuleDefinition(handle);
		if (definition != null)
		{
			ruleChange.InitialiseFrom(definition);
		}
		return ruleChange;
	}

	static BaseRuleChange build(string handle)
	{
		int value;
		if (MatchSettings.GameTypeFromHandle(handle) != null)
			return new SetGameType(handle);
		// Numbered families take any value, e.g. "Respawn7": MatchStatusUI builds them from live values.
		if (numbered(handle, "SetPointValue", out value))
			return new SetPointValue(value);
		if (numbered(handle, "RangedCooldown", out value))
			return new SetRangedCooldown(value);
		if (numbered(handle, "Respawn", out value))
			return new SetSpawnTime(value);
		switch (handle)
		{
			case "DoublePointValue": return new DoublePointValue();
			case "HalfPointValue": return new HalvePointValue();
			case "MeleeOn": return new MeleeOnOff(true);
			case "MeleeOff": return new MeleeOnOff(false);
			case "MeleeToggle": return new MeleeOnOff();
			case "DisableMelee": return new MeleeOnOff(DisableDuration);
			case "RangedOn": return new RangedOnOff(true);
			case "RangedOff": return new RangedOnOff(false);
			case "RangedToggle": return new RangedOnOff();
			case "DisableRanged": return new RangedOnOff(DisableDuration);
			case "DoubleJumpOn": return new DoubleJumpOnOff(true);
			case "DoubleJumpOff": return new DoubleJumpOnOff(false);
			case "DoubleJumpToggle": return new DoubleJumpOnOff();
			case "DisableDoubleJump": return new DoubleJumpOnOff(DisableDuration);
			case "TeamsOn": return new TeamsOnOff(true);
			case "TeamsOff": return new TeamsOnOff(false);
			case "Spotlight": return new SpotlightMode();
			case "LendAHand": return new LendAHand();
			case "ResetTheDeck": return new ResetTheDeck();
			case "ModeLock": return new GameTypeRollover();
			case "PlayerShuffle": return new PlayerPositionSwitch();
			case "Overruled": return new Veto();
			case "Reset": return new ResetRules();
		}
		return null;
	}

	static bool numbered(string handle, string prefix, out int value)
	{
		value = 0;
		return handle != null && handle.StartsWith(prefix, System.StringComparison.Ordinal)
			&& int.TryParse(handle.Substring(prefix.Length), NumberStyles.None, CultureInfo.InvariantCulture, out value);
	}
}

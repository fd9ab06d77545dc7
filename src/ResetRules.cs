/*
 * Rule change that undoes what other rule changes set: it re-enables double-jump, melee and
 * ranged, restores ranged cooldown and respawn time from Settings, switches teams, rollover and
 * spotlight off, and resets the point value.
 */
using UnityEngine;

public class ResetRules : BaseRuleChange {
	
	public ResetRules() {
		this.Name = "Reset";
		this.IconHandle = "Reset";
		this.RuleType = RuleCatagory.Reset;
	}
	
	public override void Apply() {
		ManualSingleton<GameplayManager>.Instance.IsDoubleJumpEnabled = true;
		ManualSingleton<GameplayManager>.Instance.IsMeleeEnabled = true;
		ManualSingleton<GameplayManager>.Instance.IsRangedEnabled = true;
		ManualSingleton<GameplayManager>.Instance.RangedAttackCooldown = ManualSingleton<GameplayManager>.Instance.Settings.RangedCooldown;
		ManualSingleton<GameplayManager>.Instance.RespawnTime = ManualSingleton<GameplayManager>.Instance.Settings.RespawnTime;
		ManualSingleton<GameplayManager>.Instance.SetTeamGame(false);
		ManualSingleton<GameplayManager>.Instance.IsGameTypeRollover = false;
		ManualSingleton<GameplayManager>.Instance.SetSpotlightMode(false);
		ManualSingleton<GameplayManager>.Instance.ResetPointValue();
	}
}

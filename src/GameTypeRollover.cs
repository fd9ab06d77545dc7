/*
 * Rule change that sets the GameplayManager's game-type rollover flag to true; ResetRules sets it
 * back to false.
 */
using UnityEngine;

public class GameTypeRollover : BaseRuleChange {
	
	public GameTypeRollover( ) {
		this.Name = "Mode Lock";
		this.IconHandle = "ModeLock";
		this.RuleType = RuleCatagory.Overrule;
	}
	
	public override void Apply() {
		ManualSingleton<GameplayManager>.Instance.IsGameTypeRollover = true;
	}
}

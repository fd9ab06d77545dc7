/*
 * Rule change that turns spotlight mode on in the GameplayManager; ResetRules turns it off again.
 */
using UnityEngine;

public class SpotlightMode : BaseRuleChange {
	
	public SpotlightMode() {
		this.Name = "Spotlight";
		this.IconHandle = "SwagBag";
		this.RuleType = RuleCatagory.Permanent;
	}
	
	public override void Apply() {
		ManualSingleton<GameplayManager>.Instance.SetSpotlightMode(true);
	}
}

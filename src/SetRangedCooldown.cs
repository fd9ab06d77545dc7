/*
 * Rule change that sets the ranged attack cooldown to a fixed value: 3 gives the name "3 Second
 * Cooldown", ValueString "3" and RangedAttackCooldown 3.
 */
using UnityEngine;

public class SetRangedCooldown : BaseRuleChange {
	int cooldownTime;
	
	public SetRangedCooldown(int cooldownTime) {
		this.cooldownTime = cooldownTime;
		this.Name = string.Format("{0} Second Cooldown", cooldownTime);
		this.IconHandle = "RangedTimer_Set";
		this.RuleType = RuleCatagory.Permanent;
	}
	
	public override string ValueString () {
		return cooldownTime.ToString();
	}
	
	public override void Apply() {
		ManualSingleton<GameplayManager>.Instance.RangedAttackCooldown = cooldownTime;
	}
}

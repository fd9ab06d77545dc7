/*
 * Rule change that controls melee through the GameplayManager in one of three modes, chosen by the
 * constructor: flip the current setting, disable it for a duration, or force it on or off.
 */
using UnityEngine;

public class MeleeOnOff : BaseRuleChange {
	bool isToggle;
	int duration;
	bool isMelee = true;
	
	public MeleeOnOff() {
		this.isToggle = true;
		this.Name = "Toggle Melee";
		this.IconHandle = "Melee_Toggle";
		this.RuleType = RuleCatagory.Permanent;
	}
	
	/// <summary>
	/// Sets no name, icon or rule type, and isToggle stays false, so Apply uses the duration.
	/// </summary>
	public MeleeOnOff(int duration) {
		this.duration = duration;
	}
	
	public MeleeOnOff(bool isMelee) {
		this.isMelee = isMelee;
		this.Name = (this.isMelee) ? "Enable Melee" : "Disable Melee";
		this.IconHandle = (this.isMelee) ? "Melee_On" : "Melee_Off";
		this.RuleType = RuleCatagory.Permanent;
	}
	
	public override void Apply() {
		if(isToggle) {
			ManualSingleton<GameplayManager>.Instance.IsMeleeEnabled = !ManualSingleton<GameplayManager>.Instance.IsMeleeEnabled;
		}
		else {
			// A duration of zero or less applies isMelee instead, so MeleeOnOff(0) turns melee on.
			if(duration > 0) {
				ManualSingleton<GameplayManager>.Instance.DisableMeleeFor(duration);
			}
			else {
				ManualSingleton<GameplayManager>.Instance.IsMeleeEnabled = isMelee;
			}
		}
	}
}

/*
 * Rule change that controls ranged attacks through the GameplayManager in one of three modes,
 * chosen by the constructor: flip the current setting, disable it for a duration, or force it on
 * or off.
 */
using UnityEngine;

public class RangedOnOff : BaseRuleChange {
	bool isToggle;
	int duration;
	bool isRanged = true;
	
	public RangedOnOff() {
		this.isToggle = true;
		this.Name = "Toggle Ranged";
		this.IconHandle = "Ranged_Toggle";
		this.RuleType = RuleCatagory.Permanent;
	}
	
	/// <summary>
	/// Sets no name, icon or rule type, and isToggle stays false, so Apply takes the duration
	/// branch.
	/// </summary>
	public RangedOnOff(int duration) {
		this.duration = duration;
	}
	
	public RangedOnOff(bool isRanged) {
		this.isRanged = isRanged;
		this.Name = (this.isRanged) ? "Enable Ranged" : "Disable Ranged";
		this.IconHandle = (this.isRanged) ? "Ranged_On" : "Ranged_Off";
		this.RuleType = RuleCatagory.Permanent;
	}
	
	public override void Apply() {
		if(isToggle) {
			ManualSingleton<GameplayManager>.Instance.IsRangedEnabled = !ManualSingleton<GameplayManager>.Instance.IsRangedEnabled;
		}
		else {
			// A duration of zero or less applies isRanged instead, so RangedOnOff(0) turns ranged
			// on.
			if(duration > 0) {
				ManualSingleton<GameplayManager>.Instance.DisableRangedFor(duration);
			}
			else {
				ManualSingleton<GameplayManager>.Instance.IsRangedEnabled = isRanged;
			}
		}
	}
}

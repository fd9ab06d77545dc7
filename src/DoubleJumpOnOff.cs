/*
 * Rule change that controls double-jump through the GameplayManager in one of three modes, chosen
 * by the constructor: flip the current setting, disable it for a duration, or force it on or off.
 */
using UnityEngine;

public class DoubleJumpOnOff : BaseRuleChange {
	bool isToggle;
	int duration;
	bool isDoubleJump = true;
	
	public DoubleJumpOnOff() {
		this.isToggle = true;
		this.Name = "Toggle Double-Jump";
		this.RuleType = RuleCatagory.Permanent;
	}
	
	/// <summary>
	/// Sets no name, icon or rule type, and leaves isToggle false, so Apply takes the duration
	/// path.
	/// </summary>
	public DoubleJumpOnOff(int duration) {
		this.duration = duration;
	}
	
	public DoubleJumpOnOff(bool isDoubleJump) {
		this.isDoubleJump = isDoubleJump;
		this.Name = (this.isDoubleJump) ? "Enable Double-Jump" : "Disable Double-Jump";
		this.IconHandle = (this.isDoubleJump) ? "DoubleJump_On" : "DoubleJump_Off";
		this.RuleType = RuleCatagory.Permanent;
	}
	
	public override void Apply() {
		if(isToggle) {
			ManualSingleton<GameplayManager>.Instance.IsDoubleJumpEnabled = !ManualSingleton<GameplayManager>.Instance.IsDoubleJumpEnabled;
		}
		else {
			// A duration of zero or less falls back to isDoubleJump, which defaults to true, so
			// DoubleJumpOnOff(0) enables double-jump.
			if(duration > 0) {
				ManualSingleton<GameplayManager>.Instance.DisableDoubleJumpFor(duration);
			}
			else {
				ManualSingleton<GameplayManager>.Instance.IsDoubleJumpEnabled = isDoubleJump;
			}
		}
	}
}

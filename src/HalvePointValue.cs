/*
 * Rule change that halves the current point value, truncating and never going below 1: 5 becomes
 * 2, and 1 stays 1.
 */
using UnityEngine;

public class HalvePointValue : BaseRuleChange {
	
	public HalvePointValue( ) {
		this.Name = "Halve Points";
		this.IconHandle = "Points_Half";
		this.RuleType = RuleCatagory.Score;
	}
	
	public override void Apply() {
		ManualSingleton<GameplayManager>.Instance.PointValue = Mathf.Max((int)(ManualSingleton<GameplayManager>.Instance.PointValue * 0.5f), 1);
	}
}

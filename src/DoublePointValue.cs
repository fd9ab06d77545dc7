/*
 * Rule change that doubles the GameplayManager's current point value on every Apply, so applying
 * it twice to 3 gives 12.
 */
using UnityEngine;

public class DoublePointValue : BaseRuleChange {
	
	public DoublePointValue( ) {
		this.Name = "Double Points";
		this.IconHandle = "Points_Double";
		this.RuleType = RuleCatagory.Score;
	}
	
	public override void Apply() {
		ManualSingleton<GameplayManager>.Instance.PointValue = ManualSingleton<GameplayManager>.Instance.PointValue * 2;
	}
}

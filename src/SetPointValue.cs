/*
 * Rule change that replaces the point value with a fixed number, which also appears in its name
 * and ValueString: 5 gives "Points Worth 5" and "5".
 */
using UnityEngine;

public class SetPointValue : BaseRuleChange {
	int pointValue;
	
	public SetPointValue(int pointValue) {
		this.pointValue = pointValue;
		this.Name = string.Format("Points Worth {0}", pointValue);
		this.IconHandle = "Points_Set";
		this.RuleType = RuleCatagory.Score;
	}
	
	public override string ValueString () {
		return pointValue.ToString();
	}
	
	public override void Apply() {
		ManualSingleton<GameplayManager>.Instance.PointValue = pointValue;
	}
}

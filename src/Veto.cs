/*
 * Overrule-category rule change whose Apply changes no game state.
 */
using UnityEngine;

public class Veto : BaseRuleChange {
	
	public Veto( ) {
		this.Name = "Overrule";
		this.IconHandle = "Veto";
		this.RuleType = RuleCatagory.Overrule;
	}

	public override void Apply() {
	}
}

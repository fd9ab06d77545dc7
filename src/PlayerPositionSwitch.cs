/*
 * Overrule-category rule change whose Apply only asks the GameplayManager to switch the players'
 * positions.
 */
using UnityEngine;

public class PlayerPositionSwitch : BaseRuleChange {
	
	public PlayerPositionSwitch( ) {
		this.Name = "Player Shuffle";
		this.IconHandle = "PlayerShuffle";
		this.RuleType = RuleCatagory.Overrule;
	}
	
	public override void Apply() {
		ManualSingleton<GameplayManager>.Instance.SwitchPlayersPositions();
	}
}

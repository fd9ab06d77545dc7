/*
 * Consumable rule change that removes every card from each player's character, looking the players
 * up in the PlayerManager when Apply runs.
 */
using UnityEngine;
using Ralritor;

public class ResetTheDeck : BaseRuleChange {
	
	public ResetTheDeck() {
		this.Name = "ResetTheDeck";
		this.IconHandle = "Reset";
		this.RuleType = RuleCatagory.Permanent;
		this.RuleFlags = RuleFlags.Consumable;
	}
	
	public override void Apply() {
		Player[] players = ManualSingleton<PlayerManager>.Instance.Players;
		
		foreach (Player p in players) {
			ManualSingleton<GameplayManager>.Instance.GetPlayerCharacter(p).RemoveAllCards();
		}
	}
}

/*
 * Rule change that turns team play on or off as chosen at construction; IsTurnTeamsOn exposes that
 * choice, and the name and icon follow it.
 */
using UnityEngine;

public class TeamsOnOff : BaseRuleChange {
	bool isTeamGame;
	public bool IsTurnTeamsOn {
		get { return isTeamGame; }
	}

	public TeamsOnOff(bool isTeamGame) {
		this.isTeamGame = isTeamGame;
		this.Name = (this.isTeamGame) ? "Two Teams" : "No Teams";
		this.IconHandle = (this.isTeamGame) ? "Team_On" : "Team_Off";
		this.RuleType = RuleCatagory.Permanent;
	}

	public override void Apply() {
		ManualSingleton<GameplayManager>.Instance.SetTeamGame(isTeamGame);
	}
}

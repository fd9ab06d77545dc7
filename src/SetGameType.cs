/*
 * Rule change that switches the GameplayManager to a game type handle, which also serves as the
 * name; a handle X gives the icon GameType_X.
 */
using UnityEngine;

public class SetGameType : BaseRuleChange {
	
	string gameType;
	public string GameTypeHandle {
		get { return gameType; }
	}
	
	public SetGameType(string gameType) {
		this.gameType = gameType;
		this.Name = gameType;
		this.IconHandle = string.Format("GameType_{0}", gameType);
		this.RuleType = RuleCatagory.GameType;
	}
	
	public override void Apply() {
		ManualSingleton<GameplayManager>.Instance.SetGameType(gameType, true);
	}
}

/*
 * Rule change that sets the respawn time to a fixed value, which also appears in its name and
 * ValueString: 10 gives "10 Second Spawn" and "10".
 */
using UnityEngine;

public class SetSpawnTime : BaseRuleChange {
	int spawnTime;
	
	public SetSpawnTime(int spawnTime) {
		this.spawnTime = spawnTime;
		this.Name = string.Format("{0} Second Spawn", spawnTime);
		this.IconHandle = "Respawn_Set";
		this.RuleType = RuleCatagory.Permanent;
	}
	
	public override string ValueString () {
		return spawnTime.ToString();
	}
	
	public override void Apply() {
		ManualSingleton<GameplayManager>.Instance.RespawnTime = spawnTime;
	}
}

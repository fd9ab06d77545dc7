using UnityEngine;

/// <summary>
/// A place in a challenge level where an enemy enters the match. The enemy gets its own player,
/// not in the player manager's list, and is registered with the gameplay manager like a player's
/// character.
/// </summary>
public class EnemySpawn : MonoBehaviour
{
	[SerializeField]
	private string _characterHandle = "AI";
	[SerializeField]
	private string _prefabName = "EnemyCharacter";

	/// <summary>
	/// Spawns the enemy here as the given player number and returns its character.
	/// </summary>
	public EnemyCharacter SpawnEnemy(int playerNumber)
	{
		CharacterDefinition definition = ManualSingleton<Config>.Instance.GetCharacterDefinition(_characterHandle);
		// No input device drives an enemy (-99: no local device).
		Player player = new Player(definition.CharacterName, -99, playerNumber);
		player.CharacterDefinition = definition;

		string bankName = string.Format("{0}SoundBank", definition.Handle);
		if (ManualSingleton<SoundManager>.Instance.GetEventBankRefCount(bankName) <= 0)
		{
			ManualSingleton<SoundManager>.Instance.LoadEventBank(bankName);
		}

		EnemyCharacter enemy = null;
		ManualSingleton<PrefabFactory>.Instance.Spawn(_prefabName, transform.position, delegate(GameObject go)
		{
			enemy = go.GetComponent<EnemyCharacter>();
			enemy.Player = player;

			ManualSingleton<PrefabFactory>.Instance.Spawn(string.Format("{0}Avatar", definition.Handle), enemy.transform.position, delegate(GameObject avatar)
			{
				avatar.transform.parent = enemy.transform;
				enemy.Avatar = avatar.GetComponent<CharacterAvatar>();
			});

			ManualSingleton<GameplayManager>.Instance.AddPlayerCharacter(enemy);
		});
		return enemy;
	}
}

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A card spot in a challenge level. Once the match has started it puts a card here, taking the
/// rule changes of its list in turn, and puts the next one a while after the last was taken.
/// </summary>
public class ItemSpawner : MonoBehaviour
{
	[SerializeField]
	private List<string> _ruleChangeHandles = new List<string>();
	[SerializeField]
	private float _respawnDelay = 5f; // Seconds from a card being taken to the next one

	private int _nextIndex;
	private GameObject _card;

	public void Begin()
	{
		StopAllCoroutines();
		StartCoroutine(spawnCards(ManualSingleton<GameplayManager>.Instance));
	}

	private IEnumerator spawnCards(GameplayManager manager)
	{
		if (_ruleChangeHandles.Count == 0)
		{
			Debug.LogWarning(string.Format("Item spawner '{0}' has no rule changes to spawn", name));
			yield break;
		}

		while (!manager.HasGameStarted)
		{
			yield return null;
		}

		while (true)
		{
			spawnCard(manager);
			// A picked-up card destroys itself.
			while (_card != null)
			{
				yield return null;
			}
			yield return new WaitForSeconds(_respawnDelay);
		}
	}

	private void spawnCard(GameplayManager manager)
	{
		string handle = _ruleChangeHandles[_nextIndex];
		_nextIndex = (_nextIndex + 1) % _ruleChangeHandles.Count;

		BaseRuleChange ruleChange = RuleChangeFactory.CreateRuleChange(handle);
		if (ruleChange == null)
		{
			Debug.LogWarning(string.Format("Item spawner '{0}' has an unknown rule change '{1}'", name, handle));
			return;
		}

		ManualSingleton<PrefabFactory>.Instance.Spawn("RuleChangePickUp", transform.position, delegate(GameObject go)
		{
			RuleChangePickUp pickUp = go.GetComponent<RuleChangePickUp>();
			pickUp.RuleChange = ruleChange;
			pickUp.transform.parent = transform;
			pickUp.ShowContents = manager.Settings.ShowRuleItemContents;
			ManualSingleton<SoundManager>.Instance.Play("CardAppear");
			_card = go;
		});
	}
}

/*
 * Logs every collider that enters this trigger volume. A player-tagged collider with a
 * PlayerCharacter is killed at once. In oddball capture mode, an entering oddball is reset.
 */
using UnityEngine;

public class OutOfBounds : MonoBehaviour 
{
	void OnTriggerEnter(Collider other)
	{
		Debug.Log(string.Format("Gameobject '{0}' is out of bounds!", other.gameObject.name)); 
		checkForPlayer(other);
		
		checkForOddball(other);
	}

	private bool checkForPlayer(Collider other)
	{
		if(other.CompareTag("Player"))
		{
			PlayerCharacter player = other.GetComponent<PlayerCharacter>();
			if(player != null)
			{
				player.KillPlayerImmediate();
				return true;
			}
		}
		
		return false;
	}
	
	private bool checkForOddball(Collider other)
	{
		// The oddball is recognised by an Oddball component on the collider's parent, not on the
		// collider itself. In other game types it is only logged as a warning.
		if(other.transform.parent && other.transform.parent.GetComponent<Oddball>())
		{
			if(ManualSingleton<GameplayManager>.Instance.CurrentGameType is Overrule.GameTypes.OddballCapture)
			{
				Debug.Log("ODDBALL IS OUT OF BOUNDS");
				(ManualSingleton<GameplayManager>.Instance.CurrentGameType as Overrule.GameTypes.OddballCapture).ResetOddball();
				return true;
			}
			else
			{
				Debug.LogWarning("Oddball is out of bounds but current game type is " + ManualSingleton<GameplayManager>.Instance.CurrentGameType.Name);
			}
		}
		
		return false;
	}
}

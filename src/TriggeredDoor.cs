/*
 * Cycles a door through open, triggered and closed states. While the door is open, a collider on
 * the trigger mask leaving the trigger starts closing. After the closing delay, and once nothing
 * is counted inside, the door object is activated and the trigger disabled for the closed duration
 * before the door reopens. _occlusionCount tracks the colliders inside the trigger, and Initialise
 * resumes whichever state is serialized.
 */
using UnityEngine;
using System.Collections;

public class TriggeredDoor : LevelEntity
{
	private enum State
	{
		Open,
		Triggered,
		Closed
	}

	[SerializeField]
	private BoxCollider     _testTrigger;
	[SerializeField]
	private GameObject      _door;
	[SerializeField]
	private float           _closingDelay    = 1f;
	[SerializeField]
	private float           _closedDuration  = 3f;
	[SerializeField]
	private int             _occlusionCount  = 0;
	[SerializeField]
	private LayerMask       _triggerMask     = new LayerMask();
	[SerializeField]
	private TriggeredDoor.State _currentState  = TriggeredDoor.State.Open;
	
	private void OnTriggerEnter()
	{
		// Counts every entering collider, whatever its layer; each exit decrements the count.
		_occlusionCount++;
	}
	
	private void OnTriggerExit(Collider other)
	{
		_occlusionCount--;
		// Closing starts only on an exit and only from Open. The coroutine sets Triggered before
		// its first yield, so later exits cannot start a second one.
		if(_currentState == TriggeredDoor.State.Open && 
			_triggerMask.IsInLayerMask(other.gameObject))
		{
			StartCoroutine(BeginStateTriggered(_closingDelay));
		}
	}

	private IEnumerator BeginStateTriggered(float triggerDelay)
	{
		_currentState = TriggeredDoor.State.Triggered;
		yield return new WaitForSeconds(triggerDelay);
		// The door is activated only after the counted occupants have all left.
		while(_occlusionCount > 0)
			yield return null;

		// Clear the trigger's occlusion now just in case.
		_occlusionCount = 0;
		// The trigger stays disabled while the door is closed; BeginStateOpen re-enables it and
		// resets the count.
		_testTrigger.enabled = false;
		_door.SetActive(true);
		StartCoroutine(BeginStateClosed(_closedDuration));
		yield break;
	}
	
	private void BeginStateOpen()
	{
		_currentState         = TriggeredDoor.State.Open;
		_door.SetActive(false);
		_occlusionCount = 0;
		_testTrigger.enabled = true;
	}
	
	private IEnumerator BeginStateClosed(float stateDuration)
	{
		_currentState = TriggeredDoor.State.Closed;
		yield return new WaitForSeconds(stateDuration);
		BeginStateOpen();
		yield break;
	}

	#region LevelEntity implementation
	public override void Initialise ()
	{
        // Resets counting before resuming the serialized state; for example, a door serialized as
        // Closed reopens after _closedDuration.
        _occlusionCount = 0;
		_testTrigger.enabled = true;
        switch(_currentState)
        {
            case TriggeredDoor.State.Open:
                BeginStateOpen();
                break;
            case TriggeredDoor.State.Triggered:
                StartCoroutine(BeginStateTriggered(_closingDelay));
                break;
            case TriggeredDoor.State.Closed:
                StartCoroutine(BeginStateClosed(_closedDuration));
                break;
        }
	}
	#endregion	
}

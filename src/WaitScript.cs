/*
 * State script that counts down SecondsToWait from entry, then fires FinishedEvent on its own
 * state, or on FinishedEventState of FinishedEventStm when that is set.
 */
using UnityEngine;

public class WaitScript : Script 
{
	public float SecondsToWait;

	public StateMachine FinishedEventStm;
	public string FinishedEventState;
	public string FinishedEvent;

	private float RemainingTime;
	
	public override void OnEnter()
	{
		RemainingTime = SecondsToWait;
	}
	
	public override void OnUpdate ()
	{
		RemainingTime -= Time.deltaTime;
		
		// After the timer expires this fires again on every update while the state stays active.
		if( RemainingTime <= 0.0f && !string.IsNullOrEmpty(FinishedEvent) )
		{
			if( FinishedEventStm == null )
			{
				TriggerEvent( FinishedEvent );
			}
			else
			{
				FinishedEventStm.TriggerEvent( FinishedEventState, FinishedEvent );
			}
		}
	}
}

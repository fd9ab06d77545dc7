using UnityEngine;

/// <summary>
/// Runtime link built by StateMachine.Start from a TransitionDef. Triggering the owning event only
/// sets TakeTransition; the state machine makes the switch on its next Update.
/// </summary>
public class Transition
{
	public State FromState;
	public State ToState;
	public bool TakeTransition;
}

/*
 * A serializable pair of state Guid strings that StateMachine.Start turns into runtime
 * transitions.
 */
using System;

[Serializable]
public class TransitionDef
{
    public string FromState;
    public string ToState;
}

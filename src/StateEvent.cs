/*
 * Named event that, when triggered, flags its runtime Transition to be taken; with no Transition
 * set it does nothing.
 */
using UnityEngine;

[System.Serializable]
public class StateEvent 
{
	public string		Name;
	public TransitionDef TransitionDef;

    [System.NonSerialized]
    public Transition   Transition;

    public void TriggerEvent()
    {
        if(Transition != null)
        {
            Transition.TakeTransition = true;
        }
    }
}

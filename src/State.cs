/*
 * Serializable state node that holds a name, an editor position and an event list. A runtime
 * Script attached through SetScript receives the enter, exit and update callbacks the state
 * forwards. Triggering an event only flags its Transition to be taken and does not change state
 * itself.
 */
using System.Collections.Generic;

using UnityEngine;

[System.Serializable]
public class State 
{
	// State name
	public string Name;

	// Guid
	public string Guid;

    // Position for editor
	public Vector2 Position;

    // List of events with attached transitions
	public List<StateEvent> Events;

    // The Guid of the script attached to this state
	public string ScriptGuid;

	/// <summary>
	/// Not serialized, so SetScript must be called again after loading; until then every callback
	/// does nothing.
	/// </summary>
	[System.NonSerialized]
	private Script Script;


	public void SetScript(Script script)
	{
		Script = script;
		script.ParentState = this;		
	}

	public void OnEnter()
	{
		if (Script != null)
		{
			Script.OnEnter();
		}
	}
	
	public void OnExit()
	{
		if (Script != null)
		{
			Script.OnExit();
		}
	}

	public void OnUpdate()
	{
		if (Script != null)
		{
			Script.OnUpdate();
		}
	}

	public void OnLateUpdate()
	{
		if (Script != null)
		{
			Script.OnLateUpdate();
		}
	}

	public void OnFixedUpdate()
	{
		if (Script != null)
		{
			Script.OnFixedUpdate();
		}
	}

	public StateEvent GetEvent( string eventName )
	{
		if( Events != null )
		{
			return Events.GetFirst( e => e != null && e.Name == eventName );
		}
		
		return null;
	}
		
	public bool HasEvent ( string eventName )
	{
		return GetEvent (eventName) != null;
	}

	public void AddEvent( StateEvent stateEvent )
	{
		if( Events == null )
		{
			Events = new List<StateEvent>();
		}

		Events.Add( stateEvent );
	}

	public void RemoveEvent( StateEvent stateEvent )
	{
		// Requires Events to exist; AddEvent creates the list, this does not.
		Events.Remove( stateEvent );
	}

	public void TriggerEvent(string eventName)
	{
		StateEvent stateEvent = GetEvent(eventName);
		
		if (stateEvent != null)
		{
			TriggerEvent (stateEvent);
		}
	}
	
	/// <summary>
	/// An event with no runtime Transition is ignored.
	/// </summary>
	public void TriggerEvent(StateEvent stateEvent)
	{
		var transition = stateEvent.Transition;
		if (transition != null)
		{
			transition.TakeTransition = true;
		}
	}
}

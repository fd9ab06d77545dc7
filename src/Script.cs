using UnityEngine;

/// <summary>
/// Behaviour attached to a State; the State forwards its lifecycle calls here.
/// </summary>
public abstract class Script : MonoBehaviour 
{
	[HideInInspector]
	public string Guid;
	
	// Set when the Script is assigned to a State
	[HideInInspector]
	public State ParentState;
	
	public virtual void OnEnter()
	{}
	
	public virtual void OnUpdate()
	{}
	
	public virtual void OnLateUpdate()
	{}
	
	public virtual void OnFixedUpdate()
	{}
	
	public virtual void OnExit()
	{}
	
	// Other functions you might need
	public void TriggerEvent( string eventName )
	{
		// Needs ParentState, which is only set by State.SetScript.
		ParentState.TriggerEvent( eventName );
	}
}

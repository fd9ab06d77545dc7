/*
 * Runs a graph of States whose events can lead to other states. Design-time data refers to states
 * by Guid: StartStateGuid names the entry state, and each event's TransitionDef holds the source
 * and target Guids. Start turns these into runtime Transition objects that hold State references,
 * and links each state to a Script component on the same GameObject. Each Update enters the start
 * state if no state is current; otherwise it takes the first event whose transition is flagged,
 * then runs the current state's OnUpdate. AddState and RemoveState keep StartStateGuid pointing at
 * an existing state as long as any remain.
 */
using UnityEngine;
using System.Collections.Generic;


//
// Stick this on a gameobject and it will run a state driven behaviour system
//
[RequireComponent (typeof(StateMachineScriptManager))]
public class StateMachine : MonoBehaviour
{
    [HideInInspector]
	public List<State>				States;
    [HideInInspector]
    public List<Script> Scripts;

	[HideInInspector]
	public State 					CurrentState { get; private set; }

	// Called when a state is changed
	public		delegate			void StateChangedDelegate(StateMachine stateMachine, string newStateName);
	/// <summary>
	/// Raised with the new state's name on each entry or change made through Update or
	/// SetCurrentState.
	/// </summary>
	public event 	StateChangedDelegate OnStateChangedEvent;
    [SerializeField]
    [HideInInspector]
    public string                   StartStateGuid;

    /// <summary>
    /// Counters for generated names; Unity does not serialize them, so name generation re-checks
    /// which names are already taken.
    /// </summary>
    private int StateUid;
    private int EventUid;
	// returns a state with the given name.
	public State GetState(string name)
	{
		if (States != null)
		{
			// Returns the first state with a matching name, or null when there is none.
			return States.Find( x => x.Name == name );	
		}
		return null;
	}

	// calls trigger on the state nominated
	public void TriggerEvent(string stateName, string eventName)
	{
		State state = GetState(stateName);
		if (state != null)
			state.TriggerEvent(eventName);
	}


	// triggers event on the "CurrentState"
	public void TriggerEvent(string eventName)
	{
		if (CurrentState != null)
			CurrentState.TriggerEvent (eventName);
	}

	void Start () 
	{	
		StateMachine[] stateMachines = gameObject.GetComponents<StateMachine>();
		if ( stateMachines.Length > 1)
		{
			Debug.LogError ("Should only have one StateMachine component per GameObject");
		}

        // Leaving no current state makes the first Update enter the start state.
        CurrentState = null;

        if (States == null)
            return;

        RebuildScriptList();

        // link scripts to states
        foreach (State state in States)
        {
            // A state's script is found by matching its Guid among the Script components gathered
            // by RebuildScriptList.
            if(!string.IsNullOrEmpty(state.ScriptGuid))
                state.SetScript(Scripts.GetFirst(s => s.Guid == state.ScriptGuid));

            if (state.Events == null) continue;
            foreach(var stateEvent in state.Events)
            {
                if (stateEvent == null)
                    continue;

                // Only a TransitionDef with a source Guid becomes a runtime transition; its source
                // is the owning state itself, and its target is looked up by Guid.
                if(stateEvent.TransitionDef != null && !string.IsNullOrEmpty(stateEvent.TransitionDef.FromState))
                {
                    Transition transition = new Transition();
                    transition.FromState = state;
                    transition.ToState = States.GetFirst(s => s.Guid == stateEvent.TransitionDef.ToState);
                    stateEvent.Transition = transition;
                }             
            }
        }
	}
    string GetUniqueStateName()
    {
        string name = string.Format("State_{0}", ++StateUid);

        // Names already in use are skipped: with State_1 and State_2 present and the counter at 0,
        // this tries State_1 and State_2 and returns State_3.
        while(States.Find((s)=> { return s.Name == name; } ) != null)
        {
            name = string.Format("State_{0}", ++StateUid);
        }

        return name;
    }

    public string GetUniqueStateEventName(State state)
    {
        string name = string.Format("Event_{0}", ++EventUid);

        if (state.Events == null)
            return name;

        // Works like the state-name loop, but only against the names of this state's events.
        while (state.Events.Find( (e)=> {return e.Name == name;} ) != null)
        {
            name = string.Format("Event_{0}", ++EventUid); 
        }

        return name;
    }


	public State AddState()
	{
		if (States == null)
			States = new List<State>();

		State state = new State ();
		state.Name = GetUniqueStateName();
        state.Guid = System.Guid.NewGuid().ToString();

        States.Add (state);

        // The first state added becomes the start state.
        if (States.Count == 1)
        {
            StartStateGuid = state.Guid;
        }

		return state;
	}

    public void RemoveState(State state)
    {
        if(state.Guid == StartStateGuid)
        {
            StartStateGuid = null;
        }

        States.Remove(state);

        // remove any transitions leading to the removed state
        foreach(var otherState in States)
        {
            if (otherState.Events == null)
                continue;

            foreach(var stateEvent in otherState.Events)
            {
                // Only design-time TransitionDefs that target the removed state are cleared; the
                // runtime Transition objects built in Start are not touched.
                if(stateEvent.TransitionDef != null && stateEvent.TransitionDef.ToState == state.Guid)
                {
                    stateEvent.TransitionDef = null;
                }
            }
        }

        state = null;

        // If the start state was removed, the first remaining state becomes the start state.
        if(StartStateGuid == null && States.Count > 0)
        {
            StartStateGuid = States[0].Guid;
        }
    }

    public void AddTransition(StateEvent stateEvent, State fromState, State toState)
    {
        TransitionDef transition = new TransitionDef();
        transition.FromState = fromState.Guid;
        transition.ToState = toState.Guid;

        stateEvent.TransitionDef = transition;
    }

    public void RemoveTransition(StateEvent stateEvent)
    {
        stateEvent.TransitionDef = null;
    }

    // Change state immediately to the nominated state. The new state will have its OnEnter invoked if requested.
	public bool SetCurrentState(string StateName, bool RunScriptOnEnter = true)
	{
      	// Switches without calling OnExit on the old state or checking transitions, and returns
      	// false if no state has that name.
      	State newState = GetState(StateName);
		if (newState != null)
		{
            CurrentState = newState;
            if (RunScriptOnEnter)
                CurrentState.OnEnter();

            PublishStateChangeEvent();

            return true;
        }

        return false;
    }

    void Update()
    {
        if(CurrentState == null)
        {
            // On the first frame the start state is entered and updated, and transition checks
            // wait until the next frame.
            CurrentState = States.GetFirst(s => s.Guid == StartStateGuid);
            if(CurrentState != null)
            {
                CurrentState.OnEnter();
                PublishStateChangeEvent();
                CurrentState.OnUpdate();
                return;
            }
        }

        if (CurrentState != null)
        {
            if (CurrentState.Events != null)
            {
                foreach (StateEvent stateEvent in CurrentState.Events)
                {
                    if (stateEvent == null)
                        continue;

                    Transition transition = stateEvent.Transition;
                    // The first flagged transition in event order wins, and then the flags on
                    // every state's transitions are cleared so that old requests do not fire
                    // later.
                    if (transition != null && transition.TakeTransition)
                    {
                        ClearTransitionFlags();

                        CurrentState.OnExit();
                        CurrentState = transition.ToState;
                        CurrentState.OnEnter();

                        PublishStateChangeEvent();
                        break;
                    }
                }
            }         

            // After a transition, the new state also gets its OnUpdate in the same frame.
            CurrentState.OnUpdate();
        }
    }

    void LateUpdate()
    {
        if (CurrentState != null)
            CurrentState.OnLateUpdate();
    }

    void FixedUpdate()
    {
        if (CurrentState != null)
            CurrentState.OnFixedUpdate();
    }

    void ClearTransitionFlags()
    {
        foreach (State state in States)
        {
            if (state == null || state.Events == null)
                continue;

            foreach (StateEvent stateEvent in state.Events)
            {
                Transition transition = stateEvent.Transition;
                if (transition != null)
                {
                    transition.TakeTransition = false;
                }
            }
        }
    }

    private void PublishStateChangeEvent()
    {
        if (OnStateChangedEvent != null)
            OnStateChangedEvent(this, CurrentState.Name);
    }

    public void RebuildScriptList()
    {
        Script[] foundScripts = gameObject.GetComponents<Script>();
        Scripts = new List<Script>(foundScripts.Length);
        Scripts.AddRange(foundScripts);

        // The gathered scripts are hidden from the Inspector, and the state machine reaches them
        // through its own list.
        Scripts.ForEach(s => s.hideFlags = s.hideFlags | HideFlags.HideInInspector);
    }
}

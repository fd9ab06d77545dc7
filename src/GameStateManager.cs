/*
 * Singleton component that holds the StateMachine on its own GameObject and, when showDebugGuiMenu
 * is on, draws a box listing the current state's events as buttons that fire them.
 */
using UnityEngine;

[RequireComponent (typeof (StateMachine))]
public class GameStateManager : ManualSingleton<GameStateManager>
{
	[SerializeField]
	private StateMachine stateMachine;

	public bool showDebugGuiMenu = true;

	public StateMachine StateMachine{ get { return stateMachine; } }

	public override void OnSingletonCreate()
	{
		base.OnSingletonCreate();
	
		if( !stateMachine )
		{
			stateMachine = GetComponent<StateMachine>();
		}
	}

	private void OnGUI()
	{
		if( showDebugGuiMenu )
		{
			var currentState = stateMachine.CurrentState;

			if( currentState != null )
			{
				// Box height is 30 pixels per event plus 30 for the title row, so three events
				// give 120.
				GUI.Box( new Rect(0, 0, 150, currentState.Events.Count * 30+30), currentState.Name );

				var rect = new Rect(10, 30, 130, 28);

				for (int i = 0, len = currentState.Events.Count; i<len; i++) 
				{
					if( GUI.Button(rect, currentState.Events[i].Name) )
					{
						stateMachine.TriggerEvent(currentState.Name, currentState.Events[i].Name);
					}

					// Shifting both edges by 30 moves the 28-pixel button down one row without
					// changing its height.
					rect.yMin+=30;
					rect.yMax+=30;
				}
			}
		}
	}
}

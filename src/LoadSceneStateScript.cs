/*
 * State script that loads SceneName on entry and then fires FinishedEvent straight away if one is
 * set.
 */
using UnityEngine;

public class LoadSceneStateScript : Script 
{
	public string SceneName;
	public string FinishedEvent;

	private AsyncOperation Op;
	
	public override void OnEnter()
	{
		if( !string.IsNullOrEmpty(SceneName) )
		{
			Application.LoadLevel(SceneName);

			if( !string.IsNullOrEmpty(FinishedEvent) )
			{
				TriggerEvent( FinishedEvent );
			}
		}
	}

	public override void OnUpdate ()
	{
	}
}

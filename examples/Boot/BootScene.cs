// The start's boot scene: builds the boot GameObject and its state graph as the Unity boot scene
// held them (no scene files exist here).
using UnityEngine;

public static class BootScene
{
	/// <summary>
	/// The states of the game flow, each with the scene its LoadSceneStateScript loads (null: no
	/// script), followed by its events as "Event>TargetState".
	/// </summary>
	private static readonly string[][] Graph =
	{
		new[] { "Boot", null, "OnLoaded>MainMenu", "JoinGame>Lobby" },
		new[] { "MainMenu", "MainMenu", "Quickmatch>CharacterSelect", "SinglePlayer>SPCharacterSelect", "Settings>Settings", "InviteAccepted>Lobby" },
		new[] { "Settings", "Settings", "Back>MainMenu", "Credits>Credits", "InviteAccepted>Lobby" },
		new[] { "Credits", "Credits", "Back>Settings", "InviteAccepted>Lobby" },
		new[] { "CharacterSelect", "CharacterSelect", "LevelSelect>LevelSelect", "Quit>MainMenu", "InviteAccepted>Lobby" },
		new[] { "Lobby", null, "LevelSelect>LevelSelect", "Quit>MainMenu", "InviteAccepted>Lobby" },
		new[] { "LevelSelect", "LevelSelect", "StartGame>Game", "Back>CharacterSelect", "CharacterSelect>CharacterSelect" },
		new[] { "Game", "Game", "MatchEnded>Results", "ForceQuit>MainMenu", "Back>MainMenu" },
		new[] { "Results", "Results", "Rematch>CharacterSelect", "Quit>MainMenu", "ForceQuit>MainMenu" },
		new[] { "SPCharacterSelect", "SPCharacterSelect", "LevelSelect>SPLevelSelect", "Quit>MainMenu" },
		new[] { "SPLevelSelect", "SPLevelSelect", "StartGame>GameSinglePlayer", "Back>SPCharacterSelect" },
		new[] { "GameSinglePlayer", "GameSinglePlayer", "MatchEnded>SPResults", "ForceQuit>MainMenu", "Back>MainMenu", "Restart>GameSinglePlayer" },
		new[] { "SPResults", "SPResults", "LevelSelect>SPLevelSelect", "CharacterSelect>SPCharacterSelect", "Restart>GameSinglePlayer", "Quit>MainMenu" },
	};

	/// <summary>
	/// Creates the boot object (GameStateManager, StateMachine, StateMachineScriptManager and the
	/// state scripts) with the game's state graph; the machine enters "Boot" on its first Update.
	/// </summary>
	public static GameObject Build()
	{
		GameObject boot = new GameObject("Boot");
		Object.DontDestroyOnLoad(boot);
		boot.AddComponent<GameStateManager>();
		StateMachine stateMachine = boot.GetComponent<StateMachine>();

		foreach (string[] row in Graph)
		{
			State state = stateMachine.AddState();
			state.Name = row[0];
			Script script = null;
			if (row[1] != null)
			{
				LoadSceneStateScript loader = boot.AddComponent<LoadSceneStateScript>();
				loader.SceneName = row[1];
				script = loader;
			}
			if (script != null)
			{
				script.Guid = System.Guid.NewGuid().ToString();
				state.ScriptGuid = script.Guid;
			}
		}

		foreach (string[] row in Graph)
		{
			State from = stateMachine.GetState(row[0]);
			for (int i = 2; i < row.Length; i++)
			{
				string[] parts = row[i].Split('>');
				StateEvent stateEvent = new StateEvent();
				stateEvent.Name = parts[0];
				from.AddEvent(stateEvent);
				stateMachine.AddTransition(stateEvent, from, stateMachine.GetState(parts[1]));
			}
		}

		// The boot state's AppLoadStateScript is not in the build yet: start in the main menu.
		stateMachine.StartStateGuid = stateMachine.GetState("MainMenu").Guid;
		return boot;
	}
}

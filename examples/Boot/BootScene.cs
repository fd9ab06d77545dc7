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
		new[] { "Game", "Game", "MatchEnded>Results", "ForceQuit>MainMenu" },
		new[] { "Results", "Results", "Rematch>CharacterSelect", "Quit>MainMenu", "ForceQuit>MainMenu" },
		new[] { "SPCharacterSelect", "SPCharacterSelect", "LevelSelect>SPLevelSelect", "Quit>MainMenu" },
		new[] { "SPLevelSelect", "SPLevelSelect", "StartGame>GameSinglePlayer", "Back>SPCharacterSelect" },
		new[] { "GameSinglePlayer", "GameSinglePlayer", "MatchEnded>SPResults", "ForceQuit>MainMenu", "Restart>GameSinglePlayer" },
		new[] { "SPResults", "SPResults", "LevelSelect>SPLevelSelect", "CharacterSelect>SPCharacterSelect", "Restart>GameSinglePlayer", "Quit>MainMenu" },
	};

	/// <summary>
	/// Creates the boot scene: the boot object (GameStateManager, StateMachine,
	/// StateMachineScriptManager and the state scripts) with the game's state graph, the managers
	/// and the splash. The machine enters "Boot" on its first Update.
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
			if (row[0] == "Boot")
			{
				script = boot.AddComponent<AppLoadStateScript>();
			}
			else if (row[1] != null)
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

		stateMachine.StartStateGuid = stateMachine.GetState("Boot").Guid;
		AddManagers(boot);
		AddSplash();
		return boot;
	}

	/// <summary>
	/// The input bindings the boot scene's InputManager held: each handle the code reads, on a
	/// generic control (see the "Keyboard Arrows" device for the keys).
	/// </summary>
	private static readonly string[][] Bindings =
	{
		new[] { "Horizontal", "LeftStickX" }, new[] { "Vertical", "LeftStickY" },
		new[] { "OK", "Action1" }, new[] { "Cancel", "Action2" }, new[] { "Back", "Action2" },
		new[] { "ContextX", "Action3" }, new[] { "ContextY", "Action4" },
		new[] { "ContextLB", "LeftBumper" }, new[] { "ContextRB", "RightBumper" },
		new[] { "PreviousItem", "LeftBumper" }, new[] { "NextItem", "RightBumper" },
		new[] { "Jump", "Action1" }, new[] { "Parry", "Action2" }, new[] { "Melee", "Action3" },
		new[] { "RangedAttack", "Action4" }, new[] { "UseItem", "RightTrigger" },
		new[] { "Pause", "Start" }, new[] { "Start", "Start" }, new[] { "Select", "Select" },
	};

	/// <summary>
	/// The managers the code finds rather than creates, kept across scenes under the boot object:
	/// the input device manager, the input bindings and the localisation with its language files.
	/// </summary>
	public static void AddManagers(GameObject boot)
	{
		SceneBuilder.Add<InControl.InControlManager>(new GameObject("InControl"));

		Ralritor.InputBinding[] bindings = new Ralritor.InputBinding[Bindings.Length];
		for (int i = 0; i < bindings.Length; i++)
		{
			bindings[i] = new Ralritor.InputBinding();
			bindings[i].Handle = Bindings[i][0];
			bindings[i].PrettyName = Bindings[i][0];
			bindings[i].GenericInput = (InControl.InputControlType)System.Enum.Parse(typeof(InControl.InputControlType), Bindings[i][1]);
		}
		GameObject input = new GameObject("InputManager");
		input.transform.parent = boot.transform;
		SceneBuilder.Add<Ralritor.InputManager>(input, "inputBindings", bindings);

		GameObject localisation = new GameObject("Localisation");
		localisation.transform.parent = boot.transform;
		TextAsset[] languages = { Resources.Load<TextAsset>("English"), Resources.Load<TextAsset>("French") };
		SceneBuilder.Add<Ralritor.Localisation>(localisation, "_languages", languages);
	}

	/// <summary>
	/// The boot scene's splash: the movie, the logo with its splats and the fade overlay.
	/// </summary>
	public static SplashScreenAnimation AddSplash()
	{
		GameObject splash = new GameObject("Splash");
		GameObject movie = SceneBuilder.Child(splash, "MovieSplash");
		movie.renderer.material.SetTexture("_MainTex", new MovieTexture());
		GameObject logoRoot = SceneBuilder.Child(splash, "LogoSplash", false);
		GameObject logo = SceneBuilder.Child(logoRoot, "Logo", false);
		GameObject splats = SceneBuilder.Child(logoRoot, "Splats", false);
		GameObject overlay = new GameObject("FadeOverlay");
		overlay.transform.parent = splash.transform;
		SpriteRenderer fade = overlay.AddComponent<SpriteRenderer>();
		fade.color = new Color(0, 0, 0, 0);
		return SceneBuilder.Add<SplashScreenAnimation>(splash,
			"team17SplashObject", movie, "ralritorSplashObject", logoRoot,
			"ralritorSplashLogoObject", logo, "ralritorSplashSplatsObject", splats, "_fadeOverlay", fade);
	}
}

/*
 * Builds a running local multiplayer match for tests: boot, prefabs, the game-load UI and a level
 * made from plain GameObjects, then starts the match through the gameplay manager. Start must run
 * first; it fills Pads, Stage and Log, which Tap, Play and Punch then rely on. Contacts are
 * simulated: Enter sends enter messages and remembers the pair, and SendStays resends stay each
 * physics step until Exit or until either side is destroyed. Add and View build each serialized
 * view field a component leaves unset as a blank child, recursing into the game's view classes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using InControl;
using UnityEngine;

/// <summary>
/// A started local match (network OFFLINE) built as the game-load scene, the level scene and the
/// prefabs held them, with blank art; the match is started through the gameplay manager's own path.
/// </summary>
public static class CardMatchScene
{
	/// <summary>
	/// Player i plays Characters[i], so with four entries Start supports at most four players.
	/// </summary>
	static readonly string[] Characters = { "AntiHero", "Neapolitan", "Werewanda", "Indie" };
	/// <summary>
	/// Collects every EngineHost log line from the moment the class is first used; Start clears it
	/// once boot reaches the main menu.
	/// </summary>
	public static readonly List<string> Log = new List<string>();
	public static InputDevice[] Pads;
	public static Level Stage;

	/// <summary>
	/// Pairs currently in contact, resent as stays on each physics step.
	/// </summary>
	static readonly List<Component[]> s_Overlaps = new List<Component[]>();
	// The game's view classes a scene holds under a serialized field (built as children).
	static readonly HashSet<Type> s_Views = new HashSet<Type> { typeof(RuleIcon), typeof(UIProgressBar), typeof(UISpriteBar),
		typeof(UISpriteSliced), typeof(UILabel), typeof(Ralritor.InputIcon), typeof(CharacterDisplay), typeof(MatchStatusUI),
		typeof(RuleChangeUI), typeof(HostMitigationUI), typeof(PlayerIndicator) };

	static CardMatchScene()
	{
		// The handler is subscribed once, so Log keeps collecting across tests until it is
		// cleared.
		EngineHost.Log += line => Log.Add(line);
	}

	public static GameplayManager Manager { get { return GameplayManager.Instance; } }

	/// <summary>
	/// Boots, takes the "Every Mode" preset with one game type (and the caller's edits), joins one
	/// pad per player and starts the match; returns the characters in player order.
	/// </summary>
	public static PlayerCharacter[] Start(int players, string gameType = "KingOfTheHill", Action<MatchSettings> edit = null)
	{
		// Contacts left over from an earlier match are dropped.
		s_Overlaps.Clear();
		RegisterPrefabs();
		StateMachine machine = BootScene.Build().GetComponent<StateMachine>();
		// Boot gets up to 1200 frames of 1/60 s to reach MainMenu.
		Until(() => machine.CurrentState != null && machine.CurrentState.Name == "MainMenu", 1200);
		Log.Clear();
		// From here on, each physics step resends the remembered contacts.
		EngineHost.PhysicsStep += SendStays;

		// The preset is copied before its cooldown, game type list and the caller's edits are
		// applied.
		MatchSettings settings = Config.Instance.GetMatchSettings("Every Mode").Copy();
		settings.ItemCooldownTime = 0.2f;
		settings.GameTypeHandles = new List<string> { gameType };
		edit?.Invoke(settings);
		Config.Instance.CurrentMatchSettings = settings;
		PlayerManager.Instance.clearPlayers();
		Pads = new InputDevice[players];
		for (int i = 0; i < players; i++)
		{
			// Each player gets its own pad, attached to InControl and tied to the player through
			// its SortOrder.
			Pads[i] = new InputDevice("Pad" + i);
			InControl.InputManager.AttachDevice(Pads[i]);
			PlayerManager.Instance.AddPlayer(Pads[i].SortOrder).CharacterDefinition = Config.Instance.GetCharacterDefinition(Characters[i]);
		}

		BuildGameLoadScene();
		// GameLoadAdditive's offline branch, then the level scene loaded additively.
		new GameObject("GameLoadAdditive").AddComponent<MultiplayerGameplayManager>();
		// The level is built after the manager exists; Until then waits up to 600 frames for the
		// manager to report it loaded.
		Stage = BuildLevel();
		Until(() => Manager.IsLoaded, 600);
		// What the countdown does: start, then set the starting game type at zero.
		Manager.CountDownStarted();
		Manager.SetStartingGameType();
		Until(() => Manager.HasGameStarted, 600);
		PlayerCharacter[] pcs = Manager.PlayerCharacters;
		// Sorted in place by player number, so index 0 is player 1, matching Pads[0].
		Array.Sort(pcs, (a, b) => a.Player.Number.CompareTo(b.Player.Number));
		return pcs;
	}

	public static void NoExceptions()
	{
		// Any logged line that starts with Exception fails the test.
		Xunit.Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
	}

	public static void Until(Func<bool> done, int maxFrames)
	{
		// Advances the engine by 1/60 s per frame. The check runs again after the loop, so a
		// condition met on the last step still passes; otherwise the TimeoutException carries the
		// whole log.
		for (int i = 0; i < maxFrames && !done(); i++)
			EngineHost.Step(1f / 60f);
		if (!done())
			throw new TimeoutException("Not reached in " + maxFrames + " frames:\n" + string.Join("\n", Log));
	}

	/// <summary>A press and release of one pad control over two frames.</summary>
	public static void Tap(int player, InputControlType control)
	{
		// The control reads 1 for one frame, then 0 for one.
		Pads[player].SetControl(control, 1f);
		EngineTest.Frames(1);
		Pads[player].SetControl(control, 0f);
		EngineTest.Frames(1);
	}

	/// <summary>What a pickup hands over.</summary>
	public static BaseRuleChange Give(PlayerCharacter pc, string handle)
	{
		// Creates the card from its handle and adds it to the character already selected.
		BaseRuleChange card = RuleChangeFactory.CreateRuleChange(handle);
		pc.AddAndSelect(card);
		return card;
	}

	/// <summary>The player plays the selected card; runs until the veto window and cooldown end.</summary>
	public static void Play(int player)
	{
		// RightTrigger plays the card; the wait on IsItemCooldown covers the 0.2 s cooldown Start
		// set.
		Tap(player, InputControlType.RightTrigger);
		Until(() => !Manager.IsItemCooldown, 600);
	}

	/// <summary>The attacker (facing right) holds melee for the given time with the victim one unit ahead.</summary>
	public static void Punch(int attacker, PlayerCharacter victim, float hold)
	{
		// The attacker's character is found through its pad's sort order, and the victim is moved
		// one unit to its right.
		PlayerCharacter pc = Manager.GetPlayerCharacter(PlayerManager.Instance.PlayerFromInputDeviceNumber(Pads[attacker].SortOrder));
		victim.SetPlayerPosition(pc.transform.position + Vector3.right);
		Pads[attacker].SetControl(InputControlType.Action3, 1f);
		EngineTest.Seconds(hold);
		Pads[attacker].SetControl(InputControlType.Action3, 0f);
		EngineTest.Seconds(0.6f);
	}

	/// <summary>Trigger contact as the engine reports it: enter now, stay each physics step.</summary>
	public static void Enter(Component a, Component b)
	{
		// The pair is stored in the order given, and Exit must name it in the same order to remove
		// it.
		Send("OnTriggerEnter", a, b);
		s_Overlaps.Add(new[] { a, b });
	}

	public static void Exit(Component a, Component b)
	{
		// Removed before the exit message, so no stay follows the exit.
		s_Overlaps.RemoveAll(p => p[0] == a && p[1] == b);
		Send("OnTriggerExit", a, b);
	}

	static void SendStays()
	{
		// Pairs with a destroyed side are dropped, since Unity's bool is false for destroyed
		// objects. The loop runs over a copy because a message handler may call Enter or Exit and
		// change the list.
		s_Overlaps.RemoveAll(p => !p[0] || !p[1]);
		foreach (Component[] pair in s_Overlaps.ToArray())
			Send("OnTriggerStay", pair[0], pair[1]);
	}

	static void Send(string message, Component a, Component b)
	{
		// Each side's first collider, on itself or in its children, receives the message along
		// with the other side's collider.
		Collider ca = a.GetComponentInChildren<Collider>(), cb = b.GetComponentInChildren<Collider>();
		EngineTest.Send(ca.gameObject, message, cb);
		EngineTest.Send(cb.gameObject, message, ca);
	}

	public static T Find<T>() where T : UnityEngine.Object
	{
		// Returns null when no object of that type exists.
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	#region scene and prefab objects

	/// <summary>
	/// SceneBuilder.Add with every serialized view field not given (engine components, objects,
	/// transforms and the game's view classes) held by a blank child object.
	/// </summary>
	public static T Add<T>(GameObject go, params object[] fields) where T : Component
	{
		// The given pairs come first and view pairs are appended after them; the combined list
		// then goes to SceneBuilder.Add.
		List<object> all = new List<object>(fields);
		HashSet<string> given = new HashSet<string>();
		for (int i = 0; i < fields.Length; i += 2)
			given.Add((string)fields[i]);
		// Walks T and its base classes up to MonoBehaviour or Component, reading only the fields
		// each class declares.
		for (Type t = typeof(T); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				// Skips given names, [NonSerialized] fields and non-public fields without
				// [SerializeField]; the field's current value is not consulted.
				if (given.Contains(f.Name) || f.IsDefined(typeof(NonSerializedAttribute)) || (!f.IsPublic && !f.IsDefined(typeof(SerializeField))))
					continue;
				// Array fields get six elements, named after the field plus 0 to 5.
				object view = f.FieldType.IsArray ? Views(f.FieldType.GetElementType(), go, f.Name, 6) : View(f.FieldType, go, f.Name);
				if (view != null)
				{
					all.Add(f.Name);
					all.Add(view);
				}
			}
		}
		return SceneBuilder.Add<T>(go, all.ToArray());
	}

	public static T Child<T>(GameObject parent, string name, params object[] fields) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return Add<T>(go, fields);
	}

	static object View(Type type, GameObject parent, string name)
	{
		// Engine types count only if they are in the UnityEngine namespace and are GameObject or a
		// Component; any other type must be listed in s_Views, else null is returned and nothing
		// is created.
		bool engine = type.Namespace == "UnityEngine" && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type));
		if (!engine && !s_Views.Contains(type))
			return null;
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		if (type == typeof(GameObject))
			return go;
		if (type == typeof(Transform))
			return go.transform;
		// Text fields get a MeshRenderer and a TextMesh showing 0; a TextMesh field returns that
		// TextMesh, while a UILabel goes on through Add on top of it.
		if (type == typeof(UILabel) || type == typeof(TextMesh))
		{
			SceneBuilder.Add<MeshRenderer>(go);
			TextMesh text = SceneBuilder.Add<TextMesh>(go);
			text.text = "0";
			if (type == typeof(TextMesh))
				return text;
		}
		// Other types go through Add<type> by reflection, so a view's own view fields are built
		// recursively, with no depth limit.
		MethodInfo add = typeof(CardMatchScene).GetMethod("Add").MakeGenericMethod(type);
		return add.Invoke(null, new object[] { go, new object[0] });
	}

	static Array Views(Type type, GameObject parent, string name, int count)
	{
		// One View call checks that the element type is buildable; the object it creates stays as
		// an extra child named after the field, beside name0 to name(count-1).
		if (View(type, parent, name) == null)
			return null;
		Array array = Array.CreateInstance(type, count);
		for (int i = 0; i < count; i++)
			array.SetValue(View(type, parent, name + i), i);
		return array;
	}

	/// <summary>A prefab registered under its Resources name; its scripts wake only in copies.</summary>
	static void Prefab(string name, Action<GameObject> build)
	{
		GameObject root = new GameObject(name);
		// Builders add components while the root is inactive, so no Awake runs during building or
		// registration.
		root.SetActive(false);
		build(root);
		EngineHost.RegisterResource(name, root);
		root.SetActive(true);
	}

	static T Trigger<T>(GameObject go) where T : Collider
	{
		// Adds a collider of type T and marks it as a trigger.
		T c = go.AddComponent<T>();
		c.isTrigger = true;
		return c;
	}

	static void RegisterPrefabs()
	{
		Prefab("PlayerCharacter", go =>
		{
			// In combat the player prefab ignores only layer 0 (mask 1).
			go.tag = "Player";
			go.AddComponent<CharacterController>();
			Add<CharacterMovement>(go, "activePlatform", null);
			Add<CharacterCombat>(go, "_combatLayersToIgnore", (LayerMask)1);
			Add<PlayerCharacter>(go);
		});
		foreach (string handle in Characters)
		{
			Prefab(handle + "Avatar", go =>
			{
				Animator animator = go.AddComponent<Animator>();
				// Impact appears on two layers, and twice on layer 1 with different clips.
				animator.AddState(0, "Spawn", 0.5f, "Spawn");
				animator.AddState(0, "Death", 0.5f, "Death");
				animator.AddState(0, "Impact", 0.3f, "HeavyImpact");
				animator.AddState(1, "CombatNullState", 0f, null);
				animator.AddState(1, "Impact", 0.2f, "LightImpact1");
				animator.AddState(1, "Impact", 0.2f, "LightImpact2");
				animator.AddState(2, "ItemCarryDefaultState", 0f, null);
				// The mesh child's renderer gets an outline colour and width, and both
				// ModelOutline and the avatar point at this child.
				GameObject mesh = new GameObject("Mesh");
				mesh.transform.parent = go.transform;
				MeshRenderer renderer = mesh.AddComponent<MeshRenderer>();
				renderer.material.SetColor("_OutlineColor", Color.black);
				renderer.material.SetFloat("_Outline", 0.005f);
				Add<ModelOutline>(mesh, "_renderer", renderer);
				Add<CharacterAvatar>(go, "_animator", animator, "_mesh", mesh.transform);
			});
		}
		Prefab("Ranged", go => { Trigger<SphereCollider>(go); Add<Projectile>(go, "_mask", (LayerMask)1); });
		Prefab("ChargeUp", go => Child<ParticleSystem>(go, "PulseingSphere"));
		Prefab("Indicator", go => Add<PlayerIndicator>(go));
		Prefab("RuleChangePickUp", go => { Trigger<BoxCollider>(go); Add<RuleChangePickUp>(go); });
		Prefab("KOTH", go => { Trigger<BoxCollider>(go); Add<Hill>(go); });
		Prefab("Oddball", go => { go.AddComponent<Rigidbody>(); Trigger<SphereCollider>(go); Add<Oddball>(go); });
		Prefab("Ball", go => { go.AddComponent<Rigidbody>(); Trigger<SphereCollider>(go); Add<Ball>(go); });
		// The hoop's ring is a child with its own trigger, linked back to the Hoop on the root
		// through Parent.
		Prefab("Hoop", go => { HoopTrigger ring = Child<HoopTrigger>(go, "Ring"); ring.Parent = Add<Hoop>(go); Trigger<BoxCollider>(ring.gameObject); });
		// Coin and DamagedCoin are built the same way.
		foreach (string coin in new[] { "Coin", "DamagedCoin" })
			Prefab(coin, go => { go.AddComponent<Rigidbody>(); Trigger<SphereCollider>(go); Add<Coin>(go); });
		Prefab("HotPotato", go => { SceneBuilder.Add<MeshRenderer>(go); Add<HotPotatoObject>(go); });
		Prefab("HeadhunterScalpTraker", go => Add<HeadhunterScalpTraker>(go));
		Prefab("RaceCheckpoint", go => { Trigger<BoxCollider>(go); Add<RaceCheckpoint>(go); });
		Prefab("DominationArea", go => { Trigger<BoxCollider>(go); Add<DominationArea>(go); });
	}

	/// <summary>The game-load scene's gameplay UI and disable timers.</summary>
	static void BuildGameLoadScene()
	{
		// The timers are built through Child, so their own view fields are filled; GameplayTimers
		// itself goes through SceneBuilder.Add with only these three fields.
		GameObject timers = new GameObject("GameplayTimers");
		SceneBuilder.Add<GameplayTimers>(timers,
			"_doubleJumpDisabledTimer", Child<CountdownTimer>(timers, "DoubleJumpTimer"),
			"_rangedDisabledTimer", Child<CountdownTimer>(timers, "RangedTimer"),
			"_meleeDisabledTimer", Child<CountdownTimer>(timers, "MeleeTimer"));

		GameObject ui = new GameObject("GameplayUI");
		CharacterDisplay[] displays = new CharacterDisplay[4];
		for (int i = 0; i < displays.Length; i++)
		{
			displays[i] = Child<CharacterDisplay>(ui, "CharacterDisplay" + i);
			// _disconnectedText exists as a blank child created by Add, and it is hidden from the
			// start.
			displays[i].transform.Find("_disconnectedText").gameObject.SetActive(false);
		}
		List<Transform> ruleParents = new List<Transform>();
		// Six rule slots as bare Transforms under the UI.
		for (int i = 0; i < 6; i++)
			ruleParents.Add((Transform)View(typeof(Transform), ui, "RuleSlot" + i));
		MatchStatusUI status = Child<MatchStatusUI>(ui, "MatchStatus", "_ruleParents", ruleParents);
		// View builds a TextMesh child, and _ruleTextMesh takes its GameObject.
		GameObject ruleText = ((TextMesh)View(typeof(TextMesh), ui, "RuleText")).gameObject;
		RuleChangeUI ruleChanges = Child<RuleChangeUI>(ui, "RuleChanges", "_ruleTextMesh", ruleText);
		// The card glow and the overrule text show only while their animations play.
		foreach (string hidden in new[] { "_cardGlow", "_overruledText" })
			ruleChanges.transform.Find(hidden).gameObject.SetActive(false);
		Add<GameplayUI>(ui, "_characterDisplays", displays, "_matchStatus", status, "_ruleChanges", ruleChanges);
	}

	static Transform Spawns(GameObject level, string name, params float[] xy)
	{
		// xy holds x,y pairs, one child per pair named name plus the pair index, e.g. (-6,0)
		// becomes PlayerSpawns0; with no pairs it returns an empty root, and an odd count throws
		// on the missing y.
		Transform root = new GameObject(name).transform;
		root.parent = level.transform;
		for (int i = 0; i < xy.Length; i += 2)
		{
			Transform spawn = new GameObject(name + i / 2).transform;
			spawn.parent = root;
			spawn.position = new Vector3(xy[i], xy[i + 1], 0f);
		}
		return root;
	}

	/// <summary>The level scene: spawn roots for each mode, camera, lights and a floor.</summary>
	static Level BuildLevel()
	{
		GameObject level = new GameObject("Level");
		GameObject cam = new GameObject("Camera");
		cam.transform.parent = level.transform;
		// The camera is at z=-30, in front of the z=0 plane all spawns use.
		cam.transform.position = new Vector3(0f, 2f, -30f);
		cam.AddComponent<Camera>();
		GameplayCamera gameplayCamera = cam.AddComponent<GameplayCamera>();
		GameObject lighting = new GameObject("Lighting");
		lighting.transform.parent = level.transform;
		for (int i = 0; i < 2; i++)
			Child<Light>(lighting, "Light" + i);
		// LevelLighting is added after its two Light children exist.
		lighting.AddComponent<LevelLighting>();
		GameObject floor = new GameObject("Floor");
		floor.transform.parent = level.transform;
		floor.transform.position = new Vector3(0f, -1.5f, 0f);
		// The floor's top face is at y=-1 and spans x from -30 to 30.
		floor.AddComponent<BoxCollider>().size = new Vector3(60f, 1f, 2f);
		// Three race checkpoints at y=4, passed to Level as an array of their transforms rather
		// than as their parent.
		Transform race = Spawns(level, "RaceCheckpoints", -9, 4, 0, 4, 9, 4);
		// Level is added through SceneBuilder.Add rather than Add, so this class builds no blank
		// views for its other fields. The four player spawns sit at x = -6, -2, 2 and 6.
		return SceneBuilder.Add<Level>(level,
			"_camera", gameplayCamera,
			"_roundObjectStorage", Spawns(level, "RoundObjects"),
			"_playerSpawns", Spawns(level, "PlayerSpawns", -6, 0, -2, 0, 2, 0, 6, 0),
			"_itemSpawns", Spawns(level, "ItemSpawns", -4, 3, 4, 3),
			"_hillSpawns", Spawns(level, "HillSpawns", -8, 2, 8, 2),
			"_coinSpawns", Spawns(level, "CoinSpawns", -10, 1, 0, 1, 10, 1),
			"_oddballSpawns", Spawns(level, "OddballSpawns", 0, 5),
			"_hoopSpawns", Spawns(level, "HoopSpawns", -12, 6, 12, 6),
			"_raceCheckpointSpawns", new[] { race.GetChild(0), race.GetChild(1), race.GetChild(2) },
			"_dominationSpawns", Spawns(level, "DominationSpawns", -10, 0, 0, 0, 10, 0));
	}

	#endregion
}

/*
 * Builds the single-player campaign's scenes and prefabs from plain GameObjects and registers them
 * with EngineHost by name. RegisterScenes registers the avatar and hill prefabs and one builder
 * method per scene, and the four level names share the Level builder. RegisterPrefabs adds the
 * prefabs that are loaded later. Every builder attaches game components through Auto. Auto adds
 * each component while its object is inactive, writes the caller's name/value pairs, then fills
 * each still-empty serialized reference with a blank child through Blank, recursing into
 * MonoBehaviour children; Skip names the types left empty.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Ralritor;
using UnityEngine;

/// <summary>
/// The single-player scenes' and prefabs' objects as the scenes held them, with blank art: every
/// serialized reference a scene fills is a blank child of the right type unless given.
/// </summary>
public static class CampaignScenes
{
	/// <summary>
	/// Eleven character handles; RegisterScenes registers one "&lt;handle&gt;Avatar" prefab per
	/// entry, e.g. "PirateAvatar".
	/// </summary>
	public static readonly string[] Handles = { "AntiHero", "Neapolitan", "Werewanda", "Indie", "Bunny", "Judge", "Wobot", "Pirate", "ComingSoon", "AI", "Random" };

	/// <summary>
	/// The prefabs the code loads by name but boot does not preload; after boot, as their scripts
	/// read the loaded config.
	/// </summary>
	public static void RegisterPrefabs()
	{
		// Each call pairs a Resources name with a prefab object built on the spot; any arguments
		// after the name are name/value pairs handed to Auto.
		EngineHost.RegisterResource("PlayerMenuItem", Prefab<MenuInput>("PlayerMenuItem"));
		// _popupIcons is given a three-slot array of null sprites, so Auto counts it as given and
		// builds nothing for it.
		EngineHost.RegisterResource("QuitGameDialog", Prefab<QuitGameDialog>("QuitGameDialog", "_popupIcons", new Sprite[3]));
		EngineHost.RegisterResource("LevelTransition", Prefab<LevelTransition>("LevelTransition"));
		EngineHost.RegisterResource("PlayerCharacter", Character<PlayerCharacter>("PlayerCharacter"));
		EngineHost.RegisterResource("EnemyCharacter", Character<EnemyCharacter>("EnemyCharacter"));
		EngineHost.RegisterResource("Indicator", Prefab<PlayerIndicator>("Indicator"));
		EngineHost.RegisterResource("AIIndicator", Prefab<PlayerIndicator>("AIIndicator"));
		// The projectile object is built by hand: the collider and NetworkView are added before
		// the Projectile, and ~0 sets every bit so its mask covers all layers.
		GameObject ranged = new GameObject("Ranged");
		ranged.AddComponent<SphereCollider>();
		ranged.AddComponent<NetworkView>();
		Auto<Projectile>(ranged, "_mask", (LayerMask)(~0));
		EngineHost.RegisterResource("Ranged", ranged);
		EngineHost.RegisterResource("RuleChangePickUp", Prefab<RuleChangePickUp>("RuleChangePickUp"));
	}

	/// <summary>
	/// The scenes, and the prefabs boot preloads (avatars, the hill).
	/// </summary>
	public static void RegisterScenes()
	{
		// RegisterScene takes a builder method rather than an object, so scenes are built when
		// loaded; the four level names all use Level and get the same layout.
		foreach (string handle in Handles)
			EngineHost.RegisterResource(handle + "Avatar", Avatar(handle + "Avatar"));
		EngineHost.RegisterResource("KOTH", Prefab<Hill>("KOTH"));
		EngineHost.RegisterScene("MainMenu", MainMenu);
		EngineHost.RegisterScene("SPCharacterSelect", CharacterSelect);
		EngineHost.RegisterScene("SPLevelSelect", LevelSelect);
		EngineHost.RegisterScene("GameSinglePlayer", Game);
		foreach (string level in new[] { "Rooftops", "Factory", "Castle", "Harbour" })
			EngineHost.RegisterScene(level, Level);
		EngineHost.RegisterScene("SPResults", Results);
	}

	static void MainMenu()
	{
		GameObject root = new GameObject("MainMenu");
		List<object> fields = new List<object>();
		// fields collects alternating name and value entries, the layout Auto expects; each menu
		// item becomes a child holding a UIMenuItem.
		foreach (string item in new[] { "_multiplayerItem", "_singlePlayerItem", "_settingsItem", "_exitItem" })
			fields.AddRange(new object[] { item, Auto<UIMenuItem>(SceneBuilder.Child(root, item)) });
		// Seven avatars are built fresh for the images, independent of Handles, and each lands
		// under the menu root as the field _characterImage<name>.
		foreach (string image in new[] { "WereWanda", "Indie", "Bunny", "Sasol", "AntiHero", "Nea", "FP" })
			fields.AddRange(new object[] { "_characterImage" + image, Parented(Avatar(image), root) });
		Auto<MainMenu>(root, fields.ToArray());
	}

	static void CharacterSelect()
	{
		GameObject root = new GameObject("SPCharacterSelect");
		List<SPCharacterSelectShelf> shelves = new List<SPCharacterSelectShelf>();
		// Two shelves of seven panels; the second row is Pirate followed by six ComingSoon
		// entries, so several panels share the name ComingSoon.
		string[][] rows = { new[] { "AntiHero", "Neapolitan", "Werewanda", "Indie", "Bunny", "Judge", "Wobot" },
			new[] { "Pirate", "ComingSoon", "ComingSoon", "ComingSoon", "ComingSoon", "ComingSoon", "ComingSoon" } };
		foreach (string[] row in rows)
		{
			GameObject shelf = SceneBuilder.Child(root, "Shelf");
			List<SPCharacterSelectPanel> panels = new List<SPCharacterSelectPanel>();
			foreach (string handle in row)
			{
				GameObject panel = SceneBuilder.Child(shelf, handle);
				// Each panel's select prompt is an InputIcon child, passed as its GameObject.
				panels.Add(Auto<SPCharacterSelectPanel>(panel, "_avatarHandle", handle,
					"_selectCharacterText", Auto<InputIcon>(SceneBuilder.Child(panel, "Select")).gameObject));
			}
			shelves.Add(Auto<SPCharacterSelectShelf>(shelf, "_panels", panels));
		}
		Auto<SPCharacterSelectLogic>(root, "_shelves", shelves);
	}

	static void LevelSelect()
	{
		GameObject root = new GameObject("SPLevelSelect");
		GameObject container = SceneBuilder.Child(root, "LevelPanels");
		// A 2×2 grid whose panels are named Level<row><col>, so Level00 is row 0 column 0 and
		// Level10 is row 1 column 0, the names the tests look up.
		SPLevelPanelArray2D grid = new SPLevelPanelArray2D { rows = new SPLevelPanelArray2D.SPLevelPanelArray1D[2] };
		for (int r = 0; r < 2; r++)
		{
			grid.rows[r] = new SPLevelPanelArray2D.SPLevelPanelArray1D { cols = new SPLevelSelectPanel[2] };
			for (int c = 0; c < 2; c++)
			{
				GameObject panel = SceneBuilder.Child(container, "Level" + r + c);
				grid.rows[r].cols[c] = Auto<SPLevelSelectPanel>(panel,
					"_highlightIcon", Stamp(panel, "Highlight"), "_selectedIcon", Stamp(panel, "Selected"));
			}
		}
		Auto<SPLevelSelectLogic>(root, "_levelPanels", grid, "_levelPanelsContainer", container.transform);
	}

	/// <summary>
	/// Builds a named icon under a level panel, with a Number text child passed as its
	/// _characterPlayerNumber.
	/// </summary>
	static LevelSelectPlayerIcon Stamp(GameObject parent, string name)
	{
		GameObject go = SceneBuilder.Child(parent, name, false);
		return Auto<LevelSelectPlayerIcon>(go, "_characterPlayerNumber", LocalMatchScenes.Text(go, "Number").gameObject);
	}

	static void Game()
	{
		GameObject root = new GameObject("GameSinglePlayer");
		GameObject card = SceneBuilder.Child(root, "CountdownCard", false);
		LocalMatchScenes.Text(card, "Number", "3");
		// The countdown card starts out showing 3 in its Number child.
		Auto<SinglePlayerGameLoadAdditive>(root, "countdownCard", card);

		GameObject ui = new GameObject("GameplayUI");
		// Six end-game countdown objects, named Number1 through Number6.
		GameObject[] numbers = new GameObject[6];
		for (int i = 0; i < numbers.Length; i++)
			numbers[i] = SceneBuilder.Child(ui, "Number" + (i + 1), false);
		// Four score displays, P1 to P4, each with a score text of 0 and a Disconnected child.
		CharacterDisplay[] displays = new CharacterDisplay[4];
		for (int i = 0; i < displays.Length; i++)
		{
			GameObject display = SceneBuilder.Child(ui, "P" + (i + 1));
			displays[i] = Auto<CharacterDisplay>(display, "_scoreTextMesh", LocalMatchScenes.Text(display, "Score", "0"), "_disconnectedText", SceneBuilder.Child(display, "Disconnected", false));
		}
		GameObject rules = SceneBuilder.Child(ui, "RuleChanges");
		Auto<GameplayUI>(ui, "_characterDisplays", displays, "_endGameCountdownNumbers", numbers,
			"_ruleChanges", Auto<RuleChangeUI>(rules, "_ruleTextMesh", LocalMatchScenes.Text(rules, "RuleText").gameObject));

		GameObject timers = new GameObject("GameplayTimers");
		// CountdownTimer is in Skip, so Auto would leave these fields empty; three timers are
		// added to the same object and passed explicitly.
		Auto<GameplayTimers>(timers, "_doubleJumpDisabledTimer", timers.AddComponent<CountdownTimer>(),
			"_rangedDisabledTimer", timers.AddComponent<CountdownTimer>(), "_meleeDisabledTimer", timers.AddComponent<CountdownTimer>());
	}

	/// <summary>
	/// A challenge level: the player's spawn, two hill spawns, a floor, two enemy spawns and a card
	/// spot.
	/// </summary>
	static void Level()
	{
		GameObject root = new GameObject("Level");
		GameObject camera = new GameObject("Camera");
		camera.transform.parent = root.transform;
		// The camera sits 25 units back from the z=0 plane the spawn points use.
		camera.transform.position = new Vector3(0f, 3f, -25f);
		camera.AddComponent<Camera>();
		// Points returns a parent Transform: one player spawn at x=-2, and hill spawns at x=0 and
		// x=12.
		Auto<Level>(root, "_camera", camera.AddComponent<GameplayCamera>(),
			"_playerSpawns", Points(root, "PlayerSpawns", -2f), "_hillSpawns", Points(root, "HillSpawns", 0f, 12f));
		GameObject floor = new GameObject("Floor");
		floor.transform.parent = root.transform;
		floor.transform.position = new Vector3(0f, -1.5f, 0f);
		// Centred at y=-1.5 with height 1, the floor's top face is at y=-1, spanning x from -30 to
		// 30.
		floor.AddComponent<BoxCollider>().size = new Vector3(60f, 1f, 4f);
		// Two enemy spawn markers at x=4 and x=8.
		foreach (float x in new[] { 4f, 8f })
		{
			GameObject spawn = new GameObject("EnemySpawn");
			spawn.transform.parent = root.transform;
			spawn.transform.position = new Vector3(x, 0f, 0f);
			spawn.AddComponent<EnemySpawn>();
		}
		GameObject spot = new GameObject("ItemSpawner");
		spot.transform.parent = root.transform;
		spot.transform.position = new Vector3(-6f, 0f, 0f);
		Auto<ItemSpawner>(spot, "_ruleChangeHandles", new List<string> { "DoublePointValue", "SetPointValue10" });
	}

	/// <summary>
	/// Creates a parent under parent and one child per x on the x axis, named name plus x, e.g.
	/// "HillSpawns12"; with no xs it returns an empty parent.
	/// </summary>
	static Transform Points(GameObject parent, string name, params float[] xs)
	{
		GameObject root = new GameObject(name);
		root.transform.parent = parent.transform;
		foreach (float x in xs)
		{
			GameObject point = new GameObject(name + x);
			point.transform.parent = root.transform;
			point.transform.position = new Vector3(x, 0f, 0f);
		}
		return root.transform;
	}

	static void Results()
	{
		GameObject root = new GameObject("SPResults");
		// Five stat boxes, Stat0 to Stat4, which the results tests read by name.
		SinglePlayerResultsGameStat[] stats = new SinglePlayerResultsGameStat[5];
		for (int i = 0; i < stats.Length; i++)
			stats[i] = Auto<SinglePlayerResultsGameStat>(SceneBuilder.Child(root, "Stat" + i));
		GameObject podium = SceneBuilder.Child(root, "PlayerPodium");
		// The bar gets its SpriteRenderer before Auto runs, because Auto's UIProgressBar step
		// falls back to a SpriteRenderer on the same object when _renderer is empty.
		GameObject bar = new GameObject("PointsBar");
		bar.transform.parent = podium.transform;
		bar.AddComponent<SpriteRenderer>();
		Auto<SinglePlayerResultsPanel>(podium, "_shelfTop", Sprite(podium, "ShelfTop"), "_shelfBase", Sprite(podium, "ShelfBase"),
			"_pointsBar", Auto<UIProgressBar>(bar));
		GameObject gold = SceneBuilder.Child(root, "GoldPodium");
		// The gold podium sits 8 units above the results root.
		gold.transform.localPosition = new Vector3(0f, 8f, 0f);
		// The panel Auto put on podium is fetched again with GetComponent, since its return value
		// was not kept.
		Auto<SinglePlayerResultsLogic>(root, "_resultStatBoxes", stats, "_playerPodium", podium.GetComponent<SinglePlayerResultsPanel>(),
			"_goldPodium", gold, "_inputGameObject", SceneBuilder.Child(root, "Input", false));
	}

	/// <summary>
	/// Adds a child with a SpriteRenderer and returns the child object, not the renderer.
	/// </summary>
	static GameObject Sprite(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.AddComponent<SpriteRenderer>();
		return go;
	}

	// Prefabs

	static GameObject Avatar(string name)
	{
		// States are added on animator layers 0 to 2, then the animator goes to CharacterAvatar as
		// _animator; the caller decides whether to register or parent the result.
		GameObject go = new GameObject(name);
		Animator animator = go.AddComponent<Animator>();
		animator.AddState(0, "Idle", 0f, null);
		animator.AddState(0, "Spawn", 0.5f, "Spawn");
		animator.AddState(0, "Death", 0.5f, "Death");
		animator.AddState(1, "CombatNullState", 0f, null);
		animator.AddState(1, "Melee", 0.3f, "Melee");
		animator.AddState(2, "ItemCarryDefaultState", 0f, null);
		Auto<CharacterAvatar>(go, "_animator", animator);
		return go;
	}

	static GameObject Character<T>(string name) where T : PlayerCharacter
	{
		// The object stays inactive while its components are added, so no Awake runs until the
		// final SetActive(true). Auto's own deactivate-and-restore keeps it inactive meanwhile,
		// because activeSelf is already false.
		GameObject go = new GameObject(name);
		go.tag = "Player";
		go.SetActive(false);
		go.AddComponent<CharacterController>();
		// activePlatform is passed as null so Auto counts it as given and builds no blank for it.
		Auto<CharacterMovement>(go, "activePlatform", null);
		// All bits set: the combat mask covers every layer.
		Auto<CharacterCombat>(go, "_combatLayersToIgnore", (LayerMask)(~0));
		// T is added with a plain AddComponent, so its own serialized references are not
		// blank-filled.
		go.AddComponent<T>();
		go.SetActive(true);
		return go;
	}

	static GameObject Prefab<T>(string name, params object[] fields) where T : Component
	{
		GameObject go = new GameObject(name);
		Auto<T>(go, fields);
		return go;
	}

	static GameObject Parented(GameObject go, GameObject parent)
	{
		go.transform.parent = parent.transform;
		return go;
	}

	// The blank filler

	static readonly MethodInfo AddMethod = typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes);

	/// <summary>
	/// Adds T with the given serialized fields before Awake, and fills every other serialized
	/// reference still empty with a blank child of its type.
	/// </summary>
	public static T Auto<T>(GameObject go, params object[] fields) where T : Component
	{
		// The public entry starts the blank fill at depth 0.
		return (T)Auto(typeof(T), go, 0, fields);
	}

	/// <summary>
	/// The fields array alternates names and values; each pair is written with SceneBuilder.Set and
	/// recorded in given, so the fill pass leaves it alone.
	/// </summary>
	static Component Auto(Type type, GameObject go, int depth, object[] fields)
	{
		// Deactivating around the add holds back the component's Awake until given fields and
		// blanks are in place; activeSelf is restored at the end, so an object that came in
		// inactive stays inactive.
		bool active = go.activeSelf;
		go.SetActive(false);
		Component component = (Component)AddMethod.MakeGenericMethod(type).Invoke(go, null);
		HashSet<string> given = new HashSet<string>();
		for (int i = 0; i < fields.Length; i += 2)
		{
			SceneBuilder.Set(component, (string)fields[i], fields[i + 1]);
			given.Add((string)fields[i]);
		}
		// Walks from type up through its base classes, stopping before MonoBehaviour, and reads
		// only the fields each class declares itself. The check is on type, not t, so a UILabel
		// gets no blanks at all.
		for (Type t = type; type != typeof(UILabel) && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				// Readonly fields, names already given, and non-public fields without
				// [SerializeField] are left alone.
				if (given.Contains(f.Name) || f.IsInitOnly || (!f.IsPublic && !f.IsDefined(typeof(SerializeField))))
					continue;
				object value = f.GetValue(component);
				// A Unity object counts as present only if its bool conversion is true, so a
				// destroyed reference is refilled; any other value counts as present when not
				// null.
				if (value is UnityEngine.Object o ? (bool)o : value != null)
					continue;
				// Blank returns null for types it will not build, and the field is then left as it
				// was.
				object blank = Blank(f.FieldType, go, f.Name, depth);
				if (blank != null)
					f.SetValue(component, blank);
			}
		}
		if (component is UIProgressBar)
		{
			// The bar's shader has both fill properties.
			Renderer bar = (Renderer)typeof(UIProgressBar).GetField("_renderer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(component) ?? go.GetComponent<SpriteRenderer>();
			bar.material.SetFloat("_Width", 1f);
			bar.material.SetFloat("_Length", 1f);
		}
		go.SetActive(active);
		return component;
	}

	static object Blank(Type type, GameObject parent, string name, int depth)
	{
		// Nothing is built past depth 3, for abstract types, or for types Skip names; GameObject
		// and Transform fields get a plain child named after the field, and other non-Component
		// types stay null.
		if (depth > 3 || type.IsAbstract || Skip(type))
			return null;
		if (type == typeof(GameObject))
			return SceneBuilder.Child(parent, name);
		if (type == typeof(Transform))
			return SceneBuilder.Child(parent, name).transform;
		if (!typeof(Component).IsAssignableFrom(type))
			return null;
		// Component fields get a new child named after the field that holds the component.
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		// Text types get a MeshRenderer first, and a UILabel also gets a TextMesh, both added
		// before the label itself.
		if (type == typeof(UILabel) || type == typeof(TextMesh))
			child.AddComponent<MeshRenderer>();
		if (type == typeof(UILabel))
			child.AddComponent<TextMesh>();
		// MonoBehaviours go back through Auto one level deeper, so their own references are filled
		// too. Auto at depth 4 calls Blank with depth 4, which refuses, and that ends the chain.
		if (typeof(MonoBehaviour).IsAssignableFrom(type))
			return Auto(type, child, depth + 1, new object[0]);
		return AddMethod.MakeGenericMethod(type).Invoke(child, null);
	}

	static bool Skip(Type type)
	{
		// Never blank-built: any PlayerCharacter, CountdownTimer, UIFont, and any type with
		// ManualSingleton<> anywhere in its base chain.
		if (typeof(PlayerCharacter).IsAssignableFrom(type) || type == typeof(CountdownTimer) || type == typeof(UIFont))
			return true;
		for (Type t = type; t != null; t = t.BaseType)
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ManualSingleton<>))
				return true;
		return false;
	}
}

// The scenes and prefabs of local play, built as the scene and prefab files held them (blank art):
// character select with the match settings editor, level select, the game scene with its HUD, the
// level scenes, results, the menu and character prefabs and the dialogs these screens open.
using System.Collections.Generic;
using UnityEngine;
using Ralritor;

public static class LocalMatchScenes
{
	/// <summary>
	/// RegisterAll registers one level scene under each of these names.
	/// </summary>
	public static readonly string[] Levels = { "Rooftops", "Factory", "Castle", "Harbour" };

	/// <summary>
	/// Registers every scene and prefab of the local match flow; call before BootTo (the boot
	/// preloads the avatar prefabs).
	/// </summary>
	public static void RegisterAll()
	{
		// The prefab registrations build their objects now, while the scene registrations store
		// factories, so scene objects exist only once a factory runs.
		RegisterMenuPrefabs();
		RegisterCharacterPrefab();
		RegisterCharacterSelect();
		RegisterLevelSelect();
		RegisterGame();
		foreach (string level in Levels)
			RegisterLevel(level);
		RegisterResults();
	}

	#region Parts
	/// <summary>
	/// The parent is set before SetActive, and active false deactivates only this object; children
	/// added under it later are inactive in the hierarchy along with it.
	/// </summary>
	public static GameObject Go(string name, GameObject parent = null, bool active = true)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.parent = parent.transform;
		go.SetActive(active);
		return go;
	}

	/// <summary>
	/// An empty prefab registered under path; what is built under it stays out of the scene.
	/// </summary>
	public static GameObject Prefab(string path)
	{
		GameObject go = new GameObject(path);
		EngineHost.RegisterResource(path, go);
		return go;
	}

	public static TextMesh Text(GameObject parent, string name, string text = "", bool active = true)
	{
		GameObject go = Go(name, parent, active);
		// The MeshRenderer is added first, so the TextMesh lands on an object that already has a
		// renderer.
		go.AddComponent<MeshRenderer>();
		TextMesh mesh = go.AddComponent<TextMesh>();
		mesh.text = text;
		return mesh;
	}

	public static SpriteRenderer Sprite(GameObject parent, string name, bool active = true)
	{
		return Go(name, parent, active).AddComponent<SpriteRenderer>();
	}

	public static UILabel Label(GameObject parent, string name)
	{
		return Text(parent, name).gameObject.AddComponent<UILabel>();
	}

	/// <summary>
	/// A progress bar whose sprite has the bar shader's _Width.
	/// </summary>
	public static UIProgressBar Bar(GameObject parent, string name)
	{
		GameObject go = Go(name, parent);
		SpriteRenderer sprite = go.AddComponent<SpriteRenderer>();
		Material bar = new Material();
		// The material gets its _Width of 1 before UIProgressBar receives the renderer, so the
		// value is there from the moment the component is attached.
		bar.SetFloat("_Width", 1f);
		sprite.material = bar;
		return SceneBuilder.Add<UIProgressBar>(go, "_renderer", sprite);
	}

	public static InputIcon Icon(GameObject parent, string name, bool active = true)
	{
		GameObject go = Go(name, parent, active);
		// InputIcon receives the GameObjects of its two sprites, button and key, not their
		// renderers.
		return SceneBuilder.Add<InputIcon>(go, "_buttonIcon", Sprite(go, "Button").gameObject, "_keyIcon", Sprite(go, "Key").gameObject);
	}

	public static RuleIcon RuleIconAt(GameObject parent, string name)
	{
		GameObject go = Go(name, parent);
		RuleIcon icon = SceneBuilder.Add<RuleIcon>(go, "_iconRenderer", Sprite(go, "Icon"), "_backgroundRenderer", Sprite(go, "Background"),
			"_valueTextMesh", Text(go, "Value"));
		// ProgressBar is set afterwards as a member, not among the field pairs passed to Add.
		icon.ProgressBar = Bar(go, "Progress");
		return icon;
	}

	private static GameObject[] Gos(GameObject parent, string name, int count, bool active = true)
	{
		GameObject[] gos = new GameObject[count];
		// Names carry the zero-based index, so Gos(x, "Medal", 4) makes Medal0 to Medal3.
		for (int i = 0; i < count; i++)
			gos[i] = Go(name + i, parent, active);
		return gos;
	}

	private static T[] Many<T>(int count, System.Func<int, T> make)
	{
		T[] items = new T[count];
		// make is called with 0 to count - 1 in order, so anything it builds is created and
		// parented in index order; a count of 0 gives an empty array.
		for (int i = 0; i < count; i++)
			items[i] = make(i);
		return items;
	}
	#endregion

	#region Prefabs
	/// <summary>
	/// The menu item a player drives, the boxed avatar, the character avatars and the dialogs of
	/// the local screens.
	/// </summary>
	public static void RegisterMenuPrefabs()
	{
		// MenuInput is the only component this prefab gets.
		Prefab("PlayerMenuItem").AddComponent<MenuInput>();

		GameObject box = Prefab("BaseAvatarBox");
		GameObject back = Go("BoxBack", box);
		back.AddComponent<MeshRenderer>();
		// The box back keeps its MeshRenderer on its own child, and the avatar box component
		// receives every part as name and value pairs.
		SceneBuilder.Add<CharacterSelectAvatarBox>(box, "_boxRecolourSprite", Sprite(box, "Recolour"), "_avatarName", Text(box, "AvatarName"),
			"_suitableForLabel", Label(box, "SuitableFor"), "_playerNumber", Text(box, "PlayerNumber"), "_avatarPosition", Go("AvatarPosition", box),
			"_playerUserName", Text(box, "UserName"), "_boxBack", back);

		// Each handle becomes a prefab named handle plus Avatar, such as PirateAvatar, with the
		// Animator on the root and the SkinnedMeshRenderer on a Mesh child.
		foreach (string handle in new[] { "AntiHero", "Neapolitan", "Werewanda", "Indie", "Bunny", "Judge", "Wobot", "Pirate", "Random", "AI" })
		{
			GameObject avatar = Prefab(handle + "Avatar");
			GameObject mesh = Go("Mesh", avatar);
			mesh.AddComponent<SkinnedMeshRenderer>();
			SceneBuilder.Add<CharacterAvatar>(avatar, "_animator", avatar.AddComponent<Animator>(), "_mesh", mesh.transform,
				"_hand", Go("Hand", avatar).transform, "_chest", Go("Chest", avatar).transform);
		}

		GameObject quit = Prefab("QuitGameDialog");
		// Three empty sprites fill _popupIcons, and each of the three option groups gets its own
		// object.
		SceneBuilder.Add<QuitGameDialog>(quit, "_messageLabel", Label(quit, "Message"), "_headerLabel", Label(quit, "Header"),
			"_popupIcon", Sprite(quit, "PopupIcon"), "_popupIcons", new[] { new Sprite(), new Sprite(), new Sprite() },
			"_bothQuitOptions", Go("Both", quit), "_justConfirmOption", Go("JustConfirm", quit), "_justQuitOption", Go("JustQuit", quit),
			"_bothConfirm", Icon(quit, "BothConfirm"), "_bothCancel", Icon(quit, "BothCancel"), "_confirm", Icon(quit, "Confirm"));

		GameObject save = Prefab("SaveMatchSettingsDialog");
		// The overwrite message keeps a {0} slot in composite format syntax.
		SceneBuilder.Add<SaveMatchSettingsDialog>(save, "_inputTextMesh", Text(save, "Input"), "_overwriteHierarchy", Go("Overwrite", save),
			"_saveNewHierarchy", Go("SaveNew", save), "_overwriteMessage", Text(save, "OverwriteMessage", "Overwrite {0}?"));

		GameObject pause = Prefab("PauseGameDialog");
		// Only the single-player menu is built with a Restart item.
		SceneBuilder.Add<PauseGameDialog>(pause, "_singleplayerMenu", PauseMenuAt(pause, "SinglePlayerMenu", true), "_multiplayerMenu", PauseMenuAt(pause, "MultiplayerMenu", false));
	}

	private static PauseMenu PauseMenuAt(GameObject parent, string name, bool restart)
	{
		GameObject menu = Go(name, parent);
		// Each item holds a SpriteRenderer on its own object, which is created under the menu when
		// the lambda runs.
		System.Func<string, PauseMenuItem> item = n => { GameObject go = Go(n, menu); return SceneBuilder.Add<PauseMenuItem>(go, "_mainRenderer", go.AddComponent<SpriteRenderer>()); };
		// Arguments are evaluated left to right, so the items are created and ordered under the
		// menu as Home, Resume, Restart when present, then Settings; the multiplayer menu gets
		// null for _restartItem.
		return SceneBuilder.Add<PauseMenu>(menu, "_homeItem", item("Home"), "_resumeItem", item("Resume"), "_restartItem", restart ? item("Restart") : null,
			"_settingsItem", item("Settings"), "_restartEventName", "Restart");
	}

	/// <summary>
	/// The character a player plays (controller, movement, combat), its indicator and the rule card
	/// pick-up and hill the match spawns.
	/// </summary>
	public static void RegisterCharacterPrefab()
	{
		GameObject character = Prefab("PlayerCharacter");
		// The tag goes on the root, which holds the controller, PlayerCharacter, movement and
		// combat; only the dust particles that CharacterMovement receives sit on a child.
		character.tag = "Player";
		GameObject dust = Go("Dust", character);
		character.AddComponent<CharacterController>();
		character.AddComponent<PlayerCharacter>();
		SceneBuilder.Add<CharacterMovement>(character, "_dustParticles", dust.AddComponent<ParticleSystem>());
		character.AddComponent<CharacterCombat>();

		GameObject indicator = Prefab("Indicator");
		SceneBuilder.Add<PlayerIndicator>(indicator, "_textMesh", Text(indicator, "Text"), "_spriteRenderer", Sprite(indicator, "Arrow"));

		GameObject card = Prefab("RuleChangePickUp");
		// The pick-up and the hill get trigger box colliders, so they report overlaps instead of
		// blocking movement.
		card.AddComponent<BoxCollider>().isTrigger = true;
		SceneBuilder.Add<RuleChangePickUp>(card, "label", Label(card, "Label"), "meshTransform", Go("Mesh", card).transform);

		GameObject hill = Prefab("KOTH");
		hill.AddComponent<BoxCollider>().isTrigger = true;
		// The hill's view is a child transform, kept apart from the trigger collider on the root.
		SceneBuilder.Add<Hill>(hill, "view", Go("View", hill).transform);
	}
	#endregion

	#region Scenes
	// Each scene's "more" adds to the built scene (under its root) what the online scene holds more.

	/// <summary>
	/// Character select: four player boxes, the ready bar and countdown, the screen furniture and
	/// the match settings editor with its three tabs.
	/// </summary>
	public static void RegisterCharacterSelect(System.Action<GameObject> more = null)
	{
		// The lambda runs when the scene is built, not now; more receives the root only after
		// every part exists.
		EngineHost.RegisterScene("CharacterSelect", () =>
		{
			GameObject root = Go("CharacterSelect");
			// The panels are named Panel1 to Panel4, from index plus one.
			CharacterSelectPanel[] panels = Many(4, i => CharacterSelectPanelAt(root, i));
			GameObject race = Go("RaceProgressBar", root);
			GameObject container = Go("AvatarContainer", race);
			// Each icon carries its CharacterAvatar on a Model child, while the array holds the
			// icon objects themselves.
			GameObject[] progressIcons = Many(4, i =>
			{
				GameObject icon = Go("ProgressAvatar" + i, container);
				GameObject model = Go("Model", icon);
				SceneBuilder.Add<CharacterAvatar>(model, "_animator", model.AddComponent<Animator>());
				return icon;
			});
			// The Finish particles sit under the race bar, beside the avatar container.
			Go("Finish", race).AddComponent<ParticleSystem>();

			// Online and Connecting start inactive; the countdown field takes the GameObject of a
			// text mesh, and endTimerText is the literal GO!.
			SceneBuilder.Add<CharacterSelectLogic>(Go("Logic", root),
				"_goOnlineText", Go("GoOnline", root), "_onlineText", Go("Online", root, false), "_connectingText", Go("Connecting", root, false),
				"_readyTimer", Bar(root, "ReadyTimer"), "_characterPanels", panels,
				"_titleBar", Go("TitleBar", root), "_selectionGridUI", Go("SelectionGrid", root), "_startMatchUI", Go("StartMatch", root),
				"_inviteFriendUI", Go("InviteFriend", root), "_onlineElementsUI", Go("OnlineElements", root), "_levelSelectBG", Go("LevelSelectBG", root),
				"_mainMenuBG", Go("MainMenuBG", root), "_roomTypeUI", Go("RoomType", root), "_roomTypeKey", Go("RoomTypeKey", root),
				"_leftBookend", Go("LeftBookend", root), "_rightBookend", Go("RightBookend", root), "_matchSettings", Go("MatchSettings", root),
				"_raceStyleProgressBar", race, "_avatarProgressBarContainer", container, "_lobbyOptions", Go("LobbyOptions", root),
				"_characterAvatarProgressIcons", progressIcons, "_settingsSelection", MatchSettingEditor(root),
				"InviteFriendsUI", Go("InviteFriendsUI", root), "GuestStatusUI", Go("GuestStatus", root), "_lobbyTypeLabel", Label(root, "LobbyType"),
				"go_countdownObj", Text(root, "Countdown").gameObject, "endTimerText", "GO!");
			more?.Invoke(root);
		});
	}

	private static CharacterSelectPanel CharacterSelectPanelAt(GameObject root, int index)
	{
		GameObject panel = Go("Panel" + (index + 1), root);
		GameObject offscreen = Go("Offscreen", panel);
		// The offscreen point sits 10 units above the panel in local space.
		offscreen.transform.localPosition = new Vector3(0f, 10f, 0f);
		// Of the three icons only Join starts active; Select, Cancel and the selector start
		// inactive.
		return SceneBuilder.Add<CharacterSelectPanel>(panel, "_textBox", Go("TextBox", panel), "_reservedText", Go("Reserved", panel),
			"_startTextMesh", Icon(panel, "Join").gameObject, "_selectCharacterText", Icon(panel, "Select", false).gameObject,
			"_cancelCharacterText", Icon(panel, "Cancel", false).gameObject,
			"_selector", Go("Selector", panel, false), "_leftArrow", Text(panel, "Left", "<"), "_rightArrow", Text(panel, "Right", ">"),
			"_offscreenPoint", offscreen.transform);
	}

	private static MatchSettingSelection MatchSettingEditor(GameObject root)
	{
		// The editor holds the settings panel, the panel holds the Tabs object, and the tab group
		// component goes on Tabs.
		GameObject editor = Go("MatchSettingSelection", root);
		GameObject panel = Go("SettingsPanel", editor);
		GameObject groupGo = Go("Tabs", panel);
		// The selection component is created before the tabs because each tab is given it; its own
		// fields are set at the end, once the tab group exists.
		MatchSettingSelection selection = editor.AddComponent<MatchSettingSelection>();

		// All three tab objects start inactive.
		GameObject general = Go("General", groupGo, false);
		MatchSettingTile[] generalTiles =
		{
			Tile<MatchSettingTile>(general, "GameTime", new[] { 1, 3, 5, 10 }),
			Tile<MatchSettingTile>(general, "CardSpawnTime", new[] { 5, 8, 10, 15 }),
			Tile<MatchSettingTile>(general, "PlayerHealth", new[] { 50, 100, 150 }),
			Tile<MatchSettingTile>(general, "RoundTime", new[] { 20, 30, 45, 60 }),
		};
		// Links neighbours in list order: tile 0 has no Left and has tile 1 as Right, while tile 3
		// has tile 2 as Left and no Right.
		for (int i = 0; i < generalTiles.Length; i++)
		{
			generalTiles[i].Right = i + 1 < generalTiles.Length ? generalTiles[i + 1] : null;
			generalTiles[i].Left = i > 0 ? generalTiles[i - 1] : null;
		}
		UITab generalTab = SceneBuilder.Add<GeneralTab>(general, "_matchSettingSelection", selection, "_gameTime", generalTiles[0],
			"_cardSpawnTime", generalTiles[1], "_playerHealth", generalTiles[2], "_roundTime", generalTiles[3]);

		// These prefabs are made inside the scene factory, so each build of CharacterSelect
		// creates and registers a new one under the same path.
		GameObject toggle = Prefab("GameTypeToggleTile");
		GameObject gameTypes = Go("GameTypes", groupGo, false);
		// The toggle prefab is itself the tile (null name), with the two values 0 and 1.
		UITab gameTypesTab = SceneBuilder.Add<GameTypesTab>(gameTypes, "_matchSettingSelection", selection,
			"_gameTypeTogglePrefab", Tile<MatchSettingTile>(toggle, null, new[] { 0, 1 }));

		GameObject cardTile = Prefab("CardTile");
		GameObject cards = Go("Cards", groupGo, false);
		// Card tiles take the values 0 to 4 and, because the type is CardTile, also get a rule
		// icon.
		UITab cardsTab = SceneBuilder.Add<CardsTab>(cards, "_matchSettingSelection", selection,
			"_cardTilePrefab", Tile<CardTile>(cardTile, null, new[] { 0, 1, 2, 3, 4 }), "_cardTileContainer", Go("Container", cards).transform);

		// The tab order is General, GameTypes, Cards.
		UIBasicTabGroup group = SceneBuilder.Add<UIBasicTabGroup>(groupGo, "Tabs", new[] { generalTab, gameTypesTab, cardsTab });
		GameObject namePanel = Go("NamePanel", editor);
		// The settings name starts as Default and the edit text as EDIT SETTINGS.
		SceneBuilder.Set(selection, "_settingsNameLabel", Text(namePanel, "Name", "Default"));
		SceneBuilder.Set(selection, "_settingsPanel", panel);
		SceneBuilder.Set(selection, "_tabGroup", group);
		SceneBuilder.Set(selection, "_settingsNamePanel", namePanel);
		SceneBuilder.Set(selection, "_editCloseSettingsText", Text(editor, "EditClose", "EDIT SETTINGS"));
		return selection;
	}

	/// <summary>
	/// A setting tile under parent (null name: the tile is parent itself, as a tile prefab).
	/// </summary>
	private static T Tile<T>(GameObject parent, string name, int[] values) where T : MatchSettingTile
	{
		GameObject go = name == null ? parent : Go(name, parent);
		// The field list is flat name and value pairs, handed to Add as one array.
		List<object> fields = new List<object> { "ItemLabel", Text(go, "Label"), "_valueText", Text(go, "Value"), "_toggleObject", Go("Toggle", go), "_possibleValues", values };
		// The check is for CardTile exactly, so only that type gets the extra _ruleIcon pair.
		if (typeof(T) == typeof(CardTile))
			fields.AddRange(new object[] { "_ruleIcon", RuleIconAt(go, "RuleIcon") });
		return SceneBuilder.Add<T>(go, fields.ToArray());
	}

	/// <summary>
	/// Level select: a 2 by 3 grid of level cards (one more than the levels, so the last is
	/// hidden), the vote countdown and the roulette points.
	/// </summary>
	public static void RegisterLevelSelect(float voteTime = 10f, System.Action<GameObject> more = null)
	{
		EngineHost.RegisterScene("LevelSelect", () =>
		{
			GameObject root = Go("LevelSelect");
			// The grid has two rows of three, and the panel at row r, column c gets index r * 3 +
			// c, so row 1, column 2 is LevelPanel5.
			LevelPanelArray2D grid = new LevelPanelArray2D { rows = new LevelPanelArray2D.LevelPanelArray1D[2] };
			// Many runs the lambda at once, so the loop variable r it captures is still the
			// current row.
			for (int r = 0; r < 2; r++)
				grid.rows[r] = new LevelPanelArray2D.LevelPanelArray1D { cols = Many(3, c => LevelPanelAt(root, r * 3 + c)) };
			System.Func<string, int, Transform> points = (name, count) =>
			{
				GameObject go = Go(name, root);
				// The points lie 5 units apart along local x, so Random3 gets 0, 5 and 10.
				for (int i = 0; i < count; i++)
					Go("Point" + i, go).transform.localPosition = new Vector3(i * 5f, 0f, 0f);
				return go.transform;
			};
			// The logic gets the grid, the roulette point groups of 2, 3 and 4 points, a random
			// arrow that starts inactive, and timeLeft set to voteTime, which is 10 unless the
			// caller passes another value.
			SceneBuilder.Add<LevelSelectLogic>(Go("Logic", root), "_titleBar", Go("TitleBar", root), "_bottomBar", Go("BottomBar", root),
				"_charSelectBackground", Go("CharSelectBG", root), "_corkboard", Go("Corkboard", root), "_confirmInputIcon", Icon(root, "Confirm"),
				"_cancelInputIcon", Icon(root, "Cancel"), "_levelPanels", grid, "_winningPanelPoint", Go("WinningPoint", root).transform,
				"_randomSelect2points", points("Random2", 2), "_randomSelect3points", points("Random3", 3), "_randomSelect4points", points("Random4", 4),
				"_inputDescription", Go("InputDescription", root), "_randomArrow", Go("RandomArrow", root, false),
				"timerObj", Text(root, "Timer").gameObject, "timeLeft", voteTime);
			more?.Invoke(root);
		});
	}

	private static LevelSelectPanel LevelPanelAt(GameObject root, int index)
	{
		GameObject panel = Go("LevelPanel" + index, root);
		System.Func<string, int, LevelSelectPlayerIcon> icon = (name, i) =>
		{
			// Player icons start inactive, and their number text is P1 to P4, from i plus one.
			GameObject go = Go(name + i, panel, false);
			return SceneBuilder.Add<LevelSelectPlayerIcon>(go, "_characterIconAvatar", Sprite(go, "Avatar"), "_characterIconBorder", Sprite(go, "Border"),
				"_characterPlayerNumber", Text(go, "Number", "P" + (i + 1)).gameObject);
		};
		// Each panel gets four highlight icons, Highlight0 to Highlight3, and four selected icons,
		// Selected0 to Selected3.
		return SceneBuilder.Add<LevelSelectPanel>(panel, "_levelName", Text(panel, "Name"), "_levelSprite", Sprite(panel, "Picture"),
			"_recommendedFor", Sprite(panel, "Recommended"), "_highlightIcons", Many(4, i => icon("Highlight", i)), "_selectedIcons", Many(4, i => icon("Selected", i)));
	}

	/// <summary>
	/// The game scene: the loading screen with GameLoadAdditive, the HUD (GameplayUI with the match
	/// status, the rule change animation and four player displays) and the ability timers.
	/// </summary>
	public static void RegisterGame(System.Action<GameObject> more = null)
	{
		EngineHost.RegisterScene("Game", () =>
		{
			GameObject root = Go("Game");
			GameObject timers = Go("GameplayTimers", root);
			// All three CountdownTimer components sit on the same GameplayTimers object.
			SceneBuilder.Add<GameplayTimers>(timers, "_doubleJumpDisabledTimer", timers.AddComponent<CountdownTimer>(),
				"_rangedDisabledTimer", timers.AddComponent<CountdownTimer>(), "_meleeDisabledTimer", timers.AddComponent<CountdownTimer>());

			GameObject ui = Go("GameplayUI", root);
			GameObject status = Go("MatchStatus", ui);
			GameObject rules = Go("Rules", status);
			// RuleSlot0 and RuleSlot1 hold the respawn and ranged icons, and the four slots in
			// _ruleParents are RuleSlot2 to RuleSlot5, from i plus 2.
			MatchStatusUI matchStatus = SceneBuilder.Add<MatchStatusUI>(status, "_pointValueText", Text(status, "PointValue", "5"),
				"_gameTimeBar", Bar(status, "GameTimeBar"), "_rulesTrans", rules.transform, "_gameTypeIcon", RuleIconAt(status, "GameTypeIcon"),
				"_respawnTimeIcon", RuleIconAt(Go("RuleSlot0", rules), "RespawnIcon"), "_rangedIcon", RuleIconAt(Go("RuleSlot1", rules), "RangedIcon"),
				"_scoreIcon", RuleIconAt(status, "ScoreIcon"), "_ruleParents", new List<Transform>(Many(4, i => Go("RuleSlot" + (i + 2), rules).transform)),
				"_gameTypeIconDestination", Go("GameTypeDestination", status).transform, "_gameTimeRotor", Go("GameTimeRotor", status).transform);

			GameObject anim = Go("RuleChange", ui);
			GameObject ruleText = Go("RuleText", anim, false);
			// _ruleTextMesh receives the RuleText object, whose Text child is made here.
			Text(ruleText, "Text");
			// The RuleIcon prefab is also made inside the factory, so each build of Game registers
			// a new one.
			RuleChangeUI ruleChanges = SceneBuilder.Add<RuleChangeUI>(anim, "_ruleIconPrefab", RuleIconAt(Prefab("RuleIcon"), "Icon"),
				"_ruleIcon", RuleIconAt(anim, "RuleIcon"), "_overruledIcon", RuleIconAt(anim, "OverruledIcon"),
				"_ruleCardTo", Go("RuleCardTo", anim).transform, "_overruledTo", Go("OverruledTo", anim).transform,
				"_overruledText", Go("OverruledText", anim, false), "_ruleTextMesh", ruleText, "_overruledTextMesh", Text(anim, "OverruledTextMesh"),
				"_overruledDiagnolStripe1", Go("OverruledStripe1", anim, false), "_overruledDiagnolStripe2", Go("OverruledStripe2", anim, false),
				"_overruledStar", Go("OverruledStar", anim, false), "_yellowStar", Go("YellowStar", anim, false), "_orangeStar", Go("OrangeStar", anim, false),
				"_stripe1", Go("Stripe1", anim, false), "_stripe2", Go("Stripe2", anim, false), "_littleStripe1", Go("LittleStripe1", anim, false),
				"_littleStripe2", Go("LittleStripe2", anim, false), "_alphaLayer", Go("AlphaLayer", anim, false), "_cardGlow", Go("CardGlow", anim, false));

			GameObject description = Go("GameTypeDescription", ui, false);
			GameObject countdown = Go("EndGameCountdown", ui, false);
			// The six countdown numbers, Number0 to Number5, start inactive, like their container.
			SceneBuilder.Add<GameplayUI>(ui, "_uiCamera", Go("UICamera", ui).AddComponent<Camera>(),
				"_characterDisplays", Many(4, i => CharacterDisplayAt(ui, i)),
				"_matchTimeText", Text(ui, "MatchTime", "0:00"), "_matchTimeRotor", Go("MatchTimeRotor", ui).transform,
				"_matchStatus", matchStatus, "_ruleChanges", ruleChanges, "_ruleText", Text(ui, "RuleText"),
				"_gameTypeDescription", description, "_gameTypeIconRendererLeft", Sprite(description, "IconLeft"),
				"_gameTypeIconRendererRight", Sprite(description, "IconRight"), "_gameTypeDescriptionText", Text(description, "Text"),
				"_gameTypeDescriptionBackgroundBar", Go("BackgroundBar", description),
				"_endGameCountdownContainer", countdown, "_endGameCountdownDial", Go("Dial", countdown),
				"_endGameCountdownNumbers", Gos(countdown, "Number", 6, false));

			GameObject loader = Go("GameLoad", root);
			GameObject card = Go("CountdownCard", loader);
			// GameLoadAdditive lives on GameLoad, and the countdown card under it shows 3 to begin
			// with.
			Text(card, "Number", "3");
			// Of the loader parts, only LoadingScreen, LoadingOverlay and LoadingAnim start
			// active.
			System.Func<string, bool, Transform> part = (name, active) => Go(name, loader, active).transform;
			SceneBuilder.Add<GameLoadAdditive>(loader, "loadingScreen", part("LoadingScreen", true), "keyboardControls", part("KeyboardControls", false),
				"joypadControls", part("JoypadControls", false), "bothControls", part("BothControls", false), "keyboardContinue", part("KeyboardContinue", false),
				"joypadContinue", part("JoypadContinue", false), "bothContinue", part("BothContinue", false), "continueOverlay", part("ContinueOverlay", false),
				"countdownCard", card, "loadingOverlay", part("LoadingOverlay", true), "loadingAnim", part("LoadingAnim", true));
			more?.Invoke(root);
		});
	}

	private static CharacterDisplay CharacterDisplayAt(GameObject ui, int index)
	{
		// Displays are named CharacterDisplay1 to CharacterDisplay4, and the health and ranged
		// charge bars are each a UISpriteBar on its own object.
		GameObject display = Go("CharacterDisplay" + (index + 1), ui);
		GameObject health = Go("Health", display);
		GameObject ranged = Go("RangedCharge", display);
		// The respawn text, ranged glow, overrule prompt and disconnected text start inactive, and
		// the three scalp sprites are Scalp0 to Scalp2.
		return SceneBuilder.Add<CharacterDisplay>(display, "_nameTextMesh", Text(display, "Name"), "_scoreTextMesh", Text(display, "Score", "0"),
			"_avatarRenderer", Sprite(display, "Avatar"),
			"_healthBar", SceneBuilder.Add<UISpriteBar>(health, "_renderer", health.AddComponent<SpriteRenderer>()),
			"_healthBarSliced", Go("HealthSliced", display).AddComponent<UISpriteSliced>(), "_colouredSprites", new[] { Sprite(display, "Frame") },
			"_previousCardIcon", Icon(display, "PreviousCard"), "_nextCardIcon", Icon(display, "NextCard"), "_playCardIcon", Icon(display, "PlayCard"),
			"_overruleIcon", Icon(display, "Overrule"), "_selectedRuleText", Text(display, "SelectedRule"),
			"_selectedRuleTextBackgroundBar", Go("SelectedRuleBar", display),
			"_rangedChargeBar", SceneBuilder.Add<UISpriteBar>(ranged, "_renderer", ranged.AddComponent<SpriteRenderer>()),
			"_overrulePrompt", Go("OverrulePrompt", display, false).transform, "_itemDisplay", Go("ItemDisplay", display).transform,
			"_previousRuleIcon", RuleIconAt(display, "PreviousRule"), "_selectedRuleIcon", RuleIconAt(display, "SelectedRuleIcon"),
			"_nextRuleIcon", RuleIconAt(display, "NextRule"), "_respawnTextMesh", Text(display, "Respawn", "", false),
			"_rangedBar", Go("RangedBar", display).AddComponent<UISpriteSliced>(), "_rangedReadyGlow", Sprite(display, "RangedGlow", false),
			"_rangedReadyIcon", Sprite(display, "RangedReady"), "_headhunterIcons", Many(3, i => Sprite(display, "Scalp" + i)),
			"_kingOfTheHillCrown", Sprite(display, "Crown"), "_disconnectedText", Go("Disconnected", display, false));
	}

	/// <summary>
	/// A level scene, loaded additively under the game scene: the Level with its camera, a floor,
	/// four player spawns and the spawn roots of cards and game-type objects.
	/// </summary>
	public static void RegisterLevel(string name)
	{
		EngineHost.RegisterScene(name, () =>
		{
			// The root carries the level's name, and every part of the level is built under it.
			GameObject root = Go(name);
			GameObject floor = Go("Floor", root);
			floor.transform.position = new Vector3(0f, -1f, 0f);
			// The floor's centre is at y = -1 and its collider is 2 high, so its top is at y = 0
			// and spawns at y = 1.1 stand just above it.
			floor.AddComponent<BoxCollider>().size = new Vector3(60f, 2f, 10f);
			GameObject cameraGo = Go("Camera", root);
			// The camera sits 5 up and 40 back along z.
			cameraGo.transform.position = new Vector3(0f, 5f, -40f);
			cameraGo.AddComponent<Camera>();
			System.Func<string, int, Transform> spawns = (spawnName, count) =>
			{
				GameObject go = Go(spawnName, root);
				// Spawn i of any group is at x = -15 + 10 i, so the four player spawns are at -15,
				// -5, 5 and 15, and groups of the same size share the same points.
				for (int i = 0; i < count; i++)
					Go(spawnName + i, go).transform.position = new Vector3(-15f + i * 10f, 1.1f, 0f);
				return go.transform;
			};
			// GameplayCamera goes on the same object as the Camera, and the race track is one
			// group of three points wrapped in a one-element array.
			SceneBuilder.Add<Level>(Go("Level", root), "_camera", cameraGo.AddComponent<GameplayCamera>(), "_roundObjectStorage", Go("RoundObjects", root).transform,
				"_playerSpawns", spawns("PlayerSpawn", 4), "_itemSpawns", spawns("ItemSpawn", 3), "_hillSpawns", spawns("HillSpawn", 2),
				"_coinSpawns", spawns("CoinSpawn", 3), "_oddballSpawns", spawns("OddballSpawn", 2), "_hoopSpawns", spawns("HoopSpawn", 2),
				"_raceCheckpointSpawns", new[] { spawns("RaceTrack", 3) }, "_dominationSpawns", spawns("DominationSpawn", 3));
		});
	}

	/// <summary>
	/// Results: four score panels on podiums, the winner texts and medals and the OK prompt.
	/// </summary>
	public static void RegisterResults()
	{
		EngineHost.RegisterScene("Results", () =>
		{
			GameObject root = Go("Results");
			GameObject podiums = Go("Podiums", root);
			ResultsPanel[] panels = Many(4, i =>
			{
				// ResultsPanel1 to ResultsPanel4 sit under Podiums, each with its own points bar.
				GameObject panel = Go("ResultsPanel" + (i + 1), podiums);
				UIProgressBar points = Bar(panel, "PointsBar");
				return SceneBuilder.Add<ResultsPanel>(panel, "_shelfTop", Sprite(panel, "ShelfTop").gameObject, "_shelfBase", Sprite(panel, "ShelfBase").gameObject,
					"_playerScore", Go("PlayerScore", panel), "_scoreDisplay", Text(panel, "Score"),
					"_pointsBar", points,
					"_avatarPosition", Go("AvatarPosition", panel), "_playerNumber", Text(panel, "Number"), "_playerName", Text(panel, "PlayerName"));
			});
			// The winner texts are named Winner1 to Winner4, while the medals from Gos are Medal0
			// to Medal3 and start inactive, as does the prompt icon.
			SceneBuilder.Add<ResultsLogic>(Go("Logic", root), "_resultsPanels", panels, "_titleBar", Go("TitleBar", root), "_podiums", podiums,
				"_shelf", Go("Shelf", root), "_leftBookend", Go("LeftBookend", root), "_rightBookend", Go("RightBookend", root),
				"_characterSelectBackground", Go("CharSelectBG", root), "_buttomPrompt", Icon(root, "Prompt", false).gameObject,
				"_winnerText", Many(4, i => Text(root, "Winner" + (i + 1))), "_medals", Gos(root, "Medal", 4, false));
		});
	}
	#endregion
}

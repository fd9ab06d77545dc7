/*
 * Exercises the localisation, input and sound managers by booting the main menu or adding the
 * managers to a bare object, then reading back text meshes, player records, input queries and
 * audio sources. Localisation tests switch the current language and check that labels and random
 * text variants follow it, including labels that are inactive at the time. Input tests drive an
 * InControl pad alongside faked keys and check Ralritor.InputManager's per-device queries and the
 * prompt icons. Sound tests read volumes and loop flags from playing sources, music ducking during
 * pause, and reference counts of sound banks as scenes load. Shared scene building comes from
 * MenuTests and SceneBuilder.
 */
using System.Collections.Generic;
using System.Linq;
using InControl;
using Ralritor;
using UnityEngine;
using Xunit;
using InputManager = Ralritor.InputManager;

public class LocalisationInputSoundTests : EngineTest
{
	/// <summary>
	/// Collects every engine log line. Only the pause test checks it.
	/// </summary>
	private readonly List<string> _log = new List<string>();

	public LocalisationInputSoundTests()
	{
		EngineHost.Log += _log.Add;
	}

	private static readonly string[] EnglishTips = { "Tip: play a card to change the rules.", "Tip: parry to knock an attack back.", "Tip: hold down to drop through a platform." };

	/// <summary>
	/// Sorted so the assertions do not depend on the order in which objects are found.
	/// </summary>
	private static string[] Texts(string name) => Object.FindObjectsOfType<TextMesh>().Where(t => t.name == name).Select(t => t.text).OrderBy(t => t).ToArray();

	/// <summary>
	/// Collects the distinct results of 200 random draws. Comparing the set with every expected
	/// variant relies on 200 draws hitting each one.
	/// </summary>
	private static HashSet<string> Draws(string key) => new HashSet<string>(Enumerable.Range(0, 200).Select(_ => Localisation.RandomLocalisedText(key)));

	// --- Localisation ---

	[Fact]
	public void ChangingTheLanguageRelocalisesEveryLabel()
	{
		MenuTests.BootToMainMenu();
		Assert.Equal(new[] { "Exit", "Multiplayer", "Settings", "Single Player" }, Texts("Text"));
		Assert.Contains(Texts("Tip")[0], EnglishTips);

		// Setting the property relocalises labels that already exist, without reloading the scene.
		Localisation.Instance.CurrentLanguage = "French";
		Assert.Equal(new[] { "Multijoueur", "Options", "Quitter", "Solo" }, Texts("Text"));
		Assert.StartsWith("Astuce", Texts("Tip")[0]);
		Assert.Equal("Quitter", Localisation.LocalisedText("mainmenu_exitpopup_title"));
	}

	[Fact]
	public void TextsAndVariantsComeFromTheCurrentLanguage()
	{
		BootScene.AddManagers(new GameObject("Boot"));
		Localisation.SetLanguage(SystemLanguage.German);
		// After asking for German, the current language is empty and LocalisedText returns the key
		// unchanged.
		Assert.Equal(("", "mainmenu_exit"), (Localisation.Instance.CurrentLanguage, Localisation.LocalisedText("mainmenu_exit")));
		Localisation.SetLanguage(SystemLanguage.English);
		Assert.Equal("Exit", Localisation.LocalisedText("mainmenu_exit"));
		// A braced key draws from its variants: the three English tips, then only two French ones.
		Assert.Equal(EnglishTips.ToHashSet(), Draws("{mainmenu_tip}"));
		Localisation.Instance.CurrentLanguage = "French";
		Assert.Equal(2, Draws("{mainmenu_tip}").Count);
		Assert.All(Draws("{mainmenu_tip}"), t => Assert.StartsWith("Astuce", t));
		// A braced key with no entry comes back with its braces, and an unbraced unknown key comes
		// back as given.
		Assert.Equal(new HashSet<string> { "{no_such_tip}" }, Draws("{no_such_tip}"));
		Assert.Equal("no_such_key", Localisation.RandomLocalisedText("no_such_key"));
	}

	[Fact]
	public void HiddenLabelsAndLabelsKeyedByTheirTextFollowTheLanguage()
	{
		BootScene.AddManagers(new GameObject("Boot"));
		GameObject panel = new GameObject("Panel");
		GameObject byText = new GameObject("ByText");
		byText.transform.parent = panel.transform;
		// This label has no key of its own; its text, a localisation key, is what UILocalise
		// translates.
		byText.AddComponent<TextMesh>().text = "mainmenu_exit";
		byText.AddComponent<MeshRenderer>();
		byText.AddComponent<UILocalise>();
		MenuTests.Label(panel, "Boxed", "mainmenu_settings", uiLabel: true);
		Frames(1);
		Assert.Equal(new[] { "Exit", "Settings" }, panel.GetComponentsInChildren<TextMesh>().Select(t => t.text));

		// The language changes while the panel is inactive, so the labels only update when it is
		// enabled again. The switch back to English below happens while active and applies at
		// once.
		panel.SetActive(false);
		Localisation.Instance.CurrentLanguage = "French";
		panel.SetActive(true);
		Assert.Equal(new[] { "Quitter", "Options" }, panel.GetComponentsInChildren<TextMesh>().Select(t => t.text));
		Localisation.Instance.CurrentLanguage = "English";
		Assert.Equal(new[] { "Exit", "Settings" }, panel.GetComponentsInChildren<TextMesh>().Select(t => t.text));
	}

	// --- Input ---

	[Fact]
	public void PadDrivesTheMenuAndItsPlayerReadsOnlyThatPad()
	{
		MenuTests.BootToMainMenu();
		MainMenu menu = Object.FindObjectOfType<MainMenu>();
		InputDevice pad = new InputDevice("Pad");
		InControl.InputManager.AttachDevice(pad);
		// A one-frame downward flick moves the menu selection, and the pad becomes InControl's
		// active device.
		pad.SetControl(InputControlType.LeftStickY, -1f);
		Frames(1);
		pad.SetControl(InputControlType.LeftStickY, 0f);
		Seconds(0.25f);
		Assert.Equal("_singlePlayerItem", menu.CurrentItem.name);
		Assert.Same(pad, InControl.InputManager.ActiveDevice);

		pad.SetControl(InputControlType.Action1, 1f);
		Frames(1);
		pad.SetControl(InputControlType.Action1, 0f);
		Player player = PlayerManager.Instance.Players.Single();
		// OK from the pad joins a player whose device number is the pad's SortOrder, typed as
		// Controller.
		Assert.Equal(pad.SortOrder, player.DeviceNumber);
		Assert.Equal(InputType.Controller, PlayerManager.Instance.GetPlayerInputType(player));

		pad.SetControl(InputControlType.Action4, 1f);
		Frames(1);
		// With Action4 held, RangedAttack is down for the pad's device and ContextY is down when
		// no device is given, while device 0, the keyboard, is not held.
		Assert.Equal((true, true, false), (InputManager.Instance.GetButtonDown("RangedAttack", player.DeviceNumber), InputManager.Instance.GetButtonDown("ContextY"), InputManager.Instance.GetButton("RangedAttack", 0)));
		EngineHost.SetKey(KeyCode.Z, true);
		Frames(1);
		// The Z key counts as Melee when no device is given, but not for the pad's player, whose
		// RangedAttack is still held.
		Assert.Equal((true, false, true), (InputManager.Instance.GetButtonDown("Melee"), InputManager.Instance.GetButton("Melee", player.DeviceNumber), InputManager.Instance.GetButton("RangedAttack", player.DeviceNumber)));
		pad.SetControl(InputControlType.Action4, 0f);
		Frames(1);
		Assert.True(InputManager.Instance.GetButtonUp("RangedAttack", player.DeviceNumber));
		// Device 7 has nothing attached, so its buttons read false and its axes read 0.
		Assert.Equal((false, 0f), (InputManager.Instance.GetButton("Jump", 7), InputManager.Instance.GetAxis("Horizontal", 7)));
	}

	[Fact]
	public void PromptIconsFollowThePlayersInputType()
	{
		MenuTests.BootToMainMenu();
		InputDevice pad = new InputDevice("Pad");
		InControl.InputManager.AttachDevice(pad);
		Frames(1);
		string[] Shown(InputIcon icon) => new[] { "Button", "Key" }.Where(n => icon.transform.Find(n).gameObject.activeSelf).ToArray();

		// Each pass forces one player: the pad's player sees only Button icons and the keyboard
		// player only Key icons.
		foreach ((int device, string shown) in new[] { (pad.SortOrder, "Button"), (0, "Key") })
		{
			PlayerManager.Instance.clearPlayers();
			PlayerManager.Instance.AddPlayer(device);
			QuitGameDialog.ShowDialog("t", "m", QuitGameDialog.iconSprites.warning, QuitGameDialog.exitOptions.justConfirm, true);
			Seconds(2f);
			InputIcon[] icons = Object.FindObjectOfType<QuitGameDialog>().GetComponentsInChildren<InputIcon>(true);
			Assert.All(icons, icon => Assert.Equal(new[] { shown }, Shown(icon)));
			DialogManager.Instance.CloseAllDialogs();
			Frames(1);
		}

		// Without a forced type the prompts show each available input in turn.
		QuitGameDialog.ShowDialog("t", "m", QuitGameDialog.iconSprites.confirm, QuitGameDialog.exitOptions.both, false);
		InputIcon confirm = Object.FindObjectOfType<QuitGameDialog>().GetComponentInChildren<InputIcon>();
		HashSet<string> seen = new HashSet<string>();
		// Without a forced type, the icon alternates between inputs, so 240 frames must show both
		// and never both at once.
		for (int i = 0; i < 240; i++)
		{
			Frames(1);
			seen.Add(string.Join("+", Shown(confirm)));
		}
		Assert.Equal(new HashSet<string> { "Button", "Key" }, seen);
		// Once the pad is detached, only the keyboard prompt remains.
		InControl.InputManager.DetachDevice(pad);
		Frames(1);
		Assert.Equal(new[] { "Key" }, Shown(confirm));
	}

	[Fact]
	public void PadAttachAndDetachAreReported()
	{
		BootScene.AddManagers(new GameObject("Boot"));
		new GameObject("Debugger").AddComponent<ControllerEventsDebugger>();
		Frames(1);
		Assert.False(InputManager.Instance.IsControllerAttached);
		InputDevice pad = new InputDevice("Pad");
		InControl.InputManager.AttachDevice(pad);
		Frames(1);
		// The debugger prints the attach event as an on-screen label. The label is gone after
		// three seconds.
		Assert.Equal(new[] { "[Attached] Name:Pad, SortOrder:1, Meta:Gamepad" }, EngineHost.GuiLabels);
		Assert.True(InputManager.Instance.IsControllerAttached);
		Seconds(3f);
		Assert.Empty(EngineHost.GuiLabels);

		PlayerManager.Instance.clearPlayers();
		Player player = PlayerManager.Instance.AddPlayer(pad.SortOrder);
		// The pad is detached while Action1 is held. Its player then reads no Jump and falls back
		// to the Keyboard input type.
		pad.SetControl(InputControlType.Action1, 1f);
		InControl.InputManager.DetachDevice(pad);
		Frames(1);
		Assert.Equal(new[] { "[Detached] Name:Pad, SortOrder:1, Meta:Gamepad" }, EngineHost.GuiLabels);
		Assert.False(InputManager.Instance.IsControllerAttached);
		Assert.False(InputManager.Instance.GetButton("Jump", player.DeviceNumber));
		Assert.Equal(InputType.Keyboard, PlayerManager.Instance.GetPlayerInputType(player));
	}

	// --- Sound ---

	private static AudioSource Playing(string eventName) =>
		SoundManager.Instance.GetComponentsInChildren<SoundEmitter>().Where(e => e.SoundEventName == eventName && !e.Finished)
			.Select(e => e.gameObject.GetComponents<AudioSource>().Single(s => s.isPlaying)).Single();

	/// <summary>
	/// Counts finished emitters too, so a count of 0 means the emitter object itself is gone.
	/// </summary>
	private static int Emitters(string eventName) => SoundManager.Instance.GetComponentsInChildren<SoundEmitter>().Count(e => e.SoundEventName == eventName);

	[Fact]
	public void MenuSoundsAndMusicPlayOnTheirChannelsAtTheSetVolumes()
	{
		MenuTests.BootToMainMenu();
		// The arguments set music to 0.5, the tick effect to 0.25 and speech to 0.8, as the
		// assertions below read them.
		Settings.Instance.SetVolumeSettings(0.5f, 0.25f, 0.8f);
		Frames(1);
		AudioSource music = Playing("MenuMusic");
		Assert.Equal((0.5f, true), (music.volume, music.loop));

		EngineHost.SetKey(KeyCode.DownArrow, true);
		Frames(1);
		Assert.Equal(0.25f, Playing("MenuTick").volume);
		EngineHost.SetKey(KeyCode.DownArrow, false);
		Frames(3);
		// Three frames after the tick, its emitter has been removed.
		Assert.Equal(0, Emitters("MenuTick"));
		Assert.Equal(0.8f, SoundManager.Instance.PlaySpeech("SettingsVOChange").gameObject.GetComponents<AudioSource>().Single(s => s.isPlaying).volume);

		// A channel volume written directly applies to the source that is already playing, on the
		// next frame, without restarting it.
		SoundManager.Instance.ChannelVolumes[(int)SoundManager.Channel.Music] = 0.1f;
		Frames(1);
		Assert.Equal(0.1f, music.volume, 5);
		Assert.Same(music, Playing("MenuMusic"));
	}

	// The PauseGameDialog prefab: the single player and multiplayer pause menus (hidden until one is
	// picked), each with its items.
	private static GameObject PauseDialogPrefab()
	{
		GameObject root = new GameObject("PauseGameDialog");
		PauseMenu Menu(string name, params string[] items)
		{
			// Menus are created inactive. Each item adds its field name followed by a
			// PauseMenuItem whose _mainRenderer is a new SpriteRenderer, giving the name/value
			// pairs SceneBuilder.Add expects.
			GameObject menu = SceneBuilder.Child(root, name, false);
			List<object> fields = new List<object>();
			foreach (string item in items)
			{
				GameObject go = SceneBuilder.Child(menu, item);
				fields.Add(item);
				fields.Add(SceneBuilder.Add<PauseMenuItem>(go, "_mainRenderer", go.AddComponent<SpriteRenderer>()));
			}
			return SceneBuilder.Add<PauseMenu>(menu, fields.ToArray());
		}
		SceneBuilder.Add<PauseGameDialog>(root,
			"_singleplayerMenu", Menu("SinglePlayerMenu", "_homeItem", "_resumeItem", "_restartItem", "_settingsItem"),
			"_multiplayerMenu", Menu("MultiplayerMenu", "_homeItem", "_resumeItem", "_settingsItem"));
		return root;
	}

	[Fact]
	public void PauseMenuDucksTheMusicUntilResumed()
	{
		MenuTests.BootToMainMenu();
		EngineHost.RegisterResource("PauseGameDialog", PauseDialogPrefab());
		// The Game scene carries only timers and a multiplayer manager, which is enough to pause.
		EngineHost.RegisterScene("Game", () =>
		{
			GameObject game = new GameObject("Game");
			game.AddComponent<GameplayTimers>();
			game.AddComponent<MultiplayerGameplayManager>();
		});
		Application.LoadLevel("Game");
		Settings.Instance.SetVolumeSettings(0.5f, 1f, 1f);
		Frames(2);

		PauseGameDialog.ShowDialog();
		// Opening the dialog plays one MenuForward sound. After pausing, the music drops from the
		// set 0.5 to 0.2 and time stops.
		GameplayManager.Instance.Pause();
		Assert.Equal(1, Emitters("MenuForward"));
		Frames(2);
		Assert.Equal(0.2f, Playing("MenuMusic").volume, 5);
		Assert.Equal(0f, Time.timeScale);

		// Escape closes the dialog, restores the music to 0.5 and resumes time.
		MenuTests.Press(KeyCode.Escape);
		Assert.Null(Object.FindObjectOfType<PauseGameDialog>());
		Assert.Equal(0.5f, Playing("MenuMusic").volume, 5);
		Assert.Equal(1f, Time.timeScale);
		Assert.DoesNotContain(_log, l => l.StartsWith("Exception"));
	}

	[Fact]
	public void BanksAreCountedAndAMounterKeepsItsBanksAcrossScenes()
	{
		BootTo("MainMenu");
		SoundManager sound = SoundManager.Instance;
		SoundBankMounter mounter = SceneBuilder.Add<SoundBankMounter>(new GameObject("Banks"), "BanksToMount", new List<string> { "AntiHeroSoundBank", "AudioBank" });
		Frames(1);
		// AudioBank reads 2 after this single mount, so one count was already held before it.
		Assert.Equal((1, 2), (sound.GetEventBankRefCount("AntiHeroSoundBank"), sound.GetEventBankRefCount("AudioBank")));
		// A per-level mounter loads its banks with its level and unloads them when the next level replaces it.
		EngineHost.RegisterScene("Settings", () => SceneBuilder.Add<SoundBankMounter>(new GameObject("LevelBanks"), "BanksToMount", new List<string> { "AntiHeroSoundBank", "PirateSoundBank" }, "DestroyOnLevelLoad", true));
		Application.LoadLevel("Settings");
		Frames(2);
		// The first mounter survives the scene change, so its counts stay in the totals.
		Assert.True(mounter);
		Assert.Equal((2, 2, 1), (sound.GetEventBankRefCount("AntiHeroSoundBank"), sound.GetEventBankRefCount("AudioBank"), sound.GetEventBankRefCount("PirateSoundBank")));
		Assert.False(sound.Play("AntiHero:Jump").Finished);
		Application.LoadLevel("MainMenu");
		Frames(2);
		// Back on the main menu, the level's counts are gone: AntiHero drops to 1 and the pirate
		// bank to 0.
		Assert.Equal((1, 2, 0), (sound.GetEventBankRefCount("AntiHeroSoundBank"), sound.GetEventBankRefCount("AudioBank"), sound.GetEventBankRefCount("PirateSoundBank")));
		// Loading a bank that does not exist leaves its count at 0.
		sound.LoadEventBank("NoSuchBank");
		Assert.Equal(0, sound.GetEventBankRefCount("NoSuchBank"));
	}
}

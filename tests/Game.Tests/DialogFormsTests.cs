/*
 * Builds the game's dialog prefabs in code and boots to the main menu, then drives the dialogs
 * with keys, a pad and typed strings. The dialogs covered are the general, quit, pause, in-game
 * settings, resolution-change and save-match-settings dialogs. PausedGame walks the real state
 * machine into a match scene, gives player 0 a score of 12 and pauses the game. Tests can then
 * check time scale, music ducking, camera culling and state changes after each menu choice. The
 * scene builder counts loads in _gameLoads and keeps the newest GameplayUI in _gui. Open<T>
 * reports whether an active dialog of that type exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InControl;
using Ralritor.Overruled.SettingsMenu;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class DialogFormsTests : EngineTest
{
	/// <summary>
	/// Order Confirm, Notify, Warning; the quit dialog gets the same sprites reordered at its
	/// registration.
	/// </summary>
	private static readonly Sprite[] Icons = { new Sprite { name = "Confirm" }, new Sprite { name = "Notify" }, new Sprite { name = "Warning" } };
	/// <summary>
	/// Counts match-scene loads, so a restart shows as the second load.
	/// </summary>
	private int _gameLoads;
	private GameplayUI _gui;

	/// <summary>
	/// A prefab built as the prefab file held it (inactive while built, so nothing wakes in it).
	/// </summary>
	private static void Prefab(string name, Action<GameObject> build)
	{
		GameObject root = new GameObject(name);
		root.SetActive(false);
		build(root);
		EngineHost.RegisterResource(name, root);
		root.SetActive(true);
	}

	private static Ralritor.InputIcon IconNode(GameObject parent, string name)
	{
		return MenuParts.Icon(MenuParts.Node(parent, name));
	}

	/// <summary>
	/// The items are Home, Resume, optional Restart and Settings. The multiplayer menu passes null
	/// for Restart, so pressing Down from Resume there reaches Settings in one step.
	/// </summary>
	private static PauseMenu Menu(GameObject parent, string name, bool withRestart)
	{
		GameObject go = MenuParts.Node(parent, name);
		PauseMenuItem Item(string item)
		{
			GameObject i = MenuParts.Node(go, item);
			return SceneBuilder.Add<PauseMenuItem>(i, "_mainRenderer", i.AddComponent<SpriteRenderer>());
		}
		return SceneBuilder.Add<PauseMenu>(go, "_homeItem", Item("Home"), "_resumeItem", Item("Resume"),
			"_restartItem", withRestart ? Item("Restart") : null, "_settingsItem", Item("Settings"), "_restartEventName", "Restart");
	}

	private static void RegisterDialogPrefabs()
	{
		Prefab("GeneralDialog", go =>
		{
			UILabel confirm = MenuParts.Label(go, "Confirm", "OK");
			UILabel cancel = MenuParts.Label(go, "Cancel", "BACK");
			MenuParts.Icon(confirm.gameObject);
			MenuParts.Icon(cancel.gameObject);
			// Button positions: One is for a single centred button and Left is where the confirm
			// label goes when two buttons show.
			SceneBuilder.Add<GeneralDialog>(go, "_headerLabel", MenuParts.Label(go, "Header"), "_messageLabel", MenuParts.Label(go, "Message"),
				"_messageTypeIcon", MenuParts.Node(go, "TypeIcon").AddComponent<SpriteRenderer>(), "_typeIcons", Icons,
				"_confirmOptionLabel", confirm, "_cancelOptionLabel", cancel,
				"_oneButtonLocation", MenuParts.Node(go, "One").transform, "_leftButtonLocation", MenuParts.Node(go, "Left").transform);
		});
		Prefab("QuitGameDialog", go =>
		{
			GameObject both = MenuParts.Node(go, "Both"), justConfirm = MenuParts.Node(go, "JustConfirm");
			// The icons are passed as Confirm, Warning, Notify, so the quit dialog's warning
			// option is expected to show the sprite named Warning.
			SceneBuilder.Add<QuitGameDialog>(go, "_messageLabel", MenuParts.Label(go, "Message"), "_headerLabel", MenuParts.Label(go, "Header"),
				"_popupIcon", MenuParts.Node(go, "Icon").AddComponent<SpriteRenderer>(), "_popupIcons", new[] { Icons[0], Icons[2], Icons[1] },
				"_bothQuitOptions", both, "_justConfirmOption", justConfirm, "_justQuitOption", MenuParts.Node(go, "JustQuit"),
				"_bothConfirm", IconNode(both, "Confirm"), "_bothCancel", IconNode(both, "Cancel"),
				"_confirm", IconNode(justConfirm, "Confirm"));
		});
		Prefab("PauseGameDialog", go => SceneBuilder.Add<PauseGameDialog>(go,
			"_singleplayerMenu", Menu(go, "Singleplayer", true), "_multiplayerMenu", Menu(go, "Multiplayer", false)));
		Prefab("InGameSettingsDialog", go =>
		{
			GameObject menu = MenuParts.Node(go, "Menu");
			SceneBuilder.Add<InGameSettingsMenu>(menu, "_musicVolumeItem", MenuParts.Bar(menu, "Music"),
				"_effectsVolumeItem", MenuParts.Bar(menu, "Effects"), "_voiceOverVolumeItem", MenuParts.Bar(menu, "Voice"));
			SceneBuilder.Add<InGameSettingsDialog>(go, "_confirmIcon", IconNode(go, "Confirm"), "CancelIcon", IconNode(go, "Cancel"));
		});
		Prefab("ResolutionChangeDialog", go => SceneBuilder.Add<ResolutionChangeDialog>(go, "_popupText", MenuParts.Text(go, "Text")));
		Prefab("SaveMatchSettingsDialog", go => SceneBuilder.Add<SaveMatchSettingsDialog>(go,
			"_inputTextMesh", MenuParts.Text(go, "Input"), "_overwriteHierarchy", MenuParts.Node(go, "Overwrite"),
			"_saveNewHierarchy", MenuParts.Node(go, "SaveNew"), "_overwriteMessage", MenuParts.Text(go, "Message", "OVERWRITE {0}?")));
	}

	private StateMachine Boot()
	{
		RegisterDialogPrefabs();
		return BootTo("MainMenu");
	}

	/// <summary>
	/// Through the real machine into a match (campaign or local) whose scene holds the gameplay
	/// manager, its timers and the HUD with its UI camera; one keyboard player; then the HUD pauses.
	/// </summary>
	private StateMachine PausedGame<TManager>(string scene, params string[] events) where TManager : GameplayManager
	{
		StateMachine machine = Boot();
		// The builder runs on every load of the scene, so a restart increments _gameLoads and
		// replaces _gui.
		EngineHost.RegisterScene(scene, () =>
		{
			_gameLoads++;
			GameObject game = new GameObject("Gameplay");
			game.AddComponent<GameplayTimers>();
			_gui = SceneBuilder.Add<GameplayUI>(new GameObject("GameplayUI"), "_uiCamera", new GameObject("UICamera").AddComponent<Camera>());
			game.AddComponent<TManager>();
		});
		foreach (string e in events)
		{
			machine.TriggerEvent(e);
			Frames(2);
		}
		Assert.Equal(scene, machine.CurrentState.Name);
		// The one keyboard player gets a score of 12 so the restart test can see it reset to 0.
		PlayerManager.Instance.clearPlayers();
		PlayerManager.Instance.AddPlayer(0).Score = 12;
		// PauseEnabled is set before PauseGame is called.
		_gui.PauseEnabled = true;
		_gui.PauseGame();
		Frames(1);
		return machine;
	}

	private StateMachine PausedSinglePlayerGame()
	{
		return PausedGame<SinglePlayerGameplayManager>("GameSinglePlayer", "SinglePlayer", "LevelSelect", "StartGame");
	}

	/// <summary>
	/// The music channel's duck level; the tests expect 0.4 while the pause menu is open and 1
	/// otherwise.
	/// </summary>
	private static float Duck { get { return SoundManager.Instance.ChannelDucks[(int)SoundManager.Channel.Music]; } }

	private static bool Open<T>() where T : BaseDialog
	{
		// FindObjectOfType skips inactive objects, so a hidden dialog counts as closed.
		return Object.FindObjectOfType<T>() != null;
	}

	[Fact]
	public void ConfirmationDialogShowsTwoButtonsAndRunsTheChosenHandler()
	{
		Boot();
		List<string> calls = new List<string>();
		GeneralDialog dialog = GeneralDialog.ShowConfirmationDialog("Title", "Sure?", () => calls.Add("yes"), "YES", () => calls.Add("no"), "NO");
		Assert.Equal(new[] { "Title", "Sure?", "Confirm" }, new[] { dialog.HeaderText, dialog.MessageText, dialog.GetComponentsInChildren<SpriteRenderer>()[0].sprite.name });
		UILabel[] labels = dialog.GetComponentsInChildren<UILabel>(true);
		UILabel yes = labels.First(l => l.name == "Confirm"), no = labels.First(l => l.name == "Cancel");
		Assert.Equal(new[] { "YES", "NO", "Left" }, new[] { yes.Text, no.Text, yes.transform.parent.name });
		Assert.True(no.gameObject.activeSelf);

		// Escape runs the cancel handler and Return runs the confirm handler, so the calls are
		// recorded as no and then yes.
		MenuParts.Press(KeyCode.Escape);
		Assert.False(Open<GeneralDialog>());
		GeneralDialog.ShowConfirmationDialog("Title", "Sure?", () => calls.Add("yes"), "YES", () => calls.Add("no"), "NO");
		MenuParts.Press(KeyCode.Return);
		Assert.False(Open<GeneralDialog>());
		Assert.Equal(new[] { "no", "yes" }, calls);
	}

	[Fact]
	public void NotifyAndWarningHaveOneCentredButtonAndCancelActsAsConfirm()
	{
		Boot();
		InputDevice pad = new InputDevice("Pad");
		InControl.InputManager.AttachDevice(pad);
		PlayerManager.Instance.clearPlayers();
		// A pad player makes the OK label show its Button child rather than its Key child.
		PlayerManager.Instance.AddPlayer(pad.SortOrder);
		int confirmed = 0;
		GeneralDialog notify = GeneralDialog.ShowMessageDialog("News", "Hello", () => confirmed++);
		UILabel[] labels = notify.GetComponentsInChildren<UILabel>(true);
		UILabel ok = labels.First(l => l.name == "Confirm");
		Assert.Equal(new[] { "OK", "One", "Notify" }, new[] { ok.Text, ok.transform.parent.name, notify.GetComponentsInChildren<SpriteRenderer>()[0].sprite.name });
		Assert.False(labels.First(l => l.name == "Cancel").gameObject.activeSelf);
		Assert.Equal(new[] { true, false }, new[] { ok.transform.Find("Button").gameObject.activeSelf, ok.transform.Find("Key").gameObject.activeSelf });

		// With only one button, Escape runs the confirm handler and closes the dialog.
		MenuParts.Press(KeyCode.Escape);
		Assert.Equal(1, confirmed);
		Assert.False(Open<GeneralDialog>());

		GeneralDialog warning = GeneralDialog.ShowWarningDialog("Careful", "Watch out");
		Assert.Equal("Warning", warning.GetComponentsInChildren<SpriteRenderer>()[0].sprite.name);
		MenuParts.Press(KeyCode.Return);
		Assert.False(Open<GeneralDialog>());
	}

	[Fact]
	public void TimedDialogClosesItselfAfterItsTime()
	{
		Boot();
		// The dialog has a 1 s lifetime: it is still open at 0.9 s and gone by 1.1 s.
		GeneralDialog.ShowTimedMessageDialog("Saved", "Done", 1f);
		Seconds(0.9f);
		Assert.True(Open<GeneralDialog>());
		Seconds(0.2f);
		Assert.False(Open<GeneralDialog>());
	}

	[Fact]
	public void QuitDialogShowsItsOptionSetConfirmClosesEveryDialogCancelOnlyItself()
	{
		Boot();
		PlayerManager.Instance.clearPlayers();
		PlayerManager.Instance.AddPlayer(0);
		// This message dialog stays under the quit dialog, to check which dialogs each answer
		// closes.
		GeneralDialog.ShowMessageDialog("Below", "Below", null);
		int quits = 0;
		QuitGameDialog quit = QuitGameDialog.ShowDialog("Leave", "Really?", QuitGameDialog.iconSprites.warning, QuitGameDialog.exitOptions.justConfirm, true);
		quit.ConfirmInputEvent += () => quits++;
		Transform justConfirm = quit.transform.Find("JustConfirm");
		Assert.Equal(new[] { false, true, false }, new[] { "Both", "JustConfirm", "JustQuit" }.Select(n => quit.transform.Find(n).gameObject.activeSelf));
		// With a keyboard player, the confirm option shows its Key glyph.
		Assert.Equal(new[] { false, true }, new[] { justConfirm.Find("Confirm/Button").gameObject.activeSelf, justConfirm.Find("Confirm/Key").gameObject.activeSelf });
		Assert.Equal("Warning", quit.transform.Find("Icon").GetComponent<SpriteRenderer>().sprite.name);

		// Escape closes only the quit dialog and does not raise ConfirmInputEvent, so quits stays
		// 0 until the second dialog is confirmed.
		MenuParts.Press(KeyCode.Escape);
		Assert.Equal(new[] { false, true }, new[] { Open<QuitGameDialog>(), Open<GeneralDialog>() });
		quit = QuitGameDialog.ShowDialog("Leave", "Really?", QuitGameDialog.iconSprites.confirm);
		quit.ConfirmInputEvent += () => quits++;
		MenuParts.Press(KeyCode.Return);
		Assert.Equal(new[] { false, false }, new[] { Open<QuitGameDialog>(), Open<GeneralDialog>() });
		Assert.Equal(1, quits);
	}

	[Fact]
	public void PauseShowsTheSinglePlayerMenuDucksMusicAndResumesByItemOrCancel()
	{
		PausedSinglePlayerGame();
		PauseGameDialog pause = Object.FindObjectOfType<PauseGameDialog>();
		Assert.Equal(new[] { true, false }, new[] { pause.transform.Find("Singleplayer").gameObject.activeSelf, pause.transform.Find("Multiplayer").gameObject.activeSelf });
		// The Singleplayer menu items are in the order Home, Resume, Restart, Settings. Resume is
		// highlighted at alpha 1 and the rest are at 0.3.
		Assert.Equal(new[] { 0.3f, 1f, 0.3f, 0.3f }, pause.transform.Find("Singleplayer").GetComponentsInChildren<SpriteRenderer>().Select(r => r.color.a));
		Assert.Equal(new[] { 0f, 0.4f }, new[] { Time.timeScale, Duck });
		// While paused, the camera renders only the Pause layer; after resuming it renders Pause
		// and GUI.
		Assert.Equal(1 << LayerMask.NameToLayer("Pause"), Object.FindObjectOfType<Camera>().cullingMask);

		MenuParts.Press(KeyCode.Escape);
		Assert.Equal(new[] { 1f, 1f }, new[] { Time.timeScale, Duck });
		Assert.False(Open<PauseGameDialog>());
		Assert.Equal(1 << LayerMask.NameToLayer("Pause") | 1 << LayerMask.NameToLayer("GUI"), Object.FindObjectOfType<Camera>().cullingMask);

		_gui.PauseGame();
		MenuParts.Press(KeyCode.Return);
		Assert.Equal(new[] { 1f, 1f }, new[] { Time.timeScale, Duck });
		Assert.False(Open<PauseGameDialog>());
	}

	[Fact]
	public void LocalMatchPauseShowsTheMultiplayerMenuWithoutRestart()
	{
		PausedGame<MultiplayerGameplayManager>("Game", "Quickmatch", "LevelSelect", "StartGame");
		PauseGameDialog pause = Object.FindObjectOfType<PauseGameDialog>();
		Assert.Equal(new[] { false, true }, new[] { pause.transform.Find("Singleplayer").gameObject.activeSelf, pause.transform.Find("Multiplayer").gameObject.activeSelf });
		// With no Restart item, Down from Resume selects Settings. That opens the in-game settings
		// rather than a restart prompt.
		MenuParts.Press(KeyCode.DownArrow);
		MenuParts.Press(KeyCode.Return);
		Assert.Equal(new[] { true, false }, new[] { Open<InGameSettingsDialog>(), Open<GeneralDialog>() });
	}

	[Fact]
	public void PauseHomeAsksThenLeavesTheMatch()
	{
		StateMachine machine = PausedSinglePlayerGame();
		// Up from Resume selects Home, which asks before leaving. Escape returns to the pause menu
		// with the game state unchanged.
		MenuParts.Press(KeyCode.UpArrow);
		MenuParts.Press(KeyCode.Return);
		Assert.True(Open<QuitGameDialog>());
		MenuParts.Press(KeyCode.Escape);
		Assert.Equal(new[] { false, true }, new[] { Open<QuitGameDialog>(), Open<PauseGameDialog>() });
		Assert.Equal("GameSinglePlayer", machine.CurrentState.Name);

		// Home is still selected, so the first Return reopens the quit dialog and the second
		// Return confirms it.
		MenuParts.Press(KeyCode.Return);
		MenuParts.Press(KeyCode.Return);
		Assert.Equal("MainMenu", machine.CurrentState.Name);
		Assert.Equal(new[] { 1f, 1f }, new[] { Time.timeScale, Duck });
		Assert.Equal(new[] { false, false }, new[] { Open<QuitGameDialog>(), Open<PauseGameDialog>() });
	}

	[Fact]
	public void PauseRestartAsksThenReloadsTheChallenge()
	{
		StateMachine machine = PausedSinglePlayerGame();
		ChallengeManager challenge = ChallengeManager.Instance;
		// Down from Resume selects Restart, which prompts with a general dialog.
		MenuParts.Press(KeyCode.DownArrow);
		MenuParts.Press(KeyCode.Return);
		Assert.Equal("Restart this challenge?", Object.FindObjectOfType<GeneralDialog>().MessageText);
		MenuParts.Press(KeyCode.Escape);
		Assert.Equal(new[] { false, true }, new[] { Open<GeneralDialog>(), Open<PauseGameDialog>() });
		Assert.Equal(1, _gameLoads);

		MenuParts.Press(KeyCode.Return);
		MenuParts.Press(KeyCode.Return);
		// The confirmed restart reloads the scene. The score goes back to 0 and the old
		// ChallengeManager instance is expected to be destroyed.
		Assert.Equal(2, _gameLoads);
		Assert.Equal("GameSinglePlayer", machine.CurrentState.Name);
		Assert.Equal(new[] { false, false }, new[] { Open<GeneralDialog>(), Open<PauseGameDialog>() });
		Assert.Equal(new[] { 1f, 1f }, new[] { Time.timeScale, Duck });
		Assert.Equal(0, PlayerManager.Instance.Players[0].Score);
		Assert.False(challenge);
	}

	[Fact]
	public void InGameSettingsOKKeepsTheVolumeCancelRevertsAndBothStayInTheMatch()
	{
		StateMachine machine = PausedSinglePlayerGame();
		// The test reads this array again after each press and expects it to show the changed
		// volumes.
		float[] volumes = SoundManager.Instance.ChannelVolumes;
		// Down twice moves from Resume past Restart to Settings. Each Left lowers music by 0.1,
		// from 1 to 0.9.
		MenuParts.Press(KeyCode.DownArrow, 2);
		MenuParts.Press(KeyCode.Return);
		Assert.True(Open<InGameSettingsDialog>());
		MenuParts.Press(KeyCode.LeftArrow);
		Assert.Equal(new[] { 0.9f, 1f }, new[] { (float)Math.Round(volumes[0], 3), Duck });
		MenuParts.Press(KeyCode.Return);
		Assert.Equal("GameSinglePlayer", machine.CurrentState.Name);
		Assert.Equal(new[] { false, true }, new[] { Open<InGameSettingsDialog>(), Open<PauseGameDialog>() });
		// Confirming is expected to write userSettings.dat under Application.dataPath.
		Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Application.dataPath, "userSettings.dat")));

		// Settings stays selected, so Return reopens the dialog. Two Lefts take music from 0.9 to
		// 0.7, and Escape restores 0.9.
		MenuParts.Press(KeyCode.Return);
		MenuParts.Press(KeyCode.LeftArrow, 2);
		Assert.Equal(0.7f, volumes[0], 3);
		MenuParts.Press(KeyCode.Escape);
		Assert.Equal(0.9f, volumes[0], 3);
		Assert.Equal(new[] { false, true }, new[] { Open<InGameSettingsDialog>(), Open<PauseGameDialog>() });
		Assert.Equal("GameSinglePlayer", machine.CurrentState.Name);
	}

	[Fact]
	public void ResolutionChangeCountsDownAndCancelsItself()
	{
		Boot();
		List<string> calls = new List<string>();
		ResolutionChangeDialog dialog = ResolutionChangeDialog.ShowDialog();
		dialog.ConfirmInputEvent = () => calls.Add("keep");
		dialog.CancelInputEvent = () => calls.Add("revert");
		TextMesh text = dialog.GetComponentInChildren<TextMesh>();
		Frames(1);
		// The countdown starts at 10 and uses the singular SECOND at 1. The dialog closes itself
		// and runs the cancel handler at 10 s.
		Assert.Equal("REVERTING\nIN 10 SECONDS", text.text);
		Seconds(9.4f);
		Assert.Equal("REVERTING\nIN 1 SECOND", text.text);
		Seconds(0.6f);
		Assert.False(Open<ResolutionChangeDialog>());
		Assert.Equal(new[] { "revert" }, calls);

		dialog = ResolutionChangeDialog.ShowDialog();
		dialog.ConfirmInputEvent = () => calls.Add("keep");
		// Return runs the confirm handler instead.
		MenuParts.Press(KeyCode.Return);
		Assert.False(Open<ResolutionChangeDialog>());
		Assert.Equal(new[] { "revert", "keep" }, calls);
	}

	[Fact]
	public void TabGroupWithNoTabsStaysPutOnPrevious()
	{
		// An empty tab array: the test passes as long as neither selection call throws.
		UIBasicTabGroup group = SceneBuilder.Add<UIBasicTabGroup>(new GameObject("Tabs"), "Tabs", new UITab[0]);
		Frames(1);
		group.SelectPrevious();
		group.SelectNext();
	}

	[Fact]
	public void SaveMatchSettingsSwitchesFromOverwriteToATypedName()
	{
		Boot();
		List<string> calls = new List<string>();
		// An existing name with true shows the overwrite view. The 2 passed here leads to the
		// proposed new name CUSTOM-3.
		SaveMatchSettingsDialog dialog = SaveMatchSettingsDialog.ShowDialog("Mine", "CUSTOM-", true, 2);
		dialog.SetResultHandlers(name => calls.Add(name), () => calls.Add("overwrite"), () => calls.Add("cancel"));
		Assert.Equal("OVERWRITE Mine?", dialog.transform.Find("Message").GetComponent<TextMesh>().text);
		Assert.Equal(new[] { true, false }, new[] { dialog.transform.Find("Overwrite").gameObject.activeSelf, dialog.transform.Find("SaveNew").gameObject.activeSelf });

		// Z switches to the save-new view where a name can be typed.
		MenuParts.Press(KeyCode.Z);
		Assert.Equal(new[] { false, true }, new[] { dialog.transform.Find("Overwrite").gameObject.activeSelf, dialog.transform.Find("SaveNew").gameObject.activeSelf });
		// Typing "ab", then a backspace that removes the b, then "c" turns CUSTOM-3 into
		// CUSTOM-3ac.
		foreach (string typed in new[] { "ab", "\b", "c" })
		{
			EngineHost.SetInputString(typed);
			Frames(1);
		}
		Frames(1);
		Assert.Equal("CUSTOM-3ac", dialog.transform.Find("Input").GetComponent<TextMesh>().text);
		MenuParts.Press(KeyCode.Return);
		Assert.False(Open<SaveMatchSettingsDialog>());

		// Overwrite confirmed or cancelled: the dialog's text capture ends with it.
		foreach (KeyCode key in new[] { KeyCode.Return, KeyCode.Escape })
		{
			dialog = SaveMatchSettingsDialog.ShowDialog("Mine", "CUSTOM-", true, 2);
			dialog.SetResultHandlers(name => calls.Add(name), () => calls.Add("overwrite"), () => calls.Add("cancel"));
			MenuParts.Press(key);
			EngineHost.SetInputString("x");
			Frames(2);
			Assert.Equal("CUSTOM-3", Environment.StringInput.GetString());
		}
		// With false and 0 the dialog is expected to open straight in the save-new view, and
		// Escape there runs the cancel handler.
		dialog = SaveMatchSettingsDialog.ShowDialog("Mine", "CUSTOM-", false, 0);
		dialog.SetResultHandlers(name => calls.Add(name), () => calls.Add("overwrite"), () => calls.Add("cancel"));
		MenuParts.Press(KeyCode.Escape);
		Assert.Equal(new[] { "CUSTOM-3ac", "overwrite", "cancel", "cancel" }, calls);
	}
}

/*
 * Drives local multiplayer through the game's menus by faking keyboard keys and an InControl pad
 * frame by frame, then asserts on the state machine's current state, the loaded scene, the player
 * list, the match config and on-screen TextMesh values. Each test instance subscribes to the
 * engine log in its constructor and collects lines starting with "Exception" or "Error"; most
 * tests assert that list is empty at the end. The helpers chain in order: EnterCharacterSelect
 * boots and triggers Quickmatch, ToLevelSelect joins and locks two players, ToLoadedMatch votes
 * and waits for the level, StartMatch starts play, and PlayToResults scores and waits out the
 * timer. The machine and pad fields are set by earlier helpers and read by later ones, so that
 * order matters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Local play from the main menu through the game's state machine: character select, the match
/// settings editor, level select, match load and start, the HUD, results and rematch. The keyboard
/// is one player, an attached pad the other.
/// </summary>
public class LocalPlayTests : EngineTest, IDisposable
{
	/// <summary>
	/// Filled only by OnLog. Tests assert it is empty, so any matching log line fails the test that
	/// produced it.
	/// </summary>
	private readonly List<string> _faults = new List<string>();
	/// <summary>
	/// Set by EnterCharacterSelect. State reads it, so State is only usable after that helper has
	/// run.
	/// </summary>
	private StateMachine _machine;
	/// <summary>
	/// Set when ToLevelSelect joins or by the settings editor test. ToLevelSelect(false) and
	/// ToLoadedMatch(false) reuse whatever pad an earlier step attached.
	/// </summary>
	private InputDevice _pad;

	public LocalPlayTests()
	{
		// Subscribing before the scenes are registered means anything logged during registration
		// is collected as well.
		EngineHost.Log += OnLog;
		LocalMatchScenes.RegisterAll();
	}

	public void Dispose()
	{
		// Log is a static event, so a handler left attached would keep this instance alive and
		// feed later tests' lines into its list.
		EngineHost.Log -= OnLog;
	}

	private void OnLog(string line)
	{
		// Only the line prefix is checked. An error word later in a line is not recorded.
		if (line.StartsWith("Exception") || line.StartsWith("Error"))
			_faults.Add(line);
	}

	#region Helpers
	/// <summary>
	/// Holds the key for one frame and releases it for one, so the down and up edges land in
	/// separate frames. Two calls in a row therefore count as two distinct presses.
	/// </summary>
	private static void Press(KeyCode key)
	{
		EngineHost.SetKey(key, true);
		Frames(1);
		EngineHost.SetKey(key, false);
		Frames(1);
	}

	/// <summary>
	/// Sets the control to the given value for one frame and then back to 0. For a stick axis, -1
	/// flicks left and the default 1 flicks right.
	/// </summary>
	private static void Press(InputDevice device, InputControlType control = InputControlType.Action1, float value = 1f)
	{
		device.SetControl(control, value);
		Frames(1);
		device.SetControl(control, 0f);
		Frames(1);
	}

	/// <summary>
	/// Each call attaches a new InControl device with its own SortOrder. Players built from it are
	/// identified by that number.
	/// </summary>
	internal static InputDevice Pad()
	{
		InputDevice pad = new InputDevice("Pad");
		InControl.InputManager.AttachDevice(pad);
		return pad;
	}

	/// <summary>
	/// Steps frames of dt seconds until done is true or the budget runs out. The loop allows
	/// seconds / dt frames, so 9 seconds at 1/60 gives 540. If done is already true, no frame runs.
	/// The final done() result is returned, so the last frame's state counts.
	/// </summary>
	private static bool Until(Func<bool> done, float seconds, float dt = 1f / 60f)
	{
		for (int i = 0; i < seconds / dt && !done(); i++)
			Frames(1, dt);
		return done();
	}

	private static T Named<T>(string name) where T : Component
	{
		// LINQ's Single throws unless exactly one matching component exists, so a duplicate or
		// missing name fails the test here.
		return Object.FindObjectsOfType<T>().Single(c => c.name == name);
	}

	private static string Text(string parent, string child)
	{
		return Named<Transform>(parent).Find(child).GetComponent<TextMesh>().text;
	}

	private string State { get { return _machine.CurrentState.Name; } }

	private static Player[] Players { get { return PlayerManager.Instance.Players; } }

	/// <summary>
	/// Edits made through this object, such as the game type trim in ToLevelSelect, change the
	/// match being set up.
	/// </summary>
	private static MatchSettings Current { get { return Config.Instance.CurrentMatchSettings; } }

	private static string SavedSettings
	{
		get
		{
			string path = Path.Combine(EngineHost.DataPath, "userMatchSettings.dat");
			// Returns an empty string when nothing has been saved yet, so Contains checks fail and
			// DoesNotContain checks pass.
			return File.Exists(path) ? File.ReadAllText(path) : "";
		}
	}

	private void EnterCharacterSelect()
	{
		_machine = BootTo("MainMenu");
		_machine.TriggerEvent("Quickmatch");
		// The state and the loaded scene change separately, so both must match within one second.
		Assert.True(Until(() => State == "CharacterSelect" && Application.loadedLevelName == "CharacterSelect", 1f));
		Seconds(1.1f);
	}

	/// <summary>
	/// Keyboard and pad join (unless kept from the last round) and lock their characters; the
	/// countdown leads to level select, whose markers are placed once it has slid in. The match's
	/// rotation is held to King of the Hill, whose hill prefab is registered; the other game types'
	/// objects are their own tests' business.
	/// </summary>
	private void ToLevelSelect(bool join = true)
	{
		// Pass false when players are kept from an earlier round, such as after a rematch or when
		// a test already joined them.
		if (join)
		{
			// Each side's first OK joins a box. The second OK, below, locks its character.
			EnterCharacterSelect();
			_pad = Pad();
			Press(KeyCode.Return);
			Press(_pad);
		}
		// Done after joining and before locking, so the match being set up keeps only King of the
		// Hill handles.
		Current.GameTypeHandles.RemoveAll(handle => handle != "KingOfTheHill");
		Press(KeyCode.Return);
		Press(_pad);
		// The nine-second budget covers the countdown that starts once both boxes are locked.
		Assert.True(Until(() => State == "LevelSelect", 9f));
		Seconds(1f);
	}

	/// <summary>
	/// Both vote for the first level and the match loads.
	/// </summary>
	private void ToLoadedMatch(bool join = true)
	{
		ToLevelSelect(join);
		// Neither player moves the cursor, so both OK presses vote for the level under it.
		Press(KeyCode.Return);
		Press(_pad);
		Assert.True(Until(() => State == "Game", 4f));
		// The state switches to Game before the level finishes loading, so the manager's IsLoaded
		// flag is awaited separately.
		Assert.True(Until(() => GameplayManager.Exists() && GameplayManager.Instance.IsLoaded, 5f));
		Frames(2);
	}

	private GameplayManager StartMatch()
	{
		// The keyboard player's OK starts the pre-match countdown. HasGameStarted turns true when
		// it ends.
		Press(KeyCode.Return);
		Assert.True(Until(() => GameplayManager.Instance.HasGameStarted, 10f));
		return GameplayManager.Instance;
	}

	/// <summary>
	/// Plays a match in which the players (by number) score the given points until its timer ends
	/// it and the results are shown; gives the winner texts and medals by player number.
	/// </summary>
	private (string[] Texts, bool[] Medals) PlayToResults(bool join, params int[] scores)
	{
		ToLoadedMatch(join);
		GameplayManager manager = StartMatch();
		// Sorting by player number makes scores[0] go to player 1 and scores[1] to player 2.
		// Characters without a score stay at 0.
		PlayerCharacter[] characters = manager.PlayerCharacters.OrderBy(pc => pc.Player.Number).ToArray();
		for (int i = 0; i < scores.Length; i++)
			characters[i].AwardScore(scores[i]);
		// Steps quarter-second frames to save work over a whole match. A 180-second match gets 181
		// / 0.25 = 724 frames.
		Assert.True(Until(() => State == "Results", manager.Settings.MatchTime + 1f, 0.25f));
		// Waits seven seconds so the results screen can fill in before it is read.
		Seconds(7f);
		// Winner texts are read from objects Winner1 to Winner4, and medals from Medal0 to Medal3
		// under Results. Index 0 of each array is player 1.
		return (Enumerable.Range(1, 4).Select(n => Named<TextMesh>("Winner" + n).text).ToArray(),
			Enumerable.Range(0, 4).Select(n => Named<Transform>("Results").Find("Medal" + n).gameObject.activeSelf).ToArray());
	}

	private void Rematch()
	{
		Player[] players = Players;
		Press(KeyCode.Return);
		Assert.True(Until(() => State == "CharacterSelect", 3f));
		Seconds(1.5f);
		// The same Player objects must come back in the same order, with scores reset and one
		// MenuInput per joined player.
		Assert.Equal(players, Players);
		Assert.All(Players, p => Assert.Equal(0, p.Score));
		Assert.Equal(2, Object.FindObjectsOfType<MenuInput>().Length);
	}
	#endregion

	#region Character select
	[Fact]
	public void CharacterSelectJoinBrowseLockLeaveAndCountdown()
	{
		EnterCharacterSelect();
		InputDevice padA = Pad(), padB = Pad();
		Press(KeyCode.Return);
		Press(KeyCode.Return);
		Press(padA);
		Press(padB);
		Player a = Players[1], b = Players[2];
		// The keyboard box starts on AntiHero and both pad boxes start on Neapolitan.
		Assert.Equal(new[] { "AntiHero", "Neapolitan", "Neapolitan" }, Players.Select(p => p.CharacterDefinition.Handle));

		// Browsing is only tried after 0.4 seconds. A left flick from the first character moves
		// padA onto Random.
		Seconds(0.4f);
		Press(padA, InputControlType.LeftStickX, -1f);
		Assert.Equal("Random", a.CharacterDefinition.Handle);
		Press(padA);
		Press(padB);
		// The keyboard player never locked. Two Escapes take it out of the lobby, and because
		// players remain, no quit dialog opens.
		Press(KeyCode.Escape);
		Press(KeyCode.Escape);
		Assert.Equal(new[] { a, b }, Players);
		Assert.False(DialogManager.Instance.PauseWhileActiveDialog);

		Assert.True(Until(() => State == "LevelSelect", 9f));
		// Random resolves to a real character when the countdown ends, and never to Neapolitan,
		// which padB holds.
		Assert.DoesNotContain(a.CharacterDefinition.Handle, new[] { "Random", "Neapolitan" });
		Assert.Empty(_faults);
	}

	[Fact]
	public void ALockedPlayerRemovedFreesTheCharacter()
	{
		EnterCharacterSelect();
		Press(KeyCode.Return);
		Press(KeyCode.Return);
		// As the lobby removes a player whose peer disconnects, with the box locked.
		MenuItemSelectBase.Instance.RemovePlayer(Object.FindObjectOfType<MenuInput>());
		Frames(2);
		Press(Pad());
		Assert.Equal("AntiHero", Players.Single().CharacterDefinition.Handle);
		Assert.Empty(_faults);
	}

	[Fact]
	public void CancelWithoutAPlayerAsksThenQuitsToTheMainMenu()
	{
		EnterCharacterSelect();
		Press(KeyCode.Escape);
		// With nobody joined, Escape opens a confirmation dialog instead of leaving at once.
		// Confirming with Return returns to the main menu with an empty player list.
		Assert.True(DialogManager.Instance.PauseWhileActiveDialog);
		Assert.Equal("CharacterSelect", State);
		Press(KeyCode.Return);
		Frames(2);
		Assert.Equal("MainMenu", State);
		Assert.Empty(Players);
		Assert.Empty(_faults);
	}

	[Fact]
	public void CountdownNeedsTwoLockedPlayersAndStopsWhenOneUnlocks()
	{
		EnterCharacterSelect();
		Press(KeyCode.Return);
		Press(KeyCode.Return);
		// One locked player alone never starts the ready timer, even after four seconds.
		Seconds(4f);
		GameObject readyTimer = Named<Transform>("CharacterSelect").Find("ReadyTimer").gameObject;
		Assert.False(readyTimer.activeSelf);

		InputDevice pad = Pad();
		Press(pad);
		Press(pad);
		Seconds(1f);
		Assert.True(readyTimer.activeSelf);
		// The keyboard player's Escape unlocks its box, which hides the timer. No transition
		// happens during the next eight seconds.
		Press(KeyCode.Escape);
		Assert.False(readyTimer.activeSelf);
		Seconds(8f);
		Assert.Equal("CharacterSelect", State);
		Press(KeyCode.Return);
		Assert.True(Until(() => State == "LevelSelect", 9f));
		Assert.Empty(_faults);
	}

	[Fact]
	public void PlayersLockedOnRandomGetDifferentRealCharacters()
	{
		EnterCharacterSelect();
		InputDevice pad = Pad();
		Press(KeyCode.Return);
		Press(pad);
		Seconds(0.4f);
		Press(KeyCode.LeftArrow);
		Press(pad, InputControlType.LeftStickX, -1f);
		// Both players moved left onto Random before locking. The assertions below require two
		// distinct real characters after resolution.
		Assert.All(Players, p => Assert.Equal("Random", p.CharacterDefinition.Handle));
		Press(KeyCode.Return);
		Press(pad);
		Assert.True(Until(() => State == "LevelSelect", 9f));
		string[] handles = Players.Select(p => p.CharacterDefinition.Handle).ToArray();
		Assert.DoesNotContain("Random", handles);
		Assert.NotEqual(handles[0], handles[1]);
		Assert.Empty(_faults);
	}

	[Fact]
	public void FifthDeviceIsRefusedAndALeftBoxIsTakenAgain()
	{
		EnterCharacterSelect();
		InputDevice[] pads = { Pad(), Pad(), Pad(), Pad() };
		Press(KeyCode.Return);
		foreach (InputDevice pad in pads)
			Press(pad);
		// Four players hold numbers 1 to 4, so the fourth pad's press joins nobody.
		Assert.Equal(new[] { 1, 2, 3, 4 }, Players.Select(p => p.Number));
		Assert.Null(PlayerManager.Instance.PlayerFromInputDeviceNumber(pads[3].SortOrder));
		Seconds(0.4f);
		// Action2 makes pads[0] leave. Device 0 is the keyboard, so devices 0, 2 and 3 remain.
		Press(pads[0], InputControlType.Action2);
		Assert.Equal(new[] { 0, 2, 3 }, Players.Select(p => p.DeviceNumber));
		Press(pads[3]);
		Press(pads[0]);
		// pads[3] takes the freed number 2 but is appended at the end of the list. pads[0]'s press
		// is then refused as a fifth player.
		Assert.Equal(new[] { 1, 3, 4, 2 }, Players.Select(p => p.Number));
		Assert.Equal(pads[3].SortOrder, PlayerManager.Instance.PlayerFromNumber(2).DeviceNumber);
		Assert.Empty(_faults);
	}

	[Fact]
	public void PlayerManagerKeepsLocalBesideRemotePlayersAndRefusesAFifth()
	{
		EnterCharacterSelect();
		Press(KeyCode.Return);
		PlayerManager manager = PlayerManager.Instance;
		Player local = Players[0];
		// A local player sits beside remote ones (as while a lobby goes online); its device stays its own.
		Assert.NotNull(manager.AddRemotePlayer(Network.player, "Guest", Ralritor.InputType.Remote));
		Assert.Null(manager.AddRemotePlayer(local.DeviceNumber));
		Assert.False(manager.RemovePlayer("Nobody", local.DeviceNumber));
		Assert.False(manager.RemovePlayer("Nobody", Ralritor.InputType.Keyboard));
		Assert.NotNull(manager.AddPlayer("Third", Ralritor.InputType.Keyboard));
		Assert.NotNull(manager.AddPlayer("Fourth", Ralritor.InputType.Keyboard));
		// Local and remote players share the four slots, so the fifth add returns null.
		Assert.Null(manager.AddPlayer("Fifth", Ralritor.InputType.Keyboard));
		Assert.Equal(new[] { 1, 2, 3, 4 }, Players.Select(p => p.Number));
	}
	#endregion

	#region Match settings editor
	[Fact]
	public void SettingsEditorCyclesAndKeepsEditsAsCustomForTheMatch()
	{
		EnterCharacterSelect();
		_pad = Pad();
		Press(KeyCode.Return);
		Press(_pad);
		// E steps forward through the named settings sets and Q steps back, from Quick Match with
		// 180 seconds to Default.
		Press(KeyCode.E);
		Assert.Equal("Quick Match", Config.Instance.MatchSettingName);
		Assert.Equal(180f, Current.MatchTime);
		Press(KeyCode.Q);
		Assert.Equal("Default", Config.Instance.MatchSettingName);

		// Start opens the editor; OK steps the game time, the second game type and the first card's count.
		foreach (KeyCode key in new[] { KeyCode.P, KeyCode.Return, KeyCode.E, KeyCode.RightArrow, KeyCode.Return, KeyCode.E, KeyCode.Return, KeyCode.P })
		{
			Press(key);
			Seconds(0.3f);
		}
		Frames(2);
		Assert.Equal("CUSTOM", Config.Instance.MatchSettingName);
		// The edits go into a CUSTOM set, and Default's stored time stays at 300.
		Assert.Equal(300f, Config.Instance.GetMatchSettings("Default").MatchTime);

		// The players joined but never locked, so the presses inside ToLevelSelect lock them. _pad
		// from above is reused.
		ToLoadedMatch(false);
		MatchSettings match = GameplayManager.Instance.Settings;
		// One game time step from Default's 300 seconds gives 600, and King of the Hill appears
		// three times among the rule changes.
		Assert.Equal(new object[] { "CUSTOM", 600f, 3 }, new object[] { match.Name, match.MatchTime, match.RuleChangeHandles.Count(h => h == "KingOfTheHill") });
		// The stored CUSTOM set still lists all four game types, even though ToLevelSelect trimmed
		// the current settings' list to King of the Hill.
		Assert.Equal(new[] { "KingOfTheHill", "SmashAndGrab", "FireTag", "Hoops" }, Config.Instance.GetMatchSettings("CUSTOM").GameTypeHandles);
		Assert.Empty(_faults);
	}

	/// <summary>
	/// Opens the editor, moves on two frames, and presses OK once on its first item, the game time.
	/// </summary>
	private static void EditGameTime()
	{
		Press(KeyCode.P);
		Frames(2);
		Press(KeyCode.Return);
		Seconds(0.3f);
	}

	[Fact]
	public void SettingsEditorSavesANewSetOverwritesItAndFindsItAfterARestart()
	{
		EnterCharacterSelect();
		Press(KeyCode.Return);
		EditGameTime();
		Press(KeyCode.P);
		Frames(2);
		Assert.Equal("CUSTOM", Config.Instance.MatchSettingName);

		// Editing CUSTOM offers to overwrite it; ContextX switches the dialog to a new name.
		EditGameTime();
		// Per the comment above, the Z presses reach the dialog's new-name option.
		Press(KeyCode.Z);
		Press(KeyCode.Z);
		// The eight backspaces clear the offered name and "Mine" is typed in. The input string is
		// then emptied so the text is not entered again.
		EngineHost.SetInputString("\b\b\b\b\b\b\b\bMine");
		Frames(1);
		EngineHost.SetInputString("");
		Press(KeyCode.Return);
		Frames(2);
		Assert.Equal("Mine", Config.Instance.MatchSettingName);
		Assert.Contains("\"Mine\"", SavedSettings);
		// After saving as Mine, the save file names Mine and no longer contains CUSTOM.
		Assert.DoesNotContain("CUSTOM", SavedSettings);

		// Edits Mine again and confirms overwriting it in place. Its stored time then reads 180.
		Press(KeyCode.Return);
		Seconds(0.3f);
		Press(KeyCode.Z);
		Frames(1);
		Press(KeyCode.Return);
		Frames(2);
		Assert.Equal(180f, Config.Instance.GetMatchSettings("Mine").MatchTime);
		Press(KeyCode.P);
		Frames(3);
		Assert.Empty(_faults);

		// Reset is followed by RegisterAll, as in the constructor, before booting again. Only the
		// save file on disk carries Mine across.
		EngineHost.Reset();
		LocalMatchScenes.RegisterAll();
		EnterCharacterSelect();
		Assert.Equal(new[] { "Mine" }, Config.Instance.GetUserMatchNames());
		Press(KeyCode.Return);
		// Three E presses cycle past the built-in sets to the user set Mine.
		for (int i = 0; i < 3; i++)
			Press(KeyCode.E);
		Assert.Equal("Mine", Config.Instance.MatchSettingName);
		Assert.Equal(180f, Current.MatchTime);
		Assert.Empty(_faults);
	}
	#endregion

	#region Level select
	[Fact]
	public void LevelSelectRouletteDrawsOneOfTheVotedLevels()
	{
		ToLevelSelect();
		LevelSelectLogic logic = Object.FindObjectOfType<LevelSelectLogic>();
		// The keyboard votes for the first level. The pad flicks right and votes for the next, so
		// each level gets one vote.
		Press(KeyCode.Return);
		Press(_pad, InputControlType.LeftStickX);
		Press(_pad);
		Assert.Equal(new Dictionary<string, int> { { "Rooftops", 1 }, { "Factory", 1 } }, logic._selectedLevels);
		Assert.True(Until(() => State == "Game", 8f));
		Assert.Contains(PlayerManager.Instance.SelectedLevel.Handle, new[] { "Rooftops", "Factory" });
		Assert.Empty(_faults);
	}

	[Fact]
	public void LevelSelectWithoutVotesTakesRandomAndResolvesItToARealLevel()
	{
		ToLevelSelect();
		LevelSelectLogic logic = Object.FindObjectOfType<LevelSelectLogic>();
		// With no votes, level select is still open after 9.5 seconds, then moves on to Game
		// within four more seconds.
		Seconds(9.5f);
		Assert.Equal("LevelSelect", State);
		Assert.True(Until(() => State == "Game", 4f));
		// The missing votes are recorded as one vote for Random, which is then resolved to one of
		// the registered levels.
		Assert.Equal(new Dictionary<string, int> { { "Random", 1 } }, logic._selectedLevels);
		Assert.Contains(PlayerManager.Instance.SelectedLevel.Handle, LocalMatchScenes.Levels);
		Assert.Empty(_faults);
	}

	[Fact]
	public void LeavingLevelSelectGoesBackToCharacterSelectWithThePlayers()
	{
		ToLevelSelect();
		Player[] players = Players;
		// Escape opens a confirmation dialog, and Return confirms leaving.
		Press(KeyCode.Escape);
		Assert.True(DialogManager.Instance.PauseWhileActiveDialog);
		Press(KeyCode.Return);
		Assert.True(Until(() => State == "CharacterSelect", 3f));
		Seconds(1.5f);
		Assert.Equal(players, Players);
		// Both players are kept, along with one MenuInput each.
		Assert.Equal(2, Object.FindObjectsOfType<MenuInput>().Length);
		Assert.Empty(_faults);
	}
	#endregion

	#region Match, HUD and results
	[Fact]
	public void MatchLoadsTheLevelAndCharactersAndOkStartsTheCountdownAndMatch()
	{
		ToLoadedMatch();
		GameplayManager manager = GameplayManager.Instance;
		Assert.IsType<MultiplayerGameplayManager>(manager);
		Assert.NotNull(Object.FindObjectOfType<Level>());
		Assert.Equal("Game", Application.loadedLevelName);
		Assert.Equal(Players, manager.PlayerCharacters.Select(pc => pc.Player));
		Assert.All(manager.PlayerCharacters, pc => Assert.NotNull(pc.Avatar));
		// Before the countdown, the pause key opens no pause dialog.
		Press(KeyCode.P);
		Assert.Null(Object.FindObjectOfType<PauseGameDialog>());
		Assert.False(manager.HasGameStarted);

		StartMatch();
		float clock = manager.GetMatchTime();
		Seconds(manager.Settings.ItemSpawnTime + 0.5f);
		// The clock must have dropped by more than the item spawn time, and a rule change pickup
		// must have appeared.
		Assert.True(manager.GetMatchTime() < clock - manager.Settings.ItemSpawnTime);
		Assert.NotEmpty(Object.FindObjectsOfType<RuleChangePickUp>());
		Assert.Empty(_faults);
	}

	[Fact]
	public void HudShowsClockRuleIconsAndPlayerDisplaysAndPauseOpensTheDialog()
	{
		ToLoadedMatch();
		GameplayManager manager = StartMatch();
		Seconds(2.5f);
		// The manager's formatted time and the HUD text must agree two and a half seconds after
		// start.
		Assert.Equal(new[] { "4:58", "4:58" }, new[] { manager.GetPrettyMatchTime(), Named<TextMesh>("MatchTime").text });
		Assert.Equal("KingOfTheHill", Object.FindObjectOfType<MatchStatusUI>().GetGameTypeIcon().RuleChange.Handle);
		Assert.Equal("Respawn3", Named<RuleIcon>("RespawnIcon").RuleChange.Handle);
		Assert.Equal("RangedCooldown5", Named<RuleIcon>("RangedIcon").RuleChange.Handle);

		CharacterDisplay[] displays = Object.FindObjectsOfType<CharacterDisplay>().OrderBy(d => d.name).ToArray();
		// Displays sorted by object name must line up with characters sorted by player number.
		Assert.Equal(manager.PlayerCharacters.OrderBy(pc => pc.Player.Number), displays.Select(d => d.PlayerCharacter));
		PlayerCharacter first = displays[0].PlayerCharacter;
		first.ReceiveDamage(null, 25f, DamageTypes.Melee);
		first.AddAndSelect(RuleChangeFactory.CreateRuleChange("DoublePointValue"));
		first.AwardScore(3);
		Frames(2);
		// 25 melee damage must shrink the health bar's x scale to 7.5, checked to three decimal
		// places.
		Assert.Equal(7.5f, displays[0].transform.Find("Health").localScale.x, 3);
		Assert.Equal("DoublePointValue", displays[0].RuleCardTransform.GetComponent<RuleIcon>().RuleChange.Handle);
		Assert.Equal(new[] { "3", "0" }, new[] { Text("CharacterDisplay1", "Score"), Text("CharacterDisplay2", "Score") });

		// Pause stops the clock; Escape both resumes and (checked first by the HUD) pauses.
		Press(KeyCode.P);
		Assert.NotNull(Object.FindObjectOfType<PauseGameDialog>());
		// Pausing sets timeScale to 0, so the clock text must not change over the following
		// second.
		Assert.Equal(0f, Time.timeScale);
		string clock = Named<TextMesh>("MatchTime").text;
		Seconds(1f);
		Assert.Equal(clock, Named<TextMesh>("MatchTime").text);
		Press(KeyCode.Escape);
		Frames(2);
		Assert.Null(Object.FindObjectOfType<PauseGameDialog>());
		Assert.Equal(1f, Time.timeScale);
		Assert.Empty(_faults);
	}

	[Fact]
	public void MatchTimerEndsTheMatchResultsNameTheWinnerAndRematchKeepsThePlayers()
	{
		var results = PlayToResults(true, 3, 1);
		// Player 1 leads 3 to 1, so only the first slot reads Winner! and only the first medal is
		// shown.
		Assert.Equal(new[] { "Winner!", "", "", "" }, results.Texts);
		Assert.Equal(new[] { true, false, false, false }, results.Medals);
		Assert.Equal(new[] { "3", "1" }, new[] { Text("ResultsPanel1", "Score"), Text("ResultsPanel2", "Score") });
		Rematch();
		Assert.Empty(_faults);
	}

	[Fact]
	public void TiedTopScoresDrawAndAllZeroHasNoWinnerInTheRematch()
	{
		var draw = PlayToResults(true, 2, 2);
		// A 2 to 2 tie at the top gives both tied players Draw! and a medal.
		Assert.Equal(new[] { "Draw!", "Draw!", "", "" }, draw.Texts);
		Assert.Equal(new[] { true, true, false, false }, draw.Medals);
		Rematch();

		// No scores are awarded in the second round, so everyone ends on 0 and no slot shows a
		// text or a medal.
		var none = PlayToResults(false);
		Assert.Equal(new[] { "", "", "", "" }, none.Texts);
		Assert.Equal(new bool[4], none.Medals);
		Assert.Equal("0", Text("ResultsPanel1", "Score"));
		Assert.Empty(_faults);
	}
	#endregion
}

/*
 * Drives the single-player campaign end to end through the scenes CampaignScenes builds, pressing
 * keys and stepping frames through EngineTest. Start registers the scenes, boots to the main menu
 * and only then registers the later prefabs. ToCharacterSelect, ToLevelSelect and ToChallenge each
 * take an existing machine or run the earlier steps themselves, so a test can change profile data
 * between steps. Assertions read scene objects by name, the machine's current state, the saved
 * profile and the challenge statistics.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class CampaignTests : EngineTest
{
	static StateMachine Start()
	{
		// Scenes must be registered before boot, while the prefabs are registered after it; then
		// 3.5 s pass before any input.
		CampaignScenes.RegisterScenes();
		StateMachine machine = BootTo("MainMenu");
		CampaignScenes.RegisterPrefabs();
		Seconds(3.5f);
		return machine;
	}

	static void Press(KeyCode key)
	{
		// Holds the key for three frames, releases it and waits twenty more, giving one separate
		// press and release per call.
		EngineHost.SetKey(key, true);
		Frames(3);
		EngineHost.SetKey(key, false);
		Frames(20);
	}

	static void Until(StateMachine machine, string state, float seconds = 10f)
	{
		// Steps one frame at a time until the state is reached, for at most seconds*60 frames (600
		// with the default). It then asserts the state and lets two more frames pass.
		for (int i = 0; i < seconds * 60 && machine.CurrentState.Name != state; i++)
			Frames(1);
		Assert.Equal(state, machine.CurrentState.Name);
		Frames(2);
	}

	static T Named<T>(string name) where T : Component
	{
		// Returns the first object of type T with exactly that name; LINQ's First throws when none
		// matches.
		return Object.FindObjectsOfType<T>().First(c => c.name == name);
	}

	static string Label(Component parent, string child)
	{
		// Reads the text of the TextMesh on the named direct child.
		return parent.transform.Find(child).GetComponent<TextMesh>().text;
	}

	static float Stat(MatchStatistic stat)
	{
		float amount;
		// The TryGetStat result is ignored, and whatever it wrote to amount is returned.
		ChallengeManager.Instance.TryGetStat(stat, out amount);
		return amount;
	}

	/// <summary>
	/// Main menu's Single player into the campaign's character select.
	/// </summary>
	static StateMachine ToCharacterSelect(StateMachine machine = null)
	{
		machine = machine ?? Start();
		// From the main menu's starting highlight, one Down and one Return must lead to
		// SPCharacterSelect, which Until asserts.
		Press(KeyCode.DownArrow);
		Press(KeyCode.Return);
		Until(machine, "SPCharacterSelect");
		Seconds(1.2f);
		return machine;
	}

	/// <summary>
	/// The first box (AntiHero) into its campaign map.
	/// </summary>
	static StateMachine ToLevelSelect(StateMachine machine = null)
	{
		machine = machine ?? ToCharacterSelect();
		// Return on the initially highlighted panel, AntiHero.
		Press(KeyCode.Return);
		Until(machine, "SPLevelSelect");
		Seconds(1f);
		return machine;
	}

	/// <summary>
	/// The highlighted level loaded, its challenge waiting for OK.
	/// </summary>
	static StateMachine ToChallenge(StateMachine machine = null)
	{
		machine = machine ?? ToLevelSelect();
		Press(KeyCode.Return);
		Until(machine, "GameSinglePlayer");
		Seconds(3f);
		return machine;
	}

	[Fact]
	public void CharacterSelectPlaysOnlyUnlockedCampaignsAndPicksOne()
	{
		StateMachine machine = ToCharacterSelect();
		SPCharacterSelectPanel antiHero = Named<SPCharacterSelectPanel>("AntiHero");
		SPCharacterSelectPanel werewanda = Named<SPCharacterSelectPanel>("Werewanda");
		// AntiHero is unlocked and has a campaign, while Werewanda has a campaign but is locked;
		// Bunny's panel carries the ComingSoon definition instead of its own.
		Assert.True(antiHero.BoxedUnlocked && antiHero.HasCampaign);
		Assert.True(werewanda.HasCampaign && !werewanda.BoxedUnlocked);
		Assert.Equal("ComingSoon", Named<SPCharacterSelectPanel>("Bunny").CharacterDefinition.Handle);

		// Two moves right reach Werewanda, the third panel of the first row; Return on a locked
		// panel must not leave the screen.
		Press(KeyCode.RightArrow);
		Press(KeyCode.RightArrow);
		Press(KeyCode.Return);
		Seconds(2f);
		Assert.Equal("SPCharacterSelect", machine.CurrentState.Name);

		// Back on AntiHero, the pick sets player 0's character and a campaign whose first level is
		// AntiHero_Rooftops.
		Press(KeyCode.LeftArrow);
		Press(KeyCode.LeftArrow);
		Press(KeyCode.Return);
		Until(machine, "SPLevelSelect");
		Assert.Equal("AntiHero", PlayerManager.Instance.Players[0].CharacterDefinition.Handle);
		Assert.Equal("AntiHero_Rooftops", ProfileManager.Instance.CurrentCampaign.Levels[0].Handle);
	}

	[Fact]
	public void CharacterSelectCancelAsksThenQuitsToTheMainMenu()
	{
		StateMachine machine = ToCharacterSelect();
		// Escape opens the quit dialog without leaving the state, and Return then confirms it.
		Press(KeyCode.Escape);
		QuitGameDialog dialog = Object.FindObjectOfType<QuitGameDialog>();
		Assert.Equal("Leave", Label(dialog, "_headerLabel"));
		Assert.Equal("Go back to the main menu?", Label(dialog, "_messageLabel"));
		Assert.Equal("SPCharacterSelect", machine.CurrentState.Name);

		Press(KeyCode.Return);
		Until(machine, "MainMenu");
		// Leaving to the main menu removes all players.
		Assert.Empty(PlayerManager.Instance.Players);
	}

	[Fact]
	public void LevelSelectMapsTheCampaignAndStartsAnUnlockedLevel()
	{
		StateMachine machine = ToCharacterSelect();
		// A silver result on Rooftops is saved before the map opens, so the map shows it and opens
		// Factory.
		ProfileManager.Instance.RegisterLevelResult(new CampaignLevelResult { Handle = "AntiHero_Rooftops", Score = 60, Medal = CampaignLevelResult.MedalType.Silver });
		ToLevelSelect(machine);

		SPLevelSelectPanel rooftops = Named<SPLevelSelectPanel>("Level00");
		// Level00 is Rooftops, placed at (-9, 2.5, 0) with only the silver medal shown; Level01 is
		// open and Level10 is still locked.
		Assert.Equal(new Vector3(-9f, 2.5f, 0f), rooftops.transform.localPosition);
		Assert.True(rooftops.IsUnlocked && rooftops.transform.Find("_silverIcon").gameObject.activeSelf);
		Assert.False(rooftops.transform.Find("_goldIcon").gameObject.activeSelf);
		Assert.True(Named<SPLevelSelectPanel>("Level01").IsUnlocked);
		Assert.False(Named<SPLevelSelectPanel>("Level10").IsUnlocked);
		// Exactly one path is drawn, from Rooftops at (-9, 2.5) to an end point at (-3, -2).
		LevelTransition path = Object.FindObjectsOfType<LevelTransition>().Single();
		Assert.Equal(new Vector3(-9f, 2.5f), path.transform.position);
		Assert.Equal(new Vector3(-3f, -2f), path.transform.Find("_endPoint").position);

		// Down reaches the locked Level10, and Return there leaves the map in place for 3 s.
		Press(KeyCode.DownArrow);
		Press(KeyCode.Return);
		Seconds(3f);
		Assert.Equal("SPLevelSelect", machine.CurrentState.Name);

		// Up and Right select Level01, whose level is AntiHero_Factory.
		Press(KeyCode.UpArrow);
		Press(KeyCode.RightArrow);
		Press(KeyCode.Return);
		Until(machine, "GameSinglePlayer");
		Assert.Equal("AntiHero_Factory", ProfileManager.Instance.CurrentCampaignLevelHandle);
		Assert.Equal("AntiHero_Factory", PlayerManager.Instance.SelectedLevel.Handle);
	}

	[Fact]
	public void ChallengeRunsOnItsRulesWithRegisteredEnemiesAndCards()
	{
		ToChallenge();
		GameplayManager manager = GameplayManager.Instance;
		Assert.IsType<SinglePlayerGameplayManager>(manager);
		Assert.True(manager.IsLoaded);
		// The challenge rules give a 90 s match and 5 points per score.
		Assert.Equal(90f, manager.GetMatchTime());
		Assert.Equal(5, manager.PointValue);
		PlayerCharacter[] characters = manager.PlayerCharacters;
		// Player 1 is the human; players 2 and 3 are enemies, and each carries an indicator.
		Assert.Equal(new[] { 1, 2, 3 }, characters.Select(c => c.Player.Number));
		Assert.All(characters.Skip(1), c => Assert.IsType<EnemyCharacter>(c));
		Assert.All(characters.Skip(1), c => Assert.NotNull(c.GetComponentInChildren<PlayerIndicator>()));

		// Return dismisses the challenge card; 7 s later the match runs King of the Hill and the
		// spawner holds a pickup.
		Press(KeyCode.Return);
		Seconds(7f);
		Assert.True(manager.HasGameStarted);
		Assert.Equal("KingOfTheHill", manager.CurrentGameType.Handle);
		Assert.NotNull(Named<ItemSpawner>("ItemSpawner").GetComponentInChildren<RuleChangePickUp>());
		Seconds(5f);
		// Five more seconds of enemy attacks cost the idle player health and record damage taken.
		Assert.True(characters[0].Health < 100f);
		Assert.True(Stat(MatchStatistic.stat_total_damage_taken) > 0f);
	}

	[Fact]
	public void ChallengeCountsThePlayersCardsPointsKillsAndDeaths()
	{
		ToChallenge();
		Press(KeyCode.Return);
		Seconds(7f);
		PlayerCharacter player = GameplayManager.Instance.PlayerCharacters[0];
		Collider body = player.GetComponent<CharacterController>();
		// The pickup gets a stay contact from the player's CharacterController, which is a
		// Collider; RightShift then plays the card.
		Send(Object.FindObjectOfType<RuleChangePickUp>().gameObject, "OnTriggerStay", body);
		Press(KeyCode.RightShift);
		Seconds(3f);
		Assert.Equal(1f, Stat(MatchStatistic.stat_cards_played));
		Assert.Equal(10, GameplayManager.Instance.PointValue);

		// The player stands on the hill while Z is pressed, up to 20 times, until one knockout is
		// counted.
		Send(Object.FindObjectOfType<Hill>().gameObject, "OnTriggerEnter", body);
		for (int i = 0; i < 20 && Stat(MatchStatistic.stat_kill_count) == 0f; i++)
			Press(KeyCode.Z);
		Assert.Equal(1f, Stat(MatchStatistic.stat_kill_count));
		Assert.True(Stat(MatchStatistic.stat_total_damage_dealt) >= 20f);
		Assert.True(player.Player.Score > 0);
		// All the player's points came from the hill, so the score equals the hill stat.
		Assert.Equal(player.Player.Score, Stat(MatchStatistic.stat_kingofthehill_points));

		// Waits up to 30 s, in half-second steps, for the player to die.
		for (int i = 0; i < 60 && player.HasHealth; i++)
			Seconds(0.5f);
		Assert.Equal(1f, Stat(MatchStatistic.stat_death_count));
		Assert.True(Stat(MatchStatistic.stat_total_damage_taken) >= 100f);
	}

	[Fact]
	public void ResultsAwardTheChallengeMedalSaveItAndUnlockTheNextLevel()
	{
		StateMachine machine = ToChallenge();
		Press(KeyCode.Return);
		Seconds(7f);
		PlayerCharacter player = GameplayManager.Instance.PlayerCharacters[0];
		Hill hill = Object.FindObjectOfType<Hill>();
		bool onHill = false;
		// Runs at most 2000 steps of six frames, keeping the player on the hill only while the
		// score is below 25, the score the results check later.
		for (int i = 0; i < 2000 && machine.CurrentState.Name == "GameSinglePlayer"; i++)
		{
			// A dead player gets no message; onHill is recomputed below, so after a respawn the
			// hill is entered again while the score is under 25.
			if (!player.HasHealth)
				onHill = false;
			else if (onHill && player.Player.Score >= 25)
				Send(hill.gameObject, "OnTriggerExit", player.GetComponent<CharacterController>());
			else if (!onHill && player.Player.Score < 25)
				Send(hill.gameObject, "OnTriggerEnter", player.GetComponent<CharacterController>());
			onHill = player.HasHealth && player.Player.Score < 25;
			Frames(6);
		}
		Until(machine, "SPResults");
		Seconds(5f);

		Transform results = Object.FindObjectOfType<SinglePlayerResultsLogic>().transform;
		// 25 points earn bronze, not silver; the first four stat boxes show these names and the
		// fifth is hidden.
		Assert.True(results.Find("_bronzeTrophy").gameObject.activeSelf);
		Assert.False(results.Find("_silverTrophy").gameObject.activeSelf);
		Assert.Equal(new[] { "King Of The Hill points", "Knockouts", "Cards played", "Damage dealt" },
			Enumerable.Range(0, 4).Select(i => Label(results.Find("Stat" + i), "_statName")));
		Assert.Equal("25", Label(results.Find("Stat0"), "_statScore"));
		Assert.False(results.Find("Stat4").gameObject.activeSelf);
		Assert.False(ManualSingleton<ChallengeManager>.Exists());

		// Reloading the profile checks that the bronze medal and score were saved, not only kept
		// in memory.
		ProfileManager.Instance.LoadProfile();
		CampaignLevelResult result = ProfileManager.Instance.GetLevelResult("AntiHero_Rooftops");
		Assert.Equal(CampaignLevelResult.MedalType.Bronze, result.Medal);
		Assert.Equal(25, result.Score);
		Press(KeyCode.Return);
		Until(machine, "SPLevelSelect");
		Seconds(1f);
		// Back on the map, Factory is now open.
		Assert.True(Named<SPLevelSelectPanel>("Level01").IsUnlocked);
	}

	[Fact]
	public void ResultsWithoutAChallengeShowNoStatsAndMakeNone()
	{
		Start();
		PlayerManager.Instance.AddPlayer(0).CharacterDefinition = Config.Instance.GetCharacterDefinition("AntiHero");
		// Errors is cleared so only errors raised by loading SPResults count.
		MatchScene.Errors.Clear();
		// SPResults is loaded directly, with no challenge having run.
		Application.LoadLevel("SPResults");
		Seconds(2f);
		Assert.False(Object.FindObjectOfType<SinglePlayerResultsLogic>().transform.Find("Stat0").gameObject.activeSelf);
		Assert.False(ManualSingleton<ChallengeManager>.Exists());
		Assert.Empty(MatchScene.Errors);
	}

	[Fact]
	public void ResultsRestartQuitAndLeadToCharacterSelectAfterTheLastLevel()
	{
		StateMachine machine = ToCharacterSelect();
		// Gold on the first three levels opens Harbour, which Down and Right reach as Level11.
		foreach (string level in new[] { "AntiHero_Rooftops", "AntiHero_Factory", "AntiHero_Castle" })
			ProfileManager.Instance.RegisterLevelResult(new CampaignLevelResult { Handle = level, Score = 80, Medal = CampaignLevelResult.MedalType.Gold });
		ToLevelSelect(machine);
		Press(KeyCode.DownArrow);
		Press(KeyCode.RightArrow);
		ToChallenge(machine);
		Assert.Equal("AntiHero_Harbour", ProfileManager.Instance.CurrentCampaignLevelHandle);
		// The match is ended by event rather than by play; after the last level, Return leads back
		// to character select.
		machine.TriggerEvent("MatchEnded");
		Until(machine, "SPResults");
		Seconds(2f);
		Press(KeyCode.Return);
		Until(machine, "SPCharacterSelect");
		Seconds(1.2f);

		// On a second run, one knockout is recorded before the match ends, and Z on the results
		// restarts the level.
		ToChallenge(ToLevelSelect(machine));
		ChallengeManager.Instance.AddOrIncrementStat(MatchStatistic.stat_kill_count, 1f);
		machine.TriggerEvent("MatchEnded");
		Until(machine, "SPResults");
		Seconds(2f);
		Press(KeyCode.Z);
		Until(machine, "GameSinglePlayer");
		Seconds(3f);
		// The restart is a fresh challenge, with full match time and the kill stat back at 0.
		Assert.Equal(90f, GameplayManager.Instance.GetMatchTime());
		Assert.Equal(0f, Stat(MatchStatistic.stat_kill_count));

		machine.TriggerEvent("MatchEnded");
		Until(machine, "SPResults");
		Seconds(2f);
		// Escape from the results quits to the main menu, and the challenge manager is gone.
		Press(KeyCode.Escape);
		Until(machine, "MainMenu");
		Frames(2);
		Assert.False(ManualSingleton<ChallengeManager>.Exists());
	}
}

using System.Collections.Generic;
using Ralritor;
using UnityEngine;
using Xunit;

/// <summary>
/// Disposable so the log handler added in the constructor is removed when each test ends.
/// </summary>
public class ProfileTests : EngineTest, System.IDisposable
{
	readonly List<string> _exceptions = new List<string>();

	public ProfileTests()
	{
		EngineHost.Log += OnLog;
		// Every test starts from a booted run with one keyboard player.
		StartRun();
	}

	public void Dispose()
	{
		EngineHost.Log -= OnLog;
	}

	void OnLog(string line)
	{
		if (line.StartsWith("Exception"))
			_exceptions.Add(line);
	}

	/// <summary>
	/// What the boot state does before the menus (AppLoadStateScript), with the boot managers, and
	/// the one player the single-player character select adds.
	/// </summary>
	static void StartRun()
	{
		BootScene.AddManagers(new GameObject("Boot"));
		Environment.Instance.Setup();
		Settings.Instance.Init();
		ProfileManager.Instance.LoadProfile();
		Config.Instance.Load();
		// Cleared first, so a second StartRun in one test still leaves exactly one player.
		PlayerManager.Instance.clearPlayers();
		PlayerManager.Instance.AddPlayer("Player 1", InputType.Keyboard);
	}

	/// <summary>
	/// The campaign and level the single-player select screens pick.
	/// </summary>
	static void PickLevel(string character, string level)
	{
		ProfileManager.Instance.SetCharacterCampaign(character);
		Player player = PlayerManager.Instance.Players[0];
		player.CharacterDefinition = Config.Instance.GetCharacterDefinition(character);
		// The handle must be set before CurrentCampaignLevel is read just below.
		ProfileManager.Instance.CurrentCampaignLevelHandle = level;
		PlayerManager.Instance.SelectedLevel = ProfileManager.Instance.CurrentCampaignLevel;
	}

	/// <summary>
	/// The challenge ends with the player on this score and the results scene opens, as the
	/// scene held it; its Start registers and saves the result.
	/// </summary>
	static CampaignLevelResult FinishChallenge(int score)
	{
		// Taken before the load. The results scene load destroys it, which the assertion below
		// checks.
		ChallengeManager challenge = ChallengeManager.Instance;
		PlayerManager.Instance.Players[0].Score = score;
		EngineHost.RegisterScene("SPResults", BuildResultsScene);
		Application.LoadLevel("SPResults");
		// Two frames so the results logic's Start has run and saved the result.
		Frames(2);
		Assert.False(challenge);
		// Reads the record kept in the profile, not the score just played, so a worse run returns
		// the older result.
		return ProfileManager.Instance.GetLevelResult(ProfileManager.Instance.CurrentCampaignLevelHandle);
	}

	static void BuildResultsScene()
	{
		GameObject root = new GameObject("SPResults");
		// Local helpers that parent every part under the object given.
		GameObject Part(GameObject parent, string name)
		{
			GameObject go = new GameObject(name);
			go.transform.parent = parent.transform;
			return go;
		}
		SpriteRenderer Sprite(GameObject parent, string name) => Part(parent, name).AddComponent<SpriteRenderer>();
		TextMesh Text(GameObject parent, string name) => Part(parent, name).AddComponent<TextMesh>();
		InputIcon Icon(string name) => Part(root, name).AddComponent<InputIcon>();

		GameObject podium = Part(root, "PlayerPodium");
		UIProgressBar bar = SceneBuilder.Add<UIProgressBar>(Sprite(podium, "PointsBar").gameObject);
		SinglePlayerResultsPanel panel = SceneBuilder.Add<SinglePlayerResultsPanel>(podium,
			"_shelfTop", Sprite(podium, "ShelfTop").gameObject, "_shelfBase", Sprite(podium, "ShelfBase").gameObject,
			"_scoreDisplay", Text(podium, "Score"), "_pointsBar", bar, "_avatarPosition", Part(podium, "Avatar"),
			"_playerNumber", Text(podium, "Number"), "_playerName", Text(podium, "Name"));
		SceneBuilder.Add<SinglePlayerResultsLogic>(root,
			"_goldTrophy", Part(root, "GoldTrophy").transform, "_silverTrophy", Part(root, "SilverTrophy").transform,
			"_bronzeTrophy", Part(root, "BronzeTrophy").transform, "_inputGameObject", Part(root, "Input"),
			"_resultStatBoxes", new SinglePlayerResultsGameStat[0],
			"_goldPodium", Part(root, "GoldPodium"), "_silverPodium", Part(root, "SilverPodium"), "_bronzePodium", Part(root, "BronzePodium"),
			"_playerPodium", panel, "_continueIcon", Icon("Continue"), "_restartIcon", Icon("Restart"), "_quitIcon", Icon("Quit"));
	}

	[Fact]
	public void ResultSavedWithTheProfileIsReadBackInTheNextRun()
	{
		PickLevel("AntiHero", "AntiHero_Rooftops");
		Assert.False(ProfileManager.Instance.HasPlayedLevel("AntiHero_Rooftops"));
		FinishChallenge(60);

		// Reset clears the host. The data path is carried over so the next run loads the profile
		// saved just now.
		string dataPath = EngineHost.DataPath;
		EngineHost.Reset();
		EngineHost.DataPath = dataPath;
		StartRun();
		CampaignLevelResult kept = ProfileManager.Instance.GetLevelResult("AntiHero_Rooftops");
		// 60 on Rooftops lies between silver at 50 and gold at 75.
		Assert.Equal(("AntiHero_Rooftops", 60, CampaignLevelResult.MedalType.Silver), (kept.Handle, kept.Score, kept.Medal));
		Assert.True(ProfileManager.Instance.HasPlayedLevel("AntiHero_Rooftops"));
		Assert.False(ProfileManager.Instance.HasPlayedLevel("AntiHero_Factory"));
		Assert.Empty(_exceptions);
	}

	[Fact]
	public void MedalFollowsTheChallengePointsTiers()
	{
		// Rooftops: bronze 25, silver 50, gold 75 (the results screen's own defaults are 50/75/100).
		PickLevel("AntiHero", "AntiHero_Rooftops");
		var expected = new (int Score, CampaignLevelResult.MedalType Medal)[]
		{
			(24, CampaignLevelResult.MedalType.None), (25, CampaignLevelResult.MedalType.Bronze), (49, CampaignLevelResult.MedalType.Bronze),
			(50, CampaignLevelResult.MedalType.Silver), (74, CampaignLevelResult.MedalType.Silver), (75, CampaignLevelResult.MedalType.Gold),
		};
		// Each tier's lower bound earns it: 25 is bronze, 24 nothing.
		foreach (var (score, medal) in expected)
			Assert.Equal(medal, FinishChallenge(score).Medal);

		// Another level, other tiers: Factory's bronze is 40.
		PickLevel("AntiHero", "AntiHero_Factory");
		Assert.Equal(CampaignLevelResult.MedalType.None, FinishChallenge(39).Medal);
		Assert.Equal(CampaignLevelResult.MedalType.Bronze, FinishChallenge(40).Medal);
		Assert.Empty(_exceptions);
	}

	[Fact]
	public void BetterResultReplacesAWorseOneAndNotTheReverse()
	{
		PickLevel("AntiHero", "AntiHero_Rooftops");
		// The kept result after each finish: a lower medal or a lower score on the same medal is dropped.
		int[] scores = { 60, 30, 55, 70, 80 };
		int[] kept = { 60, 60, 60, 70, 80 };
		for (int i = 0; i < scores.Length; i++)
			Assert.Equal(kept[i], FinishChallenge(scores[i]).Score);
		Assert.Equal(CampaignLevelResult.MedalType.Gold, ProfileManager.Instance.GetLevelResult("AntiHero_Rooftops").Medal);
		Assert.Empty(_exceptions);
	}

	[Fact]
	public void WinningAMedalUnlocksTheNextLevelAndTheLastOneTheNextCampaign()
	{
		PickLevel("AntiHero", "AntiHero_Rooftops");
		Assert.Equal(new[] { "AntiHero_Rooftops" }, ProfileManager.Instance.GetUnlockedLevelsInCampaign());
		// 10 is below bronze at 25, so nothing unlocks. 25 is exactly bronze and opens Factory.
		FinishChallenge(10);
		Assert.Equal(new[] { "AntiHero_Rooftops" }, ProfileManager.Instance.GetUnlockedLevelsInCampaign());
		FinishChallenge(25);
		Assert.Equal(new[] { "AntiHero_Rooftops", "AntiHero_Factory" }, ProfileManager.Instance.GetUnlockedLevelsInCampaign());
		// The first transition leads to the newly opened level at its map position.
		ProfileManager.CampaignTransition path = ProfileManager.Instance.CurrentCampaign.LevelTransitions[0];
		Assert.Equal(("AntiHero_Factory", ProfileManager.Instance.CurrentCampaign.Levels[1].Position), (path.ToHandle, path.ToPosition));

		Assert.False(ProfileManager.Instance.IsCampaignUnlockedFor("Werewanda"));
		PickLevel("AntiHero", "AntiHero_Harbour");
		Assert.True(ProfileManager.Instance.IsCurrentLevelLastInCampaign());
		// Finishing the campaign's last level unlocks the next character's campaign.
		FinishChallenge(100);
		Assert.True(ProfileManager.Instance.IsCampaignUnlockedFor("Werewanda"));
		Assert.Empty(_exceptions);
	}

	[Fact]
	public void ChallengeSetsThePointValueEveryAwardPays()
	{
		// Castle loot: the challenge starts at 10 points an award (the match default is 5).
		PickLevel("AntiHero", "AntiHero_Castle");
		EngineHost.RegisterScene("GameSinglePlayer", BuildGameScene);
		Application.LoadLevel("GameSinglePlayer");
		// Ten frames so the additive loader has started the challenge and the HUD.
		Frames(10);

		SinglePlayerGameplayManager manager = GameplayManager.Instance as SinglePlayerGameplayManager;
		Assert.NotNull(manager);
		Assert.Equal(10, manager.PointValue);
		// The HUD shows the same value the manager holds.
		Assert.Equal("10", Object.FindObjectOfType<MatchStatusUI>().ScoreDestination.GetComponent<TextMesh>().text);
		Assert.Equal("SwagBag", ChallengeManager.Instance.StartingGametype);
		Assert.Empty(_exceptions);
	}

	/// <summary>
	/// The single-player game scene: the loader with its screens, the gameplay HUD and the disable
	/// timers. The level it loads is left empty.
	/// </summary>
	static void BuildGameScene()
	{
		GameObject root = new GameObject("GameSinglePlayer");
		Transform Part(string name)
		{
			GameObject go = new GameObject(name);
			go.transform.parent = root.transform;
			return go.transform;
		}
		GameObject timers = Part("Timers").gameObject;
		// Three timers on one object, each reached through its own field.
		SceneBuilder.Add<GameplayTimers>(timers, "_doubleJumpDisabledTimer", timers.AddComponent<CountdownTimer>(),
			"_rangedDisabledTimer", timers.AddComponent<CountdownTimer>(), "_meleeDisabledTimer", timers.AddComponent<CountdownTimer>());

		GameObject hud = Part("HUD").gameObject;
		TextMesh points = Part("PointValue").gameObject.AddComponent<TextMesh>();
		Transform timeBar = Part("GameTimeBar");
		timeBar.gameObject.AddComponent<SpriteRenderer>();
		MatchStatusUI status = SceneBuilder.Add<MatchStatusUI>(hud, "_pointValueText", points,
			"_gameTimeBar", SceneBuilder.Add<UIProgressBar>(timeBar.gameObject), "_gameTimeRotor", Part("Rotor"),
			"_rangedIcon", Part("RangedIcon").gameObject.AddComponent<RuleIcon>());
		SceneBuilder.Add<GameplayUI>(hud, "_characterDisplays", new CharacterDisplay[0], "_matchStatus", status);

		// Every screen is an empty transform, and the loaded level contributes nothing.
		SceneBuilder.Add<SinglePlayerGameLoadAdditive>(root, "loadingScreen", Part("Loading"),
			"keyboardControls", Part("KeyboardControls"), "joypadControls", Part("JoypadControls"), "bothControls", Part("BothControls"),
			"keyboardContinue", Part("KeyboardContinue"), "joypadContinue", Part("JoypadContinue"), "bothContinue", Part("BothContinue"),
			"continueOverlay", Part("ContinueOverlay"), "countdownCard", Part("CountdownCard").gameObject,
			"loadingOverlay", Part("LoadingOverlay"), "loadingAnim", Part("LoadingAnim"));
	}
}

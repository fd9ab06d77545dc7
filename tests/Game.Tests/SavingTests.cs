using System.Collections.Generic;
using System.IO;
using Ralritor.Infrastructure;
using UnityEngine;
using Xunit;

public class SavingTests : EngineTest
{
	private static void LoadConfig()
	{
		Environment.Instance.Setup();
		Config.Instance.Load();
	}

	[Fact]
	public void ConfigLoadsTheShippedData()
	{
		LoadConfig();

		Assert.Equal(RuleCatagory.GameType, Config.Instance.GetRuleDefinition("KingOfTheHill").RuleType);
		Assert.Equal("Rooftops", Config.Instance.GetLevelDefinition("Rooftops").Handle);
		Assert.Equal("AntiHero", Config.Instance.GetCharacterDefinition("AntiHero").Handle);
		// "Random" is always the last entry in the level list.
		Assert.Equal("Random", Config.Instance.AvailableLevelHandles[Config.Instance.AvailableLevelHandles.Length - 1]);
		Assert.Equal("Default", Config.Instance.CurrentMatchSettings.Name);
		Assert.NotEmpty(Config.Instance.CurrentMatchSettings.GameTypeHandles);
		// Editing the current settings must leave the stored Default preset at 300.
		Config.Instance.CurrentMatchSettings.MatchTime = 60f;
		Assert.Equal(300f, Config.Instance.GetMatchSettings("Default").MatchTime);

		Assert.Null(Config.Instance.GetRuleDefinition("NoSuchRule"));
		Assert.Null(Config.Instance.GetLevelDefinition("NoSuchLevel"));
		// An unknown preset name still yields settings rather than null.
		Assert.NotNull(Config.Instance.GetMatchSettings("NoSuchPreset"));
		Assert.False(Config.Instance.HasRulePresentation("NoSuchIcon"));
	}

	[Fact]
	public void UserMatchSettingsAreSavedAndLoadedBackWithoutCustom()
	{
		LoadConfig();
		Config.Instance.AddUserMatchSettings(new MatchSettings { Name = "Mine", MatchTime = 42f });
		// Non-persistent settings are listed under "CUSTOM" but are not saved with the user's own.
		Config.Instance.StoreNonPersistentSettings(new MatchSettings());
		Config.Instance.SaveUserMatchSettings();
		Assert.Contains("CUSTOM", Config.Instance.GetUserMatchNames());

		// Reset clears the host, including its data path. Putting the path back makes the next run
		// read the files this one wrote.
		string dataPath = EngineHost.DataPath;
		EngineHost.Reset();
		EngineHost.DataPath = dataPath;
		LoadConfig();

		Assert.Equal(new[] { "Mine" }, Config.Instance.GetUserMatchNames());
		Assert.Equal(42f, Config.Instance.GetMatchSettings("Mine").MatchTime);
	}

	[Fact]
	public void SettingsSavedInOneRunAreAppliedByInitInTheNext()
	{
		BootScene.AddManagers(new GameObject("Boot"));
		Environment.Instance.Setup();
		Settings.Instance.Init();
		Settings.Instance.SetVolumeSettings(0.25f, 0.5f, 0.75f);
		Settings.Instance.SetLanguage("French");
		Settings.Instance.SaveGraphicOptions(Screen.resolutions[0], true, AntiAliasingLevel.X4);
		Settings.Instance.Save();

		string dataPath = EngineHost.DataPath;
		EngineHost.Reset();
		// A different resolution is set, so the later check can only pass if Init applied the
		// saved one.
		Screen.SetResolution(1280, 720, false);
		EngineHost.DataPath = dataPath;
		BootScene.AddManagers(new GameObject("Boot"));
		Environment.Instance.Setup();
		Settings.Instance.Init();

		float[] volumes = SoundManager.Instance.ChannelVolumes;
		Assert.Equal(new[] { 0.25f, 0.5f, 0.75f }, new[] { volumes[(int)SoundManager.Channel.Music], volumes[(int)SoundManager.Channel.FX], volumes[(int)SoundManager.Channel.VO] });
		Assert.Equal("French", Ralritor.Localisation.Instance.CurrentLanguage);
		Assert.Equal(Screen.resolutions[0].width, Screen.width);
		Assert.True(Screen.fullScreen);
		Assert.Equal(4, QualitySettings.antiAliasing);
	}

	[Fact]
	public void MissingOrBrokenSaveFilesGiveFailed()
	{
		Environment.Instance.Setup();
		// A missing file fails and leaves the out value null.
		Assert.Equal(LoadResult.Failed, Environment.LoadSave.Load(out Dictionary<string, MatchSettings> missing, "missing.dat"));
		Assert.Null(missing);

		// The file exists but does not hold valid JSON.
		File.WriteAllText(Path.Combine(Application.dataPath, "broken.dat"), "{ not json");
		Assert.Equal(LoadResult.Failed, Environment.LoadSave.Load(out MatchSettings broken, "broken.dat"));
	}
}

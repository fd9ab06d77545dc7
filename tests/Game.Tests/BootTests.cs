/*
 * Checks booting two ways: in process, booting to the main menu and asserting that config, save,
 * localisation, sound bank, profile and settings are in place; and as a child Boot.dll process
 * given a lobby argument, whose console output must show it joining the lobby and never entering
 * the main menu.
 */
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Xunit;

public class BootTests : EngineTest
{
	[Fact]
	public void BootLoadsEverythingAndReachesTheMainMenu()
	{
		StateMachine machine = BootTo("MainMenu");

		Assert.Equal("MainMenu", machine.CurrentState.Name);
		Frames(1);
		Assert.Equal("MainMenu", Application.loadedLevelName);
		Assert.NotNull(Config.Instance.GetLevelDefinition("Rooftops"));
		Assert.Equal("Default", Config.Instance.MatchSettingName);
		Assert.NotNull(Environment.LoadSave);
		Assert.Equal("English", Ralritor.Localisation.Instance.CurrentLanguage);
		Assert.Equal(1, SoundManager.Instance.GetEventBankRefCount("AudioBank"));
		Assert.True(ProfileManager.Instance.IsCampaignUnlockedFor("AntiHero"));
		Assert.Equal(Screen.width, Settings.Instance.CurrentResolution.width);
	}

	[Fact]
	public void ConnectLobbyArgumentJoinsThatLobbyFromTheSplash()
	{
		string boot = Path.Combine(System.AppContext.BaseDirectory, "Boot.dll");
		ProcessStartInfo start = new ProcessStartInfo("dotnet", $"\"{boot}\" --frames 900 +connect_lobby 4242")
		{
			RedirectStandardOutput = true,
			UseShellExecute = false,
		};
		using Process process = Process.Start(start);
		// Output is read to the end before waiting for exit, so a full output pipe cannot block
		// the child while the test waits.
		string output = process.StandardOutput.ReadToEnd();
		process.WaitForExit();

		Assert.Equal(0, process.ExitCode);
		Assert.Contains("Joining friend", output);
		Assert.Contains("[SteamLobbies] Joining Lobby", output);
		Assert.Contains("[State] Lobby", output);
		Assert.DoesNotContain("[State] MainMenu", output);
	}
}

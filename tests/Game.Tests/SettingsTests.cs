using System.Linq;
using Ralritor;
using Ralritor.Overruled.SettingsMenu;
using UnityEngine;
using Xunit;

/// <summary>
/// Blank art the settings, credits and dialog scenes and prefabs hold: labels, texts, icons.
/// </summary>
public static class MenuParts
{
	public static GameObject Node(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		// With a null parent the node stays at the root.
		if (parent != null)
			go.transform.parent = parent.transform;
		return go;
	}

	public static TextMesh Text(GameObject parent, string name, string text = "")
	{
		GameObject go = Node(parent, name);
		TextMesh mesh = go.AddComponent<TextMesh>();
		mesh.text = text;
		go.AddComponent<MeshRenderer>();
		return mesh;
	}

	public static UILabel Label(GameObject parent, string name, string text = "")
	{
		return Text(parent, name, text).gameObject.AddComponent<UILabel>();
	}

	public static InputIcon Icon(GameObject go)
	{
		return SceneBuilder.Add<InputIcon>(go, "_buttonIcon", SceneBuilder.Child(go, "Button"), "_keyIcon", SceneBuilder.Child(go, "Key"));
	}

	public static BarMenuItem Bar(GameObject parent, string name)
	{
		GameObject go = Node(parent, name);
		GameObject bar = Node(go, "Bar");
		bar.AddComponent<SpriteRenderer>();
		// After the object, the arguments come in pairs: a field name, then the value for that
		// field.
		return SceneBuilder.Add<BarMenuItem>(go, "ItemLabel", Text(go, "Label", name), "_progressBar", bar.AddComponent<UIProgressBar>(), "_selectionArrows", Node(go, "Arrows"));
	}

	/// <summary>
	/// A key held for one frame, then the menus' 0.2 s input cooldown.
	/// </summary>
	public static void Press(KeyCode key, int times = 1)
	{
		for (int i = 0; i < times; i++)
		{
			EngineHost.SetKey(key, true);
			EngineHost.Step(1f / 60f);
			EngineHost.SetKey(key, false);
			// 15 steps of 1/60 s make 0.25 s, which is longer than the 0.2 s cooldown, so the next
			// press counts.
			for (int f = 0; f < 15; f++)
				EngineHost.Step(1f / 60f);
		}
	}
}

public class SettingsTests : EngineTest
{
	/// <summary>
	/// These are kept so the tests can read what the scene shows.
	/// </summary>
	private TextMesh _creditsLabel;
	private TextMesh _resolutionText;
	private UILabel _languageLabel;

	/// <summary>
	/// The Settings scene: the menu and its items as the scene held them; the Credits item's label
	/// is localised.
	/// </summary>
	private void BuildScene()
	{
		GameObject root = new GameObject("SettingsMenu");
		GameObject res = MenuParts.Node(root, "Resolution");
		_resolutionText = MenuParts.Text(res, "Value");
		ResolutionMenuItem resolution = SceneBuilder.Add<ResolutionMenuItem>(res, "ItemLabel", MenuParts.Text(res, "Label"), "_resolutionText", _resolutionText,
			"_arrowContainer", MenuParts.Node(res, "Arrows"), "_leftArrow", MenuParts.Node(res, "Left"), "_rightArrow", MenuParts.Node(res, "Right"));
		GameObject full = MenuParts.Node(root, "Fullscreen");
		FullscreenMenuItem fullscreen = SceneBuilder.Add<FullscreenMenuItem>(full, "ItemLabel", MenuParts.Text(full, "Label"), "_fullscreenText", MenuParts.Text(full, "Value"), "_fullscreenCheck", MenuParts.Node(full, "Check"));
		GameObject aaGo = MenuParts.Node(root, "AA");
		AAMenuItem aa = SceneBuilder.Add<AAMenuItem>(aaGo, "ItemLabel", MenuParts.Text(aaGo, "Label"), "_aaLevelText", MenuParts.Text(aaGo, "Value"), "_selectionArrows", MenuParts.Node(aaGo, "Arrows"));
		GameObject lang = MenuParts.Node(root, "Language");
		LanguageMenuItem language = SceneBuilder.Add<LanguageMenuItem>(lang, "ItemLabel", MenuParts.Text(lang, "Label"), "_languageLabel", _languageLabel = MenuParts.Label(lang, "Value"), "_selectionArrows", MenuParts.Node(lang, "Arrows"));
		GameObject credits = MenuParts.Node(root, "Credits");
		_creditsLabel = MenuParts.Text(credits, "Label");
		// The label is localised by key, which is why it reads "Credits" in English and "Crédits"
		// in French.
		_creditsLabel.gameObject.AddComponent<UILocalise>()._key = "credits_title";
		GameObject apply = MenuParts.Node(root, "Apply");
		SceneBuilder.Add<SettingsMenu>(root,
			"_musicVolumeItem", MenuParts.Bar(root, "Music"), "_effectsVolumeItem", MenuParts.Bar(root, "Effects"), "_voiceOverVolumeItem", MenuParts.Bar(root, "Voice"),
			"_resolutionItem", resolution, "_fullScreenItem", fullscreen, "_aaItem", aa, "_languageItem", language,
			"_applyItem", SceneBuilder.Add<SettingsMenuItem>(apply, "ItemLabel", MenuParts.Text(apply, "Label", "APPLY")),
			"_creditItem", SceneBuilder.Add<SettingsMenuItem>(credits, "ItemLabel", _creditsLabel));
	}

	// Item order: music, effects, voice, resolution, fullscreen, AA, language, credits, apply.
	private StateMachine EnterSettings(int refreshRate = 60)
	{
		// A known screen and no anti-aliasing, so the shown values and later changes can be
		// predicted.
		Screen.SetResolution(1280, 720, false, refreshRate);
		QualitySettings.antiAliasing = 0;
		StateMachine machine = BootTo("MainMenu");
		// The scene is registered before the event, so loading it builds the menu.
		EngineHost.RegisterScene("Settings", BuildScene);
		machine.TriggerEvent("Settings");
		// Frames for the transition and the scene load.
		Frames(3);
		Assert.Equal("Settings", machine.CurrentState.Name);
		return machine;
	}

	private static float[] Volumes
	{
		// Music, effects and voice, rounded to 3 places so that stepped values such as 0.7 compare
		// exactly.
		get { float[] v = SoundManager.Instance.ChannelVolumes; return new[] { v[0], v[3], v[2] }.Select(x => (float)System.Math.Round(x, 3)).ToArray(); }
	}

	[Fact]
	public void VolumeAndLanguageApplyAtOnceAndApplySavesThemForTheNextBoot()
	{
		EnterSettings();
		Assert.Equal("Credits", _creditsLabel.text);

		// The first item is music, and one step left lowers it from 1 to 0.9.
		MenuParts.Press(KeyCode.LeftArrow);
		Assert.Equal(0.9f, SoundManager.Instance.ChannelVolumes[0], 3);
		// Six steps down from music reach language.
		MenuParts.Press(KeyCode.DownArrow, 6);
		MenuParts.Press(KeyCode.RightArrow);
		Assert.Equal("French", Localisation.Instance.CurrentLanguage);
		Assert.Equal(new[] { "Crédits", "FRENCH" }, new[] { _creditsLabel.text, _languageLabel.Text });
		// Language to credits, then to apply.
		MenuParts.Press(KeyCode.DownArrow, 2);
		MenuParts.Press(KeyCode.Return);
		Assert.NotNull(Object.FindObjectOfType<SettingsSavedDialog>());
		MenuParts.Press(KeyCode.Return);
		// One frame is needed for the closed dialog to be destroyed.
		Frames(1);
		Assert.Null(Object.FindObjectOfType<SettingsSavedDialog>());

		string dataPath = EngineHost.DataPath;
		EngineHost.Reset();
		EngineHost.DataPath = dataPath;
		BootTo("MainMenu");
		Assert.Equal(0.9f, SoundManager.Instance.ChannelVolumes[0], 3);
		Assert.Equal("French", Localisation.Instance.CurrentLanguage);
	}

	[Fact]
	public void ResolutionFullscreenAndAntiAliasingAreAppliedBySavingOnly()
	{
		EnterSettings();
		Assert.Equal("1280x720 (60Hz)", _resolutionText.text);
		// Three steps down reach resolution. Right moves to the next size in the list.
		MenuParts.Press(KeyCode.DownArrow, 3);
		MenuParts.Press(KeyCode.RightArrow);
		Assert.Equal("1280x800 (60Hz)", _resolutionText.text);
		// Return toggles fullscreen, and Left on AA wraps from off to X8. Neither is applied yet.
		MenuParts.Press(KeyCode.DownArrow);
		MenuParts.Press(KeyCode.Return);
		MenuParts.Press(KeyCode.DownArrow);
		MenuParts.Press(KeyCode.LeftArrow);
		Assert.Equal(new object[] { 1280, 720, false, 0 }, new object[] { Screen.width, Screen.height, Screen.fullScreen, QualitySettings.antiAliasing });

		// From AA, three steps down go through language and credits to apply.
		MenuParts.Press(KeyCode.DownArrow, 3);
		MenuParts.Press(KeyCode.Return);
		Assert.Equal(new object[] { 1280, 800, true, 8 }, new object[] { Screen.width, Screen.height, Screen.fullScreen, QualitySettings.antiAliasing });
		Assert.Equal(AntiAliasingLevel.X8, Settings.Instance.AntiAliasing);
		Assert.NotNull(Object.FindObjectOfType<SettingsSavedDialog>());
		Screen.SetResolution(1280, 720, false, 60);
		QualitySettings.antiAliasing = 0;
	}

	[Fact]
	public void CancelRevertsToTheLastApplyAndGoesBack()
	{
		StateMachine machine = EnterSettings();
		MenuParts.Press(KeyCode.LeftArrow);
		// Eight steps down from music reach apply. The first Return applies and the second closes
		// the dialog.
		MenuParts.Press(KeyCode.DownArrow, 8);
		MenuParts.Press(KeyCode.Return);
		MenuParts.Press(KeyCode.Return);

		// The menu wraps, so two steps down from apply land on effects. Three steps left take it
		// to 0.7, and five steps down reach language.
		MenuParts.Press(KeyCode.DownArrow, 2);
		MenuParts.Press(KeyCode.LeftArrow, 3);
		MenuParts.Press(KeyCode.DownArrow, 5);
		MenuParts.Press(KeyCode.LeftArrow);
		Assert.Equal(new[] { 0.9f, 0.7f, 1f }, Volumes);
		Assert.Equal("French", Localisation.Instance.CurrentLanguage);

		// Escape restores the last applied values, so music stays at 0.9 and effects go back to 1,
		// then it returns to the main menu.
		MenuParts.Press(KeyCode.Escape);
		Assert.Equal(new[] { 0.9f, 1f, 1f }, Volumes);
		Assert.Equal("English", Localisation.Instance.CurrentLanguage);
		Assert.Equal("MainMenu", machine.CurrentState.Name);
	}

	[Fact]
	public void ApplyWithoutChangesSavesNothingAndAnOpenDialogHoldsTheMenu()
	{
		// The current refresh rate is not the one the list gives that size.
		StateMachine machine = EnterSettings(75);
		string file = System.IO.Path.Combine(Application.dataPath, "userSettings.dat");
		Assert.Equal("1280x720 (75Hz)", _resolutionText.text);
		// Up from the first item wraps to apply. With nothing changed, apply shows no dialog and
		// writes no file.
		MenuParts.Press(KeyCode.UpArrow);
		MenuParts.Press(KeyCode.Return);
		Assert.Null(Object.FindObjectOfType<SettingsSavedDialog>());
		Assert.False(System.IO.File.Exists(file));

		// Up twice from apply reaches language. After the change, two steps down return to apply.
		MenuParts.Press(KeyCode.UpArrow, 2);
		MenuParts.Press(KeyCode.LeftArrow);
		MenuParts.Press(KeyCode.DownArrow, 2);
		MenuParts.Press(KeyCode.Return);
		Assert.NotNull(Object.FindObjectOfType<SettingsSavedDialog>());
		Assert.True(System.IO.File.Exists(file));
		// Escape closes the dialog but stays in Settings.
		MenuParts.Press(KeyCode.Escape);
		Assert.Null(Object.FindObjectOfType<SettingsSavedDialog>());
		Assert.Equal(new[] { "Settings", "French" }, new[] { machine.CurrentState.Name, Localisation.Instance.CurrentLanguage });
		// The 75 Hz the screen had is kept.
		Assert.Equal(75, Settings.Instance.CurrentResolution.refreshRate);
		Screen.SetResolution(1280, 720, false, 60);
	}

	[Fact]
	public void CreditsItemRaisesCredits()
	{
		StateMachine machine = EnterSettings();
		// Up twice from music goes through apply to credits.
		MenuParts.Press(KeyCode.UpArrow, 2);
		MenuParts.Press(KeyCode.Return);
		Frames(1);
		Assert.Equal("Credits", machine.CurrentState.Name);
	}
}

/*
 * Boots the engine managers, registers a hand-built GeneralDialog prefab and checks how dialogs
 * behave: they pop in while the time scale is zero, a key press reaches only the top dialog, and
 * PauseWhileActiveDialog still reads true in the frame a dialog closes. Each test instance
 * subscribes OnLog in its constructor and removes it in Dispose. The first two tests end by
 * asserting that no error line was logged.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class DialogTests : EngineTest, System.IDisposable
{
	/// <summary>
	/// OnLog fills this list for the lifetime of this test instance, so asserting it is empty fails
	/// the test on any logged exception or error.
	/// </summary>
	readonly List<string> _errors = new List<string>();

	public DialogTests()
	{
		BootScene.AddManagers(new GameObject("Boot"));
		EngineHost.RegisterResource("GeneralDialog", GeneralDialogPrefab());
		// Log is reached through the type, so this handler stays attached after the test unless
		// Dispose removes it.
		EngineHost.Log += OnLog;
		Frames(1);
	}

	public void Dispose()
	{
		EngineHost.Log -= OnLog;
	}

	void OnLog(string line)
	{
		if (line.StartsWith("Exception") || line.StartsWith("Error"))
			_errors.Add(line);
	}

	/// <summary>
	/// The general dialog prefab: header, message, icon and the two option labels with their button
	/// places.
	/// </summary>
	static GameObject GeneralDialogPrefab()
	{
		GameObject go = new GameObject("GeneralDialog");
		UILabel Label(string name)
		{
			GameObject child = SceneBuilder.Child(go, name);
			child.AddComponent<TextMesh>();
			return child.AddComponent<UILabel>();
		}
		SceneBuilder.Add<GeneralDialog>(go,
			"_headerLabel", Label("Header"), "_messageLabel", Label("Message"),
			"_messageTypeIcon", SceneBuilder.Child(go, "Icon").AddComponent<SpriteRenderer>(),
			"_typeIcons", new[] { new Sprite(), new Sprite(), new Sprite() },
			"_confirmOptionLabel", Label("Confirm"), "_cancelOptionLabel", Label("Cancel"),
			"_oneButtonLocation", SceneBuilder.Child(go, "One").transform, "_leftButtonLocation", SceneBuilder.Child(go, "Left").transform);
		return go;
	}

	static void Press(KeyCode key)
	{
		EngineHost.SetKey(key, true);
		// The press and the release land in separate frames, so code that reads the key sees it
		// held for one whole frame.
		Frames(1);
		EngineHost.SetKey(key, false);
		Frames(1);
	}

	[Fact]
	public void DialogPopsInWhileTheGameIsPaused()
	{
		Time.timeScale = 0f;
		GeneralDialog dialog = GeneralDialog.ShowConfirmationDialog("QUIT", "Sure?", () => { }, "YES", () => { }, "NO");
		Assert.True(DialogManager.Instance.PauseWhileActiveDialog);
		Seconds(0.5f);
		Assert.Equal(Vector3.one, dialog.transform.localScale);
		Assert.Empty(_errors);
	}

	[Fact]
	public void OnlyTheTopDialogGetsInput()
	{
		int confirmed = 0;
		GeneralDialog below = GeneralDialog.ShowConfirmationDialog("A", "B", () => confirmed++, null, () => { }, null);
		SettingsSavedDialog top = DialogManager.Instance.CreateDialog<SettingsSavedDialog>();
		// A second dialog of the same type is refused while one is still open.
		Assert.Null(DialogManager.Instance.CreateDialog<SettingsSavedDialog>());
		Frames(1);

		Press(KeyCode.Return);
		// Unity's bool conversion is false for a destroyed object, so this checks that the first
		// Return closes only the top dialog and leaves the confirm callback below uncalled.
		Assert.False(top);
		Assert.True(below);
		Assert.Equal(0, confirmed);

		Press(KeyCode.Return);
		Assert.Equal(1, confirmed);
		Assert.False(below);
		Assert.Empty(_errors);
	}

	[Fact]
	public void PauseWhileActiveDialogHoldsThroughTheClosingFrame()
	{
		DialogManager.Instance.CreateDialog<SettingsSavedDialog>();
		Frames(1);
		EngineHost.SetKey(KeyCode.Escape, true);
		Frames(1);
		// The rest of this frame, where the screens below read the same press, still sees the dialog.
		Assert.Null(Object.FindObjectOfType<SettingsSavedDialog>());
		Assert.True(DialogManager.Instance.PauseWhileActiveDialog);
		Frames(1);
		Assert.False(DialogManager.Instance.PauseWhileActiveDialog);
	}
}

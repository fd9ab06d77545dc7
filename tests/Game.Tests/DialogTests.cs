using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class DialogTests : EngineTest, System.IDisposable
{
	readonly List<string> _errors = new List<string>();
	System.Action _ownerInput;

	public DialogTests()
	{
		BootScene.AddManagers(new GameObject("Boot"));
		EngineHost.RegisterResource("GeneralDialog", GeneralDialogPrefab());
		EngineHost.Log += OnLog;
		Frames(1);
	}

	public void Dispose()
	{
		EngineHost.Log -= OnLog;
		EngineHost.FrameUpdate -= _ownerInput;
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
		Frames(1);
		EngineHost.SetKey(key, false);
		Frames(1);
	}

	[Fact]
	public void DialogOpensInPauseTakesOkAndCancelRaisesTheHandlersAndCloses()
	{
		int confirmed = 0, cancelled = 0;
		Time.timeScale = 0f;
		GeneralDialog dialog = GeneralDialog.ShowConfirmationDialog("QUIT", "Sure?", () => confirmed++, "YES", () => cancelled++, "NO");
		Assert.Equal("Sure?", dialog.MessageText);
		Assert.True(DialogManager.Instance.PauseWhileActiveDialog);
		Seconds(0.5f);
		Assert.Equal(Vector3.one, dialog.transform.localScale);

		Press(KeyCode.Return);
		Assert.Equal((1, 0), (confirmed, cancelled));
		Assert.False(dialog);
		Assert.False(DialogManager.Instance.PauseWhileActiveDialog);

		dialog = GeneralDialog.ShowConfirmationDialog("QUIT", "Sure?", () => confirmed++, "YES", () => cancelled++, "NO");
		Press(KeyCode.Escape);
		Assert.Equal((1, 1), (confirmed, cancelled));
		Assert.False(dialog);

		// A one-button notice: cancel acts as confirm.
		dialog = GeneralDialog.ShowMessageDialog("SAVED", "Done", () => confirmed++);
		Press(KeyCode.Escape);
		Assert.Equal((2, 1), (confirmed, cancelled));
		Assert.False(dialog);
		Assert.Empty(_errors);
	}

	[Fact]
	public void OnlyTheTopDialogGetsInput()
	{
		int confirmed = 0;
		GeneralDialog below = GeneralDialog.ShowConfirmationDialog("A", "B", () => confirmed++, null, () => { }, null);
		SettingsSavedDialog top = DialogManager.Instance.CreateDialog<SettingsSavedDialog>();
		Assert.Null(DialogManager.Instance.CreateDialog<SettingsSavedDialog>());
		Frames(1);

		Press(KeyCode.Return);
		Assert.False(top);
		Assert.True(below);
		Assert.Equal(0, confirmed);

		Press(KeyCode.Return);
		Assert.Equal(1, confirmed);
		Assert.False(below);
		Assert.Empty(_errors);
	}

	[Fact]
	public void CloseAllDialogsEmptiesTheStack()
	{
		GeneralDialog first = GeneralDialog.ShowWarningDialog("A", "B");
		SettingsSavedDialog second = DialogManager.Instance.CreateDialog<SettingsSavedDialog>();
		DialogManager.Instance.CloseAllDialogs();
		second.CloseAllAction();
		first.CloseDialog();
		Frames(1);
		Assert.False(first);
		Assert.False(second);
		Frames(1);
		Assert.False(DialogManager.Instance.PauseWhileActiveDialog);
		Assert.NotNull(DialogManager.Instance.CreateDialog<SettingsSavedDialog>());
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

	[Fact]
	public void ShoulderButtonsSwitchTabs()
	{
		GameObject groupObject = new GameObject("Tabs");
		UIBasicTab[] tabs = new UIBasicTab[3];
		for (int i = 0; i < tabs.Length; i++)
			tabs[i] = SceneBuilder.Child(groupObject, "Tab" + i).AddComponent<UIBasicTab>();
		UIBasicTabGroup group = SceneBuilder.Add<UIBasicTabGroup>(groupObject, "Tabs", tabs, "CurrentTabIndex", 1);
		// The owner (the match settings editor) hands the group the input each frame.
		_ownerInput = group.ProcessInput;
		EngineHost.FrameUpdate += _ownerInput;
		Frames(1);
		bool[] Shown() => System.Array.ConvertAll(tabs, t => t.gameObject.activeSelf);
		Assert.Equal(new[] { false, true, false }, Shown());

		Press(KeyCode.E);
		Assert.Equal(new[] { false, false, true }, Shown());
		Press(KeyCode.E);
		Assert.Equal(new[] { true, false, false }, Shown());
		Press(KeyCode.Q);
		Assert.Equal(new[] { false, false, true }, Shown());
	}
}

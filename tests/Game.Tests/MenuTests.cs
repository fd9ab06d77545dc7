using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests : EngineTest
{
	private readonly List<string> _log = new List<string>();

	public MenuTests()
	{
		// xUnit builds a new instance for every test, so each test collects only its own log
		// lines.
		EngineHost.Log += _log.Add;
	}

	/// <summary>
	/// Any logged line starting with "Exception" fails a test through Assert.Empty(Exceptions).
	/// </summary>
	private IEnumerable<string> Exceptions => _log.Where(l => l.StartsWith("Exception"));

	// The MainMenu scene: the menu with its four items (a text mesh each, localised), the logo, the
	// seven character images (avatars with animators), the updates panel with a tip and the two page
	// backgrounds.
	internal static MainMenu BuildMainMenu()
	{
		GameObject root = new GameObject("MainMenu");
		List<object> fields = new List<object>();
		// Pairs of field name and localisation key. The loop steps by two, so the array length
		// must stay even.
		string[] items = { "_multiplayerItem", "mainmenu_multiplayer", "_singlePlayerItem", "mainmenu_singleplayer", "_settingsItem", "mainmenu_settings", "_exitItem", "mainmenu_exit" };
		for (int i = 0; i < items.Length; i += 2)
		{
			GameObject item = new GameObject(items[i]);
			item.transform.parent = root.transform;
			GameObject text = Label(item, "Text", items[i + 1]);
			// Fields alternate name then value, the pairs SceneBuilder.Add assigns on the
			// MainMenu.
			fields.Add(items[i]);
			fields.Add(SceneBuilder.Add<MainMenuItem>(item, "_itemTextMesh", text.GetComponent<TextMesh>()));
		}
		string[] images = { "_characterImageWereWanda", "_characterImageIndie", "_characterImageBunny", "_characterImageSasol", "_characterImageAntiHero", "_characterImageNea", "_characterImageFP" };
		foreach (string image in images)
		{
			GameObject avatar = SceneBuilder.Child(root, image);
			SceneBuilder.Add<CharacterAvatar>(avatar, "_animator", avatar.AddComponent<Animator>());
			fields.Add(image);
			fields.Add(avatar);
		}
		foreach (string part in new[] { "_gameLogo", "_updatesPanel", "_charSelectBG", "_settingsBG" })
		{
			fields.Add(part);
			fields.Add(SceneBuilder.Child(root, part));
		}
		// The panel object sits right after its name in the field list, hence IndexOf plus one.
		Label((GameObject)fields[fields.IndexOf("_updatesPanel") + 1], "Tip", "{mainmenu_tip}", uiLabel: true);
		return SceneBuilder.Add<MainMenu>(root, fields.ToArray());
	}

	// A scene text: a text mesh with its renderer and a UILocalise with the key.
	internal static GameObject Label(GameObject parent, string name, string key, bool uiLabel = false)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.AddComponent<TextMesh>();
		go.AddComponent<MeshRenderer>();
		if (uiLabel)
			SceneBuilder.Add<UILabel>(go, "_bounds", new Bounds(Vector3.zero, new Vector3(30f, 4f, 1f)));
		SceneBuilder.Add<Ralritor.UILocalise>(go, "_key", key);
		return go;
	}

	// A prompt: the pad button and the key icons, showing the inputs available (as the prefabs held them).
	internal static Ralritor.InputIcon Prompt(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return SceneBuilder.Add<Ralritor.InputIcon>(go, "_buttonIcon", SceneBuilder.Child(go, "Button"), "_keyIcon", SceneBuilder.Child(go, "Key"),
			"_currentAnimation", Ralritor.InputIcon.AnimationType.AvailableInputs);
	}

	// The QuitGameDialog prefab: header and message labels, the icon with its three sprites, and the
	// three option groups with their prompts.
	internal static GameObject QuitDialogPrefab()
	{
		GameObject root = new GameObject("QuitGameDialog");
		GameObject header = new GameObject("Header");
		header.transform.parent = root.transform;
		header.AddComponent<TextMesh>();
		header.AddComponent<MeshRenderer>();
		GameObject message = new GameObject("Message");
		message.transform.parent = root.transform;
		message.AddComponent<TextMesh>();
		message.AddComponent<MeshRenderer>();
		GameObject icon = new GameObject("Icon");
		icon.transform.parent = root.transform;
		GameObject both = SceneBuilder.Child(root, "BothOptions");
		GameObject justConfirm = SceneBuilder.Child(root, "JustConfirm");
		GameObject justQuit = SceneBuilder.Child(root, "JustQuit");
		Bounds box = new Bounds(Vector3.zero, new Vector3(30f, 4f, 1f));
		SceneBuilder.Add<QuitGameDialog>(root,
			"_headerLabel", SceneBuilder.Add<UILabel>(header, "_bounds", box),
			"_messageLabel", SceneBuilder.Add<UILabel>(message, "_bounds", box, "_isSingleLine", false),
			"_popupIcon", icon.AddComponent<SpriteRenderer>(),
			"_popupIcons", new[] { new Sprite { name = "Confirm" }, new Sprite { name = "Warning" }, new Sprite { name = "Notify" } },
			"_bothQuitOptions", both, "_justConfirmOption", justConfirm, "_justQuitOption", justQuit,
			"_bothConfirm", Prompt(both, "Confirm"), "_bothCancel", Prompt(both, "Cancel"), "_confirm", Prompt(justConfirm, "Confirm"));
		return root;
	}

	internal static StateMachine BootToMainMenu()
	{
		// A factory rather than an instance, so every load of the scene gets a fresh menu.
		EngineHost.RegisterScene("MainMenu", () => BuildMainMenu());
		EngineHost.RegisterResource("QuitGameDialog", QuitDialogPrefab());
		StateMachine machine = BootTo("MainMenu");
		// Waits out the tween-in. MenuTakesNoInputWhileItTweensIn shows keys ignored about 2.5 s
		// in and taken after about 3.1 s.
		Seconds(3.2f);
		return machine;
	}

	/// <summary>
	/// Down in one frame and up in the next, so the game sees one press and one release.
	/// </summary>
	internal static void Press(KeyCode key)
	{
		EngineHost.SetKey(key, true);
		Frames(1);
		EngineHost.SetKey(key, false);
		Frames(1);
	}

	[Theory]
	[InlineData(0, "CharacterSelect")]
	[InlineData(1, "SPCharacterSelect")]
	[InlineData(2, "Settings")]
	public void MenuItemsMoveTheStateMachineToTheirState(int downs, string state)
	{
		StateMachine machine = BootToMainMenu();
		MainMenu menu = Object.FindObjectOfType<MainMenu>();
		// Up from the first item wraps to the last one, the exit item.
		Press(KeyCode.UpArrow);
		Assert.Equal("_exitItem", menu.CurrentItem.name);
		Assert.Equal(Color.yellow, menu.CurrentItem.GetComponentInChildren<TextMesh>().color);
		// Runs downs + 1 times, since the first press only wraps from exit back to the first item;
		// downs 0 picks multiplayer.
		for (int i = 0; i <= downs; i++)
		{
			Seconds(0.25f);
			Press(KeyCode.DownArrow);
		}
		Seconds(0.25f);
		Assert.Equal(Color.white, Object.FindObjectsOfType<MainMenuItem>().Single(m => m.name == "_exitItem").GetComponentInChildren<TextMesh>().color);

		// Two seconds after Return the state is still MainMenu. The Escape in that wait must
		// neither open the quit dialog nor stop the move, which lands within the next 0.6 s.
		Press(KeyCode.Return);
		Seconds(2f);
		Press(KeyCode.Escape);
		Assert.Equal("MainMenu", machine.CurrentState.Name);
		Seconds(0.6f);
		Assert.Equal(state, machine.CurrentState.Name);
		Assert.Null(Object.FindObjectOfType<QuitGameDialog>());
		// Only the single-player choice adds a player.
		Assert.Equal(downs == 1 ? 1 : 0, PlayerManager.Instance.Players.Length);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void ExitAsksAndConfirmingQuits()
	{
		BootToMainMenu();
		MainMenu menu = Object.FindObjectOfType<MainMenu>();
		Press(KeyCode.UpArrow);
		Seconds(0.25f);
		Press(KeyCode.Return);
		QuitGameDialog dialog = Object.FindObjectOfType<QuitGameDialog>();
		Assert.Equal(new[] { "Exit", "Do you really want to quit the game?" }, dialog.GetComponentsInChildren<TextMesh>().Select(t => t.text));
		Assert.Equal("Confirm", dialog.GetComponentInChildren<SpriteRenderer>().sprite.name);
		// Only the two-option group is shown for the exit question.
		Assert.Equal(new[] { "BothOptions" }, new[] { "BothOptions", "JustConfirm", "JustQuit" }.Where(n => dialog.transform.Find(n).gameObject.activeSelf));

		// While the dialog is open, arrows do not move the menu; the selection stays on exit.
		Press(KeyCode.DownArrow);
		Assert.Equal("_exitItem", menu.CurrentItem.name);
		Assert.False(EngineHost.QuitRequested);
		Press(KeyCode.Space);
		Assert.True(EngineHost.QuitRequested);
		// Unity's bool conversion is false for a destroyed object, so this checks the dialog went
		// away.
		Assert.False(dialog);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void CancelAsksAndCancelInTheDialogClosesIt()
	{
		StateMachine machine = BootToMainMenu();
		MainMenu menu = Object.FindObjectOfType<MainMenu>();
		// Escape on the menu opens the same quit question.
		Press(KeyCode.Escape);
		QuitGameDialog dialog = Object.FindObjectOfType<QuitGameDialog>();
		Assert.NotNull(dialog);
		Press(KeyCode.Escape);
		Assert.False(dialog);
		Assert.Null(Object.FindObjectOfType<QuitGameDialog>());
		// Once the dialog is closed, the menu takes arrow keys again.
		Seconds(0.25f);
		Press(KeyCode.DownArrow);
		Assert.Equal("_singlePlayerItem", menu.CurrentItem.name);
		Assert.False(EngineHost.QuitRequested);
		Assert.Equal("MainMenu", machine.CurrentState.Name);
		Assert.Empty(Exceptions);
	}

	[Fact]
	public void MenuTakesNoInputWhileItTweensIn()
	{
		EngineHost.RegisterScene("MainMenu", () => BuildMainMenu());
		BootTo("MainMenu");
		// Only a few frames in, well inside the tween, so these presses must be dropped.
		Frames(2);
		MainMenu menu = Object.FindObjectOfType<MainMenu>();
		Press(KeyCode.DownArrow);
		Press(KeyCode.Escape);
		Seconds(2.5f);
		Assert.Equal("_multiplayerItem", menu.CurrentItem.name);
		Assert.Null(Object.FindObjectOfType<QuitGameDialog>());
		// About 3.1 s in total, after which the menu answers.
		Seconds(0.6f);
		Press(KeyCode.DownArrow);
		Assert.Equal("_singlePlayerItem", menu.CurrentItem.name);
	}
}

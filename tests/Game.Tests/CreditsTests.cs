/*
 * Registers the CreditText and CreditPicture prefabs and a Credits scene whose CreditLogic gets a
 * start point at y -10 and an end point at y 10. It then walks the state machine from the main
 * menu through Settings into Credits. The first test samples every frame for 31 * 60 frames and
 * records each new text and picture once. It expects the roll to end back on "Credits" and expects
 * Return to go back to Settings. The second test expects a cancel from a pad attached mid-test to
 * go back too.
 */
using System.Collections.Generic;
using InControl;
using UnityEngine;
using Xunit;

public class CreditsTests : EngineTest
{
	/// <summary>
	/// The CreditText and CreditPicture prefabs, and the Credits scene: the logic with the start and
	/// end of the roll.
	/// </summary>
	private static StateMachine EnterCredits()
	{
		GameObject text = new GameObject("CreditText");
		SceneBuilder.Add<CreditText>(text, "_text", MenuParts.Label(text, "Label"));
		EngineHost.RegisterResource("CreditText", text);
		GameObject picture = new GameObject("CreditPicture");
		SceneBuilder.Add<CreditPicture>(picture, "_sprite", picture.AddComponent<SpriteRenderer>());
		EngineHost.RegisterResource("CreditPicture", picture);
		EngineHost.RegisterScene("Credits", () =>
		{
			GameObject logic = new GameObject("Credits");
			Transform start = MenuParts.Node(logic, "Start").transform;
			start.position = new Vector3(0f, -10f, 0f);
			Transform end = MenuParts.Node(logic, "End").transform;
			end.position = new Vector3(0f, 10f, 0f);
			SceneBuilder.Add<CreditLogic>(logic, "_startPosition", start, "_endPosition", end);
		});

		// Two frames run after each event so the state is read after the transition.
		StateMachine machine = BootTo("MainMenu");
		machine.TriggerEvent("Settings");
		Frames(2);
		machine.TriggerEvent("Credits");
		Frames(2);
		Assert.Equal("Credits", machine.CurrentState.Name);
		return machine;
	}

	[Fact]
	public void TheCreditsFileRollsAsTextAndPicturesAndLoopsUntilOK()
	{
		StateMachine machine = EnterCredits();
		List<string> texts = new List<string>();
		// seen holds every credit object already recorded, so each one is read once, on its first
		// frame, however long it stays on screen.
		HashSet<Object> seen = new HashSet<Object>();
		CreditPicture picture = null;
		float pictureStartY = 0f;
		string sprite = null;
		for (int i = 0; i < 31 * 60; i++)
		{
			Frames(1);
			foreach (CreditText t in Object.FindObjectsOfType<CreditText>())
				if (seen.Add(t))
					texts.Add(t.GetComponentInChildren<TextMesh>().text);
			foreach (CreditPicture p in Object.FindObjectsOfType<CreditPicture>())
				if (seen.Add(p))
				{
					picture = p;
					pictureStartY = p.transform.position.y;
					sprite = p.GetComponent<SpriteRenderer>().sprite.name;
				}
		}

		Assert.Equal(new[] { "Credits", "Design", "The design team", "Programming", "The programming team", "Art", "The art team",
			"Audio", "The audio team", "Testing", "The testing team", "Thanks to", "Everyone who played", "Credits" }, texts);
		Assert.Equal("CreditsArt", sprite);
		// The picture is expected to appear at the start point's y of -10. Unity's boolean test on
		// an object is false once the object is destroyed, so the picture has been removed by the
		// end.
		Assert.Equal(-10f, pictureStartY, 1);
		Assert.False(picture);

		MenuParts.Press(KeyCode.Return);
		Assert.Equal("Settings", machine.CurrentState.Name);
	}

	[Fact]
	public void CancelOnAnyDeviceGoesBackWhileTheRollMovesUp()
	{
		StateMachine machine = EnterCredits();
		Seconds(3.75f);
		// After 3.75 s every text is expected to have moved at least 0.5 up from the start at -10
		// and not past the end at 10.
		foreach (CreditText t in Object.FindObjectsOfType<CreditText>())
			Assert.InRange(t.transform.position.y, -9.5f, 10f);

		// The pad is attached but never added as a player, and its Action2 still goes back to
		// Settings.
		InputDevice pad = new InputDevice("Pad");
		InControl.InputManager.AttachDevice(pad);
		pad.SetControl(InputControlType.Action2, 1f);
		Frames(2);
		Assert.Equal("Settings", machine.CurrentState.Name);
	}
}

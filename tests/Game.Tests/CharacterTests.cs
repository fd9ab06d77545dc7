/*
 * Drives player characters through a started local match with simulated key and pad input, then
 * checks positions, grounded state and health after set numbers of frames or seconds. Start
 * spreads the characters along x and runs frames before any test acts. Tap, Hold and PadTap press
 * a control, run frames, then release it and run one more frame, so the game sees both the press
 * and the release. Level builders passed to Start add walls, platforms, doors, chutes and mirrors,
 * and several tests keep those objects in locals so they can check or toggle them later. Tests
 * read the game's own state, such as Health, IsGrounded, InRespawn and GameplayManager settings.
 */
using System;
using InControl;
using UnityEngine;
using Xunit;

/// <summary>
/// Characters in a started local match: player 1 on the keyboard, player 2 on a pad, the level's
/// entities built as the level held them; the engine's trigger and collision messages come from
/// MatchScene's driver.
/// </summary>
public class CharacterTests : EngineTest
{
	/// <summary>
	/// Player 0 goes to x 0 and player 1 to x 12. Every player after the second goes to x -12, so
	/// with four players the last two share that spot.
	/// </summary>
	static PlayerCharacter[] Start(Action<GameObject> level = null, int players = 2, Action<MatchSettings> settings = null)
	{
		PlayerCharacter[] pcs = MatchScene.Start(level, players, settings);
		for (int i = 0; i < pcs.Length; i++)
			Place(pcs[i], i == 0 ? 0f : i == 1 ? 12f : -12f);
		// Three frames run so the placements take effect before the caller reads positions or
		// presses keys.
		Frames(3);
		return pcs;
	}

	/// <summary>
	/// y defaults to 0, the height the tests expect for a character standing on the floor.
	/// </summary>
	static void Place(PlayerCharacter pc, float x, float y = 0f) => pc.SetPlayerPosition(new Vector3(x, y, 0f));
	static float X(Component c) => c.transform.position.x;
	static float Y(Component c) => c.transform.position.y;

	/// <summary>
	/// The key stays down for two frames and then one frame runs after the release, so the next
	/// input starts from a released key.
	/// </summary>
	static void Tap(KeyCode key)
	{
		EngineHost.SetKey(key, true);
		Frames(2);
		EngineHost.SetKey(key, false);
		Frames(1);
	}

	/// <summary>
	/// The trailing frame lets the release register before the caller's next step.
	/// </summary>
	static void Hold(KeyCode key, float seconds)
	{
		EngineHost.SetKey(key, true);
		Seconds(seconds);
		EngineHost.SetKey(key, false);
		Frames(1);
	}

	/// <summary>
	/// This is the Tap pattern for player 2's pad: the control is set to 1 and then back to 0.
	/// </summary>
	static void PadTap(InputControlType control)
	{
		MatchScene.Pad.SetControl(control, 1f);
		Frames(2);
		MatchScene.Pad.SetControl(control, 0f);
		Frames(1);
	}

	/// <summary>
	/// The box is 4 high, centred at y 1 and 2 deep, on the level layer. Width defaults to 1. Tests
	/// put it at x 2.2, just past a target standing at 1.2.
	/// </summary>
	static GameObject Wall(GameObject level, float x, float width = 1f) =>
		MatchScene.Box(level, "Wall", new Vector3(x, 1f, 0f), new Vector3(width, 4f, 2f), MatchScene.LevelLayer);

	// Height of a jump from the ground; again presses jump once more at the top.
	static float JumpHeight(PlayerCharacter pc, bool again)
	{
		// The function tracks the highest y reached from the jump's start until the character is
		// grounded again, for at most 240 frames.
		float start = Y(pc), top = start;
		Tap(KeyCode.Space);
		for (int i = 0; i < 240 && !pc.IsGrounded; i++)
		{
			float before = Y(pc);
			Frames(1);
			// The first frame where y stops rising is the top of the jump. The second press
			// happens there, and clearing again limits it to one extra press.
			if (again && Y(pc) <= before)
			{
				again = false;
				Tap(KeyCode.Space);
			}
			top = Mathf.Max(top, Y(pc));
		}
		return top - start;
	}

	[Fact]
	public void RunsAndJumpsAndDoubleJumpsOnlyWhileDoubleJumpIsEnabled()
	{
		PlayerCharacter p1 = Start()[0];
		// One second of running is expected to cover 5.3 to 6 units from x 0.
		Hold(KeyCode.RightArrow, 1f);
		Assert.InRange(X(p1), 5.3f, 6f);
		Assert.True(p1.IsGrounded);

		float single = JumpHeight(p1, false), twice = JumpHeight(p1, true);
		// Double jump is turned off only after the first two heights are measured. The third call
		// then expects the extra press to change the height by at most 0.1.
		GameplayManager.Instance.IsDoubleJumpEnabled = false;
		float refused = JumpHeight(p1, true);

		Assert.InRange(single, 2.3f, 2.6f);
		Assert.InRange(twice, single + 1.5f, single + 2f);
		Assert.InRange(refused, single - 0.1f, single + 0.1f);
		Assert.True(p1.IsGrounded);
	}

	[Fact]
	public void JumpsUpThroughAOneWayPlatformAndDropsThroughItWithDownAndJump()
	{
		// The ledge is 0.2 thick and centred at y 2.1, so its top is at 2.2, the height asserted
		// below. It spans x 2 to 6, over the character placed at 4.
		PlayerCharacter p1 = Start(level => MatchScene.Box(level, "Ledge", new Vector3(4f, 2.1f, 0f), new Vector3(4f, 0.2f, 2f), MatchScene.PlatformLayer))[0];
		Place(p1, 4f);
		Tap(KeyCode.Space);
		Seconds(1.5f);
		Assert.Equal(2.2f, Y(p1), 2);
		Assert.True(p1.IsGrounded);

		// Down is held while jump is tapped; the character is expected to fall through the ledge
		// to y 0.
		EngineHost.SetKey(KeyCode.DownArrow, true);
		Tap(KeyCode.Space);
		Seconds(1f);
		Assert.Equal(0f, Y(p1), 2);
		// Solid ground is not a one-way platform.
		Tap(KeyCode.Space);
		Seconds(1f);
		EngineHost.SetKey(KeyCode.DownArrow, false);
		Assert.Equal(0f, Y(p1), 2);
	}

	[Fact]
	public void ALightComboAndAHeavyHitDamageAnotherCharacter()
	{
		// Max health is 200. The wall at 2.2 sits right behind player 2 at 1.2.
		PlayerCharacter[] pcs = Start(level => Wall(level, 2.2f), 2, s => s.MaxPlayerHealth = 200);
		PlayerCharacter p2 = pcs[1];
		Place(p2, 1.2f);
		Frames(3);

		float[] health = new float[3];
		float lifted = 0f;
		// Each tap is followed by 45 frames of tracking player 2's highest y. The expected health
		// of 180, 160 and 140 means 20 per light hit.
		for (int hit = 0; hit < 3; hit++)
		{
			Tap(KeyCode.Z);
			for (int i = 0; i < 45; i++)
			{
				Frames(1);
				lifted = Mathf.Max(lifted, Y(p2));
			}
			health[hit] = p2.Health;
			if (hit == 1)
				Assert.True(lifted < 0.1f, "light hits knock sideways only");
		}
		Assert.Equal(new[] { 180f, 160f, 140f }, health);
		Assert.True(lifted > 1f, "the third hit of the combo lands as a heavy one");

		Seconds(1f);
		// Holding Z for two seconds is expected to land a heavy hit for 65, which takes 140 down
		// to 75.
		Hold(KeyCode.Z, 2f);
		Frames(2);
		Assert.Equal(140f - 65f, p2.Health);
		Assert.Equal(200f, pcs[0].Health);

		// A hit flashes the second material; deactivating the character cuts the flash short and
		// puts the skin back.
		p2.Avatar.MeshRenderer.materials = new[] { new Material { name = "Skin" }, new Material { name = "Flash" } };
		Seconds(1f);
		Tap(KeyCode.Z);
		Frames(2);
		// Unity names a renderer's instanced material with a suffix, so only the start of the name
		// is compared.
		Assert.StartsWith("Flash", p2.Avatar.MeshRenderer.material.name);
		p2.gameObject.SetActive(false);
		p2.gameObject.SetActive(true);
		Assert.StartsWith("Skin", p2.Avatar.MeshRenderer.material.name);
	}

	[Fact]
	public void AParryBlocksALightHitAndItsCounterHitsHeavy()
	{
		PlayerCharacter[] pcs = Start(level => Wall(level, 2.2f));
		PlayerCharacter p1 = pcs[0], p2 = pcs[1];
		Place(p2, 0f);
		Place(p1, 1.2f);
		Frames(3);

		// The pad's Action3 throws player 2's light hit at player 1. Backspace is player 1's
		// parry, and the Z after it is expected to deal 65, the heavy amount.
		PadTap(InputControlType.Action3);
		Tap(KeyCode.Backspace);
		Tap(KeyCode.Z);
		Seconds(1f);

		Assert.Equal(100f, p1.Health);
		Assert.Equal(100f - 65f, p2.Health);
	}

	[Fact]
	public void ABlockPressedBeforeThePunchSpendsItsCooldownAndThePunchLands()
	{
		PlayerCharacter[] pcs = Start(level => Wall(level, 2.2f));
		PlayerCharacter p1 = pcs[0], p2 = pcs[1];
		Place(p2, 0f);
		Place(p1, 1.2f);
		Frames(3);

		// This Backspace comes before the pad punch, so the second one falls in its cooldown.
		// Player 1 is expected to take the 20 of a light hit.
		Tap(KeyCode.Backspace);
		PadTap(InputControlType.Action3);
		Tap(KeyCode.Backspace);
		Seconds(1f);

		Assert.Equal(80f, p1.Health);
		Assert.Equal(100f, p2.Health);
	}

	[Fact]
	public void APunchMissesACharacterBehindTheAttackerOrBehindAWall()
	{
		GameObject pillar = null;
		// The pillar is 0.3 wide at x 0.75, between the attacker at 0 and the target placed at
		// 1.45.
		PlayerCharacter[] pcs = Start(level => pillar = Wall(level, 0.75f, 0.3f));
		PlayerCharacter p2 = pcs[1];
		// A block mask of two layers blocks on either of them.
		SceneBuilder.Set(pcs[0].CharacterCombat, "_combatBlockLayers", (LayerMask)((1 << MatchScene.LevelLayer) | (1 << MatchScene.PlatformLayer)));
		// Player 2 starts at -1.2, behind the attacker, so the first punch is expected to miss.
		Place(p2, -1.2f);
		Frames(3);
		Tap(KeyCode.Z);
		Seconds(0.8f);
		Assert.Equal(100f, p2.Health);

		Place(p2, 1.45f);
		Frames(3);
		Tap(KeyCode.Z);
		Seconds(0.8f);
		Assert.Equal(100f, p2.Health);

		// With the pillar gone, the same punch from x 0 at 1.45 lands for 20.
		pillar.SetActive(false);
		Tap(KeyCode.Z);
		Seconds(0.8f);
		Assert.Equal(80f, p2.Health);
	}

	[Fact]
	public void ARangedShotExplodesOnACharacterAndDamagesWithinItsRadiusThenRecharges()
	{
		// Three players, with player 2 at x 4 and player 3 at x 5, one unit further from where the
		// shot explodes.
		PlayerCharacter[] pcs = Start(null, 3);
		Place(pcs[1], 4f);
		Place(pcs[2], 5f);
		Frames(3);

		Tap(KeyCode.X);
		Seconds(0.8f);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<Projectile>());
		Assert.Equal(100f, pcs[0].Health);
		Assert.InRange(pcs[1].Health, 100f - 35f, 100f - 25f);
		// The farther character is expected to lose at least 5 health, and at least 5 less than
		// the character the shot hit.
		Assert.InRange(pcs[2].Health, pcs[1].Health + 5f, 95f);

		float hurt = pcs[1].Health;
		// This second shot falls inside the cooldown, so no projectile appears and health is
		// unchanged.
		Tap(KeyCode.X);
		Seconds(0.5f);
		Assert.Equal(hurt, pcs[1].Health);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<Projectile>());
		// After waiting out RangedAttackCooldown, a shot is expected to be in flight 0.4 s after
		// the tap.
		Seconds(GameplayManager.Instance.RangedAttackCooldown);
		Tap(KeyCode.X);
		Seconds(0.4f);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<Projectile>());
	}

	[Fact]
	public void AReflectingWallTurnsAShotBackOntoItsOwner()
	{
		// The mirror is centred at x 6. The shot returns to the shooter and deals the same 25 to
		// 35 as a direct hit.
		PlayerCharacter p1 = Start(level => SceneBuilder.Add<ReflectingWall>(
			MatchScene.Box(level, "Mirror", new Vector3(6f, 1f, 0f), new Vector3(1f, 4f, 2f), MatchScene.BounceLayer)))[0];
		Tap(KeyCode.X);
		Seconds(1.5f);

		Assert.Empty(UnityEngine.Object.FindObjectsOfType<Projectile>());
		Assert.InRange(p1.Health, 100f - 35f, 100f - 25f);
	}

	[Fact]
	public void HitsThatTakeTheLastHealthKillTheCharacterRespawnsAfterTheRespawnTimeAndOutOfBoundsKills()
	{
		PlayerCharacter[] pcs = Start(level => Wall(level, 2.2f));
		PlayerCharacter p1 = pcs[0], p2 = pcs[1];
		Place(p2, 1.2f);
		Frames(3);
		// Two heavy hits of 65 add up to 130 against 100 health, and health is expected to stop at
		// 0, not -30.
		Hold(KeyCode.Z, 2f);
		Seconds(1f);
		Hold(KeyCode.Z, 2f);
		Assert.Equal(0f, p2.Health);

		// Waits up to 120 frames for the respawn state to begin.
		MatchScene.Until(() => p2.InRespawn, 120);
		float dead = Time.time;
		Assert.False(p2.GetComponent<CharacterController>().enabled);
		Assert.False(p2.Avatar.MeshRenderer.enabled);
		// While respawning, the character is expected to sit at one of four x positions.
		Assert.Contains(X(p2), new[] { -16f, -12f, 12f, 16f });
		MatchScene.Until(() => !p2.InRespawn, 600);
		// The respawn is expected to last about three seconds.
		Assert.InRange(Time.time - dead, 2.95f, 3.1f);
		Seconds(1f);
		Assert.Equal(100f, p2.Health);
		Assert.True(p2.Avatar.MeshRenderer.enabled);
		Assert.True(p2.IsGrounded);

		// Running right from x 17 carries player 1 off the level. They are expected to lose all
		// health by the time they fall below y -9.
		Place(p1, 17f);
		EngineHost.SetKey(KeyCode.RightArrow, true);
		MatchScene.Until(() => !p1.HasHealth, 300);
		EngineHost.SetKey(KeyCode.RightArrow, false);
		Assert.True(Y(p1) < -9f);
		MatchScene.Until(() => p1.InRespawn, 120);
	}

	[Fact]
	public void AMovingPlatformCarriesACharacterUpAndSideways()
	{
		PlayerCharacter p1 = Start(level =>
		{
			// The lift is 0.5 thick at y 1.75, so its top is at 2. The first waypoint raises the
			// centre to 3.75, which puts the top at about 4.
			GameObject lift = MatchScene.Box(level, "Lift", new Vector3(-4f, 1.75f, 0f), new Vector3(3f, 0.5f, 2f), MatchScene.LevelLayer);
			SceneBuilder.Add<MovingPlatform>(lift, "_waypoints", new[]
			{
				new MovingPlatform.Waypoint { position = new Vector3(-4f, 3.75f, 0f), duration = 1f, delay = 0.5f, movementType = LeanTweenType.linear },
				new MovingPlatform.Waypoint { position = new Vector3(-8f, 3.75f, 0f), duration = 1f, delay = 0.5f, movementType = LeanTweenType.linear },
			});
		})[0];
		Place(p1, -4f, 2f);
		// 1.7 s covers the first 0.5 s delay and the 1 s climb. The next 1.5 s covers the delay
		// and the slide to x -8.
		Seconds(1.7f);
		Assert.Equal(4f, Y(p1), 1);
		Assert.Equal(-4f, X(p1), 1);
		Seconds(1.5f);
		Assert.Equal(-8f, X(p1), 1);
		Assert.Equal(4f, Y(p1), 1);
		Assert.True(p1.IsGrounded);
	}

	[Fact]
	public void AFallingPlatformDropsUnderACharacterAndReturnsOnceItsSpaceIsClear()
	{
		GameObject slab = null, sensor = null;
		PlayerCharacter p1 = Start(level =>
		{
			GameObject root = MatchScene.Node(level, "FallingPlatform", new Vector3(4f, 1.75f, 0f));
			// The root and its sensor are on the no-raycast layer; only the slab is on the level
			// layer.
			root.layer = MatchScene.NoRaycastLayer;
			slab = MatchScene.Box(root, "Slab", new Vector3(4f, 1.75f, 0f), new Vector3(3f, 0.5f, 2f), MatchScene.LevelLayer);
			sensor = MatchScene.Box(root, "Sensor", new Vector3(4f, 2.25f, 0f), new Vector3(3f, 0.5f, 2f), MatchScene.NoRaycastLayer, true);
			// This trigger on the root is the same size as the slab and is passed as
			// _occlusionCheck, the space that has to be clear before the slab returns.
			BoxCollider space = root.AddComponent<BoxCollider>();
			space.size = new Vector3(3f, 0.5f, 2f);
			space.isTrigger = true;
			SceneBuilder.Add<FallingPlatform>(root, "_physicalPlatform", slab, "_occlusionCheck", space, "_triggerEnter", SceneBuilder.Add<OnTriggerEnterAction>(sensor),
				"_movementType", LeanTweenType.linear, "_delay", 0.5f, "_duration", 1f, "_respawnDelay", 2f);
		})[0];
		Place(p1, 4f, 2f);
		Seconds(0.4f);
		Assert.Equal(2f, Y(p1), 2);
		// The sensor's collider is expected to be off once the character has set it off.
		Assert.False(sensor.GetComponent<BoxCollider>().enabled);

		Seconds(1.5f);
		Assert.False(slab.activeSelf);
		Assert.Equal(0f, Y(p1), 2);
		// The 2 s respawn delay has passed, but the character still stands in the slab's space, so
		// the slab stays inactive.
		Seconds(3f);
		Assert.False(slab.activeSelf);

		// Walking left for a second clears the space, and the slab is expected back at its
		// starting y of 1.75.
		Hold(KeyCode.LeftArrow, 1f);
		Frames(2);
		Assert.True(slab.activeSelf);
		Assert.Equal(1.75f, Y(slab.transform), 3);
		Seconds(0.6f);
		Assert.True(sensor.GetComponent<BoxCollider>().enabled);
	}

	[Fact]
	public void AFadingPlatformLetsACharacterThroughAndReturnsOnceItsSpaceIsClear()
	{
		GameObject fader = null;
		PlayerCharacter p1 = Start(level =>
		{
			fader = MatchScene.Box(level, "Fader", new Vector3(4f, 1.75f, 0f), new Vector3(3f, 0.5f, 2f), MatchScene.LevelLayer);
			// A second collider, set as a trigger, is the _testTrigger space that has to be empty
			// before the platform turns solid again.
			BoxCollider space = fader.AddComponent<BoxCollider>();
			space.size = new Vector3(3f, 0.5f, 2f);
			space.isTrigger = true;
			SceneBuilder.Add<FadingPlatform>(fader, "_mainCollider", fader.GetComponent<BoxCollider>(), "_testTrigger", space, "_renderer", fader.GetComponent<MeshRenderer>(),
				"_opaqueDuration", 1f, "_fadeOutTime", 0.5f, "_transparentDuration", 1f, "_fadeInTime", 0.5f);
		})[0];
		BoxCollider solid = fader.GetComponent<BoxCollider>();
		Place(p1, 4f, 2f);
		Seconds(1f);
		Assert.Equal(2f, Y(p1), 2);

		// At 2 s the platform has stayed opaque for 1 s and faded for 0.5 s, so it is non-solid
		// and nearly invisible, and the character has dropped to the floor.
		Seconds(1f);
		Assert.False(solid.enabled);
		Assert.True(fader.renderer.material.color.a < 0.1f);
		Assert.Equal(0f, Y(p1), 2);
		// The transparent time of 1 s has passed, but the character is still inside, so the
		// collider stays off.
		Seconds(1.5f);
		Assert.False(solid.enabled);

		Hold(KeyCode.LeftArrow, 1f);
		Frames(2);
		Assert.True(solid.enabled);
		// 0.6 s covers the 0.5 s fade-in, so alpha is expected to be back above 0.9.
		Seconds(0.6f);
		Assert.True(fader.renderer.material.color.a > 0.9f);
	}

	[Fact]
	public void ATriggeredDoorClosesBehindACharacterAndBlocksItUntilItOpens()
	{
		GameObject panel = null;
		PlayerCharacter p1 = Start(level =>
		{
			GameObject door = MatchScene.Node(level, "Door", new Vector3(3f, 1f, 0f));
			door.layer = MatchScene.NoRaycastLayer;
			BoxCollider zone = door.AddComponent<BoxCollider>();
			// The zone spans x 2 to 4, and the panel, centred at x 3 and 0.4 wide, spans 2.8 to
			// 3.2.
			zone.size = new Vector3(2f, 2f, 2f);
			zone.isTrigger = true;
			panel = MatchScene.Box(door, "Panel", new Vector3(3f, 1f, 0f), new Vector3(0.4f, 2f, 2f), MatchScene.LevelLayer);
			SceneBuilder.Add<TriggeredDoor>(door, "_testTrigger", zone, "_door", panel, "_closingDelay", 0.5f, "_closedDuration", 1.5f,
				"_triggerMask", (LayerMask)(1 << MatchScene.PlayerLayer));
		})[0];
		// The door starts open, with its panel inactive.
		Assert.False(panel.activeSelf);
		Hold(KeyCode.RightArrow, 1.1f);
		// Walking right for 1.1 s carries the character through the zone. The panel is expected to
		// close 0.5 s later, the closing delay.
		Assert.InRange(X(p1), 5.5f, 6.5f);
		Seconds(0.5f);
		Assert.True(panel.activeSelf);

		Hold(KeyCode.LeftArrow, 0.8f);
		// The character stops at 3.7, which is 0.5 right of the panel's face at 3.2.
		Assert.Equal(3.7f, X(p1), 2);
		Seconds(1f);
		Assert.False(panel.activeSelf);
		Hold(KeyCode.LeftArrow, 1f);
		Assert.True(X(p1) < 2f);
	}

	[Fact]
	public void AWindChuteLiftsACharacterWhileItIsInside()
	{
		// The chute trigger spans y 0 to 6 around x -4.
		PlayerCharacter p1 = Start(level => SceneBuilder.Add<WindChute>(
			MatchScene.Box(level, "Chute", new Vector3(-4f, 3f, 0f), new Vector3(2f, 6f, 2f), MatchScene.NoRaycastLayer, true)))[0];
		Place(p1, -4f);
		Seconds(2f);
		Assert.InRange(Y(p1), 4f, 7f);
		Seconds(1f);
		Assert.InRange(Y(p1), 4f, 7f);
		Assert.False(p1.IsGrounded);

		// Walking right leaves the chute, and the character is expected to fall and land at y 0.
		Hold(KeyCode.RightArrow, 0.5f);
		Seconds(1.5f);
		Assert.Equal(0f, Y(p1), 2);
		Assert.True(p1.IsGrounded);
	}
}

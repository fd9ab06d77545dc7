using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;
using static CardMatchScene;

public class RuleCardTests : EngineTest
{
	[Fact]
	public void CardSpawnsAtAFreeSpotIsPickedUpUntilTheHandIsFullCycledAndPlayed()
	{
		// Handle to the point value each card leaves from the default 5. Half of 5 rounds down to
		// 2.
		var effect = new Dictionary<string, int> { { "SetPointValue1", 1 }, { "SetPointValue10", 10 }, { "HalfPointValue", 2 } };
		// One-second spawns and a two-card hand, so a third card is left over once the hand is
		// full.
		PlayerCharacter[] pc = Start(2, "KingOfTheHill", s => { s.ItemSpawnTime = 1; s.MaxRuleChangeSlots = 2; s.SetRuleChangeDeckHandles(effect.Keys.ToList()); });

		Seconds(2.2f);
		RuleChangePickUp[] cards = Stage.ItemSpawns.GetComponentsInChildren<RuleChangePickUp>();
		Assert.Equal(2, cards.Length);
		// Two cards on two different spawn points, each placed right at its point.
		Assert.NotSame(cards[0].transform.parent, cards[1].transform.parent);
		Assert.All(cards, c => Assert.Equal(c.transform.parent.position, c.transform.position));
		Seconds(1f);
		// No third card appears while both points are taken.
		Assert.Equal(2, Stage.ItemSpawns.GetComponentsInChildren<RuleChangePickUp>().Length);

		BaseRuleChange first = cards[0].RuleChange, second = cards[1].RuleChange;
		Transform freed = cards[0].transform.parent;
		Enter(pc[0], cards[0]);
		Frames(2);
		Assert.False(cards[0]);
		Assert.Same(first, pc[0].SelectedRuleChange);
		Seconds(1f);
		// The third card appears at the point the first one freed.
		RuleChangePickUp third = Stage.ItemSpawns.GetComponentsInChildren<RuleChangePickUp>().Single(c => c != cards[1]);
		Assert.Same(freed, third.transform.parent);
		// With the hand full, the third card stays on the ground and the hand keeps pickup order.
		Enter(pc[0], cards[1]);
		Enter(pc[0], third);
		Frames(2);
		Assert.True(third);
		Assert.Equal(new[] { first, second }, pc[0].RuleChanges);

		Tap(0, InputControlType.RightBumper);
		Assert.Same(second, pc[0].SelectedRuleChange);
		// Two steps left over a two-card hand come back to the same card, so selection wraps.
		Tap(0, InputControlType.LeftBumper);
		Tap(0, InputControlType.LeftBumper);
		Assert.Same(second, pc[0].SelectedRuleChange);

		// Playing opens the veto window and pauses the game. The rule is not applied yet.
		Tap(0, InputControlType.RightTrigger);
		Assert.True(Manager.IsOpenForVeto);
		Assert.Equal(0f, Time.timeScale);
		Assert.Same(pc[0], Manager.LastRuleChangeBy);
		Assert.Equal(5, Manager.PointValue);
		// The played card glows once it has flown in, until the rule is applied.
		GameObject glow = Find<RuleChangeUI>().transform.Find("_cardGlow").gameObject;
		Seconds(1.2f);
		Assert.True(glow.activeSelf);
		// The rule lands and play resumes only when the item cooldown ends. 600 bounds the wait.
		Until(() => !Manager.IsItemCooldown, 600);
		Assert.False(glow.activeSelf);
		Assert.Equal(effect[second.Handle], Manager.PointValue);
		Assert.Equal(1f, Time.timeScale);
		// The freed slot takes the card the player still stands on.
		Assert.False(third);
		Assert.Equal(new[] { first, third.RuleChange }, pc[0].RuleChanges);
		NoExceptions();
	}

	[Fact]
	public void AnotherPlayersOverruleInTheWindowCancelsTheCard()
	{
		PlayerCharacter[] pc = Start(3);
		Give(pc[0], "SetPointValue10");
		Give(pc[0], "Overruled");
		Give(pc[0], "SetPointValue1");
		BaseRuleChange veto = Give(pc[1], "Overruled");
		Give(pc[2], "Overruled");

		// The owner's second tap plays nothing; the hand still holds two cards.
		Tap(0, InputControlType.RightTrigger);
		Tap(0, InputControlType.RightTrigger);
		Assert.Equal(2, pc[0].RuleChangeCount);
		// Another player's overrule is taken and leaves that hand empty.
		Tap(1, InputControlType.RightTrigger);
		Assert.Empty(pc[1].RuleChanges);
		// Once overruled, a further overrule from the third player is not taken.
		Tap(2, InputControlType.RightTrigger);
		Assert.Equal(1, pc[2].RuleChangeCount);
		// An overruled card does not glow when it arrives.
		Seconds(1f);
		Assert.False(Find<RuleChangeUI>().transform.Find("_cardGlow").gameObject.activeSelf);
		Until(() => Time.timeScale == 1f, 600);
		// Cancelled, so the value stays at the default 5.
		Assert.Equal(5, Manager.PointValue);

		// An overrule card is not played outside a window, and no card during the cooldown.
		Assert.IsType<Veto>(pc[0].SelectedRuleChange);
		Tap(0, InputControlType.RightTrigger);
		Tap(0, InputControlType.RightBumper);
		Tap(0, InputControlType.RightTrigger);
		Assert.Equal(2, pc[0].RuleChangeCount);
		Until(() => !Manager.IsItemCooldown, 600);
		Play(0);
		Assert.Equal(1, Manager.PointValue);
		NoExceptions();
	}

	[Fact]
	public void PointValueCardsDoubleHalveAndSet()
	{
		PlayerCharacter[] pc = Start(2);
		// 5 doubles to 10, then halving rounds down (5, 2, 1) and never goes below 1.
		var steps = new[] { ("DoublePointValue", 10), ("HalfPointValue", 5), ("HalfPointValue", 2), ("HalfPointValue", 1), ("HalfPointValue", 1), ("SetPointValue10", 10) };
		foreach (var (card, value) in steps)
		{
			Give(pc[0], card);
			Play(0);
			Assert.Equal(value, Manager.PointValue);
		}
		NoExceptions();
	}

	[Fact]
	public void CooldownAndRespawnCardsSetTheirTimes()
	{
		PlayerCharacter[] pc = Start(2);
		Give(pc[0], "RangedCooldown1");
		Play(0);
		Assert.Equal(1, Manager.RangedAttackCooldown);
		// The tap spends the charge. With a 1 s cooldown it is full again by 1.1 s.
		Tap(0, InputControlType.Action4);
		Assert.True(pc[0].CharacterCombat.ChargeProgress < 1f);
		Seconds(1.1f);
		Assert.Equal(1f, pc[0].CharacterCombat.ChargeProgress);

		Give(pc[0], "Respawn10");
		Play(0);
		Assert.Equal(10, Manager.RespawnTime);
		pc[1].KillPlayerImmediate();
		// Counted from the respawn start: still waiting at 9.5 s, done by 10.5 s on a 10 s time.
		Until(() => pc[1].InRespawn, 120);
		Seconds(9.5f);
		Assert.True(pc[1].InRespawn);
		Seconds(1f);
		Assert.False(pc[1].InRespawn);
		NoExceptions();
	}

	[Fact]
	public void DisableCardsTurnAbilitiesOffUntilTheirTimerEnds()
	{
		PlayerCharacter[] pc = Start(2);
		foreach (string card in new[] { "DisableMelee", "DisableRanged", "DisableDoubleJump" })
		{
			Give(pc[0], card);
			Play(0);
		}
		Assert.False(Manager.IsMeleeEnabled || Manager.IsRangedEnabled || Manager.IsDoubleJumpEnabled);
		// The other player loses the abilities too, not only the card's owner.
		Assert.False(pc[1].CanMelee || pc[1].CanShoot);
		Seconds(RuleChangeFactory.DisableDuration);
		Assert.True(Manager.IsMeleeEnabled && Manager.IsRangedEnabled && Manager.IsDoubleJumpEnabled);
		Assert.True(pc[1].CanMelee && pc[1].CanShoot);

		// A card without a timer keeps it off; a toggle flips it back.
		Give(pc[0], "MeleeOff");
		Play(0);
		Seconds(RuleChangeFactory.DisableDuration);
		Assert.False(Manager.IsMeleeEnabled);
		Give(pc[0], "MeleeToggle");
		Play(0);
		Assert.True(Manager.IsMeleeEnabled);
		NoExceptions();
	}

	[Fact]
	public void ModeLockIconLeavesTheHudWhileATimedRuleIconBeforeItExpires()
	{
		PlayerCharacter[] pc = Start(2, "KingOfTheHill", s => s.GameTypeRotationTime = 12f);
		// The melee icon ends 0.3 s into the rollover icon's 0.75 s move onto the game type icon.
		Until(() => Manager.GetGameTypeRemaining() * 12f < RuleChangeFactory.DisableDuration - 0.3f, 600);
		Give(pc[0], "DisableMelee");
		Play(0);
		Give(pc[0], "ModeLock");
		Play(0);
		Until(() => !Manager.IsGameTypeRollover, 900);
		Seconds(1f);
		Assert.True(Manager.IsMeleeEnabled);
		// Neither the rollover icon nor the melee icon may stay in the HUD once both rules end.
		Assert.DoesNotContain(Object.FindObjectsOfType<RuleIcon>(), i => i.RuleChange is GameTypeRollover || i.RuleChange is MeleeOnOff);
		NoExceptions();
	}

	[Fact]
	public void TeamsCardSplitsOutlinedTeamsAndResetRestoresEveryRule()
	{
		PlayerCharacter[] pc = Start(4);
		Give(pc[0], "TeamsOn");
		Play(0);
		Assert.True(Manager.IsTeamGame);
		// Team numbers are 0 and 1, so 1 minus one team gives the other.
		PlayerCharacter[] team = Manager.GetPlayerTeam(pc[0]), other = Manager.GetTeam(1 - Manager.GetPlayerTeamNumber(pc[0]));
		Assert.Equal(2, team.Length);
		// The two teams together hold every player exactly once.
		Assert.Equal(pc.OrderBy(p => p.Player.Number), team.Concat(other).OrderBy(p => p.Player.Number));
		Color[] colours = Config.Instance.GamePlaySettings.TeamColours;
		// The outline colour is indexed by team number.
		Assert.All(pc, p => Assert.Equal(colours[Manager.GetPlayerTeamNumber(p)], p.GetComponentInChildren<ModelOutline>().OutlineColour));
		Give(pc[0], "TeamsOff");
		Play(0);
		Assert.False(Manager.IsTeamGame);
		Assert.All(pc, p => Assert.Equal(Color.black, p.GetComponentInChildren<ModelOutline>().OutlineColour));

		foreach (string card in new[] { "TeamsOn", "Respawn10", "RangedCooldown1", "MeleeOff", "DoubleJumpOff", "Spotlight", "ModeLock", "DoublePointValue" })
		{
			Give(pc[0], card);
			Play(0);
		}
		// Spotlight removes the stage lights and ModeLock starts the rollover. Reset must undo
		// both.
		Assert.False(Stage.Lighting.GetComponentInChildren<Light>());
		Assert.True(Manager.IsGameTypeRollover);
		Give(pc[1], "Reset");
		Play(1);
		// Back to the defaults: respawn 3, ranged cooldown 5, point value 5.
		Assert.Equal((3, 5, 5), (Manager.RespawnTime, Manager.RangedAttackCooldown, Manager.PointValue));
		Assert.True(Manager.IsMeleeEnabled && Manager.IsDoubleJumpEnabled && Manager.IsRangedEnabled);
		Assert.False(Manager.IsTeamGame || Manager.IsGameTypeRollover);
		Assert.Equal(2, Stage.Lighting.GetComponentsInChildren<Light>().Length);
		Assert.All(pc, p => Assert.Equal(Color.black, p.GetComponentInChildren<ModelOutline>().OutlineColour));
		NoExceptions();
	}

	[Fact]
	public void LendAHandPassesEveryHandOnAndResetTheDeckEmptiesThem()
	{
		PlayerCharacter[] pc = Start(3);
		Give(pc[0], "LendAHand");
		Give(pc[0], "SetPointValue1");
		Give(pc[1], "TeamsOn");
		Give(pc[1], "Spotlight");
		Give(pc[2], "Overruled");
		List<BaseRuleChange>[] before = pc.Select(p => p.RuleChanges.ToList()).ToArray();
		// The played LendAHand leaves the giver's hand, so it is dropped from the expected hands.
		before[0].RemoveAt(0);
		Play(0);
		List<BaseRuleChange>[] after = pc.Select(p => p.RuleChanges.ToList()).ToArray();
		for (int i = 0; i < pc.Length; i++)
		{
			// Each hand now matches exactly one earlier hand, never its own player's.
			Assert.Single(after, hand => hand.SequenceEqual(before[i]));
			Assert.False(after[i].SequenceEqual(before[i]));
		}

		Give(pc[1], "ResetTheDeck");
		// Up to four steps, since the hand may hold other cards. The loop stops once the card is
		// selected.
		for (int i = 0; i < 4 && !(pc[1].SelectedRuleChange is ResetTheDeck); i++)
			Tap(1, InputControlType.RightBumper);
		Play(1);
		Assert.All(pc, p => Assert.Equal(0, p.RuleChangeCount));
		NoExceptions();
	}

	[Fact]
	public void PlayerShuffleMovesEveryoneAndSpotlightLightsOnlyThePlayers()
	{
		PlayerCharacter[] pc = Start(3);
		Vector3[] before = pc.Select(p => p.transform.position).ToArray();
		Give(pc[0], "PlayerShuffle");
		Play(0);
		Vector3[] after = pc.Select(p => p.transform.position).ToArray();
		// Every player moves, and the x positions are only exchanged, never new ones.
		Assert.All(Enumerable.Range(0, 3), i => Assert.NotEqual(before[i].x, after[i].x));
		Assert.Equal(before.Select(v => v.x).OrderBy(x => x), after.Select(v => v.x).OrderBy(x => x));

		Give(pc[0], "Spotlight");
		Play(0);
		Assert.False(Stage.Lighting.GetComponentInChildren<Light>());
		Assert.Equal(Color.black, RenderSettings.ambientLight);
		// Each player carries its own Illumination object.
		Assert.All(pc, p => Assert.Equal(p.transform, p.transform.Find("Illumination").parent));
		NoExceptions();
	}

	[Fact]
	public void SetGameTypeCardSwitchesToTheModeEvenOutsideTheRotation()
	{
		PlayerCharacter[] pc = Start(2);
		Hill hill = Find<Hill>();
		Assert.IsType<Overrule.GameTypes.KingOfTheHill>(Manager.CurrentGameType);
		Give(pc[0], "HeadHunter");
		Play(0);
		Assert.IsType<Overrule.GameTypes.HeadHunter>(Manager.CurrentGameType);
		// The previous mode's hill is destroyed and the new mode's tracker appears.
		Assert.False(hill);
		Assert.NotNull(Find<HeadhunterScalpTraker>());
		NoExceptions();
	}
}

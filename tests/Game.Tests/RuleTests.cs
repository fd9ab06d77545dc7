using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class RuleTests : EngineTest
{
	[Fact]
	public void FactoryBuildsEachHandleFamilyFromTheShippedData()
	{
		Environment.Instance.Setup();
		Config.Instance.Load();

		foreach (string gameType in Config.Instance.AvailableGameTypes)
		{
			// Each game type in the data builds a SetGameType whose game type and handle are both
			// that type's handle, filed under the GameType category.
			SetGameType card = RuleChangeFactory.CreateRuleChange(gameType) as SetGameType;
			Assert.True(card != null, gameType);
			Assert.Equal((gameType, gameType, RuleCatagory.GameType), (card.GameTypeHandle, card.Handle, card.RuleType));
		}

		// Numbered families take any value; the shipped values take their handle and flags from the data.
		var numbered = new (string Handle, Type Class, string Value)[]
		{
			("SetPointValue5", typeof(SetPointValue), "5"), ("SetPointValue7", typeof(SetPointValue), "7"),
			("RangedCooldown2", typeof(SetRangedCooldown), "2"), ("RangedCooldown3", typeof(SetRangedCooldown), "3"),
			("Respawn10", typeof(SetSpawnTime), "10"), ("Respawn7", typeof(SetSpawnTime), "7"),
		};
		// For a numbered family, the number at the end of the handle becomes the card's value, so
		// "Respawn7" gives a SetSpawnTime whose value reads "7".
		foreach (var (handle, type, value) in numbered)
		{
			BaseRuleChange card = RuleChangeFactory.CreateRuleChange(handle);
			Assert.IsType(type, card);
			Assert.Equal(value, card.ValueString());
		}
		BaseRuleChange five = RuleChangeFactory.CreateRuleChange("SetPointValue5");
		Assert.Equal(("SetPointValue5", RuleFlags.Score, RuleColourCatagoryType.Score), (five.Handle, five.RuleFlags, five.RuleColourGroup));

		var named = new Dictionary<string, Type>
		{
			{ "DoublePointValue", typeof(DoublePointValue) }, { "HalfPointValue", typeof(HalvePointValue) },
			{ "MeleeOn", typeof(MeleeOnOff) }, { "MeleeOff", typeof(MeleeOnOff) }, { "MeleeToggle", typeof(MeleeOnOff) }, { "DisableMelee", typeof(MeleeOnOff) },
			{ "RangedOn", typeof(RangedOnOff) }, { "RangedOff", typeof(RangedOnOff) }, { "RangedToggle", typeof(RangedOnOff) }, { "DisableRanged", typeof(RangedOnOff) },
			{ "DoubleJumpOn", typeof(DoubleJumpOnOff) }, { "DoubleJumpOff", typeof(DoubleJumpOnOff) }, { "DoubleJumpToggle", typeof(DoubleJumpOnOff) }, { "DisableDoubleJump", typeof(DoubleJumpOnOff) },
			{ "TeamsOn", typeof(TeamsOnOff) }, { "TeamsOff", typeof(TeamsOnOff) }, { "Spotlight", typeof(SpotlightMode) },
			{ "LendAHand", typeof(LendAHand) }, { "ResetTheDeck", typeof(ResetTheDeck) }, { "ModeLock", typeof(GameTypeRollover) },
			{ "PlayerShuffle", typeof(PlayerPositionSwitch) }, { "Overruled", typeof(Veto) }, { "Reset", typeof(ResetRules) },
		};
		foreach (KeyValuePair<string, Type> entry in named)
			Assert.IsType(entry.Value, RuleChangeFactory.CreateRuleChange(entry.Key));

		// Every card the data defines is built and named from its definition.
		foreach (string handle in Config.Instance.GetRuleChangeHandles())
		{
			BaseRuleChange card = RuleChangeFactory.CreateRuleChange(handle);
			Assert.True(card != null, handle);
			Assert.Equal((handle, Config.Instance.GetRuleDefinition(handle).Name), (card.Handle, card.Name));
		}
		// Only the Timer bit is checked, so a card that also carries other flags still passes.
		Assert.Equal(RuleFlags.Timer, RuleChangeFactory.CreateRuleChange("DisableMelee").RuleFlags & RuleFlags.Timer);
		Assert.Equal(RuleFlags.Consumable, RuleChangeFactory.CreateRuleChange("Overruled").RuleFlags & RuleFlags.Consumable);

		// Each of these must give null: an unknown word, a family name with no number, a number
		// that is negative or not a number, and a handle in the wrong case.
		foreach (string unknown in new[] { "Nonsense", "SetPointValue", "Respawn-1", "RangedCooldownX", "meleeon" })
			Assert.Null(RuleChangeFactory.CreateRuleChange(unknown));
	}

	[Fact]
	public void CountdownFiresOnceAtZeroAndStandsStillWhileTimeIsFrozen()
	{
		int fired = 0;
		CountdownTimer timer = CountdownTimer.AddTo(new GameObject("Timers"), 2f, () => fired++);
		// A timer that is added but not begun keeps its full time.
		Seconds(1f);
		Assert.Equal((false, 2f), (timer.isStarted, timer.timeRemaining));

		timer.Begin();
		Seconds(1f);
		// The range allows for how the one second falls across fixed frame steps.
		Assert.InRange(timer.timeRemaining, 0.9f, 1f);
		Assert.Equal("0:01", timer.NiceTime());

		// With the time scale at zero the timer must not run, so it follows scaled time.
		Time.timeScale = 0f;
		float frozen = timer.timeRemaining;
		Seconds(3f);
		Assert.Equal((frozen, 0), (timer.timeRemaining, fired));

		Time.timeScale = 1f;
		// This covers the second left plus a frame. After firing, the timer stops and rests at
		// zero.
		Seconds(1.1f);
		Assert.Equal((1, false, 0f), (fired, timer.isStarted, timer.timeRemaining));
		// Further time passing after zero must not fire it again.
		Seconds(2f);
		Assert.Equal(1, fired);
	}

	[Fact]
	public void ResetToFromTheHandlerKeepsTheCountdownRunning()
	{
		int fired = 0;
		bool startedInHandler = true;
		// Set to null first, because the handler refers to the timer and C# will not capture a
		// local in its own initialiser.
		CountdownTimer timer = null;
		timer = CountdownTimer.AddTo(new GameObject("Timers"), 1f, () =>
		{
			fired++;
			// This records false, which shows the timer has stopped before it calls the handler.
			startedInHandler = timer.isStarted;
			// Only the first firing restarts the timer, or it would keep restarting forever.
			if (fired == 1)
				timer.ResetTo(3f);
		});
		timer.Begin();
		Seconds(1.1f);
		Assert.Equal((1, false, true, 3f), (fired, startedInHandler, timer.isStarted, timer.initialTime));
		Assert.Equal("0:03", timer.NiceTime());
		// 2.5 s is short of the new 3 s, and the further 0.6 s passes it.
		Seconds(2.5f);
		Assert.Equal(1, fired);
		Seconds(0.6f);
		Assert.Equal((2, false), (fired, timer.isStarted));
	}
}

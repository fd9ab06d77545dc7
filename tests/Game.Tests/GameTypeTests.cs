/*
 * Starts two- or four-player matches of each game type through the EngineTest helpers, drives them
 * with simulated time, trigger contacts, punches and button taps, and asserts on scores, holders
 * and object positions. Scores returns the players' scores in player order, so one array
 * comparison checks everyone at once. Every test ends with NoExceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;
using static CardMatchScene;

public class GameTypeTests : EngineTest
{
	static int[] Scores(PlayerCharacter[] pc)
	{
		return pc.Select(p => p.Player.Score).ToArray();
	}

	[Fact]
	public void RotationSwitchesToAnotherTypeWhenItsTimerEndsAndModeLockKeepsItOnce()
	{
		// The setup lambda adds two more handles and sets a four-second rotation, so waiting 4.1 s
		// crosses exactly one rotation timer.
		PlayerCharacter[] pc = Start(2, "KingOfTheHill", s => { s.GameTypeHandles.AddRange(new[] { "FireTag", "SwagBag" }); s.GameTypeRotationTime = 4; });
		string first = Manager.CurrentGameType.Handle;
		Seconds(4.1f);
		string second = Manager.CurrentGameType.Handle;
		Assert.NotEqual(first, second);
		// Playing the ModeLock card keeps the current type through the next timer end, which the
		// assertion checks four seconds later; the type then changes at the timer end after that.
		Give(pc[0], "ModeLock");
		Play(0);
		Seconds(4f);
		Assert.Equal(second, Manager.CurrentGameType.Handle);
		Assert.False(Manager.IsGameTypeRollover);
		Seconds(4f);
		Assert.NotEqual(second, Manager.CurrentGameType.Handle);
		NoExceptions();
	}

	[Fact]
	public void KingOfTheHillScoresWhileInTheHillWhichMoves()
	{
		PlayerCharacter[] pc = Start(2, "KingOfTheHill");
		Hill hill = Find<Hill>();
		Vector3 at = hill.transform.position;
		// The hill starts on one of the first two hill spawns.
		Assert.Contains(at, Enumerable.Range(0, 2).Select(i => Stage.HillSpawns.GetChild(i).position));
		Enter(pc[0], hill);
		Seconds(2.5f);
		Assert.Equal(new[] { 10, 0 }, Scores(pc));
		// Leaving the hill stops the scoring: 1.5 s outside keeps the score at 10.
		Exit(pc[0], hill);
		Seconds(1.5f);
		Assert.Equal(new[] { 10, 0 }, Scores(pc));
		Seconds(6f);
		Assert.NotEqual(at, hill.transform.position);
		NoExceptions();
	}

	[Fact]
	public void SwagBagScoresItsHolderUntilThrownOrDropped()
	{
		PlayerCharacter[] pc = Start(2, "SwagBag");
		Oddball bag = Find<Oddball>();
		Assert.Equal(Stage.OddballSpawns.GetChild(0).position, bag.transform.position);
		Enter(pc[0], bag);
		Frames(2);
		Assert.Same(pc[0], bag.Holder);
		Assert.Same(pc[0].HandTransform, bag.transform.parent);
		// While a player holds the bag, that player can neither melee nor shoot.
		Assert.False(pc[0].CanMelee || pc[0].CanShoot);
		Seconds(2.5f);
		Assert.Equal(new[] { 10, 0 }, Scores(pc));

		// Action4 throws the bag within the same call, with a velocity of (5, 5, 0).
		Tap(0, InputControlType.Action4);
		Assert.Null(bag.Holder);
		Assert.Equal(new Vector3(5f, 5f, 0f), bag.rigidbody.velocity);
		Assert.True(pc[0].CanShoot);
		Seconds(1.5f);
		Assert.Null(bag.Holder);
		Assert.Equal(new[] { 10, 0 }, Scores(pc));

		Exit(pc[0], bag);
		Enter(pc[1], bag);
		Frames(2);
		Assert.Same(pc[1], bag.Holder);
		Assert.True(bag.rigidbody.isKinematic, "a bag caught in flight stops simulating");
		// When the holder dies, the bag drops with an upward speed of 3.
		pc[1].KillPlayerImmediate();
		Frames(2);
		Assert.Null(bag.Holder);
		Assert.Equal(3f, bag.rigidbody.velocity.y);
		Enter(pc[0], bag);
		Frames(2);
		Assert.Same(pc[0], bag.Holder);
		NoExceptions();
	}

	[Fact]
	public void SmashAndGrabScoresPickedCoinsAndAHitDropsOne()
	{
		PlayerCharacter[] pc = Start(2, "SmashAndGrab");
		Coin[] coins = Stage.RoundObjectStorage.GetComponentsInChildren<Coin>();
		Assert.Equal(3, coins.Length);
		Enter(pc[0], coins[0]);
		Enter(pc[0], coins[1]);
		Frames(2);
		// Picked coins are destroyed, so they compare false, and the two picked coins score 10
		// together.
		Assert.False(coins[0] || coins[1]);
		Assert.Equal(new[] { 10, 0 }, Scores(pc));

		Punch(1, pc[0], 0.1f);
		Assert.Equal(80f, pc[0].Health);
		Assert.Equal(new[] { 5, 0 }, Scores(pc));
		// Single picks the one coin other than the untouched third, which is the coin the hit
		// dropped, and it throws unless there is exactly one.
		Coin dropped = Stage.RoundObjectStorage.GetComponentsInChildren<Coin>().Single(c => c != coins[2]);
		Enter(pc[0], dropped);
		Frames(2);
		// The player who lost the coin cannot pick it straight back, but the other player can, and
		// scores 5 for it.
		Assert.True(dropped);
		Enter(pc[1], dropped);
		Frames(2);
		Assert.False(dropped);
		Assert.Equal(new[] { 5, 5 }, Scores(pc));
		NoExceptions();
	}

	[Fact]
	public void FireTagScoresTheOthersWhileOneBurnsAndAMeleeHitPassesIt()
	{
		PlayerCharacter[] pc = Start(2, "FireTag");
		HotPotatoObject fire = Find<HotPotatoObject>();
		// b is the index of the player the fire is parented to and o is the other player; 1 - b
		// works only with two players.
		int b = Array.IndexOf(pc, fire.transform.parent.GetComponent<PlayerCharacter>()), o = 1 - b;
		Assert.True(pc[b].CanMelee && !pc[b].CanShoot && !pc[b].CanBeBlocked);
		Seconds(2.5f);
		// While b burns, only the other player scores: 10 after 2.5 s.
		Assert.Equal((0, 10), (pc[b].Player.Score, pc[o].Player.Score));

		Punch(b, pc[o], 0.1f);
		Assert.Same(pc[o].transform, fire.transform.parent);
		Assert.True(pc[b].CanShoot);
		Assert.False(pc[o].CanShoot);
		int[] before = Scores(pc);
		Seconds(2.5f);
		Assert.Equal(before[o], pc[o].Player.Score);
		Assert.True(pc[b].Player.Score >= before[b] + 10);

		// A burning player who dies hides the fire; leaving then passes it to a living player,
		// who shows it.
		pc[o].KillPlayerImmediate();
		Until(() => pc[o].InRespawn, 120);
		Assert.False(fire.renderer.enabled);
		// The disconnect mitigation is called directly for the respawning burner, and the fire
		// moves back to b.
		Manager.CurrentGameType.PlayerDisconnectedMitigation(pc[o]);
		Assert.Same(pc[b].transform, fire.transform.parent);
		Assert.True(fire.renderer.enabled);
		NoExceptions();
	}

	[Fact]
	public void HoopsScoresAThrownBallThroughAHoopForItsThrower()
	{
		PlayerCharacter[] pc = Start(2, "Hoops");
		Ball ball = Find<Ball>();
		HoopTrigger[] hoops = UnityEngine.Object.FindObjectsOfType<HoopTrigger>();
		Assert.Equal(2, hoops.Length);
		Enter(pc[0], ball);
		Frames(2);
		Assert.Same(pc[0], ball.Holder);
		Punch(1, pc[0], 0.1f);
		Assert.Same(pc[1], ball.Holder);
		Exit(pc[0], ball);

		// A ball carried through a hoop while held scores nothing; only a thrown ball scores, and
		// the 5 points go to its thrower.
		Enter(ball, hoops[0]);
		Frames(2);
		Exit(ball, hoops[0]);
		Assert.Equal(new[] { 0, 0 }, Scores(pc));
		Tap(1, InputControlType.Action4);
		Assert.Null(ball.Holder);
		Assert.Equal(new Vector3(5f, 5f, 0f), ball.rigidbody.velocity);
		Enter(ball, hoops[1]);
		Frames(2);
		Assert.Equal(new[] { 0, 5 }, Scores(pc));
		Enter(pc[0], ball);
		Frames(2);
		Assert.Same(pc[0], ball.Holder);
		Assert.True(ball.rigidbody.isKinematic, "a ball caught in flight stops simulating");
		NoExceptions();
	}

	[Fact]
	public void HeadHunterScalpsScoreEachSecondUntilTheirHunterDies()
	{
		PlayerCharacter[] pc = Start(2, "HeadHunter");
		HeadhunterScalpTraker scalps = Find<HeadhunterScalpTraker>();
		Punch(0, pc[1], 1.6f);
		Punch(0, pc[1], 1.6f);
		Assert.False(pc[1].HasHealth);
		Assert.Equal(1, scalps.GetScalpNumber(pc[0]));
		int score = pc[0].Player.Score;
		// Waiting for the first rise lines the 61-frame window up with a scoring tick, and the
		// assertion then expects exactly one 5-point rise within it.
		Until(() => pc[0].Player.Score > score, 70);
		score = pc[0].Player.Score;
		Frames(61);
		Assert.Equal((score + 5, 0), (pc[0].Player.Score, pc[1].Player.Score));

		Until(() => pc[1].HasHealth && !pc[1].InRespawn, 400);
		Punch(1, pc[0], 1.6f);
		Punch(1, pc[0], 1.6f);
		// Killing the hunter moves the scalp over, leaving 0 for player 0 and 1 for player 1, and
		// afterwards only player 1 keeps scoring.
		Assert.Equal((0, 1), (scalps.GetScalpNumber(pc[0]), scalps.GetScalpNumber(pc[1])));
		int[] before = Scores(pc);
		Seconds(2f);
		Assert.Equal(before[0], pc[0].Player.Score);
		Assert.True(pc[1].Player.Score > before[1]);
		NoExceptions();
	}

	[Fact]
	public void RaceCheckpointScoresAndMovesForwardBackwardOrAtRandom()
	{
		PlayerCharacter[] pc = Start(2, "Race");
		RaceCheckpoint checkpoint = Find<RaceCheckpoint>();
		Transform[] spawns = Stage.RaceCheckpointSpawns;
		// Returns the index of the spawn the checkpoint sits on, or -1 if it sits on none.
		Func<int> index = () => Array.FindIndex(spawns, t => t.position == checkpoint.transform.position);
		int start = index();
		Assert.True(start >= 0);
		Action<int> reach = p => { Enter(pc[p], checkpoint); Exit(pc[p], checkpoint); };
		reach(0);
		Assert.Equal((start + 1) % 3, index());
		Manager.Settings.RaceTrackType = Overrule.GameTypes.Race.Track.Backward;
		reach(1);
		reach(1);
		// Two backward reaches from start + 1 give start - 1, which is start + 2 modulo 3.
		Assert.Equal((start + 2) % 3, index());
		Manager.Settings.RaceTrackType = Overrule.GameTypes.Race.Track.Random;
		for (int i = 0; i < 5; i++)
		{
			int was = index();
			reach(0);
			Assert.NotEqual(was, index());
		}
		// Player 0 reached the checkpoint six times and player 1 twice, so at 5 points each the
		// scores are 30 and 10.
		Assert.Equal(new[] { 30, 10 }, Scores(pc));
		NoExceptions();
	}

	[Fact]
	public void DominationAreaIsCapturedHeldAndNeutralisedWhenContested()
	{
		PlayerCharacter[] pc = Start(2, "Domination");
		DominationArea[] areas = UnityEngine.Object.FindObjectsOfType<DominationArea>();
		Assert.Equal(3, areas.Select(a => a.transform.position).Distinct().Count());
		DominationArea area = areas[0];
		Enter(pc[0], area);
		Seconds(1.5f);
		Assert.Same(pc[0], area.Owner);
		Assert.InRange(area.CapturePercentage, 0.4f, 0.6f);
		Until(() => pc[0].Player.Score > 0, 180);
		Assert.Equal(1f, area.CapturePercentage);
		Frames(61);
		Assert.Equal(10, pc[0].Player.Score);
		Exit(pc[0], area);
		Frames(61);
		// Points keep ticking while the area stays owned with nobody inside: 10 becomes 15 after
		// 61 more frames.
		Assert.Equal(15, pc[0].Player.Score);

		// With both players inside, the capture drains until no one owns the area; once player 0
		// leaves, player 1 takes it.
		Enter(pc[0], area);
		Enter(pc[1], area);
		Seconds(1f);
		Assert.InRange(area.CapturePercentage, 0.5f, 0.8f);
		Seconds(2.5f);
		Assert.Null(area.Owner);
		Assert.Equal(new[] { 15, 0 }, Scores(pc));
		Exit(pc[0], area);
		Frames(2);
		Assert.Same(pc[1], area.Owner);
		NoExceptions();
	}

	[Fact]
	public void DeathmatchKillToTheLastPointScoresTheKillerAndASelfBlastKillCostsAPoint()
	{
		PlayerCharacter[] pc = Start(2, "Deathmatch");
		Assert.IsType<Overrule.GameTypes.Deathmatch>(Manager.CurrentGameType);
		// Four light punches leave 20 health and score nothing; the fifth punch kills and gives
		// the killer 5.
		for (int i = 0; i < 4; i++)
			Punch(0, pc[1], 0.1f);
		Assert.Equal(20f, pc[1].Health);
		Assert.Equal(new[] { 0, 0 }, Scores(pc));
		Punch(0, pc[1], 0.1f);
		Assert.False(pc[1].HasHealth);
		Assert.Equal(new[] { 5, 0 }, Scores(pc));

		Until(() => pc[1].HasHealth && !pc[1].InRespawn, 400);
		Punch(1, pc[0], 1.6f);
		Punch(1, pc[0], 0.1f);
		Assert.Equal(15f, pc[0].Health);
		pc[1].SetPlayerPosition(pc[0].transform.position + Vector3.right);
		Tap(0, InputControlType.Action4);
		Seconds(0.5f);
		Assert.False(pc[0].HasHealth);
		Assert.True(pc[1].HasHealth);
		// Player 0's own throw kills player 0 while player 1 beside survives, and the self kill
		// takes player 0 from 5 back to 0.
		Assert.Equal(new[] { 0, 0 }, Scores(pc));
		NoExceptions();
	}

	[Fact]
	public void TeamGameAwardsTheWholeTeam()
	{
		PlayerCharacter[] pc = Start(4);
		Give(pc[0], "TeamsOn");
		Play(0);
		Enter(pc[0], Find<Hill>());
		Seconds(1.5f);
		// After 1.5 s on the hill, each player in GetPlayerTeam(pc[0]) must have 5 and every other
		// player 0.
		Assert.All(pc, p => Assert.Equal(Manager.GetPlayerTeam(pc[0]).Contains(p) ? 5 : 0, p.Player.Score));
		NoExceptions();
	}
}

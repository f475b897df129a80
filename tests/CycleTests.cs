/*
 * Checks the cycle entities of the first room against the clock of their cycle, read through
 * GetTime and changed through SetTime and SetCycleState. Each test starts a fresh run in the
 * constructor. WaitForTime then steps single frames until the "gears" clock passes a mark. The
 * tests cover the moving block, the spinners that turn around it or ride a track, the time
 * switches, the preview, the bubble backdrop, and how unknown cycles, negative times and a death
 * behave.
 */
using System;
using System.Linq;
using System.Reflection;
using Celeste;
using CelesteSMB.Deco;
using CelesteSMB.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;
using static CelesteSMB.Entities.CycleController;

/// <summary>The first room of the first pack, Caves, holds the cycle "gears" and its entities.</summary>
public class CycleTests : Play
{
	public CycleTests()
	{
		OpenCard();
		StartRun();
	}

	private static void WaitForTime(float time)
	{
		// Gives up after 600 frames, so a clock that stops or runs backwards cannot loop forever.
		for (int frame = 0; frame < 600 && GetTime("gears") < time; frame++)
			Do("wait 1");
	}

	private static Solid Block => Level.Tracker.GetEntity<CycleBlock>();

	[Fact]
	public void TheBlockPausesThenMovesToItsNextNodeAndBack()
	{
		// The block stays at x 120 until about 2 s, is partway along at 2.5 s, reaches its next
		// node at x 200 by 3 s and is back at 120 by 4 s.
		WaitForTime(2.05f);
		Assert.Equal(120, Block.X);
		WaitForTime(2.5f);
		Assert.InRange(Block.X, 121, 199);
		WaitForTime(3.02f);
		Assert.Equal(200, Block.X, 0.01);
		WaitForTime(4.02f);
		Assert.Equal(120, Block.X, 0.01);
	}

	[Fact]
	public void TheRotateSpinnersTurnWithTheCycleAroundTheirBlockHalfATurnApartByTheirOffset()
	{
		CycleSpinner[] spinners = Level.Tracker.GetEntities<CycleSpinner>().Cast<CycleSpinner>().ToArray();
		foreach (float time in new[] { 2.5f, 3.3f })
		{
			WaitForTime(time);
			// The block's centre is taken 16, 8 from its position. The first spinner must sit 28
			// from that centre at an angle that turns by pi per second of cycle time, a quarter
			// turn behind. The second spinner is the first one mirrored through the centre.
			Vector2 center = Block.Position + new Vector2(16, 8);
			Assert.Equal(28, Vector2.Distance(center, spinners[0].Position), 0.01);
			float turned = MathHelper.WrapAngle(Calc.Angle(center, spinners[0].Position) + MathHelper.PiOver2 - MathHelper.Pi * GetTime("gears"));
			Assert.InRange(Math.Abs(turned), 0, 0.1);
			Assert.Equal(0, Vector2.Distance(center * 2 - spinners[0].Position, spinners[1].Position), 0.01);
		}
	}

	[Fact]
	public void ATrackSpinnerStandsOnItsFirstNodeUntilItsCycleMovesItAndOnTheNodeATimeJumpStopsAt()
	{
		Level.Reload();
		Do("wait 1");
		Assert.Equal(new[] { new Vector2(240, 90), new Vector2(240, 110), new Vector2(240, 130) },
			Level.Tracker.GetEntities<CycleTrackSpinner>().Select(s => s.Position));
		// Moving the clock this way makes the track spinners jump from x 240 to x 300 on the next
		// frame.
		SetTime(-1.05f);
		Do("wait 1");
		Assert.Equal(new[] { new Vector2(300, 90), new Vector2(300, 110), new Vector2(300, 130) },
			Level.Tracker.GetEntities<CycleTrackSpinner>().Select(s => s.Position));
	}

	[Fact]
	public void ATrackSpinnerKillsThePlayerAndStops()
	{
		CycleTrackSpinner spinner = Level.Tracker.GetEntity<CycleTrackSpinner>();
		WaitForTime(0.5f);
		// Putting the player 5 below the spinner kills it within one frame; the spinner then keeps
		// its place for the next 20 frames.
		Player.Position = spinner.Position + new Vector2(0, 5);
		Do("wait 1");
		Assert.Null(Player);
		Vector2 stopped = spinner.Position;
		Do("wait 20");
		Assert.Equal(stopped, spinner.Position);
	}

	[Fact]
	public void ASwitchSetsItsCycleStateAndPressesTheSwitchesOfThatCycleAndStateOnly()
	{
		TimeSwitch[] switches = Level.Tracker.GetEntities<TimeSwitch>().Cast<TimeSwitch>().OrderBy(s => s.X).ToArray();
		// At first the middle switch is the pressed, non-collidable one.
		Assert.Equal((true, false, true), (switches[0].Collidable, switches[1].Collidable, switches[2].Collidable));
		// Dashing up hits the leftmost switch: gears goes to Rewind while belt keeps Playing, and
		// the middle switch comes back up.
		Do("dash up", "wait 10");
		Assert.Equal((CycleState.Rewind, CycleState.Playing), (GetCycleState("gears"), GetCycleState("belt")));
		Assert.Equal((false, true, true), (switches[0].Collidable, switches[1].Collidable, switches[2].Collidable));

		float time = GetTime("gears");
		Do("wait 1");
		float easing = GetTime("gears") - time;
		Do("wait 60");
		time = GetTime("gears");
		Do("wait 1");
		// The first frame after the switch eases in, and a minute later the clock runs back by
		// 2/60 a frame, twice normal speed.
		Assert.InRange(easing, -1.9f / 60, 0.9f / 60);
		Assert.Equal(-2f / 60, GetTime("gears") - time, 0.0001);

		// Standing on the middle switch sets gears back to Playing.
		Player.Position = new Vector2(switches[1].Center.X, switches[1].Top);
		Do("wait 2");
		Assert.Equal(CycleState.Playing, GetCycleState("gears"));
	}

	[Fact]
	public void ThePreviewRunsItsOwnTimeAndLeavesTheRealOne()
	{
		WaitForTime(0.5f);
		float real = GetTime("gears");
		int timer = ArcadeController.Timer;
		StartPreview();
		Do("wait 30");
		// Through the 30 preview frames the clock reads 0.5 and the arcade timer does not move;
		// stopping the preview restores the exact real time.
		Assert.Equal(0.5f, GetTime("gears"), 0.001);
		Assert.Equal(timer, ArcadeController.Timer);
		StopPreview();
		Assert.Equal(real, GetTime("gears"));
		SetTime(0.25f);
		// The time that was set reads back negated.
		Assert.Equal(-0.25f, GetTime("gears"));
	}

	[Fact]
	public void TheBubblesDriftUpWithTheWindAndWrap()
	{
		Backdrop bubbles = Level.Backgrounds.Single();
		// Reads the private bubbles array by reflection and takes each element's public position
		// field.
		Vector2[] Positions() => ((Array)typeof(Bubbles).GetField("bubbles", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bubbles))
			.Cast<object>().Select(b => (Vector2)b.GetType().GetField("position").GetValue(b)).ToArray();
		Level.Wind = new Vector2(300, 0);
		Vector2[] before = Positions();
		Do("wait 1");
		Vector2[] after = Positions();
		Assert.Equal(25, after.Length);
		for (int i = 0; i < 25; i++)
		{
			// A wind of 300 moves each bubble 5 along x in one 1/60 s frame, wrapping at 330; in y
			// each bubble rises, or has wrapped to below 150.
			Assert.Equal((before[i].X + 5) % 330, after[i].X, 0.01);
			Assert.True(after[i].Y < before[i].Y || after[i].Y > 150);
			Assert.InRange(after[i].Y, 0, 190);
		}
	}

	[Fact]
	public void NegativeTimeWrapsUnknownCyclesStayStoppedNoneFollowsTheSceneAndAReloadRestarts()
	{
		// Since a set time reads back negated, this gives a time of -5, and the block must still
		// stand on a node, at x 200.
		SetTime(5);
		Do("wait 1");
		Assert.Equal(200, Block.X, 0.01);

		SetCycleState("nope", CycleState.Rewind);
		// An unknown cycle ignores the state it is given and stays at 0 and Stopped, while "none"
		// follows the level's TimeActive and stays Playing.
		Assert.Equal((0f, CycleState.Stopped), (GetTime("nope"), GetCycleState("nope")));
		SetCycleState("none", CycleState.Rewind);
		Assert.Equal((Level.TimeActive, CycleState.Playing), (GetTime("none"), GetCycleState("none")));

		WaitForTime(1);
		Do("die", "wait 40");
		// After the death and reload, the gears clock has started again from 0 or more and is
		// still rising 10 frames later.
		float restarted = GetTime("gears");
		Do("wait 10");
		Assert.InRange(restarted, 0, GetTime("gears") - 0.01f);
	}
}

/*
 * Drives scripted runs through the Play helpers and checks the timer, lives, berries, score,
 * continues, heart tally and death menu, plus what the save keeps. Do returns text that the tests
 * match.
 */
using Celeste;
using CelesteSMB;
using CelesteSMB.Entities;
using Xunit;

public class RunTests : Play
{
	/// <summary>The time left in hundredths of a second, which the tally counts.</summary>
	private static int Bonus(int frames) => frames / 60 * 100 + frames * 100 / 60 % 100;

	[Fact]
	public void TheTimerCountsDownKillsAtZeroRefillsOnReloadAndIsMarkedByAPauseOrAnAssist()
	{
		OpenCard(1);
		StartRun();
		int before = ArcadeController.Timer;
		// The timer counts frames. After 60 frames the text shows one second less, zero-padded to
		// three digits, so 1200 frames show "019".
		Assert.StartsWith($"0{before / 60 - 1:00} |", Do("wait 60"));
		Assert.Equal(before - 60, ArcadeController.Timer);
		// Letting the timer reach zero costs a life, leaving 2, and the reload refills it.
		Do($"wait {ArcadeController.Timer}");
		Assert.Equal(2, ArcadeController.Lives);
		Do("wait 40");
		Assert.True(ArcadeController.Timer > 1150);

		Assert.False(ArcadeController.DidPause);
		Do("pause");
		Assert.True(ArcadeController.DidPause);
		Do("confirm", "wait 1");
		ArcadeController.DidPause = false;
		// After DidPause is cleared, turning on the invincibility assist sets it again within one
		// frame.
		SaveData.Instance.Assists.Invincible = true;
		Do("wait 1");
		Assert.True(ArcadeController.DidPause);
	}

	[Fact]
	public void BreakingTheHeartTalliesTheBonusBanksBerriesUnlocksAndSkipsARoomForGreen()
	{
		OpenCard(1);
		StartRun();
		Do("dash right", "wait 60");
		int left = ArcadeController.Timer;
		// Warp and speed each double the bonus, so the total is four times the time bonus.
		Assert.Contains($"Time: {Bonus(left):D5} | Warp:    x2 | Speed:    x2 | Total: {Bonus(left) * 4:D5}", Do("wait 120"));
		Do("wait 120");
		Assert.Equal(Bonus(left) * 4, ArcadeController.Score);
		Assert.Equal(11, ArcadeController.StrawberryCount);
		Assert.True(SMBModule.PublicSaveData.IsUnlocked("SMBPackMeadow", 2));
		// After the heart, the next room shown is Last Hill in m3, so m2 is passed over.
		Assert.Contains("Last Hill", Do("wait 100"));
		Assert.Equal("m3", Level.Session.Level);

		SMBModule.CurrentPack.RoomNames.Remove("m3");
		Level.Reload();
		Assert.Contains("Last Hill", Do("wait 60"));
	}

	[Fact]
	public void FinishingThePackSavesItsRecordsAndReopensTheCard()
	{
		OpenCard(1);
		StartRun();
		Assert.Equal("Area complete", Do("dash right", "wait 400", "dash right", "wait 400"));
		int score = ArcadeController.Score;
		Assert.StartsWith($"Meadow | High score: {score:n0}", Do("confirm", "wait 1"));
		Assert.False(SMBModule.IsInGame);

		// Booting again from the saved state shows that the score, a zero death record and the
		// unlock were kept.
		Host.Boot(save);
		Assert.Equal(score, SMBModule.PublicSaveData.GetHighscore("SMBPackMeadow"));
		Assert.Equal(0, SMBModule.PublicSaveData.GetDeathRecord("SMBPackMeadow"));
		Assert.True(SMBModule.PublicSaveData.IsUnlocked("SMBPackMeadow", 2));
	}

	[Fact]
	public void DeathsTakeLivesAndBerriesAndTheLastOpensTheDeathMenuWhoseChoicesDoTheirPart()
	{
		OpenCard(1);
		StartRun();
		Do("dash up", "wait 20");
		Assert.Equal(1, ArcadeController.StrawberryTemp);
		Do("die", "wait 40");
		Assert.Equal((0, 2), (ArcadeController.StrawberryTemp, ArcadeController.Lives));
		string[] lastLife = { "die", "wait 40", "die", "wait 40" };
		Assert.Contains("Game over | Continues: 4 | > Continue | Restart | Finish", Do(lastLife));
		Assert.Equal(3, ArcadeController.Deaths);
		Assert.Contains("> Continue | Restart", Do("confirm", "down", "confirm"));

		Do("confirm", "confirm", "wait 40");
		// Continue spends one of the four continues and restores three lives.
		Assert.Equal((3, 3), (ArcadeController.Lives, ArcadeController.Continues));
		Assert.NotNull(Player);

		Do(lastLife);
		Do("die", "wait 40", "down", "confirm", "confirm", "wait 100");
		// Restart refills continues to four and returns to m1.
		Assert.Equal((3, 4, "m1"), (ArcadeController.Lives, ArcadeController.Continues, Level.Session.Level));

		Do(lastLife);
		Assert.Equal("Area complete", Do("die", "wait 40", "down", "down", "confirm", "confirm", "wait 40"));
	}

	[Fact]
	public void FiftyBankedBerriesGiveALife()
	{
		OpenCard(1);
		StartRun();
		// The 39 unbanked berries plus the 11 banked at the heart reach 50, which adds a fourth
		// life.
		ArcadeController.StrawberryTemp = 39;
		Do("dash right", "wait 400");
		Assert.Equal((50, 4), (ArcadeController.StrawberryCount, ArcadeController.Lives));
	}

	[Fact]
	public void TheTallyCountsLateTimeOnceInTrainingAndNothingInRelaxed()
	{
		SMBModule.PublicSaveData.Unlock("SMBPackMeadow", 1);
		OpenCard();
		// Unlocking room 1 lets the menu start m2 on its own. Its record is kept under that room's
		// key.
		Do("left", "wait 20", "confirm", "wait 30", "right", "down", "right", "confirm", "wait 1000", "dash right", "wait 60");
		int left = ArcadeController.Timer;
		Do("wait 300");
		// Here the time bonus is counted once, with no multiplier.
		Assert.Equal(Bonus(left), SMBModule.PublicSaveData.GetHighscore("ElmeRix/Meadow_m2"));
		Assert.True(SMBModule.PublicSaveData.GetBestTime("ElmeRix/Meadow_m2") < 1800);
		Assert.Equal("m2", Level.Session.Level);

		Do("pause", "down", "confirm", "wait 1", "right", "wait 20", "right", "wait 20");
		StartRun(1);
		// A run started with 1 still banks the 11 berries but adds no score.
		Do("dash right", "wait 400");
		Assert.Equal((0, 11, "m3"), (ArcadeController.Score, ArcadeController.StrawberryCount, Level.Session.Level));
	}

	[Fact]
	public void TheHeartBouncesAPlayerWithADashLeftAndBreaksForOneWithout()
	{
		OpenCard(1);
		StartRun();
		EndHeart heart = Level.Tracker.GetEntity<EndHeart>();
		Player player = Player;
		player.Position = new Microsoft.Xna.Framework.Vector2(heart.Left - 5, 178);
		player.Speed = new Microsoft.Xna.Framework.Vector2(60, 0);
		Do("wait 5");
		// With a dash left, the player is pushed back and the heart stays collidable.
		Assert.True(player.Speed.X < 0 && heart.Collidable);

		player.Position = new Microsoft.Xna.Framework.Vector2(heart.Left - 5, 178);
		player.Speed = new Microsoft.Xna.Framework.Vector2(60, 0);
		player.Dashes = 0;
		Do("wait 5");
		Assert.False(heart.Collidable);
	}
}

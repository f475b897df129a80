/*
 * Drives the pack card through the test host's input commands, checking the text the card shows,
 * the pack and mode it saves, and the room and lives a run starts with.
 */
using CelesteSMB;
using CelesteSMB.Entities;
using Xunit;

public class CardTests : Play
{
	[Fact]
	public void TheArcadeAreaOpensTheCardWhichTurnsBothWaysAndSavesTheCentrePack()
	{
		Assert.Contains("< Caves >", Do("wait 1"));
		string card = OpenCard();
		Assert.StartsWith("Caves |", card);
		Assert.EndsWith("Super Arcade", card);
		Assert.Equal("SMBPackCaves", SMBModule.PublicSaveData.PackName);

		Assert.StartsWith("Training |", Do("left", "wait 20"));
		Assert.Equal("Training", SMBModule.PublicSaveData.PackName);
		Assert.StartsWith("Caves |", Do("right", "wait 20"));
		// Turning right twice from Caves comes back to Training, so turning wraps around the
		// packs.
		Do("right", "wait 20");
		Assert.StartsWith("Training |", Do("right", "wait 20"));

		Assert.Equal("< Super Arcade >", Do("cancel", "wait 20"));
	}

	[Fact]
	public void ModesCycleAndStartTheRunAtTheFirstRoomWithTheirLives()
	{
		OpenCard(1);
		Assert.Contains("< Arcade > | High score: 0", Do("confirm", "wait 30"));
		Assert.Contains("< Explore > | Unlimited lives, no records of deaths.", Do("left"));
		Assert.Contains("< Arcade >", Do("right"));
		StartRun();
		Assert.Equal("m1", Level.Session.Level);
		// Arcade mode starts with 3 lives and 4 continues in the first pack's first room, m1.
		Assert.Equal(3, ArcadeController.Lives);
		Assert.Equal(4, ArcadeController.Continues);
		Assert.Same(SMBModule.smbPacks["SMBPackMeadow"], SMBModule.CurrentPack);

		Do("pause", "down", "confirm", "wait 2");
		StartRun(1);
		Assert.Equal(GameplayType.Relaxed, SMBModule.PublicSaveData.type);
		// Explore mode, whose card line promises unlimited lives, starts the run with Lives at -1.
		Assert.Equal(-1, ArcadeController.Lives);
	}

	[Fact]
	public void TrainingSkipsLockedRoomsAndStartsAtTheChosenRoom()
	{
		SMBModule.PublicSaveData.Unlock("SMBPackMeadow", 2);
		OpenCard();
		Do("left", "wait 20", "confirm", "wait 30");
		// With this unlock, one step right from First Steps lands on Last Hill, and confirming
		// starts the run in room m3.
		Assert.Contains("< Meadow > | < First Steps > | 0.00 - 0", Do("right", "down"));
		Assert.Contains("< Last Hill >", Do("right"));
		Do("confirm", "wait 100");
		Assert.Equal("m3", Level.Session.Level);
		Assert.Equal(-1, ArcadeController.Lives);
	}
}

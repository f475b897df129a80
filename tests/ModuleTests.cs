/*
 * Checks that loading the mod lists its packs with Training last, and that save records keep only
 * the better value per key, starting from unset defaults.
 */
using CelesteSMB;
using CelesteSMB.SaveInfo;
using Xunit;

public class ModuleTests : Play
{
	[Fact]
	public void LoadingTheModReadsThePacksInOrderWithTrainingLast()
	{
		Assert.Equal(new[] { "SMBPackCaves", "SMBPackMeadow", "Training" }, SMBModule.smbKeys);
		Assert.Equal("SMBPackMeadow", SMBModule.smbPacks["SMBPackMeadow"].PackID);
		Assert.Equal(new[] { "m1", "m2", "m3" }, SMBModule.smbPacks["SMBPackMeadow"].RoomNames);
	}

	[Fact]
	public void SaveDataKeepsTheBetterRecordAndStartsEmpty()
	{
		SMBSaveData save = SMBModule.PublicSaveData;
		Assert.Equal(0, save.GetHighscore("p"));
		save.SetHighscore("p", 500);
		save.SetHighscore("p", 200);
		Assert.Equal(500, save.GetHighscore("p"));

		// An unset best time reads above any real run, so the first time is recorded; after that a
		// slower time is ignored.
		Assert.True(save.GetBestTime("r") / 60 > 59940);
		save.SetBestTime("r", 900);
		save.SetBestTime("r", 1200);
		Assert.Equal(900, save.GetBestTime("r"));

		// -1 marks no record, and 0 still replaces 4 because fewer deaths win.
		Assert.Equal(-1, save.GetDeathRecord("p"));
		save.SetDeathRecord("p", 4);
		save.SetDeathRecord("p", 6);
		Assert.Equal(4, save.GetDeathRecord("p"));
		save.SetDeathRecord("p", 0);
		Assert.Equal(0, save.GetDeathRecord("p"));

		Assert.False(save.IsUnlocked("p", 2));
		save.Unlock("p", 2);
		save.Unlock("p", 2);
		Assert.True(save.IsUnlocked("p", 2));
		Assert.False(save.IsUnlocked("q", 2));
	}
}

using System;
using System.IO;
using System.Linq;
using Celeste;
using Monocle;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test boots the host with a fresh save folder and plays by typed commands.</summary>
public abstract class Play : IDisposable
{
	protected readonly string save = Path.Combine(Path.GetTempPath(), "smb-test-" + Guid.NewGuid());

	protected Play() => Host.Boot(save);

	/// <summary>Runs the commands and gives the screen after the last.</summary>
	protected static string Do(params string[] commands) => commands.Select(Host.Run).ToList().Last();

	protected static Level Level => Engine.Scene as Level;

	protected static Player Player => Level?.Tracker.GetEntity<Player>();

	/// <summary>From chapter select to the card, turned <paramref name="turns"/> to the right.</summary>
	protected static string OpenCard(int turns = 0)
	{
		string screen = Do("right", "confirm", "wait 40");
		for (int i = 0; i < turns; i++)
			screen = Do("right", "wait 20");
		return screen;
	}

	/// <summary>Confirms the centre pack, turns the mode right <paramref name="modeTurns"/> times and
	/// starts; the level is running once it returns.</summary>
	protected static string StartRun(int modeTurns = 0)
	{
		Do("confirm", "wait 30");
		for (int i = 0; i < modeTurns; i++)
			Do("right");
		return Do("confirm", "wait 100");
	}

	public void Dispose()
	{
		if (Directory.Exists(save))
			Directory.Delete(save, true);
	}
}

using System;
using System.Collections.Generic;
using Celeste.Mod;

namespace CelesteSMB.SaveInfo;

/// <summary>
/// Per save file: the chosen pack and mode, and the records kept per pack key or per map and room.
/// Every setter keeps the better of the stored and the new value.
/// </summary>
public class SMBSaveData : EverestModuleSaveData
{
	/// <summary>
	/// The best time of a room never finished. The card shows it as 0.00, and any finish beats it.
	/// </summary>
	public const int NoBestTime = 3600000;

	public string PackName { get; set; }
	public GameplayType type { get; set; }
	public Dictionary<string, int> Highscores { get; set; } = new();
	public Dictionary<string, int> BestTimes { get; set; } = new();
	public Dictionary<string, int> DeathRecords { get; set; } = new();
	public Dictionary<string, List<int>> UnlockedRooms { get; set; } = new();

	public int GetHighscore(string key) => Highscores.GetValueOrDefault(key);

	public void SetHighscore(string key, int score) => Highscores[key] = Math.Max(score, GetHighscore(key));

	public int GetBestTime(string key) => BestTimes.GetValueOrDefault(key, NoBestTime);

	public void SetBestTime(string key, int frames) => BestTimes[key] = Math.Min(frames, GetBestTime(key));

	/// <summary>
	/// -1 means the pack was never finished; 0 means it was finished without dying.
	/// </summary>
	public int GetDeathRecord(string key) => DeathRecords.GetValueOrDefault(key, -1);

	public void SetDeathRecord(string key, int deaths) =>
		DeathRecords[key] = GetDeathRecord(key) < 0 ? deaths : Math.Min(deaths, GetDeathRecord(key));

	public void Unlock(string key, int room)
	{
		if (!IsUnlocked(key, room))
		{
			if (!UnlockedRooms.ContainsKey(key))
				UnlockedRooms[key] = new List<int>();
			UnlockedRooms[key].Add(room);
		}
	}

	public bool IsUnlocked(string key, int room) => UnlockedRooms.TryGetValue(key, out List<int> rooms) && rooms.Contains(room);
}

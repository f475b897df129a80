using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Celeste;
using Celeste.Mod;
using CelesteSMB.Entities;
using CelesteSMB.SaveInfo;
using Microsoft.Xna.Framework;

namespace CelesteSMB;

/// <summary>
/// The module that Everest loads. It reads the packs, keeps the save data, opens the arcade card
/// from chapter select and joins a run's entities, deaths and lives to the level.
/// </summary>
public class SMBModule : EverestModule
{
	public static SMBModule Instance;

	/// <summary>
	/// Pack keys in ordinal order, then "Training", which the card and Training expect last.
	/// </summary>
	public static List<string> smbKeys = new List<string>();
	public static Dictionary<string, SMBPackData> smbPacks = new Dictionary<string, SMBPackData>();

	/// <summary>
	/// The pack of the run in progress. ArcadeController.Start sets it and the card clears it when
	/// it reopens, so a run lasts while it is set.
	/// </summary>
	public static SMBPackData CurrentPack;
	public static bool IsInGame => CurrentPack != null;

	public override Type SaveDataType => typeof(SMBSaveData);
	public static SMBSaveData PublicSaveData => (SMBSaveData)Instance._SaveData;

	public SMBModule()
	{
		Instance = this;
	}

	public override void Load()
	{
		On.Celeste.OuiChapterPanel.Enter += OuiChapterPanel_Enter;
		On.Celeste.Level.LoadLevel += Level_LoadLevel;
		On.Celeste.Player.Die += Player_Die;
	}

	public override void Unload()
	{
		On.Celeste.OuiChapterPanel.Enter -= OuiChapterPanel_Enter;
		On.Celeste.Level.LoadLevel -= Level_LoadLevel;
		On.Celeste.Player.Die -= Player_Die;
	}

	/// <summary>
	/// Reads SMBPacks.yaml of the mod content: pack keys, each with a seven-character prefix that
	/// the card drops to build its dialog keys.
	/// </summary>
	public override void LoadContent(bool firstLoad)
	{
		smbPacks = new Dictionary<string, SMBPackData>();
		if (Everest.Content.TryGet("SMBPacks", out ModAsset asset) && asset.TryDeserialize(out Dictionary<string, SMBPackData> packs))
		{
			foreach (KeyValuePair<string, SMBPackData> pack in packs)
			{
				pack.Value.Process(pack.Key);
				smbPacks[pack.Key] = pack.Value;
			}
		}
		smbKeys = smbPacks.Keys.OrderBy(key => key, StringComparer.Ordinal).ToList();
		smbKeys.Add("Training");
	}

	/// <summary>
	/// The arcade's area opens the card in place of the chapter panel.
	/// </summary>
	private static IEnumerator OuiChapterPanel_Enter(On.Celeste.OuiChapterPanel.orig_Enter orig, OuiChapterPanel self, Oui from)
	{
		if (AreaData.Get(SaveData.Instance.LastArea).SID != "ElmeRix/MENUSTART")
			return orig(self, from);
		self.Overworld.Goto<SMBMenu>();
		return Enumerable.Empty<object>().GetEnumerator();
	}

	/// <summary>
	/// Each room load clears the cycles before the room's controllers register. A run's first load
	/// adds its global controller and HUD, which room changes and reloads keep.
	/// </summary>
	private static void Level_LoadLevel(On.Celeste.Level.orig_LoadLevel orig, Level self, Player.IntroTypes playerIntro, bool isFromLoader)
	{
		CycleController.OnStart();
		if (isFromLoader && IsInGame)
		{
			self.Add(new ArcadeController());
			self.Add(new ArcadeTimer());
			self.Add(new ScoreDisplay());
			self.Add(new StrawberryDisplay());
			if (ArcadeController.Lives != -1)
				self.Add(new LivesCountDisplay());
		}
		orig(self, playerIntro, isFromLoader);
	}

	/// <summary>
	/// In a run each death counts and loses the room's unbanked berries. With limited lives it takes
	/// one, and the death that leaves none opens the death menu instead of reloading the room.
	/// </summary>
	private static PlayerDeadBody Player_Die(On.Celeste.Player.orig_Die orig, Player self, Vector2 direction, bool evenIfInvincible, bool registerDeathInStats)
	{
		Level level = self.SceneAs<Level>();
		PlayerDeadBody body = orig(self, direction, evenIfInvincible, registerDeathInStats);
		if (body != null && IsInGame)
		{
			ArcadeController.Deaths++;
			ArcadeController.StrawberryTemp = 0;
			if (ArcadeController.Lives > 0 && --ArcadeController.Lives == 0)
				body.DeathAction = () => level.Add(new SMBDeathMenu());
		}
		return body;
	}
}

/*
 * Overworld screen for choosing a pack and how to play it before starting an arcade run. Three
 * bookmark tabs show the previous, current and next pack; left and right rotate them through the
 * Swap animation, and the centre tab's key is written back to the save data as the chosen pack.
 * Confirming opens the card: the Training tab shows pack and room pickers, any other tab a
 * gameplay-type picker, and a second confirm calls ArcadeController.Start through StartRoutine.
 * packStart records which stage is open, interactions blocks input while animations run, and
 * height drives the card's size and what Render draws.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Celeste;
using CelesteSMB.Entities;
using Monocle;

namespace CelesteSMB;

public class SMBMenu : Oui
{
	/// <summary>
	/// On-screen resting place of the panel; ClosePosition lies off to the right and is the other
	/// end of the slide in Enter and LeaveRoutine.
	/// </summary>
	public static Vector2 OpenPosition => new Vector2(1070, 100);
	public static Vector2 ClosePosition => new Vector2(2220, 100);
	/// <summary>
	/// Visible card height in pixels, animated between ClosedHeight and OpenHeight or
	/// TrainingHeight; Render crops the card texture and places the text rows and tabs from it.
	/// </summary>
	private float height = 300;

	public override void Added(Scene scene)
	{
		base.Added(scene);
	}

	/// <summary>
	/// Builds the three tabs around the saved pack, falling back to the first key when the saved
	/// name is not in smbKeys, and writes the chosen key back so the save data names a listed pack.
	/// Neighbours wrap: with 5 keys and index 0 the left tab gets key 4 and the right tab key 1.
	/// </summary>
	private void initBookmarks()
	{
		bookmarks = new Bookmark[3];
		packIndex = 0;
		if (SMBModule.smbKeys.Contains(SMBModule.PublicSaveData.PackName))
		{
			packIndex = SMBModule.smbKeys.IndexOf(SMBModule.PublicSaveData.PackName);
		}
		SMBModule.PublicSaveData.PackName = SMBModule.smbKeys[packIndex];

		bookmarks[0] = new Bookmark(SMBModule.smbKeys[(packIndex+SMBModule.smbKeys.Count-1)%SMBModule.smbKeys.Count])
		{
			Position = new Vector2(220, BG_HEIGHT),
			depth = 0
		};
		bookmarks[1] = new Bookmark(SMBModule.smbKeys[packIndex])
		{
			Position = new Vector2(420, 20),
			depth = 1
		};
		bookmarks[2] = new Bookmark(SMBModule.smbKeys[(packIndex+1)%SMBModule.smbKeys.Count])
		{
			Position = new Vector2(620, BG_HEIGHT),
			depth = 0
		};
		// loaded lets Render draw and interactions lets Update take input.
		interactions = true;
		loaded = true;
		Visible = true;
	}

	public override bool IsStart(Overworld overworld, Overworld.StartMode start)
	{
		// When IsInGame is set and the player finished or quit a level, the screen reopens
		// directly in place with the card closed and all training choices cleared.
		if ((start == Overworld.StartMode.AreaComplete || start == Overworld.StartMode.AreaQuit) && SMBModule.IsInGame)
		{
			initBookmarks();
			packStart = null;
			height = ClosedHeight;
			interactions = true;
			Focused = true;
			trainingPack = null;
			trainingLevel = null;
			trainingPackIndex = 0;
			trainingLevelIndex = 0;
			trainingSelection = 0;
			Position = OpenPosition;
			SMBModule.CurrentPack = null;
			return true;
		}

		return base.IsStart(overworld, start);
	}
	
	/// <summary>
	/// Animates one step of the tab carousel. A positive direction rotates the array left, [a,b,c]
	/// to [b,c,a], so the right tab moves to the centre and the left tab, already replaced by
	/// Update with the new next pack, wraps to the right; a negative one rotates right, [a,b,c] to
	/// [c,a,b]. The wrapping tab is bgSwapY and gets a vertical bob in addition to its slide.
	/// </summary>
	private IEnumerator Swap(int direction)
	{
		if (direction == 0)
			yield break;
		// Snaps the tabs to their rest positions so every swap starts from the same layout.
		bookmarks[0].Position = new Vector2(220, BG_HEIGHT);
		bookmarks[1].Position = new Vector2(420, 20);
		bookmarks[2].Position = new Vector2(620, BG_HEIGHT);
		Bookmark toBack = bookmarks[1];
		
		Bookmark toFront;
		Bookmark bgSwapY;
		Bookmark toLeft;
		Bookmark toCenter;
		Bookmark toRight;
		if (direction > 0)
		{
			toFront = bookmarks[2];
			
			bgSwapY = bookmarks[0];
			toLeft = bookmarks[1];
			toCenter = bookmarks[2];
			toRight = bookmarks[0];
			
			Bookmark swap = bookmarks[0];
			bookmarks[0] = bookmarks[1];
			bookmarks[1] = bookmarks[2];
			bookmarks[2] = swap;
		}
		else
		{
			toFront = bookmarks[0];
			
			bgSwapY = bookmarks[2];
			toLeft = bookmarks[2];
			toCenter = bookmarks[0];
			toRight = bookmarks[1];
			
			Bookmark swap = bookmarks[0];
			bookmarks[0] = bookmarks[2];
			bookmarks[2] = bookmarks[1];
			bookmarks[1] = swap;
		}

		float fromLeft = toLeft.Position.X;
		float fromCenter = toCenter.Position.X;
		float fromRight = toRight.Position.X;
		
		// f approaches 1 at six units per second, so a swap lasts about a sixth of a second.
		for (float f = 0; f < 1; f = Calc.Approach(f, 1, Engine.DeltaTime*6f))
		{
			toLeft.Position.X = MathHelper.Lerp(fromLeft, 220, f);
			toCenter.Position.X = MathHelper.Lerp(fromCenter, 420, f);
			toRight.Position.X = MathHelper.Lerp(fromRight, 620, f);
			
			// SineMap of f times pi is zero at both ends and peaks mid-swap, so the wrapping tab
			// rises by up to 40 pixels and settles back.
			bgSwapY.Position.Y = BG_HEIGHT - Calc.SineMap(f * MathHelper.Pi, -40, 40);

			// The tab coming forward overshoots with BigBackOut plus a larger bob, and the one
			// going back dips with BigBackIn. Their depths cross near f = 0.5, which is where
			// Render moves them between the behind-card and in-front-of-card passes.
			toFront.Position.Y = MathHelper.Lerp(BG_HEIGHT, 20, Ease.BigBackOut(f)) + Calc.SineMap(f * MathHelper.Pi, -60, 60);

			toBack.Position.Y = MathHelper.Lerp(20, BG_HEIGHT, Ease.BigBackIn(f)) + Calc.SineMap(f * MathHelper.Pi, -20, 20);
			
			toFront.depth = MathHelper.Lerp(0, 1, f);
			toBack.depth = MathHelper.Lerp(1, 0, f);
			yield return null;
		}
		// The loop stops before running at f = 1, so the exact end values are set here.
		toLeft.Position.X = 220;
		toCenter.Position.X = 420;
		toRight.Position.X = 620;
		
		toFront.Position.Y = 20;
		toBack.Position.Y = BG_HEIGHT;
		bgSwapY.Position.Y = BG_HEIGHT;
		
		// The chosen pack is saved only once the animation has ended.
		SMBModule.PublicSaveData.PackName = bookmarks[1].Key;
	}
	
	private Bookmark[] bookmarks;
	private int packIndex;


	public override void Awake(Scene scene)
	{
		base.Awake(scene);
	}

	

	private int trainingPackIndex;
	private int trainingLevelIndex;
	private int trainingSelection;
	private Coroutine swapRoutine;
	
	/// <summary>
	/// Handles input in three states: packStart null browses tabs, "Training" edits the training
	/// pack and room, and any other value edits the gameplay type. Nothing runs unless the screen
	/// is focused and interactions is set.
	/// </summary>
	public override void Update()
	{
		if (!Focused) return;
		base.Update();
		if (!interactions) return;
		if (packStart == null)
		{
			if (Input.MenuCancel.Pressed)
			{
				Input.MenuCancel.ConsumePress();
				Audio.Play("event:/ui/world_map/chapter/back");
				Overworld.Goto<OuiChapterSelect>();
			}

			// Left, right and confirm are ignored until the previous swap has finished, so Swap's
			// array rotation never overlaps another.
			if (swapRoutine == null || swapRoutine.Finished)
			{
				if (Input.MenuLeft.Pressed)
				{
					Input.MenuLeft.ConsumePress();
					// packIndex wraps: with 3 keys, 0 becomes 2, and slot 2 is replaced by key
					// (2+3-1)%3 = 1, the new left neighbour that Swap(-1) then moves to the left.
					packIndex--;
					if (packIndex < 0)
						packIndex = SMBModule.smbKeys.Count - 1;
					Bookmark t = bookmarks[2];
					bookmarks[2] = new Bookmark(SMBModule.smbKeys[(packIndex +SMBModule.smbKeys.Count-1)%SMBModule.smbKeys.Count]);
					bookmarks[2].Position = t.Position;
					Add(swapRoutine = new Coroutine(Swap(-1)));
					Audio.Play("event:/ui/world_map/chapter/tab_roll_left");
				}
				if (Input.MenuRight.Pressed)
				{
					Input.MenuRight.ConsumePress();
					packIndex++;
					if (packIndex >= SMBModule.smbKeys.Count)
						packIndex = 0;
					// Mirror of the left case: slot 0 gets the new right neighbour before Swap(1)
					// moves it to the right.
					Bookmark t = bookmarks[0];
					bookmarks[0] = new Bookmark(SMBModule.smbKeys[(packIndex+1)%SMBModule.smbKeys.Count]);
					bookmarks[0].Position = t.Position;
					Add(swapRoutine = new Coroutine(Swap(1)));
					Audio.Play("event:/ui/world_map/chapter/tab_roll_right");
				}

				if (Input.MenuConfirm.Pressed)
				{
					Input.MenuConfirm.ConsumePress();
					Audio.Play("event:/ui/world_map/chapter/level_select");
					packStart = bookmarks[1].Key;
					if (packStart == "Training")
					{
						// Training begins on the first key and its first room.
						trainingPack = SMBModule.smbKeys[0];
						trainingLevel = SMBModule.smbPacks[trainingPack].RoomNames[0];
						trainingPackIndex = 0;
						trainingLevelIndex = 0;
						trainingSelection = 0;
					}
					Add(new Coroutine(OpenOptions()));
				}
			}
		}
		else
		{
			if (packStart == "Training")
			{
				if (Input.MenuCancel.Pressed)
				{
					Input.MenuCancel.ConsumePress();
					packStart = null;
					Audio.Play("event:/ui/world_map/chapter/checkpoint_back");
					Add(new Coroutine(CloseOptions()));
				}
                
				if (Input.MenuLeft.Pressed)
				{
					Input.MenuLeft.ConsumePress();

					if (trainingSelection == 0)
					{
						// Cycles only over the first Count-1 keys: with 4 keys, index 0 goes to
						// (0+4-2)%3 = 2, and going right from 2 gives (2+1)%3 = 0. Changing pack
						// resets the room to index 0.
						trainingPackIndex = (trainingPackIndex + SMBModule.smbKeys.Count - 2) %
						                    (SMBModule.smbKeys.Count - 1);
						trainingPack = SMBModule.smbKeys[trainingPackIndex];
						trainingLevel = SMBModule.smbPacks[trainingPack].RoomNames[0];
						trainingLevelIndex = 0;
					}
					else
					{
						SMBPackData pd = SMBModule.smbPacks[trainingPack];
						// Steps back through the rooms with wrap, skipping rooms not unlocked for
						// this pack; room 0 always ends the loop, so it stops even when nothing
						// else is unlocked.
						do
						{
							trainingLevelIndex =
								(trainingLevelIndex + pd.RoomNames.Count - 1) % pd.RoomNames.Count;
						} while (trainingLevelIndex != 0 && !SMBModule.PublicSaveData.IsUnlocked(trainingPack,trainingLevelIndex));
						trainingLevel = pd.RoomNames[trainingLevelIndex];
					}
					Audio.Play("event:/ui/world_map/chapter/tab_roll_left");
				}

				if (Input.MenuRight.Pressed)
				{
					Input.MenuRight.ConsumePress();
					if (trainingSelection == 0)
					{
						trainingPackIndex =
							(trainingPackIndex + 1) % (SMBModule.smbKeys.Count-1);
						trainingPack = SMBModule.smbKeys[trainingPackIndex];
						trainingLevel = SMBModule.smbPacks[trainingPack].RoomNames[0];
						trainingLevelIndex = 0;
					}
					else
					{
						SMBPackData pd = SMBModule.smbPacks[trainingPack];
						do
						{
							trainingLevelIndex =
								(trainingLevelIndex + 1) % pd.RoomNames.Count;
						} while (trainingLevelIndex != 0 && !SMBModule.PublicSaveData.IsUnlocked(trainingPack,trainingLevelIndex));
						trainingLevel = pd.RoomNames[trainingLevelIndex];
					}
					Audio.Play("event:/ui/world_map/chapter/tab_roll_right");
				}

				if (Input.MenuUp.Pressed || Input.MenuDown.Pressed)
				{
					Input.MenuUp.ConsumePress();
					Input.MenuDown.ConsumePress();
					// Up and down both toggle between the pack row (0) and the room row (1).
					trainingSelection = trainingSelection == 0 ? 1 : 0;
					Audio.Play("event:/ui/world_map/chapter/tab_roll_right");
				}
				if (Input.MenuConfirm.Pressed)
				{
					Input.MenuConfirm.ConsumePress();
					Audio.Play("event:/ui/world_map/chapter/checkpoint_start");
					// Input stays blocked while the start is pending; only initBookmarks, IsStart
					// and the open and close routines set interactions back.
					interactions = false;
					Add(new Coroutine(StartRoutine()));
				}
			}
			else
			{
				if (Input.MenuCancel.Pressed)
				{
					Input.MenuCancel.ConsumePress();
					packStart = null;
					Audio.Play("event:/ui/world_map/chapter/checkpoint_back");
					Add(new Coroutine(CloseOptions()));
				}
                
				if (Input.MenuLeft.Pressed)
				{
					Input.MenuLeft.ConsumePress();
					// Adding 2 modulo 3 steps back through the three gameplay types: 0 goes to 2
					// and 2 to 1.
					SMBModule.PublicSaveData.type = (GameplayType)(((int)SMBModule.PublicSaveData.type + 2) % 3);
					Audio.Play("event:/ui/world_map/chapter/tab_roll_left");
				}

				if (Input.MenuRight.Pressed)
				{
					Input.MenuRight.ConsumePress();
					SMBModule.PublicSaveData.type = (GameplayType)(((int)SMBModule.PublicSaveData.type + 1) % 3);
					Audio.Play("event:/ui/world_map/chapter/tab_roll_right");
				}
                
				if (Input.MenuConfirm.Pressed)
				{
					Input.MenuConfirm.ConsumePress();
					Audio.Play("event:/ui/world_map/chapter/checkpoint_start");
					interactions = false;
					Add(new Coroutine(StartRoutine()));
				}
			}
		}
	}

	

	private const int ClosedHeight = 250;
	private const int OpenHeight = 410;
	private const int TrainingHeight = 470;
	internal bool interactions;
	internal bool loaded;

	/// <summary>
	/// Grows the card over a quarter second to TrainingHeight for the Training pack or OpenHeight
	/// otherwise, with input off meanwhile. It reads the saved pack name, which Swap and
	/// initBookmarks keep equal to the centre tab. Height is set after each yield, so the first
	/// frame keeps the closed height.
	/// </summary>
	private IEnumerator OpenOptions()
	{
		interactions = false;
		int endHeight = SMBModule.PublicSaveData.PackName == "Training" ? TrainingHeight : OpenHeight;
		for (float p = 0; p < 1; p += Engine.DeltaTime*4)
		{
			yield return null;
			height = MathHelper.Lerp(ClosedHeight, endHeight, Ease.SineInOut(p));
		}

		height = endHeight;
		interactions = true;
	}

	/// <summary>
	/// Shrinks from the current height back to ClosedHeight, so it works from either open size.
	/// </summary>
	private IEnumerator CloseOptions()
	{
		interactions = false;
		float endHeight = height;
		for (float p = 0; p < 1; p += Engine.DeltaTime*4)
		{
			yield return null;
			height = MathHelper.Lerp(endHeight, ClosedHeight, Ease.SineInOut(p));
		}

		height = ClosedHeight;
		interactions = true;
	}
	private const int BG_HEIGHT = -80;

	/// <summary>
	/// Waits 0.2 seconds, then starts the run; only the Training tab passes a chosen pack and room
	/// and a true last argument, while other packs pass an empty room name.
	/// </summary>
	private IEnumerator StartRoutine()
	{
		yield return 0.2f;
		if (bookmarks[1].Key == "Training")
		{
			ArcadeController.Start(trainingPack, trainingLevel, bookmarks[1].Key == "Training");
		}
		else
		{
			ArcadeController.Start(bookmarks[1].Key, "", bookmarks[1].Key == "Training");
		}
	}

	private string packStart;
	private string trainingPack;
	private string trainingLevel;

	/// <summary>
	/// Builds the tabs, switches the mountain to rotation mode and slides the panel in from the
	/// right over a quarter second with the card closed.
	/// </summary>
	public override IEnumerator Enter(Oui from)
	{
		initBookmarks();
		Overworld.Mountain.GotoRotationMode();
		height = ClosedHeight;
		Position = ClosePosition;
		for (float p = 0; p < 1; p += Engine.DeltaTime*4)
		{
			yield return null;
			Position = Vector2.Lerp(ClosePosition, OpenPosition, Ease.CubeIn(p));
		}

		Position = OpenPosition;
	}

	/// <summary>
	/// Plays the slide in reverse, p going from 1 down to 0, then stops input and drawing.
	/// </summary>
	private IEnumerator LeaveRoutine()
	{
		for (float p = 1; p >= 0; p -= Engine.DeltaTime*4)
		{
			Position = Vector2.Lerp(ClosePosition, OpenPosition, Ease.CubeIn(p));
			yield return null;
		}

		interactions = false;
		loaded = false;
	}

	public override IEnumerator Leave(Oui next)
	{
		// The slide-out runs on the scene's helper entity and is removed when done, so Leave
		// returns at once while this panel is still moving.
		Scene.HelperEntity.Add(new Coroutine(LeaveRoutine(),true));
		yield break;
	}

	public override void Render()
	{
		if (!loaded)
		{
			return;
		}
		// Tabs with depth at or below 0.5 are drawn before the card and the rest after it, so a
		// swapping tab passes from behind to in front of the card halfway through.
		float frontDepth = 0.5f;
		base.Render();

		// Golden card art is used when a non-training pack's death record is 0.
		var cardTop = GFX.Gui[(bookmarks[1].Key != "Training" && SMBModule.PublicSaveData.GetDeathRecord(bookmarks[1].Key) == 0) ? "areaselect/cardtop_golden" : "areaselect/cardtop"];
		var card = GFX.Gui[(bookmarks[1].Key != "Training" && SMBModule.PublicSaveData.GetDeathRecord(bookmarks[1].Key) == 0) ? "areaselect/card_golden" : "areaselect/card"];
		var title = GFX.Gui["areaselect/title"];
		var accent = GFX.Gui["areaselect/accent"];
		Color highlight;
		foreach (var bookmark in bookmarks)
            if (bookmark.depth <= frontDepth) bookmark.Render(Position + Vector2.UnitY * height);
		// Keeps only the bottom height pixels of the card texture, so a larger height shows more
		// of the card instead of stretching it.
		card = card.GetSubtexture(0, card.Height-(int)height, card.Width, (int)height);
		card.Draw(Position+Vector2.UnitY*96);
		cardTop.Draw(Position - Vector2.UnitY * 32);

		ActiveFont.Draw(bookmarks[1].Key == "Training" ? Dialog.Clean("celesteArcade_Training_packName") : Dialog.Clean(bookmarks[1].Key.Substring(7) + "_packName"), Position+new Vector2(420, height - 30), new Vector2(0.5f, 0.0f), Vector2.One * 1f, Color.Black * 0.8f);
		// Switches between the two highlight colours every 0.1 seconds of raw time, or holds the
		// first when flashes are disabled.
		highlight = Settings.Instance.DisableFlashes ? TextMenu.HighlightColorA : (Scene.RawTimeActive % 0.2 > 0.1f) ? TextMenu.HighlightColorA : TextMenu.HighlightColorB;
		if (SMBModule.PublicSaveData.PackName == "Training" && trainingPack != null)
		{
			string roomKey = SMBModule.smbPacks[trainingPack].MapName + "_" + trainingLevel;
			// Rows appear only once the card is tall enough: the pack row above 360 and the room
			// row above 300, so neither shows at the closed height of 250.
			if (height > TrainingHeight-110)
				ActiveFont.DrawOutline("< " + Dialog.Clean(trainingPack.Substring(7) + "_packName") + " >",
					Position + new Vector2(425, height - 300), new Vector2(0.5f, 0),
					Vector2.One * 1f, trainingSelection == 0 ? highlight : Color.White, 2, Color.Black);
			if (height > TrainingHeight-170)
				ActiveFont.DrawOutline("< " + Dialog.Clean(roomKey + "_arcadeName") + " >",
					Position + new Vector2(425, height - 240), new Vector2(0.5f, 0),
					Vector2.One * 1f, trainingSelection == 1 ? highlight : Color.White, 2, Color.Black);
			float best = SMBModule.PublicSaveData.GetBestTime(roomKey);
			// Divides the stored time by 60 and rounds up to hundredths: 1234 becomes
			// ceil(2056.67)/100 = 20.57. Results above 59940 are shown as 0.
			best = (int)Math.Ceiling(best * 100 / 60) / 100f;
			if (best > 59940)
				best = 0;
			ActiveFont.Draw($"{best:0.00} - {SMBModule.PublicSaveData.GetHighscore(roomKey):n0}", Position+new Vector2(425, height - 180), new Vector2(0.5f, 0.0f), Vector2.One * 1f, Color.Black * 0.8f);
		}
		else
		{
			// The type picker appears above height 300 and is always highlighted, being the only
			// row.
			if (height > OpenHeight-110)
				ActiveFont.DrawOutline("< " + Dialog.Clean($"celesteArcade_type_{SMBModule.PublicSaveData.type}") + " >", Position+new Vector2(425, height - 240), new Vector2(0.5f, 0),
					Vector2.One * 1f, highlight, 2, Color.Black);
			// Arcade shows the pack's high score; the other types show an explanation string at
			// 0.75 scale.
			if (SMBModule.PublicSaveData.type == GameplayType.Arcade)
				ActiveFont.Draw($"{Dialog.Clean("celesteArcade_score")}: {SMBModule.PublicSaveData.GetHighscore(bookmarks[1].Key):n0}", Position+new Vector2(425, height - 180), new Vector2(0.5f, 0.0f), Vector2.One * 1f, Color.Black * 0.8f);
			else
				ActiveFont.Draw(Dialog.Clean($"celesteArcade_type_{SMBModule.PublicSaveData.type}Explain"), Position+new Vector2(425, height - 170), new Vector2(0.5f, 0.0f), Vector2.One * 0.75f, Color.Black * 0.8f);
		}
		title.Draw(Position - Vector2.UnitX * 60, Vector2.Zero, Calc.HexToColor("6f9bb2"));
		accent.Draw(Position - Vector2.UnitX * 60, Vector2.Zero, Calc.HexToColor("33567d"));
		foreach (var bookmark in bookmarks)
			if (bookmark.depth > frontDepth) bookmark.Render(Position + Vector2.UnitY * height);
		
		ActiveFont.Draw(Dialog.Clean("ElmeRix_MENUSTART"), Position + new Vector2(50, 40),new Vector2(0,0), Vector2.One * 1.25f, Color.White * 0.8f);
	}

	/// <summary>
	/// One tab in the carousel: its pack key, a position relative to the panel, and a depth from 0
	/// (back) to 1 (front) that dims and tints it. Training uses a fixed icon, while other keys
	/// look up their icon path in the pack data.
	/// </summary>
	private class Bookmark
	{
		public Vector2 Position;
		public MTexture BG;
		public MTexture Icon;
		public float depth;
		public string Key;
		public Bookmark(string key)
		{
			Key = key;
			BG = GFX.Gui["areaselect/tab"];
			if (key == "Training")
			{
				Icon = GFX.Gui["ElmeRix/menu/training"];
				return;
			}
			SMBPackData pd = SMBModule.smbPacks[key];
			Icon = GFX.Gui[pd.Icon];
		}

		/// <summary>
		/// At depth 1 the background keeps its own colour and at depth 0 it mixes in 70% black. The
		/// icon fades from gray to white with depth and is scaled so its longest side is 110
		/// pixels, for example 0.5 for a 220x110 icon.
		/// </summary>
		public void Render(Vector2 offset)
		{
			BG.Draw(Position + offset, new Vector2(BG.Width / 2, 0),
				Color.Lerp(Calc.HexToColor("3c6180"), Color.Black, Calc.Map(depth, 1, 0, 0, 0.7f)));
			float longestSide = Math.Max(Icon.Width, Icon.Height);
			Icon.DrawCentered(Position+offset+Vector2.UnitY*105, Color.Lerp(Color.Gray, Color.White, depth), 110f / longestSide);
		}
	}
}

// Stand-in for the game Celeste: the level, its player, solids and HUD pieces, the level loader and
// exit, the overworld with a plain chapter select and chapter panel, menus, dialog and sound, only
// as far as the mod calls them. Maps are read from a plain YAML format of its own (see MapData).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public static class Tags
{
	public static readonly BitTag HUD = new(), Global = new(), Persistent = new(), PauseUpdate = new(), FrozenUpdate = new(), TransitionUpdate = new();
}

public static class Input
{
	public static readonly VirtualButton MenuLeft = new(), MenuRight = new(), MenuUp = new(), MenuDown = new(),
		MenuConfirm = new(), MenuCancel = new(), Pause = new(), Dash = new();
	/// <summary>
	/// Aim is a plain vector that the caller sets here, whereas the game reads it from a joystick
	/// binding.
	/// </summary>
	public static Vector2 Aim;
	public static VirtualButton[] Buttons => new[] { MenuLeft, MenuRight, MenuUp, MenuDown, MenuConfirm, MenuCancel, Pause, Dash };
}

public static class GFX
{
	public static readonly Atlas Gui = new("Gui"), Game = new("Gameplay");
	public static readonly SpriteBank SpriteBank = new();
	public static readonly Autotiler FGAutotiler = new();
}

/// <summary>Keeps each string drawn in the frame, with where it was drawn; nothing is shown.</summary>
public static class ActiveFont
{
	public static readonly List<(string Text, Vector2 Position)> Drawn = new();

	public static void Draw(string text, Vector2 position, Vector2 justify, Vector2 scale, Color color)
	{
		if (color.A > 0 && text.Length > 0)
			Drawn.Add((text, position));
	}

	public static void DrawOutline(string text, Vector2 position, Vector2 justify, Vector2 scale, Color color, float stroke, Color strokeColor) =>
		Draw(text, position, justify, scale, color);

	/// <summary>
	/// The size is always 24 per character wide and 48 high, whatever the glyphs are, unlike the
	/// game, which measures the text with the loaded font.
	/// </summary>
	public static Vector2 Measure(string text) => new Vector2(text.Length * 24, 48);
}

/// <summary>Dialog keys read from Dialog/English.txt of every content root: "key=text" lines, a
/// line without "=" going on with the text above, "#" starting a comment. A missing key shows as
/// itself.</summary>
public static class Dialog
{
	private static readonly Dictionary<string, string> lines = new(StringComparer.OrdinalIgnoreCase);

	public static void Load()
	{
		lines.Clear();
		string key = null;
		foreach (string file in Everest.Content.FindAll("Dialog/English.txt"))
			foreach (string line in File.ReadAllLines(file).Where(l => !l.TrimStart().StartsWith('#') && l.Trim().Length > 0))
			{
				int split = line.IndexOf('=');
				if (split > 0)
					lines[key = Keyify(line[..split])] = line[(split + 1)..].Trim();
				else if (key != null)
					lines[key] += " " + line.Trim();
			}
	}

	private static string Keyify(string key) => key.Trim().Replace('/', '_').Replace('-', '_').Replace(' ', '_');

	public static bool Has(string name) => lines.ContainsKey(Keyify(name));

	public static string Clean(string name) => lines.TryGetValue(Keyify(name), out string text) ? text : name;
}

public static class Audio
{
	public static bool PauseGameplaySfx;

	/// <summary>
	/// Every Play overload returns a new instance and ignores its path, position and parameter,
	/// whereas the game starts the named FMOD event.
	/// </summary>
	public static FMOD.Studio.EventInstance Play(string path) => new();

	public static FMOD.Studio.EventInstance Play(string path, Vector2 position) => new();

	public static FMOD.Studio.EventInstance Play(string path, string param, float value) => new();

	public static FMOD.Studio.EventInstance Play(string path, Vector2 position, string param, float value) => new();

	public static FMOD.Studio.EventInstance CreateSnapshot(string name) => new();

	public static void ReleaseSnapshot(FMOD.Studio.EventInstance snapshot) { }

	public static void SetMusic(string path, bool startPlaying = true, bool allowFadeOut = true) { }

	public static void BusStopAll(string path, bool immediate = false) { }
}

public class SoundEmitter : Entity
{
	public static SoundEmitter Play(string path, Entity follow = null) => new();
}

public enum SpeedrunType { Off, Chapter, File }

public class Settings
{
	public static Settings Instance = new();
	public bool DisableFlashes;
	public SpeedrunType SpeedrunClock;
}

public struct Assists
{
	public enum DashModes { Normal }

	public static readonly Assists Default = new Assists { GameSpeed = 10 };
	public int GameSpeed;
	public bool Invincible, InfiniteStamina, Hiccups, LowFriction, NoGrabbing, SuperDashing, ThreeSixtyDashing, DashAssist;
	public DashModes DashMode;
}

public class SaveData
{
	public static SaveData Instance;
	public Assists Assists = Assists.Default;
	public AreaKey LastArea;
}

public static class UserIO
{
	/// <summary>The save folder, a setting of the host.</summary>
	public static string SavePath = "Saves";

	/// <summary>
	/// Only the modules' save data for file 0 is written, and the settings flag is ignored, unlike
	/// the game, which also writes its own save file and settings.
	/// </summary>
	public static void SaveHandler(bool file, bool settings)
	{
		if (file)
			foreach (EverestModule module in Everest.Modules)
				module.SaveSaveData(0);
	}
}

public static class SaveLoadIcon
{
	public static void Show(Scene scene) { }

	public static void Hide() { }
}

public struct AreaKey
{
	public int ID;
}

public class AreaStats { }

public class AreaData
{
	public static readonly List<AreaData> Areas = new();
	public string SID;
	public MapData MapData;

	public static AreaData Get(string sid) => Areas.FirstOrDefault(a => a.SID == sid);

	public static AreaData Get(AreaKey key) => Areas[key.ID];

	public AreaKey ToKey() => new AreaKey { ID = Areas.IndexOf(this) };

	/// <summary>Registers every map under Maps/ of the content roots as an area by its SID, the path
	/// without its extension.</summary>
	public static void Load()
	{
		Areas.Clear();
		foreach (string root in Everest.Content.Roots)
			if (Directory.Exists(Path.Combine(root, "Maps")))
				foreach (string file in Directory.GetFiles(Path.Combine(root, "Maps"), "*.yaml", SearchOption.AllDirectories).Order(StringComparer.Ordinal))
				{
					string sid = Path.ChangeExtension(Path.GetRelativePath(Path.Combine(root, "Maps"), file), null).Replace('\\', '/');
					Areas.Add(new AreaData { SID = sid, MapData = MapData.Read(file) });
				}
	}
}

/// <summary>A map in the stand-in's own YAML: Rooms (Name, Width, Height, Spawn [x, y], Entities),
/// and Backgrounds (stylegrounds). An entity or styleground is Name, X, Y, Width, Height, Nodes
/// ([[x, y], ...]) and any other key as an attribute.</summary>
public class MapData
{
	public List<LevelData> Levels = new();
	public List<BinaryPacker.Element> Backgrounds = new();

	private class MapFile
	{
		public List<RoomFile> Rooms { get; set; } = new();
		public List<Dictionary<string, object>> Backgrounds { get; set; } = new();
	}

	private class RoomFile
	{
		public string Name { get; set; }
		public int Width { get; set; } = 320;
		public int Height { get; set; } = 184;
		public List<float> Spawn { get; set; } = new() { 16, 176 };
		public List<Dictionary<string, object>> Entities { get; set; } = new();
	}

	public static MapData Read(string file)
	{
		MapFile map = new YamlDotNet.Serialization.Deserializer().Deserialize<MapFile>(File.ReadAllText(file));
		MapData data = new MapData();
		data.Backgrounds = map.Backgrounds.Select(b => new BinaryPacker.Element { Name = (string)b["Name"], Attributes = b }).ToList();
		foreach (RoomFile room in map.Rooms)
			data.Levels.Add(new LevelData
			{
				Name = room.Name,
				Bounds = new Rectangle(0, 0, room.Width, room.Height),
				Spawn = new Vector2(room.Spawn[0], room.Spawn[1]),
				Entities = room.Entities.Select(ReadEntity).ToList()
			});
		return data;
	}

	private static EntityData ReadEntity(Dictionary<string, object> values)
	{
		float Parse(object v) => float.Parse((string)v, System.Globalization.CultureInfo.InvariantCulture);
		float Number(string key) => values.TryGetValue(key, out object v) ? Parse(v) : 0;
		Vector2 Point(object p) => new Vector2(Parse(((List<object>)p)[0]), Parse(((List<object>)p)[1]));
		return new EntityData
		{
			Name = (string)values["Name"],
			Position = new Vector2(Number("X"), Number("Y")),
			Width = (int)Number("Width"),
			Height = (int)Number("Height"),
			Nodes = values.TryGetValue("Nodes", out object nodes) ? ((List<object>)nodes).Select(Point).ToArray() : Array.Empty<Vector2>(),
			Values = values
		};
	}

	public LevelData Get(string levelName) => Levels.FirstOrDefault(l => l.Name == levelName);
}

public class LevelData
{
	public string Name;
	public Rectangle Bounds;
	public Vector2 Spawn;
	public List<EntityData> Entities;
}

public class EntityData
{
	public string Name;
	public Vector2 Position;
	public Vector2[] Nodes;
	public int Width, Height;
	public Dictionary<string, object> Values;

	public string Attr(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) ? v.ToString() : defaultValue;

	public bool Bool(string key, bool defaultValue = false) => Values.ContainsKey(key) ? bool.Parse(Attr(key)) : defaultValue;

	public int Int(string key, int defaultValue = 0) => Values.ContainsKey(key) ? int.Parse(Attr(key)) : defaultValue;

	public float Float(string key, float defaultValue = 0) =>
		Values.ContainsKey(key) ? float.Parse(Attr(key), System.Globalization.CultureInfo.InvariantCulture) : defaultValue;

	public char Char(string key, char defaultValue = '0') => Values.ContainsKey(key) ? Attr(key)[0] : defaultValue;

	public T Enum<T>(string key, T defaultValue = default) where T : struct, System.Enum =>
		Values.ContainsKey(key) ? System.Enum.Parse<T>(Attr(key), true) : defaultValue;

	public Vector2[] NodesWithPosition(Vector2 offset) => Nodes.Prepend(Position).Select(n => n + offset).ToArray();
}

public static class BinaryPacker
{
	public class Element
	{
		public string Name;
		public Dictionary<string, object> Attributes;

		public string Attr(string name, string defaultValue = "") => Attributes.TryGetValue(name, out object v) ? v.ToString() : defaultValue;
	}
}

public class Session
{
	public AreaKey Area;
	public string Level;
	public bool InArea = true, FirstLevel = true;

	/// <summary>
	/// The checkpoint and old stats are ignored, so every session starts in the map's first room,
	/// whereas the game starts in the checkpoint's room when one is given.
	/// </summary>
	public Session(AreaKey area, string checkpoint = null, AreaStats oldStats = null)
	{
		Area = area;
		Level = MapData.Levels[0].Name;
	}

	public MapData MapData => AreaData.Get(Area).MapData;
	public LevelData LevelData => MapData.Get(Level);
}

public abstract class Backdrop
{
	public virtual void Update(Scene scene) { }

	public virtual void Render(Scene scene) { }
}

public class HiresSnow { }

public class Level : Scene
{
	public Session Session;
	public Camera Camera = new();
	public Vector2 Wind;
	public ParticleSystem Particles = new(), ParticlesBG = new();
	public bool CanRetry = true, Completed, TimerStopped, TimerHidden;
	public HiresSnow HiresSnow;
	public List<Backdrop> Backgrounds = new();

	public void LoadLevel(Player.IntroTypes playerIntro, bool isFromLoader = false) =>
		On.Celeste.Level.Chain((s, i, f) => s.OrigLoadLevel(i, f))(this, playerIntro, isFromLoader);

	private void OrigLoadLevel(Player.IntroTypes playerIntro, bool isFromLoader)
	{
		if (isFromLoader)
			Backgrounds = Session.MapData.Backgrounds.Select(Everest.CreateBackdrop).Where(b => b != null).ToList();
		LevelData data = Session.LevelData;
		foreach (EntityData entity in data.Entities)
		{
			// Only names with a registered custom entity loader are built; any other name gives
			// null and is skipped, unlike the game, which also builds its own entities by name.
			Entity made = Everest.CreateEntity(entity, Vector2.Zero);
			if (made != null)
				Add(made);
		}
		Add(new Player(data.Spawn, playerIntro));
	}

	/// <summary>Removes every entity of the room: all but the global ones.</summary>
	public void UnloadLevel()
	{
		foreach (Entity entity in Entities.Pending)
			if (!entity.TagCheck(Tags.Global))
				entity.RemoveSelf();
	}

	public void Reload() =>
		On.Celeste.Level.Chain(s => s.OrigReload())(this);

	private void OrigReload()
	{
		UnloadLevel();
		LoadLevel(Player.IntroTypes.Respawn);
	}

	/// <summary>
	/// The player and nearestSpawn are ignored, and the new player appears at the room's single
	/// spawn, whereas the game picks the spawn nearest the given point.
	/// </summary>
	public void TeleportTo(Player player, string nextLevel, Player.IntroTypes introType, Vector2? nearestSpawn = null)
	{
		UnloadLevel();
		Session.Level = nextLevel;
		LoadLevel(introType);
	}

	/// <summary>
	/// wipeIn and hiresSnow are ignored and nothing is drawn: the wipe only waits half a second of
	/// raw time before it calls onComplete, unlike the game's drawn wipe.
	/// </summary>
	public void DoScreenWipe(bool wipeIn, Action onComplete = null, bool hiresSnow = false) => new ScreenWipe(this, wipeIn, onComplete);

	public void Pause(int startIndex = 0, bool minimal = false, bool quickReset = false) =>
		On.Celeste.Level.Chain((s, i, m, q) => s.OrigPause())(this, startIndex, minimal, quickReset);

	/// <summary>The plain pause menu: Resume, and Return to map, which leaves the level.</summary>
	private void OrigPause()
	{
		Paused = true;
		TextMenu menu = new TextMenu();
		menu.Add(new TextMenu.Header("PAUSED"));
		menu.Add(new TextMenu.Button("Resume").Pressed(() =>
		{
			Paused = false;
			menu.RemoveSelf();
		}));
		menu.Add(new TextMenu.Button("Return to map").Pressed(() => Engine.Scene = new LevelExit(LevelExit.Mode.GiveUp, Session, HiresSnow)));
		Add(menu);
	}

	public override void Update()
	{
		if (!Paused && Input.Pause.Pressed)
		{
			Input.Pause.ConsumePress();
			Pause();
		}
		Entities.Update(e => !Paused || e.TagCheck(Tags.PauseUpdate));
		if (!Paused)
			foreach (Backdrop backdrop in Backgrounds)
				backdrop.Update(this);
	}

	public override void Render()
	{
		foreach (Backdrop backdrop in Backgrounds)
			backdrop.Render(this);
		base.Render();
	}
}

public class LevelLoader : Scene
{
	private readonly Session session;
	public Player.IntroTypes? PlayerIntroTypeOverride;

	/// <summary>
	/// startPosition is ignored, so the player always appears at the first room's spawn, unlike the
	/// game's loader, which can place the player at that position.
	/// </summary>
	public LevelLoader(Session session, Vector2? startPosition = null) => this.session = session;

	public override void Begin()
	{
		Level level = new Level { Session = session };
		level.LoadLevel(PlayerIntroTypeOverride ?? Player.IntroTypes.Respawn, true);
		Engine.Scene = level;
	}
}

public static class LevelEnter
{
	/// <summary>The game shows the chapter's intro here; the stand-in has none, and the caller sets
	/// the next scene itself.</summary>
	public static void Go(Session session, bool fromSaveData) { }
}

/// <summary>Leaving a level: the save is written, then a completed level shows a plain end screen
/// until confirm is pressed, and the overworld opens.</summary>
public class LevelExit : Scene
{
	public enum Mode { GiveUp, Completed }

	private readonly Mode mode;

	public LevelExit(Mode mode, Session session, HiresSnow snow = null) => this.mode = mode;

	public override void Begin() => UserIO.SaveHandler(true, false);

	public override void Update()
	{
		if (mode != Mode.Completed || Input.MenuConfirm.Pressed)
		{
			Input.MenuConfirm.ConsumePress();
			Engine.Scene = new Overworld(mode == Mode.Completed ? Overworld.StartMode.AreaComplete : Overworld.StartMode.AreaQuit);
		}
	}

	public override void Render()
	{
		if (mode == Mode.Completed)
			ActiveFont.Draw("Area complete", new Vector2(960, 540), Vector2.One / 2, Vector2.One, Color.White);
	}
}

public class ScreenWipe : Entity
{
	public static Color WipeColor = Color.Black;
	public Action OnComplete;
	private float percent;

	public ScreenWipe(Scene scene, bool wipeIn, Action onComplete = null)
	{
		Tag = Tags.Global | Tags.HUD | Tags.PauseUpdate;
		OnComplete = onComplete;
		scene.Add(this);
	}

	public override void Update()
	{
		percent += Engine.RawDeltaTime * 2;
		if (percent >= 1)
		{
			RemoveSelf();
			OnComplete?.Invoke();
		}
	}
}

public class WindWipe : ScreenWipe
{
	public WindWipe(Scene scene, bool wipeIn, Action onComplete = null) : base(scene, wipeIn, onComplete) { }
}

public class TextMenu : Entity
{
	public static Color HighlightColorA = Calc.HexToColor("84FF54"), HighlightColorB = Calc.HexToColor("FCFF59");
	private readonly List<Item> items = new();
	private int selection = -1;

	public TextMenu() => Tag = Tags.HUD | Tags.PauseUpdate;

	public class Item
	{
		public string Label;
		public Action OnPressed;
		public virtual bool Selectable => false;

		public Item Pressed(Action onPressed)
		{
			OnPressed = onPressed;
			return this;
		}
	}

	public class Header : Item
	{
		public Header(string title) => Label = title;
	}

	public class SubHeader : Item
	{
		public SubHeader(string label) => Label = label;
	}

	public class Button : Item
	{
		public Button(string label) => Label = label;

		public override bool Selectable => true;
	}

	public TextMenu Add(Item item)
	{
		items.Add(item);
		if (selection < 0 && item.Selectable)
			selection = items.Count - 1;
		return this;
	}

	public override void Update()
	{
		int move = Input.MenuDown.Pressed ? 1 : Input.MenuUp.Pressed ? -1 : 0;
		for (int i = selection + move; move != 0 && i >= 0 && i < items.Count; i += move)
			if (items[i].Selectable)
			{
				selection = i;
				break;
			}
		Input.MenuDown.ConsumePress();
		Input.MenuUp.ConsumePress();
		if (Input.MenuConfirm.Pressed && selection >= 0)
		{
			Input.MenuConfirm.ConsumePress();
			items[selection].OnPressed?.Invoke();
		}
	}

	public override void Render()
	{
		for (int i = 0; i < items.Count; i++)
			ActiveFont.Draw((i == selection ? "> " : "") + items[i].Label, new Vector2(960, 300 + i * 64), Vector2.One / 2, Vector2.One, Color.White);
	}
}

public class LevelEndingHook : Component
{
	public Action OnEnd;

	public LevelEndingHook(Action onEnd) : base(false, false) => OnEnd = onEnd;
}

public class AbsorbOrb : Entity
{
	public AbsorbOrb(Vector2 position, Entity into = null, Vector2? absorbTarget = null) : base(position) { }

	/// <summary>
	/// The orb removes itself on its first update instead of flying to its target as it does in the
	/// game.
	/// </summary>
	public override void Update() => RemoveSelf();
}

public class LightOcclude : Component
{
	public LightOcclude(float alpha = 1) : base(false, false) { }
}

public class BloomPoint : Component
{
	public Vector2 Position;

	public BloomPoint(float alpha, float radius) : base(false, false) { }
}

public class DustGraphic : Component
{
	public class Node
	{
		public bool Enabled = true;
	}

	public Vector2 Position, EyeDirection, EyeTargetDirection;
	public Action OnEstablish;
	public List<Node> LeftNodes = new(), RightNodes = new(), TopNodes = new(), BottomNodes = new();
	private bool established;

	public DustGraphic(bool eyes = false, bool stars = false, bool onlyY = false) : base(true, true) { }

	public override void Update()
	{
		if (!established)
		{
			established = true;
			OnEstablish?.Invoke();
		}
	}

	public void OnHitPlayer() { }
}

public class FinalBossMovingBlock
{
	public static ParticleType P_Stop = new();
}

public class BladeTrackSpinner
{
	public static ParticleType P_Trail = new();
}

public class StarTrackSpinner
{
	public static ParticleType[] P_Trail = { new(), new(), new() };
}

public class DustStaticSpinner
{
	public static ParticleType P_Move = new();
}

public class DashSwitch
{
	public enum Sides { Up, Down, Left, Right }
}

public enum DashCollisionResults { NormalCollision }

public delegate DashCollisionResults DashCollision(Player player, Vector2 direction);

public class JumpThru : Entity { }

[Tracked(true)]
public class Solid : Entity
{
	public DashCollision OnDashCollide;
	private readonly List<StaticMover> staticMovers = new();

	public Solid(Vector2 position, float width, float height, bool safe) : base(position) => Collider = new Hitbox(width, height);

	public Vector2 ExactPosition => Position;

	/// <summary>Takes on each static mover of the scene that rides this solid.</summary>
	public override void Awake(Scene scene)
	{
		base.Awake(scene);
		foreach (StaticMover mover in scene.Tracker.GetComponents<StaticMover>())
			if (mover.Platform == null && mover.SolidChecker?.Invoke(this) == true)
			{
				mover.Platform = this;
				staticMovers.Add(mover);
			}
	}

	public void MoveH(float amount) => Move(new Vector2(amount, 0));

	public void MoveV(float amount) => Move(new Vector2(0, amount));

	private void Move(Vector2 amount)
	{
		if (amount == Vector2.Zero)
			return;
		Position += amount;
		foreach (StaticMover mover in staticMovers)
			if (mover.OnMove != null)
				mover.OnMove(amount);
			else if (mover.Entity != null)
				mover.Entity.Position += amount;
	}

	public Player GetPlayerOnTop()
	{
		Player player = Scene.Tracker.GetEntity<Player>();
		return player != null && !player.CollideCheck(this) && player.CollideCheck(this, player.Position + Vector2.UnitY) ? player : null;
	}
}

public class StaticMover : Component
{
	public Func<Solid, bool> SolidChecker;
	public Func<JumpThru, bool> JumpThruChecker;
	public Action<Vector2> OnMove;
	public Action OnDestroy;
	public Solid Platform;

	public StaticMover() : base(false, false) { }
}

public class PlayerCollider : Component
{
	public Action<Player> OnCollide;

	public PlayerCollider(Action<Player> onCollide) : base(false, false) => OnCollide = onCollide;
}

public class PlayerSprite : Sprite { }

public struct PlayerInventory
{
	public int Dashes;
}

/// <summary>The player, in its plainest form: it moves by its speed, falls, rests on solids and on
/// the room's floor, dashes toward the aimed direction when the dash button is pressed, and touches
/// player colliders. States: 0 normal, 2 dash, 11 dummy, 13 intro jump.</summary>
[Tracked]
public class Player : Entity
{
	public enum IntroTypes { Respawn, Jump }

	public const int StNormal = 0, StDash = 2, StDummy = 11, StIntroJump = 13;
	public Vector2 Speed;
	public int Dashes = 1;
	public PlayerInventory Inventory = new PlayerInventory { Dashes = 1 };
	public StateMachine StateMachine = new();
	public PlayerSprite Sprite = new();
	public bool Dead, DummyFriction = true, DummyAutoAnimate = true, DummyGravity = true, ForceCameraUpdate;
	private float stateTimer, dashAttackTimer;

	public Player(Vector2 position, IntroTypes intro) : base(position)
	{
		Collider = new Hitbox(8, 11, -4, -11);
		Add(Sprite);
		if (intro == IntroTypes.Jump)
		{
			StateMachine.State = StIntroJump;
			stateTimer = 0.5f;
		}
	}

	public bool DashAttacking => dashAttackTimer > 0;
	public bool InControl => StateMachine.State is StNormal or StDash;

	public override void Added(Scene scene)
	{
		base.Added(scene);
		Everest.Events.Player.Spawn(this);
	}

	public override void Update()
	{
		base.Update();
		float delta = Engine.DeltaTime;
		dashAttackTimer -= delta;
		stateTimer -= delta;
		int state = StateMachine.State;
		if (state == StIntroJump && stateTimer <= 0)
			StateMachine.State = StNormal;
		else if (state == StDash && stateTimer <= 0)
		{
			StateMachine.State = StNormal;
			Speed *= 0.5f;
		}
		else if (state == StNormal && Input.Dash.Pressed && Dashes > 0)
		{
			Input.Dash.ConsumePress();
			Dashes--;
			StateMachine.State = StDash;
			Speed = Input.Aim.SafeNormalize(Vector2.UnitX) * 240;
			stateTimer = 0.15f;
			dashAttackTimer = 0.3f;
		}
		if (state == StNormal || (state == StDummy && DummyGravity))
			Speed.Y = Calc.Approach(Speed.Y, 160, 900 * delta);
		MoveAxis(Speed.X * delta, Vector2.UnitX);
		MoveAxis(Speed.Y * delta, Vector2.UnitY);
		bool onGround = Position.Y + 1 > Floor || SolidAt(Position + Vector2.UnitY) != null;
		if (onGround && StateMachine.State == StNormal)
		{
			Speed.X = Calc.Approach(Speed.X, 0, 1000 * delta);
			RefillDash();
		}
		if (Collidable)
			foreach (PlayerCollider collider in Scene.Tracker.GetComponents<PlayerCollider>())
				if (Scene != null && collider.Entity?.Scene == Scene && CollideCheck(collider.Entity))
					collider.OnCollide(this);
	}

	/// <summary>Moves along one axis a pixel at a time; a collidable solid stops the move and, in a
	/// dash, is told of the dash. The room's floor stops a fall.</summary>
	private void MoveAxis(float amount, Vector2 axis)
	{
		while (amount != 0 && Scene != null)
		{
			float step = Math.Clamp(amount, -1, 1);
			Vector2 next = Position + axis * step;
			Solid hit = SolidAt(next);
			if (hit != null || next.Y > Floor)
			{
				if (hit != null && StateMachine.State == StDash)
					hit.OnDashCollide?.Invoke(this, axis * Math.Sign(step));
				Speed -= axis * Vector2.Dot(Speed, axis);
				return;
			}
			Position = next;
			amount -= step;
		}
	}

	/// <summary>The room's floor: the player's feet (its position) stay at or above it.</summary>
	private float Floor => SceneAs<Level>().Session.LevelData.Bounds.Bottom;

	private Solid SolidAt(Vector2 at) => (Solid)Scene.Tracker.GetEntities<Solid>().FirstOrDefault(s => CollideCheck(s, at));

	public void PointBounce(Vector2 from)
	{
		StateMachine.State = StNormal;
		Speed = (Center - from).SafeNormalize(-Vector2.UnitY) * 220;
		RefillDash();
	}

	public void RefillDash() => Dashes = Math.Max(Dashes, Inventory.Dashes);

	/// <summary>
	/// Nothing is refilled, because this player keeps no stamina, unlike the game's player.
	/// </summary>
	public void RefillStamina() { }

	public PlayerDeadBody Die(Vector2 direction, bool evenIfInvincible = false, bool registerDeathInStats = true) =>
		On.Celeste.Player.Chain((s, d, e, r) => s.OrigDie(d))(this, direction, evenIfInvincible, registerDeathInStats);

	/// <summary>
	/// evenIfInvincible and registerDeathInStats are ignored, so the Invincible assist never
	/// prevents a death here as it does in the game.
	/// </summary>
	private PlayerDeadBody OrigDie(Vector2 direction)
	{
		if (Dead || Scene == null)
			return null;
		Dead = true;
		PlayerDeadBody body = new PlayerDeadBody(this, direction);
		Scene.Add(body);
		RemoveSelf();
		return body;
	}
}

/// <summary>What is left of the player for half a second: then it runs its death action, or
/// reloads the room.</summary>
public class PlayerDeadBody : Entity
{
	public Action DeathAction;
	private float timer = 0.5f;

	public PlayerDeadBody(Player player, Vector2 direction) : base(player.Position) { }

	public override void Update()
	{
		timer -= Engine.DeltaTime;
		if (timer > 0 || Scene == null)
			return;
		Level level = SceneAs<Level>();
		RemoveSelf();
		if (DeathAction != null)
			DeathAction();
		else
			level.Reload();
	}
}

public class TotalStrawberriesDisplay : Entity
{
	public float DrawLerp;
	private StrawberriesCounter counter;

	public TotalStrawberriesDisplay()
	{
		Tag = Tags.HUD | Tags.Global | Tags.PauseUpdate | Tags.TransitionUpdate;
		Y = 96;
		Add(counter = new StrawberriesCounter(true, 0));
	}
}

public class StrawberriesCounter : Component
{
	public int Amount;

	public StrawberriesCounter(bool centeredX, int amount) : base(true, true) => Amount = amount;

	public override void Render() =>
		ActiveFont.DrawOutline(Amount.ToString(), Entity.Position + new Vector2(100, 0), Vector2.Zero, Vector2.One, Color.White, 2, Color.Black);
}

public class MountainRenderer
{
	public void GotoRotationMode() { }
}

public abstract class Oui : Entity
{
	public bool Focused;

	protected Oui()
	{
		Tag = Tags.HUD;
		Visible = false;
	}

	public Overworld Overworld => SceneAs<Overworld>();

	public virtual bool IsStart(Overworld overworld, Overworld.StartMode start) => false;

	public abstract IEnumerator Enter(Oui from);

	public abstract IEnumerator Leave(Oui next);
}

/// <summary>The overworld: one of each Oui of the game and the mods, the first whose IsStart agrees
/// opens, else the chapter select; Goto leaves the current one and enters the next.</summary>
public class Overworld : Scene
{
	public enum StartMode { MainMenu, AreaComplete, AreaQuit }

	public readonly List<Oui> UIs = new();
	public Oui Current, Next;
	public MountainRenderer Mountain = new();
	private readonly StartMode startMode;

	public Overworld(StartMode startMode)
	{
		this.startMode = startMode;
		foreach (Type type in Everest.Modules.Select(m => m.GetType().Assembly).Prepend(typeof(Oui).Assembly).SelectMany(a => a.GetTypes()))
			if (type.IsSubclassOf(typeof(Oui)) && !type.IsAbstract)
			{
				Oui ui = (Oui)Activator.CreateInstance(type);
				UIs.Add(ui);
				Add(ui);
			}
	}

	public override void Begin()
	{
		Entities.UpdateLists();
		Current = UIs.FirstOrDefault(ui => ui.IsStart(this, startMode)) ?? GetUI<OuiChapterSelect>();
		Current.Visible = Current.Focused = true;
	}

	public T GetUI<T>() where T : Oui => UIs.OfType<T>().First();

	public T Goto<T>() where T : Oui
	{
		T ui = GetUI<T>();
		Next = ui;
		HelperEntity.Add(new Coroutine(GotoRoutine(ui)));
		return ui;
	}

	private IEnumerator GotoRoutine(Oui next)
	{
		Oui last = Current;
		last.Focused = false;
		yield return last.Leave(next);
		Current = next;
		next.Visible = true;
		yield return next.Enter(last);
		if (Next == next)
		{
			next.Focused = true;
			Next = null;
		}
	}
}

/// <summary>The stand-in's own plain Ouis: shown on entering, hidden on leaving.</summary>
public abstract class PlainOui : Oui
{
	public override IEnumerator Enter(Oui from)
	{
		yield break;
	}

	public override IEnumerator Leave(Oui next)
	{
		Visible = false;
		yield break;
	}
}

/// <summary>A plain chapter select: left and right browse the areas, confirm opens the chapter
/// panel for the one shown.</summary>
public class OuiChapterSelect : PlainOui
{
	public override void Update()
	{
		base.Update();
		if (!Focused)
			return;
		int count = AreaData.Areas.Count;
		int move = Input.MenuRight.Pressed ? 1 : Input.MenuLeft.Pressed ? -1 : 0;
		SaveData.Instance.LastArea.ID = (SaveData.Instance.LastArea.ID + move + count) % count;
		if (Input.MenuConfirm.Pressed)
		{
			Input.MenuConfirm.ConsumePress();
			Overworld.Goto<OuiChapterPanel>();
		}
	}

	public override void Render() =>
		ActiveFont.Draw("< " + Dialog.Clean(AreaData.Get(SaveData.Instance.LastArea).SID) + " >", new Vector2(960, 540), Vector2.One / 2, Vector2.One, Color.White);
}

/// <summary>A plain chapter panel: it names the area; cancel goes back to the chapter select.</summary>
public class OuiChapterPanel : PlainOui
{
	public override IEnumerator Enter(Oui from) =>
		On.Celeste.OuiChapterPanel.Chain((s, f) => s.OrigEnter(f))(this, from);

	private IEnumerator OrigEnter(Oui from) => base.Enter(from);

	public override void Update()
	{
		base.Update();
		if (Focused && Input.MenuCancel.Pressed)
		{
			Input.MenuCancel.ConsumePress();
			Overworld.Goto<OuiChapterSelect>();
		}
	}

	public override void Render() =>
		ActiveFont.Draw(Dialog.Clean(AreaData.Get(SaveData.Instance.LastArea).SID), new Vector2(960, 200), Vector2.One / 2, Vector2.One, Color.White);
}

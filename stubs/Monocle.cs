// Stand-in for the Monocle engine that Celeste is built on: the plain frame loop, entities,
// components, the tracker, coroutines, tweens, wigglers and helpers that the mod calls. Nothing is
// drawn: textures are blank and drawing calls do nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle;

/// <summary>
/// Drives scenes frame by frame. Engine.Update runs the scene's BeforeUpdate, Update and
/// AfterUpdate, then swaps in any scene set during the frame. Each scene's EntityList queues adds
/// and removals and applies them in UpdateLists, which also sorts entities by Depth. Entities pass
/// Update and Render down to their components, among them coroutines, tweens and wigglers, all
/// timed by Engine.DeltaTime.
/// </summary>
public static class Engine
{
	public const int Width = 1920, Height = 1080;
	public static float RawDeltaTime = 1 / 60f;
	public static float TimeRate = 1;
	public static float DeltaTime => RawDeltaTime * TimeRate;
	private static Scene scene, nextScene;

	/// <summary>A scene set here takes over at the end of the current frame.</summary>
	public static Scene Scene { get => scene; set => nextScene = value; }

	public static void Update()
	{
		if (scene != null)
		{
			scene.BeforeUpdate();
			scene.Update();
			scene.AfterUpdate();
		}
		if (nextScene != scene)
		{
			scene?.End();
			scene = nextScene;
			scene?.Begin();
		}
	}

	public static void Render() => scene?.Render();

	/// <summary>Ends the running scene at once, so a new boot starts from nothing.</summary>
	public static void Clear()
	{
		scene?.End();
		scene = nextScene = null;
		TimeRate = 1;
	}
}

public class BitTag
{
	private static int next;
	public readonly int Value = 1 << next++;
	public static implicit operator int(BitTag tag) => tag.Value;
}

[AttributeUsage(AttributeTargets.Class)]
public class Tracked : Attribute
{
	/// <summary>
	/// The argument is ignored, and the attribute changes nothing in this stub, because its Tracker
	/// finds entities of any type.
	/// </summary>
	public Tracked(bool inherited = false) { }
}

public class Scene
{
	public EntityList Entities;
	public Tracker Tracker;
	public Entity HelperEntity;
	public float TimeActive, RawTimeActive;
	public bool Paused;

	public Scene()
	{
		Entities = new EntityList(this);
		Tracker = new Tracker(this);
		Add(HelperEntity = new Entity());
	}

	/// <summary>
	/// Begin does nothing in this stub, while Monocle's Scene.Begin also calls SceneBegin on each
	/// entity.
	/// </summary>
	public virtual void Begin() { }

	public virtual void End()
	{
		foreach (Entity entity in Entities.ToArray())
			entity.SceneEnd(this);
	}

	public virtual void BeforeUpdate()
	{
		if (!Paused)
			TimeActive += Engine.DeltaTime;
		RawTimeActive += Engine.RawDeltaTime;
		Entities.UpdateLists();
	}

	public virtual void Update() => Entities.Update(e => !Paused);

	public virtual void AfterUpdate() => Entities.UpdateLists();

	public virtual void Render() => Entities.Render();

	public void Add(Entity entity) => Entities.Add(entity);

	public void Remove(Entity entity) => Entities.Remove(entity);

	public bool OnInterval(float interval) =>
		(int)((TimeActive - Engine.DeltaTime) / interval) < (int)(TimeActive / interval);

	public bool CollideCheck<T>(Rectangle rect) where T : Entity =>
		Tracker.GetEntities<T>().Any(e => e.Collidable && e.Collider != null && e.Collider.Collide(rect));
}

public class EntityList : IEnumerable<Entity>
{
	private readonly Scene scene;
	private readonly List<Entity> entities = new(), toAdd = new(), toRemove = new();

	public EntityList(Scene scene) => this.scene = scene;

	public void Add(Entity entity)
	{
		if (!toAdd.Contains(entity) && !entities.Contains(entity))
			toAdd.Add(entity);
		toRemove.Remove(entity);
	}

	public void Remove(Entity entity)
	{
		if (!toAdd.Remove(entity) && entities.Contains(entity) && !toRemove.Contains(entity))
			toRemove.Add(entity);
	}

	/// <summary>Every entity in the scene or on its way in, less those on their way out.</summary>
	public IEnumerable<Entity> Pending => entities.Concat(toAdd).Except(toRemove).ToList();

	public void UpdateLists()
	{
		while (toAdd.Count > 0 || toRemove.Count > 0)
		{
			Entity[] removed = toRemove.ToArray();
			toRemove.Clear();
			foreach (Entity entity in removed)
			{
				entities.Remove(entity);
				entity.Removed(scene);
			}
			Entity[] added = toAdd.ToArray();
			toAdd.Clear();
			entities.AddRange(added);
			foreach (Entity entity in added)
				entity.Added(scene);
			foreach (Entity entity in added)
				entity.Awake(scene);
		}
		List<Entity> sorted = entities.OrderByDescending(e => e.Depth).ToList();
		entities.Clear();
		entities.AddRange(sorted);
	}

	public void Update(Func<Entity, bool> canUpdate)
	{
		foreach (Entity entity in entities.ToArray())
			if (entity.Scene == scene && entity.Active && canUpdate(entity))
				entity.Update();
	}

	public void Render()
	{
		foreach (Entity entity in entities.ToArray())
			if (entity.Visible)
				entity.Render();
	}

	public T FindFirst<T>() where T : Entity => Pending.OfType<T>().FirstOrDefault();

	private void MarkUnsorted() { }

	public IEnumerator<Entity> GetEnumerator() => entities.GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class Tracker
{
	private readonly Scene scene;

	public Tracker(Scene scene) => this.scene = scene;

	/// <summary>
	/// Any type is found here by scanning the scene's current entity list, so entities still queued
	/// to be added are missed; Monocle's Tracker keeps its own lists, only for types marked
	/// Tracked.
	/// </summary>
	public T GetEntity<T>() where T : Entity => scene.Entities.OfType<T>().FirstOrDefault();

	public List<Entity> GetEntities<T>() where T : Entity => scene.Entities.OfType<T>().Cast<Entity>().ToList();

	public T GetComponent<T>() where T : Component => GetComponents<T>().Cast<T>().FirstOrDefault();

	public List<Component> GetComponents<T>() where T : Component =>
		scene.Entities.SelectMany(e => e.Components).OfType<T>().Cast<Component>().ToList();
}

public class Entity
{
	public Vector2 Position;
	public Scene Scene;
	public bool Active = true, Visible = true, Collidable = true;
	public int Depth;
	public int Tag;
	public readonly List<Component> Components = new();
	private Collider collider;

	public Entity() { }

	public Entity(Vector2 position) => Position = position;

	public Collider Collider
	{
		get => collider;
		set
		{
			collider = value;
			if (value != null)
				value.Entity = this;
		}
	}

	public float X { get => Position.X; set => Position.X = value; }
	public float Y { get => Position.Y; set => Position.Y = value; }
	public float Width => collider?.Width ?? 0;
	public float Height => collider?.Height ?? 0;
	public float Left => collider == null ? X : collider.AbsoluteLeft;
	public float Top => collider == null ? Y : collider.AbsoluteTop;
	public float Right => Left + Width;
	public float Bottom => Top + Height;
	public Vector2 Center => new Vector2(Left + Width / 2, Top + Height / 2);

	public virtual void Added(Scene scene) => Scene = scene;

	public virtual void Removed(Scene scene) => Scene = null;

	public virtual void Awake(Scene scene) { }

	public virtual void SceneEnd(Scene scene) { }

	public virtual void Update()
	{
		foreach (Component component in Components.ToArray())
			if (component.Entity == this && component.Active)
				component.Update();
	}

	public virtual void Render()
	{
		foreach (Component component in Components.ToArray())
			if (component.Entity == this && component.Visible)
				component.Render();
	}

	public void Add(Component component)
	{
		Components.Add(component);
		component.Added(this);
	}

	public void Remove(Component component)
	{
		if (Components.Remove(component))
			component.Removed(this);
	}

	public T Get<T>() where T : Component => Components.OfType<T>().FirstOrDefault();

	public void RemoveSelf() => Scene?.Remove(this);

	public void AddTag(int tag) => Tag |= tag;

	public bool TagCheck(int tag) => (Tag & tag) != 0;

	public T SceneAs<T>() where T : Scene => Scene as T;

	public bool CollidePoint(Vector2 point) => collider != null && collider.Collide(point);

	/// <summary>Whether this entity, placed at <paramref name="at"/>, overlaps a collidable other.</summary>
	public bool CollideCheck(Entity other, Vector2 at)
	{
		Vector2 was = Position;
		Position = at;
		bool hit = other != this && other.Collidable && collider != null && other.collider != null && collider.Collide(other.collider);
		Position = was;
		return hit;
	}

	public bool CollideCheck(Entity other) => CollideCheck(other, Position);
}

public class Component
{
	public Entity Entity;
	public bool Active, Visible;

	public Component(bool active, bool visible)
	{
		Active = active;
		Visible = visible;
	}

	public Scene Scene => Entity?.Scene;

	public virtual void Added(Entity entity) => Entity = entity;

	public virtual void Removed(Entity entity) => Entity = null;

	public virtual void Update() { }

	public virtual void Render() { }

	public void RemoveSelf() => Entity?.Remove(this);

	public T SceneAs<T>() where T : Scene => Scene as T;
}

/// <summary>Runs a routine a step a frame: null waits a frame, a float waits that many seconds, and
/// an IEnumerator runs to its end before the routine goes on.</summary>
public class Coroutine : Component
{
	public bool Finished;
	private readonly bool removeOnComplete;
	private readonly Stack<IEnumerator> routines = new();
	private float waitTimer;

	public Coroutine(IEnumerator functionCall, bool removeOnComplete = true) : base(true, false)
	{
		routines.Push(functionCall);
		this.removeOnComplete = removeOnComplete;
	}

	public override void Update()
	{
		if (waitTimer > 0)
		{
			waitTimer -= Engine.DeltaTime;
			return;
		}
		while (routines.Count > 0)
		{
			IEnumerator now = routines.Peek();
			if (!now.MoveNext())
			{
				routines.Pop();
				continue;
			}
			if (now.Current is IEnumerator inner)
				routines.Push(inner);
			else
			{
				if (now.Current is float seconds)
					waitTimer = seconds;
				return;
			}
		}
		Finished = true;
		Active = false;
		if (removeOnComplete)
			RemoveSelf();
	}
}

public class Tween : Component
{
	public enum TweenMode { Oneshot }

	public Action<Tween> OnUpdate;
	public float Percent, Eased;
	private TweenMode mode;
	private Ease.Easer easer;
	private float duration, timeLeft;

	private Tween() : base(false, false) { }

	public static Tween Create(TweenMode mode, Ease.Easer easer = null, float duration = 1, bool start = false)
	{
		Tween tween = new Tween { mode = mode, easer = easer, duration = duration };
		if (start)
			tween.Start();
		return tween;
	}

	public void Start()
	{
		timeLeft = duration;
		Percent = 0;
		Eased = easer?.Invoke(0) ?? 0;
		Active = true;
	}

	public override void Update()
	{
		timeLeft -= Engine.DeltaTime;
		Percent = Math.Min(1, 1 - timeLeft / duration);
		Eased = easer?.Invoke(Percent) ?? Percent;
		OnUpdate?.Invoke(this);
		if (timeLeft <= 0)
		{
			Active = false;
			if (mode == TweenMode.Oneshot)
				RemoveSelf();
		}
	}
}

public class Wiggler : Component
{
	public bool StartZero, UseRawDeltaTime;
	public float Value;
	private float counter, sineCounter, increment, sineAdd;
	private Action<float> onChange;
	private bool removeSelfOnFinish;

	private Wiggler() : base(false, false) { }

	public static Wiggler Create(float duration, float frequency, Action<float> onChange = null, bool start = false, bool removeSelfOnFinish = false)
	{
		Wiggler wiggler = new Wiggler
		{
			increment = 1 / duration,
			sineAdd = MathHelper.TwoPi * frequency,
			onChange = onChange,
			removeSelfOnFinish = removeSelfOnFinish
		};
		if (start)
			wiggler.Start();
		return wiggler;
	}

	public void Start()
	{
		counter = 1;
		sineCounter = StartZero ? 0 : MathHelper.PiOver2;
		Value = (float)Math.Sin(sineCounter);
		onChange?.Invoke(Value);
		Active = true;
	}

	public override void Update()
	{
		if (counter <= 0)
			return;
		float delta = UseRawDeltaTime ? Engine.RawDeltaTime : Engine.DeltaTime;
		sineCounter += sineAdd * delta;
		counter = Math.Max(0, counter - increment * delta);
		Value = (float)Math.Sin(sineCounter) * counter;
		onChange?.Invoke(Value);
		if (counter <= 0)
		{
			Active = false;
			if (removeSelfOnFinish)
				RemoveSelf();
		}
	}
}

public static class Calc
{
	public static Random Random = new Random();
	private static readonly Stack<Random> randomStack = new();

	public static void PushRandom(int seed)
	{
		randomStack.Push(Random);
		Random = new Random(seed);
	}

	public static void PopRandom() => Random = randomStack.Pop();

	public static float Range(Random random, float min, float max) => min + (float)random.NextDouble() * (max - min);

	public static T Choose<T>(this Random random, params T[] choices) => choices[random.Next(choices.Length)];

	public static float Approach(float val, float target, float maxMove) =>
		val > target ? Math.Max(val - maxMove, target) : Math.Min(val + maxMove, target);

	public static Vector2 Approach(Vector2 val, Vector2 target, float maxMove)
	{
		Vector2 diff = target - val;
		return diff.Length() <= maxMove ? target : val + diff.SafeNormalize() * maxMove;
	}

	public static float Map(float val, float min, float max, float newMin = 0, float newMax = 1) =>
		(val - min) / (max - min) * (newMax - newMin) + newMin;

	public static float ClampedMap(float val, float min, float max, float newMin = 0, float newMax = 1) =>
		MathHelper.Clamp((val - min) / (max - min), 0, 1) * (newMax - newMin) + newMin;

	public static float SineMap(float counter, float newMin, float newMax) =>
		Map((float)Math.Sin(counter), -1, 1, newMin, newMax);

	public static Color HexToColor(string hex)
	{
		uint value = Convert.ToUInt32(hex.TrimStart('#'), 16);
		return new Color((int)(value >> 16) & 255, (int)(value >> 8) & 255, (int)value & 255);
	}

	public static float Angle(this Vector2 vector) => (float)Math.Atan2(vector.Y, vector.X);

	public static float Angle(Vector2 from, Vector2 to) => Angle(to - from);

	public static float WrapAngle(float angle) => MathHelper.WrapAngle(angle);

	public static Vector2 AngleToVector(float angle, float length) =>
		new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * length;

	public static float AngleLerp(float startAngle, float endAngle, float percent) =>
		startAngle + MathHelper.WrapAngle(endAngle - startAngle) * percent;

	public static Vector2 SafeNormalize(this Vector2 vec) => SafeNormalize(vec, Vector2.Zero);

	public static Vector2 SafeNormalize(this Vector2 vec, Vector2 ifZero) =>
		vec == Vector2.Zero ? ifZero : Vector2.Normalize(vec);

	public static Vector2 Perpendicular(this Vector2 vector) => new Vector2(-vector.Y, vector.X);
}

public static class Ease
{
	public delegate float Easer(float t);

	public static Easer Invert(Easer easer) => t => 1 - easer(1 - t);

	public static readonly Easer CubeIn = t => t * t * t;
	public static readonly Easer CubeOut = Invert(CubeIn);
	public static readonly Easer SineInOut = t => (float)(1 - Math.Cos(t * Math.PI)) / 2;
	public static readonly Easer BackIn = t => t * t * (2.70158f * t - 1.70158f);
	public static readonly Easer BackOut = Invert(BackIn);
	public static readonly Easer BigBackIn = t => t * t * (4 * t - 3);
	public static readonly Easer BigBackOut = Invert(BigBackIn);
}

public abstract class Collider
{
	public Entity Entity;
	public Vector2 Position;
	public abstract float Width { get; set; }
	public abstract float Height { get; set; }
	public virtual float AbsoluteLeft => (Entity?.X ?? 0) + Position.X;
	public virtual float AbsoluteTop => (Entity?.Y ?? 0) + Position.Y;

	/// <summary>The absolute box of a hitbox; for a circle, the box it sits in.</summary>
	public RectangleF Bounds => new RectangleF(AbsoluteLeft, AbsoluteTop, Width, Height);

	public abstract bool Collide(Vector2 point);

	public bool Collide(Rectangle rect) => Collide(new Hitbox(rect.Width, rect.Height, rect.X, rect.Y));

	public virtual bool Collide(Collider other)
	{
		if (other is ColliderList list)
			return list.Collide(this);
		if (this is Circle circle)
			return other is Circle o ? Vector2.Distance(circle.AbsoluteCenter, o.AbsoluteCenter) < circle.Radius + o.Radius : other.CircleHits(circle);
		return other is Circle c ? CircleHits(c) : Bounds.Overlaps(other.Bounds);
	}

	private bool CircleHits(Circle circle)
	{
		RectangleF box = Bounds;
		Vector2 center = circle.AbsoluteCenter;
		Vector2 closest = new Vector2(MathHelper.Clamp(center.X, box.X, box.X + box.Width), MathHelper.Clamp(center.Y, box.Y, box.Y + box.Height));
		return Vector2.Distance(closest, center) < circle.Radius;
	}
}

public struct RectangleF
{
	public float X, Y, Width, Height;

	public RectangleF(float x, float y, float width, float height)
	{
		X = x;
		Y = y;
		Width = width;
		Height = height;
	}

	public bool Overlaps(RectangleF o) => X < o.X + o.Width && o.X < X + Width && Y < o.Y + o.Height && o.Y < Y + Height;

	public bool Contains(Vector2 p) => p.X >= X && p.X < X + Width && p.Y >= Y && p.Y < Y + Height;
}

public class Hitbox : Collider
{
	public Hitbox(float width, float height, float x = 0, float y = 0)
	{
		Width = width;
		Height = height;
		Position = new Vector2(x, y);
	}

	public override float Width { get; set; }
	public override float Height { get; set; }

	public override bool Collide(Vector2 point) => Bounds.Contains(point);
}

public class Circle : Collider
{
	public float Radius;

	public Circle(float radius, float x = 0, float y = 0)
	{
		Radius = radius;
		Position = new Vector2(x, y);
	}

	public Vector2 AbsoluteCenter => (Entity?.Position ?? Vector2.Zero) + Position;
	public override float Width { get => Radius * 2; set => Radius = value / 2; }
	public override float Height { get => Radius * 2; set => Radius = value / 2; }
	public override float AbsoluteLeft => AbsoluteCenter.X - Radius;
	public override float AbsoluteTop => AbsoluteCenter.Y - Radius;

	public override bool Collide(Vector2 point) => Vector2.Distance(point, AbsoluteCenter) < Radius;
}

public class ColliderList : Collider
{
	private readonly Collider[] colliders;

	public ColliderList(params Collider[] colliders) => this.colliders = colliders;

	private IEnumerable<Collider> Members => colliders.Select(c =>
	{
		c.Entity = Entity;
		return c;
	});

	public override float Width { get => AbsoluteRight - AbsoluteLeft; set { } }
	public override float Height { get => Members.Max(c => c.AbsoluteTop + c.Height) - AbsoluteTop; set { } }
	public override float AbsoluteLeft => Members.Min(c => c.AbsoluteLeft);
	public override float AbsoluteTop => Members.Min(c => c.AbsoluteTop);
	private float AbsoluteRight => Members.Max(c => c.AbsoluteLeft + c.Width);

	public override bool Collide(Vector2 point) => Members.Any(c => c.Collide(point));

	public override bool Collide(Collider other) => Members.Any(c => c.Collide(other));
}

public class Camera
{
	public Vector2 Position;
}

/// <summary>A blank texture: it knows its size and draws nothing.</summary>
public class MTexture
{
	public int Width, Height;

	public MTexture(int width, int height)
	{
		Width = width;
		Height = height;
	}

	public MTexture GetSubtexture(int x, int y, int width, int height) => new MTexture(width, height);

	public void Draw(Vector2 position, Vector2 origin = default, Color color = default) { }

	public void DrawCentered(Vector2 position, Color color = default, float scale = 1) { }

	public void DrawJustified(Vector2 position, Vector2 justify, Color color = default, float scale = 1, float rotation = 0, SpriteEffects flip = SpriteEffects.None) { }
}

/// <summary>Textures by path: the PNGs under Graphics/Atlases/NAME of the content roots, read for
/// their size alone, and a blank 64 by 64 texture for the game's own art, which is not here.</summary>
public class Atlas
{
	private readonly string name;

	public Atlas(string name) => this.name = name;

	public MTexture this[string path]
	{
		get
		{
			string file = Celeste.Mod.Everest.Content.Find($"Graphics/Atlases/{name}/{path}.png");
			if (file == null)
				return new MTexture(64, 64);
			byte[] header = new byte[24];
			using (FileStream stream = File.OpenRead(file))
				stream.ReadExactly(header);
			return new MTexture(ReadBigEndian(header, 16), ReadBigEndian(header, 20));
		}
	}

	private static int ReadBigEndian(byte[] bytes, int at) => bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3];
}

public class GraphicsComponent : Component
{
	public Vector2 Position, Scale = Vector2.One;
	public float Rotation;

	public GraphicsComponent(bool active) : base(active, true) { }

	public Vector2 RenderPosition => (Entity?.Position ?? Vector2.Zero) + Position;
}

public class Sprite : GraphicsComponent
{
	public string CurrentAnimationID = "";
	public float Rate = 1;

	public Sprite(Atlas atlas = null, string path = "") : base(true) { }

	public void Add(string id, string path, float delay, params int[] frames) { }

	public void AddLoop(string id, string path, float delay) { }

	/// <summary>
	/// Any ID is accepted and only recorded, and no frames play; Monocle's Sprite throws for an ID
	/// that was never added.
	/// </summary>
	public void Play(string id, bool restart = false) => CurrentAnimationID = id;

	/// <summary>
	/// Ends at once in this stub, while Monocle's version waits until the animation stops.
	/// </summary>
	public IEnumerator PlayRoutine(string id, bool restart = false)
	{
		Play(id);
		yield break;
	}

	public void CenterOrigin() { }
}

public class SpriteBank
{
	/// <summary>
	/// Any ID gives a new empty sprite in this stub, while Monocle's SpriteBank throws for an ID it
	/// does not hold.
	/// </summary>
	public Sprite Create(string id) => new Sprite();
}

public class TileGrid : Component
{
	public TileGrid() : base(false, true) { }
}

public class Autotiler
{
	public struct Generated
	{
		public TileGrid TileGrid;
	}

	/// <summary>
	/// The tile ID and the size are ignored here, and the grid holds no tiles.
	/// </summary>
	public Generated GenerateBox(char id, int tilesX, int tilesY) => new Generated { TileGrid = new TileGrid() };
}

public class ParticleType { }

public class ParticleSystem
{
	public void Emit(ParticleType type, Vector2 position, float direction) { }

	public void Emit(ParticleType type, int amount, Vector2 position, Vector2 positionRange) { }
}

public static class Draw
{
	public static void Rect(float x, float y, float width, float height, Color color) { }

	public static void Line(Vector2 start, Vector2 end, Color color) { }
}

/// <summary>A button that the host presses for one frame.</summary>
public class VirtualButton
{
	public bool Pressed;

	public void ConsumePress() => Pressed = false;

	public void ConsumeBuffer() => Pressed = false;
}

public class StateMachine
{
	/// <summary>
	/// A plain number in this stub: setting it runs no begin, update or end callbacks, unlike
	/// Monocle's StateMachine component.
	/// </summary>
	public int State;

	public static implicit operator int(StateMachine machine) => machine.State;
}

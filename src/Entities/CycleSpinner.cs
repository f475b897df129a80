/*
 * Hazards that kill the player on touch and move along paths driven by the named clocks of
 * CycleController. BaseSpinner builds the collider and the look (blade, star or dust) and handles
 * the shared movement effects. Each subclass computes a position every frame from
 * CycleController.GetTime and passes it to MoveTo, which sets the position and emits trail
 * particles. CycleSpinner orbits a center node, and CycleTrackSpinner travels between nodes with a
 * pause at each. After a kill, Moving turns false and both subclasses stop repositioning.
 */
using System.Collections.Generic;
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace CelesteSMB.Entities;

public abstract class BaseSpinner : Entity
{
    public string SpinnerType;
    protected bool Moving = true;
    private int colorID;

    private Sprite Sprite;
    private DustGraphic dusty;
    private Vector2 outwards;

    public BaseSpinner(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        // A circle of radius 6 plus a flat 16 by 4 box across the middle.
        Collider = new ColliderList(new Circle(6f), new Hitbox(16f, 4f, -8f, -3f));
        Add(new PlayerCollider(OnPlayer));

        SpinnerType = data.Attr("sprite", "blade");

        Depth = -50;

        // Unknown sprite names fall into the blade case and are rewritten to "blade", so later
        // switches on SpinnerType see only the three known values. For "dust", Sprite stays null,
        // and OnTrackStart has no dust case, so it never touches it.
        switch (SpinnerType)
        {
            case "blade":
            default:
                SpinnerType = "blade";
                Add(Sprite = GFX.SpriteBank.Create("templeBlade"));
                Sprite.Play("idle");
                break;
            case "star":
                Add(Sprite = GFX.SpriteBank.Create("moonBlade"));
                // The random color 0 to 2 picks both the star animation and its trail particles.
                colorID = Calc.Random.Choose(0, 1, 2);
                Sprite.Play("idle" + colorID);
                break;
            case "dust":
                Add(dusty = new DustGraphic(eyes: true, stars: false, onlyY: false));
                dusty.EyeDirection = Vector2.UnitX;
                dusty.OnEstablish = Establish;
                break;
        }
    }

    public virtual void OnPlayer(Player player)
    {
        Vector2 direction = Calc.SafeNormalize(player.Position - Position);
        // A non-null result from Die counts as a kill. Only then does movement freeze and the dust
        // graphic react.
        if (player.Die(direction) != null)
        {
            Moving = false;
            if (dusty != null)
                dusty.OnHitPlayer();
        }
    }

    protected void OnTrackStopped()
    {
    }

    protected void OnTrackStart()
    {
        switch (SpinnerType)
        {
            case "blade":
                Sprite.Play("spin");
                Audio.Play("event:/game/05_mirror_temple/bladespinner_spin", Position);
                break;
            case "star":
                // Each start of a track move advances the star's color, wrapping 2 back to 0, so
                // the trail color from MoveTo changes as well.
                colorID++;
                colorID %= 3;
                Sprite.Play("spin" + colorID);
                Audio.Play("event:/game/05_mirror_temple/bladespinner_spin", Position);
                break;
        }
    }

    protected void MoveTo(Vector2 position)
    {
        Vector2 moved = position - Position;
        Position = position;
        switch (SpinnerType)
        {
            case "blade":
                // Particles appear only when the position changed this frame, and at most once per
                // 0.04 seconds.
                if (moved != Vector2.Zero && Scene.OnInterval(0.04f))
                {
                    SceneAs<Level>().ParticlesBG.Emit(BladeTrackSpinner.P_Trail, 2, Position, Vector2.One * 3f);
                }

                break;
            case "star":
                if (moved != Vector2.Zero && Scene.OnInterval(0.04f))
                {
                    SceneAs<Level>().ParticlesBG.Emit(StarTrackSpinner.P_Trail[colorID], 1, Position, Vector2.One * 3f);
                }

                break;
            case "dust":
                if (moved != Vector2.Zero && Scene.OnInterval(0.04f))
                {
                    SceneAs<Level>().ParticlesBG.Emit(DustStaticSpinner.P_Move, 1, Position, Vector2.One * 4f);
                }

                break;
        }

        if (moved != Vector2.Zero && dusty != null)
        {
            // The dust eyes turn toward the direction of motion.
            dusty.EyeTargetDirection = Calc.SafeNormalize(moved);
        }
    }

    private void Establish()
    {
        // Hooked to dusty.OnEstablish. The axis is fixed to (1,0), which gives side (0,1): a 4 by
        // 4 box 4 pixels below is tested first, then one 4 pixels above.
        Vector2 axis = Calc.SafeNormalize(Vector2.UnitX);
        Vector2 side = new Vector2(-axis.Y, axis.X);
        bool solidBeside = Scene.CollideCheck<Solid>(new Rectangle((int)(X + side.X * 4f) - 2, (int)(Y + side.Y * 4f) - 2, 4, 4));
        if (!solidBeside)
        {
            side = -side;
            solidBeside = Scene.CollideCheck<Solid>(new Rectangle((int)(X + side.X * 4f) - 2, (int)(Y + side.Y * 4f) - 2, 4, 4));
        }

        if (solidBeside)
        {
            float length = Vector2.UnitX.Length();
            for (int i = 8; i < length && solidBeside; i += 8)
            {
                solidBeside = solidBeside && Scene.CollideCheck<Solid>(new Rectangle((int)(X + side.X * 4f + axis.X * i) - 2, (int)(Y + side.Y * 4f + axis.Y * i) - 2, 4, 4));
            }

            if (solidBeside)
            {
                List<DustGraphic.Node> list = null;
                // side.X is zero here, so the top or bottom node list is chosen, and the dust
                // nodes on the solid's side are disabled.
                if (side.X < 0f)
                {
                    list = dusty.LeftNodes;
                }
                else if (side.X > 0f)
                {
                    list = dusty.RightNodes;
                }
                else if (side.Y < 0f)
                {
                    list = dusty.TopNodes;
                }
                else if (side.Y > 0f)
                {
                    list = dusty.BottomNodes;
                }

                if (list != null)
                {
                    foreach (DustGraphic.Node item in list)
                    {
                        item.Enabled = false;
                    }
                }

                // outwards points away from the solid, and the graphic is nudged 1 pixel toward
                // the solid. The eyes aim 30% of the way from outwards toward angle 0.
                outwards = -side;
                dusty.Position -= side;
                dusty.EyeDirection = dusty.EyeTargetDirection = Calc.AngleToVector(Calc.AngleLerp(Calc.Angle(outwards), 0f, 0.3f), 1f);
            }
        }
    }
}

[CustomEntity("ElmeRix/RotateSpinner")]
public class CycleSpinner : BaseSpinner
{
    private Vector2 center;
    private string cycle;
    private float cycleOffset, localSpeed;
    private float rotInit, length;
    bool Clockwise;

    public CycleSpinner(EntityData data, Vector2 offset)
        : base(data, offset)
    {
        Vector2 position = data.Position + offset;
        // The first node is the orbit center; the radius and start angle come from the placed
        // position relative to it.
        center = data.Nodes[0] + offset;

        float rotation = Calc.Angle(center, position);
        rotation = Calc.WrapAngle(rotation);
        // Pi is added because Map in Update turns val 0 into Pi. The two add up to rotation plus
        // 2Pi, so at val 0 the spinner sits exactly at its placed position.
        rotInit = rotation + MathHelper.Pi; 
        length = (position - center).Length();

        cycle = data.Attr("cycle", "none");
        Clockwise = data.Bool("clockwise", true);
        cycleOffset = data.Float("offset");
        localSpeed = data.Float("localSpeed", 1);

        // Attaches to a solid or jumpthru covering the center and shifts center and spinner
        // together, so the orbit follows the platform.
        Add(new StaticMover
        {
            SolidChecker = (Solid s) => s.CollidePoint(center),
            JumpThruChecker = (JumpThru jt) => jt.CollidePoint(center),
            OnMove = delegate(Vector2 v)
            {
                center += v;
                Position += v;
            }, OnDestroy = delegate { }
        });
    }

    public override void Update()
    {
        base.Update();
        if (!Moving)
        {
            return;
        }

        
        if (cycle != null)
        {
            // A cycle time of 2 divided by localSpeed makes one full turn, and the offset is counted
            // in turns. Map sends val 0 to 1 onto Pi to -Pi.
            float val = CycleController.GetTime(cycle) * localSpeed / 2 + cycleOffset;
            // The net angle is rotation minus 2Pi times val, or plus it when Clockwise. With Y
            // pointing down, a growing angle turns clockwise on screen. Example: time 1,
            // localSpeed 1 and offset 0.25 give val 0.75, three quarters of a turn.
            if (Clockwise) val = -val;
            MoveTo(center + Calc.AngleToVector(Calc.Map(val, 0f, 1f, MathHelper.Pi, -MathHelper.Pi) + rotInit, length));
        }
    }
}

[CustomEntity("ElmeRix/TrackSpinner")]
public class CycleTrackSpinner : BaseSpinner
{
    private Vector2[] nodes;
    private string cycle;
    private float cycleOffset;
    private float moveTime, stopTime;
    private float localSpeed;
    private bool looped;
    private float lastValue;

    public CycleTrackSpinner(EntityData data, Vector2 offset) : base(data, offset)
    {
        nodes = data.NodesWithPosition(offset);
        cycleOffset = data.Float("offset");
        cycle = data.Attr("cycle", "none");
        moveTime = data.Float("moveTime", 0.9f);
        stopTime = data.Float("stopTime", 0.1f);
        localSpeed = data.Float("localSpeed", 1);
        looped = data.Bool("looped");
    }

    public override void Update()
    {
        base.Update();
        if (!Moving)
        {
            return;
        }
        // The number of segments in one full loop. Looped tracks go from the last node back to the
        // first, and others go out and back: 3 nodes give 3 looped or 4 unlooped.
        int nodeAmount = looped ? nodes.Length : (nodes.Length - 1) * 2;

        Vector2 GetNode(int index)
        {
            // Unlooped indices past the end are mirrored. With 3 nodes, index 3 becomes 6-3-2 = 1,
            // so the visiting order is 0,1,2,1, and index 4 wraps to 0.
            index %= nodeAmount;
            if (index >= nodes.Length)
            {
                index = (nodes.Length * 2) - index - 2;
            }
            return nodes[index % nodes.Length];
        }

        // Requiring two or more nodes also keeps GetNode from taking a modulo by zero, which is
        // the nodeAmount of an unlooped single node.
        if (cycle != null && nodes.Length > 1)
        {
            float time = moveTime + stopTime;
            float loopTime = time * nodeAmount;

            // The offset counts whole segments. Negative clock times, as from Backwards or Rewind,
            // are lifted by whole loops, since % keeps the sign of a negative value.
            float value = CycleController.GetTime(cycle) * localSpeed + cycleOffset * time;
            while (value < 0) value += loopTime;
            value %= loopTime;

            // With the defaults (0.9 move, 0.1 stop) and 3 unlooped nodes, value 2.55 gives
            // nodeInd 2 and a phase of 0.55, which is past the stop. Progress from node 2 to node
            // 1 is (0.55-0.1)/0.9 = 0.5, and SineInOut keeps it at 0.5, the midpoint.
            int nodeInd = (int)(value / time);
            value %= time;
            Vector2 newPos;

            // While waiting, it stands on this node, also when the time jumped here.
            if (value <= stopTime)
            {
                newPos = GetNode(nodeInd);
                MoveTo(newPos);
                // lastValue is last frame's phase. Moving into waiting calls OnTrackStopped, and
                // the reverse calls OnTrackStart; since lastValue starts at 0, a spinner that
                // begins mid-move starts on its first frame.
                if (lastValue > stopTime)
                    OnTrackStopped();
            }
            else
            {
                if (lastValue <= stopTime)
                    OnTrackStart();

                Vector2 oldPos = GetNode(nodeInd);
                Vector2 nextPos = GetNode(nodeInd + 1);
                newPos = Vector2.Lerp(oldPos, nextPos, Ease.SineInOut((value - stopTime) / moveTime));
                MoveTo(newPos);
            }
            lastValue = value;
        }
    }
}

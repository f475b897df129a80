/*
 * Moves a solid block through its nodes in step with a named cycle time from CycleController: it
 * waits stopTime at each node, then eases to the next over moveTime. The position is worked out
 * from the cycle clock on every update rather than built up step by step, so blocks sharing a
 * cycle stay in phase, and offset shifts a block by whole segments. Unlooped blocks go back and
 * forth along the nodes, while looped ones wrap from the last node to the first. On each arrival
 * the block plays an impact sound and emits dust along its leading edge.
 */
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace CelesteSMB.Entities;

[CustomEntity("ElmeRix/CycleBlock")]

public class CycleBlock : Solid
{
    /// <summary>
    /// Autotiled box drawn in the chosen tile type.
    /// </summary>
    private TileGrid sprite;

    /// <summary>
    /// Node 0 is the block's own placed position, followed by the editor nodes.
    /// </summary>
    private Vector2[] nodes;

    private string cycle;

    private float cycleOffset;

    private float moveTime;
    private float stopTime;
    private float localSpeed;

    private bool looped;

    public CycleBlock(Vector2[] nodes, float width, float height, string cycle, char tile, float moveTime, float stopTime, float localSpeed, float offset, bool looped)
        : base(nodes[0], width, height, false)
    {
        // The block starts non-solid, and Update turns collision on from its fifth update onward.
        Collidable = false;

        this.nodes = nodes;
        this.cycle = cycle;
        cycleOffset = offset;
        this.moveTime = moveTime;
        this.stopTime = stopTime;
        this.localSpeed = localSpeed;
        this.looped = looped;
        

        // The autotiler draws its tile variations from a temporary generator pushed here and
        // popped right after, so the layout takes only one seed draw from Calc.Random.
        Calc.PushRandom(Calc.Random.Next());
        Add(sprite = GFX.FGAutotiler.GenerateBox(tile, (int)Width / 8, (int)Height / 8).TileGrid);
        Calc.PopRandom();
        Add(new LightOcclude());
    }

    public CycleBlock(EntityData data, Vector2 offset)
        : this(data.NodesWithPosition(offset), data.Width, data.Height, data.Attr("cycle"), data.Char("tileType"), data.Float("moveTime", 0.9f), data.Float("stopTime", 0.1f), data.Float("localSpeed", 1f), data.Float("offset", 0f), data.Bool("looped", false))
    {
    }

    /// <summary>
    /// Emits stop particles every 4 pixels, jittered by up to 1, along the right or left edge for
    /// horizontal motion and along the bottom or top edge for vertical motion, aimed in the
    /// direction moved.
    /// </summary>
    private void StopParticles(Vector2 moved)
    {
	    Level level = SceneAs<Level>();
        float angle = Calc.Angle(moved);
        if (moved.X > 0f)
        {
            Vector2 position = new Vector2(Right - 1f, Top);
            for (int j = 0; j < Height; j += 4)
            {
                level.Particles.Emit(FinalBossMovingBlock.P_Stop, position + Vector2.UnitY * (2 + j + Calc.Range(Calc.Random, -1, 1)), angle);
            }
        }
        else if (moved.X < 0f)
        {
            Vector2 position2 = new Vector2(Left, Top);
            for (int k = 0; k < Height; k += 4)
            {
                level.Particles.Emit(FinalBossMovingBlock.P_Stop, position2 + Vector2.UnitY * (2 + k + Calc.Range(Calc.Random, -1, 1)), angle);
            }
        }
        if (moved.Y > 0f)
        {
            Vector2 position3 = new Vector2(Left, Bottom - 1f);
            for (int l = 0; l < Width; l += 4)
            {
                level.Particles.Emit(FinalBossMovingBlock.P_Stop, position3 + Vector2.UnitX * (2 + l + Calc.Range(Calc.Random, -1, 1)), angle);
            }
        }
        else if (moved.Y < 0f)
        {
            Vector2 position4 = new Vector2(Left, Top);
            for (int m = 0; m < Width; m += 4)
            {
                level.Particles.Emit(FinalBossMovingBlock.P_Stop, position4 + Vector2.UnitX * (2 + m + Calc.Range(Calc.Random, -1, 1)), angle);
            }
        }
    }


    /// <summary>
    /// Phase within the current segment on the previous update, used to detect arrival at a node.
    /// </summary>
    float lastValue;
    int wait = 0;
    public override void Update()
    {
        base.Update();
        if(wait ++ > 3)
        {
            Collidable = true;
        }
        // Unlooped paths visit every node but the two ends twice, so three nodes give four
        // segments.
        int nodeAmount = looped ? nodes.Length : (nodes.Length - 1) * 2;

        Vector2 GetNode(int index)
        {
            // Indices past the last node fold back: with three nodes, index 3 gives 3 * 2 - 3 - 2
            // = 1, producing the order 0, 1, 2, 1.
            index = index % nodeAmount;
            if (index >= nodes.Length)
            {
                index = nodes.Length * 2 - index - 2;
            }
            return nodes[index % nodes.Length];
        }

        if (cycle != null && nodes.Length > 1)
        {
            float timing = moveTime + stopTime;
            float totalTiming = timing * nodeAmount;

            // The cycle time is scaled by localSpeed, and offset counts whole stop-plus-move
            // segments.
            float value = CycleController.GetTime(cycle) * localSpeed + cycleOffset * timing;

            // The C# remainder keeps the sign, so a negative value is raised first so that it
            // lands between 0 and totalTiming.
            while (value < 0)
            {
                value += totalTiming;
            }
            value = value % totalTiming;

            // With moveTime 0.9, stopTime 0.1 and three unlooped nodes, a time of 5.5 gives 1.5 of
            // 4. That is segment 1 at phase 0.5, past the stop, so the block moves from node 1
            // toward node 2 at CubeIn(0.4 / 0.9).
            int index = (int)(value / timing);
            value = value % timing;

            Vector2 lerpValue;
            if (value <= stopTime)
            {
                lerpValue = GetNode(index);
            }
            else
            {
                Vector2 start = GetNode(index);
                Vector2 end = GetNode(index + 1);

                lerpValue = Vector2.Lerp(start, end, Ease.CubeIn((value - stopTime) / (moveTime)));
            }

            // The block moves by its difference from the exact position, so the Solid move methods
            // carry riders along.
            Vector2 move = lerpValue - ExactPosition;
            MoveH(move.X);
            MoveV(move.Y); 

            // Arrival is the update where the phase drops from the moving part back into the stop,
            // and the particles follow the direction of that last move.
            if (lastValue > stopTime && value <= stopTime)
            {
                Audio.Play("event:/game/06_reflection/fallblock_boss_impact", Center).setVolume(0.4f);
                StopParticles(Calc.SafeNormalize(move));
            }

            lastValue = value;

            
        }
    }
}

/*
 * Keeps named clocks that spinners read to place themselves. Each CycleController entity registers
 * under its cycleID in a static table. Every frame it advances its own timer by a speed that eases
 * toward the target of its current state, scaled by the rate from the map. Static methods let
 * other code read a clock's time or state, change the state, jump clocks to a time offset, or
 * switch reads to a separate preview timer. OnStart has to run to empty the table, because the
 * table is static and is only cleared there.
 */
using System.Collections.Generic;
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace CelesteSMB.Entities;

[CustomEntity("ElmeRix/CycleControl"), Tracked(false)]
public class CycleController : Entity
{
    /// <summary>
    /// While true, Update advances previewTimer and previewSpeed instead of timer and speed, and
    /// GetTime returns previewTimer, so the regular timer stays where it was.
    /// </summary>
    public static bool UsingPreview = false;

    public enum CycleState
    {
        Rewind,
        Backwards,
        Stopped,
        Playing,
        FastForward
    }
    private CycleState state, previewState;
    private float timer, previewTimer;
    /// <summary>
    /// speed is the current signed multiplier, between -2 and 2, eased toward the state's target;
    /// rate is the fixed scale from the map's speed attribute.
    /// </summary>
    private float speed, previewSpeed;
    private float rate;

    /// <summary>
    /// Keyed by cycleID. The first controller with a given ID is registered; later ones with the
    /// same ID are not added, so GetTime never reads them.
    /// </summary>
    private static Dictionary<string, CycleController> controllers = new Dictionary<string, CycleController>();

    public static void OnStart() {
        controllers.Clear();
    }

    public static void StopPreview()
    {
        UsingPreview = false;
    }

    public static void StartPreview()
    {
        UsingPreview = true;
        foreach (var item in controllers.Values)
        {
            // Each preview starts from zero, while the regular timers keep their values for when
            // StopPreview switches back.
            item.previewTimer = 0;
        }
    }

    public static void SetTime(float offset)
    {
        foreach (var key in controllers.Keys)
        {
            var controller = controllers[key];
            // Only Playing and Backwards clocks are set; other states keep their timer. The offset
            // is scaled by rate and negated for Playing: offset 2 with rate 0.5 gives timer -1
            // when Playing and 1 when Backwards.
            var localOffset = offset * controller.rate;
            switch (controller.state)
            {
                case CycleState.Playing:
                    controller.timer = -localOffset;
                    break;
                case CycleState.Backwards:
                    controller.timer = localOffset;
                    break;
            }
        }
    }

    public static float GetTime(string name)
    { //used for the cycle spinners
        // "none" follows the scene's active time, so spinners without a cycle still move; names
        // with no controller give a frozen 0.
        if (name == "none")
            return Engine.Scene.TimeActive;

        if (!controllers.ContainsKey(name))
        {
            return 0;
        }

        var controller = controllers[name];

        if (!UsingPreview)
            return controller.timer;
        else
            return controller.previewTimer;
    }

    public static CycleState GetCycleState(string name)
    {
        if (name == "none")
            return CycleState.Playing;

        if (!controllers.ContainsKey(name))
            return CycleState.Stopped;

        return controllers[name].state;
    }

    public static void SetCycleState(string name, CycleState state)
    {
        if (!controllers.ContainsKey(name) || name == "none")
            return;
        controllers[name].state = state;
    }

    public CycleController(EntityData data, Vector2 offset)
        : base(offset)
    {
        state = data.Enum("initialState", CycleState.Playing);
        rate = data.Float("speed", 1);
        string name = data.Attr("cycleID", "base");
        if (!controllers.ContainsKey(name))
            controllers.Add(name, this);

        // speed starts exactly at the target for the initial state, so a clock runs at full speed
        // from its first frame without easing in.
        switch (state)
        {
            case CycleState.Rewind:
                speed = -2;
                break;
            case CycleState.Backwards:
                speed = -1;
                break;
            case CycleState.Stopped:
                speed = 0;
                break;
            case CycleState.Playing:
                speed = 1;
                break;
            case CycleState.FastForward:
                speed = 2;
                break;
        }
        previewSpeed = speed;
    }

    public override void Update()
    {
        var player = Scene.Tracker.GetEntity<Player>();
        // Clocks pause only while the tracked player's state machine is in state 13; with no
        // player they keep running.
        if (player == null || player.StateMachine != 13)
        {
            float addSpeed = (UsingPreview ? previewSpeed : speed) * rate * Engine.DeltaTime;
            if (UsingPreview)
                previewTimer += addSpeed;
            else
                timer += addSpeed;
            var nextSpeed =
                state switch
                {
                    CycleState.Rewind => -2,
                    CycleState.Backwards => -1,
                    CycleState.Playing => 1,
                    CycleState.FastForward => 2,
                    _ => 0,
                };
            // Speed moves by at most 3 per second, so going from Playing (1) to Rewind (-2) takes
            // one second, in which the timer slows, halts and reverses smoothly.
            if (UsingPreview)
                previewSpeed = Calc.Approach(previewSpeed, nextSpeed, Engine.DeltaTime * 3);
            else
                speed = Calc.Approach(speed, nextSpeed, Engine.DeltaTime * 3);
        }
        base.Update();
    }
}

/*
 * Counts the displayed strawberry total toward ArcadeController.StrawberryCount in timed steps and
 * shows it modulo 50. Each time the running count passes a multiple of 50, it plays a sound and
 * gives an extra life.
 */
using System;
using Celeste;
using Monocle;

namespace CelesteSMB.Entities
{
    [Tracked(false)]
    public class StrawberryDisplay : TotalStrawberriesDisplay
    {
        new StrawberriesCounter counter;
        private float waitTime;
        private int realCount = 0;
        public StrawberryDisplay() : base()
        {
            counter = Get<StrawberriesCounter>();
            counter.Amount = 0;
        }
        public void OnReset()
        {
            realCount = 0;
            counter.Amount = 0;
        }
        public override void Update()
        {
            base.Update();
            DrawLerp = 1f;
            if (waitTime <= 0)
            {
                if(realCount != ArcadeController.StrawberryCount)
                {
                    // Each step covers a quarter of the remaining gap, rounded up and capped at
                    // 21. A gap of 10 steps by 3 and a gap of 200 steps by 21, with one step every
                    // 0.15 s.
                    int iter = (int)Math.Min(Math.Ceiling((ArcadeController.StrawberryCount - realCount) * .25f), 21);
                    // A smaller remainder after the step means a multiple of 50 was crossed; for
                    // example, 48 + 3 turns 48 into 1. Since a step is at most 21, at most one
                    // crossing can happen per step.
                    if(((realCount) % 50) > ((realCount + iter) % 50))
                    {
                        Audio.Play("event:/game/general/strawberry_get", "count", 5f);
                        ArcadeController.Lives++;
                    }
                    realCount += iter;
                    counter.Amount = realCount % 50;
                    waitTime = .15f;
                }
            }
            // Using raw delta time keeps the counting pace the same whatever the game's time scale
            // is.
            waitTime -= Engine.RawDeltaTime;
        }
        public override void Removed(Scene scene)
        {
            base.Removed(scene);
        }
        public override void SceneEnd(Scene scene)
        {
            base.SceneEnd(scene);
        }
        public override void Added(Scene scene)
        {
            base.Added(scene);
        }

    }
}

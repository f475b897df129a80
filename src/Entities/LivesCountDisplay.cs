/*
 * Shows the arcade life count on the left of the HUD as a heart, an "x" and the number of lives
 * over a background strip. The entity is global, so it stays across levels. It moves down so that
 * it clears the speedrun clock. LivesCounter checks ArcadeController.Lives every frame and bounces
 * the number whenever it changes.
 */
using Celeste;
using Microsoft.Xna.Framework;
using Monocle;

namespace CelesteSMB.Entities
{
    public class LivesCountDisplay : Entity
    {
        private const int YPos = 170;

        private MTexture bg;

        public LivesCountDisplay()
        {
            bg = GFX.Gui["strawberryCountBG"];
            Y = YPos;
            Depth = -101;
            Tag = Tags.HUD | Tags.Global | Tags.PauseUpdate | Tags.TransitionUpdate;
            Add(new LivesCounter());
        }


        public override void Update()
        {
            base.Update();
            // While the timer is shown, the row moves 58 px lower for the chapter clock and 78 px
            // lower for the file clock; while it is hidden, the row keeps its last Y.
            if (!SceneAs<Level>().TimerHidden)
            {
                float newY = YPos;
                if (Settings.Instance.SpeedrunClock == SpeedrunType.Chapter)
                {
                    newY += 58f;
                }
                else if (Settings.Instance.SpeedrunClock == SpeedrunType.File)
                {
                    newY += 58f + 20f;
                }
                Position.Y = newY;
            }
        }
        public override void Render()
        {
            // The strip's X follows the measured width of the lives text, so more digits push the
            // strip right.
            bg.DrawJustified(Position + new Vector2(ActiveFont.Measure($"{ArcadeController.Lives}").X - bg.Width + 140, 0), Vector2.Zero);
            base.Render();
        }
        public class LivesCounter : Component
        {
            private MTexture heart;
            private int displayNumber;
            private Wiggler wiggler;
            public LivesCounter() : base(true, true)
            {
                wiggler = Wiggler.Create(0.5f, 3f);
                wiggler.StartZero = true;
                wiggler.UseRawDeltaTime = true;
                heart = GFX.Gui["menu/credits"];
                displayNumber = ArcadeController.Lives;
            }

            public override void Update()
            {
                // Polling instead of being notified means any change to Lives, up or down, starts
                // the bounce on the next frame.
                if (displayNumber != ArcadeController.Lives)
                {
                    displayNumber = ArcadeController.Lives;
                    wiggler.Start();
                }
                wiggler.Update();
                base.Update();
            }
            public override void Render()
            {
                base.Render();
                heart.DrawCentered(Entity.Position + new Vector2(65, 10), Color.White, 0.5f);
                GFX.Gui["x"].DrawCentered(Entity.Position + new Vector2(125, 10));
                // The number bounces up to 18 px vertically as the wiggler swings.
                ActiveFont.DrawOutline($"{ArcadeController.Lives}", Entity.Position + new Vector2(150f, -25f + wiggler.Value * 18f), Vector2.Zero, Vector2.One, Color.White, 2f, Color.Black);

            }
        }
    }
}

/*
 * Draws a drifting field of 25 bubble outlines as a backdrop over a 330x190 area that wraps at its
 * edges. The constructor scatters the bubbles once, and each bubble's depth sets how fast it
 * rises, how strongly it follows the camera and how pale it is drawn. Update moves each bubble up
 * and sideways with the level's wind. Render then adds camera parallax and a sideways sine sway,
 * wraps the result back into the field, and draws each bubble with Circle.
 */
using Celeste;
using Celeste.Mod.Backdrops;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using static Celeste.BinaryPacker;

namespace CelesteSMB.Deco
{
    [CustomBackdrop("ElmeRix/Bubbles")]
    class Bubbles : Backdrop
    {
        /// <summary>
        /// Depth runs from 0 for the first bubble up to 24/25 for the last, so later bubbles in the
        /// array are the deeper ones.
        /// </summary>
        private struct Bubble
        {
            public Vector2 position;

            public float size;

            public float wiggle;

            public float depth;
        }

        private const int MAX_SIZE = 5;
        private const int MIN_SIZE = 2;
        private const int WIDTH = 330;
        private const int HEIGHT = 190;

        private Bubble[] bubbles;
        private Color bgColor;

        public Bubbles(Element element)
        {
            bgColor = Calc.HexToColor(element.Attr("color", "FFFFFF"));
            // Calc.Random is replaced by a generator seeded from one draw of the current one, and
            // PopRandom puts the old generator back, so scattering the bubbles advances the shared
            // generator by only that single Next call.
            Calc.PushRandom(Calc.Random.Next());
            bubbles = new Bubble[25];
            for (int i = 0; i < bubbles.Length; i++)
            {
                float speed = 0.4f;
                // Depth is i/25, so i = 5 gives 0.2. The upper bound for wiggle grows from 0.4 to
                // 1.5 with the index, so deeper bubbles can sway faster.
                bubbles[i] = new Bubble
                {
                    position = new Vector2(Calc.Range(Calc.Random, 0, WIDTH), Calc.Range(Calc.Random, 0, HEIGHT)),
                    depth = Calc.Map(i, 0f, bubbles.Length, 0f, 1f),
                    size = Calc.Range(Calc.Random, MIN_SIZE, MAX_SIZE),
                    wiggle = Calc.Range(Calc.Random, speed, Calc.Map(i, 0f, bubbles.Length, speed, 1.5f))
                };
            }
            Calc.PopRandom();
        }
        public override void Update(Scene scene)
        {
            base.Update(scene);
            Level level = scene as Level;
            for (int i = 0; i < bubbles.Length; i++)
            {
                Vector2 pos = bubbles[i].position;
                // Rise speed is (depth + 0.5) * 30 pixels per second; a bubble at depth 0.2 climbs
                // 21 px/s.
                pos.Y -= (bubbles[i].depth + .5f) * Engine.DeltaTime * 30;
                pos.X += level.Wind.X * Engine.DeltaTime;
                // C# % keeps the sign of the left operand, so negative values are lifted into
                // range first; X = -3 becomes 327, and % then handles values at or above the size.
                while(pos.X < 0)
                {
                    pos.X += WIDTH;
                }
                while(pos.Y < 0)
                {
                    pos.Y += HEIGHT;
                }
                pos.X %= WIDTH;
                pos.Y %= HEIGHT;
                bubbles[i].position = pos;
            }
        }

        private void Circle(Vector2 position, float radius, Color color, float factor, int resolution)
        {
            // Draws the outline as four mirrored quarter arcs. Each step finds the next point on
            // the first quarter and reflects it through the centre and through its perpendicular,
            // so resolution segments cover each quarter.
            Vector2 from = Vector2.UnitX * radius;
            Vector2 fromPerpendicular = Calc.Perpendicular(from);
            for (int i = 1; i <= resolution; i++)
            {
                Vector2 to = Calc.AngleToVector(i * (MathF.PI / 2f) / resolution, radius);
                Vector2 toPerpendicular = Calc.Perpendicular(to);
                Color lineColor = Color.Lerp(color, Color.White, factor);
                Draw.Line(position + from, position + to, lineColor);
                Draw.Line(position - from, position - to, lineColor);
                Draw.Line(position + fromPerpendicular, position + toPerpendicular, lineColor);
                Draw.Line(position - fromPerpendicular, position - toPerpendicular, lineColor);
                from = to;
                fromPerpendicular = toPerpendicular;
            }
        }
        public override void Render(Scene scene)
        {
            base.Render(scene);
            Camera camera = (scene as Level).Camera;
            for (int i = 0; i < bubbles.Length; i++)
            {
                // Parallax scales the camera position by 0.05 at depth 0 up to 0.4 at depth 1, so
                // deeper bubbles move more with the camera.
                Vector2 offset = bubbles[i].position - camera.Position * Calc.Map(bubbles[i].depth, 0f, 1f, .05f, .4f);
                // SineMap gives -1..1, so each bubble sways up to 10 px either side at its own
                // wiggle rate.
                offset.X += Calc.SineMap((scene.TimeActive + 100) * bubbles[i].wiggle, -1, 1) * 10;
                while(offset.X < 0)
                {
                    offset.X += WIDTH;
                }
                while (offset.Y < 0)
                {
                    offset.Y += HEIGHT;
                }
                offset.X %= WIDTH;
                offset.Y %= HEIGHT;
                offset -= Vector2.One * 5;
                // Resolution is 5 * 4 = 20 segments per quarter, and depth is the blend toward
                // white, so deeper bubbles are drawn lighter.
                Circle(offset, bubbles[i].size, bgColor, bubbles[i].depth, MAX_SIZE * 4);
            }
        }
    }
}

/*
 * Shows the current level's localized name at the bottom left of the HUD over a background strip,
 * with the creator in parentheses when the dialog has one. LevelNameText reads both strings from
 * dialog keys built from the id passed in. It animates them letter by letter using a timer that
 * starts when the component is created.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Celeste;
using Celeste.Mod;

namespace CelesteSMB.Entities
{
    public class LevelNameDisplay : Entity
    {
        private LevelNameText nameText;
        private MTexture bg;

        public LevelNameDisplay(string name)
        {
            // Updating while paused, frozen or in a transition keeps the letter intro running
            // through those states.
            Tag = Tags.HUD | Tags.PauseUpdate | Tags.FrozenUpdate | Tags.TransitionUpdate;
            bg = GFX.Gui["strawberryCountBG"];
            Logger.Log("CelesteSMB", name);
            Add(nameText = new LevelNameText(name));
            Position.Y = Engine.Height - 50;
            Position.X = 10;
        }
        public override void Update()
        {
            base.Update();
        }
        public override void Render()
        {
            // The strip is drawn 12 px left of the entity so it sits under the text's left edge.
            bg.DrawJustified(Position + new Vector2(-12, 0), Vector2.Zero, Color.White);
            base.Render();
        }
        [Tracked(false)]
        public class LevelNameText : Component
        {
            private string text;
            private Wiggler wiggler, tempWiggler;
            private Tween[] scoreTweens;
            private float introTimer;
            /// <summary>
            /// The id is a dialog key prefix; Render appends "_arcadeName" and "_creator" to it.
            /// </summary>
            public LevelNameText(string id) : base(true, true)
            {
                text = id;
                wiggler = Wiggler.Create(0.5f, 3.5f);
                wiggler.StartZero = true;
                wiggler.UseRawDeltaTime = true;
                tempWiggler = Wiggler.Create(0.3f, 5f);
                tempWiggler.StartZero = true;
                tempWiggler.UseRawDeltaTime = true;
            }


            public void DisplayScore(int scoreRaw, int mult, bool halfTime)
            {
                int targetIndex = 2;
                if (mult > 1)
                {
                    targetIndex++;
                }
                if (halfTime)
                {
                    targetIndex++;
                }
            }
            public override void Update()
            {
                // introTimer is never reset, so the reveal plays once for each component instance.
                introTimer += Engine.DeltaTime;
                wiggler.Update();
                tempWiggler.Update();

                base.Update();
            }
            /// <summary>
            /// start shifts the letter index, so the creator's letters carry on the reveal after
            /// the name's letters.
            /// </summary>
            private void RenderWiggle(string text, Vector2 position, Vector2 scale, Color color, int start)
            {
                for (int i = 0; i < text.Length; i++)
                {
                    float width = 0;
                    if (i == 0)
                        width = 0;
                    else
                        width = ActiveFont.Measure(text[0..(i)]).X * scale.X;
                    float delay = 0.04f;
                    int place = i + start;
                    // Letter place p fades in between p*0.04 and (p+2)*0.04 seconds; place 3 fades
                    // from 0.12 s to 0.20 s.
                    float alpha = Calc.ClampedMap(introTimer, (place) * (delay), (place + 2) * delay, 0, 1);
                    // The vertical offset eases from 30 px to 0 over five letter slots with
                    // BackOut, so each letter slides up into place and briefly overshoots.
                    ActiveFont.DrawOutline(text[i].ToString(), position + new Vector2(width, Calc.Map(Ease.BackOut(Calc.ClampedMap(introTimer, (place) * (delay), (place + 5) * delay, 0, 1)), 0, 1, 30, 0)), Vector2.UnitX * 0f, scale, color * alpha, 2f, Color.Black * alpha);
                }
            }
            public override void Render()
            {
                base.Render();
                Vector2 pos = Entity.Position;
                pos.X += 10;
                pos.Y -= 30;

                string clean = Dialog.Clean(text + "_arcadeName");
                RenderWiggle(clean, pos, Vector2.One, Color.White, 0);

                if (Dialog.Has(text + "_creator"))
                {
                    int length = clean.Length;
                    // The creator starts 10 px after the name's measured width, 7 px lower, at 0.8
                    // scale.
                    pos.X += ActiveFont.Measure(clean).X + 10;
                    pos.Y += 7;
                    clean = "(" + Dialog.Clean(text + "_creator") + ")";
                    RenderWiggle(clean, pos, Vector2.One * .8f, Color.White, length);
                }
            }
        }
    }
}

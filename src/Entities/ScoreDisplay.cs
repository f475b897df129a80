/*
 * Shows the arcade score at the top right of the HUD, with any pending temporary score below it
 * and, at the end of a level, a breakdown that slides in line by line. ScoreCounter checks
 * ArcadeController.Score and Tempscore each frame and bounces whichever changed. DisplayScore
 * builds the breakdown lines and starts a chain of tweens, one per line, and ready turns true near
 * the end of the last one. HideScore removes the tweens and text so the breakdown stops drawing.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Celeste;

namespace CelesteSMB.Entities
{
    public class ScoreDisplay : Entity
    {
        private ScoreCounter counter;
        private MTexture bg;

        public ScoreDisplay()
        {
            Tag = Tags.HUD | Tags.Global | Tags.PauseUpdate | Tags.FrozenUpdate | Tags.TransitionUpdate;
            bg = GFX.Gui["strawberryCountBG"];
            Add(counter = new ScoreCounter());
            Position.Y = 48;
            // X is the screen's right edge; the strip and text are right-aligned from this point.
            Position.X = Engine.Width;
        }

        public override void Update()
        {
            base.Update();
        }
        public override void Render()
        {
            // The strip is flipped and justified from its right edge, so it extends leftward from
            // just past the screen edge.
            bg.DrawJustified(Position + Vector2.UnitX * 18f, Vector2.UnitX, Color.White, 1f, 0f, SpriteEffects.FlipHorizontally);
            base.Render();
        }
        [Tracked(false)]
        public class ScoreCounter : Component
        {
            private int displayNumber, tempDisplay;
            private Wiggler wiggler, tempWiggler;
            private Tween[] scoreTweens;
            private string[] scoreText;
            private int scoreIndex;
            /// <summary>
            /// finalScore is scoreRaw times mult, doubled when halfTime is set.
            /// </summary>
            public int finalScore;
            public bool ready = false;
            public ScoreCounter() : base(true, true)
            {
                wiggler = Wiggler.Create(0.5f, 3.5f);
                wiggler.StartZero = true;
                wiggler.UseRawDeltaTime = true;
                tempWiggler = Wiggler.Create(0.3f, 5f);
                tempWiggler.StartZero = true;
                tempWiggler.UseRawDeltaTime = true;
                displayNumber = ArcadeController.Lives;
            }

            public void DisplayScore(int scoreRaw, int mult, bool halfTime)
            {
                // There is one slot per breakdown row: the timer row, an optional warp row, an
                // optional speed row and the total row. For example, mult 3 without halfTime gives
                // 3 rows.
                int targetIndex = 2;
                if (mult > 1)
                {
                    targetIndex++;
                }
                if (halfTime)
                {
                    targetIndex++;
                }
                ready = false;
                // For example, scoreRaw 1200 with mult 3 and halfTime gives 1200 * 3 * 2 = 7200.
                finalScore = scoreRaw * mult;
                if (halfTime)
                {
                    finalScore *= 2;
                }
                scoreIndex = 0;
                scoreTweens = new Tween[targetIndex];
                // The last slot of scoreText stays empty because Render draws the total row from
                // finalScore.
                scoreText = new string[targetIndex];

                int index = 0;

                scoreText[index++] = $"{Dialog.Clean("celesteArcade_endTimer")}: {scoreRaw:D5}";
                if (mult > 1)
                    scoreText[index++] = $"{Dialog.Clean("celesteArcade_endWarp")}:    x{mult}";
                if (halfTime)
                    scoreText[index++] = Dialog.Clean("celesteArcade_endSpeed") + ":    x2";
                CreateTween();
            }
            /// <summary>
            /// Each tween, once past 20% of its 0.8 s, starts the tween for the next row, so rows
            /// appear about 0.16 s apart. The chain ends when the index passes the last slot.
            /// </summary>
            private void CreateTween()
            {
                if (scoreIndex >= scoreTweens.Length)
                {
                    return;
                }
                // The index is captured because scoreIndex moves on while earlier tweens keep
                // running.
                var capturedIndex = scoreIndex;
                var scoreTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, .8f);
                scoreTween.OnUpdate = (t) =>
                {
                    if (capturedIndex == scoreIndex && t.Percent > 0.2f)
                    {
                        scoreIndex++;
                        CreateTween();
                        return;
                    }
                    // ready turns true only once the total row's tween passes 80%.
                    if (t.Percent > 0.8f && capturedIndex == scoreTweens.Length - 1)
                    {
                        ready = true;
                    }
                };
                scoreTween.Start();
                // The tween is added to the entity so it updates with it; HideScore takes it off
                // again.
                Entity.Add(scoreTween);
                scoreTweens[scoreIndex] = scoreTween;
            }
            public void HideScore()
            {
                if (scoreTweens == null)
                {
                    return;
                }
                foreach (Tween scoreTween in scoreTweens)
                {
                    // Slots the chain has not reached yet are still null.
                    scoreTween?.RemoveSelf();
                }
                scoreTweens = null;
                scoreText = null;
            }

            public override void Update()
            {
                if (displayNumber != ArcadeController.Score)
                {
                    displayNumber = ArcadeController.Score;
                    wiggler.Start();
                }
                if (tempDisplay != ArcadeController.Tempscore)
                {
                    tempWiggler.Start();
                    tempDisplay = ArcadeController.Tempscore;
                }
                wiggler.Update();
                tempWiggler.Update();

                base.Update();
            }
            /// <summary>
            /// Draws one character at a time at a fixed spacing of 38 px times the scale, giving a
            /// monospaced look. With origin 1, the text is right-aligned: "0001234" at scale 1
            /// shifts 7 * 38 = 266 px left.
            /// </summary>
            private void RenderMono(string text, Vector2 position, float origin, Vector2 scale, Color color, float alpha)
            {
                int offset = (int)(scale.X * 38);
                position.X -= text.Length * origin * offset;
                for (int i = 0; i < text.Length; i++)
                {
                    ActiveFont.DrawOutline(text[i].ToString(), position + new Vector2(offset * i, 0f), Vector2.UnitX * 0.5f, scale, color * alpha, 2f, Color.Black * alpha);
                }
            }
            public override void Render()
            {
                base.Render();
                Color c = Color.White;
                // In the Training pack after the level is finished, the score shows red if the run
                // paused, gold if it beats the stored highscore for this level, and green
                // otherwise.
                if (SMBModule.PublicSaveData.PackName == "Training" &&
                    EndHeart.FinishedLevel)
                {
                    if (ArcadeController.DidPause)
                    {
                        c = Color.Red;
                    }
                    else if (displayNumber > SMBModule.PublicSaveData.GetHighscore(SMBModule.CurrentPack.MapName + "_" + SceneAs<Level>().Session.Level))
                    {
                        c = Color.Gold;
                    }
                    else
                    {
                        c = Color.LightGreen;
                    }
                }
                RenderMono($"{displayNumber:D7}", Entity.Position + new Vector2(0f, -25f + wiggler.Value * 10f), 1, Vector2.One, c, 1f);

                if (ArcadeController.Tempscore > 0)
                {
                    RenderMono($"+{ArcadeController.Tempscore}", Entity.Position + new Vector2(-10f, 15f + tempWiggler.Value * 6f), 1f, Vector2.One * 0.6f, Color.Gold, 1f);
                }

                if (scoreTweens != null)
                {
                    for (int i = 0; i < scoreTweens.Length; i++)
                    {
                        if (scoreTweens[i] == null)
                        {
                            // Tweens fill their slots in order, so the first null marks the end of
                            // the rows started so far.
                            break;
                        }
                        // Each row slides in from 120 px right to its place as Eased goes from 0
                        // to 1, with rows 28 px apart starting 50 px below the score.
                        Vector2 position = Entity.Position + new Vector2(scoreTweens[i].Eased * -120f + 120f, 50 + i * 28);
                        if (i == scoreTweens.Length - 1)
                        {
                            RenderMono($"{Dialog.Clean("celesteArcade_endTotal")}: {finalScore:D5}", position, 1f, Vector2.One * 0.6f, Color.White, scoreTweens[i].Eased);
                        }
                        else
                        {
                            RenderMono(scoreText[i], position, 1f, Vector2.One * 0.6f, Color.White, scoreTweens[i].Eased);
                        }
                    }
                }
            }

        }
    }
}

/*
 * Counts the shared ArcadeController.Timer down by one per update while a living player is in
 * play, and draws it on the HUD as three seconds digits over two hundredths digits, at 60 ticks
 * per second. A Level.Reload hook, attached in Added and detached on removal or scene end, reloads
 * the timer from the room's EndHeart and restores the heart sprite. Every whole second plays
 * ticking sounds and wiggles the heart. With eleven seconds left the heart cracks, and at zero it
 * shatters and kills the player. Active assists and a finished Training run change the digit
 * colours.
 */
using Celeste;
using Monocle;
using Microsoft.Xna.Framework;

namespace CelesteSMB.Entities;

public class ArcadeTimer : Entity
{
    /// <summary>
    /// Heart sprite that wobbles on each tick; its three animations show the timer state.
    /// </summary>
    private Sprite heart;

    private Wiggler rotateWiggler;
    private Wiggler scaleWiggler;

    /// <summary>
    /// Flips between 1 and -1 on each tick, so successive wobbles lean opposite ways.
    /// </summary>
    private int dir = 1;

    private bool safe = false;

    public ArcadeTimer() : base()
    {
        // FrozenUpdate keeps the countdown running while the level is frozen. The timer sits
        // centred horizontally, 80 below the top of the HUD.
        Tag = Tags.HUD | Tags.Global | Tags.FrozenUpdate;
        Depth = 5000000;
        Add(rotateWiggler = Wiggler.Create(0.3f, 5f, null, false, false));
        Add(scaleWiggler = Wiggler.Create(0.35f, 1f, null, false, false));
        rotateWiggler.StartZero = true;
        Position.Y = 80;
        Position.X = Engine.Width / 2;

        Add(heart = new Sprite(GFX.Gui, "collectables/heartgem/3/FakeHeart"));
        heart.Add("safe", "", 0.1f, new int[] { 0 });
        heart.Add("crack", "", 0.1f, new int[] { 12, 13, 14 });
        heart.Add("shatter", "", 0.1f, new int[] { 20, 21, 22 });
        heart.Play("safe");
        heart.CenterOrigin();
    }

    public override void Removed(Scene scene)
    {
        base.Removed(scene);
        On.Celeste.Level.Reload -= Level_Reload;
    }

    public override void SceneEnd(Scene scene)
    {
        base.SceneEnd(scene);
        On.Celeste.Level.Reload -= Level_Reload;
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        On.Celeste.Level.Reload += Level_Reload;
    }
    private void Level_Reload(On.Celeste.Level.orig_Reload orig, Level self)
    {
        // The original reload runs first, so the new room's entities exist. A room without an
        // EndHeart keeps the current Timer.
        orig(self);
        EndHeart endHeart = self.Entities.FindFirst<EndHeart>();
        if(endHeart != null)
        {
            ArcadeController.Timer = endHeart.TimerAmount;
            rotateWiggler.Start();
            scaleWiggler.Start();
            heart.Play("safe");
        }
    }

    private bool VariantsEnabled()
    {
        // Any changed assist, a dash mode other than Normal, or a GameSpeed other than 10 counts
        // as a variant.
        if (SaveData.Instance.Assists.Hiccups || SaveData.Instance.Assists.InfiniteStamina || SaveData.Instance.Assists.Invincible ||
            SaveData.Instance.Assists.LowFriction || SaveData.Instance.Assists.NoGrabbing || SaveData.Instance.Assists.SuperDashing ||
            SaveData.Instance.Assists.ThreeSixtyDashing || SaveData.Instance.Assists.DashAssist || SaveData.Instance.Assists.DashMode != Assists.DashModes.Normal ||
            SaveData.Instance.Assists.GameSpeed != 10)
        {
            return true;
        }

        return false;
    }

    public override void Update()
    {
        base.Update();

        //Skip if using preview
        if (CycleController.UsingPreview)
        {
            return;
        }

        // When the timer is above eleven seconds again, as after a reload, a cracked or shattered
        // heart goes back to safe.
        if(ArcadeController.Timer > 11 * 60 && heart.CurrentAnimationID != "safe")
        {
            heart.Play("safe");
        }

        Player p = Scene.Tracker.GetEntity<Player>();
        if(p != null && !EndHeart.FinishedLevel)
        {
            // Assists are checked on every update until the level is finished, and any active one
            // marks the run as paused, which turns the digits red.
            if(VariantsEnabled())
                ArcadeController.DidPause = true;
        }
        

        heart.Rotation = rotateWiggler.Value * dir * 0.3f;
        // Wiggler values from -1 to 1 map to 0.9 to 1.1, and the 0.8 factor makes this a scale of
        // 0.72 to 0.88.
        heart.Scale = Vector2.One * Calc.Map(scaleWiggler.Value, -1, 1, 0.9f, 1.1f) * 0.8f;

        if (p != null && !p.Dead && p.StateMachine.State != 13 && p.StateMachine.State != 11)
        {
            // These checks use the value before this update's decrement. Ticks sound on every
            // multiple of 60, and wobbles also fall on multiples of 30 below 660. The crack fires
            // only at 660, since 690 is neither below 660 nor a multiple of 60.
            if(ArcadeController.Timer % 60 == 0)
            {
                Audio.Play("event:/char/madeline/footstep", p.Position, "surface_index", 11);
                Audio.Play("event:/char/madeline/footstep", p.Position, "surface_index", 12);
                Audio.Play("event:/game/general/cassette_block_switch_1");
            }
            if (ArcadeController.Timer % 60 == 0 || (ArcadeController.Timer < 11 * 60 && ArcadeController.Timer % 30 == 0))
            {
                dir *= -1;

                rotateWiggler.Start();
                scaleWiggler.Start();

                if(ArcadeController.Timer / 60 == 11)
                {
                    heart.Play("crack");
                    Audio.Play("event:/game/general/bird_squawk", p.Position);
                }
            }

            ArcadeController.Timer--;
            // The player dies on the update that takes the timer to zero, or at once if it was
            // already at or below zero.
            if (ArcadeController.Timer <= 0)
            {
                heart.Play("shatter");
                p.Die(Vector2.Zero, true, true);
            }
        }
    }

    public override void Render()
    {
        base.Render();

        float scale = 1;

        int sec = ArcadeController.Timer / 60;
        // Hundredths come from the tick count: a Timer of 125 gives sec 2 and 12500 / 60 = 208, so
        // 8, drawn as 002 and :08.
        int hundredths = (int)(ArcadeController.Timer * 100 / 60f) % 100;

        Color mainColor = Color.White;

        Color paused = Color.Gray;

        if(SMBModule.PublicSaveData.PackName == "Training" && EndHeart.FinishedLevel)
        {
            int endTime = Scene.Tracker.GetEntity<EndHeart>().TimerAmount;
            // The ticks elapsed since the EndHeart's starting amount are compared with the stored
            // best time for this map and room. Beating it shows gold; otherwise the digits are
            // light green.
            if(endTime - ArcadeController.Timer < SMBModule.PublicSaveData.GetBestTime(SMBModule.CurrentPack.MapName + "_" + SceneAs<Level>().Session.Level))
            {
                mainColor = Color.Gold;
            }
            else
            {
                mainColor = Color.LightGreen;
            }
            paused = mainColor;
        }        

        // A paused run shows red over every other colour, including the Training colours.
        if (ArcadeController.DidPause)
        {
            mainColor = Color.Red;
            paused = mainColor;
        }


        // The seconds are drawn as hundreds, tens and ones digits, 35 units apart, and the
        // hundredths are drawn smaller below them.
        ActiveFont.DrawOutline((sec / 100).ToString(), Position + new Vector2(-35, -10), Vector2.One / 2, (Vector2.One * scale), mainColor, 2, Color.Black);
        ActiveFont.DrawOutline(((sec / 10) % 10).ToString(), Position + new Vector2(0, -10), Vector2.One / 2, (Vector2.One * scale), mainColor, 2, Color.Black);
        ActiveFont.DrawOutline((sec % 10).ToString(), Position + new Vector2(35, -10), Vector2.One / 2, (Vector2.One * scale), mainColor, 2, Color.Black);

        scale = 0.75f;

        ActiveFont.DrawOutline(":", Position + new Vector2(-29, 35), Vector2.One / 2, (Vector2.One * scale), paused, 2, Color.Black);

        ActiveFont.DrawOutline((hundredths / 10).ToString(), Position + new Vector2(-8, 33), Vector2.One / 2, (Vector2.One * scale), paused, 2, Color.Black);
        ActiveFont.DrawOutline((hundredths % 10).ToString(), Position + new Vector2(20, 33), Vector2.One / 2, (Vector2.One * scale), paused, 2, Color.Black);
    }
}

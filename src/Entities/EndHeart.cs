/*
 * A collectable that ends a level when the player dashes into it or touches it with no dashes
 * left, and bounces the player away otherwise. Breaking it starts CollectRoutine, which hides it,
 * slows time and floats the player up. In SMBModule games it may also run CountRoutine to turn the
 * remaining ArcadeController.Timer into score. The two routines share the ready flag: CountRoutine
 * sets it when the tally ends, and a confirm press sets it early, which makes the tally add its
 * remainder at once. CollectRoutine then saves and wipes to the same room, the end screen or the
 * next room.
 */
using System;
using System.Collections;
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using EventInstance = FMOD.Studio.EventInstance;

namespace CelesteSMB.Entities;
[Tracked(false)]
[CustomEntity("ElmeRix/EndHeart")]

public class EndHeart : Entity
{
    /// <summary>
    /// Raised during CollectRoutine; FinishedLevel is lowered again in the wipe callbacks that
    /// leave the room.
    /// </summary>
    public static bool SafeFromDeath { get; internal set; } = false;
    public static bool FinishedLevel { get; internal set; } = false;

    public bool Bonus { get; private set; }
    private Sprite sp;
    private enum HeartType
    {
        normal, green, red
    }
    private HeartType type = HeartType.normal;

    //SMB props
    protected Wiggler scaleWiggler;
    private Vector2 moveWiggleDir;
    private Wiggler moveWiggler;
    public int TimerAmount;
    private EventInstance collectSound;
    private Coroutine collectRoutine;
    private bool ready = false;

    public EndHeart(EntityData data, Vector2 offset)
        : base(data.Position + offset)
    {
        Bonus = data.Bool("bonus");
        type = data.Enum<HeartType>("type", HeartType.normal);
        // The map value times 60, so the default 60 gives 3600. The constructor also sets the
        // shared ArcadeController.Timer, so the last one constructed decides its start value.
        TimerAmount = data.Int("timer", 60) * 60;
        switch (type)
        {
            default:
                Add(sp = new Sprite(GFX.Game, "collectables/summitgems/0/gem"));
                break;
            case HeartType.green:
                Add(sp = new Sprite(GFX.Game, "collectables/summitgems/2/gem"));
                break;
            case HeartType.red:
                Add(sp = new Sprite(GFX.Game, "collectables/summitgems/4/gem"));
                break;
        }

        Add(new PlayerCollider(OnPlayer));
        Add(scaleWiggler = Wiggler.Create(0.5f, 4f, f => { sp.Scale = Vector2.One * (1 + f * 0.3f); }));
        Add(moveWiggler = Wiggler.Create(0.8f, 2f));
        moveWiggler.StartZero = true;
        sp.AddLoop("idle", "", 0.1f);
        sp.Play("idle");
        sp.CenterOrigin();
        Collider = new Hitbox(16f, 16f, -8f, -8f);

        ArcadeController.Timer = TimerAmount;
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        // IndexOf gives the room's place in the pack's room list. The "<map>_<room>" name is the
        // same key the Training branch later uses for best time and highscore.
        ArcadeController.Level = SMBModule.CurrentPack.RoomNames.IndexOf(SceneAs<Level>().Session.Level);
        string bestname = $"{SMBModule.CurrentPack.MapName}_{SceneAs<Level>().Session.Level}";
        scene.Add(new LevelNameDisplay(bestname));
    }

    //breaks the heart on a dash, otherwise bounces the player off
    private void OnPlayer(Player player)
    {
        // Breaking also needs the player to be moving, so a standing player with zero dashes is
        // neither let through nor bounced.
        if (player.DashAttacking || player.Dashes == 0)
        {
            if (player.Speed != Vector2.Zero)
                BreakHeart(player);
        }
        else
        {
            // The dash count is saved and restored around PointBounce, so bouncing off leaves it
            // unchanged.
            int dashes = player.Dashes;
            player.PointBounce(Center);
            player.Dashes = dashes;

            //wiggle
            moveWiggler.Start();
            scaleWiggler.Start();
            // moveWiggleDir points from the player to the heart, and Update shifts the sprite
            // along it.
            moveWiggleDir = (Center - player.Center).SafeNormalize(Vector2.UnitY);
            Audio.Play("event:/game/general/crystalheart_bounce", Center);
        }
    }

    //starts the ending routine
    public void BreakHeart(Player player)
    {
        Add(collectRoutine = new Coroutine(CollectRoutine(SceneAs<Level>(), player)));
    }

    private IEnumerator CollectRoutine(Level level, Player player)
    {
        Visible = false;
        Collidable = false;
        FinishedLevel = true;
        SafeFromDeath = true;
        for (int i = 0; i < 10; i++)
            Scene.Add(new AbsorbOrb(Center, player));

        player.RefillDash();
        player.RefillStamina();
        player.StateMachine.State = 11;
        player.DummyFriction = false;
        player.DummyAutoAnimate = false;
        player.DummyGravity = false;

        player.ForceCameraUpdate = true;
        player.Collidable = false;
        player.Depth = -10000;

        if (Bonus && SMBModule.PublicSaveData.PackName != "Training")
            level.CanRetry = false;

        player.Sprite.Play("spin");
        SoundEmitter.Play("event:/game/07_summit/gem_get", this);
        // Speed is saved across one frame and restored, so the slowdown below starts from the
        // momentum at the moment of the break.
        Vector2 speed = player.Speed;
        yield return null;
        player.Speed = speed;
        // Time starts at 0.7 and climbs by 0.6 per real second, reaching 1 after 0.5 seconds. The
        // loop also waits until player speed falls to 10 or less; each frame takes 0.2 off, then
        // keeps 95%.
        Engine.TimeRate = 0.7f;
        while (Engine.TimeRate < 1f || player.Speed.Length() > 10f)
        {
            //the actual movement 
            Engine.TimeRate = Calc.Approach(Engine.TimeRate, 1f, Engine.RawDeltaTime * 0.6f);
            player.Speed = Calc.Approach(player.Speed, Vector2.Zero, 0.2f);
            player.Speed *= 0.95f;
            yield return null;
        }
        player.Speed = Vector2.Zero;
        
        //SMB timer
        if (SMBModule.IsInGame)
        {
            level.TimerStopped = true;
            // ready stays false until CountRoutine finishes or confirm is pressed.
            ready = false;
            // The points tally only runs in Training or Arcade mode. Otherwise the routine can
            // continue at once.
            if (SMBModule.PublicSaveData.PackName == "Training" || SMBModule.PublicSaveData.type == GameplayType.Arcade)
            {
                Add(new Coroutine(CountRoutine()));
            }
            else ready = true;

            if (SMBModule.PublicSaveData.PackName != "Training")
            {
                // Outside Training, strawberries gathered in the room are banked into the running
                // count.
                ArcadeController.StrawberryCount += ArcadeController.StrawberryTemp;
                ArcadeController.StrawberryTemp = 0;
            }
        }

        yield return 0.35f + 0.4f;
        level.CanRetry = false;
        bool completed = false;
        
        if (SMBModule.PublicSaveData.PackName != "Training")
        {
            // Green skips one extra room and red skips two.
            switch (type)
            {
                default:
                    ArcadeController.Level++;
                    break;
                case HeartType.green:
                    ArcadeController.Level += 2;
                    break;
                case HeartType.red:
                    ArcadeController.Level += 3;
                    break;
            }
        }
        
        // Completed when the new index runs past the room list or names a room missing from the
        // map. The || short-circuit keeps RoomNames from being indexed out of range.
        if (SMBModule.CurrentPack != null && (ArcadeController.Level >= SMBModule.CurrentPack.RoomNames.Count
            //this is the code that tells if the full game has been beaten
                                              || level.Session.MapData.Get(SMBModule.CurrentPack.RoomNames[ArcadeController.Level]) == null))
        {
            completed = true;
            level.Completed = true;
        }


        player.Sprite.Rate = 1;
        player.Sprite.PlayRoutine("starMorph", false);
        yield return 0.5f;
        player.ForceCameraUpdate = false;
        // Y speed starts at 150 downward and drops by 250 per second, so the player dips first,
        // then rises until 120 pixels above the start. Sway amplitude grows 20 pixels per second
        // of timer, which starts at -0.5, so swaying begins half a second in.
        player.Speed.Y = 150f;
        float start = player.Y;
        float timer = -0.5f;
        while (player.Y > start - 120)
        {
            player.Speed.Y -= 250 * Engine.RawDeltaTime;
            player.Sprite.Position.X = Calc.SineMap(timer * 7, -1, 1) * Math.Max(timer, 0) * 20;
            timer += Engine.DeltaTime;
            yield return null;
        }

        yield return 0.1f;

        // Waits for the tally unless confirm is pressed; ConsumeBuffer keeps that press from
        // carrying over to what follows.
        while (!ready && !Celeste.Input.MenuConfirm.Pressed)
        {
            yield return null;
        }
        Celeste.Input.MenuConfirm.ConsumeBuffer();
        ready = true;
        // Two empty frames let CountRoutine see ready and add its leftover points before the save.
        yield return null;
        yield return null;

        {
            SaveLoadIcon.Show(level);
            UserIO.SaveHandler(true, false);
            SaveLoadIcon.Hide();
            //hack to disable start audio (not sure how that gets there)
            level.Session.FirstLevel = false;
        }
        // Outside SMBModule games, or in Training, the room restarts. Training stores the time
        // used as TimerAmount minus time left, e.g. 3600 - 1830 = 1770, and the score, then clears
        // the score.
        if (!SMBModule.IsInGame || SMBModule.PublicSaveData.PackName == "Training")
        {
            level.DoScreenWipe(false, delegate
            {
                if (SMBModule.IsInGame && SMBModule.PublicSaveData.PackName == "Training")
                {
                    SMBModule.PublicSaveData.SetBestTime($"{SMBModule.CurrentPack.MapName}_{level.Session.Level}", TimerAmount - ArcadeController.Timer);
                    SMBModule.PublicSaveData.SetHighscore($"{SMBModule.CurrentPack.MapName}_{level.Session.Level}", ArcadeController.Score);

                    ArcadeController.Score = 0;
                }
                ArcadeController.DidPause = false;
                FinishedLevel = false;
                level.TeleportTo(player, level.Session.Level, Player.IntroTypes.Jump);

            });
        }
        else if (completed)
        {
            level.DoScreenWipe(false, delegate
            {
                //death count is saved only when completed a world
                if (SMBModule.PublicSaveData.type != GameplayType.Explore)
                    SMBModule.PublicSaveData.SetDeathRecord(SMBModule.CurrentPack.PackID ?? "", ArcadeController.Deaths);

                ArcadeController.GoToEndscreen(level);
            });
        }
        else
        {
            // The next room is unlocked in the save before the wipe that moves there.
            SMBModule.PublicSaveData.Unlock(SMBModule.CurrentPack.PackID, ArcadeController.Level);
            level.DoScreenWipe(false, delegate
            {
                ArcadeController.DidPause = false;
                FinishedLevel = false;
                level.TeleportTo(player, SMBModule.CurrentPack.RoomNames[ArcadeController.Level], Player.IntroTypes.Jump);
            });
        }
    }

    //counts down from the time left
    private IEnumerator CountRoutine()
    {
        // Tempscore is folded into Score first, so the tally adds on top of it.
        ArcadeController.Score += ArcadeController.Tempscore;
        ArcadeController.Tempscore = 0;

        yield return 0.35f;
        ScoreDisplay.ScoreCounter counter = Scene.Tracker.GetComponent<ScoreDisplay.ScoreCounter>();

        //points
        int extraPoints = ArcadeController.Timer / 60;
        int multi = 1;
        extraPoints *= 100;
        // The remaining timer is read as whole units times 100 plus hundredths: Timer 1830 gives
        // 30*100 = 3000 plus (183000/60)%100 = 50, so 3050.
        extraPoints += ((ArcadeController.Timer * 100) / 60) % 100;

        if (type == HeartType.green) multi = 2;
        else if (type == HeartType.red) multi = 3;

        // The bonus applies when at least half the time is left, e.g. 1830*2 >= 3600.
        bool halfTime = ArcadeController.Timer * 2 >= TimerAmount; 

        // The counter receives the base points, the multiplier and the flag. The score actually
        // added is base times multi, doubled on halfTime: 3050 on a red heart with halfTime gives
        // 18300.
        counter.DisplayScore(extraPoints, multi, halfTime);
        extraPoints *= multi;
        if (halfTime) extraPoints *= 2;

        while (!counter.ready) yield return null;

        yield return 0.45f;
        collectSound = Audio.Play("event:/ElmeRix/score_count");
        // Each frame takes greedily up to 200+100+70+2+1 = 373 points, so 18300 drains in about 50
        // frames; finalScore shows what is left.
        while (extraPoints > 0 && !ready)
        {
            if (extraPoints >= 200)
            {
                ArcadeController.Score += 200;
                extraPoints -= 200;
            }
            if (extraPoints >= 100)
            {
                ArcadeController.Score += 100;
                extraPoints -= 100;
            }
            if (extraPoints >= 70)
            {
                ArcadeController.Score += 70;
                extraPoints -= 70;
            }
            if (extraPoints >= 2)
            {
                ArcadeController.Score += 2;
                extraPoints -= 2;
            }
            if (extraPoints >= 1)
            {
                ArcadeController.Score += 1;
                extraPoints -= 1;
            }
            counter.finalScore = extraPoints;
            yield return null;
        }
        collectSound.setParameterValue("end", 1);

        // A natural finish waits 0.7 seconds before setting ready. If confirm ended the tally
        // early, the leftover is added in one go and the counter is zeroed.
        if (!ready) yield return 0.7f;
        ready = true;
        if (extraPoints > 0)
        {
            counter.finalScore = 0;
            ArcadeController.Score += extraPoints;
        }

        yield break;
    }

    private void Interrupt()
    {
        collectRoutine.RemoveSelf();
        Player player = Scene.Tracker.GetEntity<Player>();
        if (player != null)
        {
            player.Collidable = true;
            player.Sprite.Position.X = 0;
            player.Depth = 0;
            Scene.Entities.GetType().GetMethod("MarkUnsorted", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.Invoke(Scene.Entities, new object[0]);
        }
        SafeFromDeath = false;
        SceneAs<Level>().CanRetry = true;
        Visible = true;
        Collidable = true;
    }
    
    //fix wiggle
    public override void Update()
    {
        base.Update();

        // The wiggle shifts the sprite up to 8 pixels along the bounce line, and StartZero makes
        // it begin from rest.
        sp.Position = moveWiggleDir * moveWiggler.Value * -8;
    }

}

/*
 * Holds arcade-run state in static fields shared with other entities, such as the score, lives,
 * strawberry counts, the countdown Timer and the DidPause flag, and drives a run from its start to
 * the end screen. Start picks the pack and room and loads the level behind a wind wipe, while the
 * constructor and Added reset per-run counters and total the pack's berries. Two hooks work on
 * DidPause: each player spawn clears it, and a pause during live play sets it. GoToEndscreen
 * settles the highscore, switches to the completion exit scene and runs the level's ending hooks.
 * The hooks are attached in Added and detached in both SceneEnd and Removed.
 */
using Celeste;
using Monocle;
using static CelesteSMB.Entities.ScoreDisplay;
using Microsoft.Xna.Framework;

namespace CelesteSMB.Entities;

public class ArcadeController : Entity
{


    public static int Score = 0;
    public static int Tempscore = 0;
    public static bool RecordScore = false;
    public static int Lives = 0;
    public static int Continues = 0;
    public static int Level = 0;

    public static int Timer = 0;

    public static int Deaths = 0;

    public static bool DidPause = false;

    public static bool LostAllLives = false;

    public static bool InIntro = false;

    public static int StrawberryCount = 0;
    public static int StrawberryTemp = 0;
    public static int StrawberryTotal = 0;
    /// <summary>
    /// Clears the score and collected berries and restores three lives, then has the tracked
    /// StrawberryDisplay reset, so a StrawberryDisplay is expected in the current scene.
    /// </summary>
    public static void Reset()
    {
        Score = 0;
        Tempscore = 0;
        StrawberryCount = 0;
        StrawberryTemp = 0;

        Lives = 3;

        Engine.Scene.Tracker.GetEntity<StrawberryDisplay>().OnReset();
    }

    public static void Start(string packName, string level, bool training)
    {
        StrawberryCount = 0;
        StrawberryTemp = 0;
        Continues = 4;

        ScreenWipe.WipeColor = Color.Black;
        WindWipe wipe = new WindWipe(Engine.Scene, false, null);
        SMBPackData pack;
        // In training the caller's room is kept; otherwise every run starts in the pack's first
        // room.
        if (training)
        {
            pack = SMBModule.smbPacks[packName];
        }
        else
        {
            pack = SMBModule.smbPacks[packName];
            level = pack.RoomNames[0];
        }
        // The session is built now but used only once the wipe finishes, through the closure
        // below.
        Session session = new Session(AreaData.Get(pack.MapName).ToKey(), null, null);
        session.Level = level;
        SMBModule.CurrentPack = pack;
        // The scene change waits for the wipe to complete, and the player then enters with the
        // Jump intro.
        wipe.OnComplete = delegate
        {
            LevelEnter.Go(session, false);
            Engine.Scene = new LevelLoader(session)
            {
                PlayerIntroTypeOverride = new Player.IntroTypes?(Player.IntroTypes.Jump)
            };
        };
    }

    public static void GoToEndscreen(Level level)
    {
        RecordScore = false;
        DidPause = false;

        // Highscores are read and written only in Arcade play.
        if(SMBModule.PublicSaveData.type == GameplayType.Arcade)
        {
            int highscore = SMBModule.PublicSaveData.GetHighscore(SMBModule.CurrentPack.PackID ?? "");
            // A new record is flagged only when a positive highscore already exists and is beaten:
            // a stored 500 and a Score of 800 set RecordScore, while a stored 0 leaves it false
            // whatever the score. SetHighscore is still called with the score either way.
            if (highscore > 0 && highscore < Score)
            {
                RecordScore = true;
            }
            SMBModule.PublicSaveData.SetHighscore(SMBModule.CurrentPack.PackID ?? "", Score);
        }

        EndHeart.FinishedLevel = false;

        Engine.TimeRate = 1;
        level.Session.InArea = false;
        Audio.SetMusic(null, true, true);
        Audio.BusStopAll("bus:/gameplay_sfx", true);

        Engine.Scene = new LevelExit(LevelExit.Mode.Completed, level.Session, level.HiresSnow);
        // The hooks run after the exit scene has been assigned; any hook without an OnEnd is
        // skipped.
        foreach (LevelEndingHook levelEndingHook in level.Tracker.GetComponents<LevelEndingHook>())
        {
            if (levelEndingHook.OnEnd != null)
            {
                levelEndingHook.OnEnd();
            }
        }
    }
    /// <summary>
    /// Lives of -1 means unlimited: Training, Relaxed and Explore use it, and Arcade gets 3. Any
    /// other type leaves Lives unchanged.
    /// </summary>
    public ArcadeController() : base()
    {
        // These tags keep the controller through room transitions and keep it updating while
        // paused or transitioning.
        Tag = Tags.Global | Tags.Persistent | Tags.PauseUpdate | Tags.TransitionUpdate;
        Deaths = 0;
        Score = 0;
        Level = 0;
        // Training is detected by pack name before the gameplay type is looked at.
        if(SMBModule.PublicSaveData.PackName == "Training")
        {
            Lives = -1;
        }
        else
        {
            switch (SMBModule.PublicSaveData.type)
            {
                case GameplayType.Arcade:
                    Lives = 3;
                    break;
                case GameplayType.Relaxed:
                case GameplayType.Explore:
                    Lives = -1;
                    break;
            }
        }

        
    }

    public override void Update()
    {
        base.Update();

        
    }

    public override void SceneEnd(Scene scene)
    {
        base.SceneEnd(scene);
        // The hooks are removed on both scene end and removal, so neither path leaves them
        // attached to a later scene.
        Celeste.Mod.Everest.Events.Player.OnSpawn -= Player_OnSpawn;
        On.Celeste.Level.Pause -= Level_Pause;
    }
    public override void Removed(Scene scene)
    {
        base.Removed(scene);
        Celeste.Mod.Everest.Events.Player.OnSpawn -= Player_OnSpawn;
        On.Celeste.Level.Pause -= Level_Pause;
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        Celeste.Mod.Everest.Events.Player.OnSpawn += Player_OnSpawn;
        On.Celeste.Level.Pause += Level_Pause;
        Level level = SceneAs<Level>();
        StrawberryCount = 0;
        StrawberryTotal = 0;
        // Rooms named by the pack but absent from the map are skipped. Each ArcadeBerry adds 1
        // when small and 10 otherwise, so two normal and three small berries give a total of 23.
        foreach (string room in SMBModule.CurrentPack.RoomNames)
        {
            LevelData levelData = level.Session.MapData.Get(room);

            if (levelData == null)
            {
                continue;
            }

            foreach (EntityData entity in levelData.Entities)
            {
                if (entity.Name == "ElmeRix/ArcadeBerry")
                {
                    StrawberryTotal += entity.Bool("small", false) ? 1 : 10;
                }
            }
        }

        
    }
    private void Player_OnSpawn(Player player)
    {
        DidPause = false;
        // Outside a game only DidPause is cleared. In a game the score popup is hidden, and Level
        // becomes the position of the spawn room in the pack's room list.
        if (SMBModule.IsInGame)
        {
            ScoreCounter counter = player.Scene.Tracker.GetComponent<ScoreCounter>();
            if (counter != null)
            {
                counter.HideScore();
            }

            Level = SMBModule.CurrentPack.RoomNames.IndexOf(player.SceneAs<Level>().Session.Level);


        }

    }


    private void Level_Pause(On.Celeste.Level.orig_Pause orig, Level self, int startIndex, bool minimal, bool quickReset)
    {        
        // The original pause runs first. The run is marked as paused only when a living player is
        // found whose state is neither 13 nor 11.
        orig(self, startIndex, minimal, quickReset);

        Player player = self.Tracker.GetEntity<Player>();
        if(player != null && !player.Dead && player.StateMachine.State != 13 && player.StateMachine.State != 11)
        {
            DidPause = true;
        }
    }

}

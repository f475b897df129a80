/*
 * Shows a dimmed HUD overlay when a run ends, offering continue (only while continues remain),
 * restart or finish. Creating the entity pauses gameplay sound and takes a pause-menu audio
 * snapshot, and each confirmed choice calls EndPause to undo both. Every button first stores a
 * title key in restartTitle and an action in restartAction, then ConfirmRestart swaps in a
 * confirmation menu; cancelling rebuilds the main menu. The TextMenu is a separate scene entity,
 * created when this entity is added and removed along with it.
 */
using System;
using Celeste;
using CelesteSMB.Entities;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Monocle;

namespace CelesteSMB;

public class SMBDeathMenu : Entity
{
    public TextMenu menu;
    public SMBDeathMenu()
    {
        AddTag(Tags.HUD);
        Depth = 1000000;
        
        Audio.PauseGameplaySfx = true;
        if (PauseSnapshot == null)
        {
            PauseSnapshot = Audio.CreateSnapshot("snapshot:/pause_menu");
        }
    }

    private void EndPause()
    {
        Audio.PauseGameplaySfx = false;
        Audio.ReleaseSnapshot(PauseSnapshot);
    }

    private void MainMenu()
    {
        // Drops the confirmation menu, if one is showing, so only one TextMenu is in the scene at
        // a time.
        menu?.RemoveSelf();
		menu = new TextMenu();
        menu.Add(new TextMenu.Header(Dialog.Clean("celesteArcade_deathMenu_title")));
        menu.Add(new TextMenu.SubHeader(Dialog.Clean("celesteArcade_continues") + " " + ArcadeController.Continues));
        menu.Add(new TextMenu.SubHeader(""));
        if (ArcadeController.Continues > 0)
            menu.Add(
                new TextMenu.Button(Dialog.Clean("celesteArcade_deathMenu_resume")).Pressed(() =>
                {
                    restartTitle = "celesteArcade_deathMenu_continue";
                    restartAction = () =>
                    {
                        Level l = Engine.Scene as Level;
                        // The reset, the continue decrement and the reload run only when the wipe
                        // finishes, while EndPause below runs at once.
                        l.DoScreenWipe(false, () =>
                        {
                            ArcadeController.Reset();
                            ArcadeController.Continues--;
                            l.Reload();
                        });
                        EndPause();
                    };
                    ConfirmRestart();
                })
            );
        
        menu.Add(
            new TextMenu.Button(Dialog.Clean("celesteArcade_deathMenu_restart")).Pressed(() =>
            {
                restartTitle = "menu_restart_title";
                restartAction = () =>
                {
                    // Starts the saved pack again with an empty level name and the training flag
                    // off, the same call SMBMenu makes for a non-training pack.
                    ArcadeController.Start(SMBModule.PublicSaveData.PackName, "", false);
                    EndPause();
                };
                ConfirmRestart();
            })
        );
        menu.Add(
            new TextMenu.Button(Dialog.Clean("celesteArcade_deathMenu_finish")).Pressed(() =>
            {
                restartTitle = "menu_return_title";
                restartAction = () =>
                {
                    EndPause();
                    Level l = Engine.Scene as Level;
                    l.DoScreenWipe(false, () =>
                    {
                        ArcadeController.GoToEndscreen(l);
                    });
                };
                ConfirmRestart();
            })
        );
        
        Scene.Add(menu);
    }

    private void ConfirmRestart()
    {
        menu?.RemoveSelf();
        menu = new TextMenu();
        menu.Add(new TextMenu.Header(Dialog.Clean(restartTitle)));
        menu.Add(new TextMenu.SubHeader(""));
        menu.Add(
            new TextMenu.Button(Dialog.Clean("menu_restart_continue")).Pressed(() =>
            {
                // The menu is taken out before the stored action runs, so a reload or a new start
                // does not keep it in the scene.
                menu.RemoveSelf();
                restartAction?.Invoke();
            })
        );
        menu.Add(
            new TextMenu.Button(Dialog.Clean("menu_restart_cancel")).Pressed(() =>
            {
                MainMenu();
            })
        );
        Scene.Add(menu);
    }

    private string restartTitle;
    private Action restartAction;

    private EventInstance PauseSnapshot;
    
    public override void Added(Scene scene)
    {
        base.Added(scene);
        MainMenu();
    }

    public override void Removed(Scene scene)
    {
        base.Removed(scene);
        // Removes whichever menu is showing, main or confirmation, together with this entity.
        menu.RemoveSelf();
    }

    public override void Render()
    {
        base.Render();
        // Darkens the whole 1920x1080 HUD area with 80% black.
        Draw.Rect(0, 0, 1920, 1080, Color.Black * 0.8f);
    }
}

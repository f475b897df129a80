/*
 * Acts as a solid button tied to a named cycle in CycleController. A dash into it along its press
 * direction sets that cycle to this switch's type. Every switch on the same cycle then presses if
 * its type matches and releases if it does not. On Added, each switch takes its pressed state from
 * the cycle's current state. A downward-facing switch also presses when a player in control stands
 * on it.
 */
using System;
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace CelesteSMB.Entities
{
    [CustomEntity("ElmeRix/TimeSwitch")]
    [Tracked(false)]
    class TimeSwitch : Solid
    {
        private CycleController.CycleState cycleState;

        private DashSwitch.Sides side;

        private Sprite sprite;

        private bool isPressed;

        private Vector2 pressDirection;

        private Vector2 pressedTarget;

        private MTexture icon;

        private BloomPoint bloom;

        private string cycle;

        public TimeSwitch(EntityData data, Vector2 offset)
            : base(data.Position + offset, 0f, 0f, safe: true)
        {
            // Side sets the collider's orientation, the sprite's rotation and pressDirection; only
            // a dash travelling along pressDirection presses the switch.
            side = data.Enum("side", DashSwitch.Sides.Up);
            // The "type" value also selects the icon texture, so each state needs a matching image
            // under ElmeRix/button.
            cycleState = data.Enum("type", CycleController.CycleState.Playing);
            cycle = data.Attr("cycle", "base");
            Depth = 1000;
            Add(bloom = new BloomPoint(0.5f, 10f));
            icon = GFX.Game["ElmeRix/button/" + cycleState];
            // Up and Down switches use a 16x8 collider; Left and Right switches use 8x16.
            if (side == DashSwitch.Sides.Up || side == DashSwitch.Sides.Down)
            {
                Collider.Width = 16f;
                Collider.Height = 8f;
            }
            else
            {
                Collider.Width = 8f;
                Collider.Height = 16f;
            }
            Add(sprite = GFX.SpriteBank.Create("dashSwitch_mirror"));
            switch (side)
            {
                case DashSwitch.Sides.Up:
                    sprite.Position = new Vector2(8f, 0f);
                    sprite.Rotation = -(float)Math.PI / 2f;
                    pressedTarget = Position + Vector2.UnitY * -8f;
                    pressDirection = -Vector2.UnitY;
                    break;
                case DashSwitch.Sides.Down:
                    sprite.Position = new Vector2(8f, 8f);
                    sprite.Rotation = (float)Math.PI / 2f;
                    pressedTarget = Position + Vector2.UnitY * 8f;
                    pressDirection = Vector2.UnitY;
                    break;
                case DashSwitch.Sides.Left:
                    sprite.Position = new Vector2(0f, 8f);
                    sprite.Rotation = (float)Math.PI;
                    pressedTarget = Position + Vector2.UnitX * -8f;
                    pressDirection = -Vector2.UnitX;
                    break;
                case DashSwitch.Sides.Right:
                    sprite.Position = new Vector2(8f, 8f);
                    sprite.Rotation = 0f;
                    pressedTarget = Position + Vector2.UnitX * 8f;
                    pressDirection = Vector2.UnitX;
                    break;
            }
            OnDashCollide = OnDash;
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            // A switch placed while its state is current starts on the "pushed" frame instead of
            // playing the push animation.
            SetPressed(CycleController.GetCycleState(cycle) == cycleState);
            if(isPressed)
                sprite.Play("pushed");
        }

        public override void Update()
        {
            base.Update();
            // Standing on a Down switch counts as a downward dash into it.
            if (!isPressed && side == DashSwitch.Sides.Down)
            {
                Player playerOnTop = GetPlayerOnTop();
                if (playerOnTop != null && playerOnTop.InControl)
                {
                    OnDash(playerOnTop, Vector2.UnitY);
                }
            }
            // The bloom sits 16 px behind the sprite, against the press direction.
            bloom.Position = sprite.Position - pressDirection * 16;
        }

        private void SetPressed(bool pressed)
        {
            // The guard makes the 4 px shift happen only on a real change of state, so repeated
            // calls with the same value do not move the switch. A pressed switch is also not
            // collidable.
            if (isPressed != pressed)
            {
                Position += pressDirection * 4f * (pressed ? 1 : -1);
                Collidable = !pressed;
                if (pressed)
                {
                    sprite.Play("push");
                }
                else
                {
                    sprite.Play("idle");
                }
            }
            isPressed = pressed;
        }

        private DashCollisionResults OnDash(Player player, Vector2 direction)
        {
            // Pressed switches ignore dashes, so the current state's own switch cannot be
            // triggered again.
            if (!isPressed && direction == pressDirection)
            {
                Audio.Play("event:/game/05_mirror_temple/button_activate", Position);
                // Every switch of the same cycle is updated, so switches sharing a state press and
                // the rest release.
                foreach(TimeSwitch entity in Scene.Tracker.GetEntities<TimeSwitch>())
                {
                    if (entity.cycle == cycle)
                        entity.SetPressed(entity.cycleState == cycleState);
                }
                // The controller is updated after the switches, including this one, so its state
                // matches what they show.
                CycleController.SetCycleState(cycle, cycleState);
            }
            return DashCollisionResults.NormalCollision;
        }

        public override void Render()
        {
            base.Render();
            // The icon is drawn 16 px back from the sprite, against the press direction, and moves
            // with the sprite.
            icon.DrawCentered(sprite.RenderPosition - (pressDirection * 16));
        }
    }
}

/*
 * Carryable actor that the player can pick up and throw, and that turns into a StarBooster if the
 * player starts a dash while it is armed. Picking it up arms it and makes it persist across rooms,
 * and a soft landing disarms it. Each frame Update runs its free movement (ledge sliding, momentum
 * taken from moving platforms, gravity, wall and floor bounces, level-bound handling), then checks
 * for the dash that swaps it for a booster at its position.
 */
using System;
using Celeste;
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;

namespace Galactica {
    [CustomEntity("Galactica/StarItem")]
    [Tracked(false)]
    public class StarItem : Actor {
        public Holdable Hold;
        private Collision onCollideH;
        private Collision onCollideV;
        public Vector2 Speed;
        private float noGravityTimer;
        private Vector2 prevLiftSpeed;
        private Vector2 previousPosition;
        private Vector2 originalPosition;
        private Level Level;

        private bool enableTransformation;

        public StarItem(EntityData data, Vector2 offset) : base(data.Position + offset) {
            // The 8x10 box spans -4 to 4 horizontally and -10 to 0 vertically, so Position is the
            // bottom center.
            Collider = new Hitbox(8f, 10f, -4f, -10f);
            Add(Hold = new Holdable());
            Hold.OnPickup = OnPickup;
            Hold.OnRelease = OnRelease;
            // Storing the method groups as delegates once lets MoveH and MoveV reuse them without
            // a new delegate on every call.
            onCollideH = OnCollideH;
            onCollideV = OnCollideV;
        }

        public override void Added(Scene scene) {
            base.Added(scene);
            Level = SceneAs<Level>();
            foreach (StarItem entity in Level.Tracker.GetEntities<StarItem>())
            {
                // When another StarItem is being carried in from a previous room, this one removes
                // itself so only one remains.
                if (entity != this && entity.Hold.IsHeld) {
                    RemoveSelf();
                }
            }
        }

        private void OnCollideV(CollisionData data) {
            // Landings faster than 140 rebound at 60%, so falling at 200 bounces up at -120 and
            // stays armed. Slower landings stop the item and disarm the transformation.
            if (Speed.Y > 140f)
            {
                Speed.Y = Speed.Y *-0.6f;
            }
            else
            {
                Speed.Y = 0f;
                enableTransformation = false;
            }
        }

        private void OnCollideH(CollisionData data) {
            // A side hit reverses horizontal speed at 40%: 100 becomes -40.
            Speed.X = Speed.X *-0.4f;
        }

        public override void Update() {

            base.Update();
            Player player = Scene.Tracker.GetEntity<Player>();
            HandleItemMovement(player);

            if(player != null) {
                // A dash start with the item held or still in flight after pickup turns it into a
                // booster.
                if (enableTransformation && player.StartedDashing) {
                    Scene.Add(new StarBooster(Position));
                    RemoveSelf();
                }
            }
        }

        private void HandleItemMovement(Player player) {
            if (Hold.IsHeld)
            {
                // Clearing the remembered lift speed while held keeps an old platform speed from
                // launching the item after release.
                prevLiftSpeed = Vector2.Zero;
            }
            else
            {
                if (OnGround())
                {
                    float target;
                    // If the ground ends 3 units to one side, the item slides that way toward 20
                    // speed; on flat ground it slows to 0, at up to 800 per second.
                    if (!OnGround(Position + Vector2.UnitX * 3f))
                    {
                        target = 20f;
                    }
                    else if (!OnGround(Position - Vector2.UnitX * 3f))
                    {
                        target = -20f;
                    }
                    else
                    {
                        target = 0f;
                    }
                    Speed.X = Calc.Approach(Speed.X, target, 800f * Engine.DeltaTime);
                    Vector2 liftSpeed = LiftSpeed;
                    // When the platform under it stops giving lift speed, the item keeps the last
                    // lift speed as momentum. For (100, 50), Y becomes min(30, 0) = 0, then -60
                    // because it moves sideways, and gravity pauses for 0.15 seconds.
                    if (liftSpeed == Vector2.Zero && prevLiftSpeed != Vector2.Zero)
                    {
                        Speed = prevLiftSpeed;
                        prevLiftSpeed = Vector2.Zero;
                        Speed.Y = Math.Min(Speed.Y * 0.6f, 0f);
                        if (Speed.X != 0f && Speed.Y == 0f)
                        {
                            Speed.Y = -60f;
                        }
                        if (Speed.Y < 0f)
                        {
                            noGravityTimer = 0.15f;
                        }
                    }
                    else
                    {
                        prevLiftSpeed = liftSpeed;
                        // While the platform lifts upward, the item's own upward speed is cleared.
                        if (liftSpeed.Y < 0f && Speed.Y < 0f)
                        {
                            Speed.Y = 0f;
                        }
                    }
                }
                else if (Hold.ShouldHaveGravity)
                {
                    float gravity = 800f;
                    // Near the top of an arc, where vertical speed is within 30, gravity halves to
                    // 400; falling speed approaches at most 200.
                    if (Math.Abs(Speed.Y) <= 30f)
                    {
                        gravity *= 0.5f;
                    }
                    float friction = 350f;
                    // Air friction of 350 is halved to 175 while rising.
                    if (Speed.Y < 0f)
                    {
                        friction *= 0.5f;
                    }
                    Speed.X = Calc.Approach(Speed.X, 0f, friction * Engine.DeltaTime);
                    // Gravity waits out the pause set by a throw or a platform launch.
                    if (noGravityTimer > 0f)
                    {
                        noGravityTimer -= Engine.DeltaTime;
                    }
                    else
                    {
                        Speed.Y = Calc.Approach(Speed.Y, 200f, gravity * Engine.DeltaTime);
                    }
                }
                previousPosition = ExactPosition;
                MoveH(Speed.X * Engine.DeltaTime, onCollideH, null);
                MoveV(Speed.Y * Engine.DeltaTime, onCollideV, null);
                // Past the right edge the item drifts further right at 32 per second and is
                // removed once its left side is 8 units beyond the bounds.
                if (Center.X > Level.Bounds.Right)
                {
                    MoveH(32f * Engine.DeltaTime, null, null);
                    if (Left - 8f > Level.Bounds.Right)
                    {
                        RemoveSelf();
                    }
                }
                else if (Left < Level.Bounds.Left)
                {
                    // At the left edge it is clamped inside and bounces back at 40% speed.
                    Left = Level.Bounds.Left;
                    Speed.X *= -0.4f;
                }
                else if (Top < Level.Bounds.Top - 4)
                {
                    Top = Level.Bounds.Top + 4;
                    Speed.Y = 0f;
                }
                else if (Bottom > Level.Bounds.Bottom && SaveData.Instance.Assists.Invincible)
                {
                    Bottom = Level.Bounds.Bottom;
                    Speed.Y = -300f;
                    Audio.Play("event:/game/general/assist_screenbottom", Position);
                }
                if (X < Level.Bounds.Left + 10)
                {
                    MoveH(32f * Engine.DeltaTime, null, null);
                }
                // Inside a temple gate, the gate's collision is turned off for the move so the
                // item can shift 32 per second toward the player's side, then it is turned back
                // on.
                TempleGate templeGate = CollideFirst<TempleGate>();
                if (templeGate != null && player != null)
                {
                    templeGate.Collidable = false;
                    MoveH(Math.Sign(player.X - X) * 32 * Engine.DeltaTime, null, null);
                    templeGate.Collidable = true;
                }
            }
        }
        private void OnPickup()
        {
            Speed = Vector2.Zero;
            // The Persistent tag lets the carried item move with the player into the next room;
            // release removes it.
            AddTag(Tags.Persistent);
            enableTransformation = true;
        }

        private void OnRelease(Vector2 force)
        {
            RemoveTag(Tags.Persistent);
            // A purely sideways throw gets a slight upward push: force (1, 0) becomes speed (200,
            // -80), with gravity paused for 0.1 seconds.
            if (force.X != 0f && force.Y == 0f)
            {
                force.Y = -0.4f;
            }
            Speed = force * 200f;
            if (Speed != Vector2.Zero)
            {
                noGravityTimer = 0.1f;
            }
        }
    }
}

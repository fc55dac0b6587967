/*
 * Bubble entity that catches the player, pins them in place and launches them in the aimed
 * direction on a dash press. A PlayerCollider sets the inside flag, and Update then holds the
 * player each frame while a 2-second timer runs down. After a 0.2-second delay, a dash adds 400
 * speed along the aim; if the timer empties first, the booster breaks without launching. Either
 * way it plays an end animation and removes itself 0.5 seconds later.
 */
using Celeste;
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;

namespace Galactica {
    [CustomEntity("Galactica/StarBooster")]
    [Tracked(false)]
    public partial class StarBooster : Entity {
        private bool IsTravelling;
        private bool IsInsinde;
        private bool IsCenter;
        private bool Over;

        private Sprite starBoosterSprite;

        private float cooldown;
        private float cooldownOver;
        private float enableDelay;

        public StarBooster(Vector2 position) : base(position) {
            Collider = new Circle(10f);
            Add(new PlayerCollider(player => IsInsinde = true));
            Add(starBoosterSprite = GFX.SpriteBank.Create("starBooster"));
            cooldown = 2f;
            enableDelay = 0.2f;
            cooldownOver = 0.5f;
        }

        public StarBooster(EntityData data, Vector2 offset) : this(data.Position + offset) {
        }
        
        public override void Update() {
            base.Update();
            if(!Over) {
                Player player = Scene.Tracker.GetEntity<Player>();
                // The cooldown only counts down while the player is held and not yet launched, so
                // the 2 seconds measure time spent inside.
                if(cooldown > 0f && !IsTravelling && IsInsinde && player != null) {
                    cooldown -= Engine.DeltaTime;
                    Hold(player);
                        if(enableDelay <= 0f && IsCenter) {
                            Enable(player);
                        } else if(IsCenter) {
                            enableDelay -= Engine.DeltaTime;
                        }
                } else if(cooldown <= 0f && !IsTravelling && IsInsinde) {
                    cooldown = 0f;
                    AutoDestruction(false);
                }
            } else {
                // After ending, the entity stays 0.5 seconds so the launch or destroy animation
                // shows before removal.
                if(cooldownOver <= 0f) {
                    RemoveSelf();
                } else {
                    cooldownOver -= Engine.DeltaTime;
                }
            }
        }

        private void Hold(Player player) {
            if(player != null) {
                IsCenter = true;
                IsInsinde = true;
                // Turning collision off stops the PlayerCollider firing again; the flag set on the
                // line above keeps the hold going instead.
                Collidable = false;

                // The player is kept 4 units below the booster's position with zero speed each
                // frame.
                player.Position = Position + new Vector2(0f, 4f);
                player.Speed = Vector2.Zero;
            }
        }

        private void Enable(Player player) {
            if(Input.DashPressed || Input.CrouchDashPressed) {
                IsTravelling = true;
                IsInsinde = false;
                IsCenter = false;
                
                Vector2 aim = Input.GetAimVector(player.Facing);
                // The speed was zeroed by Hold this frame, so the launch is just the aim times
                // 400: aiming straight up gives -400 vertical speed.
                player.Speed += aim * 400f;
                AutoDestruction(true);
            }
        }

        private void AutoDestruction(bool launched) {
            Over = true;
            Collidable = false;
            starBoosterSprite.Play(launched ? "launch" : "destroy");
        }
    }
}

/*
 * Teleporter entity that moves a touching player to the wormhole whose isId equals this one's
 * targetId, found among all tracked wormholes. Source and target both get a 0.5-second cooldown,
 * so arriving does not send the player straight back. With requireDash set, it teleports only
 * while the player is starting a dash or dash-attacking. After each dash start its sprite switches
 * to an enabled look for 0.5 seconds.
 */
using Celeste;
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;

namespace Galactica {
    [Tracked(true)]
    [CustomEntity("Galactica/Wormhole")]
    public class Worhmhole : Entity {
        private int targetId;
	    private int isId;
        public DashCollision OnDashCollide;

        private Sprite wormholeSprite;

        private float cooldownTeleport;
        private float cooldownDashEnable;
        
        private bool requireDash;
        private bool dashEnable;

        public Worhmhole(EntityData data, Vector2 offset) : base(data.Position + offset) {
            isId = data.Int("isId");
            targetId = data.Int("targetId");
            requireDash = data.Bool("requireDash");
            Collider = new Hitbox(16f, 16f, -8f, -8f);
            Add(new PlayerCollider(OnPlayer));
            Add(wormholeSprite = GFX.SpriteBank.Create("wormhole"));
            if(requireDash) {
                wormholeSprite.Play("wormholeDash");
            }
        }

        public override void Update() {
            base.Update();
            // Each wormhole's teleport cooldown counts down here, including one set on it as a
            // target.
            if(cooldownTeleport > 0f) {
                cooldownTeleport -= Engine.DeltaTime;
            }
            Player player = Scene.Tracker.GetEntity<Player>();
            if(player != null) {
                if(requireDash) {
                    // Only a dash that starts while the wormhole is not already lit restarts the
                    // 0.5-second enabled look.
                    if(player.StartedDashing && !dashEnable) {
                        wormholeSprite.Play("wormholeDashEnable");
                        dashEnable = true;
                        cooldownDashEnable = 0.5f;
                    }
                }
            }
            // Once the enabled look's time runs out, the sprite returns to the plain dash
            // animation and a later dash can light it again.
            if(requireDash && dashEnable && cooldownDashEnable > 0f) {
                cooldownDashEnable -= Engine.DeltaTime;
            } else if(requireDash && cooldownDashEnable <= 0f){
                wormholeSprite.Play("wormholeDash");
                dashEnable = false;
            }
        }
        private void OnPlayer(Player player) {
            // An id of 0 or below on either field stops this wormhole from sending the player
            // anywhere.
            if(isId > 0 && targetId > 0) {
                if(requireDash && (player.StartedDashing || player.DashAttacking)) {
                    Teleport(player);
                }else if(!requireDash) {
                    Teleport(player);
                }
            }
        }

        private void Teleport(Player player) {
            foreach(Worhmhole entity in Scene.Tracker.GetEntities<Worhmhole>()) {
                // If several wormholes share the target id, only the first one found is used,
                // because the cooldown set here blocks the rest.
                if(entity.isId == targetId && cooldownTeleport <= 0f) {
                    cooldownTeleport = entity.cooldownTeleport = 0.5f;
                    // The player is placed at the target's Position, the center of its 16x16
                    // hitbox.
                    player.Position = entity.Position;
                }
            }
        }
    }
}

/*
 * Custom map entity that drags a nearby player toward its position every frame and kills them on
 * touching its core. A 32-unit circle finds the player, and a Hole component briefly swaps in a
 * 6-unit circle to test the lethal core. With the invincibility assist on, the player bounces off
 * instead of dying.
 */
using Celeste;
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;

namespace Galactica {
    [CustomEntity("Galactica/BlackHole")]
    public class BlackHole : Entity
    {
        private Player player;
        private Hole Hole;

        public BlackHole(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            Collider = new Circle(32f);
            Add(Hole = new Hole(true, false));
            Hole.HoleCollider = new Circle(6f);
        }

        public override void Update()
        {
            base.Update();
            if(CollideCheck<Player>())
            {
                player = CollideFirst<Player>();
                if(player != null)
                {
                    drag(player);
                    holeKill(player);
                }
            }
        }
        
        private void holeKill(Player player)
        {
            if(Hole.Check(player))
            {
                if(SaveData.Instance.Assists.Invincible)
                {
                    player.Play("event:/game/general/assist_screenbottom");
                    player.Bounce(Top);
                }
                else
                {
                    player.Die(Vector2.Zero);
                }
            }
        }

        private void drag(Player player)
        {
            // The pull is 0.8 times the offset to the center, added after speed grows by 2%. A
            // player 10 units to the left gains 8 rightward speed per frame.
            Vector2 direction = (Position - player.Position)*0.8f;
            player.Speed *= 1.02f;
            player.Speed += direction;
        }
    }
}

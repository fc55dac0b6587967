/*
 * Component that tests player contact against an alternate circle. Check swaps that circle in as
 * the owning entity's collider, tests, then restores the original, and it uses the normal collider
 * when none is set.
 */
using Celeste;
using Monocle;
using Microsoft.Xna.Framework;

namespace Galactica {
    [Tracked(false)]
    public class Hole : Component {
        public Circle HoleCollider;
        public Hole(bool active, bool visible) : base(active, visible)
	    {
	    }

        public bool Check(Player player) {
            Collider collider = Entity.Collider;
            if (HoleCollider != null)
            {
                Entity.Collider = HoleCollider;
            }
            bool result = player.CollideCheck(Entity);
            Entity.Collider = collider;
            return result;
        }
    }
}

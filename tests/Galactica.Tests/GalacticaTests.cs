/*
 * Tests the Galactica entities by building them through Level.LoadCustomEntity from "Galactica/"
 * map ids, stepping the level frame by frame and checking positions, speeds, animations, sounds
 * and which entities remain. xUnit creates a new instance per test, so each test starts with a
 * fresh level and player from the field initializers. The constructor resets the static audio log
 * and invincibility, which all tests share.
 */
using System.Linq;
using Celeste;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Galactica.Tests {
    public class GalacticaTests {
        private Level level = new Level();
        /// <summary>
        /// The stub hitbox (8 by 11, offset -4, -11) puts this player's box at x 36 to 44 and y 94
        /// to 105.
        /// </summary>
        private Player player = new Player(new Vector2(40, 105));

        public GalacticaTests() {
            Audio.Played.Clear();
            SaveData.Instance.Assists.Invincible = false;
        }

        /// <summary>
        /// The built entity is found as the last one tracked, which holds because the stub
        /// Scene.Add appends at once.
        /// </summary>
        private T Load<T>(string name, float x, float y, params string[] values) where T : Entity {
            EntityData data = new EntityData { Name = "Galactica/" + name, Position = new Vector2(x, y) };
            foreach (string[] value in values.Select(v => v.Split('='))) data.Values[value[0]] = value[1];
            Assert.True(Level.LoadCustomEntity(data, level));
            return level.Tracker.GetEntities<Entity>().Last() as T;
        }

        /// <summary>
        /// Passing false clears the dash flags each frame, so a dash lasts only the frames run with
        /// dash set.
        /// </summary>
        private void Run(int frames, bool dash = false) {
            for (int i = 0; i < frames; i++) {
                Input.DashPressed = player.StartedDashing = player.DashAttacking = dash;
                level.Update();
            }
        }

        [Fact]
        public void EachMapIdBuildsItsClass() {
            Assert.IsType<BlackHole>(Load<Entity>("BlackHole", 0, 0));
            Assert.IsType<StarItem>(Load<Entity>("StarItem", 100, 0));
            Assert.IsType<StarBooster>(Load<Entity>("StarBooster", 200, 0));
            Assert.IsType<Worhmhole>(Load<Entity>("Wormhole", 300, 0));
            Assert.False(Level.LoadCustomEntity(new EntityData { Name = "Galactica/Unknown" }, level));
        }

        [Fact]
        public void WormholeSendsThePlayerToItsTargetAndNotStraightBack() {
            // Each wormhole targets the other; the player overlaps the first, lands on the
            // second's position after one frame, and stays there for the next 25 frames.
            Load<Worhmhole>("Wormhole", 40, 100, "isId=1", "targetId=2");
            Load<Worhmhole>("Wormhole", 200, 100, "isId=2", "targetId=1");
            level.Add(player);
            Run(1);
            Assert.Equal(new Vector2(200, 100), player.Position);
            Run(25);
            Assert.Equal(new Vector2(200, 100), player.Position);
        }

        [Fact]
        public void RequireDashWormholeTakesOnlyADashingPlayer() {
            Sprite sprite = Load<Worhmhole>("Wormhole", 40, 100, "isId=1", "targetId=2", "requireDash=true").Get<Sprite>();
            Load<Worhmhole>("Wormhole", 200, 100, "isId=2", "targetId=1");
            level.Add(player);
            Run(5);
            // Without a dash, the sprite shows "wormholeDash" and the player is not moved.
            Assert.Equal(("wormholeDash", new Vector2(40, 105)), (sprite.CurrentAnimationID, player.Position));
            Run(1, true);
            // One dashing frame sends the player and switches the sprite; it keeps
            // "wormholeDashEnable" for at least 30 frames and is back to "wormholeDash" within 3
            // more.
            Assert.Equal(("wormholeDashEnable", new Vector2(200, 100)), (sprite.CurrentAnimationID, player.Position));
            Run(29);
            Assert.Equal("wormholeDashEnable", sprite.CurrentAnimationID);
            Run(3);
            Assert.Equal("wormholeDash", sprite.CurrentAnimationID);
        }

        [Fact]
        public void WormholeWithIdZeroTeleportsNobody() {
            // The first wormhole has no isId and the second has no targetId, so both default to 0;
            // the final (200, 105) is just the manual 160 shift, so neither moved the player.
            Load<Worhmhole>("Wormhole", 40, 100, "targetId=2");
            Load<Worhmhole>("Wormhole", 200, 100, "isId=2");
            level.Add(player);
            Run(1);
            player.X += 160;
            Run(1);
            Assert.Equal(new Vector2(200, 105), player.Position);
        }

        [Fact]
        public void BlackHolePullsThePlayerInAndKillsItAtTheCore() {
            // The player at (40, 105) is out of reach for 5 frames; at (126, 50) it gains leftward
            // speed toward the hole at x 100 and dies within 30 frames.
            Load<BlackHole>("BlackHole", 100, 40);
            level.Add(player);
            Run(5);
            Assert.Equal(Vector2.Zero, player.Speed);
            player.Position = new Vector2(126, 50);
            Run(1);
            Assert.True(player.Speed.X < 0 && !player.Dead);
            Run(30);
            Assert.True(player.Dead);
        }

        [Fact]
        public void InvinciblePlayerIsBouncedFromTheCoreAndLives() {
            // With the assist on and the hole at the player's spot, one frame leaves the player
            // alive, standing on the hole's top, moving up, with one assist sound recorded.
            SaveData.Instance.Assists.Invincible = true;
            level.Add(player);
            BlackHole hole = Load<BlackHole>("BlackHole", 40, 100);
            Run(1);
            Assert.Equal((false, hole.Top), (player.Dead, player.Bottom));
            Assert.Equal(["event:/game/general/assist_screenbottom"], Audio.Played);
            Assert.True(player.Speed.Y < 0);
        }

        [Fact]
        public void PickedUpStarTurnsIntoABoosterOnDashAndNotWithoutPickup() {
            // A dash without a pickup makes no booster; after a pickup, one plain frame lets the
            // Holdable move the star to 12 above the player, (40, 93), and the next dash replaces
            // it with a booster there.
            StarItem star = Load<StarItem>("StarItem", 40, 105);
            level.Add(player);
            Run(1, true);
            Assert.Empty(level.Tracker.GetEntities<StarBooster>());
            star.Hold.Pickup(player);
            Run(1);
            Run(1, true);
            Assert.Empty(level.Tracker.GetEntities<StarItem>());
            Assert.Equal(new Vector2(40, 93), Assert.Single(level.Tracker.GetEntities<StarBooster>()).Position);
        }

        [Fact]
        public void StarBouncesOffAFastLandingAndRestsAfterASlowOne() {
            // The floor's top is at y 160; the loop steps until the star first moves up (or 60
            // frames pass), then expects a bounce faster than 100 upward near the floor, and rest
            // on it 120 frames later.
            level.Add(new Solid(new Vector2(0, 160), 320, 20));
            StarItem star = Load<StarItem>("StarItem", 100, 60);
            for (int i = 0; i < 60 && star.Speed.Y >= 0; i++) Run(1);
            Assert.True(star.Speed.Y < -100 && star.Bottom > 150);
            Run(120);
            Assert.Equal((0f, 160f), (star.Speed.Y, star.Bottom));
        }

        [Fact]
        public void BoosterHoldsThePlayerAndLaunchesItAlongTheAimAfterItsDelay() {
            // The booster at (40, 90) overlaps the player; a dash on frame 3 only holds it at (40,
            // 94) with no speed, while a dash 10 frames later launches it at 400 along the
            // rightward aim.
            Sprite sprite = Load<StarBooster>("StarBooster", 40, 90).Get<Sprite>();
            level.Add(player);
            Input.Aim = Vector2.UnitX;
            Run(2);
            Run(1, true);
            Assert.Equal((new Vector2(40, 94), Vector2.Zero), (player.Position, player.Speed));
            Run(10);
            Run(1, true);
            Assert.Equal((new Vector2(400, 0), "launch"), (player.Speed, sprite.CurrentAnimationID));
            Run(32);
            Assert.Empty(level.Tracker.GetEntities<StarBooster>());
        }

        [Fact]
        public void BoosterBreaksWhenNoDashComesInItsHold() {
            // With no dash, the booster stays "idle" through 118 frames, shows "destroy" within 4
            // more, and is gone within 32 after that.
            Sprite sprite = Load<StarBooster>("StarBooster", 40, 90).Get<Sprite>();
            level.Add(player);
            Run(118);
            Assert.Equal("idle", sprite.CurrentAnimationID);
            Run(4);
            Assert.Equal("destroy", sprite.CurrentAnimationID);
            Run(32);
            Assert.Empty(level.Tracker.GetEntities<StarBooster>());
        }
    }
}

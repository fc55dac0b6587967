// Stand-in for Celeste, its engine Monocle and Everest, which no registry serves: only the members that Galactica calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Monocle {
    /// <summary>
    /// DeltaTime is fixed at one sixtieth of a second here, while Monocle recomputes it every frame
    /// from the elapsed time and time rate.
    /// </summary>
    public static class Engine {
        public static float DeltaTime = 1f / 60f;
    }

    public static class Calc {
        public static float Approach(float val, float target, float maxMove) => val > target ? Math.Max(val - maxMove, target) : Math.Min(val + maxMove, target);
    }

    public class TrackedAttribute : Attribute {
        public TrackedAttribute(bool inherited = false) { }
    }

    public class Scene {
        public Tracker Tracker = new Tracker();

        /// <summary>
        /// The entity is added and Added runs at once, while Monocle queues it until the scene's
        /// entity list next updates.
        /// </summary>
        public void Add(Entity entity) {
            Tracker.Entities.Add(entity);
            entity.Scene = this;
            entity.Added(this);
        }

        public void Update() {
            foreach (Entity entity in Tracker.Entities.ToArray()) {
                if (Tracker.Entities.Contains(entity)) entity.Update();
            }
        }
    }

    /// <summary>
    /// Every entity goes into one list, and GetEntities filters it by type into a new list, whereas
    /// Monocle's Tracker keeps live per-type lists only for types marked Tracked.
    /// </summary>
    public class Tracker {
        internal List<Entity> Entities = new List<Entity>();
        public T GetEntity<T>() where T : Entity => Entities.OfType<T>().FirstOrDefault();
        public List<Entity> GetEntities<T>() where T : Entity => Entities.Where(e => e is T).ToList();
    }

    public class Entity(Vector2 position = default) {
        public Vector2 Position = position;
        public Scene Scene;
        public Collider Collider;
        public bool Collidable = true;
        public int Tag;
        private List<Component> components = new List<Component>();
        public float X { get => Position.X; set => Position.X = value; }
        public float Y { get => Position.Y; set => Position.Y = value; }
        public float Left { get => X + Collider.Min.X; set => X = value - Collider.Min.X; }
        public float Top { get => Y + Collider.Min.Y; set => Y = value - Collider.Min.Y; }
        public float Bottom { get => Top + Collider.Size.Y; set => Top = value - Collider.Size.Y; }
        public Vector2 Center => Position + Collider.Min + Collider.Size / 2f;
        public void Add(Component component) { component.Entity = this; components.Add(component); }
        public T Get<T>() where T : Component => components.OfType<T>().FirstOrDefault();
        public virtual void Added(Scene scene) { }
        public virtual void Update() { foreach (Component component in components.Where(c => c.Active)) component.Update(); }
        /// <summary>
        /// Removal is immediate and there is no Removed hook, while Monocle defers removal to the
        /// next list update.
        /// </summary>
        public void RemoveSelf() => Scene?.Tracker.Entities.Remove(this);
        public T SceneAs<T>() where T : Scene => Scene as T;
        public void AddTag(int tag) => Tag |= tag;
        public void RemoveTag(int tag) => Tag &= ~tag;

        public bool CollideCheck(Entity other) {
            if (other == this || !other.Collidable || Collider == null || other.Collider == null) return false;
            Entity a = Collider is Circle ? other : this, b = a == this ? other : this;
            Vector2 min = a.Position + a.Collider.Min, max = min + a.Collider.Size, bMin = b.Position + b.Collider.Min;
            if (b.Collider is Circle circle) {
                Vector2 centre = bMin + new Vector2(circle.Radius);
                return Vector2.DistanceSquared(centre, Vector2.Clamp(centre, min, max)) < circle.Radius * circle.Radius;
            }
            return min.X < bMin.X + b.Collider.Size.X && bMin.X < max.X && min.Y < bMin.Y + b.Collider.Size.Y && bMin.Y < max.Y;
        }

        public T CollideFirst<T>() where T : Entity => (T)Scene.Tracker.GetEntities<T>().FirstOrDefault(CollideCheck);
        public bool CollideCheck<T>() where T : Entity => CollideFirst<T>() != null;

        public bool CollideCheck<T>(Vector2 at) where T : Entity {
            Vector2 position = Position;
            Position = at;
            bool result = CollideCheck<T>();
            Position = position;
            return result;
        }
    }

    public class Component(bool active, bool visible) {
        public Entity Entity;
        public bool Active = active, Visible = visible;
        public virtual void Update() { }
    }

    public class Collider {
        public Vector2 Min, Size;
    }

    public class Hitbox : Collider {
        public Hitbox(float width, float height, float x = 0f, float y = 0f) { Min = new Vector2(x, y); Size = new Vector2(width, height); }
    }

    public class Circle : Collider {
        public float Radius;
        public Circle(float radius, float x = 0f, float y = 0f) { Radius = radius; Min = new Vector2(x - radius, y - radius); Size = new Vector2(radius * 2f); }
    }

    public class Sprite() : Component(true, true) {
        internal HashSet<string> Animations = new HashSet<string>();
        public string CurrentAnimationID;
        public void Play(string id) => CurrentAnimationID = Animations.Contains(id) ? id : throw new ArgumentException("No animation " + id);
    }

    public class SpriteBank(string xml) {
        private XElement sprites = XElement.Load(xml);

        public Sprite Create(string id) {
            XElement data = sprites.Element(id) ?? throw new ArgumentException("No sprite " + id);
            Sprite sprite = new Sprite();
            foreach (XElement animation in data.Elements()) {
                string frame = Path.Combine(Path.GetDirectoryName(xml), "Atlases", "Gameplay", (string)data.Attribute("path") + (string)animation.Attribute("path") + "00.png");
                sprite.Animations.Add(File.Exists(frame) ? (string)animation.Attribute("id") : throw new FileNotFoundException("No frame", frame));
            }
            sprite.Play((string)data.Attribute("start"));
            return sprite;
        }
    }
}

namespace Celeste {
    public static class GFX {
        public static SpriteBank SpriteBank = new SpriteBank(Path.Combine(AppContext.BaseDirectory, "Graphics", "Sprites.xml"));
    }

    public class Level : Scene {
        public Rectangle Bounds = new Rectangle(0, 0, 320, 180);

        public static bool LoadCustomEntity(EntityData data, Level level) {
            Type type = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "Celeste"))
                .SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.GetCustomAttribute<CustomEntityAttribute>()?.IDs.Contains(data.Name) == true);
            if (type != null) level.Add((Entity)Activator.CreateInstance(type, data, Vector2.Zero));
            return type != null;
        }
    }

    public class EntityData {
        public string Name;
        public Vector2 Position;
        public Dictionary<string, object> Values = new Dictionary<string, object>();
        public int Int(string key, int defaultValue = 0) => Convert.ToInt32(Values.GetValueOrDefault(key, defaultValue));
        public bool Bool(string key, bool defaultValue = false) => Convert.ToBoolean(Values.GetValueOrDefault(key, defaultValue));
    }

    public delegate void Collision(CollisionData data);
    public delegate void DashCollision(Player player, Vector2 direction);

    public struct CollisionData { }

    public class Actor(Vector2 position) : Entity(position) {
        public Vector2 LiftSpeed;
        private Vector2 remainder;
        public Vector2 ExactPosition => Position + remainder;
        public bool OnGround() => OnGround(Position);
        public bool OnGround(Vector2 at) => CollideCheck<Solid>(at + Vector2.UnitY);
        public bool MoveH(float amount, Collision onCollide = null, Solid pusher = null) => Move(Vector2.UnitX, amount, onCollide);
        public bool MoveV(float amount, Collision onCollide = null, Solid pusher = null) => Move(Vector2.UnitY, amount, onCollide);

        private bool Move(Vector2 axis, float amount, Collision onCollide) {
            remainder += axis * amount;
            int move = (int)Math.Round(Vector2.Dot(remainder, axis));
            remainder -= axis * move;
            for (Vector2 step = axis * Math.Sign(move); move != 0; move -= Math.Sign(move)) {
                if (CollideCheck<Solid>(Position + step)) {
                    // An empty CollisionData is passed and the pusher is ignored, while Celeste
                    // fills in direction, hit solid and pusher.
                    onCollide?.Invoke(new CollisionData());
                    return true;
                }
                Position += step;
            }
            return false;
        }
    }

    public class Solid : Entity {
        public Solid(Vector2 position, float width, float height) : base(position) { Collider = new Hitbox(width, height); }
    }

    public class TempleGate(Vector2 position, float width, float height) : Solid(position, width, height) { }

    public enum Facings { Right = 1, Left = -1 }

    public class Player : Actor {
        public Vector2 Speed;
        public Facings Facing = Facings.Right;
        public bool StartedDashing, DashAttacking, Dead;
        public Player(Vector2 position) : base(position) { Collider = new Hitbox(8f, 11f, -4f, -11f); }
        /// <summary>
        /// Update only moves by Speed; Celeste's Player runs its full state machine, gravity and
        /// input here.
        /// </summary>
        public override void Update() { base.Update(); MoveH(Speed.X * Engine.DeltaTime); MoveV(Speed.Y * Engine.DeltaTime); }
        /// <summary>
        /// Die always kills, while Celeste's Die does nothing while the Invincible assist is on
        /// unless forced.
        /// </summary>
        public void Die(Vector2 direction) { Dead = true; RemoveSelf(); }
        public void Bounce(float fromY) { Bottom = fromY; Speed.Y = -140f; }
        public void Play(string sound) => Audio.Play(sound, Position);
    }

    public class PlayerCollider(Action<Player> onCollide) : Component(true, false) {
        public override void Update() {
            Player player = Entity.Scene.Tracker.GetEntity<Player>();
            if (player != null && player.CollideCheck(Entity)) onCollide(player);
        }
    }

    public class Holdable() : Component(true, false) {
        public Action OnPickup;
        public Action<Vector2> OnRelease;
        private Player holder;
        public bool IsHeld => holder != null;
        public bool ShouldHaveGravity => !IsHeld;
        public void Pickup(Player player) { holder = player; OnPickup?.Invoke(); }
        public void Release(Vector2 force) { holder = null; OnRelease?.Invoke(force); }
        public override void Update() { if (IsHeld) Entity.Position = holder.Position - 12f * Vector2.UnitY; }
    }

    public class SaveData {
        public static SaveData Instance = new SaveData();
        public Assists Assists;
    }

    public struct Assists {
        public bool Invincible;
    }

    public static class Input {
        public static bool DashPressed, CrouchDashPressed;
        public static Vector2 Aim;
        public static Vector2 GetAimVector(Facings facing) => Aim == Vector2.Zero ? Vector2.UnitX * (int)facing : Vector2.Normalize(Aim);
    }

    public static class Audio {
        public static List<string> Played = new List<string>();
        /// <summary>
        /// Play only records the event path, while Celeste plays the FMOD event.
        /// </summary>
        public static void Play(string path, Vector2 position) => Played.Add(path);
    }

    public static class Tags {
        public static int Persistent = 1;
    }
}

namespace Celeste.Mod {
    public abstract class EverestModule {
        public abstract void Load();
        public abstract void Unload();
        public virtual void Initialize() { }
        public virtual void LoadContent(bool firstLoad) { }
    }
}

namespace Celeste.Mod.Entities {
    public class CustomEntityAttribute(params string[] ids) : Attribute {
        public string[] IDs = ids;
    }
}

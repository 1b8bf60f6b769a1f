// Stand-in for UnityEngine 2D physics (Physics2D, Collider2D and its shapes, Rigidbody2D, Collision2D): no
// simulation runs headless; bodies keep velocity/forces applied to them and colliders keep their shapes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1,
    }

    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2,
    }

    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezePosition = 3,
        FreezeRotation = 4,
        FreezeAll = 7,
    }

    public class PhysicsMaterial2D : Object
    {
        public PhysicsMaterial2D()
        {
        }

        public float friction { get; set; } = 0.4f;
        public float bounciness { get; set; }
    }

    public sealed class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType { get; set; }
        public bool isKinematic
        {
            get => bodyType == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }
        public bool simulated { get; set; } = true;
        public float mass { get; set; } = 1f;
        public float gravityScale { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public RigidbodyConstraints2D constraints { get; set; }
        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints2D.FreezeRotation) != 0;
            set => constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation;
        }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public float rotation
        {
            get => transform.eulerAngles.z;
            set => transform.rotation = Quaternion.Euler(0f, 0f, value);
        }

        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (bodyType != RigidbodyType2D.Dynamic || mass <= 0f) return;
            // Velocity changes at once here, while Unity applies forces in the next physics step:
            // Impulse adds force / mass, and Force adds force / mass × Time.fixedDeltaTime. For
            // example, force (10, 0) on mass 2 as Impulse adds (5, 0).
            velocity += mode == ForceMode2D.Impulse ? force / mass : force / mass * Time.fixedDeltaTime;
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic || mass <= 0f) return;
            // Torque is divided by mass here, while Unity divides it by the body's rotational
            // inertia.
            angularVelocity += mode == ForceMode2D.Impulse ? torque / mass : torque / mass * Time.fixedDeltaTime;
        }

        /// <summary>
        /// Moves the transform at once, while Unity moves the body in the next physics update.
        /// </summary>
        public void MovePosition(Vector2 newPosition) => position = newPosition;
        public void MoveRotation(float angle) => rotation = angle;
        public void Sleep() => velocity = Vector2.zero;
        /// <summary>
        /// Empty here, while Unity wakes a sleeping body.
        /// </summary>
        public void WakeUp()
        {
        }
        /// <summary>
        /// Sleep is judged from velocity alone here, so any body at rest counts as sleeping, while
        /// Unity reports the body's real sleep state.
        /// </summary>
        public bool IsSleeping() => velocity == Vector2.zero;
        public bool IsAwake() => !IsSleeping();
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public PhysicsMaterial2D sharedMaterial { get; set; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        /// <summary>
        /// Base, edge and polygon colliders get zero-size bounds at position plus offset here,
        /// while Unity computes bounds from the collider's shape.
        /// </summary>
        public virtual Bounds bounds => new Bounds((Vector3)((Vector2)transform.position + offset), Vector3.zero);

        public bool OverlapPoint(Vector2 point) => bounds.Contains(new Vector3(point.x, point.y, bounds.center.z));
        public bool IsTouching(Collider2D collider) => collider != null && bounds.Intersects(collider.bounds) && !Physics2D.GetIgnoreCollision(this, collider);
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public float edgeRadius { get; set; }

        public override Bounds bounds
        {
            get
            {
                var scale = transform.lossyScale;
                return new Bounds((Vector2)transform.position + offset, new Vector3(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y), 0f));
            }
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        public override Bounds bounds
        {
            get
            {
                var scale = transform.lossyScale;
                var d = 2f * radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
                return new Bounds((Vector2)transform.position + offset, new Vector3(d, d, 0f));
            }
        }
    }

    public sealed class EdgeCollider2D : Collider2D
    {
        private Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        public Vector2[] points
        {
            get => (Vector2[])m_Points.Clone();
            set => m_Points = value != null && value.Length >= 2 ? (Vector2[])value.Clone() : m_Points;
        }

        public int pointCount => m_Points.Length;
        public int edgeCount => m_Points.Length - 1;
        public float edgeRadius { get; set; }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = Array.Empty<Vector2>();
        public int pathCount { get; set; } = 1;
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float separation { get; internal set; }
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public Rigidbody2D otherRigidbody { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
    }

    /// <summary>A contact between two colliders (a test or host can raise OnCollisionEnter2D with one).</summary>
    public class Collision2D
    {
        public Collision2D()
        {
        }

        /// <summary>Stand-in only: a contact of this object with the other collider.</summary>
        public Collision2D(Collider2D collider, Collider2D otherCollider)
        {
            this.collider = collider;
            this.otherCollider = otherCollider;
        }

        public Collider2D collider { get; set; }
        public Collider2D otherCollider { get; set; }
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Rigidbody2D otherRigidbody => otherCollider != null ? otherCollider.attachedRigidbody : null;
        public Transform transform => collider != null ? collider.transform : null;
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Vector2 relativeVelocity { get; set; }
        public bool enabled => true;
        public ContactPoint2D[] contacts { get; set; } = Array.Empty<ContactPoint2D>();
        public int contactCount => contacts.Length;
        public ContactPoint2D GetContact(int index) => contacts[index];
    }

    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Collider2D collider { get; set; }
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        private static readonly HashSet<(int, int)> Ignored = new HashSet<(int, int)>();

        static Physics2D()
        {
            EngineLoop.Resetting += () => Ignored.Clear();
        }

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
        public static bool queriesHitTriggers { get; set; } = true;

        private static (int, int) Key(Collider2D a, Collider2D b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2) => IgnoreCollision(collider1, collider2, true);

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore)
        {
            if (collider1 == null || collider2 == null) throw new ArgumentNullException(collider1 == null ? nameof(collider1) : nameof(collider2));
            if (ignore) Ignored.Add(Key(collider1, collider2));
            else Ignored.Remove(Key(collider1, collider2));
        }

        public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2) =>
            collider1 != null && collider2 != null && Ignored.Contains(Key(collider1, collider2));

        public static Collider2D OverlapPoint(Vector2 point)
        {
            // Tests bounds rather than shapes and ignores queriesHitTriggers, unlike Unity.
            foreach (var c in Object.FindObjectsOfType<Collider2D>())
                if (c.isActiveAndEnabled && c.OverlapPoint(point)) return c;
            return null;
        }
    }
}

// Plain stand-in for Unity's physics and navigation (UnityEngine, UnityEngine.AI): axis-aligned colliders,
// straight rays, bodies that move by their velocity and rest where they hit something still. No part of the game.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public abstract class Collider : Component
    {
        const float Skin = 1e-4f;

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                    if (t.TryGetComponent(out Rigidbody body)) return body;
                return null;
            }
        }

        internal abstract void Bounds(out Vector3 min, out Vector3 max);

        internal virtual bool Overlaps(Vector3 center, float radius)
        {
            Bounds(out var min, out var max);
            return (Vector3.Max(min, Vector3.Min(center, max)) - center).sqrMagnitude <= radius * radius;
        }

        internal bool Overlaps(Collider other)
        {
            if (other is SphereCollider sphere) return Overlaps(sphere.WorldCenter, sphere.radius);
            if (this is SphereCollider mine) return other.Overlaps(mine.WorldCenter, mine.radius);
            Bounds(out var min, out var max);
            other.Bounds(out var otherMin, out var otherMax);
            for (int i = 0; i < 3; i++)
                if (min[i] >= otherMax[i] - Skin || max[i] <= otherMin[i] + Skin) return false;
            return true;
        }

        /// <summary>Distance along a unit direction to where the ray enters, or null; a ray that starts inside misses.</summary>
        internal virtual float? Enter(Vector3 origin, Vector3 direction)
        {
            Bounds(out var min, out var max);
            float near = 0, far = float.PositiveInfinity;
            bool inside = true;
            for (int i = 0; i < 3; i++)
            {
                if (origin[i] < min[i] || origin[i] > max[i]) inside = false;
                if (Math.Abs(direction[i]) < 1e-9f)
                {
                    if (origin[i] < min[i] || origin[i] > max[i]) return null;
                    continue;
                }
                float t1 = (min[i] - origin[i]) / direction[i], t2 = (max[i] - origin[i]) / direction[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return inside || near > far ? null : near;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);

        internal override void Bounds(out Vector3 min, out Vector3 max)
        {
            min = transform.position + center - size / 2;
            max = transform.position + center + size / 2;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal Vector3 WorldCenter => transform.position + center;

        internal override void Bounds(out Vector3 min, out Vector3 max)
        {
            min = WorldCenter - new Vector3(radius, radius, radius);
            max = WorldCenter + new Vector3(radius, radius, radius);
        }

        internal override bool Overlaps(Vector3 point, float otherRadius) =>
            (point - WorldCenter).sqrMagnitude <= (radius + otherRadius) * (radius + otherRadius);

        internal override float? Enter(Vector3 origin, Vector3 direction)
        {
            var offset = origin - WorldCenter;
            float b = Vector3.Dot(offset, direction), c = offset.sqrMagnitude - radius * radius;
            if (c <= 0 || b * b - c < 0) return null;
            float t = -b - MathF.Sqrt(b * b - c);
            return t < 0 ? null : t;
        }
    }

    /// <summary>A collider too, its capsule taken as a box; Move stops where it would enter a still collider.</summary>
    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2;

        internal override void Bounds(out Vector3 min, out Vector3 max)
        {
            var half = new Vector3(radius, height / 2, radius);
            min = transform.position + center - half;
            max = transform.position + center + half;
        }

        /// <summary>
        /// Returns nothing, unlike Unity's Move, which returns CollisionFlags, and there is no step
        /// offset or slope limit as Unity's controller has.
        /// </summary>
        public void Move(Vector3 motion)
        {
            var still = Physics.Colliders(Physics.AllLayers).Where(c => c.gameObject != gameObject && c.attachedRigidbody == null).ToList();
            for (int axis = 0; axis < 3; axis++)
            {
                if (motion[axis] == 0) continue;
                var before = still.Where(Overlaps).ToList();
                var p = transform.position;
                p[axis] += motion[axis];
                transform.position = p;
                foreach (var other in still.Where(c => !before.Contains(c) && Overlaps(c)))
                {
                    Bounds(out var min, out var max);
                    other.Bounds(out var otherMin, out var otherMax);
                    p[axis] -= motion[axis] > 0 ? max[axis] - otherMin[axis] : min[axis] - otherMax[axis];
                    transform.position = p;
                }
            }
        }
    }

    public class Rigidbody : Component
    {
        Vector3 velocity;
        internal Vector3 angularVelocity;
        internal bool resting;

        public bool useGravity = true;
        public bool isKinematic;
        public bool freezeRotation;
        /// <summary>
        /// Interpolation and collision detection mode are stored but have no effect in this stub,
        /// unlike Unity.
        /// </summary>
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;

        public Vector3 linearVelocity
        {
            get => velocity;
            set { velocity = value; resting = false; }
        }

        /// <summary>Every mode is taken as an impulse on mass 1.</summary>
        public void AddForce(Vector3 force, ForceMode mode) => linearVelocity += force;

        /// <summary>
        /// Every mode is taken as a direct change of angular velocity, unlike Unity, which weighs
        /// the mode, the time step and the inertia.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            angularVelocity += torque;
            resting = false;
        }

        internal void Rest()
        {
            velocity = Vector3.zero;
            angularVelocity = Vector3.zero;
            resting = true;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Collider collider;
        public Transform transform => collider.attachedRigidbody != null ? collider.attachedRigidbody.transform : collider.transform;
    }

    public class Collision
    {
        public GameObject gameObject { get; }
        internal Collision(GameObject other) { gameObject = other; }
    }

    public static class Physics
    {
        public const int AllLayers = ~0;
        public const int DefaultRaycastLayers = ~(1 << 2);
        const float Gravity = -9.81f;
        internal static HashSet<(Collider, Collider)> pairs = new HashSet<(Collider, Collider)>();

        internal static List<Collider> Colliders(int layerMask) => Engine.Live<Collider>().Where(c => (1 << c.gameObject.layer & layerMask) != 0).ToList();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            var unit = direction.normalized;
            float nearest = maxDistance;
            foreach (var collider in Colliders(layerMask))
                if (collider.Enter(origin, unit) is float t && t <= nearest)
                {
                    nearest = t;
                    hitInfo = new RaycastHit { point = origin + unit * t, collider = collider };
                }
            return hitInfo.collider != null;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) =>
            Colliders(layerMask).Where(c => c.Overlaps(position, radius)).ToArray();

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) =>
            OverlapSphere(position, radius, layerMask).Length > 0;

        internal static void Step(float deltaTime)
        {
            foreach (var agent in Engine.Live<AI.NavMeshAgent>()) agent.Step(deltaTime);

            var bodies = Engine.Live<Rigidbody>().Where(b => !b.isKinematic).ToList();
            // A resting body stays still until its velocity or torque is set again, even if what
            // held it is destroyed, unlike Unity, which wakes a body when its contacts change.
            foreach (var body in bodies.Where(b => !b.resting))
            {
                if (body.useGravity) body.linearVelocity += new Vector3(0, Gravity * deltaTime, 0);
                body.transform.position += body.linearVelocity * deltaTime;
                if (!body.freezeRotation && body.angularVelocity != Vector3.zero)
                    body.transform.rotation = Quaternion.Euler(body.angularVelocity * deltaTime * Mathf.Rad2Deg) * body.transform.rotation;
            }

            var colliders = Colliders(AllLayers);
            var now = new HashSet<(Collider, Collider)>();
            var entered = new List<(Collider, Collider)>();
            foreach (var body in bodies)
                foreach (var mine in colliders.Where(c => c.attachedRigidbody == body))
                    foreach (var other in colliders.Where(c => c.attachedRigidbody != body && mine.Overlaps(c)))
                    {
                        var pair = mine.GetHashCode() < other.GetHashCode() ? (mine, other) : (other, mine);
                        if (now.Add(pair) && !pairs.Contains(pair)) entered.Add((mine, other));
                    }
            pairs = now;

            // Only OnCollisionEnter is sent, with no OnCollisionStay or OnCollisionExit as in
            // Unity, and two moving bodies pass through each other instead of being pushed apart.
            foreach (var (mine, other) in entered)
            {
                var body = mine.attachedRigidbody;
                var otherBody = other.attachedRigidbody;
                var otherObject = otherBody != null ? otherBody.gameObject : other.gameObject;
                Engine.Send(body.gameObject, "OnCollisionEnter", new Collision(otherObject));
                Engine.Send(otherObject, "OnCollisionEnter", new Collision(body.gameObject));
                if (otherBody == null || otherBody.isKinematic) body.Rest();
            }
        }
    }
}

namespace UnityEngine.AI
{
    /// <summary>Walks straight toward its destination on the ground plane.</summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        Vector3? target;

        public Vector3 velocity { get; private set; }
        public Vector3 destination { get => target ?? transform.position; set => target = value; }

        /// <summary>The straight path is ready as soon as the destination is set.</summary>
        public bool pathPending => false;

        public float remainingDistance
        {
            get
            {
                var offset = destination - transform.position;
                offset.y = 0;
                return offset.magnitude;
            }
        }

        /// <summary>
        /// Always true here, unlike Unity, which gives false when the path request fails.
        /// </summary>
        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }

        internal void Step(float deltaTime)
        {
            float distance = remainingDistance;
            if (distance < 1e-4f)
            {
                velocity = Vector3.zero;
                return;
            }
            var direction = destination - transform.position;
            direction.y = 0;
            direction /= distance;
            // Velocity jumps to full speed at once, unlike Unity's agent, which speeds up by its
            // acceleration and turns by its angular speed.
            velocity = direction * speed;
            transform.position += direction * Math.Min(speed * deltaTime, distance);
        }
    }
}

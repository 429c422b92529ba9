// Stand-in for the Unity engine (not Unity's code): colliders with world bounds, rigidbodies that keep
// their values, and rays tested against the bounds of enabled colliders, nearest hit first. No physics is
// simulated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Rays are tested against the world-space axis-aligned box around each collider, not its real
    /// shape. A rotated BoxCollider is therefore hit on the larger box that encloses it, and a
    /// MeshCollider on the box around its mesh, unlike Unity, which tests the rotated box and the
    /// mesh triangles. Raycast reports the first entry of the distance-sorted RaycastAll list.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public abstract class Collider : Component
    {
        [SerializeField] bool habilitado = true;
        [SerializeField] bool trigger;

        public bool enabled { get { return habilitado; } set { habilitado = value; } }
        public bool isTrigger { get { return trigger; } set { trigger = value; } }

        protected abstract Bounds Local { get; }

        // The world box around the local box's eight corners.
        public Bounds bounds
        {
            get
            {
                Bounds l = Local;
                var b = new Bounds(transform.TransformPoint(l.min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? l.min.x : l.max.x,
                        (i & 2) == 0 ? l.min.y : l.max.y, (i & 4) == 0 ? l.min.z : l.max.z)));
                return b;
            }
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 centro;
        [SerializeField] Vector3 tam = Vector3.one;
        public Vector3 center { get { return centro; } set { centro = value; } }
        public Vector3 size { get { return tam; } set { tam = value; } }
        protected override Bounds Local { get { return new Bounds(centro, tam); } }
    }

    public class MeshCollider : Collider
    {
        [SerializeField] Mesh malla;
        public Mesh sharedMesh { get { return malla; } set { malla = value; } }
        /// <summary>
        /// Without a mesh, a MeshCollider still has a zero-size box at its origin, which a ray
        /// through that exact point hits; in Unity no ray hits a MeshCollider that has no mesh.
        /// </summary>
        protected override Bounds Local { get { return malla != null ? malla.bounds : new Bounds(Vector3.zero, Vector3.zero); } }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get { return vel; } set { vel = value; } }
        public Vector3 angularVelocity { get { return giro; } set { giro = value; } }
        public bool isKinematic { get { return cinematico; } set { cinematico = value; } }
        public Vector3 centerOfMass { get { return centro; } set { centro = value; } }
        public float mass { get { return masa; } set { masa = value; } }
        public CollisionDetectionMode collisionDetectionMode { get { return modo; } set { modo = value; } }
        [SerializeField] Vector3 vel, giro, centro;
        [SerializeField] bool cinematico;
        [SerializeField] float masa = 1f;
        [SerializeField] CollisionDetectionMode modo;
    }

    public class ConfigurableJoint : Component
    {
        public Vector3 anchor, connectedAnchor;
        public bool autoConfigureConnectedAnchor = true;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            RaycastHit[] todos = RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = todos.FirstOrDefault();
            return todos.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var aciertos = new List<RaycastHit>();
            Vector3 d = direction.normalized;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                RaycastHit h;
                if (Cortar(c.bounds, origin, d, out h) && h.distance <= maxDistance)
                {
                    h.collider = c;
                    aciertos.Add(h);
                }
            }
            return aciertos.OrderBy(h => h.distance).ToArray();
        }

        // Slab test against a box; as in the engine, a ray that starts inside the box does not hit it.
        static bool Cortar(Bounds b, Vector3 o, Vector3 d, out RaycastHit h)
        {
            h = default(RaycastHit);
            float cerca = float.NegativeInfinity, lejos = float.PositiveInfinity;
            int eje = -1;
            float[] oo = { o.x, o.y, o.z }, dd = { d.x, d.y, d.z }, lo = { b.min.x, b.min.y, b.min.z }, hi = { b.max.x, b.max.y, b.max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dd[i]) < 1e-9f)
                {
                    if (oo[i] < lo[i] || oo[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - oo[i]) / dd[i], t2 = (hi[i] - oo[i]) / dd[i];
                if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
                if (t1 > cerca) { cerca = t1; eje = i; }
                lejos = Math.Min(lejos, t2);
            }
            if (eje < 0 || cerca > lejos || cerca < 0f) return false;
            float[] n = new float[3];
            n[eje] = dd[eje] > 0f ? -1f : 1f;
            h.distance = cerca;
            h.point = o + d * cerca;
            h.normal = new Vector3(n[0], n[1], n[2]);
            return true;
        }
    }
}

// Stand-in for UnityEngine.Physics (Unity 4 API): ray casts against the enabled sphere and box colliders of
// active objects, and trigger checks once a frame: when a trigger collider starts or stops overlapping
// another, both objects' scripts get OnTriggerEnter / OnTriggerExit with the other collider.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        internal static readonly HashSet<(Collider, Collider)> _overlaps = new HashSet<(Collider, Collider)>();

        public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in ActiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0)
                {
                    continue;
                }
                float d = c.Raycast(ray);
                if (d >= 0f && d <= distance)
                {
                    RaycastHit hit = new RaycastHit();
                    hit.collider = c;
                    hit.distance = d;
                    hit.point = ray.origin + ray.direction * d;
                    hits.Add(hit);
                }
            }
            return hits.ToArray();
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layermask)
        {
            return RaycastAll(new Ray(origin, direction), distance, layermask);
        }

        private static List<Collider> ActiveColliders()
        {
            List<Collider> colliders = new List<Collider>();
            foreach (GameObject go in PlayerLoop.SceneObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go._components)
                {
                    Collider collider = c as Collider;
                    if (collider != null && collider.enabled && !collider._destroyed)
                    {
                        colliders.Add(collider);
                    }
                }
            }
            return colliders;
        }

        internal static void CheckTriggers()
        {
            List<Collider> colliders = ActiveColliders();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i];
                    Collider b = colliders[j];
                    // Unity sends trigger messages only when at least one of the two objects has a
                    // Rigidbody, but this stub needs none.
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && Overlap(a, b))
                    {
                        now.Add((a, b));
                    }
                }
            }
            // Unity also sends OnTriggerStay each frame while a pair overlaps, but this stub sends
            // only Enter and Exit.
            foreach ((Collider a, Collider b) in now)
            {
                if (!_overlaps.Contains((a, b)))
                {
                    Notify(a, b, "OnTriggerEnter");
                }
            }
            foreach ((Collider a, Collider b) in _overlaps)
            {
                // A collider disabled or destroyed leaves without a message, as in Unity.
                if (!now.Contains((a, b)) && colliders.Contains(a) && colliders.Contains(b))
                {
                    Notify(a, b, "OnTriggerExit");
                }
            }
            _overlaps.Clear();
            _overlaps.UnionWith(now);
        }

        private static bool Overlap(Collider a, Collider b)
        {
            if (!a.bounds.Intersects(b.bounds))
            {
                return false;
            }
            SphereCollider sphere = a as SphereCollider ?? b as SphereCollider;
            if (sphere == null)
            {
                // For two non-sphere colliders, overlapping axis-aligned bounds count as touching,
                // so rotated boxes can trigger while apart. Unity tests the oriented shapes.
                return true;
            }
            Collider other = sphere == a ? b : a;
            Vector3 nearest = other.ClosestPoint(sphere.WorldCenter);
            return (nearest - sphere.WorldCenter).sqrMagnitude <= sphere.WorldRadius * sphere.WorldRadius;
        }

        private static void Notify(Collider a, Collider b, string message)
        {
            Send(a.gameObject, message, b);
            Send(b.gameObject, message, a);
        }

        private static void Send(GameObject go, string message, Collider other)
        {
            foreach (Component c in go._components.ToArray())
            {
                if (c is MonoBehaviour && !c._destroyed)
                {
                    Messages.Call(c, message, other);
                }
            }
        }
    }
}

// Stand-in for UnityEngine.SphereCollider (Unity 4 API): a sphere around `center`, scaled with its transform.
using System;

namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        internal Vector3 WorldCenter
        {
            get { return transform.TransformPoint(center); }
        }

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Mathf.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        public override Bounds bounds
        {
            get { return new Bounds(WorldCenter, Vector3.one * (2f * WorldRadius)); }
        }

        internal override float Raycast(Ray ray)
        {
            Vector3 toCenter = WorldCenter - ray.origin;
            float r = WorldRadius;
            float along = Vector3.Dot(toCenter, ray.direction);
            float squaredMiss = toCenter.sqrMagnitude - along * along;
            if (squaredMiss > r * r)
            {
                return -1f;
            }
            float half = Mathf.Sqrt(r * r - squaredMiss);
            float near = along - half;
            // An origin inside the sphere gives distance 0 here, unlike Unity, whose raycasts do
            // not hit a collider they start inside.
            return near >= 0f ? near : (along + half >= 0f ? 0f : -1f);
        }

        internal override Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 offset = point - WorldCenter;
            float r = WorldRadius;
            return offset.sqrMagnitude <= r * r ? point : WorldCenter + offset.normalized * r;
        }
    }
}

// Stand-in for UnityEngine.BoxCollider (Unity 4 API): a box of `size` around `center`, in its transform's space.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 half = size * 0.5f;
                Bounds result = new Bounds(m.MultiplyPoint3x4(center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = center + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                    result.Encapsulate(m.MultiplyPoint3x4(corner));
                }
                return result;
            }
        }

        // Slab test in the box's own space, the hit brought back to world space.
        internal override float Raycast(Ray ray)
        {
            Matrix4x4 toLocal = transform.worldToLocalMatrix;
            Vector3 origin = toLocal.MultiplyPoint3x4(ray.origin) - center;
            Vector3 direction = toLocal.MultiplyVector(ray.direction);
            Vector3 half = size * 0.5f;
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = axis == 0 ? origin.x : axis == 1 ? origin.y : origin.z;
                float d = axis == 0 ? direction.x : axis == 1 ? direction.y : direction.z;
                float h = axis == 0 ? half.x : axis == 1 ? half.y : half.z;
                if (Mathf.Abs(d) < 1e-8f)
                {
                    if (o < -h || o > h)
                    {
                        return -1f;
                    }
                    continue;
                }
                float t1 = (-h - o) / d;
                float t2 = (h - o) / d;
                enter = Mathf.Max(enter, Mathf.Min(t1, t2));
                exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            }
            if (exit < enter || exit < 0f)
            {
                return -1f;
            }
            // When the ray starts inside the box, enter is negative and is clamped to 0, so the
            // distance is 0; Unity's ray casts report no hit on a collider they start inside.
            Vector3 localHit = origin + direction * Mathf.Max(enter, 0f) + center;
            return (transform.localToWorldMatrix.MultiplyPoint3x4(localHit) - ray.origin).magnitude;
        }

        internal override Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 local = transform.worldToLocalMatrix.MultiplyPoint3x4(point) - center;
            Vector3 half = size * 0.5f;
            Vector3 clamped = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
            return transform.localToWorldMatrix.MultiplyPoint3x4(clamped + center);
        }
    }
}

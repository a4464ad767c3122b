// Stand-in for UnityEngine.Collider (Unity 4 API): the base of the sphere and box colliders that ray casts
// and trigger checks (Physics) use, in world space.
namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        // The world-space axis-aligned box around the collider.
        public abstract Bounds bounds { get; }

        // The distance along the ray to the collider's surface, or a negative number when it is missed.
        internal abstract float Raycast(Ray ray);

        // The point of this collider nearest to a world point (the point itself when inside).
        internal abstract Vector3 ClosestPoint(Vector3 point);
    }
}

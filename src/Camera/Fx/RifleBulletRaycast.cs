/*
 * Decides whether a shot from start toward aimPosition is blocked by static scenery. Fire casts
 * one ray against the StaticGameplayObject layer, GetClosestHit keeps the nearest hit whose
 * collider has no Hittable, and IsTargetOccluded counts the shot as clear when that point lies
 * within one unit of the aim. When blocked, it searches the hit collider and its parents for an
 * OcclusionFeedback and starts its continuous feedback.
 */
using UnityEngine;

public class RifleBulletRaycast
{
    public struct RifleHitResult
    {
        public Vector3 position;
        public Hittable target;
        public Collider hittedCollider;
    }

    static int _staticGameplayObjectLayer = LayerMask.NameToLayer("StaticGameplayObject");

    public static bool IsTargetOccluded(Vector3 start, Vector3 aimPosition, Hittable target)
    {
        RifleHitResult result = Fire(start, aimPosition, target);
        Vector3 hitPosition = result.position;
        target = result.target;
        // Squared distance below 1 means within one unit: a hit 0.8 units short of the aim gives
        // 0.64 and counts as not occluded.
        if ((aimPosition - hitPosition).sqrMagnitude < 1f)
            return false;

        if (result.hittedCollider == null)
            return true;

        OcclusionFeedback occlusion = GetComponentInParents<OcclusionFeedback>(result.hittedCollider.transform);

        if (occlusion != null)
        {
            occlusion.LaunchFeedbackContinuous();
        }

        return true;
    }

    private static RifleHitResult Fire(Vector3 start, Vector3 aimPosition, Hittable target)
    {
        Vector3 direction = (aimPosition - start);

        // Only this layer is tested, so objects on any other layer never block the ray.
        int mask = 1 << (_staticGameplayObjectLayer);

        RifleHitResult result = new RifleHitResult();

        // The ray length equals the start-to-aim distance, so anything beyond the aim point is
        // ignored.
        RaycastHit[] hitResults = Physics.RaycastAll(start, direction, direction.magnitude, mask);

        if (hitResults.Length > 0)
        {
            RaycastHit nearestHit = GetClosestHit(hitResults, start);
            // When GetClosestHit skipped every hit, the returned hit has no collider and the aim
            // point is used, which IsTargetOccluded then reads as clear.
            result.position = nearestHit.collider != null ? nearestHit.point : aimPosition;
            if (nearestHit.collider != null)
            {
                result.hittedCollider = nearestHit.collider;
                result.target = nearestHit.collider.GetComponent<Hittable>();
            }
        }
        else
        {
            result.position = aimPosition;
            result.target = target;
        }

        return result;
    }

    private static RaycastHit GetClosestHit(RaycastHit[] hitResults, Vector3 startPoint)
    {
        RaycastHit result = new RaycastHit();
        float closestSqrDistanceHit = float.MaxValue;

        for (int i = 0; i < hitResults.Length; i++)
        {
            RaycastHit hit = hitResults[i];

            bool hitHittable = hit.collider != null;
            if (hitHittable)
            {
                Hittable hittable = hit.collider.GetComponent<Hittable>();
                if (hittable != null)
                {
                    // Colliders carrying a Hittable are skipped, so a target standing in the line
                    // of fire never counts as a blocker.
                    hitHittable = false;
                }
            }

            if (hitHittable)
            {
                float sqrDistanceHit = (hit.point - startPoint).sqrMagnitude;

                if (sqrDistanceHit < closestSqrDistanceHit)
                {
                    closestSqrDistanceHit = sqrDistanceHit;
                    result = hit;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Recurses from t up through its parents and returns the first T found, or null once the root
    /// has no T.
    /// </summary>
    static T GetComponentInParents<T>(Transform t) where T : Component
    {
        T ret = t.GetComponent<T>();

        if (ret != null || t.parent == null)
            return ret;
        return GetComponentInParents<T>(t.parent);
    }
}

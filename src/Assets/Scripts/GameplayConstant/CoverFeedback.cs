using UnityEngine;

/// <summary>
/// Occlusion outline that also registers itself with the nearest ShootZone, so that zone can
/// trigger its feedback.
/// </summary>
public class CoverFeedback : OcclusionFeedback
{
    private ShootZone _linkedShootZone = null;

    protected override void ExtraStart()
    {
        _linkedShootZone = FindClosestShootZone(transform.position); // Catch the closest ShootZone 
        if (_linkedShootZone != null)
        {
            _linkedShootZone.RegisterCoverFeedback(this);  // Ask for registration on this ShootZone
        }
    }

    /// <summary>
    /// Distances are compared squared, so the 100000 start value limits the pick to zones within
    /// about 316 units. On a tie the later zone wins, and the result is null when no zone
    /// qualifies.
    /// </summary>
    public static ShootZone FindClosestShootZone(Vector3 position) // Find the closest ShootZone from provided position
    {
        ShootZone shootZone = null;
        var closestDistance = 100000f;
        foreach(ShootZone s in FindSceneObjectsOfType(typeof(ShootZone)))
        {
            var distance = (s.transform.position - position).sqrMagnitude;
            if(distance <= closestDistance)
            {
                closestDistance = distance;
                shootZone = s;
            }
        }
        return shootZone;
    }

    void OnDrawGizmos()  // Debug gizmo to show ShootZone link
    {
        // _originalMesh is cleared on scene exit, which also hides the link line.
        if(_originalMesh == null || _linkedShootZone == null)
        {
            return;
        }
        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(transform.position, _linkedShootZone.transform.position);
    }
}

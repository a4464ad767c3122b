/*
 * Shoot zone that lists itself in the in-game scene's DetourShootZoneList through one static
 * accessor shared by every instance. The last instance destroyed dismisses that accessor, and its
 * empty ExtraStart keeps it from registering with WaveManager as ShootZone does.
 */
using System.Collections.Generic;
using UnityEngine;

public class DetourShootZone : ShootZone
{
    static InGameScene.InGameSceneAccessor _accessor = null;

    void OnDestroy()
    {
        if (_accessor != null)
        {
            DetourShootZoneList.Remove(this);
            // Only the last zone left in the list dismisses the shared accessor.
            if (DetourShootZoneList.Count > 0)
                return;
            _accessor.DismissAccessor();
        }
        _accessor = null;
    }

    public static List<DetourShootZone> DetourShootZoneList
    {
        get
        {
            // Null once the accessor has been dropped, so callers must handle a null list.
            return _accessor == null ? null : _accessor.InGameSceneInstance.DetourShootZoneList;
        }
    }

    protected override void ExtraAwake()
    {
        if (_accessor == null)
            _accessor = InGameScene.GetInGameSceneAccessor();
    
        _accessor.InGameSceneInstance.DetourShootZoneList.Add(this);
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawIcon(transform.position, "DetourShootZone.png", false);
    }

    /// <summary>
    /// Overriding with an empty body stops ShootZone.ExtraStart from registering this zone with
    /// WaveManager.
    /// </summary>
    protected override void ExtraStart()
    {
        // void ShootZone's Start
    }
}

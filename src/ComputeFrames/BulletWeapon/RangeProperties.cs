/*
 * Looks up a distance in StaticGameData.ranges by the enum's integer value and tests distances
 * against it.
 */
using System;
using UnityEngine;

[Serializable]
public class RangeProperties
{
    public RangeData.ERange eRange;

    public float range
    {
        get
        {
            return StaticGameData.ranges[(int)eRange].RangeDistance;
        }

    }

    public bool IsOutOfRange(float distance)
    {
        return distance > range;
    }

    public bool IsOutOfSqrRange(float sqrDistance)
    {
        float r = range;
        // Squared values skip a square root: range 10 makes 101 out of range.
        return sqrDistance > r * r;
    }
}

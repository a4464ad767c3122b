/*
 * Base for components that report the Hittables currently inside an area.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class PowerAreaDetection : MonoBehaviour
{
    public abstract List<Hittable> Detect();
}

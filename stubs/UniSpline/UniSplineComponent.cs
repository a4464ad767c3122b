// Stand-in for UniSpline UniSplineComponent: the MonoBehaviour holding a UniSpline whose control points are this GameObject's children.
using UnityEngine;

public class UniSplineComponent : MonoBehaviour
{
    public UniSpline Spline;

    public UniSplineComponent()
    {
        Spline = new UniSpline(this);
    }
}

// Stand-in for UniSpline UniSpline: a centripetal Catmull-Rom curve through the child transforms of its UniSplineComponent's GameObject, measured by arc length.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class UniSpline : BaseSpline
{
    private const int SamplesPerSegment = 32;

    [SerializeField]
    private UniSplineComponent _owner;

    // The curve as last built: its control points, whether it closes, and the arc length at each sample.
    [NonSerialized]
    private Vector3[] _points;
    [NonSerialized]
    private bool _closed;
    [NonSerialized]
    private float[] _distances;

    public UniSpline(UniSplineComponent owner)
    {
        _owner = owner;
    }

    public override float Length
    {
        get
        {
            Refresh();
            return _distances.Length == 0 ? 0f : _distances[_distances.Length - 1];
        }
    }

    protected override Vector3 PositionAt(float distance)
    {
        Refresh();
        if (_points.Length < 2)
        {
            return _points.Length == 0 ? Vector3.zero : _points[0];
        }
        int segment;
        float t;
        Locate(distance, out segment, out t);
        Vector3 p0, p1, m0, m1;
        Hermite(segment, out p0, out p1, out m0, out m1);
        float t2 = t * t;
        float t3 = t2 * t;
        return p0 * (2f * t3 - 3f * t2 + 1f) + m0 * (t3 - 2f * t2 + t) + p1 * (-2f * t3 + 3f * t2) + m1 * (t3 - t2);
    }

    protected override Vector3 TangentAt(float distance)
    {
        Refresh();
        if (_points.Length < 2)
        {
            return Vector3.zero;
        }
        int segment;
        float t;
        Locate(distance, out segment, out t);
        Vector3 p0, p1, m0, m1;
        Hermite(segment, out p0, out p1, out m0, out m1);
        float t2 = t * t;
        Vector3 derivative = p0 * (6f * t2 - 6f * t) + m0 * (3f * t2 - 4f * t + 1f) + p1 * (-6f * t2 + 6f * t) + m1 * (3f * t2 - 2f * t);
        if (derivative.sqrMagnitude < 1e-12f)
        {
            derivative = p1 - p0;
        }
        return derivative.sqrMagnitude < 1e-12f ? Vector3.zero : derivative.normalized;
    }

    // The control points as they are now: each child of the owner's GameObject that carries no script
    // (a child the prefab stand-in wires for a field is not a point), in child order, relative to the owner's
    // position. The curve is rebuilt when they have moved or the WrapMode has opened or closed it.
    private void Refresh()
    {
        List<Vector3> found = new List<Vector3>();
        if (_owner != null)
        {
            Transform owner = _owner.transform;
            Vector3 origin = owner.position;
            for (int i = 0; i < owner.childCount; i++)
            {
                Transform child = owner.GetChild(i);
                if (child.GetComponent<MonoBehaviour>() == null)
                {
                    found.Add(child.position - origin);
                }
            }
        }
        bool closed = WrapMode == SplineWrapMode.Loop && found.Count > 2;
        if (_points != null && _distances != null && closed == _closed && SamePoints(found))
        {
            return;
        }
        _points = found.ToArray();
        _closed = closed;
        BuildDistances();
    }

    private bool SamePoints(List<Vector3> found)
    {
        if (found.Count != _points.Length)
        {
            return false;
        }
        for (int i = 0; i < found.Count; i++)
        {
            if (found[i].x != _points[i].x || found[i].y != _points[i].y || found[i].z != _points[i].z)
            {
                return false;
            }
        }
        return true;
    }

    private int SegmentCount
    {
        get { return _points.Length < 2 ? 0 : (_closed ? _points.Length : _points.Length - 1); }
    }

    // The arc length from the start at every sample of every segment.
    private void BuildDistances()
    {
        int segments = SegmentCount;
        if (segments == 0)
        {
            _distances = new float[0];
            return;
        }
        _distances = new float[segments * SamplesPerSegment + 1];
        Vector3 previous = _points[0];
        float total = 0f;
        for (int s = 0; s < segments; s++)
        {
            Vector3 p0, p1, m0, m1;
            Hermite(s, out p0, out p1, out m0, out m1);
            for (int k = 1; k <= SamplesPerSegment; k++)
            {
                float t = (float)k / SamplesPerSegment;
                float t2 = t * t;
                float t3 = t2 * t;
                Vector3 point = p0 * (2f * t3 - 3f * t2 + 1f) + m0 * (t3 - 2f * t2 + t) + p1 * (-2f * t3 + 3f * t2) + m1 * (t3 - t2);
                total += (point - previous).magnitude;
                _distances[s * SamplesPerSegment + k] = total;
                previous = point;
            }
        }
    }

    // The segment and its parameter t (0..1) at this arc length.
    private void Locate(float distance, out int segment, out float t)
    {
        int last = _distances.Length - 1;
        float length = _distances[last];
        if (!(distance > 0f) || !(length > 0f))
        {
            segment = 0;
            t = 0f;
            return;
        }
        if (distance >= length)
        {
            segment = SegmentCount - 1;
            t = 1f;
            return;
        }
        int low = 0;
        int high = last;
        while (high - low > 1)
        {
            int middle = (low + high) / 2;
            if (_distances[middle] <= distance)
            {
                low = middle;
            }
            else
            {
                high = middle;
            }
        }
        float span = _distances[high] - _distances[low];
        float sample = low + (span > 0f ? (distance - _distances[low]) / span : 0f);
        segment = Math.Min(low / SamplesPerSegment, SegmentCount - 1);
        t = Mathf.Clamp01((sample - segment * SamplesPerSegment) / SamplesPerSegment);
    }

    private Vector3 Point(int index)
    {
        int count = _points.Length;
        if (_closed)
        {
            return _points[((index % count) + count) % count];
        }
        if (index < 0)
        {
            return _points[0] * 2f - _points[1];
        }
        if (index >= count)
        {
            return _points[count - 1] * 2f - _points[count - 2];
        }
        return _points[index];
    }

    // Segment s from point s to point s + 1 as a cubic Hermite piece: ends p0, p1 and their tangents m0, m1,
    // from centripetal Catmull-Rom knots (no cusps or loops between close points).
    private void Hermite(int s, out Vector3 p0, out Vector3 p1, out Vector3 m0, out Vector3 m1)
    {
        Vector3 before = Point(s - 1);
        p0 = Point(s);
        p1 = Point(s + 1);
        Vector3 after = Point(s + 2);
        float d0 = Mathf.Sqrt((p0 - before).magnitude);
        float d1 = Mathf.Sqrt((p1 - p0).magnitude);
        float d2 = Mathf.Sqrt((after - p1).magnitude);
        if (d1 < 1e-4f)
        {
            d1 = 1f;
        }
        if (d0 < 1e-4f)
        {
            d0 = d1;
        }
        if (d2 < 1e-4f)
        {
            d2 = d1;
        }
        m0 = ((p0 - before) / d0 - (p1 - before) / (d0 + d1) + (p1 - p0) / d1) * d1;
        m1 = ((p1 - p0) / d1 - (after - p0) / (d1 + d2) + (after - p1) / d2) * d1;
    }
}

// Stand-in for UniSpline BaseSpline: a curve walked by distance through iterators (SplineIterator), whose offset past either end follows the WrapMode.
using System;
using UnityEngine;

[Serializable]
public abstract class BaseSpline
{
    public enum SplineWrapMode
    {
        Once,
        Loop,
        PingPong,
        Repeat
    }

    // What an offset past the ends does: Once stops at the end, Loop goes round a closed curve,
    // Repeat starts again from the beginning, PingPong comes back along the curve.
    public SplineWrapMode WrapMode = SplineWrapMode.Once;

    // Set by the game while it draws the path's gizmos; nothing is drawn by the stand-in.
    [NonSerialized]
    public bool DrawingGizmo;

    // The arc length of the curve.
    public abstract float Length { get; }

    // An iterator from the start (offset 0) towards the end.
    public SplineIterator GetIterator()
    {
        return new SplineIterator(this, false);
    }

    // An iterator from the end (offset 0) towards the start.
    public SplineIterator GetReverseIterator()
    {
        return new SplineIterator(this, true);
    }

    // The point at this distance from the start, 0 <= distance <= Length.
    protected abstract Vector3 PositionAt(float distance);

    // The unit direction of the curve, start towards end, at this distance from the start.
    protected abstract Vector3 TangentAt(float distance);

    // The distance from the start that an offset stands for under the WrapMode; backward when the walk
    // then goes towards the start (the way back of a PingPong).
    private float WrapOffset(float offset, float length, out bool backward)
    {
        backward = false;
        if (!(length > 0f))
        {
            return 0f;
        }
        switch (WrapMode)
        {
            case SplineWrapMode.Loop:
            case SplineWrapMode.Repeat:
                if (offset < 0f || offset >= length)
                {
                    offset -= (float)Math.Floor(offset / length) * length;
                }
                return Mathf.Clamp(offset, 0f, length);
            case SplineWrapMode.PingPong:
                double lap = Math.Floor(offset / length);
                float within = Mathf.Clamp(offset - (float)lap * length, 0f, length);
                if (Math.Abs(lap % 2.0) == 1.0)
                {
                    backward = true;
                    return length - within;
                }
                return within;
            default:
                return Mathf.Clamp(offset, 0f, length);
        }
    }

    // Walks a spline by distance: SetOffset places it, GetPosition and GetTangent read the curve there.
    public class SplineIterator
    {
        private readonly BaseSpline _spline;
        private readonly bool _reverse;
        private float _offset;

        public SplineIterator(BaseSpline spline, bool reverse)
        {
            _spline = spline;
            _reverse = reverse;
        }

        // Back to offset 0: the start, or the end for a reverse iterator.
        public void Reset()
        {
            _offset = 0f;
        }

        // The distance walked from the iterator's start; past either end the spline's WrapMode applies.
        public void SetOffset(float offset)
        {
            _offset = offset;
        }

        // The point on the curve, relative to the position of the spline's GameObject.
        public Vector3 GetPosition()
        {
            bool backward;
            return _spline.PositionAt(Distance(out backward));
        }

        // The unit direction the iterator walks at its point.
        public Vector3 GetTangent()
        {
            bool backward;
            Vector3 tangent = _spline.TangentAt(Distance(out backward));
            return backward ? -tangent : tangent;
        }

        private float Distance(out bool backward)
        {
            float length = _spline.Length;
            float distance = _spline.WrapOffset(_offset, length, out backward);
            if (_reverse)
            {
                backward = !backward;
                distance = length - distance;
            }
            return distance;
        }
    }
}

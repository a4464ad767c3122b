// Stand-in for UnityEngine.Bounds (Unity 4 API): an axis-aligned box given by its center and size.
using System.Globalization;

namespace UnityEngine
{
    public struct Bounds
    {
        private Vector3 _center;
        private Vector3 _extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            _center = center;
            _extents = size * 0.5f;
        }

        public Vector3 center
        {
            get { return _center; }
        }

        public Vector3 size
        {
            get { return _extents * 2f; }
        }

        // Grows the box just enough to hold point.
        public void Encapsulate(Vector3 point)
        {
            Vector3 lo = _center - _extents;
            Vector3 hi = _center + _extents;
            lo = new Vector3(Mathf.Min(lo.x, point.x), Mathf.Min(lo.y, point.y), Mathf.Min(lo.z, point.z));
            hi = new Vector3(Mathf.Max(hi.x, point.x), Mathf.Max(hi.y, point.y), Mathf.Max(hi.z, point.z));
            _extents = (hi - lo) * 0.5f;
            _center = lo + _extents;
        }

        // True when the two boxes overlap or touch.
        public bool Intersects(Bounds bounds)
        {
            Vector3 lo = _center - _extents;
            Vector3 hi = _center + _extents;
            Vector3 otherLo = bounds._center - bounds._extents;
            Vector3 otherHi = bounds._center + bounds._extents;
            return lo.x <= otherHi.x && hi.x >= otherLo.x
                && lo.y <= otherHi.y && hi.y >= otherLo.y
                && lo.z <= otherHi.z && hi.z >= otherLo.z;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}", _center, _extents);
        }
    }
}

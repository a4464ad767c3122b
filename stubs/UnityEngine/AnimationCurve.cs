// Stand-in for UnityEngine.AnimationCurve (Unity 4 API): keys sorted by time, evaluated linearly between them.
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] _keys;

        public AnimationCurve()
        {
            _keys = new Keyframe[0];
        }

        // The keys are sorted by time.
        public AnimationCurve(params Keyframe[] keys)
        {
            _keys = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
            Array.Sort(_keys, (a, b) => a.time.CompareTo(b.time));
        }

        // The number of keys.
        public int length
        {
            get { return _keys.Length; }
        }

        public Keyframe this[int index]
        {
            get { return _keys[index]; }
        }

        // The value at time: straight lines between keys, the first or last value outside them, 0 with no key.
        public float Evaluate(float time)
        {
            if (_keys.Length == 0)
            {
                return 0f;
            }
            if (time <= _keys[0].time)
            {
                return _keys[0].value;
            }
            int last = _keys.Length - 1;
            if (time >= _keys[last].time)
            {
                return _keys[last].value;
            }
            int next = 1;
            while (_keys[next].time < time)
            {
                next++;
            }
            Keyframe a = _keys[next - 1];
            Keyframe b = _keys[next];
            float span = b.time - a.time;
            if (span <= 0f)
            {
                return b.value;
            }
            return a.value + (b.value - a.value) * ((time - a.time) / span);
        }
    }
}

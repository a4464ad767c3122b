// Stand-in for UnityEngine.Keyframe (Unity 4 API): one key of an AnimationCurve, a value at a time.
namespace UnityEngine
{
    public struct Keyframe
    {
        private float _time;
        private float _value;

        public Keyframe(float time, float value)
        {
            _time = time;
            _value = value;
        }

        public float time
        {
            get { return _time; }
        }

        public float value
        {
            get { return _value; }
        }
    }
}

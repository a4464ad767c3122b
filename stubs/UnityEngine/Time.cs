// Stand-in for UnityEngine.Time (Unity 4 API): simulated time; each frame lasts a fixed 1/30 s.
namespace UnityEngine
{
    public static class Time
    {
        public const float FrameDuration = 1f / 30f;

        internal static float _time;
        internal static float _realtime;
        internal static int _frameCount;
        /// <summary>
        /// Fixed here; Unity measures each frame's real length.
        /// </summary>
        internal static float _deltaTime = FrameDuration;

        public static float deltaTime
        {
            get { return _deltaTime; }
        }

        public static float time
        {
            get { return _time; }
        }

        public static float realtimeSinceStartup
        {
            get { return _realtime; }
        }

        public static int frameCount
        {
            get { return _frameCount; }
        }
    }
}

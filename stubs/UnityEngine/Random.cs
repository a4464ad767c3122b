// Stand-in for UnityEngine.Random (Unity 4 API): seedable random numbers, backed by System.Random.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly object _lock = new object();
        private static int _seed = System.Environment.TickCount;
        private static System.Random _generator = new System.Random(_seed);

        // Setting the seed restarts the sequence, so a run can be repeated.
        public static int seed
        {
            get
            {
                lock (_lock)
                {
                    return _seed;
                }
            }
            set
            {
                lock (_lock)
                {
                    _seed = value;
                    _generator = new System.Random(value);
                }
            }
        }

        // A number between min and max, both included.
        public static float Range(float min, float max)
        {
            return min + (max - min) * NextUnit();
        }

        // An integer from min included to max excluded; min when max <= min.
        public static int Range(int min, int max)
        {
            if (max <= min)
            {
                return min;
            }
            lock (_lock)
            {
                return _generator.Next(min, max);
            }
        }

        private static float NextUnit()
        {
            lock (_lock)
            {
                // 2^24 + 1 evenly spaced steps, so 1 can come out as well as 0.
                return _generator.Next(16777217) / 16777216f;
            }
        }
    }
}

// Stand-in for UnityEngine.Caching (Unity 4 API): no download cache is kept, so there is nothing to clean.
namespace UnityEngine
{
    public static class Caching
    {
        public static bool CleanCache()
        {
            return true;
        }
    }
}

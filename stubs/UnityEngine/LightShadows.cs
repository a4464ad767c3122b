// Stand-in for UnityEngine.LightShadows (Unity 4 API).
namespace UnityEngine
{
    public enum LightShadows
    {
        None = 0
    }
}

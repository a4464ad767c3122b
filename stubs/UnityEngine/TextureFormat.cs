// Stand-in for UnityEngine.TextureFormat (Unity 4 API).
namespace UnityEngine
{
    public enum TextureFormat
    {
        ARGB32 = 5
    }
}

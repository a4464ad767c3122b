// Stand-in for UnityEngine.TextAnchor (Unity 4 API).
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        MiddleRight = 5
    }
}

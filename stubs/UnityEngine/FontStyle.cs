// Stand-in for UnityEngine.FontStyle (Unity 4 API).
namespace UnityEngine
{
    public enum FontStyle
    {
        Normal = 0,
        Bold = 1
    }
}

// Stand-in for UnityEngine.SendMessageOptions (Unity 4 API).
namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }
}

// Stand-in for UnityEngine.BlendWeights (Unity 4 API).
namespace UnityEngine
{
    public enum BlendWeights
    {
        OneBone = 1,
        TwoBones = 2
    }
}

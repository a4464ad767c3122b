// Stand-in for UnityEngine.TreeInstance (Unity 4 API): a tree placed on a terrain; the game only counts them, so it carries nothing.
namespace UnityEngine
{
    public struct TreeInstance
    {
    }
}

// Stand-in for UnityEngine.WaitForEndOfFrame (Unity 4 API): a coroutine resumes at the end of this frame.
namespace UnityEngine
{
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}

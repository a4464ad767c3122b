// Stand-in for UnityEngine.YieldInstruction (Unity 4 API): what a coroutine may yield to wait.
namespace UnityEngine
{
    public class YieldInstruction
    {
    }
}

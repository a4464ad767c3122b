// Stand-in for UnityEngine.WaitForSeconds (Unity 4 API): a coroutine waits this long in game time.
namespace UnityEngine
{
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }
}

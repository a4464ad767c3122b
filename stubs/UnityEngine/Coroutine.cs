// Stand-in for UnityEngine.Coroutine (Unity 4 API): a running coroutine; yielding it waits for its end.
using System.Collections;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _routine;
        internal string _methodName;
        internal bool _done;
        internal object _waitingOn;
        internal float _resumeTime;
        internal int _steppedOnFrame;

        internal Coroutine()
        {
        }
    }
}

// Stand-in for UnityEngine.AsyncOperation (Unity 4 API): a level load done by the frame loop at the next frame.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal bool _isDone;

        public bool isDone
        {
            get { return _isDone; }
        }

        public float progress
        {
            get { return _isDone ? 1f : 0f; }
        }
    }
}

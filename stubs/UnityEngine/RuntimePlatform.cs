// Stand-in for UnityEngine.RuntimePlatform (Unity 4 API): the values the game tests.
namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsEditor = 7,
        Android = 11
    }
}

// Stand-in for UnityEngine.KeyCode (Unity 4 API): Escape is Android's back key.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }
}

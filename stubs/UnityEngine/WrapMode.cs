// Stand-in for UnityEngine.WrapMode (Unity 4 API): what a clip does at its end; Default reads the mode set higher up (Once here).
namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2
    }
}

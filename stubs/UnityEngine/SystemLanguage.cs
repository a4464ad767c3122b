// Stand-in for UnityEngine.SystemLanguage (Unity 4 API): the languages the game handles.
namespace UnityEngine
{
    public enum SystemLanguage
    {
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Portuguese = 28,
        Russian = 30,
        Spanish = 34
    }
}

// Stand-in for UnityEngine.ScriptableObject (Unity 4 API): a data asset; Resources.Load reads one from a
// .json file (see Resources).
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}

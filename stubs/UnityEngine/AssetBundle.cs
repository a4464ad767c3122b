// Stand-in for UnityEngine.AssetBundle (Unity 4 API): a bundle read from a file:// address; the game only
// keeps it.
namespace UnityEngine
{
    public class AssetBundle : Object
    {
    }
}

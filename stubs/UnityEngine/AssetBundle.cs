// Stand-in for UnityEngine.AssetBundle (Unity 4 API): a bundle read from a file:// address; the game only
// keeps it. As in Unity, a bundle of the same file cannot be loaded again until the loaded one is unloaded.
namespace UnityEngine
{
    public class AssetBundle : Object
    {
        internal static bool IsLoaded(string name)
        {
            foreach (Object o in _allObjects)
            {
                if (o is AssetBundle && !o._destroyed && o.name == name)
                {
                    return true;
                }
            }
            return false;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            _destroyed = true;
            _allObjects.Remove(this);
        }
    }
}

// Stand-in for UnityEngine.TerrainData (Unity 4 API): a flat terrain's size (2000 x 600 x 2000 until set, the size of a terrain made in Unity 4's editor) and its trees (none).
namespace UnityEngine
{
    public class TerrainData : Object
    {
        public Vector3 size = new Vector3(2000f, 600f, 2000f);

        private TreeInstance[] _treeInstances = new TreeInstance[0];

        internal TerrainData()
        {
        }

        public TreeInstance[] treeInstances
        {
            get { return _treeInstances; }
        }
    }
}

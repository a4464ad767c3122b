// Stand-in for UnityEngine.Terrain (Unity 4 API): a flat terrain at its object's height, drawn by nobody; it keeps its detail settings and a placeholder TerrainData.
namespace UnityEngine
{
    public class Terrain : MonoBehaviour
    {
        public float heightmapPixelError = 5f;
        public float basemapDistance = 1000f;

        private TerrainData _terrainData;

        // The first enabled Terrain of an active object in the scene.
        public static Terrain activeTerrain
        {
            get
            {
                foreach (Object o in FindObjectsOfType(typeof(Terrain)))
                {
                    if (((Terrain)o).enabled)
                    {
                        return (Terrain)o;
                    }
                }
                return null;
            }
        }

        public TerrainData terrainData
        {
            get
            {
                if (_terrainData == null)
                {
                    _terrainData = new TerrainData();
                }
                return _terrainData;
            }
        }

        // The height at a world position, in the terrain's own space (as in Unity, callers add the terrain's
        // world y): the terrain is flat, so 0 everywhere.
        public float SampleHeight(Vector3 worldPosition)
        {
            return 0f;
        }
    }
}

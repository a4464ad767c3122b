// Stand-in for UnityEngine.MeshFilter (Unity 4 API): holds the mesh of its object; reading it when there is none creates an empty one, as in Unity.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        private Mesh _mesh;

        public Mesh mesh
        {
            get
            {
                if (_mesh == null)
                {
                    _mesh = new Mesh();
                }
                return _mesh;
            }
            set { _mesh = value; }
        }
    }
}

// Stand-in for UnityEngine.MeshFilter (Unity 4 API): holds the mesh of its object; reading mesh when there is none creates an empty one, as in Unity (sharedMesh stays null).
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
                // Unity copies a shared mesh on the first read of mesh; this returns the shared
                // mesh itself.
                return _mesh;
            }
            set { _mesh = value; }
        }

        public Mesh sharedMesh
        {
            get { return _mesh; }
            set { _mesh = value; }
        }
    }
}

// Stand-in for UnityEngine.Mesh (Unity 4 API): keeps vertices, normals, triangles and uv; like Unity, reading or setting an array copies it.
namespace UnityEngine
{
    public class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private int[] _triangles = new int[0];
        private Vector2[] _uv = new Vector2[0];

        public Mesh()
        {
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])_vertices.Clone(); }
            set { _vertices = (Vector3[])value.Clone(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])_normals.Clone(); }
            set { _normals = (Vector3[])value.Clone(); }
        }

        public int[] triangles
        {
            get { return (int[])_triangles.Clone(); }
            // Unity logs an error and rejects indices beyond the vertex array, but this stub
            // stores any indices unchecked.
            set { _triangles = (int[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])_uv.Clone(); }
            set { _uv = (Vector2[])value.Clone(); }
        }

        /// <summary>
        /// Clear is public in Unity but internal here, so game code cannot call mesh.Clear().
        /// </summary>
        internal void Clear()
        {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _triangles = new int[0];
            _uv = new Vector2[0];
        }
    }
}

// Stand-in for UnityEngine.Graphics (Unity 4 API): drawing without a device; nothing is drawn.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation)
        {
        }

        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
        {
        }
    }
}

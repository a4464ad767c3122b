// Stand-in for UnityEngine.SkinnedMeshRenderer (Unity 4 API): draws nothing; with no mesh asset its current pose is an empty mesh.
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        // Copies the current pose into `mesh`: here, always an empty mesh.
        public void BakeMesh(Mesh mesh)
        {
            mesh.Clear();
        }
    }
}

// Stand-in for UnityEngine.MeshRenderer (Unity 4 API): the renderer of a MeshFilter's mesh; draws nothing.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}

// Stand-in for UnityEngine.RenderTexture (Unity 4 API): a texture a camera would render into; the game only passes it to Camera.targetTexture.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        private RenderTexture()
        {
        }
    }
}

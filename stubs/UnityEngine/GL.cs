// Stand-in for UnityEngine.GL (Unity 4 API): immediate-mode drawing without a device; nothing is drawn.
namespace UnityEngine
{
    public static class GL
    {
        public const int QUADS = 7;

        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }

        public static void LoadOrtho()
        {
        }

        public static void Begin(int mode)
        {
        }

        public static void Vertex3(float x, float y, float z)
        {
        }

        public static void End()
        {
        }
    }
}

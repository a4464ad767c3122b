// Stand-in for UnityEngine.RenderSettings (Unity 4 API): the scene's fog settings, kept (Unity's defaults: no fog, grey, density 0.01).
namespace UnityEngine
{
    public static class RenderSettings
    {
        public static bool fog;
        public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity = 0.01f;
    }
}

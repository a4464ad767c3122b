// Stand-in for UnityEngine.QualitySettings (Unity 4 API): kept settings, starting as Unity 4's "Simple" quality level has them.
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static int masterTextureLimit;
        public static bool softVegetation;
        public static BlendWeights blendWeights = BlendWeights.TwoBones;
    }
}

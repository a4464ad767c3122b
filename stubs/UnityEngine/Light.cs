// Stand-in for UnityEngine.Light (Unity 4 API): lights nothing; keeps its shadow mode and culling mask (every layer until set).
namespace UnityEngine
{
    public class Light : Behaviour
    {
        public LightShadows shadows = LightShadows.None;
        public int cullingMask = -1;
    }
}

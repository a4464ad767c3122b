// Stand-in for UnityEngine.SystemInfo (Unity 4 API): fixed values describing this stand-in player as a mid-range mobile device.
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceModel
        {
            get { return "Valbezo stand-in player"; }
        }

        public static string graphicsDeviceName
        {
            get { return "Valbezo stand-in GPU"; }
        }

        // Shader model 3.0, as an OpenGL ES 2.0 device reports it.
        public static int graphicsShaderLevel
        {
            get { return 30; }
        }

        // Megapixels per second.
        public static int graphicsPixelFillrate
        {
            get { return 1600; }
        }

        // Megabytes.
        public static int graphicsMemorySize
        {
            get { return 256; }
        }

        public static int processorCount
        {
            get { return 4; }
        }
    }
}

// Stand-in for UnityEngine.Screen (Unity 4 API): the device's screen, 1280 x 800 pixels at 213 dpi
// until SetResolution changes it.
namespace UnityEngine
{
    public static class Screen
    {
        private static int _width = 1280;
        private static int _height = 800;

        public static int width
        {
            get { return _width; }
        }

        public static int height
        {
            get { return _height; }
        }

        public static float dpi
        {
            get { return 213f; }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            _width = width;
            _height = height;
        }
    }
}

// Stand-in for UnityEngine.Texture (Unity 4 API): an image's size; no pixels reach a device.
namespace UnityEngine
{
    public class Texture : Object
    {
        internal int _width;
        internal int _height;

        internal Texture()
        {
        }

        public int width
        {
            get { return _width; }
        }

        public int height
        {
            get { return _height; }
        }
    }
}

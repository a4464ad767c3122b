// Stand-in for UnityEngine.Texture2D (Unity 4 API): keeps the pixels set on it; Apply uploads nothing.
namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private Color[] _pixels = new Color[0];

        private Texture2D()
        {
        }

        /// <summary>
        /// Unlike Unity, format and mipmap are ignored.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            _width = width;
            _height = height;
            _pixels = new Color[width * height];
        }

        // A pixel outside the texture is ignored.
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && x < _width && y >= 0 && y < _height)
            {
                _pixels[y * _width + x] = color;
            }
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }
    }
}

// Stand-in for UnityEngine.Material (Unity 4 API): keeps the colours, numbers and textures set on it (copied by new Material(other) and Instantiate); one pass, drawn by nobody.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private List<KeyValuePair<string, Color>> _colors = new List<KeyValuePair<string, Color>>();
        private List<KeyValuePair<string, float>> _floats = new List<KeyValuePair<string, float>>();
        private List<KeyValuePair<string, Texture>> _textures = new List<KeyValuePair<string, Texture>>();

        // A blank material, for the renderers and projectors that have none.
        internal Material()
        {
        }

        // The shader source is not compiled: the material keeps only what is set on it.
        public Material(string contents)
        {
        }

        public Material(Material source)
        {
            name = source.name;
            _colors = new List<KeyValuePair<string, Color>>(source._colors);
            _floats = new List<KeyValuePair<string, float>>(source._floats);
            _textures = new List<KeyValuePair<string, Texture>>(source._textures);
        }

        // The "_Color" property; white until set.
        public Color color
        {
            get
            {
                foreach (KeyValuePair<string, Color> pair in _colors)
                {
                    if (pair.Key == "_Color")
                    {
                        return pair.Value;
                    }
                }
                return Color.white;
            }
            set { SetColor("_Color", value); }
        }

        public int passCount
        {
            get { return 1; }
        }

        public bool SetPass(int pass)
        {
            return true;
        }

        public void SetColor(string propertyName, Color color)
        {
            Put(_colors, propertyName, color);
        }

        public void SetFloat(string propertyName, float value)
        {
            Put(_floats, propertyName, value);
        }

        public void SetTexture(string propertyName, Texture texture)
        {
            Put(_textures, propertyName, texture);
        }

        private static void Put<T>(List<KeyValuePair<string, T>> properties, string propertyName, T value)
        {
            for (int i = 0; i < properties.Count; i++)
            {
                if (properties[i].Key == propertyName)
                {
                    properties[i] = new KeyValuePair<string, T>(propertyName, value);
                    return;
                }
            }
            properties.Add(new KeyValuePair<string, T>(propertyName, value));
        }
    }
}

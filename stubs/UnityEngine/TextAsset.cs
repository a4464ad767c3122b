// Stand-in for UnityEngine.TextAsset (Unity 4 API): a text file loaded with Resources.Load.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal string _text = "";

        public string text
        {
            get { return _text; }
        }

        public override string ToString()
        {
            return _text;
        }
    }
}

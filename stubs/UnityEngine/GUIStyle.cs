// Stand-in for UnityEngine.GUIStyle (Unity 4 API): text style settings, kept, never drawn.
using System;

namespace UnityEngine
{
    [Serializable]
    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public int fontSize;
        public TextAnchor alignment;
        public FontStyle fontStyle;
    }
}

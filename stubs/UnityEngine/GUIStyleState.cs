// Stand-in for UnityEngine.GUIStyleState (Unity 4 API): a style's text colour, kept, never drawn.
using System;

namespace UnityEngine
{
    [Serializable]
    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }
}

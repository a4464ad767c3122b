// Stand-in for UnityEngine.GUI (Unity 4 API): immediate-mode GUI without a renderer. Nothing is drawn;
// GUI.Button answers true once, in the OnGUI that follows the host's `gui TEXT` command, for the button
// showing that text.
namespace UnityEngine
{
    public static class GUI
    {
        internal static string _pendingClick;

        public static Color color = Color.white;
        public static Color backgroundColor = Color.white;
        public static Color contentColor = Color.white;

        public static bool Button(Rect position, string text)
        {
            if (_pendingClick != null && _pendingClick == text)
            {
                _pendingClick = null;
                return true;
            }
            return false;
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
        }

        public static void Box(Rect position, string text)
        {
        }

        public static void DrawTexture(Rect position, Texture image)
        {
        }
    }
}

// Stand-in for UnityEngine.Input (Unity 4 API): mouse buttons 0 to 2 (up to three fingers, one pointer
// position) and keys, fed by the host through PlayerLoop; a press or a key counts as "down" for the one
// frame that follows it.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static Vector3 _mousePosition;
        internal const int ButtonCount = 3;
        internal static readonly bool[] _button = new bool[ButtonCount];
        internal static readonly bool[] _buttonDown = new bool[ButtonCount];
        internal static readonly bool[] _buttonUp = new bool[ButtonCount];
        internal static readonly HashSet<KeyCode> _keysDown = new HashSet<KeyCode>();

        public static Vector3 mousePosition
        {
            get { return _mousePosition; }
        }

        public static bool GetMouseButton(int button)
        {
            return button >= 0 && button < ButtonCount && _button[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button >= 0 && button < ButtonCount && _buttonDown[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button >= 0 && button < ButtonCount && _buttonUp[button];
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return _keysDown.Contains(key);
        }

        // The device has no joystick nor keyboard axes.
        public static float GetAxis(string axisName)
        {
            // Any name gives 0 here. Unity throws an ArgumentException for an axis that is not set
            // up.
            return 0f;
        }

        internal static void EndFrame()
        {
            System.Array.Clear(_buttonDown, 0, ButtonCount);
            System.Array.Clear(_buttonUp, 0, ButtonCount);
            _keysDown.Clear();
        }

        internal static void Reset()
        {
            EndFrame();
            System.Array.Clear(_button, 0, ButtonCount);
            _mousePosition = Vector3.zero;
        }
    }
}

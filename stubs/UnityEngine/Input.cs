// Stand-in for UnityEngine.Input (Unity 4 API): mouse (one-finger touch) and keys, fed by the host
// through PlayerLoop; a press or a key counts as "down" for the one frame that follows it.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static Vector3 _mousePosition;
        internal static bool _button;
        internal static bool _buttonDown;
        internal static bool _buttonUp;
        internal static readonly HashSet<KeyCode> _keysDown = new HashSet<KeyCode>();

        public static Vector3 mousePosition
        {
            get { return _mousePosition; }
        }

        public static bool GetMouseButton(int button)
        {
            return button == 0 && _button;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && _buttonDown;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && _buttonUp;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return _keysDown.Contains(key);
        }

        // The device has no joystick nor keyboard axes.
        public static float GetAxis(string axisName)
        {
            return 0f;
        }

        internal static void EndFrame()
        {
            _buttonDown = false;
            _buttonUp = false;
            _keysDown.Clear();
        }

        internal static void Reset()
        {
            EndFrame();
            _button = false;
            _mousePosition = Vector3.zero;
        }
    }
}

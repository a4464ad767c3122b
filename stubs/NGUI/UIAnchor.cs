// Stand-in for NGUI 2.x UIAnchor (modified by the studio where noted): sticks its object to a side of the screen; keeps the side and the studio's CameraRef.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
    public enum Side
    {
        BottomLeft,
        Left,
        TopLeft,
        Top,
        TopRight,
        Right,
        BottomRight,
        Bottom,
        Center
    }

    public Side side = Side.Center;

    // Typed Object so that the prefab stand-in does not give it a placeholder child carrying a Camera
    // (which would count among Camera.allCameras).
    [SerializeField]
    private Object _cameraRef;

    // Studio addition: the camera the anchor is placed for, kept.
    public Camera CameraRef
    {
        get { return _cameraRef as Camera; }
        set { _cameraRef = value; }
    }
}

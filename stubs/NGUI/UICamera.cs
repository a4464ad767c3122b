// Stand-in for NGUI 2.x UICamera (modified by the studio where noted): marks the camera that sees the UI; taps reach widgets through the host's `click`, so it reads no input itself.
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour
{
    // Studio addition: while true, the UI takes no tap (the host checks it before a `click`), kept.
    public static bool DisableAllInputs;

    // The Camera of the first enabled UICamera on an active object.
    public static Camera mainCamera
    {
        get
        {
            foreach (Object o in FindObjectsOfType(typeof(UICamera)))
            {
                UICamera uiCamera = (UICamera)o;
                Camera camera = uiCamera.GetComponent<Camera>();
                if (uiCamera.enabled && camera != null)
                {
                    return camera;
                }
            }
            return null;
        }
    }
}

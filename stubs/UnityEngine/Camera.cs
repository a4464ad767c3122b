// Stand-in for UnityEngine.Camera (Unity 4 API): a perspective camera (60 degree vertical field of view)
// over its viewport `rect`; it renders nothing, but turns screen points into rays for Physics.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private const float FieldOfView = 60f;

        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture;

        public static Camera main
        {
            get
            {
                Camera[] cameras = allCameras;
                return cameras.Length > 0 ? cameras[0] : null;
            }
        }

        // The enabled cameras of active objects.
        public static Camera[] allCameras
        {
            get
            {
                List<Camera> cameras = new List<Camera>();
                foreach (Object o in FindObjectsOfType(typeof(Camera)))
                {
                    if (((Camera)o).enabled)
                    {
                        cameras.Add((Camera)o);
                    }
                }
                return cameras.ToArray();
            }
        }

        // The viewport on the screen: `rect` clipped to the screen, as the camera renders it.
        private Rect Viewport
        {
            get
            {
                float xMin = Mathf.Clamp01(rect.x);
                float yMin = Mathf.Clamp01(rect.y);
                return new Rect(xMin, yMin, Mathf.Clamp01(rect.x + rect.width) - xMin, Mathf.Clamp01(rect.y + rect.height) - yMin);
            }
        }

        public float aspect
        {
            get { return (Screen.width * Viewport.width) / (Screen.height * Viewport.height); }
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Rect viewport = Viewport;
            float x = (position.x - viewport.x * Screen.width) / (viewport.width * Screen.width) * 2f - 1f;
            float y = (position.y - viewport.y * Screen.height) / (viewport.height * Screen.height) * 2f - 1f;
            float tan = Mathf.Tan(FieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 local = new Vector3(x * tan * aspect, y * tan, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }
    }
}

using UnityEngine;

namespace Valbezo
{
    public static class VectorExtensions
    {
        /// <summary>
        /// The x and y of the vector (a screen position without its depth).
        /// </summary>
        public static Vector2 XY(this Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }

        /// <summary>
        /// The x, y and z of the vector, without w.
        /// </summary>
        public static Vector3 XYZ(this Vector4 v)
        {
            return new Vector3(v.x, v.y, v.z);
        }
    }
}

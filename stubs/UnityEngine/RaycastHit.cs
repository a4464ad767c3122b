// Stand-in for UnityEngine.RaycastHit (Unity 4 API): what Physics.RaycastAll found.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }
}

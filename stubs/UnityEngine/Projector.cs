// Stand-in for UnityEngine.Projector (Unity 4 API): projects nothing; keeps its material (a blank one if it has none), orthographic size and aspect ratio.
namespace UnityEngine
{
    public class Projector : Behaviour
    {
        public float orthographicSize = 10f;
        public float aspectRatio = 1f;

        private Material _material;

        public Material material
        {
            get
            {
                if (_material == null)
                {
                    _material = new Material();
                }
                return _material;
            }
            set { _material = value; }
        }
    }
}

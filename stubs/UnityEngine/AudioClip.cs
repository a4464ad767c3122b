// Stand-in for UnityEngine.AudioClip (Unity 4 API): there are no sound assets, so a clip is a blank placeholder one second long.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float _length = 1f;

        private AudioClip()
        {
        }

        public float length
        {
            get { return _length; }
        }
    }
}

// Stand-in for UnityEngine.AnimationClip (Unity 4 API): there are no animation assets, so a clip asked for by name is a blank placeholder one second long at 30 frames per second, shared by every Animation.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        private static readonly Dictionary<string, AnimationClip> _placeholders = new Dictionary<string, AnimationClip>();

        internal float _length = 1f;
        private float _frameRate = 30f;

        private AnimationClip()
        {
        }

        public float frameRate
        {
            get { return _frameRate; }
        }

        internal static AnimationClip Placeholder(string name)
        {
            AnimationClip clip;
            if (!_placeholders.TryGetValue(name, out clip))
            {
                clip = new AnimationClip();
                clip.name = name;
                _placeholders[name] = clip;
            }
            return clip;
        }
    }
}

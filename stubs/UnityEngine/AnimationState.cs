// Stand-in for UnityEngine.AnimationState (Unity 4 API): one clip of an Animation; it plays for its length divided by its speed in game time, then stops and rewinds unless the Animation's wrap mode is Loop.
namespace UnityEngine
{
    public class AnimationState
    {
        private readonly Animation _animation;
        private readonly AnimationClip _clip;
        private PlaybackClock _clock;
        private float _speed = 1f;
        private float _fadeOutEnd = float.PositiveInfinity;

        internal AnimationState(Animation animation, AnimationClip clip)
        {
            _animation = animation;
            _clip = clip;
        }

        public AnimationClip clip
        {
            get { return _clip; }
        }

        public float length
        {
            get { return _clip._length; }
        }

        public float speed
        {
            get { return _speed; }
            set
            {
                _clock.ChangeSpeed(_speed);
                _speed = value;
            }
        }

        public float time
        {
            get
            {
                Refresh();
                return _clock.Position(_speed);
            }
            set { _clock.Set(value); }
        }

        internal bool playing
        {
            get
            {
                Refresh();
                return _clock.running;
            }
        }

        // Plays on from the current time (a playing state is not rewound).
        internal void Play()
        {
            _fadeOutEnd = float.PositiveInfinity;
            _clock.Run(_speed);
        }

        internal void Stop()
        {
            _fadeOutEnd = float.PositiveInfinity;
            _clock.Hold(_speed);
            _clock.Set(0f);
        }

        // A cross-fade towards another clip: this one stops when the fade is over.
        internal void FadeOut(float fadeLength)
        {
            if (playing)
            {
                _fadeOutEnd = Mathf.Min(_fadeOutEnd, Time.time + fadeLength);
            }
        }

        private void Refresh()
        {
            if (!_clock.running)
            {
                return;
            }
            bool ended = _animation.wrapMode != WrapMode.Loop && _clock.Position(_speed) >= length;
            if (ended || Time.time >= _fadeOutEnd)
            {
                Stop();
            }
        }
    }
}

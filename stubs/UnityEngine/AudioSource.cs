// Stand-in for UnityEngine.AudioSource (Unity 4 API): plays nothing; isPlaying is true from Play until its clip's length has passed in game time (forever when looping), or until Stop or Pause.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        public AudioClip clip;
        public bool loop;

        private PlaybackClock _clock;
        private bool _paused;

        public bool isPlaying
        {
            get
            {
                if (!_clock.running || clip == null)
                {
                    return false;
                }
                if (!loop && _clock.Position(1f) >= clip.length)
                {
                    Stop();
                    return false;
                }
                return true;
            }
        }

        // Starts the clip from its beginning, or resumes it where Pause left it.
        public void Play()
        {
            if (!_paused)
            {
                _clock.Set(0f);
            }
            _paused = false;
            _clock.Run(1f);
        }

        public void Stop()
        {
            _clock.Hold(1f);
            _clock.Set(0f);
            _paused = false;
        }

        public void Pause()
        {
            if (isPlaying)
            {
                _clock.Hold(1f);
                _paused = true;
            }
        }
    }
}

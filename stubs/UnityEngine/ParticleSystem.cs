// Stand-in for UnityEngine.ParticleSystem (Unity 4 API): emits nothing; keeps its settings and plays in its own time (game time times playbackSpeed), with child systems following Play, Stop, Pause and IsAlive.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public bool loop = true;
        public float startSpeed = 5f;
        public float startLifetime = 5f;
        public float startSize = 1f;
        public float emissionRate = 10f;

        private float _playbackSpeed = 1f;
        private PlaybackClock _clock;
        private bool _paused;
        private float _stoppedAt = float.PositiveInfinity;

        public float playbackSpeed
        {
            get { return _playbackSpeed; }
            set
            {
                _clock.ChangeSpeed(_playbackSpeed);
                _playbackSpeed = value;
            }
        }

        // Emitting: from Play until Stop or Pause; a system that does not loop emits for startLifetime
        // (standing in for its duration, which the game never sets).
        public bool isPlaying
        {
            get { return _clock.running && _clock.Position(_playbackSpeed) < EmissionEnd; }
        }

        private bool Started
        {
            get { return _clock.running || _paused; }
        }

        private float EmissionEnd
        {
            get { return Mathf.Min(_stoppedAt, loop ? float.PositiveInfinity : startLifetime); }
        }

        // Plays this system and its children; a paused system resumes, a playing one goes on.
        public void Play()
        {
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>(true))
            {
                system.PlaySelf();
            }
        }

        // Stops emitting in this system and its children; the particles out live on for startLifetime.
        public void Stop()
        {
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>(true))
            {
                system.StopSelf();
            }
        }

        public void Pause()
        {
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>(true))
            {
                system.PauseSelf();
            }
        }

        // Whether this system or a child still emits or has particles out.
        public bool IsAlive()
        {
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>(true))
            {
                if (system.Started && system._clock.Position(system._playbackSpeed) < system.EmissionEnd + system.startLifetime)
                {
                    return true;
                }
            }
            return false;
        }

        private void PlaySelf()
        {
            if (_paused)
            {
                _paused = false;
                _clock.Run(_playbackSpeed);
            }
            else if (!isPlaying)
            {
                _stoppedAt = float.PositiveInfinity;
                _clock.Set(0f);
                _clock.Run(_playbackSpeed);
            }
        }

        private void StopSelf()
        {
            if (!Started)
            {
                return;
            }
            _stoppedAt = Mathf.Min(_stoppedAt, _clock.Position(_playbackSpeed));
            _paused = false;
            _clock.Run(_playbackSpeed);
        }

        private void PauseSelf()
        {
            if (_clock.running)
            {
                _clock.Hold(_playbackSpeed);
                _paused = true;
            }
        }
    }
}

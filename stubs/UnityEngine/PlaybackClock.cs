// Part of the engine stand-in (no Unity counterpart): a playback position that advances with game time (Time.time) at a given speed while it runs; clips and particle systems keep one.
namespace UnityEngine
{
    internal struct PlaybackClock
    {
        private float _position;
        private float _since;
        private bool _running;

        internal bool running
        {
            get { return _running; }
        }

        // The position now, had it advanced at `speed` since it was last set.
        internal float Position(float speed)
        {
            return _running ? _position + (Time.time - _since) * speed : _position;
        }

        internal void Set(float position)
        {
            _position = position;
            _since = Time.time;
        }

        // Keeps the position reached at the old speed, before the speed changes.
        internal void ChangeSpeed(float oldSpeed)
        {
            Set(Position(oldSpeed));
        }

        internal void Run(float speed)
        {
            Set(Position(speed));
            _running = true;
        }

        internal void Hold(float speed)
        {
            Set(Position(speed));
            _running = false;
        }
    }
}

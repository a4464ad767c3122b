using UnityEngine;

namespace Assets.Scripts.Tutorial
{
    /// <summary>
    /// Walks the character off its path and back onto it: from where it stands (a spot of a NoStopShootZone) along
    /// a smooth curve that leaves straight towards the path and joins it along the path's direction, at the
    /// character's speed; then CharacterControllerWalking goes on along the path from that point.
    /// </summary>
    public class CharacterControllerWalkingBetweenTwoPaths : AbstractCharacterController
    {
        // Points taken along the curve to measure its length.
        private const int LengthSamples = 16;

        private Vector3 _start;
        private Vector3 _startTangent;
        private Vector3 _destination;
        private Vector3 _destinationTangent;
        private float _length;
        private float _walked;
        private bool _walking;

        private float _pausedAnimationSpeed = 1f;

        /// <summary>
        /// Prepares the walk from the character's position to destination, a point of its path where the path runs
        /// along destinationTangent; distance, the way to go, sets how wide the curve swings.
        /// </summary>
        public void Init(Vector3 destination, Vector3 destinationTangent, float distance)
        {
            _start = transform.position;
            _destination = destination;
            _startTangent = (destination - _start).normalized * distance;
            _destinationTangent = destinationTangent.normalized * distance;
            _length = MeasureLength();
            _walked = 0f;
            _walking = true;
        }

        void OnEnable()
        {
            character.CharacterState = Character.ECharacterState.E_CHARACTER_STATE_WALKING;
            character.Child.animation.CrossFade(character.walkProperties.CurrentAnimationName, 0.2f);
        }

        void Update()
        {
            if (InGameScene.Paused)
            {
                return;
            }

            if (!_walking)
            {
                Debug.LogWarning("[CharacterControllerWalkingBetweenTwoPaths] " + name + " has not been told where to walk: back to its path.");
                character.controller.SetNextController<CharacterControllerWalking>();
                return;
            }

            Vector3 oldPosition = transform.position;
            _walked += character.speedProperties.Speed * Time.deltaTime;
            if (_walked >= _length)
            {
                _walking = false;
                transform.position = _destination;
                Face(_destinationTangent);
                character.controller.SetNextController<CharacterControllerWalking>();
                return;
            }

            Vector3 position = PointAt(_walked / _length);
            Face(position - oldPosition);
            transform.position = position;

            if (Time.deltaTime > 0f)
            {
                ProcessWalkAnimation(oldPosition);
            }
        }

        // The curve at t (0 at the start, 1 at the destination): a cubic Hermite piece between the two ends and
        // their tangents.
        private Vector3 PointAt(float t)
        {
            float t2 = t * t;
            float t3 = t2 * t;
            return _start * (2f * t3 - 3f * t2 + 1f)
                + _startTangent * (t3 - 2f * t2 + t)
                + _destination * (-2f * t3 + 3f * t2)
                + _destinationTangent * (t3 - t2);
        }

        private float MeasureLength()
        {
            float length = 0f;
            Vector3 previous = _start;
            for (int i = 1; i <= LengthSamples; ++i)
            {
                Vector3 point = PointAt((float)i / LengthSamples);
                length += (point - previous).magnitude;
                previous = point;
            }
            return length;
        }

        private void Face(Vector3 direction)
        {
            CharacterControllerWalking.Face(transform, direction);
        }

        public override void SpecificOnPause()
        {
            if (enabled)
            {
                _pausedAnimationSpeed = CharacterControllerWalking.PauseWalkAnimation(character, _pausedAnimationSpeed);
            }
        }

        public override void SpecificOnResume()
        {
            if (enabled)
            {
                CharacterControllerWalking.ResumeWalkAnimation(character, _pausedAnimationSpeed);
            }
        }
    }
}

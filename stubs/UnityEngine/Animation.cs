// Stand-in for UnityEngine.Animation (Unity 4 API): plays clips by name; each name gets a state (and a placeholder clip) on demand, playing in game time as AnimationState says.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        public AnimationClip clip;
        public WrapMode wrapMode = WrapMode.Default;

        // Runtime only: Instantiate leaves it out (readonly), so a clone starts with no state playing.
        private readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();

        public AnimationState this[string name]
        {
            get
            {
                if (name == null)
                {
                    return null;
                }
                AnimationState state;
                if (!_states.TryGetValue(name, out state))
                {
                    AnimationClip stateClip = clip != null && clip.name == name ? clip : AnimationClip.Placeholder(name);
                    state = new AnimationState(this, stateClip);
                    _states[name] = state;
                }
                return state;
            }
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState state in _states.Values)
                {
                    if (state.playing)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        // Plays the default clip; false when there is none.
        public bool Play()
        {
            return clip != null && Play(clip.name);
        }

        // Plays the named clip and stops the others; a clip already playing goes on without rewinding.
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                return false;
            }
            foreach (AnimationState other in _states.Values)
            {
                if (other != state)
                {
                    other.Stop();
                }
            }
            state.Play();
            return true;
        }

        // Plays the named clip; the others stop once fadeLength seconds have passed.
        public void CrossFade(string animation, float fadeLength)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                return;
            }
            foreach (AnimationState other in _states.Values)
            {
                if (other != state)
                {
                    other.FadeOut(fadeLength);
                }
            }
            state.Play();
        }

        public bool IsPlaying(string name)
        {
            AnimationState state;
            return name != null && _states.TryGetValue(name, out state) && state.playing;
        }

        // Stops every clip and rewinds it.
        public void Stop()
        {
            foreach (AnimationState state in _states.Values)
            {
                state.Stop();
            }
        }

        public void Stop(string name)
        {
            AnimationState state;
            if (name != null && _states.TryGetValue(name, out state))
            {
                state.Stop();
            }
        }

        // Sets every clip back to its start; playing ones go on playing.
        public void Rewind()
        {
            foreach (AnimationState state in _states.Values)
            {
                state.time = 0f;
            }
        }
    }
}

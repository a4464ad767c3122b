// Stand-in for NGUI 2.x UITweener (modified by the studio where noted): the base of the tweens; moves a factor from 0 to 1 (or back) in real time, eased, then disables itself and tells its receiver.
using UnityEngine;

public abstract class UITweener : IgnoreTimeScale
{
    public enum Method
    {
        Linear,
        EaseIn,
        EaseOut,
        EaseInOut
    }

    public Method method = Method.Linear;
    public float duration = 1f;
    // Seconds of real time between the first update and the start of the movement.
    public float delay;
    // Told callWhenFinished (with this tweener as argument) when the tween reaches its end.
    public GameObject eventReceiver;
    public string callWhenFinished;

    // Studio addition: while false the tween stands still where it is (its time does not count, it neither
    // moves nor finishes); the game clears it to stop a tween without destroying it, and sets it before
    // playing tweens its screens keep still until needed.
    public bool _Updating = true;

    private float _factor;
    private bool _forward = true;
    private bool _started;
    private float _startTime;

    private void Update()
    {
        float delta = UpdateRealTimeDelta();
        if (!_Updating)
        {
            return;
        }
        float now = Time.realtimeSinceStartup;
        if (!_started)
        {
            _started = true;
            _startTime = now + delay;
        }
        if (now < _startTime)
        {
            return;
        }

        float step = duration > 0f ? delta / duration : 1f;
        _factor += _forward ? step : -step;
        bool finished = _forward ? _factor >= 1f : _factor <= 0f;
        _factor = Mathf.Clamp01(_factor);
        Sample(_factor);
        if (finished)
        {
            enabled = false;
            if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
            {
                eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    // Plays the tween towards its end (forward) or back towards its start, from where it is.
    public void Play(bool forward)
    {
        _forward = forward;
        enabled = true;
    }

    // Back to the start of the current direction (and its delay), applied at once.
    public void Reset()
    {
        _started = false;
        _factor = _forward ? 0f : 1f;
        Sample(_factor);
    }

    private void Sample(float factor)
    {
        OnUpdate(Ease(factor));
    }

    private float Ease(float f)
    {
        switch (method)
        {
            case Method.EaseIn:
                return 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - f));
            case Method.EaseOut:
                return Mathf.Sin(0.5f * Mathf.PI * f);
            case Method.EaseInOut:
                return f - Mathf.Sin(2f * Mathf.PI * f) / (2f * Mathf.PI);
            default:
                return f;
        }
    }

    // Applies the eased factor (0 = from, 1 = to) to what the tween drives.
    protected abstract void OnUpdate(float factor);
}

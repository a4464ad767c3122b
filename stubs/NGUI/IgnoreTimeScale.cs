// Stand-in for NGUI 2.x IgnoreTimeScale (modified by the studio where noted): a script that counts real time (Time.realtimeSinceStartup), so it runs on while the game is paused.
using UnityEngine;

public class IgnoreTimeScale : MonoBehaviour
{
    private float _realTimeDelta;
    private float _lastRealTime;

    // The real time between the last two calls to UpdateRealTimeDelta.
    protected float realTimeDelta
    {
        get { return _realTimeDelta; }
    }

    protected virtual void OnEnable()
    {
        _realTimeDelta = 0f;
        _lastRealTime = Time.realtimeSinceStartup;
    }

    // Measures the real time since the last call (or since the script was enabled).
    protected float UpdateRealTimeDelta()
    {
        float now = Time.realtimeSinceStartup;
        _realTimeDelta = Mathf.Max(0f, now - _lastRealTime);
        _lastRealTime = now;
        return _realTimeDelta;
    }
}

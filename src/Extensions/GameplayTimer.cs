/*
 * One-shot timer whose running state comes purely from elapsed time: it is active while _timerTime
 * is below _timerDuration. Update pushes the elapsed time past the duration, and timerEndedEvent
 * fires once on that frame. Init and Stop set the elapsed time to the full duration, which idles
 * the timer, and StartTimer sets it to zero.
 */
using System;

[Serializable]
public class GameplayTimer
{
    public delegate void TimerEndedHandler();
	public event TimerEndedHandler timerEndedEvent;

	[UnityEngine.SerializeField]
	private float _timerDuration = 2.0f;

    public float TimerDuration
    {
		get {return _timerDuration;}
		set {
			_timerDuration = value;
			if ( !inTimer ) 
			{
				_timerTime = value;
			}
		}
    }




    /// <summary>
    /// Starts equal to the default duration, so a fresh timer is idle until StartTimer.
    /// </summary>
    private float _timerTime = 2.0f;

    public float timerTime
    {
		get {return _timerTime;}
		set {
			_timerTime = value;
			// Clamped to [0, duration]; setting it to the full duration ends the timer without
			// raising the event.
			_timerTime = UnityEngine.Mathf.Clamp(_timerTime, 0.0f, _timerDuration);
			
		}
    }



    public float timerRatio
    {
		get {return _timerTime / _timerDuration;}
		set {
			_timerTime = value * _timerDuration;
			_timerTime = UnityEngine.Mathf.Clamp(_timerTime, 0.0f, _timerDuration);
			
		}
    }

    public bool inTimer
    {
		get {return InTimer();}
		private set {}
    }

    /// <summary>
    /// With a duration of 0, StartTimer sets the elapsed time to 0, which is not below 0, so the
    /// timer never runs.
    /// </summary>
    private bool InTimer()
    {
		return _timerTime < _timerDuration;
    }


    // Only starts timer if not already in timer.
    public void StartTimer()
    {
        if (!inTimer)
        {
            _timerTime = 0.0f;
        }
    }
    
    
    
    /// <summary>
    /// Restarts from zero even while running, whereas StartTimer leaves a running timer alone.
    /// </summary>
    public void ResetTimer()
    {
        _timerTime = 0.0f;
    }

    public void Update()
    {
        if (inTimer)
        {
            _timerTime += UnityEngine.Time.deltaTime;
            
            // True only on the frame that crosses the duration; e.g. a duration of 2, with 1.99
            // elapsed plus a 0.02 frame, gives 2.01 and ends the timer. The elapsed time stays
            // past the duration and is not clamped.
            if (!inTimer)
            {
                TimerEndedEvent();
            }
        }
    }

    private void TimerEndedEvent()
    {
        if (timerEndedEvent != null)
            timerEndedEvent();
    }

    public void Init()
    {
        _timerTime = TimerDuration;
    }

    public void Stop()
    {
        _timerTime = TimerDuration;
    }
}

/*
 * Repeating timer: once started, each Update adds frame time and raises timerEndedEvent every time
 * the elapsed time reaches the duration, carrying the overshoot into the next cycle. It runs only
 * while StartTimer has set _timerOn and Stop has not cleared it, and its owner must call Update
 * every frame.
 */
using System;
using UnityEngine;

[Serializable]
public class GameplayLoopTimer
{
	public delegate void TimerEndedHandler();
    public event TimerEndedHandler timerEndedEvent;


	/// <summary>
	/// Alone decides inTimer, so elapsed time does not end this timer.
	/// </summary>
	protected bool _timerOn = false;

	[SerializeField] 
	protected float  _timerDuration = 2.0f;

    /// <summary>
    /// Changing the duration while stopped also sets the elapsed time to it; while running, only
    /// the period changes.
    /// </summary>
    public float TimerDuration
    {
        get { return _timerDuration; }
        set { 
				_timerDuration = value;

				if ( !inTimer )
				{
					_timerTime = value;
				}
			}
    }



	protected float _timerTime = 2.0f;

    public float timerTime
    {
		 get {return _timerTime;}
		 set {
			 		_timerTime = value;
					_timerTime = Mathf.Clamp(_timerTime, 0.0f, _timerDuration);
		 		}
    }


    public float timerRatio
    {
		 // Elapsed fraction of the period; e.g. 0.5 after 1 s of a 2 s duration.
		 get {return _timerTime / _timerDuration;}
		 set {
			 		_timerTime = value * _timerDuration;
					_timerTime = Mathf.Clamp(_timerTime, 0.0f, _timerDuration);
		 		}
    }


	public bool inTimer
    {
		 get {return InTimer();}
		 private set {}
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


    /// <summary>
    /// Zeroes the elapsed time only when not already running, so a repeated call keeps the current
    /// cycle.
    /// </summary>
    public void StartTimer()
    {
        if (!inTimer)
        {
            _timerTime = 0.0f;
        }
		
		_timerOn = true;
	}


    public void Update()
    {
        if (inTimer)
        {
            _timerTime += Time.deltaTime;

            if (_timerTime >= _timerDuration)
            {
                // Subtracting keeps the overshoot: with a duration of 2 and 2.1 elapsed, the next
                // cycle starts at 0.1. A frame longer than two periods still fires once.
                _timerTime -= _timerDuration;
				TimerEndedEvent();
            }
        }
    }


    public void ResetTimer()
    {
        _timerTime = 0.0f;
    }


	/// <summary>
	/// Leaves the elapsed time at zero, whereas Init sets it to the full duration.
	/// </summary>
	public void Stop()
	{
		ResetTimer();
		_timerOn = false;
	}


	private bool InTimer()
    {
		return _timerOn;
    }

}

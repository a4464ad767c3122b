/*
 * Runs a series of child trigger detectors, narrowest box first, one per timer tick, so a
 * cone-shaped area is swept in steps. Hittables found by earlier detectors are passed to later
 * ones as rejected, so each target is reported once per sweep. After the last detector's callback,
 * hasFinishDetectionEvent fires.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ConeDetection : MonoBehaviour
{
	private int _currentDetector = 0;
	private List<Hittable> _rejectedsHittables = new List<Hittable>();
	private List<TriggersAreaDetection> _detectors = new List<TriggersAreaDetection>();
	public delegate void HittableHasBeenHitHandler(TriggersAreaDetection sender, Hittable hitted);
	public event HittableHasBeenHitHandler hittableHasBeenHitEvent;

	public delegate void HasFinishDetectionHandler(ConeDetection sender);
	public event HasFinishDetectionHandler hasFinishDetectionEvent;

	private GameplayLoopTimer _timer = new GameplayLoopTimer();

	public void StartDetection(float detectionInterval)
	{
		_currentDetector = 0;
		_rejectedsHittables.Clear();
		_timer.TimerDuration = detectionInterval;
		// Detect removes this subscription after the last detector, so each StartDetection adds it
		// back.
		_timer.timerEndedEvent += Detect;
		_timer.Stop();
		_timer.StartTimer();
	}

	private void Start()
	{
		foreach (TriggersAreaDetection detector in this.GetComponentsInChildren<TriggersAreaDetection>())
		{
			_detectors.Add(detector);
		}
		_detectors.Sort(delegate(TriggersAreaDetection x, TriggersAreaDetection y)
			{
				// Sorts ascending by box width on x, which needs a BoxCollider on every detector.
				return x.GetComponent<BoxCollider>().size.x < y.GetComponent<BoxCollider>().size.x ? -1 : 1;
			});
	}

	private void Update()
	{
		if (InGameScene.Paused) return;
		_timer.Update();
	}

	private void Detect()
	{
		TriggersAreaDetection detector = _detectors[_currentDetector];
		foreach (Hittable hittable in _rejectedsHittables)
		{
			detector.AddRejected(hittable);
		}
		Vector3 save = detector.transform.localPosition;
		// move the detector far, far away
		detector.transform.localPosition = Vector3.up * 10000;
		// The position is restored before StartTrigger, so detection runs at the detector's own
		// spot.
		detector.transform.localPosition = save;
		detector.StartTrigger(DetectionDone, true);
		_currentDetector++;
		if (_currentDetector >= _detectors.Count)
		{
			_timer.timerEndedEvent -= Detect;
		}
	}

	private void DetectionDone(TriggersAreaDetection sender)
	{
		foreach (Hittable hittable in sender.Detect())
		{
			_rejectedsHittables.Add(hittable);
			if (hittableHasBeenHitEvent != null) hittableHasBeenHitEvent(sender, hittable);
		}
		sender.StopTrigger();

		// _currentDetector was already advanced past the end in Detect, so this is true only for
		// the last detector's callback.
		if (_currentDetector >= _detectors.Count)
		{
			if (hasFinishDetectionEvent != null) hasFinishDetectionEvent(this);
		}
	}
}

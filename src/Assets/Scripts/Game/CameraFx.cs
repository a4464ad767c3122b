/*
 * Camera shake effects return a position offset on each Update call; CameraController sums these
 * offsets every frame and drops each effect once IsFinished is true. AmortizedRandomShake walks
 * around eight unit directions in the XY plane in a fixed order, interpolating between neighbours.
 * It scales the result by a fade-in, a fade-out shaped by an exponent, and an optional fade by the
 * distance between a transform and the camera. Looping shakes keep pushing their end forward until
 * StopFx starts the fade-out.
 */
using UnityEngine;

// Base for all camera effects
public abstract class CameraFx
{
	protected static readonly float sqrt2By2 = Mathf.Sqrt(2.0f) * 0.5f;
	protected static readonly Vector3[] _randomShakeNormalizedPoints = new Vector3[]
	{
		new Vector3(+1.0f, 0.0f, 0.0f),
		new Vector3(-sqrt2By2, +sqrt2By2, 0.0f),
		new Vector3(0.0f, -1.0f, 0.0f),
		new Vector3(+sqrt2By2, +sqrt2By2, 0.0f),
		new Vector3(-1.0f, 0.0f, 0.0f),
		new Vector3(+sqrt2By2, -sqrt2By2, 0.0f),
		new Vector3(0.0f, +1.0f, 0.0f),
		new Vector3(-sqrt2By2, -sqrt2By2, 0.0f)
	};
	
	public abstract bool IsFinished
	{
		get;
	}
	
	public abstract Vector3 Update(float dt);
}

public class AmortizedRandomShake : CameraFx
{
	public AmortizedRandomShake(float scale, float frequency, float duration, float amortizement, float startDuration)
	{
		Init(scale, frequency, duration, amortizement, startDuration, 0.0f, null, false);
	}
	
	public AmortizedRandomShake(float scale, float frequency, float duration, float amortizement, float startDuration, float fadeDistance, Transform t, bool looping)
	{
		Init(scale, frequency, duration, amortizement, startDuration, fadeDistance, t, looping);
	}
	
	public void StopFx()
	{
		_looping = false;
		// The fade-out now runs from the current ratio to _totalRatio, which looping kept one
		// duration ahead, so a stopped shake fades over duration seconds.
		_inverseEndMinusEndStartRatio = 1.0f / (_totalRatio - _currentRatio);
		_startEndRatio = _currentRatio;
	}
	
	public override bool IsFinished
	{
		get
		{
			return (_looping) ? false : _currentRatio >= _totalRatio;
		}
	}
	
	public override Vector3 Update(float dt)
	{
		_currentRatio += dt * _timeRatioFactor;
		
		float amortizementFinalFactor = 1.0f;
		// Example with frequency 8, duration 2, startDuration 0.5 and amortizement 2: ratios
		// advance 1 per second and the fade-in ends at 0.5. At a ratio of 1.25 the fade-out base
		// is 1 - 0.75/1.5 = 0.5, which squares to 0.25.
		if (_looping)
		{
			_totalRatio = _currentRatio + _duration * _timeRatioFactor;
		}
		else
		{
			//Amortizement toward end
			amortizementFinalFactor = Mathf.Pow(Mathf.Clamp(1.0f - (_currentRatio - _startEndRatio) * _inverseEndMinusEndStartRatio, 0.0f, 1.0f), _amortizement);
		}
		
		//Amortizement toward beginning
		float amortizementInitialFactor = Mathf.Clamp(_currentRatio * _inverseEndStartRatio, 0.0f, 1.0f);
		
		//Amortization on distance to camera
		float amortizationOnCameraDistanceFactor = 1.0f;
		if (_t != null)
		{
			float squarredDist = (_t.position - CameraController.Instance.transform.position).sqrMagnitude;
			// The weight is 1 at the transform and falls to 0 at the fade distance. Comparing
			// squared distances avoids a square root.
			amortizationOnCameraDistanceFactor = 1.0f - Mathf.Clamp(squarredDist * _inverseSquarredCameraFadeDistance, 0.0f, 1.0f);
		}
		
		return _scale * amortizementInitialFactor * amortizationOnCameraDistanceFactor * amortizementFinalFactor
			* LinearRandomShake(_currentRatio);
	}
	
	private static Vector3 LinearRandomShake(float totalRatio)
	{
		// One unit of ratio is one full pass over the eight points, and the modulo wraps the index
		// so the path repeats.
		int firstIndex = Mathf.FloorToInt(totalRatio * _randomShakeNormalizedPoints.Length);
		int firstIndexMod = firstIndex % _randomShakeNormalizedPoints.Length;
		
		float ratioToInterpolate = totalRatio * _randomShakeNormalizedPoints.Length - firstIndex;
		int secondIndexMod = (firstIndexMod + 1) % _randomShakeNormalizedPoints.Length;
		return ratioToInterpolate * _randomShakeNormalizedPoints[secondIndexMod] +
				(1.0f - ratioToInterpolate) * _randomShakeNormalizedPoints[firstIndexMod];
	}
	
	private void Init(float scale, float frequency, float duration, float amortizement, float startDuration, float fadeDistance, Transform t, bool looping)
	{
		_inverseSquarredCameraFadeDistance = 1.0f / (fadeDistance * fadeDistance);
		_t = t;
		_looping = looping;
		_scale = scale;
		_amortizement = amortizement;
		// frequency is the number of points visited per second: the ratio grows by frequency/8 per
		// second, and each point spans 1/8 of a ratio.
		_timeRatioFactor = frequency * 0.125f;
		_duration = duration;
		_totalRatio = _timeRatioFactor * duration;
		_inverseEndStartRatio = 1.0f / (_timeRatioFactor * startDuration);
		_startEndRatio = _timeRatioFactor * startDuration;
		_inverseEndMinusEndStartRatio = 1.0f / (_totalRatio - _timeRatioFactor * startDuration);
	}
	
	private float _inverseSquarredCameraFadeDistance;
	private Transform _t; //Fx center
	private bool _looping;
	private float _scale;
	private float _totalRatio;
	private float _startEndRatio;
	private float _timeRatioFactor;
	private float _amortizement;
	private float _inverseEndStartRatio;
	private float _inverseEndMinusEndStartRatio;
	private float _currentRatio;
	private float _duration; //For looping shakes
}

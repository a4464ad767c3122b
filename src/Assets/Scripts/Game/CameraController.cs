/*
 * Drives the in-game camera through three states: free translation fed by Translate calls, a timed
 * smooth move to a target set by MoveTo, and cutscene playback through the attached Animation.
 * LateUpdate uses up the displacement gathered during the frame, keeps the base position inside
 * the battlefield limits with a springy margin, applies the zoom offset along the view direction,
 * and then adds the summed offsets of the active shake effects. MoveTo and PlayCutscene share one
 * pending callback, which fires once when the move or cutscene ends.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CameraController : MonoBehaviour
{
	/// <summary>
	/// E_INPUTS follows Translate calls, E_MOVE_TO interpolates toward _destPos, and E_ANIMATION
	/// waits for the camera animation to stop.
	/// </summary>
	private enum ECameraControlState
	{
		E_INPUTS,
		E_MOVE_TO,
		E_ANIMATION,
	}
	
	/*^^^^^^^^^^BEHAVIOUR MEMBERS^^^^^^^^^*/
	//Bounds representing the battlefield editable from Inspector
	public float leftLimit = 250.0f;
	/// <summary>
	/// Clamping uses rightLimit as the minimum and leftLimit as the maximum on x, and topLimit as
	/// the minimum and botLimit as the maximum on z. The defaults therefore give x in [-250, 250]
	/// and z in [-200, 300].
	/// </summary>
	public float rightLimit = -250.0f;
	public float topLimit = -200.0f;
	public float botLimit = 300.0f;
	
	public float distanceMaxZoom = 10.0f;
	
	//Multiplier for camera travelling speed editable from Inspector
	private float _customMoveToCoefficient = 2.0f;

	public float moveToCoefficient = 2.0f;

	//Private members
	
	private bool _useCustomMoveToCefficient;
	
	private Vector3 _sourcePos = Vector3.zero;
	private Vector3 _destPos = Vector3.zero;
	
	/*
	 * If true, the camera will always stay in the battlefield limits
	 * else, the camera will be able to visit out of bounds areas
	 */
	private bool _clampInLimits = true;
	
	/// <summary>
	/// Position before zoom and shakes. All clamping and moves act on this value, and MoveCamera
	/// derives the real position from it.
	/// </summary>
	private Vector3 _baseCamPos;
	
	private Vector3 _actualCamPos;
	
	private Quaternion _baseCamRotation;
	
	/*for spring clamping in and out of limits
	 */
	private Vector3 _velocity = Vector3.zero;
	private float _smoothTime = 1.0f;
	
	private Vector3 _velocitySpringClamp = Vector3.zero;
	private float _smoothTimeSpringClamp = 0.2f;

	private GameObject mainCamera;
	private float _zoomRatio = 0.0f;
	
	//the distance from the limits where a Spring clamping will occur
	private float _outerMargins = 10.0f;
	
	private Vector3 _accumulatedDisplacement;
	private Vector3 _frameDisplacement;
	
	private ECameraControlState _cameraControlState;
	/// <summary>
	/// Gets a value indicating whether this <see cref="CameraController"/> clamp in limits.
	/// </summary>
	/// <value>
	/// <c>true</c> if clamp in limits; otherwise, <c>false</c>.
	/// </value>
	public bool ClampInLimits {
		get {
			return _clampInLimits;
		}
		set {
			_clampInLimits = value;
		}
	}

	/// <summary>
	/// Holds a single pending callback, so a new MoveTo or PlayCutscene replaces one that has not
	/// fired yet.
	/// </summary>
	private System.Action _targetingCallback;
	
	/// <summary>
	/// True from a Translate call until the next LateUpdate. While it is true, the clamp allows the
	/// camera to overshoot into the margin.
	/// </summary>
	private bool _translating = false;
	
	private float _advancement = 0.0f;

	static private InGameScene.InGameSceneAccessor _accessor = null;
	
	static public CameraController Instance {
		get {
			// Returns null once this camera is destroyed, because OnDestroy drops the accessor.
			return (_accessor == null) ? null : _accessor.InGameSceneInstance.CameraControllerInstance;
		}
	}
	
	void Awake()
	{
		_accessor = InGameScene.GetInGameSceneAccessor();
		_accessor.InGameSceneInstance.CameraControllerInstance = this;
	}

	void OnDestroy()
	{
		_accessor.DismissAccessor();
		_accessor = null;
	}
	
	//Fields initialization
	void Start( )
	{
		Debug.Log("[Camera] Starting ");
		_baseCamPos = transform.position;
		_actualCamPos = transform.position;
		_baseCamRotation = transform.rotation;
	}
	
	//Called at Frame rate, after updates
	void LateUpdate( )
	{
		if (InGameScene.Paused)
			return;

		switch (_cameraControlState)
		{
			case ECameraControlState.E_INPUTS:
			// Smooths this frame's accumulated drag. _velocity carries over between frames, so the
			// motion eases out after input stops.
			Vector3 posDiff = Vector3.SmoothDamp(Vector3.zero, _frameDisplacement, ref _velocity, _smoothTime * 50.0f * Time.deltaTime);
			_baseCamPos += posDiff;
			if (_clampInLimits) _baseCamPos = ClampCameraInLimits(_baseCamPos);
			_frameDisplacement = Vector3.zero;
			_translating = false;
			MoveCamera();
				break;
			case ECameraControlState.E_MOVE_TO:
				// Example: with a coefficient of 2, _advancement reaches 1 after 0.5 s, and
				// SmoothStep eases both the start and the end of the lerp.
				if (_useCustomMoveToCefficient)
					_advancement += Time.deltaTime * _customMoveToCoefficient;
				else
					_advancement += Time.deltaTime * moveToCoefficient;
				
				if (_advancement >= 1.0f)
				{
					// On completion _baseCamPos keeps the previous frame's lerp value. The state
					// switches before the callback runs, so the callback can start another MoveTo
					// or cutscene.
					_useCustomMoveToCefficient = false;
					_cameraControlState = ECameraControlState.E_INPUTS;
					CallCallback();
				}
				else
				{
					_baseCamPos = Vector3.Lerp(_sourcePos, _destPos, Mathf.SmoothStep(0.0f, 1.0f, _advancement));
				}
				MoveCamera();
				break;
			case ECameraControlState.E_ANIMATION:
				// The state stays E_ANIMATION after the clip ends; only StopCutscene or MoveTo
				// leave it. CallCallback clears the callback, so it fires only once.
				if (!animation.isPlaying)
				{
					CallCallback();
				}
				break;
		}
		// In the first two states MoveCamera rewrites the position every frame, so shake offsets
		// do not build up there.
		ApplyCameraFxs(Time.deltaTime);
	}
	
	private void MoveCamera( )
	{
		// Zoom slides the camera along its view axis. Example: a ratio of 0.5 with distanceMaxZoom
		// 10 moves it 5 units forward.
		_actualCamPos = _baseCamPos + transform.forward * _zoomRatio * distanceMaxZoom;
		transform.position = _actualCamPos;
		transform.rotation = _baseCamRotation;
	}
	
	private void CallCallback()
	{
		if (_targetingCallback != null)
		{
			// The field is cleared before the call, so a callback that registers a new callback
			// does not have it wiped.
			Action tmp = _targetingCallback;
			_targetingCallback = null;
			tmp();
		}
	}
	
	public void MoveTo(Vector3 vTarget, float moveToCoefficient, System.Action callback)
	{
		// The base overload must run first because it resets the custom-coefficient flag, which is
		// then set here.
		MoveTo(vTarget, callback);
		_useCustomMoveToCefficient = true;
		_customMoveToCoefficient = moveToCoefficient;
	}

	public void MoveTo(Vector3 vTarget)
	{
		MoveTo(vTarget, null);
	}
	
	public void MoveTo(Vector3 vTarget, System.Action callback)
	{
		_velocity = Vector3.zero;
		_useCustomMoveToCefficient = false;
		_targetingCallback = callback;
		_cameraControlState = ECameraControlState.E_MOVE_TO;
		// k is the distance along forward from the camera's height plane to the target, so
		// _destPos keeps the camera's current height while looking at vTarget. Example: camera y
		// 100, target y 0 and forward.y -0.5 give k = 200, placing the destination 200 units back
		// along the view ray. A negative k falls back to vTarget itself.
		float k = (vTarget.y - _baseCamPos.y) / transform.forward.y;
		k = (k < 0.0f) ? 0.0f : k;
		_advancement = 0.0f;
		_sourcePos = _baseCamPos;
		_destPos = vTarget - transform.forward * k;
		// Destinations get the hard clamp, with no spring margin.
		if (_clampInLimits) _destPos = ReallyClampInLimits(_destPos);
		_frameDisplacement = Vector3.zero;
	}
	
	public void PlayCutscene(string animationName, System.Action callback)
	{
		// An unknown clip name leaves both the state and the callback untouched, so that callback
		// never runs.
		if (animation[animationName] != null)
		{
			_targetingCallback = callback;
			_cameraControlState = ECameraControlState.E_ANIMATION;
			animation.Play(animationName);
		}
	}
	
	public void PlayCutscene(string animationName)
	{
		PlayCutscene(animationName, null);
	}
	
	public void StopCutscene()
	{
		animation.Stop();
		_cameraControlState = ECameraControlState.E_INPUTS;
		// Snaps back to the base position from before the cutscene, then fires the pending
		// callback.
		MoveCamera();
		CallCallback();
	}
	
	public void Zoom(float ratio)
	{
		_zoomRatio = Mathf.Clamp01(ratio);
	}
	
	public void Translate(Vector3 vDisplacement)
	{
		// Ignored during moves and cutscenes. Several calls within one frame add up and are used
		// by the next LateUpdate.
		if (InGameScene.Paused || _cameraControlState != ECameraControlState.E_INPUTS)
			return;
		_translating = true;
		_frameDisplacement += vDisplacement;
	}
	
	private Vector3 ClampCameraInLimits(Vector3 vSource)
	{
		Vector3 ClampedSpringTarget = new Vector3(
			Mathf.Clamp(vSource.x, rightLimit - _outerMargins, leftLimit + _outerMargins),
			vSource.y,
			Mathf.Clamp(vSource.z, topLimit - _outerMargins, botLimit + _outerMargins));
		
		Vector3 ClampedBaseTarget = new Vector3(
			Mathf.Clamp(vSource.x, rightLimit, leftLimit),
			vSource.y,
			Mathf.Clamp(vSource.z, topLimit, botLimit));
		
		// While input is active, the camera may go up to _outerMargins past the limits. After
		// input stops, a position beyond the margin restarts from the margin edge, and one inside
		// the margin springs back toward the true limits. Example: with leftLimit 250, a camera
		// dragged to x 258 and released eases back to 250 with a smoothing time of 0.2.
		if (_translating)
			return ClampedSpringTarget;
		
		if (ClampedSpringTarget != vSource)
		{
			// Drag momentum is cancelled so it does not fight the spring.
			_velocity = Vector3.zero;
			return Vector3.SmoothDamp(ClampedSpringTarget, ClampedBaseTarget, ref _velocitySpringClamp, _smoothTimeSpringClamp);
		}
		else if (ClampedBaseTarget != vSource)
			return Vector3.SmoothDamp(vSource, ClampedBaseTarget, ref _velocitySpringClamp, _smoothTimeSpringClamp);
		return vSource;
	}
	
	private Vector3 ReallyClampInLimits(Vector3 vSource)
	{
		return new Vector3(
			Mathf.Clamp(vSource.x, rightLimit, leftLimit),
			vSource.y,
			Mathf.Clamp(vSource.z, topLimit, botLimit));
	}
	
	public void AddAmortizedRandomShake(float scale, float frequency, float duration, float amortizement, float startDuration)
	{
		AmortizedRandomShake shake = new AmortizedRandomShake(scale, frequency, duration, amortizement, startDuration);
		_activeCameraFxs.Add(shake);
	}
	
	public void AddAmortizedRandomShake(float scale, float frequency, float duration, float amortizement, float startDuration, float cameraDistanceAmortizement, Transform t)
	{
		AmortizedRandomShake shake = new AmortizedRandomShake(scale, frequency, duration, amortizement, startDuration, cameraDistanceAmortizement, t, false);
		_activeCameraFxs.Add(shake);
	}

	/// <summary>
	/// Looping shakes are returned so the caller can end them with StopFx.
	/// </summary>
	public AmortizedRandomShake AddLoopingRandomShake(float scale, float frequency, float duration, float amortizement, float startDuration)
	{
		AmortizedRandomShake shake = new AmortizedRandomShake(scale, frequency, duration, amortizement, startDuration, 0.0f, null, true);
		_activeCameraFxs.Add(shake);
		return shake;
	}
	
	public AmortizedRandomShake AddLoopingRandomShake(float scale, float frequency, float duration, float amortizement, float startDuration, float cameraDistanceAmortizement, Transform t)
	{
		AmortizedRandomShake shake = new AmortizedRandomShake(scale, frequency, duration, amortizement, startDuration, cameraDistanceAmortizement, t, true);
		_activeCameraFxs.Add(shake);
		return shake;
	}
	
	private void ApplyCameraFxs(float dt)
	{
		Vector3 posOffset = Vector3.zero;
		foreach (CameraFx fx in _activeCameraFxs)
		{
			posOffset += fx.Update(dt);
		}
		transform.localPosition += posOffset;
		// Finished effects are removed after this frame's offset is applied. Looping ones stay
		// until they are stopped.
		_activeCameraFxs.RemoveAll(obj => obj.IsFinished);
	}
	
	
	
	//Camera FX
	private List<CameraFx> _activeCameraFxs = new List<CameraFx>();
}

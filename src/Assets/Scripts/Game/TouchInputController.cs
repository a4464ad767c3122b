/*
 * Turns finger drags and the Horizontal and Vertical axes into CameraController.Translate calls
 * each frame, and smooths a toggled zoom. Slide events from InGameInputController add screen-space
 * motion into _diff, which Update scales by the per-axis speeds, sends to the camera and then
 * clears. Inputs are subscribed in Start and unsubscribed when the scene starts exiting.
 */
using UnityEngine;

public class TouchInputController : MonoBehaviour
{
	public float XSpeed = 10.0f;
	public float YSpeed = 10.0f;
	public float ZSpeed = 10.0f;
	public float speedModifierCoefficient = 1.0f;
	
	/// <summary>
	/// Previous cursor position; _diff sums the movement since the last Update.
	/// </summary>
	private Vector2 _last = Vector2.zero;
	private Vector2 _diff = Vector2.zero;
	
	public float XTarget = 4.0f;
	public float YTarget;
	public float ZTarget = -70f;
	
	private CameraController _cameraController;
	
	private bool _slidingFinger;
	
	//For player zoom purposes
	private float _dezoomTarget;
	private bool _zooming;
	private float _localZoomingRatio;
	private float _zoomVelocity;
	
	private bool _listeningInputs;
	
	void Start( )
	{
		InGameScene.StartExitInGameSceneEvent += OnStartExitScene;
		_cameraController = GetComponent<CameraController>();
		EnableCameraInputs(true);
	}
	
	void Update( )
	{
		if (InGameScene.Paused)
			return;
		Vector3 translation = new Vector3();

		if (_slidingFinger)
		{
    		// _diff is previous minus current, so the negation makes the camera translate in the
    		// direction the finger moves. Screen y drives world z.
    		translation.x = -_diff.x * speedModifierCoefficient * XSpeed;
			translation.y = 0.0f;
			translation.z = -_diff.y * speedModifierCoefficient * ZSpeed;
			_cameraController.Translate(translation);
		}
		else
		{
			// Axis input is read only while no drag is active, so a drag takes priority.
			if (_listeningInputs)
			{

				{
					float xAxis = Input.GetAxis("Horizontal");
					float yAxis = Input.GetAxis("Vertical");
					if (xAxis != 0.0f || yAxis != 0.0f)
					{
						translation.x = xAxis * speedModifierCoefficient * XSpeed;
						translation.y = 0.0f;
						translation.z = yAxis * speedModifierCoefficient * ZSpeed;
						_cameraController.Translate(translation);
					}
				}
			}
		}
		_diff = Vector3.zero;
		
		if (_zooming)
			_dezoomTarget = 1.0f;
		else
			_dezoomTarget = 0.0f;
		
		// Eases the zoom ratio toward 0 or 1 with a smoothing time of 0.5 s.
		_localZoomingRatio = Mathf.SmoothDamp(_localZoomingRatio, _dezoomTarget, ref _zoomVelocity, 0.5f);
		_cameraController.Zoom(_localZoomingRatio);
	}
	
	void OnStartExitScene()
	{
		EnableCameraInputs(false);
		InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;
	}
	
	public void ToggleZoom()
	{
		if (InGameScene.Paused)
			return;
		_zooming = !_zooming;
	}
	
	public void GoTo(Vector3 vTarget)
	{
		// Ignored once inputs are disabled, so scene exit stops further moves.
		if (_listeningInputs)
			_cameraController.MoveTo(vTarget);
	}
	
	public void EnableCameraInputs(bool enable)
	{
		InGameInputController inputController = InGameInputController.Instance;
		if (inputController == null)
		{
			Debug.LogError("[TouchInputController] No Input dispatcher!!!");
			return;
		}
		// The _listeningInputs guard keeps handlers from being added twice or removed when they
		// are absent. Cancel ends a slide the same way end does.
		if (enable && !_listeningInputs)
		{
			inputController.cameraEvents.begin += OnSlideBegin;
			inputController.cameraEvents.move += OnSlideMove;
			inputController.cameraEvents.end += OnSlideEnd;
			inputController.cameraEvents.cancel += OnSlideEnd;
			_listeningInputs = true;
		}
		else if (!enable && _listeningInputs)
		{
			inputController.cameraEvents.begin -= OnSlideBegin;
			inputController.cameraEvents.move -= OnSlideMove;
			inputController.cameraEvents.end -= OnSlideEnd;
			inputController.cameraEvents.cancel -= OnSlideEnd;
			_listeningInputs = false;
		}
	}
	
	private bool OnSlideBegin()
	{
		_slidingFinger = true;
		// Starts from the gesture's initial position, and the immediate move call counts any
		// motion made before this event.
		_last = InGameCursor.Instance.CenteredScreenSpacePositionOnBeganGesture;
		OnSlideMove();
		return true;
	}
	
	private void OnSlideMove()
	{
		Vector2 screenSpacePos = InGameCursor.Instance.CenteredScreenSpacePosition;
		_diff += _last - screenSpacePos;
		_last = screenSpacePos;
	}
	
	private void OnSlideEnd()
	{
		_slidingFinger = false;
	}
}

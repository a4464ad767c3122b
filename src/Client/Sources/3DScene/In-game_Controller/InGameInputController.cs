/*
 * Turns InputStateMachine transitions into game actions by raising one of six event groups: weapon
 * tap, camera drag, simple long press, double long press, contextual-power tap and double slide.
 * Start subscribes to the machine's per-update callback and to its state entry and exit events,
 * and OnStartExitScene removes those subscriptions again. _currentInGameState holds at most one
 * running gesture. Entry handlers start a gesture only when that state is NONE, the scene is not
 * paused and the last position was inside the playable rectangle. A started gesture adds a leaving
 * handler on the state that will end it, and that handler removes itself. ResetContext tears down
 * the running gesture on pause, on scene exit or when input leaves the playable rectangle.
 */
using UnityEngine;

public class InGameInputController : MonoBehaviour
{
	/// <summary>
	/// Only non-null in the context of an InGameScene
	/// </summary>
	/// <value>The instance.</value>
	public static InGameInputController Instance
	{ 
		// Returns null once OnDestroy has cleared the accessor, or before Awake has run.
		get { return _accessor == null ? null : _accessor.InGameSceneInstance.InGameInputControllerInstance; } 
	}

	public static Rect PlayableRect
	{
		// Rect.Contains includes xMin and yMin and excludes xMax and yMax. With the default
		// rectangle, only points with a negative coordinate fall outside it.
		get { return _playableRect; }
		set { _playableRect = value; }
	}

	/// <summary>
	/// Restricted playable rectangle, in Screen space. Inputs outside its boundaries won't trigger game actions
	///
	/// N.B. Because the state machine only works on the Y axis, its width doesn't matter yet. But if it ever gets to this point,
	/// just change the initial value here
	/// </summary>
	private static Rect _playableRect = new Rect (0.0f, 0.0f, 1e12f, 1e17f);

	/// <summary>
	/// Static, so all static members reach the controller through this accessor rather than through
	/// a direct reference.
	/// </summary>
	private static InGameScene.InGameSceneAccessor _accessor = null;

	void Awake ()
	{
		// Because of DontDestroyOnLoad, we need an accessor, or the singleton would become null on Destroy:
		_accessor = InGameScene.GetInGameSceneAccessor ();
		// Registers this component on the scene instance so that the Instance property can find
		// it.
		_accessor.InGameSceneInstance.InGameInputControllerInstance = this; 
	}


	void OnDestroy ()
	{
		// Gives the accessor back and clears it, so Instance returns null from here on.
		_accessor.DismissAccessor ();
		_accessor = null;
	}

	void Start ()
	{
		// The camera must be on this same GameObject. InGameCursor raycasts from it for every
		// gesture update.
		InGameCursor.Instance.Init (GetComponent<Camera> ());

		// Pausing runs ResetContext, which ends or cancels any running gesture.
		InGameScene.PauseEvent += ResetContext;
		InGameScene.ResumeEvent += OnResume;
		InGameScene.StartExitInGameSceneEvent += OnStartExitScene;

		InputStateMachine sm = InputStateMachine.Instance;

		// The update callback moves running gestures. beganPositionChanged makes InGameCursor take
		// its began-gesture snapshot.
		sm.updatingStateMachine += OnStateMachineUpdate;
		sm.beganPositionChanged += OnStateMachineBeganPositionReseted;

		// Only entry points are subscribed here. The leaving handlers for each gesture are added
		// while that gesture runs.
		sm[InputStateMachine.EInputState.TAP].leavingState += OnLeaveTap;
		sm[InputStateMachine.EInputState.DRAG].enteringState += OnEnteringDrag;

		sm[InputStateMachine.EInputState.LONG_PRESS_LOADING].enteringState += OnEnteringSimpleLongPressLoading;
		sm[InputStateMachine.EInputState.DOUBLE_LONG_PRESS_LOADING].enteringState += OnEnteringDoubleLongPressLoading;
		sm[InputStateMachine.EInputState.DOUBLE_DRAG].enteringState += OnEnteringDoubleDrag;
	}

	private void OnStateMachineUpdate (Vector2 gesturePosition, InputStateMachine.EInputState eCurrentState)
	{
		// Raycasting and Move calls are skipped when neither the position nor the state changed
		// since the last update.
		bool bHasChangedSinceLastUpdate = (_previousGesturePosition != gesturePosition) || (_previousState != eCurrentState);
		bool bIsPlayable = _playableRect.Contains (gesturePosition);

		if (!bIsPlayable) {
			// Security in case we lost some events from the framework
			ResetContext ();
		}

		if (bHasChangedSinceLastUpdate && bIsPlayable) {
			InGameCursor.Instance.ComputeInGameTarget (gesturePosition);

			// Routes Move to the event group of the running gesture. In NONE and in the
			// camera-less states nothing is moved.
			switch (_currentInGameState) {
				case EInGameState.DRAG_CAMERA:
				cameraEvents.Move ();
				break;

				/* LONG PRESS */
				case EInGameState.LOAD_LONG_PRESS:
				case EInGameState.DRAG_LONG_PRESS:
				weaponSimpleLongPressEvents.Move ();
				break;

				/* DOUBLE LONG PRESS */
				case EInGameState.LOAD_DOUBLE_LONG_PRESS:
				case EInGameState.DOUBLE_DRAG_DOUBLE_LONG_PRESS:
				case EInGameState.SIMPLE_DRAG_DOUBLE_LONG_PRESS:
				weaponDoubleLongPressEvents.Move ();
				break;

				/* DOUBLE SLIDE */
				case EInGameState.DRAG_DOUBLE_SLIDE:
				weaponDoubleSlideEvents.Move ();
				break;
			}
		}

		// Stored even when outside the playable rectangle. ShouldNotBeganProcessGesture checks
		// this stored position, not the one at the moment a state is entered.
		_previousGesturePosition = gesturePosition;
		_previousState = eCurrentState;
	}

	private void OnStateMachineBeganPositionReseted (Vector2 position)
	{
		InGameCursor.Instance.ResetBeganPosition ();
	}

	private void OnStartExitScene ()
	{
		// Scene events are removed first. ResetContext then ends or cancels whatever gesture is
		// running before the state-machine handlers are detached.
		InGameScene.PauseEvent -= ResetContext;
		InGameScene.ResumeEvent -= OnResume;
		InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;

		ResetContext ();

		InputStateMachine sm = InputStateMachine.Instance;

		sm.updatingStateMachine -= OnStateMachineUpdate;
		sm.beganPositionChanged -= OnStateMachineBeganPositionReseted;

		sm[InputStateMachine.EInputState.TAP].leavingState -= OnLeaveTap;
		sm[InputStateMachine.EInputState.DRAG].enteringState -= OnEnteringDrag;

		sm[InputStateMachine.EInputState.LONG_PRESS_LOADING].enteringState -= OnEnteringSimpleLongPressLoading;
		sm[InputStateMachine.EInputState.DOUBLE_LONG_PRESS_LOADING].enteringState -= OnEnteringDoubleLongPressLoading;
		sm[InputStateMachine.EInputState.DOUBLE_DRAG].enteringState -= OnEnteringDoubleDrag;
	}

	private void ResetContext ()
	{
		// Each case removes the leaving handler that the matching entry or leaving handler added,
		// so a later state exit cannot act on a gesture that was already torn down.
		switch (_currentInGameState) {
			case EInGameState.DRAG_CAMERA :
			InputStateMachine.Instance[InputStateMachine.EInputState.DRAG].leavingState -= OnLeavingCameraDrag;
			cameraEvents.Cancel ();
			break;

			case EInGameState.LOAD_LONG_PRESS :
			InputStateMachine.Instance[InputStateMachine.EInputState.LONG_PRESS_LOADING].leavingState -= OnLeavingSimpleLongPressLoading;
			weaponSimpleLongPressEvents.Cancel ();
			break;

			case EInGameState.DRAG_LONG_PRESS :
			InputStateMachine.Instance[InputStateMachine.EInputState.DRAG].leavingState -= OnLeavingSimpleLongPressDrag;
			weaponSimpleLongPressEvents.Cancel ();
			break;

			case EInGameState.LOAD_DOUBLE_LONG_PRESS :
			InputStateMachine.Instance[InputStateMachine.EInputState.DOUBLE_LONG_PRESS_LOADING].leavingState -= OnLeavingDoubleLongPressLoading;
			weaponDoubleLongPressEvents.Cancel ();
			break;

			case EInGameState.DOUBLE_DRAG_DOUBLE_LONG_PRESS :
			InputStateMachine.Instance[InputStateMachine.EInputState.DOUBLE_DRAG].leavingState -= OnLeavingDoubleLongPressDoubleDrag;
			// Don't cancel, let the players' actions finish
			weaponDoubleLongPressEvents.End ();
			break;

			case EInGameState.SIMPLE_DRAG_DOUBLE_LONG_PRESS :
			InputStateMachine.Instance[InputStateMachine.EInputState.DRAG].leavingState -= OnLeavingDoubleLongPressSimpleDrag;
			// Don't cancel, let the players' actions finish
			weaponDoubleLongPressEvents.End ();
			break;

			case EInGameState.DRAG_DOUBLE_SLIDE :
			InputStateMachine.Instance[InputStateMachine.EInputState.DOUBLE_DRAG].leavingState -= OnLeavingDoubleSlideDrag;
			weaponDoubleSlideEvents.Cancel ();
			break;
		}

		// Always set back to NONE, which lets the next gesture start.
		_currentInGameState = EInGameState.NONE;
	}

	private void OnResume ()
	{
		// Nothing
	}


	private bool ShouldNotBeganProcessGesture ()
	{
		// Guards every entry handler. A gesture already running, a paused scene or a last position
		// outside the playable rectangle stops a new gesture from starting.
		return InGameScene.Paused || _currentInGameState != EInGameState.NONE || !_playableRect.Contains (_previousGesturePosition);
	}


	private void OnLeaveTap (InputStateMachine.InputState sender, InputStateMachine.EInputState fromState, InputStateMachine.EInputStateTransition word, InputStateMachine.EInputState toState)
	{
		if (ShouldNotBeganProcessGesture ()) {
			return;
		}

		// Fires only when the tap ends with every finger lifted. Other exits from TAP raise
		// nothing.
		if (toState == InputStateMachine.EInputState.ZERO_FINGER) {

			// Uses the current cursor result, not the began-gesture snapshot, to pick between the
			// two tap groups.
			if (InGameCursor.Instance.IsOnContextualPower) {
				weaponDoubleLongPressTapEvents.Tap ();
			} else {
				weaponTapEvents.Tap ();
			}
		}
	}

	private void OnEnteringDrag (InputStateMachine.InputState sender, InputStateMachine.EInputState fromState, InputStateMachine.EInputStateTransition word, InputStateMachine.EInputState toState)
	{
		if (ShouldNotBeganProcessGesture ()) {
			return;
		}

		// A drag that began on a contextual power goes straight into the double-long-press drag
		// state. It does not call that group's Begin, and its Move and End still go to
		// weaponDoubleLongPressEvents.
		if (InGameCursor.Instance.WasOnContextualPowerOnBeganGesture) {
			InputStateMachine.Instance[InputStateMachine.EInputState.DRAG].leavingState += OnLeavingDoubleLongPressSimpleDrag;
			_currentInGameState = EInGameState.SIMPLE_DRAG_DOUBLE_LONG_PRESS;
		} else if (cameraEvents.Begin ()) {
			InputStateMachine.Instance[InputStateMachine.EInputState.DRAG].leavingState += OnLeavingCameraDrag;
			_currentInGameState = EInGameState.DRAG_CAMERA;
		}
	}

	private void OnLeavingCameraDrag (InputStateMachine.InputState sender, InputStateMachine.EInputState fromState, InputStateMachine.EInputStateTransition word, InputStateMachine.EInputState toState)
	{
		// Removes itself so that this handler runs once per camera drag.
		InputStateMachine.Instance[InputStateMachine.EInputState.DRAG].leavingState -= OnLeavingCameraDrag;
		_currentInGameState = EInGameState.NONE;
		cameraEvents.End ();
	}

	private void OnEnteringSimpleLongPressLoading (InputStateMachine.InputState sender, InputStateMachine.EInputState fromState, InputStateMachine.EInputStateTransition word, InputStateMachine.EInputState toState)
	{
		if (ShouldNotBeganProcessGesture ()) {
			return;
		}

		// The returned float is a loading time in seconds. Any value of zero or less, including -1
		// when there is no subscriber, means no long press starts.
		float fLoadingDuration = weaponSimpleLongPressEvents.Begin ();

		if (fLoadingDuration > 0.0f) {
			// Makes the state machine wait this long before its steady transition. A Begin result
			// of 1.5, for example, makes the loading state need 1.5 seconds of steadiness.
			InputStateMachine.Instance[InputStateMachine.EInputState.LONG_PRESS_LOADING].SteadyDuration = fLoadingDuration;
			InputStateMachine.Instance[InputStateMachine.EInputState.LONG_PRESS_LOADING].leavingState += OnLeavingSimpleLongPressLoading;
			_currentInGameState = EInGameState.LOAD_LONG_PRESS;
		} else {
			_currentInGameState = EInGameState.NONE;
		}

	}

	private void OnLeavingSimpleLongPressLoading (InputStateMachine.InputState sender, InputStateMachine.EInputState fromState, InputStateMachine.EInputStateTransition word, InputStateMachine.EInputState toState)
	{
		InputStateMachine.Instance[InputStateMachine.EInputState.LONG_PRESS_LOADING].leavingState -= OnLeavingSimpleLongPressLoading;

		// FINGER_STEADY means the finger stayed still for the full loading time. The weapon then
		// switches to aiming, and the end of the next DRAG state is watched. Any other exit
		// cancels the press.
		if (word == InputStateMachine.EInputStateTransition.FINGER_STEADY) {
			InputStateMachine.Instance[InputStateMachine.EInputState.DRAG].leavingState += OnLeavingSimpleLongPressDrag;
			_currentInGameState = EInGameState.DRAG_LONG_PRESS;
			weaponSimpleLongPressEvents.FinishLoading ();
		} else {
			_currentInGameState = EInGameState.NONE;
			weaponSimpleLongPressEvents.Cancel ();
		}
	}

	private void OnLeavingSimpleLongPressDrag (InputStateMachine.InputState sender, InputStateMachine.EInputState fromState, InputStateMachine.EInputStateTransition word, InputStateMachine.EInputState toState)
	{
		InputStateMachine.Instance[InputStateMachine.EInputState.DRAG].leavingState -= OnLeavingSimpleLongPressDrag;

		// Ending with a transition other than FINGER_STEADY or FINGER_MOVED fires the action
		// through End. Those two transitions cancel it. The state returns to NONE in both cases.
		if (word != InputStateMachine.EInputStateTransition.FINGER_STEADY && word != InputStateMachine.EInputStateTransition.FINGER_MOVED) {
			_currentInGameState = EInGameState.NONE;
			weaponSimpleLongPressEvents.End ();
		} else {
			_currentInGameState = EInGameState.NONE;
			weaponSimpleLongPressEvents.Cancel ();
		}
	}

	private void OnEnteringDoubleLongPressLoading (InputStateMachine.InputState sender, InputStateMachine.EInputState fromState, InputStateMachine.EInputStateTransition word, InputStateMachine.EInputState toState)
	{
		if (ShouldNotBeganProcessGesture ()) {
			return;
		}

		// Same loading protocol as the simple long press, but for the DOUBLE_LONG_PRESS_LOADING
		// state.
		float fLoadingDuration = weaponDoubleLongPressEvents.Begin ();

		if (fLoadingDuration > 0.0f) {
			InputStateMachine.Instance[InputStateMachine.EInputState.DOUBLE_LONG_PRESS_LOADING].SteadyDuration = fLoadingDuration;
			InputStateMachine.Instance[InputStateMachine.EInputState.DOUBLE_LONG_PRESS_LOADING].leavingState += OnLeavingDoubleLongPressLoading;
			_currentInGameState = EInGameState.LOAD_DOUBLE_LONG_PRESS;
		} else {
			_currentInGameState = EInGameState.NONE;
		}
	}

	private void OnLeavingDoubleLongPressLoading (InputStateMachine.InputState sender, InputStateMachine.EInputState fromState, InputStateMachine.EInputStateTransition word, InputStateMachine.EInputState toState)
	{
		InputStateMachine.Instance[InputStateMachine.EInputState.DOUBLE_LONG_PRESS_LOADING].leavingState -= OnLeavingDoubleLongPressLoading;

		// A completed load hands over to the DOUBLE_DRAG state. If loading is left any other way,
		// the press is cancelled.
		if (word == InputStateMachine.EInputStateTransition.FINGER_STEADY) {
			InputStateMachine.Instance[InputStateMachine.EInputState.DOUBLE_DRAG].leavingState += OnLeavingDoubleLongPressDoubleDrag;
			_currentInGameState = EInGameState.DOUBLE_DRAG_DOUBLE_LONG_PRESS;
			weaponDoubleLongPressEvents.FinishLoading ();
		} else {
			_currentInGameState = EInGameState.NONE;
			weaponDoubleLongPressEvents.Cancel ();
		}
	}

	private void OnLeavingDoubleLongPressDoubleDrag (InputStateMachine.InputState sender, InputStateMachine.EInputState fromState, InputStateMachine.EInputStateTransition word, InputStateMachine.EInputState toState)
	{
		InputStateMachine.Instance[InputStateMachine.EInputState.DOUBLE_DRAG].leavingState -= OnLeavingDoubleLongPressDoubleDrag;

		// Same End-or-Cancel rule as the simple long-press drag.
		if (word != InputStateMachine.EInputStateTransition.FINGER_STEADY && word != InputStateMachine.EInputStateTransition.FINGER_MOVED) {
			_currentInGameState = EInGameState.NONE;
			weaponDoubleLongPressEvents.End ();
		} else {
			_currentInGameState = EInGameState.NONE;
			weaponDoubleLongPressEvents.Cancel ();
		}
	}

	private void OnLeavingDoubleLongPressSimpleDrag (InputStateMachine.InputState sender, InputStateMachine.EInputState fromState, InputStateMachine.EInputStateTransition word, InputStateMachine.EInputState toState)
	{
		InputStateMachine.Instance[InputStateMachine.EInputState.DRAG].leavingState -= OnLeavingDoubleLongPressSimpleDrag;

		// Ends the drag that began on a contextual power, using the same End-or-Cancel rule.
		if (word != InputStateMachine.EInputStateTransition.FINGER_STEADY && word != InputStateMachine.EInputStateTransition.FINGER_MOVED) {
			_currentInGameState = EInGameState.NONE;
			weaponDoubleLongPressEvents.End ();
		} else {
			_currentInGameState = EInGameState.NONE;
			weaponDoubleLongPressEvents.Cancel ();
		}
	}

	private void OnEnteringDoubleDrag (InputStateMachine.InputState sender, InputStateMachine.EInputState fromState, InputStateMachine.EInputStateTransition word, InputStateMachine.EInputState toState)
	{
		if (ShouldNotBeganProcessGesture ()) {
			return;
		}

		// The double slide starts only if a begin subscriber returns true. Its end always calls
		// End, never Cancel.
		if (weaponDoubleSlideEvents.Begin ()) {
			InputStateMachine.Instance[InputStateMachine.EInputState.DOUBLE_DRAG].leavingState += OnLeavingDoubleSlideDrag;
			_currentInGameState = EInGameState.DRAG_DOUBLE_SLIDE;
		}
	}

	private void OnLeavingDoubleSlideDrag (InputStateMachine.InputState sender, InputStateMachine.EInputState fromState, InputStateMachine.EInputStateTransition word, InputStateMachine.EInputState toState)
	{
		InputStateMachine.Instance[InputStateMachine.EInputState.DOUBLE_DRAG].leavingState -= OnLeavingDoubleSlideDrag;
		_currentInGameState = EInGameState.NONE;
		weaponDoubleSlideEvents.End ();
	}

	/// <summary>
	/// Public event groups that gameplay code subscribes to. The controller only raises them.
	/// </summary>
	public InGameInputController.PonctualEvents weaponTapEvents = new InGameInputController.PonctualEvents ();
	public InGameInputController.SlidingEvents cameraEvents = new InGameInputController.SlidingEvents ();

	public InGameInputController.LoadingThenSlidingEvents weaponSimpleLongPressEvents = new InGameInputController.LoadingThenSlidingEvents ();

	public InGameInputController.LoadingThenSlidingEvents weaponDoubleLongPressEvents = new InGameInputController.LoadingThenSlidingEvents ();
	public InGameInputController.PonctualEvents weaponDoubleLongPressTapEvents = new InGameInputController.PonctualEvents ();
	public InGameInputController.SlidingEvents weaponDoubleSlideEvents = new InGameInputController.SlidingEvents ();


	/// <summary>
	/// LOAD_* states last while a press charges. The drag states follow a completed load, or a drag
	/// that began on a contextual power.
	/// </summary>
	private enum EInGameState
	{
		NONE,

		DRAG_CAMERA,

		LOAD_LONG_PRESS,
		DRAG_LONG_PRESS,

		LOAD_DOUBLE_LONG_PRESS,
		DOUBLE_DRAG_DOUBLE_LONG_PRESS,
		SIMPLE_DRAG_DOUBLE_LONG_PRESS,

		DRAG_DOUBLE_SLIDE
	}

	private EInGameState _currentInGameState;

	private Vector2 _previousGesturePosition = Vector2.zero;
	/// <summary>
	/// Starts at the enum's default, so the first update counts as changed only if the position
	/// differs or that state is not the first value.
	/// </summary>
	private InputStateMachine.EInputState _previousState;

	/// <summary>
	/// Each wrapper checks for null because an event with no subscribers is null, and raising it
	/// would throw.
	/// </summary>
	public class PonctualEvents
	{
		public void		Tap ()
		{
			if (tap != null) {
				tap ();
			}
		}

		public event System.Action tap;
	}

	public class SlidingEvents
	{
		public bool		Begin ()
		{
			// With no subscriber the result is false, so nothing starts.
			return (begin != null) ? begin () : false;
		}

		public void		Move ()
		{
			if (move != null) {
				move ();
			}
		}

		public void		End ()
		{
			if (end != null) {
				end ();
			}
		}

		public void		Cancel ()
		{
			if (cancel != null) {
				cancel ();
			}
		}

		public event System.Func<bool> begin;
		public event System.Action move;
		public event System.Action end;
		public event System.Action cancel;
	}

	public class LoadingThenSlidingEvents
	{
		public float	Begin ()
		{
			// With no subscriber it returns -1, which the callers treat as "do not start".
			return (begin != null) ? begin () : -1.0f;
		}

		public void		FinishLoading ()
		{
			if (finishLoading != null) {
				finishLoading ();
			}
		}

		public void		Move ()
		{
			if (move != null) {
				move ();
			}
		}

		public void		End ()
		{
			if (end != null) {
				end ();
			}
		}

		public void		Cancel ()
		{
			if (cancel != null) {
				cancel ();
			}
		}

		/// <summary>
		/// The float returned by begin is the loading duration, which is written as the loading
		/// state's SteadyDuration.
		/// </summary>
		public event System.Func<float> begin;
		public event System.Action finishLoading;
		public event System.Action move;
		public event System.Action end;
		public event System.Action cancel;
	}

}

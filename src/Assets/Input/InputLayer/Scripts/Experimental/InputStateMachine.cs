/*
 * Runs a gesture state machine keyed on how many mouse buttons, treated as fingers, are held. Each
 * frame Update gets press and release words from a low-level recognizer, or else derives a moved
 * or steady word. Transit then looks up the next state in a table indexed by state and word,
 * firing the InputState leaving and entering events. Movement is measured in centimeters from a
 * snapshot retaken whenever the began position resets, and steadiness by a timer that transitions
 * may zero. If the state's finger count then disagrees with the held buttons, GoToState moves to a
 * matching state by the shortest table path.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Valbezo;

public class InputStateMachine : MonoBehaviour, IEnumerable<InputStateMachine.InputState>
{
	#region Fields and Constants
	/// <summary>
	/// Values are listed in the same order as the entries of _states and the rows of _transitions,
	/// because both arrays are indexed by (int)state, so inserting or reordering a value means
	/// reordering both arrays. THREE_FINGERS through TEN_FINGERS must stay consecutive, since
	/// finger counts are computed by offset from THREE_FINGERS.
	/// </summary>
	public enum EInputState { ZERO_FINGER, TAP, WAITING_LONG_PRESS_DETECTION, LONG_PRESS_LOADING, DRAG, DOUBLE_TAP, WAITING_DOUBLE_TAP_DETECTION, WAITING_DOUBLE_LONG_PRESS_DETECTION, DOUBLE_LONG_PRESS_LOADING, DOUBLE_DRAG, THREE_FINGERS, FOUR_FINGERS, FIVE_FINGERS, SIX_FINGERS, SEVEN_FINGERS, EIGHT_FINGERS, NINE_FINGERS,TEN_FINGERS }
	/// <summary>
	/// The first four values index the columns of each _transitions row, in this order.
	/// CORRECTING_FINGER_COUNT has no column, so it must never reach Transit; only ErrorCaseTransit
	/// passes it, and only to the events.
	/// </summary>
	public enum EInputStateTransition { FINGER_ADDED, FINGER_REMOVED, FINGER_MOVED, FINGER_STEADY, CORRECTING_FINGER_COUNT }
	/// <summary>
	/// For leaving events fromState is the sender's own state; for entering events toState is.
	/// </summary>
	public delegate void StateTransitionDelegate(InputState sender, EInputState fromState, EInputStateTransition word, EInputState toState );
	public delegate void StateUpdateDelegate(InputState sender, EInputState inState );

	/// <summary>
	/// Raised near the start of each Update, before any transition, with this frame's pointer
	/// position and the state left by the previous frame.
	/// </summary>
	public event Action<Vector2,EInputState> updatingStateMachine;
	/// <summary>
	/// Raised at most once per frame, when ChangeBeganPosition accepts a new began position.
	/// </summary>
	public event System.Action<Vector2> beganPositionChanged;

	/// <summary>
	/// Fallback used when Screen.dpi reports zero or less; with it one pixel counts as 2.54 / 200 =
	/// 0.0127 cm.
	/// </summary>
	private const float _defaultDpi = 200f;
	private const float _centimetersPerInches = 2.54f;

	/// <summary>
	/// Index into _states and into the rows of _transitions; it starts at the enum default,
	/// ZERO_FINGER.
	/// </summary>
	private EInputState _currentState; 
	private ILowLevelInputRecognizer _lowLevelTransitions;
	/// <summary>
	/// Seconds accumulated from Time.deltaTime since the last reset, compared with the current
	/// state's SteadyDuration to fire FINGER_STEADY.
	/// </summary>
	private float _currentSteadyDuration;
	private Vector2 _beganPosition;
	private Vector2 _currentPosition;
	/// <summary>
	/// Cleared at the top of each Update; once it is set, further began-position changes in the
	/// same frame are ignored.
	/// </summary>
	private bool _beganPositionChangedEventHasAlreadyBeenCalledThisFrame;
	/// <summary>
	/// Converts pixel distances to centimeters, so SteadyMaxDistance thresholds are in centimeters;
	/// Awake sets it to 2.54 / dpi.
	/// </summary>
	private float _centimetersPerDots;
	#endregion

	#region Interface and Classes
	/// <summary>
	/// UpdateUpAndDown returns this frame's press (true) and release (false) words in the order
	/// they must be applied. MovementSinceLastSnapshot is in pixels from the position recorded by
	/// TakeSnapshot.
	/// </summary>
	private interface ILowLevelInputRecognizer
	{
		bool[] UpdateUpAndDown ();
		void TakeSnapshot ();
		float MovementSinceLastSnapshot { get; }
		Vector2 Position { get; }
		int NumberOfFinger { get; }
	}

	/// <summary>
	/// Treats each of the three mouse buttons as a finger, with the cursor position standing for
	/// every finger. A button held when the cursor leaves the screen is reported as released.
	/// </summary>
	private class MouseLowLevelInputRecognizer : ILowLevelInputRecognizer 
	{
		private Vector2 _mousePositionAtSnapshot;
		/// <summary>
		/// Recorded pressed state per button, the source of NumberOfFinger; it can differ from
		/// Input.GetMouseButton while a button held across the screen edge is being ignored.
		/// </summary>
		private bool[] _buttonsPressed;
		/// <summary>
		/// Marks buttons released because the cursor left the screen, so a button still held when
		/// the cursor returns is not reported as a new press.
		/// </summary>
		private bool[] _wasOutOfScreen;
		public MouseLowLevelInputRecognizer()
		{
			_buttonsPressed = new bool[3];
			_wasOutOfScreen = new bool[3];
		}

		public bool[] UpdateUpAndDown ()
		{
			List<bool> wordsToBeSent = new List<bool>();
			// Off screen, every held button produces one release word and is recorded as released;
			// no press words come until the cursor returns.
			if (!MouseIsOnScreen()) 
			{
				for ( int i = 0 ; i < 3 ; i++ )
				{
					if (_buttonsPressed[i])
					{
						wordsToBeSent.Add(false);
						_buttonsPressed[i] = false;
						_wasOutOfScreen[i] = true;
					}
				}
			} 
			else 
			{
				for ( int i = 0 ; i < 3 ; i++ )
				{
					bool isUp = Input.GetMouseButtonUp(i);
					bool isDown = Input.GetMouseButtonDown(i);
					bool isPressed = Input.GetMouseButton(i);
					bool wasPressed = _buttonsPressed[i];
					bool wasOutOfScreen = _wasOutOfScreen[i];

					// Record the new state first; the out-of-screen branch below may undo it.
					_buttonsPressed[i] = isPressed;
					_wasOutOfScreen[i] = false;
					
					if (isPressed != wasPressed)
					{
						// An up or down event confirms the change. Without one, a change is still
						// reported unless it comes from a button held across the screen edge.
						if (isUp || isDown)
							wordsToBeSent.Add(isPressed ? true : false);
						else if (wasOutOfScreen)
						{
							// The button was held across the edge, so keep it recorded as released
							// and keep the flag, so that later frames repeat this check while the
							// button stays down.
							_buttonsPressed[i] = wasPressed;
							_wasOutOfScreen[i] = true;
						}
						else
							wordsToBeSent.Add(isPressed ? true : false);
					} 
					else if (isUp && isDown)
					{
						Debug.LogWarning("[InputStateMachine] up and down in the same frame!");
						// Up and down in one frame with no net change means a click, or a release
						// and re-press, inside the frame. Both words are sent in the order that
						// ends at the current state; a click finished within the frame gives true
						// then false, taking ZERO_FINGER to TAP and back.
						if (isPressed)
						{
							wordsToBeSent.Add(false);
							wordsToBeSent.Add(true);
						}
						else
						{
							wordsToBeSent.Add(true);
							wordsToBeSent.Add(false);
						}
					}
					else if( isUp || isDown )
						Debug.LogError("[InputStateMachine] pressed == wasPressed  and only up or down for button " + i + ". Trying to recover from this was out of screen? " + wasOutOfScreen);
						
				}
			}
			// Words carry no button index; buttons are scanned from 0 to 2, so their words arrive
			// in that order.
			return wordsToBeSent.ToArray();
		}

		/// <summary>
		/// Called only from ChangeBeganPosition, so movement is measured from the pointer position
		/// at the last accepted began-position change.
		/// </summary>
		public void TakeSnapshot ()
		{
			_mousePositionAtSnapshot = Input.mousePosition.XY();
		}

		public float MovementSinceLastSnapshot 
		{
			get { return (Input.mousePosition.XY() - _mousePositionAtSnapshot).magnitude; }
		}

		public Vector2 Position 
		{
			get { return Input.mousePosition.XY(); }
		}

		public int NumberOfFinger
		{
			get
			{
				// Off screen the count is 0, matching the release words UpdateUpAndDown sends
				// there.
				if ( !MouseIsOnScreen() )
					return 0;

				// Counts the recorded states rather than live Input values, so an ignored held
				// button does not count; the result ranges from 0 to 3.
				int result = 0;
				for ( int i = 0 ; i < 3 ; i++ )
					result += _buttonsPressed[i] ? 1 : 0;
				return result;
			}
		}

		private bool MouseIsOnScreen ()
		{
			Rect rect = new Rect(0, 0, Screen.width, Screen.height);
			return rect.Contains(Input.mousePosition.XY());
		}
	}
	/// <summary>
	/// Per-state thresholds and events. SteadyDuration is in seconds and SteadyMaxDistance in
	/// centimeters, and an infinite value disables FINGER_STEADY or FINGER_MOVED for that state.
	/// The Current and Began properties read the singleton, so they need Awake to have run.
	/// </summary>
	public class InputState
	{
		public event StateTransitionDelegate enteringState;
		public event StateTransitionDelegate leavingState;
		public event StateUpdateDelegate updatingState;
		
		private EInputState _state;
		private float _steadyDuration;
		private float _steadyMaxDistance;

		public InputState( EInputState state, float steadyDuration, float steadyMaxDistance )
		{
			_state = state;
			_steadyDuration = steadyDuration;
			_steadyMaxDistance = steadyMaxDistance;
		}
		
		public EInputState State { get { return _state; } }
		/// <summary>
		/// Update reads this every frame, so a change takes effect from the next frame.
		/// </summary>
		public float SteadyDuration { get { return _steadyDuration; } set { _steadyDuration = value; } }
		public float SteadyMaxDistance { get { return _steadyMaxDistance; } }
		public float CurrentSteadyDuration { get { return InputStateMachine.Instance.CurrentSteadyDuration; } }
		public Vector2 CurrentPosition { get { return InputStateMachine.Instance.CurrentPosition; } }
		public Vector2 BeganPosition { get { return InputStateMachine.Instance.BeganPosition; } }
		
		/// <summary>
		/// Raised after _currentState and the gesture reset are updated, so handlers see the new
		/// state's BeganPosition and CurrentSteadyDuration.
		/// </summary>
		public void EnteringState( EInputStateTransition word, EInputState fromState) 
		{ 
			if (enteringState != null) 
				enteringState(this, fromState, word, _state); 
		}
		/// <summary>
		/// Raised before the switch, while CurrentState still returns this state and BeganPosition
		/// still belongs to the old gesture.
		/// </summary>
		public void LeavingState( EInputStateTransition word, EInputState toState ) 
		{ 
			if (leavingState != null) 
				leavingState(this, _state, word, toState);
		}
		/// <summary>
		/// Called once per frame, at the end of Update, on whichever state is current after
		/// transitions and correction.
		/// </summary>
		public void UpdatingState() 
		{ 
			if (updatingState != null) 
				updatingState(this, _state );
		}
	}

	/// <summary>
	/// One table entry: the word applied in PreviousState leads to NextState. GoToState backtracks
	/// through PreviousState and Word.
	/// </summary>
	public class InputStateTransition
	{
		private EInputStateTransition _word;
		private EInputState _previousState;
		private EInputState _nextState;
		private bool _resetBeganPosition;
		private bool _resetCurrentSteadyDuration;

		/// <summary>
		/// The default entry starts a new gesture, resetting the began position, the movement
		/// snapshot and the steady timer.
		/// </summary>
		public InputStateTransition( EInputState previousState, EInputStateTransition word, EInputState nextState )
		{
			_previousState = previousState;
			_word = word;
			_nextState = nextState;
			_resetBeganPosition = true;
			_resetCurrentSteadyDuration = true;
		}

		/// <summary>
		/// With resetGesture false the gesture continues. TAP moving into DRAG keeps the press
		/// point as BeganPosition. TAP going steady into WAITING_LONG_PRESS_DETECTION keeps the
		/// timer counting from 0.2 s, so FINGER_STEADY fires there once the total reaches 0.21 s,
		/// provided the pointer stays within 0.5 cm of the press point.
		/// </summary>
		public InputStateTransition( EInputState previousState, EInputStateTransition word, EInputState nextState, bool resetGesture )
		{
			_previousState = previousState;
			_word = word;
			_nextState = nextState;
			_resetBeganPosition = resetGesture;
			_resetCurrentSteadyDuration = resetGesture;
		}
		
		public EInputStateTransition Word { get { return _word; } }
		public EInputState PreviousState { get { return _previousState; } }
		public EInputState NextState { get { return _nextState; } }
		public bool ResetBeganPosition { get { return _resetBeganPosition; } }
		public bool ResetCurrentSteadyDuration { get { return _resetCurrentSteadyDuration; } } 
	}

	/// <summary>
	/// Non-generic enumeration over the same array as the generic GetEnumerator.
	/// </summary>
	IEnumerator IEnumerable.GetEnumerator ()
	{
		return _states.GetEnumerator();
	}

	/// <summary>
	/// Fingers each state implies, checked against the recognizer in Update.
	/// WAITING_DOUBLE_TAP_DETECTION counts as one finger and DOUBLE_TAP as two. Counted states give
	/// 3 plus their offset from THREE_FINGERS, so FIVE_FINGERS (12) gives 3 + 12 - 10 = 5. Values
	/// outside the enum get -1, which never matches a finger count.
	/// </summary>
	private static int GetNumberOfFingerForInputState ( EInputState eState )
	{
		switch ( eState )
		{
		case EInputState.ZERO_FINGER:
			return 0;
		case EInputState.TAP:
		case EInputState.WAITING_LONG_PRESS_DETECTION:
		case EInputState.LONG_PRESS_LOADING:
		case EInputState.DRAG:
		case EInputState.WAITING_DOUBLE_TAP_DETECTION:
			return 1;
		case EInputState.DOUBLE_TAP:
		case EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION:
		case EInputState.DOUBLE_LONG_PRESS_LOADING:
		case EInputState.DOUBLE_DRAG:
			return 2;
			
		case EInputState.THREE_FINGERS:
		case EInputState.FOUR_FINGERS:
		case EInputState.FIVE_FINGERS:
		case EInputState.SIX_FINGERS:
		case EInputState.SEVEN_FINGERS:
		case EInputState.EIGHT_FINGERS:
		case EInputState.NINE_FINGERS:
		case EInputState.TEN_FINGERS:
			return 3 + ((int)(eState)) - (int)EInputState.THREE_FINGERS;
		}
		return -1;
	}

	/// <summary>
	/// Target for finger-count correction. Counts from 3 to 10 map by offset, so 4 gives
	/// THREE_FINGERS + 1 = FOUR_FINGERS; any other count, negative or above 10, falls back to
	/// ZERO_FINGER.
	/// </summary>
	private static EInputState GetDefaultStateForNumberOfFinger ( int numberOfFinger )
	{
		switch ( numberOfFinger )
		{
		case 0:
			return EInputState.ZERO_FINGER;
		case 1:
			return EInputState.WAITING_LONG_PRESS_DETECTION;
		case 2:
			return EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION;
		case 3:
		case 4:
		case 5:
		case 6:
		case 7:
		case 8:
		case 9:
		case 10:
			return EInputState.THREE_FINGERS + numberOfFinger - 3;
		}
		return EInputState.ZERO_FINGER;
	}

	/// <summary>
	/// One entry per EInputState in enum order, so _states[(int)s].State == s. TAP waits 0.2 s
	/// within 1 cm, which at 200 dpi is about 79 pixels from the press point.
	/// </summary>
	private InputState[] _states = new InputState[]
	{
		new InputState( EInputState.ZERO_FINGER, 			float.PositiveInfinity, 	float.PositiveInfinity ),
			
		new InputState( EInputState.TAP, 					0.200f, 	1f	 ),
			new InputState( EInputState.WAITING_LONG_PRESS_DETECTION, 		0.210f, 	0.5f ),
	 			new InputState( EInputState.LONG_PRESS_LOADING, 				42.000f, 	float.PositiveInfinity ),
			new InputState( EInputState.DRAG, 					float.PositiveInfinity, 	float.PositiveInfinity ),
			new InputState( EInputState.DOUBLE_TAP, 				0.100f, 	1f	 ),
		
		new InputState( EInputState.WAITING_DOUBLE_TAP_DETECTION, 		0.100f,		5f ),
		new InputState( EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION,0.200f,		0.5f ),	
		new InputState( EInputState.DOUBLE_LONG_PRESS_LOADING, 			42.000f, 	float.PositiveInfinity ),
		new InputState( EInputState.DOUBLE_DRAG, 			float.PositiveInfinity, 	float.PositiveInfinity ),
		
		new InputState( EInputState.THREE_FINGERS, 			float.PositiveInfinity, 	float.PositiveInfinity ),
		new InputState( EInputState.FOUR_FINGERS, 			float.PositiveInfinity, 	float.PositiveInfinity ),
		new InputState( EInputState.FIVE_FINGERS, 			float.PositiveInfinity, 	float.PositiveInfinity ),
		new InputState( EInputState.SIX_FINGERS, 			float.PositiveInfinity, 	float.PositiveInfinity ),
		new InputState( EInputState.SEVEN_FINGERS, 			float.PositiveInfinity, 	float.PositiveInfinity ),
		new InputState( EInputState.EIGHT_FINGERS, 			float.PositiveInfinity, 	float.PositiveInfinity ),
		new InputState( EInputState.NINE_FINGERS, 			float.PositiveInfinity, 	float.PositiveInfinity ),
		new InputState( EInputState.TEN_FINGERS, 			float.PositiveInfinity, 	float.PositiveInfinity )
		
	};
	
	/// <summary>
	/// Each row is a state in enum order and each column a word in EInputStateTransition order, so
	/// Transit indexes [(int)state][(int)word] directly. Each entry's PreviousState equals its row,
	/// which GoToState's backtracking relies on.
	/// </summary>
	private InputStateTransition[][] _transitions = new InputStateTransition[][]
	{	new InputStateTransition[]// ZERO_FINGER
		{
			new InputStateTransition( EInputState.ZERO_FINGER, EInputStateTransition.FINGER_ADDED, EInputState.TAP ), 
			new InputStateTransition( EInputState.ZERO_FINGER, EInputStateTransition.FINGER_REMOVED, EInputState.ZERO_FINGER ),
			new InputStateTransition( EInputState.ZERO_FINGER, EInputStateTransition.FINGER_MOVED, EInputState.ZERO_FINGER ),
			new InputStateTransition( EInputState.ZERO_FINGER, EInputStateTransition.FINGER_STEADY, EInputState.ZERO_FINGER )
		
		},
		
		new InputStateTransition[]// TAP
		{
			new InputStateTransition( EInputState.TAP, EInputStateTransition.FINGER_ADDED, EInputState.DOUBLE_TAP ), 
			new InputStateTransition( EInputState.TAP, EInputStateTransition.FINGER_REMOVED, EInputState.ZERO_FINGER ),
			new InputStateTransition( EInputState.TAP, EInputStateTransition.FINGER_MOVED, EInputState.DRAG, false ),
			new InputStateTransition( EInputState.TAP, EInputStateTransition.FINGER_STEADY, EInputState.WAITING_LONG_PRESS_DETECTION, false )
		
		},

		new InputStateTransition[]// WAITING_LONG_PRESS_DETECTION
		{
			new InputStateTransition( EInputState.WAITING_LONG_PRESS_DETECTION, EInputStateTransition.FINGER_ADDED, EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION ), 
			new InputStateTransition( EInputState.WAITING_LONG_PRESS_DETECTION, EInputStateTransition.FINGER_REMOVED, EInputState.ZERO_FINGER ),
			new InputStateTransition( EInputState.WAITING_LONG_PRESS_DETECTION, EInputStateTransition.FINGER_MOVED, EInputState.DRAG, false ),
			new InputStateTransition( EInputState.WAITING_LONG_PRESS_DETECTION, EInputStateTransition.FINGER_STEADY, EInputState.LONG_PRESS_LOADING )
		
		},
		
		new InputStateTransition[]// LONG_PRESS_LOADING
		{
			new InputStateTransition( EInputState.LONG_PRESS_LOADING, EInputStateTransition.FINGER_ADDED, EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION ), 
			new InputStateTransition( EInputState.LONG_PRESS_LOADING, EInputStateTransition.FINGER_REMOVED, EInputState.ZERO_FINGER ),
			new InputStateTransition( EInputState.LONG_PRESS_LOADING, EInputStateTransition.FINGER_MOVED, EInputState.DRAG ),
			new InputStateTransition( EInputState.LONG_PRESS_LOADING, EInputStateTransition.FINGER_STEADY, EInputState.DRAG )
		
		},
		
		new InputStateTransition[]// DRAG
		{
			new InputStateTransition( EInputState.DRAG, EInputStateTransition.FINGER_ADDED, EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION ), 
			new InputStateTransition( EInputState.DRAG, EInputStateTransition.FINGER_REMOVED, EInputState.ZERO_FINGER ),
			new InputStateTransition( EInputState.DRAG, EInputStateTransition.FINGER_MOVED, EInputState.DRAG ),
			new InputStateTransition( EInputState.DRAG, EInputStateTransition.FINGER_STEADY, EInputState.DRAG )
		
		},
		
		new InputStateTransition[]// DOUBLE_TAP
		{
			new InputStateTransition( EInputState.DOUBLE_TAP, EInputStateTransition.FINGER_ADDED, EInputState.THREE_FINGERS ), 
			new InputStateTransition( EInputState.DOUBLE_TAP, EInputStateTransition.FINGER_REMOVED, EInputState.WAITING_DOUBLE_TAP_DETECTION ),
			new InputStateTransition( EInputState.DOUBLE_TAP, EInputStateTransition.FINGER_MOVED, EInputState.DOUBLE_DRAG, false ),
			new InputStateTransition( EInputState.DOUBLE_TAP, EInputStateTransition.FINGER_STEADY, EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION, false )
		
		},
		
		new InputStateTransition[]// WAITING_DOUBLE_TAP_DETECTION
		{
			new InputStateTransition( EInputState.WAITING_DOUBLE_TAP_DETECTION, EInputStateTransition.FINGER_ADDED, EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION ), 
			new InputStateTransition( EInputState.WAITING_DOUBLE_TAP_DETECTION, EInputStateTransition.FINGER_REMOVED, EInputState.ZERO_FINGER ),
			new InputStateTransition( EInputState.WAITING_DOUBLE_TAP_DETECTION, EInputStateTransition.FINGER_MOVED, EInputState.DRAG ),
			new InputStateTransition( EInputState.WAITING_DOUBLE_TAP_DETECTION, EInputStateTransition.FINGER_STEADY, EInputState.WAITING_LONG_PRESS_DETECTION, false )
		
		},
		
		new InputStateTransition[]// WAITING_DOUBLE_LONG_PRESS_DETECTION
		{
			new InputStateTransition( EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION, EInputStateTransition.FINGER_ADDED, EInputState.THREE_FINGERS ), 
			new InputStateTransition( EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION, EInputStateTransition.FINGER_REMOVED, EInputState.WAITING_LONG_PRESS_DETECTION ),
			new InputStateTransition( EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION, EInputStateTransition.FINGER_MOVED, EInputState.DOUBLE_DRAG, false ),
			new InputStateTransition( EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION, EInputStateTransition.FINGER_STEADY, EInputState.DOUBLE_LONG_PRESS_LOADING ) 
		
		},
		
		new InputStateTransition[]//DOUBLE_LONG_PRESS_LOADING
		{
			new InputStateTransition( EInputState.DOUBLE_LONG_PRESS_LOADING, EInputStateTransition.FINGER_ADDED, EInputState.THREE_FINGERS ), 
			new InputStateTransition( EInputState.DOUBLE_LONG_PRESS_LOADING, EInputStateTransition.FINGER_REMOVED, EInputState.WAITING_LONG_PRESS_DETECTION ),
			new InputStateTransition( EInputState.DOUBLE_LONG_PRESS_LOADING, EInputStateTransition.FINGER_MOVED, EInputState.DOUBLE_DRAG ),
			new InputStateTransition( EInputState.DOUBLE_LONG_PRESS_LOADING, EInputStateTransition.FINGER_STEADY, EInputState.DOUBLE_DRAG ) 
		
		},

		new InputStateTransition[]// DOUBLE_DRAG 
		{
			new InputStateTransition( EInputState.DOUBLE_DRAG, EInputStateTransition.FINGER_ADDED, EInputState.THREE_FINGERS ), 
			new InputStateTransition( EInputState.DOUBLE_DRAG, EInputStateTransition.FINGER_REMOVED, EInputState.WAITING_LONG_PRESS_DETECTION ),
			new InputStateTransition( EInputState.DOUBLE_DRAG, EInputStateTransition.FINGER_MOVED, EInputState.DOUBLE_DRAG ),
			new InputStateTransition( EInputState.DOUBLE_DRAG, EInputStateTransition.FINGER_STEADY, EInputState.DOUBLE_DRAG ) 
		
		},
		
		new InputStateTransition[]// THREE_FINGERS
		{
			new InputStateTransition( EInputState.THREE_FINGERS, EInputStateTransition.FINGER_ADDED, EInputState.FOUR_FINGERS ), 
			new InputStateTransition( EInputState.THREE_FINGERS, EInputStateTransition.FINGER_REMOVED, EInputState.WAITING_DOUBLE_LONG_PRESS_DETECTION ),
			new InputStateTransition( EInputState.THREE_FINGERS, EInputStateTransition.FINGER_MOVED, EInputState.THREE_FINGERS ),
			new InputStateTransition( EInputState.THREE_FINGERS, EInputStateTransition.FINGER_STEADY, EInputState.THREE_FINGERS ) 
		
		},
		
		new InputStateTransition[]// FOUR_FINGERS
		{
			new InputStateTransition( EInputState.FOUR_FINGERS, EInputStateTransition.FINGER_ADDED, EInputState.FIVE_FINGERS ), 
			new InputStateTransition( EInputState.FOUR_FINGERS, EInputStateTransition.FINGER_REMOVED, EInputState.THREE_FINGERS ),
			new InputStateTransition( EInputState.FOUR_FINGERS, EInputStateTransition.FINGER_MOVED, EInputState.FOUR_FINGERS ),
			new InputStateTransition( EInputState.FOUR_FINGERS, EInputStateTransition.FINGER_STEADY, EInputState.FOUR_FINGERS ) 
		
		},

		new InputStateTransition[]// FIVE_FINGERS
		{
			new InputStateTransition( EInputState.FIVE_FINGERS, EInputStateTransition.FINGER_ADDED, EInputState.SIX_FINGERS ), 
			new InputStateTransition( EInputState.FIVE_FINGERS, EInputStateTransition.FINGER_REMOVED, EInputState.FOUR_FINGERS ),
			new InputStateTransition( EInputState.FIVE_FINGERS, EInputStateTransition.FINGER_MOVED, EInputState.FIVE_FINGERS ),
			new InputStateTransition( EInputState.FIVE_FINGERS, EInputStateTransition.FINGER_STEADY, EInputState.FIVE_FINGERS ) 
		
		},

		new InputStateTransition[]// SIX_FINGERS
		{
			new InputStateTransition( EInputState.SIX_FINGERS, EInputStateTransition.FINGER_ADDED, EInputState.SEVEN_FINGERS ), 
			new InputStateTransition( EInputState.SIX_FINGERS, EInputStateTransition.FINGER_REMOVED, EInputState.FIVE_FINGERS ),
			new InputStateTransition( EInputState.SIX_FINGERS, EInputStateTransition.FINGER_MOVED, EInputState.SIX_FINGERS ),
			new InputStateTransition( EInputState.SIX_FINGERS, EInputStateTransition.FINGER_STEADY, EInputState.SIX_FINGERS ) 
		
		},

		new InputStateTransition[]// SEVEN_FINGERS
		{
			new InputStateTransition( EInputState.SEVEN_FINGERS, EInputStateTransition.FINGER_ADDED, EInputState.EIGHT_FINGERS ), 
			new InputStateTransition( EInputState.SEVEN_FINGERS, EInputStateTransition.FINGER_REMOVED, EInputState.SIX_FINGERS ),
			new InputStateTransition( EInputState.SEVEN_FINGERS, EInputStateTransition.FINGER_MOVED, EInputState.SEVEN_FINGERS ),
			new InputStateTransition( EInputState.SEVEN_FINGERS, EInputStateTransition.FINGER_STEADY, EInputState.SEVEN_FINGERS ) 
		
		},

		new InputStateTransition[]// EIGHT_FINGERS
		{
			new InputStateTransition( EInputState.EIGHT_FINGERS, EInputStateTransition.FINGER_ADDED, EInputState.NINE_FINGERS ), 
			new InputStateTransition( EInputState.EIGHT_FINGERS, EInputStateTransition.FINGER_REMOVED, EInputState.SEVEN_FINGERS ),
			new InputStateTransition( EInputState.EIGHT_FINGERS, EInputStateTransition.FINGER_MOVED, EInputState.EIGHT_FINGERS ),
			new InputStateTransition( EInputState.EIGHT_FINGERS, EInputStateTransition.FINGER_STEADY, EInputState.EIGHT_FINGERS ) 
		
		},


		new InputStateTransition[]// NINE_FINGERS
		{
			new InputStateTransition( EInputState.NINE_FINGERS, EInputStateTransition.FINGER_ADDED, EInputState.TEN_FINGERS ), 
			new InputStateTransition( EInputState.NINE_FINGERS, EInputStateTransition.FINGER_REMOVED, EInputState.EIGHT_FINGERS ),
			new InputStateTransition( EInputState.NINE_FINGERS, EInputStateTransition.FINGER_MOVED, EInputState.NINE_FINGERS ),
			new InputStateTransition( EInputState.NINE_FINGERS, EInputStateTransition.FINGER_STEADY, EInputState.NINE_FINGERS ) 
		
		},

		new InputStateTransition[]// TEN_FINGERS
		{
			new InputStateTransition( EInputState.TEN_FINGERS, EInputStateTransition.FINGER_ADDED, EInputState.ZERO_FINGER ), 
			new InputStateTransition( EInputState.TEN_FINGERS, EInputStateTransition.FINGER_REMOVED, EInputState.NINE_FINGERS ),
			new InputStateTransition( EInputState.TEN_FINGERS, EInputStateTransition.FINGER_MOVED, EInputState.TEN_FINGERS ),
			new InputStateTransition( EInputState.TEN_FINGERS, EInputStateTransition.FINGER_STEADY, EInputState.TEN_FINGERS ) 
		
		}
	};

	/// <summary>
	/// Set in Awake; InputState's position and duration properties read through it, so with several
	/// instances the last one awoken is used.
	/// </summary>
	private static InputStateMachine _instance = null;
	public static InputStateMachine Instance { get { return _instance; } }

	public InputState CurrentState { get { return _states[(int)_currentState]; } }
	/// <summary>
	/// Gives access to any state's settings and events, so enteringState can be subscribed before
	/// that state is ever entered.
	/// </summary>
	public InputState this[EInputState state] { get { return _states[(int)state]; } }

	public IEnumerator<InputState> GetEnumerator ()
	{
		return ((IEnumerable<InputState>)_states).GetEnumerator();
	}

	#endregion
	#region Logic
	public float CurrentSteadyDuration { get { return _currentSteadyDuration; } }

	public Vector2 BeganPosition { get { return _beganPosition; } }
	/// <summary>
	/// Read at the start of this frame's Update; every transition in the frame uses this same
	/// position.
	/// </summary>
	public Vector2 CurrentPosition { get { return _currentPosition; } }

	/// <summary>
	/// Only the first call per frame takes effect: it stores the position, retakes the movement
	/// snapshot and raises beganPositionChanged. Later calls in the same frame, such as from the
	/// second word of a quick click or a multi-step GoToState path, are ignored; they would pass
	/// the same _currentPosition anyway.
	/// </summary>
	private void ChangeBeganPosition ( Vector2 position )
	{
		if ( !_beganPositionChangedEventHasAlreadyBeenCalledThisFrame )
		{
			_beganPosition = position;
			_lowLevelTransitions.TakeSnapshot();
			_beganPositionChangedEventHasAlreadyBeenCalledThisFrame = true;
			
			if (beganPositionChanged != null)
				beganPositionChanged(position);
		}
	}

	private void Awake () 
	{
		_instance = this;
		
		// A dpi of zero or less would make the conversion below infinite or negative, so 200 is
		// used instead.
		float dpi = Screen.dpi;
		if (dpi <= 0f)
		{
			Debug.LogWarning("[InputStateMachine] Defaulting dpi of the device to " + _defaultDpi);
			dpi = _defaultDpi;
		}
		
		// At 200 dpi this is 0.0127 cm per pixel, so a 0.5 cm threshold is about 39 pixels.
		_centimetersPerDots = _centimetersPerInches / dpi;
		
		_lowLevelTransitions = new MouseLowLevelInputRecognizer();
		// Primes the recognizer with buttons already held and discards the words, so the machine
		// stays in ZERO_FINGER. The first Update's count check then corrects it; one held button
		// gives the path FINGER_ADDED to TAP, then FINGER_STEADY to WAITING_LONG_PRESS_DETECTION.
		_lowLevelTransitions.UpdateUpAndDown();		
		_currentPosition = _lowLevelTransitions.Position;
		// This sets the per-frame flag, which the first Update clears before anything else.
		ChangeBeganPosition(_currentPosition);
		_currentSteadyDuration = 0f;
	}
	
	private void Update () 
	{ 
		// Cleared first, so this frame's first began-position change is accepted.
		_beganPositionChangedEventHasAlreadyBeenCalledThisFrame = false;

		bool[] _wordsToBeSent = _lowLevelTransitions.UpdateUpAndDown();
		// The timer grows before the checks, so the steady test below includes this frame's time.
		_currentSteadyDuration += Time.deltaTime;
		_currentPosition = _lowLevelTransitions.Position;
		if ( updatingStateMachine != null )
			updatingStateMachine(_currentPosition, _currentState);
		
		// Press and release words take priority: when any exist, all are applied in order and the
		// movement and steady checks are skipped. Otherwise at most one of FINGER_MOVED or
		// FINGER_STEADY fires, with movement checked first.
		if ( _wordsToBeSent.Length > 0 )
		{
			foreach ( bool wordToBeSent in _wordsToBeSent )
				Transit ( wordToBeSent ? EInputStateTransition.FINGER_ADDED : EInputStateTransition.FINGER_REMOVED, _currentPosition);
		}
		else if ( _lowLevelTransitions.MovementSinceLastSnapshot * _centimetersPerDots > CurrentState.SteadyMaxDistance )
			Transit ( EInputStateTransition.FINGER_MOVED, _currentPosition );
		else if ( _currentSteadyDuration >= CurrentState.SteadyDuration )
			Transit ( EInputStateTransition.FINGER_STEADY, _currentPosition );
			
		// After transitions the state's finger count must match the recorded buttons; buttons
		// already held at Awake are one way they can differ.
		int numberOfFinger = _lowLevelTransitions.NumberOfFinger;
		if ( GetNumberOfFingerForInputState(_currentState) != numberOfFinger )
		{
			Debug.LogError("[InputStateMachine] Wrong state \""+_currentState+"\" for number of finger " + numberOfFinger + "!!! Correcting with Djikstra!");
			// GoToState walks real table transitions, so handlers see each intermediate leave and
			// enter with its normal word.
			GoToState(GetDefaultStateForNumberOfFinger(numberOfFinger), _currentPosition);
		}
			
			
		// Runs after any correction, so handlers see the final state of this frame.
		CurrentState.UpdatingState();
	}
	
	/// <summary>
	/// Looks up the entry for the current state and word, fires LeavingState on the old state,
	/// switches, applies the entry's resets, then fires EnteringState on the new state. In
	/// ZERO_FINGER a FINGER_ADDED word reaches TAP with a reset, so BeganPosition becomes the press
	/// point and the timer restarts at 0.
	/// </summary>
	private void Transit( EInputStateTransition eTransition, Vector2 position )
	{
		//current
		EInputState previousState = _currentState;

		InputStateTransition transition = _transitions[(int)_currentState][(int)eTransition];
		
		//next
		EInputState nextState = transition.NextState;
		
		//leave current
		CurrentState.LeavingState(eTransition,nextState);

		//state switch
		_currentState = nextState;
		
		//gesture reset if necessary
		if ( transition.ResetBeganPosition )
			ChangeBeganPosition(position);
		if ( transition.ResetCurrentSteadyDuration )
			_currentSteadyDuration = 0f;
			
		//enter next
		CurrentState.EnteringState(eTransition,previousState);
	}

	/// <summary>
	/// Used when no table path leads to goToState: it jumps directly, passes
	/// CORRECTING_FINGER_COUNT to both events and starts a new gesture.
	/// </summary>
	private void ErrorCaseTransit( EInputState goToState, Vector2 position )
	{
		//current
		EInputState previousState = _currentState;
		
		
		//leave current
		CurrentState.LeavingState(EInputStateTransition.CORRECTING_FINGER_COUNT, goToState);
		
		//state switch
		_currentState = goToState;
		
		//gesture reset
		ChangeBeganPosition(position);
		// The timer is zeroed even when the once-per-frame rule blocks the began-position change.
		_currentSteadyDuration = 0f;

		//enter next
		CurrentState.EnteringState(EInputStateTransition.CORRECTING_FINGER_COUNT,previousState);
	} 
	
	/// <summary>
	/// Breadth-first search over the transition table from the current state, then a replay of the
	/// found words through Transit, so the path uses the fewest transitions. From ZERO_FINGER with
	/// two buttons held, the search reaches TAP, then DOUBLE_TAP, then the target through
	/// FINGER_STEADY, and the replay is ADDED, ADDED, STEADY. If goToState is already current,
	/// nothing is replayed.
	/// </summary>
	private void GoToState( EInputState goToState, Vector2 position )
	{
		
		Dictionary<EInputState, InputStateTransition> distanceTo = new Dictionary<EInputState, InputStateTransition>();
		List<EInputState> fullSet = new List<EInputState>();
		List<EInputState> newSet = new List<EInputState>();
		// Maps each reached state to the entry that first reached it; the null for the start state
		// ends the backtrack loop below.
		distanceTo.Add( _currentState , null );
		fullSet.Add(_currentState);
		fullSet.Add(_currentState);
		
		bool found = false;
		// Each pass expands one depth level; the loop ends when the target is found or a level
		// reaches no new state.
		while ( fullSet.Count > 0 && !found )
		{
			foreach (EInputState state in fullSet ) 
			{
				foreach( InputStateTransition transition in _transitions[(int)state])
				{
					EInputState nextState = transition.NextState;
					// A state keeps the first entry that reached it, which lies on a shortest path
					// because levels are expanded in order.
					if ( distanceTo.ContainsKey(nextState) )
						continue;
						
					distanceTo.Add( nextState, transition );
					newSet.Add( nextState );
										
					if ( nextState == goToState )
					{
						found = true;
						break;
					}
				}
				if (found)
					break;
			}
			
			// Clearing before the swap hands an empty list to newSet for the next level, while
			// fullSet takes the states just reached.
			fullSet.Clear();
			List<EInputState> aux = fullSet;
			fullSet = newSet;
			newSet = aux;
			
		}
		
		if ( !distanceTo.ContainsKey(goToState) )
		{
			Debug.LogError("[InputStateMachine] State \""+goToState+"\" is not accessible from current state \""+_currentState+"\"!!! Making an ErrorCaseTransit!");
			ErrorCaseTransit (goToState, position);
			return;
		}

		List<EInputStateTransition> backTrack = new List<EInputStateTransition>();
		EInputState cursor = goToState;
		// Follows PreviousState links from the target back to the start, collecting words in
		// reverse order.
		while ( distanceTo[cursor] != null )
		{
			backTrack.Add(distanceTo[cursor].Word);
			
			cursor = distanceTo[cursor].PreviousState;
		}
		// Replays from the start state forward with the same position, so only the first gesture
		// reset in the path changes the began position.
		for ( int i = backTrack.Count-1 ; i >= 0 ; i-- )
		{
			Transit(backTrack[i], position);
		}
	}
	
#endregion
}

/*
 * Drives screen-to-screen transitions for NGUI panels and keeps a static stack of visited panels,
 * so a null destination means going back. LaunchSwitch picks the source and destination, updates
 * the history and blocks all UI input. It then switches at once for None, or starts slide tweens
 * for the four directional types. The tween's completion callback, FinishTransition, deactivates
 * the source, records the current screen and restores input. Panels learn each stage through
 * SendMessage calls named onSwitchStartExit, onSwitchStart, onSwitchMiddle and onSwitchFinished.
 * Update also routes the Escape key to an enabled exit button or to a quit confirmation popup
 * shown through NotificationsManager.
 */
using System.Collections.Generic;
using Valbezo;
using UnityEngine;

/// <summary>
/// Implements a simple model of state. One page in one page at a time. we can stack and unstack. 
/// NavigationManager manages navigation between screens.
/// </summary>

public class NavigationManager : MonoBehaviour
{
	private enum EFadePhase
	{
		None,
		FadeOut,
		FadeIn,
	}
	
	/// <summary>
	/// Static, so the in-progress flag is shared with anything reading IsSwitching. It is set in
	/// LaunchSwitch and cleared only in FinishTransition, which makes any LaunchSwitch call during
	/// a transition a no-op.
	/// </summary>
	private static bool _bTransitionStarted = false;

	private int _iCamHeight;
	private float _factor;
	
	public static bool IsSwitching
	{
		get
		{
			return _bTransitionStarted;
		}
	}
	
	private	UIPanel _Destination;
	private UIPanel	_Source;
	
	
	private static UIPanel _currentScreen;
	public static UIPanel CurrentScreen
	{
		get { return _currentScreen; }
	}
	
	private ETransitionType _TransitionType;
	
	private UITweener _DestTween;
	private UITweener _SrcTween;
	
	private bool _inQuitPopup = false;

	/// <summary>
	/// Normal Banners
	/// </summary>
	[SerializeField]
	private UIPanel	_topBanner;

	[SerializeField]
	private UIPanel	_botBanner;

	public enum EBanner
	{
		TopBanner,
		BottomBanner
	}
	
	/// <summary>
	/// Searches the scene on every access. It returns the manager only when exactly one exists and
	/// it is active in the hierarchy; otherwise it logs an error and returns null.
	/// </summary>
	public static NavigationManager Instance
	{
		get
		{
			NavigationManager[] managers = (NavigationManager[])FindObjectsOfType(typeof(NavigationManager));

			if (managers.Length == 1 && managers[0].gameObject.activeInHierarchy)
				return managers[0];
			else
			{
				Debug.LogError("[HUD] Navigation Manager must be unique and activated!");
				return null;
			}
		}
	}
	
	// navigation historic
	private static Stack<UIPanel> _NavigationHistoric;
	
	/// <summary>
	/// Each time an instance is constructed, the shared static history is replaced with an empty
	/// stack.
	/// </summary>
	private NavigationManager()
	{
		_NavigationHistoric = new Stack<UIPanel>();
	}
	
	// All Navigation code
	
	public static void LaunchSwitchStatic(UIPanel Src, UIPanel Dest, ETransitionType type)
	{
		Instance.LaunchSwitch(Src, Dest, type);
	}

	public void LaunchSwitch(UIPanel Src, UIPanel Dest, ETransitionType type)
	{
		if (_bTransitionStarted)
			return;
		
		// A null destination outside the game means going back. The top entry is the screen being
		// left and the entry below it becomes the destination, so two entries are needed. Example:
		// a history of A then B, with B on top, pops B and peeks A, leaving A on top without
		// pushing it again.
		if (Dest == null && !ValbezoGame.IsInGame())
		{
			// no 3D screen are backable
			if (_NavigationHistoric.Count < 2)
			{
				Debug.LogError("[Navigation] ERROR trying to go back without historic");
				return;
			}
			
			_NavigationHistoric.Pop();
			_Destination = _NavigationHistoric.Peek();
			_Source = Src;
		}
		else
		{
			// With no source given and a new destination, the previous destination (the screen
			// currently shown) becomes the source, so callers can switch without knowing what is
			// on screen.
			if (Src == null && _Destination != Dest)
			{
				_Source = _Destination;
				_Destination = Dest;
			}
			else
			{
				_Source = Src;
				_Destination = Dest;
			}
			
			_NavigationHistoric.Push(_Destination);
		}

		if (_Source)
			_Source.SendMessage("onSwitchStartExit", null, SendMessageOptions.DontRequireReceiver);
		
		if (_Destination)
			_Destination.SendMessage("onSwitchStart", null, SendMessageOptions.DontRequireReceiver);
		
		// chose the way to switch
		_TransitionType = type;
		
		// Input stays disabled until FinishTransition re-enables it.
		_bTransitionStarted = true;
		UICamera.DisableAllInputs = true;
		
		if (Src != null && !_Source.gameObject.activeInHierarchy)
			Debug.LogError("[HUD] source panel is already disabled ! ");
		
		// The destination is reset to full alpha and the origin before any tween. This undoes a
		// previous fade-out, which leaves a panel at zero alpha and pushed to y 10000.
		if (_Destination)
		{
			// don't forget to enable the destination Panel in Compute
			// and set all alphas

			_Destination.GetComponent<UIPanelAlpha>().alpha = 1.0f;
			_Destination.cachedTransform.localPosition = new Vector3(0, 0, 0);
		}
		
		if (InterstitialManager.Instance)
			InterstitialManager.Instance.SwitchedBetweenTwoMenu(_Source, _Destination);

		switch (_TransitionType)
		{
			case ETransitionType.FromTop:
			case ETransitionType.FromBottom:
			case ETransitionType.FromRight:
			case ETransitionType.FromLeft:
				ComputeMovement();
				if(_Destination)
				{
					SetActiveState(_Destination.transform, true);
					// onSwitchMiddle is deferred to the next Update call, after the destination
					// has been activated.
					_bInformMiddleTransition = true;
				}
				break;
			case ETransitionType.None:
				if (_Destination != null)
				{
					SetActiveState(_Destination.transform, true);
					_Destination.SendMessage("onSwitchMiddle", null, SendMessageOptions.DontRequireReceiver);
				}
				// With no animation the whole switch, including FinishTransition, completes within
				// this call.
				FinishTransition(null);

				break;
		}
		
	}
	
	
	/// <summary>
	/// Slide distance is the UIRoot active height vertically, and height times the first camera's
	/// aspect horizontally, i.e. the visible width: activeHeight 720 at aspect 16/9 gives 1280. The
	/// destination tweens from one side to the origin while the source tweens from the origin to
	/// the opposite side. For FromBottom the destination rises from y -720 to 0 and the source
	/// leaves from 0 to +720. Only one tween gets the FinishTransition callback: the destination's,
	/// or the source's when there is no destination, so the finish runs once.
	/// </summary>
	private void ComputeMovement()
	{
		// Find camera size
		UIRoot root = (UIRoot) FindObjectOfType(typeof(UIRoot));

		if (!root)
			Debug.LogError("[HUD] no root defined !");		

		_iCamHeight = root.activeHeight;
		
		Vector3 start = new Vector3(0, 0, 0);
		Vector3 middle = new Vector3(0, 0, 0);
		Vector3 mstart = new Vector3(0, 0, 0);
		Vector3 mend = new Vector3(0, 0, 0);

		float fAspect = Camera.allCameras[0].aspect;
		switch (_TransitionType)
		{
			case ETransitionType.FromBottom:
				start.Set(0, -_iCamHeight, 0);
				mend.Set(0, _iCamHeight, 0);
			break;
			case ETransitionType.FromTop:
				start.Set(0, _iCamHeight, 0);
				mend.Set(0, -_iCamHeight, 0);
			break;
			case ETransitionType.FromLeft:
				start.Set((-_iCamHeight * fAspect), 0, 0);
				mend.Set((_iCamHeight * fAspect), 0, 0);
			break;
			case ETransitionType.FromRight:
				start.Set((_iCamHeight * fAspect), 0, 0);
				mend.Set((-_iCamHeight * fAspect), 0, 0);
			break;
		}
		
		float duration = 0.5f;
		UITweener.Method method = UITweener.Method.EaseOut;
		
		// Dest tween
		if (_Destination)
		{
			_Destination.transform.localPosition = new Vector3(0, -_iCamHeight, 0);
			_DestTween = _Destination.gameObject.AddComponent<TweenPosition>();
			_DestTween.duration = duration;
			((TweenPosition)_DestTween).from = start;
			((TweenPosition)_DestTween).to = middle;
			_DestTween.eventReceiver = gameObject;
			_DestTween.callWhenFinished = "FinishTransition";
	
			// play forward
			_DestTween.Play(true);
			_DestTween.method = method;
		}
		
		// Src tween
		if (_Source)
		{
			_SrcTween = _Source.gameObject.AddComponent<TweenPosition>();
	
			_SrcTween.duration = duration;
			((TweenPosition)_SrcTween).from = mstart;
			((TweenPosition)_SrcTween).to = mend;
			_SrcTween.Play(true);
			_SrcTween.method = method;
			
			if (_Destination == null)
			{
				_SrcTween.eventReceiver = gameObject;
				_SrcTween.callWhenFinished = "FinishTransition";				
			}
		}
	}
	
	/// <summary>
	/// Two-stage cross-fade: the source fades from alpha 1 to 0 in 0.5 s and its completion calls
	/// SecondFadePhase. SecondFadePhase is called directly when there is no source.
	/// </summary>
	private void ComputeFade()
	{
		float duration = 0.5f;
		UITweener.Method method = UITweener.Method.Linear;
		
		if (_Source)
		{
			_SrcTween = _Source.gameObject.AddComponent<TweenAlpha>();
			
			_SrcTween.duration = duration;
			_SrcTween.method = method;
			((TweenAlpha)_SrcTween).from = 1f;
			((TweenAlpha)_SrcTween).to = 0.0f;
			_SrcTween.eventReceiver = gameObject;
			_SrcTween.callWhenFinished = "SecondFadePhase";
			
			_SrcTween.Play(true);
		}
		else
			SecondFadePhase(null);
		
	}
	
	/// <summary>
	/// Moves the faded source far off screen instead of deactivating it, then activates the
	/// destination at alpha 0 and fades it to 1. Either its completion or the lack of a destination
	/// ends in FinishTransition.
	/// </summary>
	private void SecondFadePhase(object val)
	{	
		// We have to hide all the panel after fading, not now
		if (_Source)
			_Source.cachedTransform.localPosition = new Vector3(0, 10000, 0);
	
		if (_Destination)
		{
			SetActiveState(_Destination.transform, true);
			_Destination.GetComponent<UIPanelAlpha>().alpha = 0.0f;
			
			float duration = 0.5f;
			UITweener.Method method = UITweener.Method.Linear;
			_DestTween = _Destination.gameObject.AddComponent<TweenAlpha>();
			_DestTween.duration = duration;
			_DestTween.eventReceiver = gameObject;
			_DestTween.callWhenFinished = "FinishTransition";
			_DestTween.method = method;
			((TweenAlpha)_DestTween).from = 0f;
			((TweenAlpha)_DestTween).to = 1f;
			_DestTween.Play(true);
		}
		else
			FinishTransition(null);
	}
	
	/// <summary>
	/// Recurses depth first over the whole subtree, so every descendant gets the same active state,
	/// not only the root.
	/// </summary>
	public static void SetActiveState(Transform t, bool state)
	{
		t.gameObject.SetActive(state);
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			child.gameObject.SetActive(state);
			SetActiveState(child, state);
		}
	}
	
	/// <summary>
	/// Runs once per transition, from a tween callback or directly. The tween components added for
	/// this transition are destroyed so the next transition can add fresh ones. The source subtree
	/// is deactivated, which triggers OnDisable handlers on its components.
	/// </summary>
	private void FinishTransition(object val)
	{
		_currentScreen = _Destination;
		
		Destroy(_DestTween);
		Destroy(_SrcTween);
		
		if (_Source)
		{
			// hide the source
			SetActiveState(_Source.transform, false);
		}
		
		_bTransitionStarted = false;
		UICamera.DisableAllInputs = false;
		
		if (_Destination)
			_Destination.SendMessage("onSwitchFinished", null, SendMessageOptions.DontRequireReceiver);
		

	}
	
	//Showing and Hiding a banner using the panel state change instead using only the mono behaviour.
	public void AskForBannerChangeState(EBanner banner, bool newstate)
	{
		// Only the bottom banner is also sent OnStateChanged after its active state changes.
		switch(banner)
		{
			case EBanner.BottomBanner:
				SetActiveState(_botBanner.transform, newstate);
				_botBanner.SendMessage("OnStateChanged",SendMessageOptions.DontRequireReceiver);
				break;
			case EBanner.TopBanner:
				SetActiveState(_topBanner.transform, newstate);
				break;
			default:
				break;
		}
	}
	
	private bool _bInformMiddleTransition = false;

	void Update()
	{
		// Escape is ignored while the quit confirmation or any NotificationsManager popup is open,
		// and while a tutorial is showing; popups handle Escape in their own Update.
		if (Input.GetKeyDown(KeyCode.Escape) && !_inQuitPopup && !NotificationsManager.DisplayingPopup)
		{
			if (TutoMenuManager.Instance == null || (TutoMenuManager.Instance != null && !TutoMenuManager.Instance.IsDisplayingTuto))
			{
				UINavigation[] allTargets = (UINavigation[])FindObjectsOfType(typeof(UINavigation));
				
				// The first exit button found whose collider is enabled receives a simulated
				// click, and Escape handling stops there; the collider state is how disabled exit
				// buttons are skipped.
				foreach(UINavigation target in allTargets)
				{
					if (target._isExitButton && target.GetComponent<Collider>().enabled)
					{
						target.SendMessage("OnClick");
						return;
					}
				}
				
				if (!NotificationsManager.DisplayingPopup && !ValbezoGame.IsInGame())
				{
					_inQuitPopup = true;
					// The arguments are a title key, a description key, this object's name (so the
					// popup can find it with GameObject.Find), and NotExitGame as the method the
					// popup sends back when the player declines.
					object[] args = new object[4];
					args[0] = "ExitGameConfirmPopup_Title";
					args[1] = "ExitGameConfirmPopup_Desc";
					args[2] = this.name;
					args[3] = "NotExitGame";
					
					NotificationsManager.AskForPopup(popupConfirm, refAnchorForPopup.transform, args);
				}
			}
		}
		
		// Consumes the flag set for sliding transitions, so onSwitchMiddle is sent once per
		// transition.
		if (_bInformMiddleTransition && _Destination)
		{
			_bInformMiddleTransition = false;
			_Destination.SendMessage("onSwitchMiddle", null, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Called by the quit popup via SendMessage; clearing the flag lets Escape open the quit popup
	/// again.
	/// </summary>
	void NotExitGame()
	{
		_inQuitPopup = false;
	}
	
	public AbstractValbezoPopup popupConfirm;
	public GameObject		refAnchorForPopup;
}

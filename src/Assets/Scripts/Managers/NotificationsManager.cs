/*
 * Static queue that shows one popup at a time and, separately, one floating text at a time. A
 * request made while a popup is showing is appended to a waiting list. With forcePriority it is
 * instead shown at once, while the current popup is moved off screen and pushed onto a stack of
 * suspended popups. Each popup's OnFinish calls OnPopupFinished, which resumes the most recently
 * suspended popup first, then the oldest waiting request. Only when both are empty does it clear
 * the displaying flag and raise AllPopupAreFinished. Floating texts follow the same flow without
 * priority, ended by OnFloatingTextFinished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Notifications manager.
/// </summary>
public class NotificationsManager
{
	private struct WaitingPopup
	{
		public AbstractValbezoPopup popup;
		public Transform	parent;
		public object[]		args;
	}
	
	private struct WaitingFloatingText
	{
		public SkippableFloatingText floatingText;
		public Transform	parent;
		public string		text;
	}
	
	private static AbstractValbezoPopup _CurrentPopup;
	
	public static Action AllPopupAreFinished;
	public static Action AllFloatingTextAreFinished;
	
	private static List<WaitingPopup> _waitingPopup = new List<WaitingPopup>();
	private static List<AbstractValbezoPopup> _activatedpopup = new List<AbstractValbezoPopup>();
	private static List<WaitingFloatingText> _waitingFloatingTexts = new List<WaitingFloatingText>();
	
	private static bool _bDisplayingPopup = false;
	private static bool _bDisplayingFloatingText = false;
	
	public static bool DisplayingPopup	{ get { return _bDisplayingPopup;		} }
	public static bool DisplayingFloatingText { get { return _bDisplayingFloatingText; } }

	private static List<Collider> _collidersListDisabled = null;

	/// <summary>
	/// Overloads without a parent place the popup under the AnchorCenter found below the UI main
	/// camera; all overloads end in the four-argument version.
	/// </summary>
	public static bool AskForPopup(AbstractValbezoPopup popup, object[] args,bool forcePriority)
	{
		Transform parent = UICamera.mainCamera.GetComponentInChildren<AnchorCenter>().transform;
		return AskForPopup(popup, parent, args, forcePriority);
	}
	public static bool AskForPopup(AbstractValbezoPopup popup)
	{
		Transform parent = UICamera.mainCamera.GetComponentInChildren<AnchorCenter>().transform;
		return AskForPopup(popup, parent);
	}
	
	public static bool AskForPopup(AbstractValbezoPopup popup, Transform parent)
	{
		return AskForPopup(popup, parent, null);
	}

	public static bool AskForPopup(AbstractValbezoPopup popup, Transform parent, object[] args)
	{
		return AskForPopup(popup, parent, args, false);
	}

	/// <summary>
	/// Returns true only when the popup became the first one displayed; queued and priority
	/// requests return false, even though a priority popup is shown immediately.
	/// </summary>
	public static bool AskForPopup(AbstractValbezoPopup popup, Transform parent, object[] args, bool forcePriority)
	{
		if (!_bDisplayingPopup)
		{
			ShowPopup(popup, parent, args);
			_bDisplayingPopup = true;

			return true;
		}
		else if (forcePriority)
		{
			//  On cache le popup on dit qu'on est plus dedans, 
			//  On dit qu'on a un popup par dessus dans la liste d'attente 
			//  On rend le focus à ce popup
			_CurrentPopup.startPos = _CurrentPopup.transform.localPosition;
			// Parking the suspended popup two screen widths to the left hides it without
			// deactivating or destroying it, and OnPopupFinished later moves it back to the saved
			// startPos. The displaying flag stays true throughout.
			_CurrentPopup.transform.localPosition = new Vector3(-UnityEngine.Screen.width*2,0,0);
			_activatedpopup.Add(_CurrentPopup);
			ShowPopup(popup, parent, args);
			return false;
		}
		else
		{
			WaitingPopup waiting = new WaitingPopup();
			
			waiting.parent = parent;
			waiting.popup = popup;
			waiting.args  = args;
			
			_waitingPopup.Add (waiting);
			
			return false;
		}
	}
	
	/// <summary>
	/// With a parent, a copy of the prefab is instantiated, placed at local z -20 and marked to
	/// destroy itself on finish. Without one, the given object itself is shown in place and keeps
	/// its own bDestroyOnFinish setting.
	/// </summary>
	private static void ShowPopup(AbstractValbezoPopup popup, Transform parent, object[] args)
	{
		AbstractValbezoPopup instPopup;
		
		if (parent != null)
		{
		 	_CurrentPopup = MonoBehaviour.Instantiate(popup) as AbstractValbezoPopup;
			_CurrentPopup.transform.parent = parent;
			_CurrentPopup.transform.localPosition = new Vector3(0,0,-20);
			
			_CurrentPopup.args = args;
			_CurrentPopup.linkedPrefab = popup;

			if (_CurrentPopup)
			{
				instPopup = _CurrentPopup.GetComponent<AbstractValbezoPopup>();
				instPopup.bDestroyOnFinish = true;

				UIPanel panel = _CurrentPopup.GetComponent<UIPanel>();
				if (panel)
				{	
					panel.transform.localScale = Vector3.one;
					
				}
				
				// A 4000 by 2000 trigger collider, centred slightly behind the popup, is added to
				// every instantiated popup; GetComponent is the fallback if AddComponent returns
				// null.
				BoxCollider boxCollider = _CurrentPopup.gameObject.AddComponent<BoxCollider>();
				if (boxCollider == null)
					boxCollider = _CurrentPopup.gameObject.GetComponent<BoxCollider>();
				
				boxCollider.size = new Vector3(4000, 2000, 0);
				boxCollider.center = new Vector3(0, 0, 0.2f);
				boxCollider.isTrigger = true;
			}
			else
			{
				Debug.LogError ("[Popup] Error when instantiating popup");
				return;
			}
		}
		else
			instPopup = popup;
		
		if (!instPopup.gameObject.activeInHierarchy)
			NavigationManager.SetActiveState(instPopup.transform, true);
		
		instPopup.ShowPopup(args);

		Valbezo.Ads.Instance.HideBanner();
	}

	/// <summary>
	/// Disables and records every collider under the current screen (when it is active), the top
	/// banner and the navigation bar. RestoreColliders re-enables exactly that list and clears it,
	/// so it must follow a DisableColliders call, since the list starts null.
	/// </summary>
	private static void DisableColliders()
	{
		_collidersListDisabled = new List<Collider>();

		if (NavigationManager.CurrentScreen != null && NavigationManager.CurrentScreen.gameObject.activeSelf)
		{
			Collider[] colliders = NavigationManager.CurrentScreen.GetComponentsInChildren<Collider>();
			foreach (Collider c in colliders)
			{
				c.enabled = false;
				_collidersListDisabled.Add(c);
			}
		}
	
		// Toutes les bannières on disable
		TopBannerScreenEvents topbanner = (TopBannerScreenEvents) UnityEngine.Object.FindObjectOfType(typeof(TopBannerScreenEvents));
		
		if (topbanner)
		{
			Collider[] colliders = topbanner.GetComponentsInChildren<Collider>();
			
			foreach (Collider c in colliders)
			{
				c.enabled = false;
				_collidersListDisabled.Add(c);
			}
		}
		
		NavigationBar naviBar = (NavigationBar) UnityEngine.Object.FindObjectOfType(typeof(NavigationBar));
		
		if (naviBar)
		{
			Collider[] colliders = naviBar.GetComponentsInChildren<Collider>();
			
			foreach (Collider c in colliders)
			{
				c.enabled = false;
				_collidersListDisabled.Add(c);
			}
		}
	}

	private static void RestoreColliders()
	{
		foreach (Collider c in _collidersListDisabled)
		{
			c.enabled = true;
		}

		_collidersListDisabled.Clear();
	}

	/// <summary>
	/// Suspended priority popups are resumed last in, first out, before any waiting request is
	/// shown, and waiting requests are shown first in, first out.
	/// </summary>
	public static void OnPopupFinished()
	{
		if (_activatedpopup.Count > 0)
		{
			_CurrentPopup = _activatedpopup[_activatedpopup.Count - 1];
			_CurrentPopup.transform.localPosition = _CurrentPopup.startPos;
			_activatedpopup.RemoveAt(_activatedpopup.Count - 1);
		}
		else if (_waitingPopup.Count > 0)
		{
			ShowPopup (_waitingPopup[0].popup, _waitingPopup[0].parent, _waitingPopup[0].args);
			_waitingPopup.RemoveAt(0);
		}
		else
		{
			_bDisplayingPopup = false;
			
			if (AllPopupAreFinished != null)
				AllPopupAreFinished();
		}
		
	}
	
	/// <summary>
	/// The block after the if runs whenever a floating text is already showing, appending the
	/// request to the waiting list.
	/// </summary>
	public static bool AskForFloatingText(SkippableFloatingText floatingText, Transform parent, string text)
	{
		if (!_bDisplayingFloatingText)
		{
			ShowFloatingText(floatingText, parent, text);
			_bDisplayingFloatingText = true;

			return true;
		}
		{
			WaitingFloatingText waiting = new WaitingFloatingText();
			
			waiting.parent = parent;
			waiting.floatingText = floatingText;
			waiting.text = text;
			
			_waitingFloatingTexts.Add (waiting);
			
			return false;
		}
	}
	
	/// <summary>
	/// Same instantiation rules as ShowPopup, but with no collider, position or destroy flag;
	/// MoveIn starts the text, and the ad banner is hidden as with popups.
	/// </summary>
	private static void ShowFloatingText(SkippableFloatingText floatingText, Transform parent, string text)
	{
		SkippableFloatingText instFloatingText;
		if (parent != null)
		{
		
		 	SkippableFloatingText floatingtextInstance = MonoBehaviour.Instantiate(floatingText) as SkippableFloatingText;
			floatingtextInstance.transform.parent = parent;
			
			if (floatingtextInstance)
			{
				UIPanel panel = floatingtextInstance.GetComponent<UIPanel>();
				if (panel)
				{	
					panel.transform.localScale = Vector3.one;
				}
				
				instFloatingText = floatingtextInstance;
			}
			else
			{
				Debug.LogError ("[FloatingText] Error when instantiating floatingText");
				return;
			}
		}
		else
		{
			instFloatingText = floatingText;
		}
		
		if (!instFloatingText.gameObject.activeInHierarchy)
			NavigationManager.SetActiveState(instFloatingText.transform, true);
		
		instFloatingText.MoveIn(text);
		Valbezo.Ads.Instance.HideBanner();
	}
	
	/// <summary>
	/// Shows the oldest waiting text, or clears the flag and raises AllFloatingTextAreFinished when
	/// none remain.
	/// </summary>
	public static void OnFloatingTextFinished()
	{
		if (_waitingFloatingTexts.Count > 0)
		{
			ShowFloatingText (_waitingFloatingTexts[0].floatingText, _waitingFloatingTexts[0].parent, _waitingFloatingTexts[0].text);
			_waitingFloatingTexts.RemoveAt(0);
		}
		else
		{
			_bDisplayingFloatingText = false;

			if (AllFloatingTextAreFinished != null)
				AllFloatingTextAreFinished();
		}
		
	}
}

using UnityEngine;

/// <summary>
/// A button that switches screens: a tap leaves the current screen for _destination, or goes back to the
/// previous screen when no destination is set (in a mission: closes the current panel).
/// The exit button of a screen (_isExitButton) is also what Android's back key presses (NavigationManager).
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class UINavigation : MonoBehaviour
{
	public bool _isExitButton = false;

	[SerializeField]
	private UIPanel _destination = null;

	[SerializeField]
	private ETransitionType _transitionType = ETransitionType.FromRight;

	void OnClick()
	{
		UIPanel source = NavigationManager.CurrentScreen;
		if (source == null)
		{
			Debug.LogError("[UINavigation] " + name + ": no current screen to leave");
			return;
		}

		Debug.Log("[UINavigation] " + name + ": " + source.name + " -> " + (_destination != null ? _destination.name : "back"));
		NavigationManager.LaunchSwitchStatic(source, _destination, _transitionType);
	}
}

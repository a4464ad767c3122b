using UnityEngine;

// be sure that there is only one SplashScreen by level ..
public class SplashScreenEvents : MonoBehaviour {

	public UIPanel               _GoDirectlyToThatPanel; // the panel to switch to when going back to the main menu


    /// <summary>
    /// Static, so shared by all instances for the whole run: the first enable shows the splash,
    /// later ones jump to the panel.
    /// </summary>
    private static bool _bSplashScreenDisplayed = false;

    public void OnEnable()
    {
        if (!_bSplashScreenDisplayed)
        {
            _bSplashScreenDisplayed = true;
        }
        else
        {
            if (_GoDirectlyToThatPanel)
            {
                NavigationManager.SetActiveState(this.transform, false);
                NavigationManager.SetActiveState(_GoDirectlyToThatPanel.transform, true);
                // The panel gets onSwitchFinished as if it were reached through normal navigation.
                _GoDirectlyToThatPanel.SendMessage("onSwitchFinished");
            }
        }
    }

}

/*
 * When the switch to the title screen finishes, shows the top banner and hides the bottom one.
 */
using UnityEngine;

public class StartMenuScreen : MonoBehaviour {

    private void onSwitchFinished()
    {
        NavigationManager.Instance.AskForBannerChangeState(NavigationManager.EBanner.TopBanner, true);
        NavigationManager.Instance.AskForBannerChangeState(NavigationManager.EBanner.BottomBanner, false);
    }
}

/*
 * Hides the bottom banner while the stats menu is enabled, and re-reads every active StatsFormater
 * under it when the switch message onSwitchMiddle arrives.
 */
using UnityEngine;

public class StatsMenu : MonoBehaviour {
    private void OnEnable()
    {
        NavigationManager.Instance.AskForBannerChangeState(NavigationManager.EBanner.BottomBanner, false);
    }
   
    void OnDisable()
    {
    }

    private void onSwitchMiddle()
    {
        // GetComponentsInChildren skips inactive children here, so their labels are not refreshed.
        StatsFormater[] formaterArray = GetComponentsInChildren<StatsFormater>();
        foreach (StatsFormater statFormater in formaterArray)
        {
            statFormater.Init();
        }
    }

}

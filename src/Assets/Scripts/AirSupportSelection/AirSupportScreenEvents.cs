/*
 * Prepares the air support screen each time its panel switches in. The items are initialised only
 * once, through the guarded Init, and then every item refreshes. In game the back button shows;
 * otherwise it is hidden and the bottom banner is requested.
 */
using UnityEngine;

public class AirSupportScreenEvents : MonoBehaviour {

	private bool _hasBeenInitiliazed = false;
    public UIButton backButton;

    void onSwitchMiddle()
    {
        Init();
        if (ValbezoGame.IsInGame())
        {
            backButton.gameObject.SetActive(true);
        }
        else
        {
            
            backButton.gameObject.SetActive(false);
            NavigationManager.Instance.AskForBannerChangeState(NavigationManager.EBanner.BottomBanner, true);
        }

        foreach (AirSupportItem asi in GetComponentsInChildren<AirSupportItem>())
            asi.Refresh();
    }

    public void Init()
    {
        if (_hasBeenInitiliazed)
        {
            return;
        }
        foreach (AirSupportItem asi in GetComponentsInChildren<AirSupportItem>())
            asi.Init();
        _hasBeenInitiliazed = true;
    }
}

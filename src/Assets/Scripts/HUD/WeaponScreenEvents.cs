using UnityEngine;

/// <summary>
/// The weapons screen, in the menus and as the in-game weapons panel: a weapon card's upgrade button opens the
/// upgrade screen (upgradePanel) for that weapon. In a mission its back button closes the panel; in the menus
/// the tab bar is there instead.
/// </summary>
public class WeaponScreenEvents : MonoBehaviour
{
    public UpgradeScreen upgradePanel;
    public UIButton backButton;

    void onSwitchMiddle()
    {
        if (ValbezoGame.IsInGame())
        {
            backButton.gameObject.SetActive(true);
        }
        else
        {
            backButton.gameObject.SetActive(false);
            NavigationManager.Instance.AskForBannerChangeState(NavigationManager.EBanner.BottomBanner, true);
        }
    }

    // NGUI message of a weapon card's upgrade button; the card is named after its weapon's shop item.
    void OnUpgradeClick(GameObject button)
    {
        AbstractWeapon.EWeapon weapon = WeaponOfCard(button.transform);
        if (weapon == AbstractWeapon.EWeapon.E_NONE)
        {
            Debug.LogError("[WeaponScreenEvents] " + button.name + " is not in a weapon card");
            return;
        }

        upgradePanel.SetWeapon(weapon);
        NavigationManager.LaunchSwitchStatic(GetComponent<UIPanel>(), upgradePanel.GetComponent<UIPanel>(), ETransitionType.FromRight);
    }

    private AbstractWeapon.EWeapon WeaponOfCard(Transform button)
    {
        for (Transform t = button; t != null && t != transform; t = t.parent)
        {
            int index = System.Array.FindIndex(AbstractWeapon.weaponInfoByWeaponType, weaponInfo => weaponInfo.name == t.name);
            if (index >= 0)
            {
                return (AbstractWeapon.EWeapon)index;
            }
        }
        return AbstractWeapon.EWeapon.E_NONE;
    }
}

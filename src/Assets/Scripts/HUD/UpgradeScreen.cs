using System.Linq;
using UnityEngine;

/// <summary>
/// The upgrades of one weapon, reached from the weapons screen: one row for each upgrade of
/// AbstractWeapon.weaponInfoByWeaponType, showing its icon ("Sprite_Upgrade") and its shop price entry with
/// the buy button. The back button returns to backButtonDestination: the in-game HUD sets its weapons panel;
/// in the menus it is not set, and back follows the navigation history.
/// </summary>
public class UpgradeScreen : MonoBehaviour
{
    public UIPanel backButtonDestination;

    private AbstractWeapon.EWeapon _weapon = AbstractWeapon.EWeapon.E_NONE;

    // The weapon whose upgrades to show (WeaponScreenEvents, before switching here).
    public void SetWeapon(AbstractWeapon.EWeapon weapon)
    {
        _weapon = weapon;
    }

    // The screen is shown (and all its children activated): the rows take the upgrades of the weapon.
    void onSwitchMiddle()
    {
        AbstractWeapon.WeaponInfo weaponInfo = AbstractWeapon.weaponInfoByWeaponType[(int)_weapon];
        SerializedPriceEntry[] rows = GetComponentsInChildren<SerializedPriceEntry>(true);

        int row = 0;
        foreach (AbstractWeapon.UpgradeInfo upgrade in weaponInfo)
        {
            if (row >= rows.Length)
            {
                Debug.LogError("[UpgradeScreen] Not enough rows for the upgrades of " + weaponInfo.name);
                break;
            }

            rows[row].ShopEntryName = upgrade.name;

            UISprite icon = rows[row].GetComponentsInChildren<UISprite>(true).FirstOrDefault(sprite => sprite.name.Equals("Sprite_Upgrade"));
            if (icon != null)
            {
                icon.spriteName = upgrade.upradeSpriteName;
            }
            ++row;
        }

        for (; row < rows.Length; ++row)
        {
            rows[row].gameObject.SetActive(false);
        }
    }

    // NGUI message of the back button.
    void OnBackClick()
    {
        NavigationManager.LaunchSwitchStatic(GetComponent<UIPanel>(), backButtonDestination, ETransitionType.FromLeft);
    }
}

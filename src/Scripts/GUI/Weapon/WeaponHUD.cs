/*
 * Serializable group of UI references for one weapon: ammo label, active and inactive icons, and
 * loading bar.
 */
using UnityEngine;

[System.Serializable]
public class WeaponHUD 
{
    public  UILabel         AmmoCount;
    public  UISprite        WeaponActive;
    public  UISprite        WeaponInactive;
    public  UIFilledSprite  WeaponLoadingBar;
    public  UISprite        WeaponLoadingBarBackground;
}

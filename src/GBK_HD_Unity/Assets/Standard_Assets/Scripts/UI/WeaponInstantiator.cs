/*
 * Spawns the weapon prefabs for the tap, long press, double long press and two-finger slide slots
 * as children of this object, and writes the final choice back to MissionVariables. Awake reads
 * the equipped weapons; if MissionVariables is missing or not initialized, it logs an error and
 * uses fixed defaults. It checks each weapon against its slot type, maps those that pass to
 * prefabs through WeaponToPrefab, and instantiates them. On Map_04b the double long press slot is
 * switched to the flamethrower, and a scene-exit handler restores the earlier weapon.
 */
using UnityEngine;

public class WeaponInstantiator : MonoBehaviour
{
    [SerializeField]
    AbstractWeapon.EWeapon _tapWeapon = AbstractWeapon.EWeapon.E_SIMPLERIFLE;
    [SerializeField]
    AbstractWeapon.EWeapon _longpressWeapon = AbstractWeapon.EWeapon.E_MORTAR;
    [SerializeField]
    AbstractWeapon.EWeapon _doublelongpressWeapon = AbstractWeapon.EWeapon.E_MACHINEGUN;
    [SerializeField]
    AbstractWeapon.EWeapon _doubleslideWeapon;

    [SerializeField]
    GameObject _simpleRifle;
    [SerializeField]
    GameObject _shotGun;
    [SerializeField]
    GameObject _mortar;
    [SerializeField]
    GameObject _grenade;
    [SerializeField]
    GameObject _machinegun;
    [SerializeField]
    GameObject _flamethrower;
    [SerializeField]
    GameObject _napalm;
    [SerializeField]
    GameObject _bombtrail;

    /// <summary>
    /// Holds the double long press weapon that was equipped before Map_04b replaced it; stays
    /// E_NONE unless Awake ran on that map.
    /// </summary>
    AbstractWeapon.EWeapon _doubleLongPressEquippedWeaponBeforeDedeLaBraise = AbstractWeapon.EWeapon.E_NONE;

    /// <summary>
    /// Returns null for E_NONE or any unlisted value; Awake calls it only for weapons that passed
    /// the slot check.
    /// </summary>
    GameObject WeaponToPrefab(AbstractWeapon.EWeapon weapon)
    {
        switch (weapon)
        {
            case AbstractWeapon.EWeapon.E_SIMPLERIFLE:
                return _simpleRifle;
            case AbstractWeapon.EWeapon.E_SHOTGUN:
                return _shotGun;
            case AbstractWeapon.EWeapon.E_MORTAR:
                return _mortar;
            case AbstractWeapon.EWeapon.E_GRENADE:
                return _grenade;
            case AbstractWeapon.EWeapon.E_MACHINEGUN:
                return _machinegun;
            case AbstractWeapon.EWeapon.E_FLAMETHROWER:
                return _flamethrower;
            case AbstractWeapon.EWeapon.E_NAPALM:
                return _napalm;
            case AbstractWeapon.EWeapon.E_BOMBTRAIL:
                return _bombtrail;
            default:
                return null;
        }
    }

    void Awake()
    {
        AbstractWeapon.EWeapon tapWeapon;
        AbstractWeapon.EWeapon longWeapon;
        AbstractWeapon.EWeapon doubleLongWeapon;
        AbstractWeapon.EWeapon doubleSlideWeapon;

        if (MissionVariables.Instance != null && MissionVariables.Instance.Init)
        {
            tapWeapon = MissionVariables.EquippedTapWeapon;
            longWeapon = MissionVariables.EquippedLongPressWeapon;

            // The previous weapon is saved before the override so the exit handler can restore it,
            // and the handler is subscribed only on this map.
            if(LoadingSceneManager.CurrentLevelName.Equals("Map_04b"))
            {
                _doubleLongPressEquippedWeaponBeforeDedeLaBraise = MissionVariables.EquippedDoubleLongPressWeapon;
                doubleLongWeapon = AbstractWeapon.EWeapon.E_FLAMETHROWER;
                InGameScene.StartExitInGameSceneEvent += ResetEquippedDoubleLongPressWeapon;
            }
            else
            {
                doubleLongWeapon = MissionVariables.EquippedDoubleLongPressWeapon;
            }

            doubleSlideWeapon = MissionVariables.EquippedDoubleFingerSlideWeapon;
        }
        else
        {
            Debug.LogError("[WeaponInstantiator] MissionVariables are not initialized! should not happen! Defaulting weapons");

            tapWeapon = AbstractWeapon.EWeapon.E_SIMPLERIFLE;
            longWeapon = AbstractWeapon.EWeapon.E_MORTAR;
            doubleLongWeapon = AbstractWeapon.EWeapon.E_MACHINEGUN;
            doubleSlideWeapon = AbstractWeapon.EWeapon.E_NAPALM;
        }



        // A weapon whose type does not match its slot becomes E_NONE. For example, a long press
        // weapon found in the tap slot is neither spawned nor kept equipped.
        if (AbstractWeapon.GetWeaponTypeByWeapon(tapWeapon) != AbstractWeapon.EWeaponType.E_TAP)
        {
            tapWeapon = AbstractWeapon.EWeapon.E_NONE;
        }
        if (AbstractWeapon.GetWeaponTypeByWeapon(longWeapon) != AbstractWeapon.EWeaponType.E_LONGPRESS)
        {
            longWeapon = AbstractWeapon.EWeapon.E_NONE;
        }
        if (AbstractWeapon.GetWeaponTypeByWeapon(doubleLongWeapon) != AbstractWeapon.EWeaponType.E_DOUBLELONGPRESS)
        {
            doubleLongWeapon = AbstractWeapon.EWeapon.E_NONE;
        }
        if (AbstractWeapon.GetWeaponTypeByWeapon(doubleSlideWeapon) != AbstractWeapon.EWeaponType.E_DOUBLEFINGERSLIDE)
        {
            doubleSlideWeapon = AbstractWeapon.EWeapon.E_NONE;
        }

        if (tapWeapon != AbstractWeapon.EWeapon.E_NONE)
        {
            GameObject go = Instantiate(WeaponToPrefab(tapWeapon)) as GameObject;
            go.transform.parent = transform;
        }

        if (longWeapon != AbstractWeapon.EWeapon.E_NONE)
        {
            GameObject go = Instantiate(WeaponToPrefab(longWeapon)) as GameObject;
            go.transform.parent = transform;
        }

        if (doubleLongWeapon != AbstractWeapon.EWeapon.E_NONE)
        {
            GameObject go = Instantiate(WeaponToPrefab(doubleLongWeapon)) as GameObject;
            go.transform.parent = transform;
        }

        if(doubleSlideWeapon != AbstractWeapon.EWeapon.E_NONE)
        {
            GameObject go = Instantiate(WeaponToPrefab(doubleSlideWeapon)) as GameObject;
            go.transform.parent = transform;
        }      
        
        // Writing back stores the checked choice, so dropped slots read E_NONE afterwards. On
        // Map_04b the double long press slot holds the flamethrower, or E_NONE if it failed the
        // check, until the exit handler runs.
        MissionVariables.EquippedTapWeapon = tapWeapon;
        MissionVariables.EquippedLongPressWeapon = longWeapon;
        MissionVariables.EquippedDoubleLongPressWeapon = doubleLongWeapon;
        MissionVariables.EquippedDoubleFingerSlideWeapon = doubleSlideWeapon;

    }

    void ResetEquippedDoubleLongPressWeapon()
    {
        // Unsubscribing first makes the handler restore the saved weapon only once, even if the
        // exit event fires again.
        InGameScene.StartExitInGameSceneEvent -= ResetEquippedDoubleLongPressWeapon;
        MissionVariables.EquippedDoubleLongPressWeapon = _doubleLongPressEquippedWeaponBeforeDedeLaBraise;
    }
}

/*
 * Serializable damage settings: an ammo type, an effect power type and an inclusive damage range
 * that is sampled anew on every read of Damage.
 */
using System;
using UnityEngine;

[Serializable]
public class DamageProperties
{
    [SerializeField]
    AmmoType _ammoType;

    [SerializeField]
    FXManager.powerType _powerType = FXManager.powerType.E_SIMPLERIFLE;

    [SerializeField]
    int _damageMin = 40;
    [SerializeField]
    int _damageMax = 60;

    /// <summary>
    /// One shared instance for building damage with min and max at int.MaxValue; a change through
    /// its setters reaches every user.
    /// </summary>
    public static DamageProperties buildingDamages = InitBuildingDamages();

    static DamageProperties InitBuildingDamages()
    {
        DamageProperties ret = new DamageProperties();
        ret._powerType = FXManager.powerType.E_MACHINEGUN;
        ret._damageMin = int.MaxValue;
        ret._damageMax = int.MaxValue;
        ret.ammoType = AmmoType.E_BROKEN_BUILDING;

        return ret;
    }

    //Getter / setters
    public int DamageMin
    {
        get { return _damageMin; }
        set { _damageMin = value; }
    }

    public int DamageMax
    {
        get
        {
            return _damageMax;
        }
        set
        {
            _damageMax = value;
        }
    }

    public int Damage
    {
        get
        {
            // Random.Range with ints excludes its upper bound, so 1 is added: min 40 and max 60
            // call Range(40, 61), giving 40 to 60. At int.MaxValue the add is skipped to avoid
            // overflow.
            int ret = UnityEngine.Random.Range(_damageMin, _damageMax < int.MaxValue ? _damageMax + 1 : _damageMax);
            return ret;
        }
    }

    public AmmoType ammoType
    {
        get { return _ammoType; }
        set { _ammoType = value; }
    }

    public FXManager.powerType powerType
    {
        get
        {
            return _powerType;
        }
    }
}

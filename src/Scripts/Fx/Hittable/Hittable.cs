/*
 * HittableProperties stores clamped current and maximum hit points plus an armor type, and
 * Hittable builds a damage model on top of it. Hit scales incoming damage by a cover ratio and an
 * armor-versus-ammo table and subtracts it. It then calls SpecificDeath or SpecificHit for
 * subclasses and finally raises HitPointHasChanged. Heal, Resurect and Kill follow the same
 * pattern, and deaths are announced on both a per-instance event and a static global one.
 */
using UnityEngine;

[System.Serializable]
public class HittableProperties
{
    [SerializeField]
    int                 _maxHp = 20;
    [SerializeField]
    int                 _currentHp = 20;
    [SerializeField]
    HittableArmorType   _armorType = HittableArmorType.E_INFANTRY;

    public int hitPoint
    {
        get { return _currentHp; }
        // Clamped to [0, _maxHp], so excess damage stops at 0 and heals cap at the maximum; e.g. 5
        // hp minus 8 damage gives 0.
        set { _currentHp = Mathf.Clamp(value, 0, _maxHp); }
    }

    public int maxHitPoint
    {
        get { return _maxHp; }
        // Lowering the maximum trims current hit points down to it, while raising it leaves them
        // unchanged.
        set 
        { 
            _maxHp = value;
            if (_currentHp > _maxHp)
                _currentHp = _maxHp;

        }
    }


    public float HitPointRatio
    {
        // Float division, so 15 of 20 gives 0.75 instead of integer 0.
        get { return (float)_currentHp / (float)_maxHp; }
    }


    public HittableArmorType armorType
    {
        get { return _armorType; }
    }


    public void ResetHitPoint()
    {
        _currentHp = _maxHp;
    }

}

public abstract class Hittable : MonoBehaviour
{
	[System.Serializable]
	public class ScoreProperties
	{
		public bool participateInScore = true;
    	public int numberOfPoint = 10;
	}
    
	#region variables
   
    private         bool                _covered;

    public          HittableProperties  hitPointProperties;

    public          ScoreProperties     scoreProperties;

    [HideInInspector]
    public bool takesDamage = true;


    #endregion

    public delegate void onHitPointChangedCallback(Hittable obj);
    public event onHitPointChangedCallback HitPointHasChanged;

    public static event System.Action<Hittable> onHittableDiedGlobalEvent;

    public event System.Action<Hittable> onHittableDiedEvent;

    #region functions Unity API

    void Awake()
    {
        // Starts at full health, replacing the serialized current hit points.
        hitPointProperties.ResetHitPoint();
    }

    #endregion

    #region Public Functions

    private float CoverRatio(DamageProperties info)
    {
        // Cover reduces only machine-gun damage or hits without info; other ammo types reach
        // covered targets at full strength.
        if (_covered)
            if (info == null || info.ammoType == AmmoType.E_MACHINE_GUN)
                return StaticGameData.coverDamageRatio;

        return 1f;
    }

    private float ArmorDamageTypeRatio(DamageProperties info)
    {
        if (info == null)
        {
            Debug.LogError("Hittable : null HitterInfo!");
            return 1f;
        }
            

        // Table indexed by the numeric values of [armor type, ammo type].
        return StaticGameData.damageRatioPerArmorDamageType[(int)hitPointProperties.armorType, (int)info.ammoType];
    }

    public void Hit(DamageProperties info)
    {
        // Dead targets ignore hits entirely and raise no events.
        if (!IsAlive)
            return;

        if (takesDamage == true)
        {
            int damage = info.Damage;
            // Truncated toward zero after both ratios; e.g. 10 damage with ratios 0.5 and 0.3
            // gives 1.5, stored as 1.
            damage = (int)(damage * CoverRatio(info) * ArmorDamageTypeRatio(info));
            if (info.ammoType == AmmoType.E_PIERCING && _covered == true)
            {
                if (Valbezo.AchievementsLeaderboards.instance != null)
                {
                    Valbezo.AchievementsLeaderboards.instance.UnlockAchievements(Valbezo.E_ACHIEVEMENTS.E_ACHIEVEMENT_08);
                }
            }
            hitPointProperties.hitPoint -= damage;
        }

        // Checked after damage; with takesDamage false the target stays alive, and SpecificHit
        // still runs.
        if (!IsAlive)
        {
            // The died events are raised before SpecificDeath, so listeners see zero hit points
            // before the subclass death handling has run.
            RaiseOnHittableDiedEvent();
            SpecificDeath(info);
        }
        else
        {
            SpecificHit(info);

        }

        if (HitPointHasChanged != null)
            HitPointHasChanged(this);
    }

    public void Heal(int amount)
    {
        if (!IsAlive)
            return;

        hitPointProperties.hitPoint += amount;

        SpecificHeal();

        if (HitPointHasChanged != null)
            HitPointHasChanged(this);
    }

    public void Resurect(int amount)
    {
        // Only dead hittables can be resurrected; the amount goes through the hit point clamp, so
        // 0 or less leaves the target dead.
        if (IsAlive)
        {
            Debug.LogError("Attempt to resurect an alive hittable.");
            return;
        }

        hitPointProperties.hitPoint += amount;

        SpecificResurrect();

        if (HitPointHasChanged != null)
            HitPointHasChanged(this);
    }

    public void ResurectWithRatio(float maxHpRatio)
    {
        // Truncates; e.g. a max of 20 with a ratio of 0.25 gives 5 hp, while a ratio under 0.05
        // gives 0 and leaves the target dead.
        Resurect((int)(hitPointProperties.maxHitPoint * maxHpRatio));
    }

    public void Kill(DamageProperties info)
    {
        // Skips the alive check, so killing an already dead hittable raises the died events and
        // SpecificDeath again.
        hitPointProperties.hitPoint = 0;

        RaiseOnHittableDiedEvent();
        SpecificDeath(info);

        if (HitPointHasChanged != null)
            HitPointHasChanged(this);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Life is defined only by hit points above zero.
    /// </summary>
    public bool IsAlive
    {
        get { return hitPointProperties.hitPoint > 0; }
    }

    public bool Covered
    {
        get { return _covered; }
        set { _covered = value; }
    }

    #endregion

    #region Specific implementation

    public virtual void SpecificHit(DamageProperties info)
    {
    }

    public virtual void SpecificDeath(DamageProperties info)
    {

    }

    public virtual void SpecificHeal()
    {

    }

    public virtual void SpecificResurrect()
    {

    }

    #endregion

    #region Events

    void RaiseOnHittableDiedEvent()
    {
        if (onHittableDiedGlobalEvent != null)
            onHittableDiedGlobalEvent(this);

        if (onHittableDiedEvent != null)
            onHittableDiedEvent(this);
    }

    #endregion

}

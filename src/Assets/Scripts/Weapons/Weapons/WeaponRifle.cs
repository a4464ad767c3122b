/*
 * Rifle built on WeaponTapProjectile that adds four upgrades selected through Upgrade: a longer
 * range, piercing ammunition, fragmentation and higher damage. When a bullet hits,
 * ExtraBulletHasHit plays the upgraded-damage effect if that upgrade is active. With fragmentation
 * active, it also starts a sphere trigger at the impact. When that trigger's detection is done, up
 * to two distinct detected targets are each shot with a fragment that deals a fixed fraction of
 * the bullet damage. If no fragment projectile is available, the damage is applied directly.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Projectiles throw directionnal tangent to their parabolic curve toward ground.
/// When first target is met, on hit effect is triggered.
/// A stock of ammo is defined. Each shot consume an ammo, no degat if no ammo
/// </summary>
public class WeaponRifle:WeaponTapProjectile
{
    #region editor fields
    [SerializeField]
    private int _upgradedDamage = 16;
    [SerializeField]
    private Pool _upgradedDamageFxPool = new Pool();
    [SerializeField]
    private RangeProperties _upgradedRange = new RangeProperties();
    /// <summary>
    /// Fraction of bullet damage dealt by each fragment, truncated to an int.
    /// </summary>
    [SerializeField]
    private float _fragmentationDamageRatio = 0.5f;
    [SerializeField]
    private float _fragmentationDetectionRadius = 10.0f;
    [SerializeField]
    private Pool _fragmentationPool = new Pool();
    #endregion editor fields

    
    #region variables
    private bool _fragmentation = false;
    private bool _damageUpgraded = false;
    private DamageProperties _fragmentationDamage = new DamageProperties();
    #endregion variables

    #region properties
    public override AbstractWeapon.EWeapon Type { get { return AbstractWeapon.EWeapon.E_SIMPLERIFLE; } }
    #endregion properties

    #region upgrades

    private void ActivateFragmentationDetector(GameObject go)
    {
        go.GetComponent<SphereCollider>().radius = _fragmentationDetectionRadius;
        Pool.ActivateBasicFunction(go);
    }

    protected override void ExtraStart()
    {
        _fragmentationPool.Start(this.gameObject, Pool.DeactivateBasicFunction, ActivateFragmentationDetector, Pool.DeactivateBasicFunction);
        _upgradedDamageFxPool.Start(this.gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
        // Fragment damage is derived once here from the inherited damage: with a minimum of 7 and
        // a ratio of 0.5, 3.5 truncates to 3. E_DAMAGE_IMPROVED recomputes it later.
        _fragmentationDamage.DamageMin = (int)(_damage.DamageMin * _fragmentationDamageRatio);
        _fragmentationDamage.DamageMax = (int)(_damage.DamageMax * _fragmentationDamageRatio);
    }

    protected override void ExtraShoot(Vector3 start, Vector3 end, Hittable hittable)
    {

    }

    /// <summary>
    /// Before the fragmentation trigger starts, the directly hit target, if any, is passed to the
    /// detector's AddRejected.
    /// </summary>
    protected override void ExtraBulletHasHit(GameObject sender, Transform target) // Upgrades : damage, fragmentation
    {
        if (_damageUpgraded)
        {
            GameObject fxGameObj = _upgradedDamageFxPool.GetInstance();
            if (fxGameObj != null)
            {
                fxGameObj.transform.position = sender.transform.position;
                fxGameObj.GetComponent<SimpleFx>().StartFx(simpleFx =>
                {
                    _upgradedDamageFxPool.DisposeInstance(simpleFx);
                });
            }
        }

        if (_fragmentation)
        {
            GameObject detectObj = _fragmentationPool.GetInstance();
            if (detectObj != null)
            {
                TriggersAreaDetection detection = detectObj.GetComponent<TriggersAreaDetection>();
                if (target != null)
                {
                    detection.AddRejected(target.GetComponent<Hittable>());
                }
                detection.transform.position = sender.transform.position;
                detection.StartTrigger(FragmentationDetectionDone, true);
            }
        }
    }

    private void FragmentationDetectionDone(TriggersAreaDetection sender)
    {
        List<Hittable> targets = sender.Detect();
        sender.StopTrigger();
        // With zero targets nothing is fired, one target gets one fragment, and two or more get
        // exactly two fragments.
        if (targets.Count == 1)
        {
            ShootAFragment(sender.transform.position, targets[0].transform.position, targets[0]);
        }
        else if (targets.Count >= 2)
        {
            // Picks two different indices. The second is drawn from count - 1 values and shifted
            // up past the first. For example, with count 3 and first 1, a draw of 1 becomes 2,
            // while a draw of 0 stays 0.
            int firstindex = UnityEngine.Random.Range(0, targets.Count);
            int second = UnityEngine.Random.Range(0, targets.Count - 1);
            if (second >= firstindex)
            {
                ++second;
            }
            ShootAFragment(sender.transform.position, targets[firstindex].transform.position, targets[firstindex]);
            ShootAFragment(sender.transform.position, targets[second].transform.position, targets[second]);
        }
        // when no target, nothing to do
            
        _fragmentationPool.DisposeInstance(sender.gameObject);
    }

    /// <summary>
    /// Uses the piercing bullet pool after the piercing upgrade. When the pool is empty, the
    /// fragment damage lands at once at the target's position, so a fragment is never lost.
    /// </summary>
    private void ShootAFragment(Vector3 start, Vector3 end, Hittable hittable)
    {
        Pool bulletPool = _piercing ? _piercingBulletPool : _bulletPool;
        GameObject fragmentObj = bulletPool.GetInstance();
        if (fragmentObj != null)
        {
            PowerProjectileDirectionnal proj = fragmentObj.GetComponent<PowerProjectileDirectionnal>();
            proj.SetTarget(hittable.transform);
            proj.SetSource(start);
            proj.StartFx(
                sender =>
                {
                    bulletPool.DisposeInstance(sender);
                }
                , FragmentHasHit
                ); 
        }
        else
        {
            DamageHittableWithFragment(hittable, hittable.transform.position);
        }
    }

    /// <summary>
    /// Damages the target the fragment was aimed at, read back from the projectile, at the
    /// projectile's position.
    /// </summary>
    private void FragmentHasHit(GameObject sender)
    {
        Transform hitts = sender.GetComponent<PowerProjectileDirectionnal>().TransformTarget;
        DamageHittableWithFragment(hitts.GetComponent<Hittable>(), sender.transform.position);
    }
    /// <summary>
    /// A null target skips the damage, but the upgraded-damage effect is still played at the
    /// position.
    /// </summary>
    private void DamageHittableWithFragment(Hittable target, Vector3 position)
    {
        if (target != null)
        {
            target.GetComponent<Hittable>().Hit(_fragmentationDamage);
        }

        if (_damageUpgraded)
        {
            GameObject fxGameObj = _upgradedDamageFxPool.GetInstance();
            if (fxGameObj != null)
            {
                fxGameObj.transform.position = position;
                fxGameObj.GetComponent<SimpleFx>().StartFx(simpleFx =>
                {
                    _upgradedDamageFxPool.DisposeInstance(simpleFx);
                });
            }
        }
    }

    /// <summary>
    /// E_DAMAGE_IMPROVED fixes both minimum and maximum at _upgradedDamage, 16 by default, giving
    /// fragments (int)(0.5 × 16) = 8. E_PIERCING_BULLETS changes the ammo type of both bullet and
    /// fragment damage and switches fragments to the piercing pool. Any other upgrade only logs an
    /// error.
    /// </summary>
    public override void Upgrade(AbstractWeapon.EUpgradeType eUpgrade)
    {
        switch(eUpgrade)
        {
            case EUpgradeType.E_RANGE_IMPROVED:
                _range = _upgradedRange;
                break;
            case EUpgradeType.E_PIERCING_BULLETS:
                _damage.ammoType = AmmoType.E_PIERCING;
                _fragmentationDamage.ammoType = AmmoType.E_PIERCING;
                _piercing = true;
                break;
            case EUpgradeType.E_FRAGMENTATION_BULLET:
                _fragmentation = true;
                break;
            case EUpgradeType.E_DAMAGE_IMPROVED:
                _damage.DamageMax = _upgradedDamage;
                _damage.DamageMin = _upgradedDamage;
                _fragmentationDamage.DamageMax = (int)(_fragmentationDamageRatio * _upgradedDamage);
                _fragmentationDamage.DamageMin = (int)(_fragmentationDamageRatio * _upgradedDamage);
                _damageUpgraded = true;
                break;
            default:
                Debug.LogError("This weapon ( " + this.Type + " ) does not support " + eUpgrade);
                break;
        }
    }
    #endregion upgrades
}

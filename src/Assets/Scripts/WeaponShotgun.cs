/*
 * Fires a shotgun blast: the main shot is handled by WeaponTapProjectile, and a sphere trigger
 * placed at the impact point picks which nearby hittables also get a pellet. ExtraShoot takes a
 * TriggersAreaDetection from _detectionPool and sizes it by shot distance. When detection
 * finishes, DetectionDone rolls a geometric hit chance per hittable and sends pooled bullets to
 * the winners. It then sends the remaining pellets to random ground points inside the sphere and
 * returns the detection object to its pool. Upgrade swaps in the upgraded spread, bullet count,
 * reload time or piercing ammo, all of which DetectionDone reads on later shots.
 */
using System;
using UnityEngine;

public class WeaponShotgun : WeaponTapProjectile
{
    [Serializable]
    private class WideShotInfo
    {
        [SerializeField]
        private float _radiusAtStart = 5.0f;

        [SerializeField]
        private float _radiusAtMaxRange = 5.0f;
        private float _maxRadiusDividedByMaxRange = 10.0f;

        [SerializeField]
        private float _hitProbabilityMultiplier = 1.0f;

        public float HitProbabilityMultiplier
        {
            get { return _hitProbabilityMultiplier; }
        }

        public void Start(RangeData.ERange eMaxRange)
        {
            // Slope chosen so the radius grows by _radiusAtMaxRange over the full range; if
            // RangeDistance were 50, the slope is 5 / 50 = 0.1.
            _maxRadiusDividedByMaxRange = _radiusAtMaxRange / StaticGameData.ranges[(int)eMaxRange].RangeDistance;
        }

        public float Radius(float distance)
        {
            // With that slope, a shot landing 30 units away gets radius 5 + 30 * 0.1 = 8.
            return _radiusAtStart + (distance * _maxRadiusDividedByMaxRange);
        }
    }

    [SerializeField]
    private WideShotInfo _wideShotConfiguration = new WideShotInfo();

    [SerializeField]
    private WideShotInfo _upgradedWideShotConfiguration = new WideShotInfo();

    [SerializeField]
    private int _numberOfExtraBullets = 4;

    [SerializeField]
    private int _upgradedNumberOfExtraBullets = 8;

    [SerializeField]
    private float _upgradedReloadTime = 1.0f;

    [SerializeField]
    private Pool _detectionPool = new Pool();


    #region WeaponTapProjectile implementation

    public override AbstractWeapon.EWeapon Type
    {
        get { return AbstractWeapon.EWeapon.E_SHOTGUN; }
    }

    /// <summary>
    /// Extra initialization by sub classes.
    /// </summary>
    protected override void ExtraStart()
    {
        _wideShotConfiguration.Start(_range.eRange);
        // Both spreads get their slope here, so the upgraded one is ready when Upgrade switches to
        // it.
        _upgradedWideShotConfiguration.Start(_range.eRange);
        _detectionPool.Start(gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
    }

    /// <summary>
    /// Shooting the stuff.
    /// </summary>
    /// <param name="start">The start position of the shoot.</param>
    /// <param name="end">The end position of the shoot.</param>
    protected override void ExtraShoot(Vector3 start, Vector3 end, Hittable hittable)
    {
        TriggersAreaDetection detection = _detectionPool.GetInstance().GetComponent<TriggersAreaDetection>();
        detection.transform.position = end;
        // The detection sphere sits at the impact point and its radius follows the distance from
        // start to end.
        detection.GetComponent<SphereCollider>().radius = _wideShotConfiguration.Radius((end - start).magnitude);

        detection.AddRejected(hittable);
        // DetectionDone is the completion callback, and it hands this instance back to
        // _detectionPool.
        detection.StartTrigger(DetectionDone, true);
    }

    protected override void ExtraBulletHasHit(GameObject sender, Transform target)
    {
    }

    /// <summary>
    /// Called when the trigger detection has done its work.
    /// </summary>
    /// <param name="sender">Sender.</param>
    private void DetectionDone(TriggersAreaDetection sender)
    {
        // Every pellet starts at the bunker start point, and the spread axis runs from there to
        // the detection centre.
        Vector3 barrelPos = Bunker.Instance.GetStartPoint();
        Vector3 detectionPos = sender.transform.position;
        Vector3 directionDetection = (detectionPos - barrelPos).normalized;
        float radius = sender.GetComponent<SphereCollider>().radius;

        // Prepare effects
        float detectionSurface = (2.0f * Mathf.PI) * radius * radius;
        float atLeastOneProbabilityFactor = 2.0f / detectionSurface;

        // The piercing upgrade only changes which pool the extra pellets come from.
        Pool bulletPool = (_piercing) ? _piercingBulletPool : _bulletPool;

        int nShotsDone = 0;
        foreach (Hittable h in sender.Detect())
        {
            Collider collider = h.collider;
            if (collider == null)
            {
                collider = h.GetComponentInChildren<Collider>();
            }
            Vector3 colliderSize = collider.bounds.size;
            Vector3 colliderCenter = collider.bounds.center;

            float volume = colliderSize.x * colliderSize.y * colliderSize.z;
            // Radius of a sphere whose volume equals the bounds box (power 0.33333 ≈ cube root);
            // its hemisphere area is compared with the spread's.
            float averageRadius = Mathf.Pow((volume * 3.0f / (4.0f * Mathf.PI)), 0.33333f);
            float surface = 2.0f * Mathf.PI * averageRadius * averageRadius;

            float sqrDistFromDetection = (colliderCenter - detectionPos).sqrMagnitude;
            float distAlongDetectDirection = Vector3.Dot(colliderCenter - detectionPos, directionDetection);
            // Perpendicular distance from the collider centre to the spread axis, found by
            // Pythagoras from the full offset and its projection on the axis.
            float distFromLine = Mathf.Sqrt(sqrDistFromDetection - distAlongDetectDirection * distAlongDetectDirection);

            float coefP = -(2.0f / 3.0f) * Mathf.PI * averageRadius;
            // coefP is negative, so the line is largest on the axis and reaches zero at
            // averageRadius + radius. Example: averageRadius 1 and radius 5 give coefP ≈ −2.094
            // and coefQ ≈ 12.566.
            float coefQ = -coefP * (averageRadius + radius);

            // Approximate what would be the drop in shotgunShotArea / colliderArea depending on how far the object
            // way from the weapon from the projection of the collider on the trajectory to calulate a probability at least one
            // bullet would hit the target.
            // f(averageRadius + radius) == 0
            // With coefP and coefQ, f(d) = Clamp(coefP * d + coefQ, 0.0f, surface or detectionSurface);
            float hitNumberCoef = Mathf.Clamp((coefP * distFromLine) + coefQ, 0.0f, (surface < detectionSurface) ? surface : detectionSurface);

            float probaToHitOneBullet = hitNumberCoef * atLeastOneProbabilityFactor * _wideShotConfiguration.HitProbabilityMultiplier;
            // Continuing the example with distance 0: clamp to surface 6.283, per-pellet chance
            // 6.283 × 2 / 157.08 ≈ 0.08, and with 4 pellets the chance of at least one hit is 1 −
            // 0.92⁴ ≈ 0.284.
            float probaAtLeastOneBulletHits = 1.0f - Mathf.Pow(1.0f - probaToHitOneBullet, _numberOfExtraBullets);

            if (UnityEngine.Random.Range(0.0f, 1.0f) <= probaAtLeastOneBulletHits)
            {
                GameObject bullet = bulletPool.GetInstance();
                // An empty pool yields null; the pellet still counts toward nShotsDone.
                if (bullet != null)
                {
                    PowerProjectileDirectionnal bulletProjectile = bullet.GetComponent<PowerProjectileDirectionnal>();
                    bulletProjectile.SetSource(barrelPos);
                    bulletProjectile.SetTarget(h.transform);
                    // Each pellet goes back to its pool when its effect ends, and hits are
                    // reported through BulletHasHit.
                    bulletProjectile.StartFx((projectile) => { bulletPool.DisposeInstance(projectile); }, BulletHasHit);
                }
                nShotsDone += 1;
            }
            // Stops once every pellet has been assigned to a hittable.
            if (nShotsDone >= _numberOfExtraBullets)
            {
                break;
            }
        }

        int nExtraMiss = (nShotsDone + 1);
        // Fires the pellets left after the hits: with 4 pellets and 1 hit, n runs from 2 to 4,
        // giving 3 misses; with no hits, all 4 miss.
        for (int n = nExtraMiss; n <= _numberOfExtraBullets; n += 1)
        {
            GameObject bullet = bulletPool.GetInstance();
            if (bullet != null)
            {
                PowerProjectileDirectionnal bulletProjectile = bullet.GetComponent<PowerProjectileDirectionnal>();
                Vector3 targetPos = detectionPos;
                Vector2 randomDir = new Vector2(UnityEngine.Random.Range(-1.0f, 1.0f), UnityEngine.Random.Range(-1.0f, 1.0f)).normalized;
                // A random unit direction in the XZ plane scaled by a random fraction of the
                // radius gives a point inside the spread disc.
                Vector2 pos2d = (randomDir * UnityEngine.Random.Range(0.0f, 1.0f)) * radius;
                targetPos.x += pos2d.x;
                targetPos.z += pos2d.y;
                // SampleHeight is relative to the terrain's origin, so the terrain's world y is
                // added to put the miss on the ground.
                targetPos.y = Terrain.activeTerrain.SampleHeight(targetPos) + Terrain.activeTerrain.transform.position.y;

                bulletProjectile.SetSource(barrelPos);
                bulletProjectile.SetTarget(targetPos);
                bulletProjectile.StartFx((projectile) => { bulletPool.DisposeInstance(projectile); }, BulletHasHit);
            }
        }

        // Released only after every pellet has been launched, because the sphere's position and
        // radius are read above.
        _detectionPool.DisposeInstance(sender.gameObject);
    }

    #endregion

    #region AbstractWeapon implementation

    public override void Upgrade(AbstractWeapon.EUpgradeType eUpgrade)
    {
        switch (eUpgrade)
        {
        case AbstractWeapon.EUpgradeType.E_WIDER_SHOT:
            // From here on, later blasts use the upgraded radius and hit multiplier.
            _wideShotConfiguration = _upgradedWideShotConfiguration;
            break;
        case AbstractWeapon.EUpgradeType.E_PIERCING_BULLETS:
            _damage.ammoType = AmmoType.E_PIERCING;
            _piercing = true;
            break;
        case AbstractWeapon.EUpgradeType.E_RELOAD_TIME_REDUCED:
            _magazine.ReloadTime = _upgradedReloadTime;
            break;
        case AbstractWeapon.EUpgradeType.E_EXTRA_SHOTS:
            _numberOfExtraBullets = _upgradedNumberOfExtraBullets;
            break;
        default:
            Debug.LogError("This weapon ( " + Type + " ) does not support " + eUpgrade);
            break;
        }
    }

    #endregion
}

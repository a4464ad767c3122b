/*
 * Hits the target twice, first with damageProperties and then with damageProperties2; the ratio is
 * not used.
 */
using UnityEngine;

public class PowerDamageDouble : PowerGameplayEffect
{
    public DamageProperties damageProperties2;

    public override void DoEffect(Hittable objectToHit, float damageRatio)
    {
        objectToHit.Hit(damageProperties);
        objectToHit.Hit(damageProperties2);
    }
}

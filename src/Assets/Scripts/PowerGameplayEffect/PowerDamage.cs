/*
 * Hits the target once with damageProperties; the ratio is not used.
 */
using UnityEngine;

public class PowerDamage : PowerGameplayEffect
{
	public override void DoEffect(Hittable objectToHit, float damageRatio)
    {
        objectToHit.Hit(damageProperties);
    }
}

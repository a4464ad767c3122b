/*
 * Base for effects applied to a Hittable, carrying shared damage properties.
 */
using UnityEngine;

public abstract class PowerGameplayEffect : MonoBehaviour
{
    public DamageProperties damageProperties;
	public abstract void DoEffect(Hittable objectToAffect, float effectRatio);
}

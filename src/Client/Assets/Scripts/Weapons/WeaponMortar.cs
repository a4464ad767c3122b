/*
 * Adds upgrades to the parabolic explosive weapon: Upgrade shortens reload or flight time,
 * enlarges the explosion, or sets _explosive. ExtraExplosion and ExtraHitInExplosion do nothing
 * until that flag is set. After that, each explosion plays a pooled extra FX, and each hittable in
 * it takes a second hit with the upgrade damage.
 */
using UnityEngine;

public class WeaponMortar : WeaponParabolicExplosive 
{
	[SerializeField]
	private float _upgradedReloadTime = 0.1f;

	[SerializeField]
	private float _upgradedFlyDuration = 0.5f;

	[SerializeField]
	private DamageProperties _upgradeExplosiveDamage = new DamageProperties();

	[SerializeField]
	private Pool _explosiveDamageAdditionalFx = new Pool();

	/// <summary>
	/// Set by the E_EXPLOSIVE_BULLETS upgrade; nothing here clears it.
	/// </summary>
	private bool _explosive = false;
	
	public override EWeapon Type 
	{
		get 
		{
			return EWeapon.E_MORTAR;
		}
	}

	public override void Upgrade (AbstractWeapon.EUpgradeType eUpgrade)
	{
		switch(eUpgrade)
		{
		case EUpgradeType.E_RELOAD_TIME_REDUCED:
			_magazine.ReloadTime = _upgradedReloadTime;
			_magazine.ResetForUpgrade();
			break;
		case EUpgradeType.E_EXPLOSION_SIZE_IMPROVED:
			UpgradeExplosionSize();
			break;
		case EUpgradeType.E_FLY_DURATION_REDUCED:
			ProjectileFlyingTime = _upgradedFlyDuration;
			break;
		case EUpgradeType.E_EXPLOSIVE_BULLETS:
			_explosive = true;
			break;
		default:
			Debug.LogError( "This weapon ( "+Type+" ) does not support " + eUpgrade);
			break;
		}
	}

	#region internal behaviours
	protected override void ExtraStart ()
	{
		_explosiveDamageAdditionalFx.Start(this.gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
	}
	
	protected override void ExtraExplosion (Vector3 position)
	{
		if (_explosive == true)
		{
			GameObject fxGO = _explosiveDamageAdditionalFx.GetInstance();
			if (fxGO != null)
			{
				fxGO.transform.position = position;
				// The FX returns itself to the pool when it ends; with the pool exhausted no FX
				// plays, but the extra damage still applies.
				fxGO.GetComponent<SimpleFx>().StartFx(delegate(GameObject sender){			
					_explosiveDamageAdditionalFx.DisposeInstance(sender);
				});
			}
		}
	}
	
	protected override void ExtraHitInExplosion (Hittable h)
	{
		if (_explosive == true)
		{
			h.Hit(_upgradeExplosiveDamage);
		}
	}
	#endregion

}

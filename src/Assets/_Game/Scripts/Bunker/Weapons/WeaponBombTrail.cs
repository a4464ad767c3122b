/*
 * Bomb trail weapon in which each upgrade swaps one inherited setting for an upgraded value set in
 * the inspector. The damage upgrade also switches to a second explosion effect pool, which is
 * started in ExtraStart.
 */
using UnityEngine;

public class WeaponBombTrail : WeaponTrailDrop {

	[SerializeField]
	private float _upgradedBulletSpacing = 1.0f;
	[SerializeField]
	private DamageProperties _upgradedExplosionDamage = new DamageProperties();
	[SerializeField]
	private float _upgradedBulletRandomLateralSpacing = 10.0f;
	[SerializeField]
	private float _upgradedMagazineReloadTime = 1.0f;
	
	[SerializeField]
	private Pool _upgradedDamageExplosionFxPool = new Pool();
	
	public override AbstractWeapon.EWeapon Type {
		get { return AbstractWeapon.EWeapon.E_BOMBTRAIL; }
	}
	
	protected override void ExtraStart() {
		// Instances are deactivated on creation and on disposal, and activated when taken.
		_upgradedDamageExplosionFxPool.Start(
			gameObject,
			Pool.DeactivateBasicFunction,
			Pool.ActivateBasicFunction,
			Pool.DeactivateBasicFunction
		);
	}

	public override void Upgrade(AbstractWeapon.EUpgradeType eUpgrade) {
		switch(eUpgrade) {
		case AbstractWeapon.EUpgradeType.E_RELOAD_TIME_REDUCED:
			_magazine.ReloadTime = _upgradedMagazineReloadTime;
			break;
			
		case AbstractWeapon.EUpgradeType.E_TRAIL_WIDTH_IMPROVED:
			_bulletRandomLateralSpacing = _upgradedBulletRandomLateralSpacing;
			break;
			
		case AbstractWeapon.EUpgradeType.E_DAMAGE_IMPROVED:
			_explosionDamage = _upgradedExplosionDamage;
			ChangeExplosionPool(_upgradedDamageExplosionFxPool);
			break;
			
		case AbstractWeapon.EUpgradeType.E_SHOT_DENSITY_IMPROVED:
			BulletSpacing = _upgradedBulletSpacing;
			break;
			
		default:
			// An unsupported upgrade only logs an error and changes nothing.
			Debug.LogError("This weapon does not support " + eUpgrade);
			break;
		}
	}
}

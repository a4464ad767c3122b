/*
 * Grenade weapon whose upgrades change the explosion size, the magazine size or the charge delay,
 * or add extra grenades. With the extra-projectile upgrade, each shot also throws more grenades at
 * random points around the aimed point.
 */
using UnityEngine;

public class WeaponGrenade : WeaponParabolicExplosive {
	[SerializeField]
	private int _upgradedAmmoMax = 5;
	[SerializeField]
	private float _upgradedChargeTime = 0.75f;
	[SerializeField]
	private float _upgradeInRadius = 1.0f;
	[SerializeField]
	private float _upgradeOutRadius = 10.0f;
	[SerializeField]
	private int _upgradeExtraShotAmount = 2;

	private bool _extraShotUpgrade = false;

	public override AbstractWeapon.EWeapon Type {
		get { return AbstractWeapon.EWeapon.E_GRENADE; }
	}
	public override void Upgrade(AbstractWeapon.EUpgradeType eUpgrade) {
		switch(eUpgrade) {
		case AbstractWeapon.EUpgradeType.E_EXPLOSION_SIZE_IMPROVED:
			UpgradeExplosionSize();
			break;

		case AbstractWeapon.EUpgradeType.E_AMMO_IMPROVED:
			_magazine.magazineProperties.maxShells = _upgradedAmmoMax;
			_magazine.Reload();
			break;

		case AbstractWeapon.EUpgradeType.E_CHARGETIME_REDUCED:
			LongpressLoadingDelay = _upgradedChargeTime;
			break;

		case AbstractWeapon.EUpgradeType.E_EXTRA_PROJECTILES:
			_extraShotUpgrade = true;
			break;
			
		default:
			Debug.LogError("This weapon ( " + Type + " ) does not support " + eUpgrade);
			break;
		}
	}
	protected override void ExtraShoot(Vector3 startPos, Vector3 destPos){
		if(_extraShotUpgrade){
			for(int i = 0; i < _upgradeExtraShotAmount; ++i){
				// Each extra grenade lands between _upgradeInRadius and _upgradeOutRadius from the
				// aimed point, which is 1 to 10 units with the default values.
				Vector3 newDest = randomPointAround(destPos, _upgradeInRadius, _upgradeOutRadius);
				Shoot(startPos, newDest, false);
			}
		}
	}
	
	private Vector3 randomPointAround(Vector3 init, float inRadius, float outRadius){
		Vector3 result = init;
		// A random 2D direction is scaled to a random length within the ring; its y component
		// becomes the world z offset.
		Vector2 vec2 = new Vector2(UnityEngine.Random.Range(-1.0f, 1.0f), UnityEngine.Random.Range(-1.0f, 1.0f)).normalized * UnityEngine.Random.Range(inRadius, outRadius);
		result.x += vec2.x;
		result.z += vec2.y;
		// The point is placed on the terrain surface: the terrain height plus the terrain's own y
		// position.
		result.y = Terrain.activeTerrain.SampleHeight(result) + Terrain.activeTerrain.transform.position.y;
		return result;
	}
}

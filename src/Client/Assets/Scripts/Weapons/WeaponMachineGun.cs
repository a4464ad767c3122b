/*
 * Turns each shot at a target point into a pooled projectile. The projectile aims at a random
 * hittable found around that point, or at a random ground point within the detection radius when
 * none is found. ExtraStart must run before any shot: it creates the one detection sphere reused
 * by every shot and starts the four pools. ProcessShooting moves that sphere and starts its
 * trigger, and DetectionDone picks the target, launches the bullet and stops the trigger. On
 * impact BulletHasHitHelper deals damage or plays ground FX, reading the piercing and explosive
 * flags that Upgrade sets.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class WeaponMachineGun : WeaponSlideZone
{
	[SerializeField]
	private SimpleFx _AcceleratedSoundFx;
	
	[SerializeField]
	private int _upgradedMagazineCapacity = 40;
	
	[SerializeField]
	private DamageProperties _upgradeExplosiveDamage = new DamageProperties();
	
	[SerializeField]
	private float _upgradedCooldownBetweenTwoShells = 0.1f;
	
	[SerializeField]
	private GameObject _detectionPrefab;
	
	[SerializeField]
	private Pool _bulletPool = new Pool();
	
	[SerializeField]
	private Pool _piercingBulletPool = new Pool();
	
	[SerializeField]
	private float _bulletSpeed = 300f;

	[SerializeField]
	private Pool _groundHitPool = new Pool();

	[SerializeField]
	private Pool _explosiveAdditionalFxPool = new Pool();
	
	/// <summary>
	/// Created once in ExtraStart and repositioned for every shot, so it is null until ExtraStart
	/// has run.
	/// </summary>
	private TriggersAreaDetection _localDetection;

	/// <summary>
	/// Set only by Upgrade: _explosive adds the extra hit and FX on impact, and _piercing switches
	/// shots to the piercing bullet pool.
	/// </summary>
	private bool _explosive = false;
	private bool _piercing = false;
	
	protected override void ExtraStart ()
	{
		_localDetection = ((GameObject)GameObject.Instantiate(_detectionPrefab)).GetComponent<TriggersAreaDetection>();
		// Uses the same _detectionRadius that bounds the random ground offset in DetectionDone, so
		// misses land inside the detected area.
		_localDetection.GetComponent<SphereCollider>().radius = _detectionRadius;
		// Stopped at once so the sphere detects nothing until ProcessShooting starts it.
		_localDetection.StopTrigger();
		// Both bullet pools use InitBullet as their init hook to give instances the configured
		// speed, while the FX pools only deactivate new instances.
		_bulletPool.Start(this.gameObject, InitBullet, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
		_piercingBulletPool.Start(this.gameObject, InitBullet, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
		_groundHitPool.Start(this.gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
		_explosiveAdditionalFxPool.Start(this.gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
	}

	private void InitBullet(GameObject go)
	{
		go.GetComponent<PowerProjectileDirectionnal>().Speed = _bulletSpeed;
		Pool.DeactivateBasicFunction(go);
	}
	
	protected override void ProcessShooting (Vector3 target)
	{
		_localDetection.transform.position = target;
		// The projectile is only created in DetectionDone, which the trigger calls back when
		// detection finishes.
		_localDetection.StartTrigger(DetectionDone);
	}
	
	private void DetectionDone(TriggersAreaDetection sender)
	{
		// Held in a local so the dispose callback below returns the bullet to the pool it came
		// from, even if _piercing changes while it flies.
		Pool bulletPool = (_piercing == true) ?  _piercingBulletPool : _bulletPool;
		GameObject projectileGO = bulletPool.GetInstance();
		// An exhausted pool gives null; the shot is then dropped, but the trigger is still stopped
		// below.
		if (projectileGO != null)
		{
			PowerProjectileDirectionnal projectile = projectileGO.GetComponent<PowerProjectileDirectionnal>();
			projectile.SetSource(Bunker.Instance.GetStartPoint());
			
			List<Hittable> targets = _localDetection.Detect();
			if (targets.Count > 0)
			{
				// The int overload of Random.Range excludes its max, so with 3 targets the index
				// is 0, 1 or 2.
				projectile.SetTarget(targets[UnityEngine.Random.Range(0, targets.Count)].transform);
			}
			else
			{
				//Create a random target and shoot the weapon on it
				Vector3 target = _localDetection.transform.position;
				// Random XZ direction scaled by a distance in [0, radius]. For example, with
				// radius 5, direction (0.6, 0.8) and distance 2.5, the offset is (1.5, 2). A zero
				// vector normalizes to zero, which leaves the target at the centre.
				Vector2 randomDir = new Vector2(UnityEngine.Random.Range(-1f,1f), UnityEngine.Random.Range(-1f,1f)).normalized * UnityEngine.Random.Range(0f, _detectionRadius);
				target.x += randomDir.x;
				target.z += randomDir.y;
				
				Terrain terrainReference = Terrain.activeTerrain;
				// SampleHeight is relative to the terrain, so the terrain's world Y is added to
				// put the target on its surface.
				target.y = terrainReference.SampleHeight(target) + terrainReference.transform.position.y;
				projectile.SetTarget(target);
			}
			// The first callback returns the bullet to its pool when its FX ends; the second runs
			// on impact.
			projectile.StartFx(delegate(GameObject _projectile) {
				bulletPool.DisposeInstance(_projectile);
			},
			BulletHasHitHelper);
		}
		_localDetection.StopTrigger();
	}
	
	protected override void ExtraUpdate (Vector3 target)
	{
	}
	
	protected override void ExtraLoadingOver ()
	{
	}
	
	protected override void ExtraPowerEnd ()
	{
	}
	
	private void BulletHasHitHelper(GameObject bullet)
	{
		PowerProjectileDirectionnal currentBullet = bullet.GetComponent<PowerProjectileDirectionnal>();
		// Null when the shot was aimed at a ground point rather than a hittable's transform.
		Transform target = currentBullet.TransformTarget;
		if (target != null)
		{
			// Explosive bullets deal the base damage and then the upgrade damage as a second,
			// separate hit.
			target.GetComponent<Hittable>().Hit(_damage);
			if (_explosive == true)
			{
				target.GetComponent<Hittable>().Hit(_upgradeExplosiveDamage);
				ExplosiveFxHandling(bullet.transform.position);
			}
		}
		else 
		{
			GroundFXHandling(bullet.transform.position);
			if (_explosive == true)
			{
				ExplosiveFxHandling(bullet.transform.position);
			}
		}
	}
	
	private void GroundFXHandling(Vector3 position)
	{
		GameObject fxGO = _groundHitPool.GetInstance();
		if (fxGO != null)
		{
			SimpleFx fx = fxGO.GetComponent<SimpleFx>();
			fx.transform.position = position;
			// Orients the effect toward the bunker's start point, the source the bullet was fired
			// from.
			fx.transform.LookAt(Bunker.Instance.GetStartPoint());
			fx.StartFx(delegate(GameObject _fx){
				_groundHitPool.DisposeInstance(_fx);
			});
		}
	}

	private void ExplosiveFxHandling(Vector3 position)
	{
		GameObject fxGO = _explosiveAdditionalFxPool.GetInstance();
		if (fxGO != null)
		{
			SimpleFx fx = fxGO.GetComponent<SimpleFx>();
			fx.transform.position = position;
			fx.transform.LookAt(Bunker.Instance.GetStartPoint());
			fx.StartFx(delegate(GameObject _fx){
				_explosiveAdditionalFxPool.DisposeInstance(_fx);
			});
		}
	}
	
	public override void Upgrade (AbstractWeapon.EUpgradeType eUpgrade)
	{
		switch(eUpgrade)
		{
		case EUpgradeType.E_AMMO_IMPROVED:
			// Raising maxShells and then reloading fills the magazine to the new capacity at once.
			_magazine.magazineProperties.maxShells = _upgradedMagazineCapacity;
			_magazine.Reload();
			break;
		case EUpgradeType.E_PIERCING_BULLETS:
			// Changing the shared _damage makes every later hit piercing.
			_damage.ammoType = AmmoType.E_PIERCING;
			_piercing = true;
			break;
		case EUpgradeType.E_SHOT_DENSITY_IMPROVED:
			_magazine.CooldownBetweenTwoShells = _upgradedCooldownBetweenTwoShells;
			// _localSoundFx is non-null only once a sound instance exists; before that, only the
			// prefab is replaced.
			bool upgradeWasLoaded = (_localSoundFx != null);
			bool upgradedSoundWasEnabled = upgradeWasLoaded && _localSoundFx.gameObject.activeInHierarchy;
			if (!upgradeWasLoaded)
			{
				_soundFxPrefab = _AcceleratedSoundFx;
			}
			else
			{// already ugraded
				// The old sound is destroyed and an accelerated instance is parented to the
				// weapon; if the old one was playing, the new one starts and hides itself when it
				// ends.
				_localSoundFx.gameObject.SetActive(false);
				GameObject.Destroy(_localSoundFx.gameObject);
				_localSoundFx = GameObject.Instantiate(_AcceleratedSoundFx) as SimpleFx;
				_localSoundFx.transform.parent = this.transform;
				_localSoundFx.gameObject.SetActive(false);
				if (upgradedSoundWasEnabled)
				{
					_localSoundFx.gameObject.SetActive(true);
					_localSoundFx.StartFx(delegate(GameObject fx) { _localSoundFx.gameObject.SetActive(false); });
				}
			}
			break;
		case EUpgradeType.E_EXPLOSIVE_BULLETS:
			_explosive = true;
			break;
		default:
			Debug.LogError("This weapon does not support " + eUpgrade);
			break;
		}
	}

	public override EWeapon Type {
		get {
			return EWeapon.E_MACHINEGUN;
		}
	}
}

/*
 * Flamethrower weapon. While it fires, a particle flame is aimed at the target, and each shot
 * sends a pooled cone of trigger boxes out from the bunker that damages whatever the boxes touch.
 * With the fire-starter upgrade, the first cone after each loading leaves a napalm fire at its far
 * end, which hits everything in a sphere on every tick. ExtraStart builds the effect, the cone
 * template and all the pools, and callbacks from cones and fires return instances to their pools.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class WeaponFlameThrower : WeaponSlideZone {
	
	[SerializeField]
	private GameObject _flameFxPrefab; 
	private GameObject _localFlameFx;
	private ParticleSystem _mainFlames;
	private ParticleSystem _blueFlames;
	
	[SerializeField]
	private GameObject	_powerAreaDetectionPrefab;
	private Pool		_coneDetectionPool = new Pool();
	
	[SerializeField]
	private int			_nbDetector = 10;
	[SerializeField]
	private float		_flameSpeedMultiplier = 1.0f;
	[SerializeField]
	private float		_flameAdditionalLength = 10.0f;
	
	private float _baseMainFlameLifetime;
	private float _baseMainFlameSpeed;
	private float _baseMainFlameDistance;
	private float _baseBlueFlameSize;
	private float _baseBlueFlameSpeed;
	
	private bool _shooting = false;
	
	[SerializeField]
	private float 				_upgradedReloadTime = 1.0f;
	[SerializeField]
	private int					_upgradedMagazineCapacity = 50;
	[SerializeField]
	private RangeProperties		_upgradedRange = new RangeProperties();
	/// <summary>
	/// _fireStarter records the bought upgrade; _shouldStartAFire arms one fire and is cleared by
	/// the shot that uses it or when power ends.
	/// </summary>
	private bool 				_fireStarter = false;
	private bool 				_shouldStartAFire = false;
	
	[SerializeField]
	private DamageProperties	_napalmDamage = new DamageProperties();
	[SerializeField]
	private float 				_napalmRadius = 8.0f;
	[SerializeField]
	private float 				_napalmDuration = 8.0f;
	[SerializeField]
	private float				_napalmTickInterval = 1.0f;
	[SerializeField]
	private Pool				_napalmPool = new Pool();
	[SerializeField]
	private Pool				_napalmDetectionPool = new Pool();
	/// <summary>
	/// Each fire's Update runs once per frame, and the fire is dropped from the list when Update
	/// returns true.
	/// </summary>
	private List<FireEffect>	_activeFires = new List<FireEffect>();

	private void InitNapalmDetectionPool(GameObject go){
		// Every detection sphere gets the napalm radius once, when the pool creates it.
		go.GetComponent<SphereCollider>().radius = _napalmRadius;
		Pool.DeactivateBasicFunction(go);
	}
	
	protected override void ExtraStart() {
		_localFlameFx = Instantiate(_flameFxPrefab) as GameObject;
		_localFlameFx.transform.position = Bunker.Instance.GetStartPoint();
		// Blue flames live on the effect's first child, and main flames on that child's first
		// child.
		_mainFlames = _localFlameFx.transform.GetChild(0).GetChild(0).particleSystem;
		_blueFlames = _localFlameFx.transform.GetChild(0).particleSystem;
		
		// Speed and emission rise while lifetime falls by the same factor, so reach (speed ×
		// lifetime) stays the same: a factor of 2 turns speed 10 and lifetime 1 into 20 and 0.5,
		// which still reaches 10 units.
		_mainFlames.startSpeed *= _flameSpeedMultiplier;
		_mainFlames.emissionRate *= _flameSpeedMultiplier;
		_mainFlames.startLifetime /= _flameSpeedMultiplier;
		
		_baseMainFlameLifetime = _mainFlames.startLifetime;
		_baseMainFlameSpeed = _mainFlames.startSpeed;
		_baseMainFlameDistance = _baseMainFlameSpeed * _baseMainFlameLifetime;
		_baseBlueFlameSize = _blueFlames.startSize;
		_baseBlueFlameSpeed = _blueFlames.startSpeed;
		
		_mainFlames.Stop();
		_blueFlames.Stop();
		
		// Detectors sit at even fractions of one unit along local z: with 10 of them, at 0.1
		// through 1.0, each 0.1 deep and growing in width up to 1.5 × _detectionRadius. Each shot
		// later scales the cone's z by the shot distance, stretching this unit cone out to the
		// target.
		float weight = 1.0f / _nbDetector;
		
		GameObject coneDetectionParent = new GameObject();
		coneDetectionParent.name = "PWR_FlameThrowerDetectionCone";
		coneDetectionParent.transform.position = Bunker.Instance.GetStartPoint();
		for(int i = 0; i < _nbDetector; ++i){
			GameObject detector = Instantiate(_powerAreaDetectionPrefab) as GameObject;
			detector.transform.parent = coneDetectionParent.transform;
			detector.transform.localPosition = new Vector3(0, 0, (i + 1) * weight);
			
			BoxCollider trigger = detector.GetComponent<BoxCollider>();
			float size = (i + 1) * weight * _detectionRadius * 1.5f;
			trigger.size = new Vector3(size, size, weight);
		}
		coneDetectionParent.AddComponent<ConeDetection>();
		
		_coneDetectionPool.Prefab = coneDetectionParent;
		// The pool size is the number of cones that can overlap: the time the flame takes to cross
		// the upgraded range, divided by the time between shells. A range of 30 at speed 15 takes
		// 2 s; with 0.25 s between shells that needs 8 cones. The upgraded range is used even
		// before that upgrade is bought.
		float coneTime = StaticGameData.ranges[(int)_upgradedRange.eRange].RangeDistance / _baseMainFlameSpeed;
		_coneDetectionPool.PoolSize = Mathf.CeilToInt(coneTime / _magazine.CooldownBetweenTwoShells);
		_coneDetectionPool.Start(gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
		Destroy(coneDetectionParent);
		
		_napalmPool.Start(gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
		_napalmDetectionPool.Start(gameObject, InitNapalmDetectionPool, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
		
		InGameScene.PauseEvent += OnPause;
		InGameScene.ResumeEvent += OnResume;
		InGameScene.StartExitInGameSceneEvent += OnStartExitScene;
	}
	
	private void OnStartExitScene(){
		InGameScene.PauseEvent -= OnPause;
		InGameScene.ResumeEvent -= OnResume;
		InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;
	}
	
	private void SetDistance(float flameDistance){
		// Lifetime is scaled so the main flame reaches flameDistance at its base speed: a base
		// reach of 20 and a distance of 30 give a ratio of 1.5.
		float ratio = flameDistance/ _baseMainFlameDistance;
		_mainFlames.startLifetime = _baseMainFlameLifetime * ratio;
		_blueFlames.startSize = _baseBlueFlameSize * ratio;
		_blueFlames.startSpeed = _baseBlueFlameSpeed * ratio;
	}
	
	public override AbstractWeapon.EWeapon Type {
		get { return AbstractWeapon.EWeapon.E_FLAMETHROWER; }
	}

	protected override void ExtraUpdate(Vector3 target) {
		_activeFires.RemoveAll(obj => obj.Update());
		
		if(_shooting){
			_localFlameFx.transform.LookAt(target + 5 * Vector3.up);
			
			SetDistance((target - Bunker.Instance.GetStartPoint()).magnitude + _flameAdditionalLength);
		}
	}

	protected override void ExtraPowerEnd() {
		_mainFlames.Stop();
		_blueFlames.Stop();
		_shooting = false;
		_shouldStartAFire = false;
	}

	protected override void ExtraLoadingOver() {
		// Equivalent to _fireStarter: a fire is armed after each loading only if the upgrade was
		// bought.
		_shouldStartAFire = true && _fireStarter;
	}

	protected override void ProcessShooting(Vector3 target) {
		if(!_shooting){
			StartPower();
		}

		_localFlameFx.transform.LookAt(target + 5 * Vector3.up);

		float flameDistance = (target - Bunker.Instance.GetStartPoint()).magnitude;
		SetDistance(flameDistance + _flameAdditionalLength);

		GameObject poolInstance = _coneDetectionPool.GetInstance();
		// GetInstance returns null when no cone is free; the shot then deals no damage, although
		// the flame is still shown.
		if(poolInstance != null){
			poolInstance.transform.position = Bunker.Instance.GetStartPoint();
			poolInstance.transform.LookAt(target + 5 * Vector3.up);
			// Only the local z is scaled, and by the distance without the extra length, so the
			// last detector lands at the target while the visible flame reaches
			// _flameAdditionalLength further.
			poolInstance.transform.localScale = new Vector3(1, 1, flameDistance);
			ConeDetection detection = poolInstance.GetComponent<ConeDetection>();
			detection.hittableHasBeenHitEvent += Damage;
			// StartAFire is subscribed before ConeDetectionHasEnded, so it runs first when the
			// event fires.
			if(_shouldStartAFire){
				detection.hasFinishDetectionEvent += StartAFire;
				_shouldStartAFire = false;
			}
			detection.hasFinishDetectionEvent += ConeDetectionHasEnded;
			// The step time per detector is the time the flame takes to cover one segment: 30
			// units at speed 15 with 10 detectors gives 0.2 s.
			detection.StartDetection(flameDistance / (_baseMainFlameSpeed * _nbDetector));
		}
	}
	
	private void StartPower() {
		_shooting = true;
		_mainFlames.Play();
		_blueFlames.Play();
	}

	private void Damage(TriggersAreaDetection detector, Hittable hitted){
		hitted.Hit(_damage);
	}

	private void StartAFire(ConeDetection detector) {
		// Unsubscribing here keeps a reused cone from starting fires on later shots.
		detector.hasFinishDetectionEvent -= StartAFire;
		// The local forward unit point is the far end of the stretched cone; 5 units are taken off
		// to undo the aiming offset.
		Vector3 position = detector.transform.TransformPoint(Vector3.forward) - 5 * Vector3.up;
		
		GameObject fxInstance = _napalmPool.GetInstance();
		FireEffect fx = new FireEffect(
			fxInstance != null ? fxInstance.GetComponent<SimpleFx>() : null,
			_napalmPool,
			position,
			_napalmDuration,
			_napalmTickInterval,
			NapalmTick
		);
		
		_activeFires.Add(fx);
	}
	
	private void NapalmTick(FireEffect fx){
		// Each tick borrows a detection sphere at the fire's position; if none is free, that tick
		// hits nothing.
		GameObject instance = _napalmDetectionPool.GetInstance();
		if(instance != null){
			instance.transform.position = fx.position;
			instance.GetComponent<TriggersAreaDetection>().StartTrigger(NapalmDetectionDone);
		}
	}
	
	private void NapalmDetectionDone(TriggersAreaDetection sender){
		// Hits everything the sphere found, then stops the sphere and returns it to the pool for
		// the next tick.
		foreach(Hittable hittable in sender.Detect()){
			hittable.Hit(_napalmDamage);
		}
		sender.StopTrigger();
		_napalmDetectionPool.DisposeInstance(sender.gameObject);
	}
	
	private void NapalmFxHasEnded(GameObject sender){
		_napalmPool.DisposeInstance(sender);
	}

	private void ConeDetectionHasEnded(ConeDetection detector) {
		// Both handlers are removed before the cone goes back to the pool, so the cone's next use
		// does not call them a second time.
		detector.hittableHasBeenHitEvent -= Damage;
		detector.hasFinishDetectionEvent -= ConeDetectionHasEnded;
		_coneDetectionPool.DisposeInstance(detector.gameObject);
	}
	
	private void OnPause() {
		_mainFlames.Pause();
		_blueFlames.Pause();
	}

	private void OnResume() {
		if(_shooting){
			_mainFlames.Play();
			_blueFlames.Play();
		}
	}

	public override void Upgrade(AbstractWeapon.EUpgradeType eUpgrade) {
		switch(eUpgrade) {
		case AbstractWeapon.EUpgradeType.E_RANGE_IMPROVED:
			_range = _upgradedRange;
			break;
			
		case AbstractWeapon.EUpgradeType.E_AMMO_IMPROVED:
			_magazine.magazineProperties.maxShells = _upgradedMagazineCapacity;
			_magazine.Reload();
			break;
			
		case AbstractWeapon.EUpgradeType.E_RELOAD_TIME_REDUCED:
			_magazine.ReloadTime = _upgradedReloadTime;
			break;
			
		case AbstractWeapon.EUpgradeType.E_FIRESTARTER:
			_fireStarter = true;
			break;
			
		default:
			Debug.LogError("This weapon " + Type + " does not support " + eUpgrade);
			break;
		}
	}
}

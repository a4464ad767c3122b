/*
 * Leaves burning napalm where each trail-drop explosion ends, damaging everything within a radius
 * at fixed intervals; the sticky-fire upgrade also sets characters alight. Each explosion end adds
 * a FireEffect to _activeFires. On each tick, NapalmTick places a pooled detection sphere, and
 * NapalmDetectionDone hits what it finds and returns the sphere to its pool. ExtraUpdate drives
 * every fire and sticky fire and drops those whose Update reports finished. Each character holds
 * at most one StickyFireEffect, and a new napalm hit restarts its timers instead of stacking.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class WeaponNapalm : WeaponTrailDrop
{	
	[SerializeField]
	private int _upgradedMagazineCapacity = 10;

	[SerializeField]
	private DamageProperties _napalmDamage = new DamageProperties();
	[SerializeField]
	private float _napalmRadius = 8f;
	[SerializeField]
	private float _napalmDuration = 8f;
	[SerializeField]
	private float _upgradedNapalmDuration = 18f;
	[SerializeField]
	private float _napalmTickInterval = 1f;
	
	[SerializeField]
	private DamageProperties _stickyFireDamage = new DamageProperties();
	[SerializeField]
	private float _stickyFireDuration = 10f;
	[SerializeField]
	private float _stickyFireTickInterval = 1f;

	[SerializeField]
	private float _upgradedBulletRandomLateralSpacing = 10f;


	[SerializeField]
	private Pool _napalmPool = new Pool();
	[SerializeField]
	private Pool _napalmDetectionPool = new Pool();
	[SerializeField]
	private Pool _napalmExplosionSoundPool = new Pool();
	
	[SerializeField]
	private Pool _stickyFirePool = new Pool(); 
	
	/// <summary>
	/// Burning on one target: a looping timer calls the tick handler every tickInterval, and a
	/// total timer ends the effect after fireEffectDuration or when the target dies. Its owner must
	/// call Update every frame until it returns true.
	/// </summary>
	private class StickyFireEffect 
	{
		public delegate void FireEffectHandler(StickyFireEffect sender);
		
		private FireEffectHandler _tick;
		private GameplayLoopTimer _dotTimer = new GameplayLoopTimer();
		private GameplayTimer _totalTimer = new GameplayTimer();
		private bool _finished;
		public SimpleFx fireFx;
		private Transform _oldParent;
		
		public Hittable target;
		public StickyFireEffect(SimpleFx fx, Pool fxPool, Hittable target, Transform parent, float fireEffectDuration, 
		                         float tickInterval, FireEffectHandler tick)
		{
			fireFx = fx;
			_tick = tick;
			
			this.target = target;
			// Lets the target's death end the burn early; TotalTimerHasEnded unhooks it.
			this.target.HitPointHasChanged +=  new Hittable.onHitPointChangedCallback(targetHitPointHasChanged);
			_totalTimer.TimerDuration = fireEffectDuration;
			_dotTimer.TimerDuration = tickInterval;
			
			_totalTimer.timerEndedEvent += TotalTimerHasEnded;
			_dotTimer.timerEndedEvent += DotTimerHasLooped;
			
			// fx is null when the pool is exhausted; the timers and damage ticks still run, only
			// without visuals.
			if(fireFx)
			{
				fireFx.StartFx(delegate(GameObject fx1) {
					fxPool.DisposeInstance(fx1);
				});
				// The old parent is kept so the FX can be detached from the burning bones when the
				// effect ends.
				_oldParent = fireFx.transform.parent;
				fireFx.transform.parent = parent;
				fireFx.transform.localPosition = Vector3.zero;
			}
			
			_totalTimer.StartTimer();
			_dotTimer.StartTimer();
		}

		private void targetHitPointHasChanged(Hittable obj)
		{
			if(!obj.IsAlive)
			{
				TotalTimerHasEnded();
			}
		}
		
		// return true when finished
		public bool Update()
		{
			// The dot timer is updated first, so a tick that falls in the same frame as the end
			// still deals damage.
			_dotTimer.Update();
			_totalTimer.Update();
			return _finished;
		}
		
		public void Reset()
		{
			//we may change that someday, but since Dots are short, there no stacking possible.
			_dotTimer.timerTime = 0;
			// Zeroing both timers gives a full new duration and delays the next tick by a full
			// interval.
			_totalTimer.timerTime = 0;
		}
		
		
		private void TotalTimerHasEnded()
		{
			// desactiver
			_totalTimer.timerEndedEvent -= TotalTimerHasEnded;
			_dotTimer.timerEndedEvent -= DotTimerHasLooped;

			target.HitPointHasChanged -= targetHitPointHasChanged;
			
			// animation fin
			if(fireFx)
			{
				fireFx.StopFx();
				fireFx.transform.parent = _oldParent;
			}
			
			this._finished = true;
		}
		
		private void DotTimerHasLooped()
		{
			// le tick
			_tick(this);
		}
	}
	
	/// <summary>
	/// Ground fires; each one's Update returns true once it has finished.
	/// </summary>
	private List<FireEffect> _activeFires = new List<FireEffect>();
	/// <summary>
	/// Keyed by character so each character holds at most one sticky fire.
	/// </summary>
	private Dictionary<Character, StickyFireEffect> _activeStickyFireEffectByCharacter = new Dictionary<Character, StickyFireEffect>();
	
	private bool _stickyFire = false;

	private void InitNapalmDetectionPool(GameObject go)
	{
		// Init hook for the detection pool: gives each sphere the napalm radius.
		go.GetComponent<SphereCollider>().radius = _napalmRadius;
		Pool.DeactivateBasicFunction(go);
	}
	
	protected override void ExtraStart ()
	{
		_napalmExplosionSoundPool.Start(this.gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
		_napalmPool.Start(this.gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
		_napalmDetectionPool.Start(this.gameObject, InitNapalmDetectionPool, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
		_stickyFirePool.Start(this.gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
	}
	
	protected override void ExtraUpdate ()
	{
		// RemoveAll calls Update on every fire and drops those reporting finished.
		_activeFires.RemoveAll(obj => obj.Update());
		
		// ToList snapshots the finished entries first, because removing from a Dictionary while
		// enumerating it throws.
		foreach (var kvp in _activeStickyFireEffectByCharacter.Where(p => p.Value.Update()).ToList())
			_activeStickyFireEffectByCharacter.Remove(kvp.Key);
	}
	
	protected override void ExtraExplosionFx (Vector3 position)
	{
		GameObject fxGO = _napalmExplosionSoundPool.GetInstance();
		if (fxGO != null)
		{
			fxGO.transform.position = position;
			fxGO.GetComponent<SimpleFx>().StartFx(delegate(GameObject fx) {
				_napalmExplosionSoundPool.DisposeInstance(fx);
			});
		}
	}
	
	protected override void ExtraExplosionHasEnded (Vector3 position)
	{
		GameObject fxGO = _napalmPool.GetInstance();
		// A null FX still creates the fire, so its damage ticks happen without visuals.
		FireEffect fire = new FireEffect( ((fxGO != null)? fxGO.GetComponent<SimpleFx>() : null), _napalmPool, position, 
		                                 _napalmDuration, _napalmTickInterval, NapalmTick);
		
		_activeFires.Add(fire);
	}
	
	private void NapalmTick(FireEffect fx)
	{
		GameObject detectGO = _napalmDetectionPool.GetInstance();
		if (detectGO != null)
		{
			detectGO.transform.position = fx.position;
			detectGO.GetComponent<TriggersAreaDetection>().StartTrigger(NapalmDetectionDone);
		}
	}

	private void NapalmDetectionDone(TriggersAreaDetection sender)
	{
		foreach(Hittable actor in sender.Detect())
		{
			actor.Hit(_napalmDamage);

			Character character = actor.GetComponent<Character>();
			// Only actors with a Character component can catch sticky fire; other hittables take
			// just the napalm hit.
			if (_stickyFire == true && character != null)
			{
				StickFire(character);
			}
		}
		// Stopped and returned to the pool so the next tick can reuse the sphere.
		sender.StopTrigger();
		_napalmDetectionPool.DisposeInstance(sender.gameObject);
	}
	
	private void NapalmFxHasEnded(GameObject sender)
	{
		_napalmPool.DisposeInstance(sender);
	}
	
	private void StickFire(Character ch )
	{ 
		if (_activeStickyFireEffectByCharacter.ContainsKey(ch))
		{
			// Already burning: restart its timers instead of adding a second effect.
			_activeStickyFireEffectByCharacter[ch].Reset();
		}
		else
		{
            if (ch.IsAlive)
            {
			    GameObject fxGO = _stickyFirePool.GetInstance();
			    // Needs a SoldierHitFeedback on the character, since the fire FX is attached to
			    // its bones.
			    var stickyFire = new StickyFireEffect((fxGO != null)? fxGO.GetComponent<SimpleFx>() : null, _stickyFirePool, 
			                                          ch, ch.GetComponent<SoldierHitFeedback>().bones.transform, _stickyFireDuration, _stickyFireTickInterval, StickyFireTick);
			    _activeStickyFireEffectByCharacter.Add(ch,stickyFire);
            }
		}
	}
	
	private void StickyFireTick(StickyFireEffect fx)
	{
		fx.target.Hit(_stickyFireDamage);
	}
	
	private void StickyFireFxHasEnded(GameObject go)
	{
		_stickyFirePool.DisposeInstance(go);
	}

	public override EWeapon Type 
	{
		get {
			return EWeapon.E_NAPALM;
		}
	}
	
	public override void Upgrade (AbstractWeapon.EUpgradeType eUpgrade)
	{
		switch(eUpgrade)
		{
		case EUpgradeType.E_AMMO_IMPROVED:
			_magazine.magazineProperties.maxShells = _upgradedMagazineCapacity;
			_magazine.Reload();
			break;
		case EUpgradeType.E_TRAIL_WIDTH_IMPROVED:
			// Widens the trail by raising the random lateral spacing between dropped bullets.
			_bulletRandomLateralSpacing = _upgradedBulletRandomLateralSpacing;
			break;
		case EUpgradeType.E_SLOW_BURN:
			// _napalmDuration is read when each fire is built, so only fires created after this
			// upgrade last longer.
			_napalmDuration = _upgradedNapalmDuration;
			break;
		case EUpgradeType.E_STICKY_FIRE:
			_stickyFire = true;
			break;
		default:
			Debug.LogError("This weapon does not support " + eUpgrade);
			break;
		}
	}
}

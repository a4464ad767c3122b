/*
 * An explosive barrel that, once killed, hides its mesh, plays an explosion, damages the Hittables
 * inside a sphere, then leaves a napalm zone that damages on every tick for a set duration. Awake
 * builds the explosion FX, napalm FX and detector as child objects and keeps both timers stopped.
 * The calls then run in a chain: SpecificDeath, ExplosionDetectionDone, ExplosionFxHasEnded,
 * repeated NapalmTick, NapalmEnd, and NapalmFxHasEnded, which destroys the barrel. One detector
 * serves both phases, with only its radius changed between them.
 */
using UnityEngine;

public class ExplosiveBarrel : Hittable
{
	[SerializeField]
	private GameObject _barrel;

	[SerializeField]
	private GameObject _explosionPrefab;
	private SimpleFx _localExplosion;

	[SerializeField]
	private GameObject _napalmPrefab;
	private SimpleFx _localNapalm;

	[SerializeField]
	private GameObject _areaDetectionPrefab;
	private TriggersAreaDetection _localDetector;

	[SerializeField]
	private DamageProperties _explosionDamage = new DamageProperties();
	private GameplayTimer _napalmDurationTimer = new GameplayTimer();
	private GameplayLoopTimer _napalmTickloopTimer = new GameplayLoopTimer();

	[SerializeField]
	private float _explosionRadius = 10f;

	[SerializeField]
	private DamageProperties _napalmDamage = new DamageProperties();

	[SerializeField]
	private float _napalmRadius = 10f;

	[SerializeField]
	private float _napalmDuration = 10f;

	[SerializeField]
	private float _napalmTickInterval = 0.5f;

	private void Awake()
	{
		this._localExplosion = ((GameObject)Instantiate(this._explosionPrefab)).GetComponent<SimpleFx>();
		_localExplosion.transform.parent = this.transform;
		_localExplosion.transform.position = this.transform.position;
		_localExplosion.fXEndEvent += ExplosionFxHasEnded;
		_localExplosion.gameObject.SetActive(false);

		this._localDetector = ((GameObject)Instantiate(this._areaDetectionPrefab)).GetComponent<TriggersAreaDetection>();
		_localDetector.transform.parent = this.transform;
		_localDetector.transform.position = this.transform.position;

		this._localNapalm = ((GameObject)Instantiate(this._napalmPrefab)).GetComponent<SimpleFx>();
		_localNapalm.transform.parent = this.transform;
		_localNapalm.transform.position = this.transform.position;
		_localNapalm.fXEndEvent += NapalmFxHasEnded;
		_localNapalm.gameObject.SetActive(false);

		// The interval and duration are copied into the timers here, so changing the fields after
		// Awake has no effect.
		_napalmTickloopTimer.TimerDuration = _napalmTickInterval;
		_napalmTickloopTimer.timerEndedEvent += NapalmTick;
		_napalmTickloopTimer.Stop();

		_napalmDurationTimer.TimerDuration = _napalmDuration;
		_napalmDurationTimer.timerEndedEvent += NapalmEnd;
		_napalmDurationTimer.Stop();
	}

	private void Update()
	{
		// Timers freeze while the game is paused, which stretches the napalm phase by the paused
		// time.
		if (!InGameScene.Paused)
		{
			_napalmDurationTimer.Update();
			_napalmTickloopTimer.Update();
		}
	}

	/// <summary>
	/// Left empty, so hits that do not kill the barrel produce no effect here.
	/// </summary>
	public override void SpecificHit(DamageProperties damage)
	{
	}

	public override void SpecificDeath(DamageProperties damage)
	{
		_barrel.SetActive(false);
		_localExplosion.gameObject.SetActive(true);
		_localExplosion.StartFx();

		// The detector is lifted 3 units above the barrel before the explosion sweep.
		_localDetector.transform.position = this.transform.position + Vector3.up * 3f;
		_localDetector.GetComponent<SphereCollider>().radius = _explosionRadius;

		_localDetector.StartTrigger(ExplosionDetectionDone);
	}

	private void ExplosionDetectionDone(TriggersAreaDetection sender)
	{
		foreach (Hittable hittable in _localDetector.Detect())
		{
			hittable.Hit(_explosionDamage);
		}
		// Switches to the napalm radius after the blast, so every later NapalmTick sweep uses it;
		// with the defaults both are 10.
		_localDetector.GetComponent<SphereCollider>().radius = _napalmRadius;
		_localDetector.StopTrigger();
	}

	private void ExplosionFxHasEnded(GameObject localExplosionSender)
	{
		this._localExplosion.gameObject.SetActive(false);
		this._napalmDurationTimer.StartTimer();
		// Napalm starts only when the explosion FX reports its end; the defaults give a 0.5 s tick
		// interval inside a 10 s window.
		this._napalmTickloopTimer.StartTimer();
		this._localNapalm.gameObject.SetActive(true);
		this._localNapalm.StartFx();
	}

	private void NapalmTick()
	{
		_localDetector.StartTrigger(NapalmDetectionDone);
	}

	private void NapalmDetectionDone(TriggersAreaDetection sender)
	{
		foreach (Hittable hittable in _localDetector.Detect())
		{
			hittable.Hit(_napalmDamage);
		}
		_localDetector.StopTrigger();
	}

	private void NapalmEnd()
	{
		// Ticks stop here, but the barrel is destroyed only when the napalm FX raises its end
		// event.
		_localNapalm.StopFx();
		this._napalmTickloopTimer.Stop();
	}

	private void NapalmFxHasEnded(GameObject napalmFx)
	{
		Destroy(this.gameObject);
	}
}

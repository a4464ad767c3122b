/*
 * Slide-to-bomb weapon: a double-slide gesture draws a ground trail, and on release a helicopter
 * flies in along it, drops a row of bombs at evenly spaced points, then flies away. _currentState
 * drives the sequence NONE → AIMING → HELICO_MOVE_IN → FIRING → HELICO_MOVE_OUT → NONE. Gestures
 * move it through the first steps, the timer calls LaunchBullet during FIRING, and Update animates
 * the helicopter every frame. Each bomb is a pooled projectile; on impact Explosion plays a pooled
 * effect and places a pooled sphere trigger whose detected Hittables take _explosionDamage. Start
 * must run before input is enabled, since it creates the trail, the helicopter and the pools.
 */
using UnityEngine;
using Valbezo;

public abstract class WeaponTrailDrop : AbstractWeapon
{
	/// <summary>
	/// NONE is idle and AIMING is while the gesture is held. MOVE_IN, FIRING and MOVE_OUT are the
	/// helicopter's phases.
	/// </summary>
	private enum EPowerState
	{
		E_POWER_STATE_NONE = 0,
		E_POWER_STATE_AIMING,
		E_POWER_STATE_FIRING,
		E_POWER_STATE_HELICO_MOVE_IN,
		E_POWER_STATE_HELICO_MOVE_OUT
	}

	[SerializeField]
	protected TimeMagazineController _magazine = new TimeMagazineController();

	[SerializeField]
	protected DamageProperties _explosionDamage = new DamageProperties();
	[SerializeField]
	float _explosionRadius = 10.0f;

	[SerializeField]
	float _minimumSlideDistance = 10.0f;

	[SerializeField]
	float _bulletDropAltitude = 20.0f;
	/// <summary>
	/// Counts BulletSpacing writes; maxShells is rescaled only on the first write.
	/// </summary>
	private int _bulletSpacingModificationCount = 0;

	/// <summary>
	/// Also resizes the sphere colliders of every pooled detection instance.
	/// </summary>
	protected float ExplosionRadius {
		set {
			_explosionRadius = value;
			ChangeExplosionRadius ();
		}
	}

	/// <summary>
	/// The effective spacing is the base times the ratio, and setting it stores value /
	/// _bulletSpacing as the ratio. Example: base 12 set to 24 gives ratio 2, maxShells 20 becomes
	/// 10, and the drop period goes from 0.4 to 0.8 s. Spacing and period scale together, so the
	/// helicopter's speed over the ground stays the same.
	/// </summary>
	protected float BulletSpacing {
		get { return _bulletSpacing * _bulletSpacingRatio; }
		set {
			_bulletSpacingRatio = value / _bulletSpacing;

			if (_bulletSpacingModificationCount == 0) {
				_magazine.magazineProperties.maxShells = Mathf.RoundToInt (_magazine.magazineProperties.maxShells / _bulletSpacingRatio);
			} else {
				// On a second write the ratio and timer period still change, but maxShells keeps
				// its earlier value.
				Debug.LogError ("You can't modify the bullet spacing twice!");
			}
		
			_launchBulletTimer.TimerDuration = TimeBetweenTwoBullets;

			// Refills the magazine to the new maxShells.
			_magazine.Reload ();

			_bulletSpacingModificationCount++;
		}
	}

	[SerializeField]
	GameObject _helicoPrefab;
	GameObject _helico;
	
	[SerializeField]
	float _helicoArrivalTime = 2.0f;
	[SerializeField]
	float _helicoDescendDeceleration = 10.0f;
	[SerializeField]
	private float _helicoBaseForwardSlope = 0.2f;

	[SerializeField]
	private float _helicoBalancingFrequency = 2.0f;
	[SerializeField]
	private float _helicoBalancingMaxAngle  = 20.0f;

	/// <summary>
	/// Gesture start on the ground and the trail end as clamped by TrailFeedback.Move; both are
	/// zeroed on cancel.
	/// </summary>
	Vector3 _initPos;
	Vector3 _endPos;

	[SerializeField]
	float _bulletSpacing = 12.0f;
	private float _bulletSpacingRatio = 1.0f;

	[SerializeField]
	float _timeBetweenTwoBullets = 0.4f;

	float TimeBetweenTwoBullets {
		get { return _timeBetweenTwoBullets * _bulletSpacingRatio; }
	}

	GameplayLoopTimer _launchBulletTimer = new GameplayLoopTimer();

	Vector3 _powerDirection;
	Vector3 _powerTangeant;

	[SerializeField]
	protected float _bulletRandomLateralSpacing = 3.0f;
	[SerializeField]
	float _bulletSpeed = 50;
	
	Vector3 _helicoDeparturePos;
	EPowerState _currentState;
	/// <summary>
	/// Index of the next bomb; LaunchBullet runs it from 0 to _bulletsNumber inclusive.
	/// </summary>
	int _progress;
	float _helicoSpeed;
	
	/// <summary>
	/// _helicoProgress is reset at each phase change. _helicoTotalProgress runs over the whole
	/// flight and drives the sway.
	/// </summary>
	float _helicoProgress;
	float _helicoTotalProgress;

	Animation _helicoAnimation;

	bool _helicoFxStopped;

	/// <summary>
	/// Saved because DoubleSlideEnd raises _bulletDropAltitude by the terrain height on every run,
	/// and MOVE_OUT restores it.
	/// </summary>
	float _bulletDropAltitudeInit;

	[SerializeField]
	Color _aimingTrailFeedbackColor = new Color(1.0f, 1.0f, 0.0f, 0.0f);
	[SerializeField]
	Color _aimingTooShortTrailFeedbackColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);
	[SerializeField]
	Color _launchedTrailFeedbackColor = new Color(1.0f, 0.0f, 0.0f, 0.0f);

	[SerializeField]
	TrailFeedback _trailProjectorPrefab;
	[SerializeField]
	TrailFeedback _trailDecalPrefab;
	TrailFeedback _trailFeedback;
	public event System.Action doubleSlideShoot;
	
	[SerializeField]
	Pool _bombsPool = new Pool();

	[SerializeField]
	Pool _explosionPool = new Pool();

	[SerializeField]
	Pool _explosionDetectionPool = new Pool();

	int _bulletsNumber = 20;
	
	public override AbstractMagazine Magazine
	{
		get
		{
			return _magazine;
		}
	}

	/// <summary>
	/// Inactive bombs are parked high above the scene.
	/// </summary>
	void InitBombPool(GameObject go)
	{
		PowerProjectileDirectionnal ppd = go.GetComponent<PowerProjectileDirectionnal>();
		ppd.Speed = _bulletSpeed;
		go.transform.position = Vector3.up * 10000.0f;
		Pool.DeactivateBasicFunction( go );
	}

	/// <summary>
	/// Detection instances are activated, then sized to the current radius.
	/// </summary>
	void InitExplosionDetectionPool(GameObject go)
	{
		Pool.ActivateBasicFunction( go );
		InitExplosionDetection( go );
	}

	void InitExplosionDetection(GameObject go)
	{
		go.GetComponent<SphereCollider>().radius = _explosionRadius;
	}

	void Start()
	{
		_launchBulletTimer.TimerDuration = TimeBetweenTwoBullets;
		_launchBulletTimer.timerEndedEvent += LaunchBullet;

		_magazine.Start();

		_bulletDropAltitudeInit = _bulletDropAltitude;

		// A projector trail on graphics config E_3 or higher, a decal otherwise.
		if( Valbezo.PlatformBridge.Instance.GraphConfigUsed >= Valbezo.PlatformBridge.EGraphicsConfig.E_3 )
			_trailFeedback = Instantiate( _trailProjectorPrefab ) as TrailFeedback;
		else
			_trailFeedback = Instantiate( _trailDecalPrefab ) as TrailFeedback;

		// Hidden until a slide begins.
		_trailFeedback.transform.parent = transform;
		_trailFeedback.gameObject.SetActive( false );

		_bombsPool.Start( gameObject, InitBombPool, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction );
		_explosionPool.Start( gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction );
		_explosionDetectionPool.Start( gameObject, InitExplosionDetectionPool, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction );

		_helico = Instantiate( _helicoPrefab ) as GameObject;
		_helicoAnimation = _helico.GetComponentInChildren<Animation>();
		_helico.SetActive( false );

		ExtraStart();

		InGameScene.StartExitInGameSceneEvent += OnStartExitScene;
	}

	void Update()
	{
		if( InGameScene.Paused )
			return;

		ExtraUpdate();

		_magazine.Update();
		_launchBulletTimer.Update();
		switch( _currentState )
		{
		case EPowerState.E_POWER_STATE_AIMING:
			break;

		case EPowerState.E_POWER_STATE_HELICO_MOVE_IN:
			_helicoProgress += Time.deltaTime;
			_helicoTotalProgress += Time.deltaTime;
			// Runs from -(arrival + period) up to 0. With arrival 2 and period 0.4 it starts at
			// -2.4, so the helicopter starts behind _initPos at 10·5.76 = 57.6 above drop
			// altitude. It then descends on a parabola to reach _initPos at drop altitude when the
			// value hits 0.
			float deccelerationProgress = _helicoProgress - _helicoArrivalTime - TimeBetweenTwoBullets;
			Vector3 position = _initPos + _helicoSpeed * deccelerationProgress * _powerDirection;
			position.y = _helicoDescendDeceleration * deccelerationProgress * deccelerationProgress + _bulletDropAltitude;

			// The nose pitches up by clamp(0.2·t², 0, 1) minus the base slope, levelling out as t
			// nears 0.
			Vector3 forward = _powerDirection + (Mathf.Clamp( 0.2f * deccelerationProgress * deccelerationProgress, 0.0f, 1.0f ) - _helicoBaseForwardSlope) * Vector3.up;

			_helico.transform.rotation = ComputeHelicoRotation( forward );
			_helico.transform.position = position;

			if( _helicoAnimation != null && ! _helicoAnimation.isPlaying )
				_helicoAnimation.Play();

			// On arrival the timer starts with timerTime preset to one period minus 0.1.
			if( deccelerationProgress >= 0 )
			{
				_helicoProgress = 0.0f;
				_launchBulletTimer.StartTimer();
				_launchBulletTimer.timerTime = TimeBetweenTwoBullets - 0.1f;
				_currentState = EPowerState.E_POWER_STATE_FIRING;
			}
			break;

		case EPowerState.E_POWER_STATE_FIRING:
			_helicoTotalProgress += Time.deltaTime;
			forward = _powerDirection - _helicoBaseForwardSlope * Vector3.up;
			_helico.transform.rotation = ComputeHelicoRotation( forward );
			// Constant speed during FIRING; _helicoSpeed was chosen to cover the trail over
			// _bulletsNumber + 1 periods.
			_helico.transform.position += Time.deltaTime * _helicoSpeed * _powerDirection;

			if( _helicoAnimation != null && ! _helicoAnimation.isPlaying )
				_helicoAnimation.Play();

			break;

		case EPowerState.E_POWER_STATE_HELICO_MOVE_OUT:
			_helicoTotalProgress += Time.deltaTime;
			_helicoProgress += Time.deltaTime;
			float time = _helicoProgress;
			// Leaves from where the last drop happened, climbing on the same parabola as the
			// descent and pitching the nose down.
			position = _helicoDeparturePos + _helicoSpeed * time * _powerDirection;
			position.y = _helicoDescendDeceleration * time * time + _bulletDropAltitude;

			forward = _powerDirection - (Mathf.Clamp( 0.2f * time * time, 0.0f, 1.0f ) + _helicoBaseForwardSlope) * Vector3.up;

			_helico.transform.rotation = ComputeHelicoRotation( forward );
			_helico.transform.position = position;

			if( _helicoAnimation != null && ! _helicoAnimation.isPlaying )
				_helicoAnimation.Play();

			// Stops the helicopter effect once, 1.1 s before the exit ends.
			if( ! _helicoFxStopped && time >= _helicoArrivalTime - 1.1f )
			{
				_helicoFxStopped = true;
				_helico.GetComponent<SimpleFx>().StopFx();
			}

			// Returns to idle and restores the base drop altitude.
			if( time >= _helicoArrivalTime )
			{
				_helicoProgress = 0.0f;
				_currentState = EPowerState.E_POWER_STATE_NONE;
				_bulletDropAltitude = _bulletDropAltitudeInit;
			}
			break;
		}
	}
	
	void OnStartExitScene()
	{
		EnableInput( false );

		_launchBulletTimer.timerEndedEvent -= LaunchBullet;

		_magazine.Destroy();
		InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;
	}

	/// <summary>
	/// Linear interpolation: coeff 0 gives vStart, 1 gives vEnd.
	/// </summary>
	Vector3 ComputeSharePoint( Vector3 vStart, Vector3 vEnd, float coeff )
	{
		return vStart + coeff * ( vEnd - vStart );
	}

	Quaternion ComputeHelicoRotation( Vector3 forward )
	{
		// Rolls the up vector toward _powerTangeant by an angle that swings between
		// ±_helicoBalancingMaxAngle. With frequency 2 the full swing takes π seconds.
		float angle = Mathf.Deg2Rad * _helicoBalancingMaxAngle * Mathf.Cos( _helicoBalancingFrequency * _helicoTotalProgress );
		Vector3 balancing =  Mathf.Cos( angle ) * Vector3.up + Mathf.Sin( angle ) * _powerTangeant;
		return Quaternion.LookRotation( forward , balancing);
	}

	/// <summary>
	/// Guards against double subscription or removal of the four gesture handlers.
	/// </summary>
	bool _inputsEnabled = false;
	public override void EnableInput(bool enable) 
	{
		InGameInputController input = InGameInputController.Instance;

		if( enable && ! _inputsEnabled )
		{
			input.weaponDoubleSlideEvents.begin += DoubleSlideBegin;
			input.weaponDoubleSlideEvents.move += DoubleSlideMove;
			input.weaponDoubleSlideEvents.end += DoubleSlideEnd;
			input.weaponDoubleSlideEvents.cancel += DoubleSlideCancel;

			_inputsEnabled = true;
		}
		else if ( ! enable && _inputsEnabled )
		{
			input.weaponDoubleSlideEvents.begin -= DoubleSlideBegin;
			input.weaponDoubleSlideEvents.move -= DoubleSlideMove;
			input.weaponDoubleSlideEvents.end -= DoubleSlideEnd;
			input.weaponDoubleSlideEvents.cancel -= DoubleSlideCancel;
			
			_inputsEnabled = false;
		}
	}

	/// <summary>
	/// Only aborts while aiming; a launched run cannot be cancelled.
	/// </summary>
	void DoubleSlideCancel()
	{
		if (_currentState == EPowerState.E_POWER_STATE_AIMING) 
		{
			_currentState = EPowerState.E_POWER_STATE_NONE;
			_endPos = Vector3.zero;
			_initPos = Vector3.zero;
			_launchBulletTimer.Stop();
			_helico.SetActive(false);
			_trailFeedback.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Returns false when a run is already active or the magazine cannot shoot; the no-ammo case
	/// also shows feedback at the cursor. The start point uses the cursor position from when the
	/// gesture began.
	/// </summary>
	bool DoubleSlideBegin ()
	{
		if( _currentState != EPowerState.E_POWER_STATE_NONE )
			return false;

		if( ! _magazine.CanShoot() )
		{
			GameObject instance = NoShootFeedback.Instance.GetNoAmmoInstance();
			if( instance != null )
			{
				instance.transform.position = InGameCursor.Instance.PositionOnClosestGround;
				instance.GetComponent<SimpleFx>().StartFx( (GameObject fx) => {
					fx.GetComponent<AutoDisposablePooledObject>().AutoDispose();
				});
			}

			return false;
		}


		_initPos = InGameCursor.Instance.PositionOnClosestGroundOnBeganGesture;
		_currentState = EPowerState.E_POWER_STATE_AIMING;
		_trailFeedback.gameObject.SetActive(true);
		// Draws the trail right away instead of waiting for the first move.
		DoubleSlideMove();

		return true;
	}

	void DoubleSlideMove ()
	{
		Vector3 end = InGameCursor.Instance.PositionOnClosestGround;
		// Maximum trail length is (maxShells − 1) spacings, at least one; for example 20 shells at
		// spacing 12 gives 228. Move returns the clamped end in xyz and its distance from the
		// start in w.
		int numberOfBullets = _magazine.magazineProperties.maxShells - 1 <= 0 ? 1 : _magazine.magazineProperties.maxShells - 1; 
		Vector4 endPoint = _trailFeedback.Move (_initPos, end,numberOfBullets * BulletSpacing);
		_endPos = endPoint.XYZ ();
		float endDistanceFromInit = endPoint.w;

		if (endDistanceFromInit < _minimumSlideDistance) {
			_trailFeedback.SetColor (_aimingTooShortTrailFeedbackColor);
		} else {
			_trailFeedback.SetColor (_aimingTrailFeedbackColor);
		}
	}

	void DoubleSlideEnd ()
	{
		if( _currentState != EPowerState.E_POWER_STATE_AIMING )
			return;

		// Slides shorter than the minimum are treated as a cancel.
		float distance = ( _endPos - _initPos ).magnitude;

		if( distance < _minimumSlideDistance )
		{
			_launchBulletTimer.Stop();
			DoubleSlideCancel();
			return;
		}

		if( doubleSlideShoot != null )
			doubleSlideShoot();

		_progress = 0;

		// Raises the flight altitude by the higher of the two trail ends.
		_bulletDropAltitude += Mathf.Max( _initPos.y, _endPos.y );

		// Direction is flattened to horizontal; the tangent is the horizontal perpendicular used
		// for bomb scatter and sway.
		_powerDirection = _endPos - _initPos;
		_powerDirection.y = 0;
		_powerDirection = _powerDirection.normalized;

		_powerTangeant = Vector3.Cross( _powerDirection, Vector3.up );

		// Example: distance 100 and spacing 12 give 8 intervals, so 9 drops (progress 0 through 8)
		// and speed 100 / (0.4·9) ≈ 27.8.
		_bulletsNumber = Mathf.FloorToInt( distance / BulletSpacing );
		_bulletsNumber += (_bulletsNumber <= 0) ? 1 : 0;

		_helicoProgress = 0;
		_helicoTotalProgress = 0;
		_helico.SetActive( true );
		_helicoSpeed = distance / ( TimeBetweenTwoBullets * ( _bulletsNumber + 1.0f ) );
		_currentState = EPowerState.E_POWER_STATE_HELICO_MOVE_IN;
		_helicoFxStopped = false;
			
		// The helicopter is deactivated when its effect finishes.
		_helico.GetComponent<SimpleFx>().StartFx( (GameObject fx) => {
			_helico.SetActive( false );
		} );

		_trailFeedback.SetColor(_launchedTrailFeedbackColor);
	}

	void LaunchBullet()
	{
		// After _bulletsNumber + 1 drops, starts the exit, hides the trail and refills the
		// magazine.
		if( _progress > _bulletsNumber )
		{
			_launchBulletTimer.Stop();
			_helicoDeparturePos = _helico.transform.position;
			_currentState = EPowerState.E_POWER_STATE_HELICO_MOVE_OUT;
			_trailFeedback.gameObject.SetActive( false );
			_magazine.Reload();
		}
		else
		{
			// Runs from 0 to 1 inclusive; with 8 intervals, progress 2 gives 0.25 along the trail.
			float shareOnPath = (float)_progress / (float)_bulletsNumber;
			Vector3 dropPosition = ComputeSharePoint( _initPos, _endPos, shareOnPath );

			float randomPerspective = Random.Range( -_bulletRandomLateralSpacing, _bulletRandomLateralSpacing );

			dropPosition += _powerTangeant * randomPerspective;

			// SampleHeight is relative to the terrain's origin, so the terrain's y is added back
			// to place the bomb target on the surface.
			float height = Terrain.activeTerrain.SampleHeight(dropPosition);
			dropPosition.y = height + Terrain.activeTerrain.transform.position.y;

			// A drop slot with no bullet left produces no bomb, but still advances the progress.
			if( _magazine.UseABullet() )
				Shoot( _helico.transform.position, dropPosition, null );

			_progress++;
		}
	}

	void Shoot( Vector3 start, Vector3 aimPosition, Hittable target )
	{
		GameObject go = _bombsPool.GetInstance();
		if( go != null )
		{
			PowerProjectileDirectionnal ppd = go.GetComponent<PowerProjectileDirectionnal>();
			ppd.SetSource( start );			
			ppd.SetTarget( aimPosition );			
			ppd.StartFx( (GameObject proj) => { _bombsPool.DisposeInstance( proj ); }, 
			            (GameObject sender) => { Explosion( sender.transform.position ); } );
		}
	}

	void Explosion( Vector3 position )
	{
		// The visual effect and the damage trigger come from separate pools.
		ExplosionFx( position );

		GameObject go = _explosionDetectionPool.GetInstance();
		if( go != null )
		{
			go.transform.position = position;
			go.GetComponent<TriggersAreaDetection>().StartTrigger( ExplosionDetectionDone );
		}
	}

	void ExplosionFx(Vector3 position)
	{
		GameObject fx = _explosionPool.GetInstance();
		if( fx != null )
		{
			fx.transform.position = position;
			// The pool is captured in a local, so disposal targets the pool the effect came from
			// even if ChangeExplosionPool swaps it before the effect ends.
			Pool p = _explosionPool;
			fx.GetComponent<SimpleFx>().StartFx( (GameObject sender) =>
			                                    {
				p.DisposeInstance( sender );
				ExtraExplosionHasEnded( sender.transform.position );
			} );
			ExtraExplosionFx( position );
		} else
			ExtraExplosionHasEnded (position);

	}

	protected virtual void ExtraExplosionFx(Vector3 position)
	{
	}

	/// <summary>
	/// Every Hittable found takes the damage once, then the trigger is stopped and returned to its
	/// pool.
	/// </summary>
	void ExplosionDetectionDone( TriggersAreaDetection sender )
	{
		foreach( Hittable t in sender.Detect() )
		{
			t.Hit( _explosionDamage );
		}

		sender.StopTrigger();
		_explosionDetectionPool.DisposeInstance( sender.gameObject );

	}

	void ChangeExplosionRadius()
	{
		_explosionDetectionPool.ApplyOnAll( InitExplosionDetection );
	}
	
	protected void ChangeExplosionPool( Pool newPool )
	{
		_explosionPool = newPool;
	}

	protected virtual void ExtraStart()
	{

	}

	protected virtual void ExtraUpdate()
	{

	}
	protected virtual void ExtraExplosionHasEnded( Vector3 position )
	{
		
	}
}

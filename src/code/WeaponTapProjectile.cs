/*
 * Tap-to-fire weapon: each tap reads the cursor, picks an aim point and an optional Hittable, and
 * fires a pooled projectile from the bunker if the magazine allows it and the point is in range
 * and not occluded. Start prepares five pools and the magazine and subscribes to scene exit; taps
 * only reach Shoot after EnableInput(true). Refused shots raise tapShoot with a cause and show a
 * feedback effect at the aim point. On impact the targeted Hittable takes _damage, or a ground
 * effect plays. Subclasses extend it through ExtraStart, ExtraShoot and ExtraBulletHasHit.
 */
using UnityEngine;

public abstract class WeaponTapProjectile : AbstractWeapon
{
	/// <summary>
	/// Reported through tapShoot; E_NONE means a bullet was actually fired.
	/// </summary>
	public enum ENoShootCause
	{
		E_NONE,
		E_NO_AMMO,
		E_OUT_OF_RANGE,
		E_NO_VISIBILITY
	}

	[SerializeField]
	protected
	SimpleMagazineController _magazine = new SimpleMagazineController();

	[SerializeField]
	protected
	DamageProperties _damage = new DamageProperties();
	[SerializeField]
	protected
	RangeProperties _range = new RangeProperties();

	[SerializeField]
	float _bulletSpeed = 300;

	[SerializeField]
	protected
	Pool _bulletPool = new Pool();

	[SerializeField]
	protected
	Pool _piercingBulletPool = new Pool();

	[SerializeField]
	Pool _tapFeedbackPool = new Pool();

	[SerializeField]
	Pool _groundHitPool = new Pool();

	[SerializeField]
	Pool _shotFxPool = new Pool();

	/// <summary>
	/// Read by ActuallyShoot to pick between the piercing and the normal bullet pool.
	/// </summary>
	protected bool _piercing;

	/// <summary>
	/// Raised once per tap outcome, except when the magazine cannot shoot yet is not empty, which
	/// raises nothing.
	/// </summary>
	public System.Action<ENoShootCause> tapShoot;
	

	public override AbstractMagazine Magazine
	{
		get
		{
			return _magazine;
		}
	}

	/// <summary>
	/// Pool init callback: sets the projectile speed once per pooled instance, then leaves it
	/// inactive until taken.
	/// </summary>
	void InitBullet(GameObject go)
	{
		PowerProjectileDirectionnal ppd = go.GetComponent<PowerProjectileDirectionnal>();
		ppd.Speed = _bulletSpeed;
		Pool.DeactivateBasicFunction( go );
	}

	void Start()
	{
		_bulletPool.Start( gameObject, InitBullet, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction );
		_piercingBulletPool.Start( gameObject, InitBullet, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction );
		_tapFeedbackPool.Start( gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction );
		_groundHitPool.Start( gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction );
		_shotFxPool.Start( gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction );

		_magazine.Start();

		InGameScene.StartExitInGameSceneEvent += OnStartExitScene;

		ExtraStart();
	}
	
	void Update()
	{
		// While paused the magazine does not advance.
		if( InGameScene.Paused )
			return;

		_magazine.Update();
	}

	/// <summary>
	/// Unsubscribes itself, so exit cleanup runs once per Start.
	/// </summary>
	void OnStartExitScene()
	{
		_magazine.Destroy();
		EnableInput( false );
		InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;
	}

	/// <summary>
	/// Guards against adding Shoot to the tap event twice, or removing it when it was never added.
	/// </summary>
	bool _inputsEnabled = false;
	public override void EnableInput(bool enable) 
	{
		InGameInputController input = InGameInputController.Instance;
		
		if( enable && ! _inputsEnabled )
		{
			input.weaponTapEvents.tap += Shoot;
			_inputsEnabled = true;
		}
		else if ( ! enable && _inputsEnabled )
		{
			input.weaponTapEvents.tap -= Shoot;
			_inputsEnabled = false;
		}
	}

	public void Shoot()
	{
		InGameCursor c = InGameCursor.Instance;
		
		Hittable h = null;
		Vector3 end;
		// A Hittable standing on ground aims at the ground point, otherwise at its transform. With
		// neither hittable nor ground the aim is Vector3.zero, which still goes through the range
		// check.
		if( c.IsOnHittable )
		{
			h = c.ClosestHittable;
			end = c.IsOnHittableGround ? c.PositionOnClosestGround : h.transform.position;
		}
		else
			end = c.IsOnGround ? c.PositionOnClosestGround : Vector3.zero;

		TryToShoot( h, end, c.IsOnHittableGround );
	}

	private void TryToShoot(Hittable hittable, Vector3 end, bool isOnHittableGround)
	{
		if( _magazine.CanShoot() )
		{
			Vector3 start = Bunker.Instance.GetStartPoint();
			// Compares squared lengths to skip a square root; for example start (0,0,0) and end
			// (30,0,40) give 2500.
			bool withinRange = ! _range.IsOutOfSqrRange( (end-start).sqrMagnitude );
			// The occlusion raycast runs only when in range, thanks to the short-circuit.
			bool targetOccluded = withinRange && RifleBulletRaycast.IsTargetOccluded( start, end, hittable );

			if( withinRange && ! targetOccluded )
			{
				DisplayTapFeedback( end );
				// A bullet is spent only on a shot that really fires.
				_magazine.UseABullet();
				ActuallyShoot( start, end, hittable, isOnHittableGround );

				if( tapShoot != null )
					tapShoot( ENoShootCause.E_NONE );
			}
			else
			{
				if( ! withinRange )
				{
					if( tapShoot != null )
						tapShoot( ENoShootCause.E_OUT_OF_RANGE );
					
					RangeFeedback.GetInstance( _range.eRange ).BlinkFeedback();
				}
				else if( tapShoot != null )
					tapShoot( ENoShootCause.E_NO_VISIBILITY );

				// Both refusal causes show the same no-visibility effect.
				DisplayNoVisibilityFeedback( end );
			}
		}
		else if( _magazine.magazineProperties.Empty )
		{
			DisplayNoAmmoFeedback( end );

			if( tapShoot != null )
				tapShoot( ENoShootCause.E_NO_AMMO );
		}
	}

	void ActuallyShoot( Vector3 start, Vector3 end, Hittable hittable, bool isOnHittableGround )
	{
		GameObject shotFx = _shotFxPool.GetInstance();
		if( shotFx != null )		
		{
			shotFx.transform.position = Bunker.Instance.GetStartPoint();
			shotFx.GetComponent<SimpleFx>().StartFx( (GameObject fx) => 
			                                  {
				_shotFxPool.DisposeInstance( fx );
			} );
		}

		// The chosen pool is held in a local, so the dispose callback returns the bullet to the
		// pool it came from even if _piercing changes in flight.
		Pool bulletPool = _piercing ? _piercingBulletPool : _bulletPool;
		GameObject bullet = bulletPool.GetInstance();
		if( bullet != null )
		{
			PowerProjectileDirectionnal proj = bullet.GetComponent<PowerProjectileDirectionnal>();		
			proj.SetSource( Bunker.Instance.GetStartPoint() );
			if( hittable != null )
			{
				// Ground hits keep both the target transform and the exact ground point; otherwise
				// only the transform is followed.
				if( isOnHittableGround )
					proj.SetTarget( hittable.transform, end );
				else
					proj.SetTarget( hittable.transform );
			}
			else
				proj.SetTarget( end );

			proj.StartFx( (GameObject projectile) => 
			             {
				bulletPool.DisposeInstance( projectile );
			} , BulletHasHit );
		}

		ExtraShoot( start, end, hittable );
	}
	
	protected abstract void ExtraStart();

	protected abstract void ExtraShoot( Vector3 start, Vector3 end, Hittable hittable );
	
	/// <summary>
	/// Hit callback for every bullet: a projectile with a target transform damages that object's
	/// Hittable, one without plays a ground effect where it landed.
	/// </summary>
	protected void BulletHasHit( GameObject sender ) 
	{
		Transform target = sender.GetComponent<PowerProjectileDirectionnal>().TransformTarget;
		if( target != null )
		{
			target.GetComponent<Hittable>().Hit( _damage ); 
		}
		else
		{
			GroundFXHandling( sender.transform.position );
		}

		ExtraBulletHasHit( sender, target );
	}

	protected abstract void ExtraBulletHasHit( GameObject sender, Transform target );

	 void GroundFXHandling( Vector3 position )
	{
		// Ground effects are skipped when no FXManager instance exists.
		if( FXManager.Instance != null )
		{
			GameObject go = _groundHitPool.GetInstance();
			if( go != null )
			{
				SimpleFx fx = go.GetComponent<SimpleFx>();
				fx.transform.position = position;
				fx.transform.LookAt( Bunker.Instance.GetStartPoint() );
				// Disposal back to this weapon's pool happens when the effect reports it has
				// finished.
				fx.StartFx( (GameObject _fx) =>
				{
					_groundHitPool.DisposeInstance( _fx );
				});
			}
		}
	}

	private void DisplayNoAmmoFeedback(Vector3 position)
	{
		// Refusal effects come from the shared NoShootFeedback and dispose of themselves, unlike
		// tap feedback, which returns to this weapon's own pool.
		GameObject instance = NoShootFeedback.Instance.GetNoAmmoInstance();
		if( instance != null )
		{
			instance.transform.position = position;
			instance.GetComponent<SimpleFx>().StartFx( (GameObject fx) => {
				fx.GetComponent<AutoDisposablePooledObject>().AutoDispose();
			});
		}
	}

	private void DisplayNoVisibilityFeedback(Vector3 position)
	{
		GameObject instance = NoShootFeedback.Instance.GetNoVisibiltyInstance();
		if( instance != null )
		{
			instance.transform.position = position;
			instance.GetComponent<SimpleFx>().StartFx( (GameObject fx) => {
				fx.GetComponent<AutoDisposablePooledObject>().AutoDispose();
			});
		}
	}

	void DisplayTapFeedback( Vector3 pos )
	{
		GameObject instance = _tapFeedbackPool.GetInstance();
		if( instance != null )
		{
			instance.transform.position = pos;
			instance.GetComponent<SimpleFx>().StartFx( (GameObject fx)=> {
				_tapFeedbackPool.DisposeInstance( fx ); } );
		}
	}
}

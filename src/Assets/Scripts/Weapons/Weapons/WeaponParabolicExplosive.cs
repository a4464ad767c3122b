/*
 * Aims and throws an explosive projectile along a curved path using a long-press input, then
 * damages everything caught in a spherical area where it lands. Start must run first: it creates
 * the local aiming markers and arrow and starts every pool. After that the input controller drives
 * the handlers in order: begin (loading marker, returns the delay), finishLoading (shows arrow and
 * target marker), move, and end (shoot) or cancel. The _loading and _visibility flags are shared
 * across these handlers and decide what each one shows and whether release fires. Subclasses hook
 * in through the Extra* virtual methods and the protected upgrade and setter members.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Projectile throw orthogonal to movement direction
/// </summary>
public abstract class WeaponParabolicExplosive : AbstractWeapon
{
    #region editor fields
    /// <summary>
    /// Ammo source: CanShoot gates InputBegin and InputMove, and UseABullet is called only after a
    /// projectile has really been launched; its Start, Update and Destroy are driven from this
    /// component.
    /// </summary>
    [SerializeField]
    protected SimpleMagazineController _magazine = new SimpleMagazineController();
    [SerializeField]
    private float _longpressLoadingDelay = 1.0f;
    [SerializeField]
    private float _projectileFlyingTime = 2.0f;
    [SerializeField]
    private RangeProperties _range = new RangeProperties();
    [SerializeField]
    private DamageProperties _damage = new DamageProperties();
    [SerializeField]
    private float _explosionDetectionRadius = 7.0f;
    [SerializeField]
    private float _upgradedExplosionDetectionRadius = 10.0f;
    [SerializeField]
    private Pool _projectilesPool = new Pool();
    [SerializeField]
    private Pool _explosionPool = new Pool();
    [SerializeField]
    private Pool _explosionFxPool = new Pool();
    /// <summary>
    /// Replaces _explosionFxPool when the explosion size is upgraded.
    /// </summary>
    [SerializeField]
    private Pool _upgradedSizeExplosionFxPool = new Pool();
    [SerializeField]
    private Pool _shotFxPool = new Pool();
    [SerializeField]
    private GameObject _longPressFeedbackPrefab;
    [SerializeField]
    private SimpleFx _groundTargetMoveFeedbackPrefab;
    [SerializeField]
    private Pool _hitLocationFeedbackPool = new Pool();
    [SerializeField]
    private GameObject _noVisibility;
    [SerializeField]
    private Material _arrowMaterial;
    /// <summary>
    /// Passed as the single control value to both the live projectile and the aiming arrow, so the
    /// preview curve and the flight use the same parameter.
    /// </summary>
    [SerializeField]
    private float _controlPointAltitude = 40;

    #endregion editor fields

    #region variables
    public event Action longPressLoaded; // called when long press begin to feedback player he can released it to shoot
    /// <summary>
    /// Raised on every release that happens after loading finished, with whether a projectile was
    /// actually launched.
    /// </summary>
    public event Action<bool /*didShoot*/> longPressShoot;
    public event Action longPressHit;
    public event Action longPressCanceled;

    /// <summary>
    /// These local copies are created in Start and stay null until then, so any handler that
    /// touches them needs Start to have run.
    /// </summary>
    private GameObject _localLongPressLoadingFeedback = null;
    private SimpleFx _localGroundTargetMoveFeedback = null;
    private GameObject _localNoVisibility = null;
    private Abstract2DFunction _localArrow = null;

    /// <summary>
    /// True from InputBegin until loading finishes, the press is released or it is cancelled; while
    /// true, Move keeps the arrow hidden and leaves the markers as they are, and release aborts
    /// instead of shooting.
    /// </summary>
    private bool _loading = false;
    /// <summary>
    /// Result of the last range and occlusion test in Move; Shoot refuses to fire when it is false.
    /// It is reset to true in FinishLoading and Cancel, so the next Move treats any unreachable aim
    /// as a new change.
    /// </summary>
    private bool _visibility = true;

    /// <summary>
    /// Keeps EnableInput from subscribing or unsubscribing the handlers twice.
    /// </summary>
    private bool _inputsEnabled = false;
    /// <summary>
    /// Tells UpgradeExplosionSize whether the local markers and pools exist yet and can be
    /// rescaled.
    /// </summary>
    private bool _bStarted = false;

    /// <summary>
    /// Cleared by the LongpressLoadingDelay setter so the loading animation speed is recomputed on
    /// the next press.
    /// </summary>
    private bool _animationSpeedSet = false;

    //Debug

    private Vector3 _visibilityCheckFrom = Vector3.zero, _visibilityCheckTo = Vector3.zero;
    /// <summary>
    /// Links each in-flight projectile to its hit-location marker so that marker can go back to its
    /// pool when that projectile hits.
    /// </summary>
    private Dictionary<PowerProjectileParabolic, GameObject> _activeHitLocationFeedbacks = new Dictionary<PowerProjectileParabolic, GameObject>();    

    #endregion variables

    #region properties
    public override AbstractMagazine Magazine { get { return _magazine; } }
    protected float LongpressLoadingDelay { set { _longpressLoadingDelay = value; _animationSpeedSet = false; } }
    protected float ProjectileFlyingTime { set { _projectileFlyingTime = value; } }
    public enum InGameInputContext { E_POWER_LONG_PRESS_LOADING, E_POWER_LONG_PRESS_LOADED, E_NONE };
    public override float LoadingDuration { get { return _longpressLoadingDelay; } }

    #endregion properties

    #region Initializers
    /// <summary>
    /// Activation callback of the explosion pool: the radius is applied every time a detector is
    /// reused, so detectors created before an upgrade pick up the new radius.
    /// </summary>
    private void InitExplosionPool(GameObject go)
    {
        InitExplosion(go);
        Pool.ActivateBasicFunction(go);
    }
    
    private void InitExplosion(GameObject go)
    {
        go.GetComponent<SphereCollider>().radius = _explosionDetectionRadius;
    }

    /// <summary>
    /// Passed to the hit-location pool's Start in the slot where the other pools pass a
    /// deactivating function, so the marker is scaled as well as deactivated.
    /// </summary>
    private void InitGroundFeedbackPool(GameObject go)
    {
        InitGroundFeedback(go);
        Pool.DeactivateBasicFunction(go);
    }

    /// <summary>
    /// Only x and z scale with the radius: 7 gives 9.8 and the upgraded 10 gives 14, while y stays
    /// 1.
    /// </summary>
    private void InitGroundFeedback(GameObject go)
    {
        go.transform.localScale = new Vector3(_explosionDetectionRadius * 1.4f, 1, _explosionDetectionRadius * 1.4f);
    }

    /// <summary>
    /// Moves the projectile about 10000 units below the origin before deactivating it, so it is far
    /// from play space while unused.
    /// </summary>
    private void DeactivateProjectile(GameObject go)
    {
        go.transform.position = -10e3f * Vector3.up;
        Pool.DeactivateBasicFunction(go);
    }
    #endregion initializers

    #region unity callbacks
    /// <summary>
    /// Builds one loading marker, one target marker, one no-visibility marker and one aiming arrow
    /// for this weapon, then starts all pools with this object as owner.
    /// </summary>
    private void Start()
    {
        _bStarted = true;

        _magazine.Start();

        _localLongPressLoadingFeedback = Instantiate(_longPressFeedbackPrefab) as GameObject;
        InitGroundFeedback(_localLongPressLoadingFeedback);
        _localLongPressLoadingFeedback.SetActive(false);

        _localGroundTargetMoveFeedback = Instantiate(_groundTargetMoveFeedbackPrefab) as SimpleFx;
        _localGroundTargetMoveFeedback.transform.parent = transform;
        InitGroundFeedback(_localGroundTargetMoveFeedback.gameObject);
        _localGroundTargetMoveFeedback.gameObject.SetActive(false);

        _localNoVisibility = Instantiate(_noVisibility) as GameObject;
        _localNoVisibility.gameObject.SetActive(false);
        _localNoVisibility.transform.parent = transform;

        // A throwaway projectile instance is created only to read its FunctionPrefab, so the arrow
        // uses the same curve type as the real projectile; the instance is destroyed right away.
        GameObject localArrow = Instantiate(_projectilesPool.Prefab) as GameObject;
        _localArrow = Instantiate(localArrow.GetComponent<PowerProjectileParabolic>().FunctionPrefab) as Abstract2DFunction;
        GameObject.Destroy(localArrow);
        _localArrow.CreateArrow01(40, 0.97f, 3.0f, 6.0f, _arrowMaterial);
        _localArrow.gameObject.SetActive(false);

        _projectilesPool.Start(this.gameObject, DeactivateProjectile, Pool.ActivateBasicFunction, DeactivateProjectile);
        _explosionPool.Start(this.gameObject, Pool.DeactivateBasicFunction, InitExplosionPool, Pool.DeactivateBasicFunction);
        _explosionFxPool.Start(this.gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
        _upgradedSizeExplosionFxPool.Start(this.gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
        _shotFxPool.Start(this.gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
        _hitLocationFeedbackPool.Start(this.gameObject, InitGroundFeedbackPool, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);

        // Runs after the base pools are started, so subclasses can start their own pools at this
        // point.
        ExtraStart();

        // Unsubscribed again in OnStartExitScene, so the handler runs once per Start.
        InGameScene.StartExitInGameSceneEvent += OnStartExitScene;
    }

    private void Update()
    {
        // While the scene is paused the magazine is not updated.
        if( InGameScene.Paused )
            return;

        _magazine.Update();
    }

    private void OnDrawGizmosSelected()
    {
        if (_visibility)
        {
            Gizmos.color = Color.green;
        }
        else
        {
            Gizmos.color = Color.magenta;
        }
        Gizmos.DrawSphere(_visibilityCheckFrom, 1.0f);
        Gizmos.DrawSphere(_visibilityCheckTo, 1.0f);
        Gizmos.DrawLine(_visibilityCheckFrom, _visibilityCheckTo);
    }

    /// <summary>
    /// Releases the magazine, drops the input subscriptions and removes itself from the exit event.
    /// </summary>
    private void OnStartExitScene() // Destroy all temporary GameObject spawned on paused
    {
        _magazine.Destroy();
        this.EnableInput(false);

        InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;
    }
    #endregion unity callbacks

    #region upgrades
    /// <summary>
    /// Can be called before or after Start. Before Start, only the radius changes, and Start plus
    /// the pool callbacks apply it later. After Start, the markers, pooled hit markers and
    /// explosion detectors that already exist are rescaled at once.
    /// </summary>
    protected void UpgradeExplosionSize()
    {
        _explosionDetectionRadius = _upgradedExplosionDetectionRadius;

        if (_bStarted)
        {
            InitGroundFeedback(_localGroundTargetMoveFeedback.gameObject);
            InitGroundFeedback(_localLongPressLoadingFeedback);
            _hitLocationFeedbackPool.ApplyOnAll(InitGroundFeedback);
            _explosionPool.ApplyOnAll(InitExplosion);
        }

        // Only the reference is swapped; Explosion captures the pool in a local, so effects
        // already playing still return to the pool they came from.
        _explosionFxPool = _upgradedSizeExplosionFxPool;
    }

    /// <summary>
    /// Sets each child animation's speed to clip length divided by the delay, so one playback lasts
    /// exactly the delay. For example, a 0.5 s clip with a 2 s delay gives speed 0.25. The marker
    /// is briefly activated because GetComponentsInChildren skips inactive objects by default.
    /// </summary>
    private void UpgradeLoadingDelay()
    {
        if (_animationSpeedSet)
            return;

        _localLongPressLoadingFeedback.gameObject.SetActive(true);
        Animation[] animations = _localLongPressLoadingFeedback.GetComponentsInChildren<Animation>();
        foreach (Animation anim in animations)
        {
            anim.animation[anim.animation.name].speed = (1.0f / _longpressLoadingDelay) * anim.animation[anim.animation.name].length;
        }
        _localLongPressLoadingFeedback.gameObject.SetActive(false);

        _animationSpeedSet = true;
    }
    #endregion upgrades

    #region inputs events interface
    /// <summary>
    /// Subscribes or unsubscribes all five long-press handlers as a set; asking for the state
    /// already in place does nothing.
    /// </summary>
    public override void EnableInput(bool enable)
    {
        InGameInputController controller = InGameInputController.Instance;
        if (enable && !_inputsEnabled)
        {
            controller.weaponSimpleLongPressEvents.begin += InputBegin;
            controller.weaponSimpleLongPressEvents.finishLoading += FinishLoading;
            controller.weaponSimpleLongPressEvents.move += InputMove;
            controller.weaponSimpleLongPressEvents.end += InputShoot;
            controller.weaponSimpleLongPressEvents.cancel += InputCancel;
            _inputsEnabled = true;
        }
        else if (!enable && _inputsEnabled)
        {
            controller.weaponSimpleLongPressEvents.begin -= InputBegin;
            controller.weaponSimpleLongPressEvents.finishLoading -= FinishLoading;
            controller.weaponSimpleLongPressEvents.move -= InputMove;
            controller.weaponSimpleLongPressEvents.end -= InputShoot;
            controller.weaponSimpleLongPressEvents.cancel -= InputCancel;
            _inputsEnabled = false;
        }
    }

    private void InputCancel()
    {
        _loading = false;
        Cancel();
    }

    /// <summary>
    /// Loading completed: the loading marker is swapped for the arrow and target marker. Visibility
    /// is reset before Move so that an unreachable aim counts as a change there and makes the range
    /// feedback blink.
    /// </summary>
    private void FinishLoading()
    {
        _visibility = true; // Reset assumption
        _loading = false;
        StopLoadingFeedbackFX();
        StartMovingFeedback();
        // _loading is already false here, so Move shows the arrow.
        Move(Bunker.Instance.GetStartPoint(), InGameCursor.Instance.PositionOnClosestGround, null);

        if (longPressLoaded != null)
            longPressLoaded();
    }

    /// <summary>
    /// Handles release. If loading has not finished, it only stops the loading marker: no event is
    /// raised and Cancel is not called. Otherwise it tries to fire and then always cancels the
    /// aiming feedback.
    /// </summary>
    private void InputShoot()
    {
        if (_loading)
        {
            //Shooting stoped while loading, stop visuals
            StopLoadingFeedbackFX();
            _loading = false;
        }
        else
        {
            // Meanwhile player can aim an enemy or the ground, the target can become unreachable, so we assume ground target is reachable to avoid to shoot in void (visibility frame delay)
            InGameCursor cursor = InGameCursor.Instance;
            // Shoot relies on the _visibility that the last Move left behind, together with its
            // own range check.
            bool didShoot = Shoot(Bunker.Instance.GetStartPoint(), cursor.PositionOnClosestGround, true);
            if (didShoot)
            {
                ExtraShoot(Bunker.Instance.GetStartPoint(), cursor.PositionOnClosestGround);
                GameObject localShotFx = _shotFxPool.GetInstance();
                if (localShotFx != null)
                {
                    localShotFx.transform.position = Bunker.Instance.GetStartPoint();
                    localShotFx.GetComponent<SimpleFx>().StartFx(fx =>
                    {
                        _shotFxPool.DisposeInstance(fx);
                    });
                }
                // Ammo is consumed only when Shoot returned true, not on a refused shot.
                _magazine.UseABullet();
            }

            if (longPressShoot != null)
                longPressShoot(didShoot);

            Cancel();
            return;
        }
    }

    /// <summary>
    /// Aiming updates only while there is ammo; without ammo the markers stay where they were.
    /// </summary>
    private void InputMove()
    {
        if (_magazine.CanShoot())
        {
            Move(Bunker.Instance.GetStartPoint(), InGameCursor.Instance.PositionOnClosestGround, null);
        }
    }

    /// <summary>
    /// The returned value goes back to the controller: the loading delay when there is ammo, or -1
    /// with a no-ammo effect when there is none.
    /// </summary>
    private float InputBegin()
    {
        // Runs first so the animation speed already matches the delay when the loading marker
        // starts.
        UpgradeLoadingDelay();

        if (_magazine.CanShoot())
        {
            Vector3 vHittingPoint = InGameCursor.Instance.PositionOnClosestGround;

            LoadingFeedbackFX(vHittingPoint);
            _loading = true;
            // With _loading set, this Move places the arrow but keeps it hidden.
            Move(Bunker.Instance.GetStartPoint(), vHittingPoint, null);
            return _longpressLoadingDelay;
        }
        else
        {
            DisplayNoAmmoFeedback(InGameCursor.Instance.PositionOnClosestGround);
            return -1.0f;
        }
    }
    #endregion inputs events interface

    #region virtual methods
    /// <summary>
    /// Computes reachability in two steps: first the squared distance against the range, then, only
    /// if still reachable, an occlusion ray from a point on the arrow curve down to the aim point.
    /// It blinks range feedback and switches markers only when the result changes, and never while
    /// loading.
    /// </summary>
    private void Move(Vector3 start, Vector3 aimPosition, Hittable target)
    {
        // Squared distance avoids a square root: an aim 30 units away gives 900, which is compared
        // with the range in squared form.
        float sqrDist = (aimPosition - start).sqrMagnitude;
        bool prevVisibility = _visibility;
        _visibility = !_range.IsOutOfSqrRange(sqrDist);

        // The blink fires only on a change from reachable to unreachable, not on every frame spent
        // out of range.
        if (!_visibility && _visibility != prevVisibility) // blink range feedback when player aim a new unreachable location
        {
            RangeFeedback.GetInstance(_range.eRange).BlinkFeedback();
        }

        if (!_loading)
        {
            MoveArrow(start, aimPosition, null);
        }
        else
        {
            MoveArrow(start, aimPosition, null, false);
        }


        _localGroundTargetMoveFeedback.transform.position = aimPosition;
        // The target marker faces from the aim point toward the start, flattened to the ground.
        // Below 0.1 units of horizontal distance, the fixed Vector3.left direction is used
        // instead.
        Vector3 look = start - aimPosition;
        look.y = 0;
        if (look.sqrMagnitude < 0.01f) // target cursor projected on ground == player, avoid bad rotation
        {
            look = Vector3.left;
        }

        _localGroundTargetMoveFeedback.transform.forward = look;
        _localLongPressLoadingFeedback.transform.position = aimPosition;
        _localNoVisibility.transform.position = aimPosition;

        if (_visibility)
        {
            // MoveArrow has just rebuilt the curve for this aim point, so the ray starts from the
            // current arrow; reordering these steps would test a stale curve.
            _visibilityCheckFrom = _localArrow.GetPosition(0.8f);
            _visibilityCheckTo = aimPosition;

            _visibility = !RifleBulletRaycast.IsTargetOccluded(_visibilityCheckFrom, _visibilityCheckTo, null); // bug at some angles
        }

        if (_visibility != prevVisibility)
        {
            if (_visibility)
            {
                if (!_loading)
                {
                    _localGroundTargetMoveFeedback.gameObject.SetActive(true);
                    _localGroundTargetMoveFeedback.StartFx(fx => { fx.gameObject.SetActive(false); });
                    _localNoVisibility.gameObject.SetActive(false);
                }
            }
            else
            {
                if (!_loading)
                {
                    _localGroundTargetMoveFeedback.StopFx();
                    _localNoVisibility.gameObject.SetActive(true);
                }
            }
        }
    }

    private void Cancel()
    {
        if (longPressCanceled != null)
            longPressCanceled();


        StopMovingFeedback();
        StopLoadingFeedbackFX();
        _visibility = true;
    }

    /// <summary>
    /// Returns false without launching when the target is out of range or was found unreachable; in
    /// that case it shows the no-visibility effect at the aim and cancels. It also returns false
    /// when the projectile pool has nothing to give. It returns true once a projectile has been
    /// fetched, and leaves ammo use to the caller.
    /// </summary>
    protected bool Shoot(Vector3 start, Vector3 aimPosition, bool displayTargetHitFeedback)
    {
        float sqrDist = (aimPosition - start).sqrMagnitude;
        // The range is tested again with the points passed in, not only through the stored
        // _visibility, so a protected caller gets the same limit.
        if (_range.IsOutOfSqrRange(sqrDist) || !_visibility)
        {
            GameObject nonvisiblefxInstance = NoShootFeedback.Instance.GetNoVisibiltyInstance();
            if (nonvisiblefxInstance != null)
            {
                nonvisiblefxInstance.transform.position = aimPosition;
                nonvisiblefxInstance.GetComponent<SimpleFx>().StartFx(fx =>
                {
                    fx.GetComponent<AutoDisposablePooledObject>().AutoDispose();
                });
            }
            Cancel();
            return false;
        }

        GameObject projObj = _projectilesPool.GetInstance();
        if (projObj == null)
            return false;

        PowerProjectileParabolic proj = projObj.GetComponent<PowerProjectileParabolic>();

        if (proj)
        {
            if (displayTargetHitFeedback)
            {
                // The marker is registered before launch so ProjectileHasHit can find it by
                // projectile.
                DisplayHitLocationFeedback(aimPosition, start, proj);
            }

            proj.Init(_projectileFlyingTime, start, aimPosition, new[] { _controlPointAltitude });
            // The first callback returns the projectile to its pool when its effect ends;
            // ProjectileHasHit runs when it lands.
            proj.StartFx(gObject =>
            {
                _projectilesPool.DisposeInstance(gObject);
            }, ProjectileHasHit);
        }
        return true;
    }

    /// <summary>
    /// Order on landing: the hit event, then the explosion at the projectile's position, then the
    /// hit-location marker is removed.
    /// </summary>
    private void ProjectileHasHit(GameObject go)
    {
        if (longPressHit != null)
            longPressHit();

        Explosion(go.transform.position);
        HideHitLocationFeedback(go.GetComponent<PowerProjectileParabolic>());
    }

    /// <summary>
    /// Plays the explosion effect, calls ExtraExplosion, then starts a pooled sphere trigger whose
    /// radius is set on activation; damage is applied later in ExplosionDetectionDone.
    /// </summary>
    private void Explosion(Vector3 position)
    {
        GameObject fxGameObj = _explosionFxPool.GetInstance();
        if (fxGameObj != null)
        {
            fxGameObj.transform.position = position;
            // Captured so disposal goes to the pool the effect came from even if the upgrade swaps
            // _explosionFxPool meanwhile.
            Pool p = _explosionFxPool;
            fxGameObj.GetComponent<SimpleFx>().StartFx(explosionGameObj =>
            {
                p.DisposeInstance(explosionGameObj);
            });
        }
        ExtraExplosion(position);

        GameObject detectObj = _explosionPool.GetInstance();
        if (detectObj != null)
        {
            TriggersAreaDetection detection = detectObj.GetComponent<TriggersAreaDetection>();
            detection.transform.position = position;
            detection.StartTrigger(ExplosionDetectionDone, true);
        }
    }

    /// <summary>
    /// Each Hittable the detector reports gets the full _damage, with no fall-off by distance,
    /// followed by ExtraHitInExplosion; then the detector is stopped and returned to its pool.
    /// </summary>
    private void ExplosionDetectionDone(TriggersAreaDetection sender)
    {
        List<Hittable> targets = sender.Detect();
        sender.StopTrigger();
        foreach (Hittable target in targets)
        {
            target.Hit(_damage);
            ExtraHitInExplosion(target);
        }
        _explosionPool.DisposeInstance(sender.gameObject);
    }

    protected virtual void ExtraStart()
    {
    }

    protected virtual void ExtraExplosion(Vector3 position)
    {
    }

    protected virtual void ExtraHitInExplosion(Hittable h)
    {
    }

    protected virtual void ExtraShoot(Vector3 startPos, Vector3 destPos)
    {
    }

    #endregion virtual methods

    #region projectile feedback

    private void StopLoadingFeedbackFX()
    {
        _localLongPressLoadingFeedback.GetComponent<SimpleFx>().StopFx();
    }

    private void LoadingFeedbackFX(Vector3 vPos)
    {
        _localLongPressLoadingFeedback.SetActive(true);
        _localLongPressLoadingFeedback.transform.position = vPos;
        // The loading marker deactivates itself when its effect finishes.
        _localLongPressLoadingFeedback.GetComponent<SimpleFx>().StartFx(fx => { _localLongPressLoadingFeedback.SetActive(false); });
    }

    private void DisplayNoAmmoFeedback(Vector3 position)
    {
        GameObject noAmmofxInstance = NoShootFeedback.Instance.GetNoAmmoInstance();
        if (noAmmofxInstance != null)
        {
            noAmmofxInstance.transform.position = position;
            noAmmofxInstance.GetComponent<SimpleFx>().StartFx(fx =>
            {
                fx.GetComponent<AutoDisposablePooledObject>().AutoDispose();
            });
        }
    }

    /// <summary>
    /// When the pool gives no marker, the projectile still flies without one and
    /// HideHitLocationFeedback finds nothing to remove. This marker faces from the start toward the
    /// aim, the opposite of the aiming marker in Move.
    /// </summary>
    private void DisplayHitLocationFeedback(Vector3 aimPosition, Vector3 start, PowerProjectileParabolic proj)
    {
        GameObject go = _hitLocationFeedbackPool.GetInstance();
        if (go != null)
        {
            // Dictionary.Add throws on a key that is already present, so each projectile may hold
            // only one marker at a time; the entry is removed when that projectile hits.
            _activeHitLocationFeedbacks.Add(proj, go);
            go.transform.position = aimPosition;
            Vector3 look = aimPosition - start;
            look.y = 0;
            if (look.sqrMagnitude < 0.01f) // target cursor projected on ground == player, avoid bad rotation
            {
                look = Vector3.left;
            }

            go.transform.forward = look;
        }
    }

    private void HideHitLocationFeedback(PowerProjectileParabolic proj)
    {
        if (_activeHitLocationFeedbacks.ContainsKey(proj))
        {
            _hitLocationFeedbackPool.DisposeInstance(_activeHitLocationFeedbacks[proj]);
            _activeHitLocationFeedbacks.Remove(proj);
        }
    }

    /// <summary>
    /// Shows the arrow and, when the aim is reachable, restarts the target marker effect, which
    /// deactivates itself on completion.
    /// </summary>
    private void StartMovingFeedback()
    {
        _localArrow.gameObject.SetActive(true);
        if (_visibility)
        {
            _localGroundTargetMoveFeedback.gameObject.SetActive(true);
            _localGroundTargetMoveFeedback.StartFx(fx => { fx.gameObject.SetActive(false); });
        }
        else
        {
            _localNoVisibility.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hides all aiming visuals regardless of state; Cancel relies on this.
    /// </summary>
    private void StopMovingFeedback()
    {
        _localArrow.gameObject.SetActive(false);
        _localGroundTargetMoveFeedback.StopFx();
        _localNoVisibility.gameObject.SetActive(false);
    }

    private void MoveArrow(Vector3 vFrom, Vector3 aimedPoint, Transform target)
    {
        MoveArrow(vFrom, aimedPoint, target, true);
    }

    /// <summary>
    /// Rebuilds the arrow from the start point toward the aim with the same altitude value the
    /// projectile receives, then applies setActive, which is false while loading.
    /// </summary>
    private void MoveArrow(Vector3 vFrom, Vector3 aimedPoint, Transform target, bool setActive)
    {
        _localArrow.transform.position = vFrom;
        _localArrow.transform.LookAt(aimedPoint);
        _localArrow.InitForProjectile(vFrom, aimedPoint, new[] { _controlPointAltitude });
        _localArrow.gameObject.SetActive(setActive);
    }
    #endregion projectile feedback
}

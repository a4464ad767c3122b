/*
 * A base weapon driven by a double long press that aims a zone over the ground: PowerBegin starts
 * a loading delay, FinishLoading arms a sphere input collider at the cursor, and every unpaused
 * Update while armed and visible spends a bullet and calls ProcessShooting there. PowerMove keeps
 * the zone on the cursor and clears _visibility when the cursor leaves range or the target is
 * occluded, which pauses firing. PowerEnd, triggered by a tap, by an empty magazine or by
 * releasing while not visible, resets the context and hides the zone. Subclasses plug in through
 * the Extra hooks, and the feedback methods show, move and stop effect instances that Start
 * creates once. EnableInput must be called to receive any gestures.
 */
using System;
using UnityEngine;

/// <summary>
/// User slide to create a zone that will be filled with bullet.
/// </summary>
public abstract class WeaponSlideZone : AbstractWeapon
{
    #region Public API
    /// <summary>
    /// Time needed to load the weapon.
    /// </summary>
    [SerializeField]
    private float _longpressLoadingDelay = 1.0f;

    /// <summary>
    /// Properties to initialize the magazine.
    /// </summary>
    [SerializeField]
    protected SimpleMagazineController _magazine = new SimpleMagazineController();

    /// <summary>
    /// The weapon damage.
    /// </summary>
    [SerializeField]
    protected DamageProperties _damage = new DamageProperties();

    /// <summary>
    /// Range for the weapon.
    /// </summary>
    [SerializeField]
    protected RangeProperties _range = new RangeProperties();

    /// <summary>
    /// The radius of explosion.
    /// </summary>
    [SerializeField]
    protected float _detectionRadius = 8.0f;

    /// <summary>
    /// Exposes the serialized magazine; Update reads Empty through this property.
    /// </summary>
    public override AbstractMagazine Magazine
    {
        get { return _magazine; }
    }

    #endregion


    #region User input context

    /// <summary>
    /// The current context which influence user input handling.
    /// </summary>
    public enum EInGameInputContext : int
    {
        E_POWER_LONG_PRESS_LOADING,
        E_POWER_LONG_PRESS_LOADED,
        E_NONE,
    }

    /// <summary>
    /// Moves from E_NONE to LOADING in PowerBegin and to LOADED in FinishLoading, then back to
    /// E_NONE in PowerEnd. CancelLoading returns to LOADED if a zone already exists, otherwise to
    /// E_NONE.
    /// </summary>
    private EInGameInputContext _currContext = EInGameInputContext.E_NONE;
    #endregion


    #region Fx and cursor
    [SerializeField]
    private GameObject _longPressLoadingFeedbackPrefab;

    [SerializeField]
    private SimpleFx _movingFeedbackPrefab;

    [SerializeField]
    protected SimpleFx _soundFxPrefab;

    [SerializeField]
    private GameObject _noVisibilityProjector;

    [SerializeField]
    private GameObject _inputColliderPrefab;

    private GameObject _localLongPressLoadingFeedback;
    private SimpleFx _localMovingFeedback;
    protected SimpleFx _localSoundFx;
    private GameObject _localNoVisibilityProjector;

    private GameObject _localInputCollider;
    #endregion


    #region Callbacks
    /// <summary>
    /// Create double long press input listener.
    /// </summary>
    public Action doubleLongPressShoot;
    /// <summary>
    /// Invoked from PowerEnd each time the power ends; doubleLongPressShoot fires after every
    /// bullet shot.
    /// </summary>
    public Action doubleLongPressEnded;
    #endregion


    #region Life cycle
    /// <summary>
    /// ExtraStart runs after all feedback instances exist. ExtraUpdate runs every unpaused frame
    /// with the zone position. ProcessShooting runs once per bullet used. ExtraPowerEnd runs on end
    /// and on each loss of visibility. ExtraLoadingOver runs once the zone is placed.
    /// </summary>
    protected abstract void ExtraStart();
    protected abstract void ExtraUpdate(Vector3 target);
    protected abstract void ProcessShooting(Vector3 target);
    protected abstract void ExtraPowerEnd();
    protected abstract void ExtraLoadingOver();

    /// <summary>
    /// START
    /// </summary>
    private void Start()
    {
        // With the default radius of 8, the loading and moving feedback are scaled to 11.2 on x
        // and z.
        float detectionDiameter = _detectionRadius * 1.4f;

        // Feedback
        _localMovingFeedback = Instantiate(_movingFeedbackPrefab) as SimpleFx;
        _localMovingFeedback.transform.parent = transform;
        _localMovingFeedback.transform.localScale = new Vector3(detectionDiameter, 1.0f, detectionDiameter);
        _localMovingFeedback.gameObject.SetActive(false);

        _localSoundFx = Instantiate(_soundFxPrefab) as SimpleFx;
        _localSoundFx.transform.parent = transform;
        _localSoundFx.gameObject.SetActive(false);

        _localNoVisibilityProjector = Instantiate(_noVisibilityProjector) as GameObject;
        _localNoVisibilityProjector.transform.parent = transform;
        _localNoVisibilityProjector.gameObject.SetActive(false);

        _localInputCollider = Instantiate(_inputColliderPrefab) as GameObject;
        _localInputCollider.transform.parent = transform;
        // The input collider uses the detection radius itself, not the enlarged feedback size.
        _localInputCollider.GetComponent<SphereCollider>().radius = _detectionRadius;
        _localInputCollider.gameObject.SetActive(false);

        _magazine.Start();
        // Removed in OnStartExitScene, which also turns input off and destroys the magazine.
        InGameScene.StartExitInGameSceneEvent += OnStartExitScene;

        _localLongPressLoadingFeedback = Instantiate(_longPressLoadingFeedbackPrefab) as GameObject;
        _localLongPressLoadingFeedback.transform.parent = transform;
        _localLongPressLoadingFeedback.transform.localScale = new Vector3(detectionDiameter, 1.0f, detectionDiameter);
        _localLongPressLoadingFeedback.SetActive(false);

        // Called last so subclasses can use every instance created above.
        ExtraStart();
    }

    /// <summary>
    /// Animation speed handling.
    /// </summary>
    private bool _animationSpeedSet = false;

    /// <summary>
    /// Upgrade the speed of the animation when the loading feedback is launched to match the time it has to be loaded for
    /// the shot to happen.
    /// </summary>
    private void UpgradeLoadingDelay()
    {
        if (_animationSpeedSet)
        {
            return;
        }

        // GetComponentsInChildren skips inactive objects by default, so the feedback is switched
        // on briefly to find its animations.
        _localLongPressLoadingFeedback.gameObject.SetActive(true);
        foreach (Animation anim in _localLongPressLoadingFeedback.GetComponentsInChildren<Animation>())
        {
            // Speed is clip length over delay, so each clip ends exactly when loading does; a 2 s
            // clip with a 1 s delay plays at speed 2.
            anim.animation[anim.clip.name].speed = ((1.0f / _longpressLoadingDelay) * anim.animation[anim.clip.name].length);
        }
        _localLongPressLoadingFeedback.gameObject.SetActive(false);
        _animationSpeedSet = true;
    }
    #endregion

    /// <summary>
    /// Visibility handling.
    /// </summary>
    private bool _visibility = true;

    /// <summary>
    /// Main update loop.
    /// UPDATE
    /// </summary>
    private void Update()
    {
        // A paused scene freezes the magazine, the shooting and ExtraUpdate alike.
        if (InGameScene.Paused)
        {
            return;
        }

        // Magazine
        if (_currContext == EInGameInputContext.E_POWER_LONG_PRESS_LOADED)
        {
            // Can't reload a weapon while active
            _magazine.UpdateShellCooldownOnly();
        }
        else
        {
            _magazine.Update();
        }

        // Shooting part
        if (_currContext == EInGameInputContext.E_POWER_LONG_PRESS_LOADED && _visibility)
        {
            // Running dry while armed shows no-ammo feedback at the zone and ends the power.
            if (Magazine.magazineProperties.Empty)
            {
                // Show feedback.
                GameObject fx = NoShootFeedback.Instance.GetNoAmmoInstance();
                if (fx != null)
                {
                    fx.transform.position = _localInputCollider.transform.position;
                    fx.GetComponent<SimpleFx>().StartFx((feedback) => { feedback.GetComponent<AutoDisposablePooledObject>().AutoDispose(); });
                }
                PowerEnd();
            }
            else if (_magazine.UseABullet())
            {
                ProcessShooting(_localInputCollider.transform.position);

                if (doubleLongPressShoot != null)
                {
                    doubleLongPressShoot();
                }
            }
        }

        // Runs in every context, not only while armed.
        ExtraUpdate(_localInputCollider.transform.position);
    }

    /// <summary>
    /// Raises the start exit scene event.
    /// </summary>
    private void OnStartExitScene()
    {
        InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;
        EnableInput(false);

        _magazine.Destroy();
    }

    /// <summary>
    /// Guards the subscriptions, so repeated EnableInput calls with the same value neither double
    /// the handlers nor remove missing ones.
    /// </summary>
    private bool _inputsEnabled = false;
    /// <summary>
    /// Enable input on this weapon.
    /// </summary>
    /// <param name="enable">If set to <c>true</c> enable.</param>
    public override void EnableInput(bool enable)
    {
        InGameInputController gameInput = InGameInputController.Instance;
        if (enable && !_inputsEnabled)
        {
            gameInput.weaponDoubleLongPressEvents.begin += PowerBegin;
            gameInput.weaponDoubleLongPressEvents.move += PowerMove;
            gameInput.weaponDoubleLongPressEvents.finishLoading += FinishLoading;
            gameInput.weaponDoubleLongPressEvents.end += EndDrag;
            // A tap is the normal way to end an armed zone.
            gameInput.weaponDoubleLongPressTapEvents.tap += PowerEnd;
            gameInput.weaponDoubleLongPressEvents.cancel += CancelLoading;

            _inputsEnabled = true;
        }
        else if (!enable && _inputsEnabled)
        {
            gameInput.weaponDoubleLongPressEvents.begin -= PowerBegin;
            gameInput.weaponDoubleLongPressEvents.move -= PowerMove;
            gameInput.weaponDoubleLongPressEvents.finishLoading -= FinishLoading;
            gameInput.weaponDoubleLongPressEvents.end -= EndDrag;
            gameInput.weaponDoubleLongPressTapEvents.tap -= PowerEnd;
            gameInput.weaponDoubleLongPressEvents.cancel -= CancelLoading;

            _inputsEnabled = false;
        }
    }

    #region Input Gesture callback
    /// <summary>
    /// Power loading begin.
    /// </summary>
    private float PowerBegin()
    {
        // Returns -1 instead of the delay when the magazine is empty, and leaves the context
        // unchanged.
        UpgradeLoadingDelay();

        if (Magazine.magazineProperties.Empty)
        {
            // Show feedback.
            GameObject fx = NoShootFeedback.Instance.GetNoAmmoInstance();
            if (fx != null)
            {
                fx.transform.position = InGameCursor.Instance.PositionOnClosestGround;
                fx.GetComponent<SimpleFx>().StartFx((feedback) => { feedback.GetComponent<AutoDisposablePooledObject>().AutoDispose(); });
            }
            return -1.0f;
        }

        _currContext = EInGameInputContext.E_POWER_LONG_PRESS_LOADING;

        FeedbackPowerLoading(InGameCursor.Instance.PositionOnClosestGround);

        return _longpressLoadingDelay;
    }

    /// <summary>
    /// Finish the loading.
    /// </summary>
    private void FinishLoading()
    {
        // LOADED is set before PowerMove so that PowerMove places the collider at the cursor and
        // the feedback uses the loaded branch.
        _currContext = EInGameInputContext.E_POWER_LONG_PRESS_LOADED;
        FeedbackPowerLoaded(InGameCursor.Instance.PositionOnClosestGround);

        _localInputCollider.SetActive(true);
        PowerMove();

        ExtraLoadingOver();
    }

    /// <summary>
    /// Move the _localInputCollider position from its start position to the touch input position.
    /// </summary>
    private void PowerMove()
    {
        // Mouvement, bornage a portee max et projection sur sol
        Vector3 startPos = Bunker.Instance.GetStartPoint(); // hard coded position of the bunker because the pawn is not available
        Vector3 endPos = InGameCursor.Instance.PositionOnClosestGround;
        // While still loading, only the feedback follows the cursor; the collider stays put.
        if (_currContext != EInGameInputContext.E_POWER_LONG_PRESS_LOADING)
        {
            _localInputCollider.transform.position = endPos;
        }

        float sqrDistance = (endPos - startPos).sqrMagnitude;
        // Only the visible-to-hidden transition blinks the range feedback and calls ExtraPowerEnd,
        // so staying out of range triggers them once.
        if (_range.IsOutOfSqrRange(sqrDistance))
        {
            // Out of range
            if (_visibility)
            {
                // Feedback only on range event.
                RangeFeedback.GetInstance(_range.eRange).BlinkFeedback();

                _visibility = false;
                FeedbackPowerVisibilityChanged(false);

                ExtraPowerEnd();
            }
        }
        else
        {
            bool oldVisibility = _visibility;
            // Occlusion is tested from the bunker to the cursor against the closest hittable; only
            // changes produce feedback.
            _visibility = !RifleBulletRaycast.IsTargetOccluded(startPos, endPos, InGameCursor.Instance.ClosestHittable);

            // Visibility changed ? Then show a feedback
            if (oldVisibility != _visibility)
            {
                FeedbackPowerVisibilityChanged(_visibility);

                if (!_visibility)
                {
                    ExtraPowerEnd();
                }
            }
        }

        FeedbackPowerMoving(endPos);
    }

    /// <summary>
    /// End OR cancel drag.
    /// </summary>
    void EndDrag()
    {
        // Releasing ends the power only when the zone is not visible. A visible zone stays armed
        // and keeps firing until a tap or an empty magazine.
        if (!_visibility)
        {
            PowerEnd();

            GameObject fx = NoShootFeedback.Instance.GetNoVisibiltyInstance();
            if (fx != null)
            {
                fx.transform.position = InGameCursor.Instance.PositionOnClosestGround;
                fx.GetComponent<SimpleFx>().StartFx((feedback) => { feedback.GetComponent<AutoDisposablePooledObject>().AutoDispose(); });
            }
        }
    }

    /// <summary>
    /// Cancel loading.
    /// </summary>
    private void CancelLoading()
    {
        FeedbackPowerLoadingCancelled();

        // An active collider means loading finished earlier, so cancelling a later press returns
        // to the armed zone instead of dropping it.
        if (_localInputCollider.activeSelf)
        {
            _currContext = EInGameInputContext.E_POWER_LONG_PRESS_LOADED;
            FeedbackPowerMoving(_localInputCollider.transform.position);
        }
        else
        {
            _currContext = EInGameInputContext.E_NONE;
        }
    }

    /// <summary>
    /// End of the power.
    /// </summary>
    private void PowerEnd()
    {
        FeedbackPowerEnded();

        // The context is set to E_NONE before the callback and again after ExtraPowerEnd, so it is
        // E_NONE on return whatever those calls change.
        _currContext = EInGameInputContext.E_NONE;
        if (doubleLongPressEnded != null)
        {
            doubleLongPressEnded();
        }

        // Reset so the next press starts visible and nothing fires until FinishLoading re-arms the
        // collider.
        _visibility = true;
        _localInputCollider.gameObject.SetActive(false);

        ExtraPowerEnd();

        _currContext = EInGameInputContext.E_NONE;
    }
    #endregion

    #region Loading feedback
    /// <summary>
    /// Start loading visibility stuffs.
    /// </summary>
    /// <param name="vPos">V position.</param>
    void FeedbackPowerLoading(Vector3 vPos)
    {
        _localLongPressLoadingFeedback.SetActive(true);
        _localLongPressLoadingFeedback.transform.position = vPos;
        // The loading feedback deactivates itself when its effect finishes.
        _localLongPressLoadingFeedback.GetComponent<SimpleFx>().StartFx((fx) => { _localLongPressLoadingFeedback.SetActive(false); });
    }

    /// <summary>
    /// Power done.
    /// </summary>
    /// <param name="vPos">V position.</param>
    void FeedbackPowerLoaded(Vector3 vPos)
    {
        _localLongPressLoadingFeedback.GetComponent<SimpleFx>().StopFx();

        // A visible zone starts the moving effect at the zone and the sound at the bunker; a
        // hidden one shows only the no-visibility projector.
        if (_visibility)
        {
            _localMovingFeedback.gameObject.SetActive(true);
            _localMovingFeedback.transform.position = vPos;
            _localMovingFeedback.StartFx((fx) => { _localMovingFeedback.gameObject.SetActive(false); });

            _localSoundFx.gameObject.SetActive(true);
            _localSoundFx.transform.position = Bunker.Instance.GetStartPoint();
            _localSoundFx.StartFx((fx) => { _localSoundFx.gameObject.SetActive(false); });
        }
        else
        {
            _localNoVisibilityProjector.gameObject.SetActive(true);
        }
    }

    void FeedbackPowerMoving(Vector3 vPos)
    {
        // Once armed, the moving effect follows the cursor; before that, the loading feedback
        // does. The projector follows in both cases.
        if (_currContext == EInGameInputContext.E_POWER_LONG_PRESS_LOADED)
        {
            _localMovingFeedback.transform.position = vPos;
            _localSoundFx.transform.position = Bunker.Instance.GetStartPoint();
        }
        else
        {
            _localLongPressLoadingFeedback.transform.position = vPos;
        }

        _localNoVisibilityProjector.transform.position = vPos;
    }

    void FeedbackPowerVisibilityChanged(bool visibility)
    {
        if (visibility)
        {
            _localMovingFeedback.gameObject.SetActive(true);
            _localMovingFeedback.StartFx((fx) => { _localMovingFeedback.gameObject.SetActive(false); });
            _localSoundFx.gameObject.SetActive(true);
            _localSoundFx.StartFx((fx) => { _localSoundFx.gameObject.SetActive(false); });
        }
        else
        {
            _localMovingFeedback.StopFx();
            _localSoundFx.StopFx();
        }

        // The projector is never shown during loading, even when visibility is lost.
        _localNoVisibilityProjector.gameObject.SetActive(!visibility && _currContext != EInGameInputContext.E_POWER_LONG_PRESS_LOADING);
    }

    void FeedbackPowerEnded()
    {
        _localMovingFeedback.StopFx();
        _localSoundFx.StopFx();
        _localNoVisibilityProjector.gameObject.SetActive(false);
    }

    void FeedbackPowerLoadingCancelled()
    {
        _localLongPressLoadingFeedback.GetComponent<SimpleFx>().StopFx();
    }
    #endregion
}

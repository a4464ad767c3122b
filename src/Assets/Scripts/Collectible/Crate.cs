/*
 * Drives one pooled crate through a pop-in, idle, periodic shake and break-open cycle, and reports
 * its hit, reward and disappearance through static events, so every subscriber hears about every
 * crate. An Init method resets scale, rotation, visibility and hit points and picks the starting
 * animation state. Update advances that state each unpaused frame. Deactivate or death sets
 * _opening; the next Update hides the mesh and plays the particle effect, and once that effect
 * stops it raises ACrateDisapearedEvent.
 */
using UnityEngine;
using System;

public class Crate : Hittable {

    /// <summary>
    /// Raised once the break effect has finished; CrateManager answers by auto-disposing the crate
    /// back to its pool.
    /// </summary>
    public static event System.Action<Crate> ACrateDisapearedEvent;
    /// <summary>
    /// Raised on death before the reward is rolled; CrateManager plays the break sound and drops
    /// the crate from its active list.
    /// </summary>
    public static event System.Action<Crate> ACrateHasBeenHitEvent;

    /// <summary>
    /// CONTINUE_IDLE has no case in Update, so a crate in it neither scales nor shakes; it is the
    /// resting state after opening and after InitToIdle.
    /// </summary>
    private enum ECrateAnimationState {
        E_CRATE_ANIMATION_STATE_POPPING, E_CRATE_ANIMATION_STATE_IDLE,
        E_CRATE_ANIMATION_STATE_CONTINUE_IDLE,E_CRATE_ANIMATION_STATE_SHAKING
    }

    public bool shouldShake = true;

    private CratePattern _pattern;
    private ECrateAnimationState _animationState = ECrateAnimationState.E_CRATE_ANIMATION_STATE_CONTINUE_IDLE;

    private GameObject crateObject;
    private GameObject shadowObject;
    private ParticleSystem fxObject;

    public GameObject CrateObject {
        get { return crateObject; }
    }

    static readonly float sqrt2By2 = Mathf.Sqrt(2) * 0.5f;

    /// <summary>
    /// Unit directions in the XZ plane sit at even indices, each followed by a zero entry, giving
    /// 16 entries in all; Update swings out toward an even entry and back on the following odd
    /// step.
    /// </summary>
    static readonly Vector3[] _randomShakeNormalizedPoints = {
        new Vector3(1.0f, 0.0f, 0.0f),
        Vector3.zero,
        new Vector3(-sqrt2By2, 0, sqrt2By2),
        Vector3.zero,
        new Vector3(0.0f, 0.0f, -1.0f),
        Vector3.zero,
        new Vector3(sqrt2By2, 0, sqrt2By2),
        Vector3.zero,
        new Vector3(-1.0f, 0.0f, 0.0f),
        Vector3.zero,
        new Vector3(sqrt2By2, 0, -sqrt2By2),
        Vector3.zero,
        new Vector3(0.0f, 0.0f, 1.0f),
        Vector3.zero,
        new Vector3(-sqrt2By2, 0, -sqrt2By2),
        Vector3.zero
    };

    [SerializeField]
    private float _popAnimationSpeed = 1.5f;
    /// <summary>
    /// Grows by _popAnimationSpeed * 2 per second, so with 1.5 the pop lasts about a third of a
    /// second.
    /// </summary>
    private float _popAnimRatio = 0.0f;
    [SerializeField]
    private float _timeBetweenShakeAnimation = 1.5f;
    /// <summary>
    /// Countdown in seconds, reset to _timeBetweenShakeAnimation plus or minus 10 percent, e.g.
    /// 1.35 to 1.65 for 1.5.
    /// </summary>
    private float _nextShakeAnimationTime = 0.0f;
    [SerializeField]
    private float _maxShakeAnimRatio = 40.0f;
    [SerializeField]
    private float _shakeAnimFrequency = 30.0f;
    [SerializeField]
    private float _shakeAnimAmortizementExponent = 2f;
    /// <summary>
    /// Each whole step is one half-swing; with 40 steps at 30 per second a shake lasts about 1.33
    /// seconds.
    /// </summary>
    private float _shakeAnimRatio = 0.0f;

    /// <summary>
    /// _opening requests the break sequence; _playingFx marks that the effect has started and
    /// Update is waiting for it to stop.
    /// </summary>
    private bool _opening;
    private bool _playingFx;

    public void InitToPopping() {
        _animationState = ECrateAnimationState.E_CRATE_ANIMATION_STATE_POPPING;
        transform.localScale = Vector3.zero;
        
        BaseInit();

        collider.enabled = true;
    }

    public void Init(CratePattern pattern) {
        _pattern = pattern;
        _animationState = ECrateAnimationState.E_CRATE_ANIMATION_STATE_POPPING;
        transform.localScale = Vector3.zero;
        
        BaseInit();

        collider.enabled = true;
    }

    /// <summary>
    /// Shows the crate at its current scale with no pop or shake and leaves the collider off, so it
    /// cannot be hit until SetImmortal(false).
    /// </summary>
    public void InitToIdle(CratePattern pattern) {
        _pattern = pattern;
        _animationState = ECrateAnimationState.E_CRATE_ANIMATION_STATE_CONTINUE_IDLE;
        
        BaseInit();

        collider.enabled = false;
    }

    /// <summary>
    /// Shows the mesh and shadow a previous opening hid, clears the open flags and rotation, and
    /// refills hit points.
    /// </summary>
    private void BaseInit() {
        crateObject.SetActive(true);
        if (shadowObject)
        {
            shadowObject.SetActive(true);
        }
        _popAnimRatio = 0;

        _opening = false;
        _playingFx = false;

        transform.rotation = Quaternion.identity;

        hitPointProperties.ResetHitPoint();
    }

    public void SetImmortal(bool immortal) {
        collider.enabled = !immortal;
    }

    /// <summary>
    /// Scene event subscriptions are removed in OnStartExitScene. Children are found by name; the
    /// NoRotation child is the mesh the shake rotates, while the root's rotation is reset.
    /// </summary>
    void Awake() {
        InGameScene.PauseEvent += OnPause;
        InGameScene.ResumeEvent += OnResume;
        InGameScene.StartExitInGameSceneEvent += OnStartExitScene;

        collider.enabled = false;
        
        foreach (Transform child in transform) {
            if (child.name.StartsWith("NoRotation")) {
                crateObject = child.gameObject;
            }
            else if (child.name.Contains("Shadow")) {
                shadowObject = child.gameObject;
            }
            else if (child.name.StartsWith("PRO_SFX")) {
                fxObject = child.particleSystem;
            }
        }

        // Shadow meshes are destroyed when sprite shadows are off, which is why shadowObject is
        // tested before each use.
        if (!GraphConfigManagementBFF.SpriteShadowActivated) {
            MeshRenderer[] allMesh = GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer mesh in allMesh) {
                if (mesh.name.Contains("Shadow")) {
                    Destroy(mesh.gameObject);
                }
            }
        }
    }

    void OnStartExitScene() {
        InGameScene.PauseEvent -= OnPause;
        InGameScene.ResumeEvent -= OnResume;
        InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;
    }

    /// <summary>
    /// A pool-activated crate stays unhittable and cancels any pending opening until an Init call.
    /// </summary>
    void OnEnable() {
        collider.enabled = false;
        _opening = false;
    }

    void OnDisable() {
        collider.enabled = false;
        _opening = false;
    }

    void Update() {
        // Freezes all animation and the opening check; OnPause separately freezes the particle
        // effect.
        if (InGameScene.Paused)
            return;

        switch (_animationState) {
        case ECrateAnimationState.E_CRATE_ANIMATION_STATE_POPPING:
            float lastPopAnimRatio = _popAnimRatio;
            
            _popAnimRatio = _popAnimRatio + _popAnimationSpeed * 2.0f * Time.deltaTime;
            
            float y = 1.0f;
            if( _popAnimRatio < 1) {
                // A fast ramp ratio^0.1 plus a cosine bump damped by (1 - ratio)^4. At ratio 0.5:
                // 0.933 + 1.924 * 0.0625 ≈ 1.05, so the crate briefly overshoots full size.
                float alpha = Mathf.Pow(_popAnimRatio, 0.1f);
                float beta = Mathf.Pow(1 - _popAnimRatio, 4);
                float beta2 = 1 - Mathf.Cos(_popAnimRatio * Mathf.PI * 0.5f * 3.5f);
                y = beta2 * beta + alpha;
            }
            else {
                _animationState = ECrateAnimationState.E_CRATE_ANIMATION_STATE_IDLE;
                _nextShakeAnimationTime = _timeBetweenShakeAnimation + UnityEngine.Random.Range(-0.1f, 0.1f) * _timeBetweenShakeAnimation;
            }
            transform.localScale = new Vector3(y, y, y);
            break;
        case ECrateAnimationState.E_CRATE_ANIMATION_STATE_IDLE:
            _nextShakeAnimationTime -= Time.deltaTime;
            if (_nextShakeAnimationTime <= 0.0f && !_opening) {
                _animationState = ECrateAnimationState.E_CRATE_ANIMATION_STATE_SHAKING;
                _shakeAnimRatio = 0;
            }
            break;
        case ECrateAnimationState.E_CRATE_ANIMATION_STATE_SHAKING:
        if (!shouldShake)
            break;
            _shakeAnimRatio = _shakeAnimRatio + _shakeAnimFrequency * Time.deltaTime;

            if (_shakeAnimRatio < _maxShakeAnimRatio) {
                int currentShaking = (int)Mathf.Floor(_shakeAnimRatio);

                int nAxisPts = _randomShakeNormalizedPoints.Length;
                // The table length is even, so an odd step gives an odd ptId and ptId - 1 is
                // always a direction entry.
                int ptId = currentShaking % nAxisPts;

                float fraction = _shakeAnimRatio - currentShaking;
                float percentage = _shakeAnimRatio / _maxShakeAnimRatio;

                // On the back swing the axis is negated and theta runs from -1 to 0, which equals
                // a positive angle about the original direction shrinking to zero.
                bool forward = (currentShaking % 2 == 0);
                // Example at ratio 4.5 with defaults: step 4, forward, axis (0,0,-1), theta 0.5,
                // damping (1 - 0.1125)^2 ≈ 0.79, angle ≈ 3.9 degrees.
                float amortization = Mathf.Pow(1 - percentage, _shakeAnimAmortizementExponent);
                
                float theta = fraction;
                Vector3 previousPt;
                Vector3 nextPt;
                if (forward) {
                    previousPt = Vector3.zero;
                    nextPt = _randomShakeNormalizedPoints[ptId];
                }
                else {
                    previousPt = _randomShakeNormalizedPoints[ptId - 1];
                    nextPt = Vector3.zero;
                    theta--;
                }
                Vector3 shakeVector = nextPt - previousPt;

                crateObject.transform.rotation = Quaternion.AngleAxis(theta * 10 * amortization, shakeVector);

            }
            else {
                _animationState = ECrateAnimationState.E_CRATE_ANIMATION_STATE_IDLE;
                _nextShakeAnimationTime = _timeBetweenShakeAnimation + UnityEngine.Random.Range(-0.1f, 0.1f) * _timeBetweenShakeAnimation;
            }
            break;
        }

        // Runs once per opening, whatever the state: stops animation, resets root rotation and
        // swaps the visible crate for the effect.
        if (_opening && !_playingFx ) {
            
            this._animationState = ECrateAnimationState.E_CRATE_ANIMATION_STATE_CONTINUE_IDLE;
            transform.rotation = Quaternion.identity;

            fxObject.Play();
            crateObject.SetActive(false);
            if (shadowObject)
            {
                shadowObject.SetActive(false);
            }

            _playingFx = true;
        }

        // The flags are reset before the event so a pooled crate starts clean.
        if (_playingFx && !fxObject.isPlaying) {
            _opening = false;
            _playingFx = false;
            if (ACrateDisapearedEvent != null) {
            	ACrateDisapearedEvent(this);
            }
        }
    }

    /// <summary>
    /// With no pattern it reports ammo with amount 0.
    /// </summary>
    void FireRewardEvent() {
        CratePattern.ERewardType reward;
        int amount;
        if (_pattern != null) {
            reward = _pattern.GetReward();
            amount = _pattern.GetRewardAmount(reward);
        }
        else {
            Debug.LogError("[Crate] Pattern is null defaulting to REWARD_TYPE_AMMO!");
            reward = CratePattern.ERewardType.REWARD_TYPE_AMMO;
            amount = 0;
        }
        Debug.Log("Reward! " + amount + " " + reward);
        if (RewardHasBeenEarnedEvent != null) {
        	RewardHasBeenEarnedEvent(this, reward, amount);
        }
    }

    /// <summary>
    /// CrateManager uses this to retire its oldest crate: it breaks open without a reward.
    /// </summary>
    public void Deactivate() {
        collider.enabled = false;
        this._opening = true;
    }

    public void OnPause() {
        if (this.fxObject != null) {
            this.fxObject.playbackSpeed = 0;
        }
    }

    public void OnResume() {
        if (this.fxObject != null) {
            this.fxObject.playbackSpeed = 1;
        }
    }

    public override void SpecificHit(DamageProperties info) { }
    /// <summary>
    /// The hit event runs first, the collider is disabled so no further damage lands, the opening
    /// is queued for the next Update, and only then is the reward rolled.
    /// </summary>
    public override void SpecificDeath(DamageProperties info) {
        if (ACrateHasBeenHitEvent != null) {
        	ACrateHasBeenHitEvent(this);
        }
        collider.enabled = false;
        this._opening = true;
        
        this.FireRewardEvent();
    }
    public static event System.Action<Crate, CratePattern.ERewardType, int> RewardHasBeenEarnedEvent;
}

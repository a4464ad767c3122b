/*
 * Keeps the bunker's visible model in step with its hit points by switching among healthy, damaged
 * and critical child objects, and supplies aim points on its surface for incoming fire. Awake
 * registers the component with the in-game scene accessor and subscribes to pause, resume,
 * scene-exit and crate-reward events; the exit handler removes those subscriptions again. Every
 * hit, death, resurrection and health reward goes through MatchStateWithCurrentHp, which maps the
 * hit-point percentage to a state index, swaps the active object and plays a destruction sound
 * when entering the damaged or critical state. GetRandomHitPosition and the gizmo drawing share
 * the same truncated-cone hit-area fields.
 */
using UnityEngine;

public class Bunker : Hittable
{
    #region Public Fields
    /// <summary>
    /// Inclusive percentage limits read by GetStateAccordingToCurrentHp: at or below the first the
    /// bunker is damaged, at or below the second it is critical.
    /// </summary>
    public int healthyThresholdPercentage = 50;
    public int damagedThresholdPercentage = 20;
    #endregion

    #region Private 
    /// <summary>
    /// Shared by all instances; set in Awake and released in OnDestroy, so Instance returns null
    /// before the first Awake and after destruction.
    /// </summary>
    private static InGameScene.InGameSceneAccessor _accessor = null;

    public static Bunker Instance
    {
        get
        {
            return ((_accessor == null) ? null : _accessor.InGameSceneInstance.BunkerInstance);
        }
    }

    [SerializeField]
    private GameObject healthyBunker;
    [SerializeField]
    private GameObject damagedBunker;
    [SerializeField]
    private GameObject criticalBunker;

    /// <summary>
    /// Starts at 0, so the first state change hides the healthy object; it is also the index passed
    /// to GetStateObjectFromState.
    /// </summary>
    private int currentState; // 0 : healthy | 1 : damaged | 2 : critical
    #endregion

    #region DEBUG FIELDS
    public Transform __temporaryStartPoint;

    /// <summary>
    /// Radius of the hit area around the bottom of the bunker.
    /// </summary>
    private float _radiusHitPosition = 13.5f;

    /// <summary>
    /// Radius of the hit area around the top of the bunker.
    /// </summary>
    private float _topRadiusHitPosition = 12f;

    /// <summary>
    /// Height of the hit area around the bottom of the bunker.
    /// </summary>
    [SerializeField]
    private float _heightHitPosition = 10f;

    /// <summary>
    /// Height of the bottom of the hit area.
    /// </summary>
    [SerializeField]
    private float _baseHeightHitPosition = 0f;

    [SerializeField]
    private AudioClip destructionClip1;
    [SerializeField]
    private AudioClip destructionClip2;
    #endregion

    #region Unity Callbacks

    void OnDestroy()
    {
        // The accessor is static, so the destroyed bunker releases it and clears the field so
        // Instance stops returning this object.
        _accessor.DismissAccessor();
        _accessor = null;
    }

    void Awake()
    {
        _accessor = InGameScene.GetInGameSceneAccessor();
        _accessor.InGameSceneInstance.BunkerInstance = this;
        // These events are static, so each handler stays subscribed until OnStartExitScene removes
        // it.
        InGameScene.PauseEvent += OnPause;
        InGameScene.ResumeEvent += OnResume;
        InGameScene.StartExitInGameSceneEvent += OnStartExitScene;
        Crate.RewardHasBeenEarnedEvent += HealBunker;

        // Only the damaged and critical objects are hidden here; the healthy object is left as
        // placed in the scene, matching the default currentState of 0.
        if (damagedBunker != null)
        {
            damagedBunker.SetActive(false);
        }
        if (criticalBunker != null)
        {
            criticalBunker.SetActive(false);
        }

        // Applies the starting hit points at once, so a bunker that begins below a threshold shows
        // the matching model.
        MatchStateWithCurrentHp();
    }

    private void OnStartExitScene()
    {
        InGameScene.PauseEvent -= OnPause;
        InGameScene.ResumeEvent -= OnResume;
        InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;
        Crate.RewardHasBeenEarnedEvent -= HealBunker;
    }

    #endregion

    #region Hittable Overrides

    /// <summary>
    /// Each Hittable callback re-derives the state from the current hit points rather than from the
    /// damage info, so the model follows whatever values the inherited hit-point properties hold.
    /// </summary>
    public override void SpecificHit(DamageProperties info)
    {
        MatchStateWithCurrentHp();
    }

    public override void SpecificDeath(DamageProperties info)
    {
        MatchStateWithCurrentHp();
    }

    public override void SpecificResurrect()
    {
        MatchStateWithCurrentHp();
    }

    #endregion

    #region Private
 
    // Match state of children element with hp value
    private void MatchStateWithCurrentHp()
    {
        int newState = GetStateAccordingToCurrentHp();
        // The swap and the sound happen only when the state index changes, so repeated hits within
        // one band do nothing here. Healing from critical to damaged also plays the first clip,
        // since the sound depends only on the new state.
        if (newState != currentState)
        {
            if (newState == 1)
            {
                AudioManager.Instance.PlaySoundAtPos(destructionClip1, transform.position);
            }

            if (newState == 2)
            {
                AudioManager.Instance.PlaySoundAtPos(destructionClip2, transform.position);
            }

            // A missing object is logged rather than thrown, and currentState is still updated, so
            // later changes start from the new state.
            GameObject previousStateObject = GetStateObjectFromState(currentState);
            if (previousStateObject)
            {
                previousStateObject.SetActive(false);
            }
            else
            {
                Debug.LogError("A state of the bunker is not defined!!!");
            }
            GameObject newStateObject = GetStateObjectFromState(newState);
            if (newStateObject)
            {
                newStateObject.SetActive(true);
            }
            else
            {
                Debug.LogError("A state of the bunker is not defined!!!");
            }

            currentState = newState;
        }
    }

    private int GetStateAccordingToCurrentHp()
    {
        // With maxHitPoint 200: 120 hit points give 60, healthy (0); 60 give 30, damaged (1); 30
        // give 15, critical (2). A value exactly at a threshold falls into the lower band because
        // both comparisons are inclusive.
        float percentageHealth = hitPointProperties.hitPoint * 100 / hitPointProperties.maxHitPoint;
        if (percentageHealth <= healthyThresholdPercentage)
        {
            if (percentageHealth <= damagedThresholdPercentage)
            {
                return 2;
            }
            return 1;
        }
        return 0;
    }

    private GameObject GetStateObjectFromState(int state)
    {
        switch (state)
        {
            case 0:
                return healthyBunker;
            case 1:
                return damagedBunker;
            case 2:
                return criticalBunker;
            // Unknown indexes return null, so the caller's null check logs instead of failing.
            default:
                Debug.LogError("Trying to access a non existing bunker state " + state);
                return null;
        }
    }

    void HealBunker(Crate sender, CratePattern.ERewardType eRewardType, int amount)
    {
        // Other reward types are ignored; after Heal the state is rematched so the model can
        // return to a healthier stage.
        if (eRewardType == CratePattern.ERewardType.REWARD_TYPE_HEALTH)
        {
            Heal(amount);
            MatchStateWithCurrentHp();
        }
    }

    #endregion

    #region Debug

    public Vector3 GetStartPoint()
    {
        // Used by RangeFeedback as the centre of its range circles.
        return __temporaryStartPoint.position;
    }

    /// <summary>
    /// Picks a random point on the slanted side of the hit area, then moves it horizontally onto
    /// the circle of that height's radius where the line from vFrom first meets it, keeping the
    /// chosen height. The result therefore lies on the side facing vFrom.
    /// </summary>
    public Vector3 GetRandomHitPosition(Vector3 vFrom)
    {
        // 1- Pick position on the cylinder
        float TAU = Mathf.PI * 2f;
        float angle = UnityEngine.Random.Range(0, TAU);
        Vector3 bottomCenterPosition = transform.position + _baseHeightHitPosition * Vector3.up;
        // Parameter that defines where on the cylinder surface we pick
        float interparameter = Random.Range(0f, 1f);
        // One parameter drives both height and radius, so the point lies on the straight slope
        // between the bottom circle (13.5) and the top circle (12), which sits _heightHitPosition
        // units higher.
        float height = interparameter * _heightHitPosition;
        float radius = interparameter*_topRadiusHitPosition + (1f-interparameter)*_radiusHitPosition;
        Vector3 localHitPosition = bottomCenterPosition + new Vector3(radius * Mathf.Cos(angle), height, radius * Mathf.Sin(angle));

        // 2- Force on of the projectiles to hit the bunker.
        Vector3 relativePositionWorldSpace = localHitPosition - vFrom;
        Vector3 bunkerFromShootingSource = vFrom - bottomCenterPosition;

        // Intersect the line from the shooting source with the circle of the given radius
        // => a*x² + b * x + c = 0
        //
        // Relevant stackoverflow : http://codereview.stackexchange.com/questions/77254/2d-line-circle-intersection-in-c

        float vX = relativePositionWorldSpace.x;
        float vZ = relativePositionWorldSpace.z;
        float deltaX = bunkerFromShootingSource.x;
        float deltaZ = bunkerFromShootingSource.z;

        // Solves |delta + s*v| = radius in the XZ plane for s, where the candidate point is vFrom
        // + s*v; s = 1 is the original random point.
        float a = vX * vX + vZ * vZ;
        float b = 2 * (vX * deltaX + vZ * deltaZ);
        float c = (deltaX * deltaX + deltaZ * deltaZ) - radius * radius;

        float discriminant = Mathf.Sqrt(b * b - 4 * a * c);

        // a is a sum of squares, so it is never negative and the root is always subtracted, giving
        // the smaller s, the intersection nearest vFrom.
        if (a >= 0)
        {
            discriminant = -discriminant;
        }

        // Pick the smallest value.
        float scale = (-b + discriminant) / (2 * a);
        localHitPosition.x = scale * vX + vFrom.x;
        localHitPosition.z = scale * vZ + vFrom.z;

        return localHitPosition;
    }

    void OnDrawGizmosSelected()
    {
        // Draws the hit area used by GetRandomHitPosition: bottom and top circles plus four
        // slanted edges along plus and minus X and Z.
        Gizmos.color = Color.red;

        Vector3 circleCenter = transform.position + new Vector3(0f, _baseHeightHitPosition, 0f);

        DrawCircle(circleCenter, _radiusHitPosition);
        DrawCircle(circleCenter + new Vector3(0f, _heightHitPosition, 0f), _topRadiusHitPosition);

        // Vertical Lines

        Vector3 origin = circleCenter + new Vector3(_radiusHitPosition, 0f, 0f);
        Vector3 arrival = circleCenter + new Vector3(_topRadiusHitPosition, _heightHitPosition, 0f);

        Gizmos.DrawLine(origin, arrival);

        origin = circleCenter + new Vector3(-_radiusHitPosition, 0f, 0f);
        arrival = circleCenter + new Vector3(-_topRadiusHitPosition, _heightHitPosition, 0f);

        Gizmos.DrawLine(origin, arrival);

        origin = circleCenter + new Vector3(0f, 0f, _radiusHitPosition);
        arrival = circleCenter + new Vector3(0f, _heightHitPosition, _topRadiusHitPosition);

        Gizmos.DrawLine(origin, arrival);

        origin = circleCenter + new Vector3(0f, 0f, -_radiusHitPosition);
        arrival = circleCenter + new Vector3(0f, _heightHitPosition, -_topRadiusHitPosition);

        Gizmos.DrawLine(origin, arrival);
    }

    void DrawCircle(Vector3 center, float radius)
    {
        Vector3 lineOrigin = center + new Vector3(radius, 0f, 0f);

        float TAU = Mathf.PI * 2f;
        // 32 segments; the loop starts one step in and the last line closes the ring back to the
        // first point, which also covers a final step lost to float accumulation.
        float step = TAU / 32f;

        float angle = step;
        while (angle < TAU)
        {
            Vector3 arrival = center + new Vector3(radius * Mathf.Cos(angle), 0f, radius * Mathf.Sin(angle));
            Gizmos.DrawLine(lineOrigin, arrival);
            lineOrigin = arrival;
            angle += step;
        }

        Gizmos.DrawLine(lineOrigin, center + new Vector3(radius, 0f, 0f));
    }
    #endregion

    #region Logic
    public void PlayFireFX() { }
    public void OnPause()
    {
        // Inactive child particle systems are excluded; OnResume always sets speed 1 rather than
        // restoring an earlier value.
        foreach (ParticleSystem ps in gameObject.GetComponentsInChildren(typeof(ParticleSystem), false))
            ps.playbackSpeed = 0f;
    }
    public void OnResume()
    {
        foreach (ParticleSystem ps in gameObject.GetComponentsInChildren(typeof(ParticleSystem), false))
            ps.playbackSpeed = 1f;
    }
    #endregion
}

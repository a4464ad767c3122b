using UnityEngine;

/// <summary>
/// Manages instanciation of range feedback and blinking of range on the terrain.
/// </summary>
public class RangeFeedback : MonoBehaviour {

    #region Private Fields

    /// <summary>
    /// Shared by every RangeFeedback. Only the first Awake takes it, and any instance's OnDestroy
    /// releases it, after which GetInstance returns null.
    /// </summary>
    static InGameScene.InGameSceneAccessor _accessor = null;

    [SerializeField]
    RangeData.ERange _eRange;
    
    #endregion

    #region Serialize Fields
    /// <summary>
    /// Space between each dot
    /// </summary>
    [SerializeField]
    float _dotSpacing = 10.0f;

    /// <summary>
    /// Prefab of a dot for the feedback
    /// </summary>
    [SerializeField]
    GameObject _dotPrefab = null;

    /// <summary>
    /// Used to understand the orientation of a feedback dot
    /// </summary>
    float _dotOrientationSampleDistance = 1.0f;

    /// <summary>
    /// Used to blink by changing parameters on the color of the material.
    /// </summary>
    [SerializeField]
    AnimationCurve _blinkingCurve = new AnimationCurve();
    [SerializeField]
    Color _unblinkingColor = new Color(1.0f, 1.0f, 1.0f, 0.23f);
    [SerializeField]
    Color _maxblinkingColor = new Color(1.0f, 0.5f, 0, 1.0f);
    
    #endregion

    #region Private / Internal Fields

    class RangeDot
    {
        public Vector3 position;
        public Quaternion rotation;
    }

    /// <summary>
    /// Feedback must be parent of something, this is a holder for all the dots.
    /// </summary>
    GameObject _container;

    /// <summary>
    /// Shared material is used to change color/opacity of every dot at once.
    /// </summary>
    Material _sharedMaterial;

    bool _blinking;
    float _blinkingTime;
    float _blinkingDuration;
    float _blinkingInverseDuration;

    #endregion

    #region Public Properties

    /// <summary>
    /// You can use this to deactivate the feedback.
    /// This will not block the blinking if blinking is called but the blinking won't evaluate at all (not gonna blink but it will be running)
    /// </summary>
    public bool Activated
    {
        get
        {
            // False until Start has built the container, and always false when there is no
            // terrain.
            return _container != null && _container.activeSelf;
        }
        set
        {
            // Before the container exists the setter does nothing.
            if (_container != null && _container.activeSelf == true && value == false)
            {
                _container.SetActive(false);
            }
            else if (_container != null && _container.activeSelf == false && value == true)
            {
                _container.SetActive(true);
            }
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// According to specified range, access to the range dot with the referenced range
    /// </summary>
    /// <param name="eRange">The range that you want to access</param>
    public static RangeFeedback GetInstance(RangeData.ERange eRange)
    {
        if(_accessor == null)
        {
            return null;
        }
        return _accessor.InGameSceneInstance.GetRange(eRange);
    }

    #endregion

    #region Unity Callbacks
    void OnDestroy()
    {
        if(_accessor != null)
        {
            _accessor.DismissAccessor();
        }
        _accessor = null;
    }
    void Awake()
    {
        if (_accessor == null)
        {
            _accessor = InGameScene.GetInGameSceneAccessor();
        }

        _accessor.InGameSceneInstance.RegisterRange(_eRange, this);
    }
    // Use this for initialization
    void Start ()
    {
        if(Terrain.activeTerrain == null)
        {
            Debug.LogWarning("[Range] we abort here because there are no terrain");
            return;
        }

        // Blinking
        _blinkingDuration = _blinkingCurve[_blinkingCurve.length - 1].time;
        _blinkingInverseDuration = 1.0f / _blinkingDuration;

        float distance = StaticGameData.ranges[(int)_eRange].RangeDistance;
        // Created before the prefab check, so an empty container still exists when no prefab is
        // set.
        _container = new GameObject();
        _container.name = "RangeBorder"+_eRange;
        _container.transform.parent = transform.parent;
        
        if(_dotPrefab == null)
        {
            Debug.LogError("Range feedback has no prefab!!!");
            return;
        }

        // Constants for dot count and positions
        _dotOrientationSampleDistance = _dotPrefab.transform.GetChild(0).transform.localScale.x * 0.5f;
        // Circumference divided by spacing, rounded up. Example: distance 100 and spacing 10 give
        // 63 dots, about 0.0997 rad apart.
        int dotCount = Mathf.CeilToInt(distance * 2 * Mathf.PI / _dotSpacing);
        float dotStepInRadian = (Mathf.PI * 2) / dotCount;
        Vector3 origin = Bunker.Instance.GetStartPoint();
        Vector3 terrainPosition = Terrain.activeTerrain.transform.position;
        Vector3 terrainSize = Terrain.activeTerrain.terrainData.size;
        Vector3 terrainMax = terrainPosition + terrainSize;
        Vector3 terrainMin = terrainPosition;

        // Gather rotations and positions
        System.Collections.Generic.List<RangeDot> generatedDots = new System.Collections.Generic.List<RangeDot>();
        for (int i = 0; i < dotCount; ++i)
        {
            RangeDot currentDot = new RangeDot();
            float currentAngle = i * dotStepInRadian;
            Vector3 currentPosition = origin + new Vector3(distance * Mathf.Cos(currentAngle), 0.0f, distance * Mathf.Sin(currentAngle));
            // Points on or beyond the terrain edge are skipped, so the ring may have gaps.
            if (currentPosition.x <= terrainMin.x || currentPosition.z <= terrainMin.z 
                || currentPosition.x >= terrainMax.x || currentPosition.z >= terrainMax.z)
            {
                continue;
            }

            Vector3 center = currentPosition;
            Vector3 center_h = currentPosition + Vector3.left * _dotOrientationSampleDistance;
            Vector3 center_H = currentPosition - Vector3.left * _dotOrientationSampleDistance;
            Vector3 center_l = currentPosition + Vector3.forward * _dotOrientationSampleDistance;
            Vector3 center_L = currentPosition - Vector3.forward * _dotOrientationSampleDistance;

            // SampleHeight is relative to the terrain, hence the terrain's world Y is added.
            center.y = Terrain.activeTerrain.SampleHeight(currentPosition) + terrainPosition.y;
            center_h.y = Terrain.activeTerrain.SampleHeight(center_h) + terrainPosition.y;
            center_H.y = Terrain.activeTerrain.SampleHeight(center_H) + terrainPosition.y;
            center_l.y = Terrain.activeTerrain.SampleHeight(center_l) + terrainPosition.y;
            center_L.y = Terrain.activeTerrain.SampleHeight(center_L) + terrainPosition.y;

            // Height differences across 2 × the sample distance on X and on Z. Atan2 below turns
            // them into tilt angles.
            float du_dx = (center_h.y - center_H.y);
            float du_dz = (center_l.y - center_L.y);

            float avg_u_x = (center_H.y + center_h.y) * 0.5f;
            float avg_u_z = (center_L.y + center_l.y) * 0.5f;

            currentDot.position = center;
            // Taking the highest of the centre and the two side averages keeps the dot from
            // sinking into a slope.
            currentDot.position.y = Mathf.Max(new float[] { avg_u_x, avg_u_z, center.y }); //We take the max we do not want to be under the terrain.
            currentDot.rotation = Quaternion.identity;
            currentDot.rotation *= Quaternion.AngleAxis(-(Mathf.Atan2(du_dx, _dotOrientationSampleDistance*2)) * Mathf.Rad2Deg, Vector3.forward);
            currentDot.rotation *= Quaternion.AngleAxis((Mathf.Atan2(du_dz, _dotOrientationSampleDistance*2)) * Mathf.Rad2Deg, Vector3.left);
            // A yaw of 90° minus the point's angle turns the dot's forward axis outward along the
            // radius.
            currentDot.rotation *= Quaternion.AngleAxis((-currentAngle + Mathf.PI / 2) * Mathf.Rad2Deg, Vector3.up);

            generatedDots.Add(currentDot);
        }
        
        // Create prefabs and use shared material
        GameObject sampleDot = (GameObject)Instantiate(_dotPrefab);
        // A single copy of the prefab's material is made from a throwaway instance, which is then
        // destroyed.
        _sharedMaterial = new Material(sampleDot.GetComponentInChildren<Renderer>().material);
        Destroy(sampleDot);

        foreach (RangeDot dotData in generatedDots)
        {
            GameObject currentInstantiatedDot = (GameObject)Instantiate(_dotPrefab);
            currentInstantiatedDot.transform.parent = _container.transform;
            // Lifted 0.3 above the sampled height.
            currentInstantiatedDot.transform.position = dotData.position + Vector3.up * 0.3f;
            currentInstantiatedDot.transform.rotation = dotData.rotation;
            currentInstantiatedDot.isStatic = true;
            // Every dot shares this one material, so SetColor recolours the whole ring in one
            // call.
            currentInstantiatedDot.GetComponentInChildren<Renderer>().material = _sharedMaterial;
        }

        // Make sure the feedback has the proper color.
        SetColor(0f);
    }

    // Update is called once per frame
    void Update ()
    {
        // Time does not advance while paused, so a blink resumes where it stopped.
        if (_blinking && InGameScene.Paused == false)
        {
            _blinkingTime += Time.deltaTime;
            if (_blinkingTime >= _blinkingDuration)
            {
                // Clamped so the last evaluation uses the curve's final key, and the colour stays
                // at that value afterwards.
                _blinkingTime = _blinkingDuration;
                _blinking = false;
            }
            float blinkingRatio = _blinkingCurve.Evaluate(_blinkingTime);
            SetColor(blinkingRatio);
        }
    }

    /// <summary>
    /// Changes opacity.
    /// </summary>
    /// <param name="ratio">Range 0-1.</param>
    void SetColor(float ratio)
    {
        if (_sharedMaterial != null)
        {
            // The dot material's shader must expose _TintColor. Ratio 0 gives the unblinking
            // colour and 1 the maximum blink colour.
            _sharedMaterial.SetColor("_TintColor", Color.Lerp(_unblinkingColor, _maxblinkingColor, ratio));
        }
    }

    #endregion

    #region Debug
    public void BlinkFeedback()
    {
        if (_dotPrefab == null)
        {
            Debug.LogError("No Dot, Unable to blink!");
            return;
        }
        // Calling again mid-blink restarts it from the beginning.
        _blinking = true;
        _blinkingTime = 0f;
    }
    #endregion
}

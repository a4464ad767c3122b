/*
 * Defines a rectangular ground area where air-support crates or bombs may land, registers it with
 * the air-support manager, and picks uniformly random points inside it. In Awake, a zone longer
 * than 15 units on either side replaces itself with equal sub-zones, recursively, so only zones of
 * at most 15 by 15 remain to register in Start. Gizmos show the zone type as an icon and draw the
 * rectangle when selected.
 */
using UnityEngine;

public class AirSupportDropZone : MonoBehaviour
{
    #region Inspector Fields
    public EDropZoneType dropZoneType = EDropZoneType.E_DROP_ZONE_TYPE_CRATES;
    [HideInInspector]
    public float calculatedWeightedSurface;

    public Vector2 size = Vector2.one;

    /// <summary>
    /// This is over this limit that dropZones will be spawned one by one to increase drop probabilities accuracy
    /// </summary>
    private static float _maxDropZoneSize = 15f;
    #endregion

    #region Enum
    public enum EDropZoneType
    {
        E_DROP_ZONE_TYPE_CRATES = 0,
        E_DROP_ZONE_TYPE_BOMBS
    }

    #endregion

    #region Properties
    /// <summary>
    /// Absolute value, so a negative size still gives a positive area.
    /// </summary>
    public float surface { get { return Mathf.Abs(size.x * size.y); } }
    #endregion

    #region Unity Callbacks

    void Awake()
    {
        Init();
    }

    void Init()
    {
        // Splits along x first; each sub-zone's own Init then splits along y if needed. Example:
        // size.x 40 gives ceil(40/15) = 3 strips 13.33 wide, centred at -13.33, 0 and 13.33 along
        // transform.right.
        if (size.x > _maxDropZoneSize)
        {
            int subDropZoneCount = Mathf.CeilToInt(size.x / _maxDropZoneSize);
            for (int i = 0; i < subDropZoneCount; ++i)
            {
                GameObject tempGameObject = new GameObject();
                tempGameObject.transform.position = transform.position + (i - subDropZoneCount * 0.5f + 0.5f) * transform.right * size.x / subDropZoneCount;
                tempGameObject.transform.rotation = transform.rotation;
                // Sub-zones are parented to this zone's parent, not to it, because this object is
                // destroyed right after the loop.
                tempGameObject.transform.parent = transform.parent;
                tempGameObject.name = gameObject.name + "_DividedForBetterProbabilityAccuracy";
                // AddComponent runs the new component's Awake at once with the default size of
                // one, so nothing splits there; the explicit Init after copying size and type does
                // the real split.
                tempGameObject.AddComponent<AirSupportDropZone>();
                AirSupportDropZone tempDropZone = tempGameObject.GetComponent<AirSupportDropZone>();
                Vector2 subSize = new Vector2(size.x / subDropZoneCount, size.y);
                tempDropZone.size = subSize;
                tempDropZone.dropZoneType = dropZoneType;
                tempDropZone.Init();
            }
            // Removes the oversized zone before its Start runs, so only the resulting smaller
            // zones register with the manager.
            GameObject.DestroyImmediate(gameObject);
        }
        else if (size.y > _maxDropZoneSize)
        {
            int subDropZoneCount = Mathf.CeilToInt(size.y / _maxDropZoneSize);
            for (int i = 0; i < subDropZoneCount; ++i)
            {
                GameObject tempGameObject = new GameObject();
                tempGameObject.transform.position = transform.position + (i - subDropZoneCount * 0.5f + 0.5f) * transform.forward * size.y / subDropZoneCount;
                tempGameObject.transform.rotation = transform.rotation;
                tempGameObject.transform.parent = transform.parent;
                tempGameObject.name = gameObject.name + "_DividedForBetterProbabilityAccuracy";
                tempGameObject.AddComponent<AirSupportDropZone>();
                AirSupportDropZone tempDropZone = tempGameObject.GetComponent<AirSupportDropZone>();
                Vector2 subSize = new Vector2(size.x, size.y / subDropZoneCount);
                tempDropZone.size = subSize;
                tempDropZone.dropZoneType = dropZoneType;
                tempDropZone.Init();
            }
            GameObject.DestroyImmediate(gameObject);
        }
    }

    void Start()
    {
        AirSupportManager asManager = AirSupportManager.Instance;
        if (asManager != null)
        {
            asManager.RegisterDropZone(this);
        }
        else
        {
            Debug.LogError("There is no air support manager in the scene!");
        }
    }
    #endregion

    #region Public Methods

    public Vector3 PickARandomPosition()
    {
        // Uniform in the rectangle's local XZ plane, rotated by the zone's rotation and offset by
        // its position; local y is zero.
        Vector3 localPosition = new Vector3(Random.Range(-size.x * 0.5f, size.x * 0.5f), 0f, Random.Range(-size.y * 0.5f, size.y * 0.5f));
        return (transform.rotation * localPosition + transform.position);
    }
    #endregion

    #region Debug
    void OnDrawGizmos()
    {
        switch (dropZoneType)
        {
            case EDropZoneType.E_DROP_ZONE_TYPE_CRATES:
                Gizmos.DrawIcon(transform.position, "AirSupportDropZoneCrates.png", false);
                break;
            case EDropZoneType.E_DROP_ZONE_TYPE_BOMBS:
                Gizmos.DrawIcon(transform.position, "AirSupportDropZoneBombs.png", false);
                break;

            default:
                Debug.LogError("Unknown EDropZoneType");
                break;
        }
    }

    void OnDrawGizmosSelected()
    {
        Matrix4x4 saveMat = Gizmos.matrix;
        switch (dropZoneType)
        {
            case EDropZoneType.E_DROP_ZONE_TYPE_CRATES:
                Gizmos.color = Color.cyan;
                break;
            case EDropZoneType.E_DROP_ZONE_TYPE_BOMBS:
                Gizmos.color = new Color(255.0f / 255.0f, 106f / 255.0f, 0f / 255.0f);
                break;

            default:
                Gizmos.color = Color.gray;
                Debug.LogError("Unknown EDropZoneType");
                break;
        }

        // Multiplies in the zone's position and rotation so the wire rectangle follows its
        // orientation; the saved matrix is restored afterwards.
        Gizmos.matrix *= Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
        Gizmos.DrawWireCube(Vector3.zero, new Vector3(size.x, 0f, size.y));
        Gizmos.matrix = saveMat;
    }
    #endregion
}

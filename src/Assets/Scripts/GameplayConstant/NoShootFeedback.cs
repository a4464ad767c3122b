/*
 * Keeps two pools of projector objects, one for no-visibility feedback and one for no-ammo
 * feedback. It exposes them through a static Instance that registers with the in-game scene in
 * Awake. Callers take an object from either pool with the Get methods once Start has started both
 * pools.
 */
using UnityEngine;

public class NoShootFeedback : MonoBehaviour
{
    [SerializeField]
    private Pool _noVisibilityProjector = new Pool();
    [SerializeField]
    private Pool _noAmmoProjector = new Pool();

    static InGameScene.InGameSceneAccessor _accessor = null;

    void OnDestroy()
    {
        _accessor.DismissAccessor();
        _accessor = null;
    }

    static public NoShootFeedback Instance
    {
        get
        {
            // Null before Awake has run and after OnDestroy has dismissed the accessor.
            return _accessor == null ? null : _accessor.InGameSceneInstance.NoShootFeedbackInstance;
        }
    }

    void Awake()
    {
        _accessor = InGameScene.GetInGameSceneAccessor();
        _accessor.InGameSceneInstance.NoShootFeedbackInstance = this;
    }

    void Start()
    {
        _noVisibilityProjector.Start(gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
        _noAmmoProjector.Start(gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
    }

    public GameObject GetNoAmmoInstance()
    {
        return _noAmmoProjector.GetInstance();
    }
    public GameObject GetNoVisibiltyInstance()
    {
        return _noVisibilityProjector.GetInstance();
    }
}

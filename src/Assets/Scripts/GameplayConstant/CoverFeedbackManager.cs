/*
 * Holds the scene-wide outline settings used by occlusion feedback. Awake registers it with the
 * in-game scene so the static Instance can reach it. It also pools cover feedback objects and maps
 * an elapsed time to an outline colour through an animation curve. OcclusionFeedback reads
 * OutlineMaterial, CoverFeedbackPeek, GetCoverFeedbackColor and IsCoverFeedbackFinished while an
 * outline plays.
 */
using UnityEngine;

public class CoverFeedbackManager : MonoBehaviour
{
    [SerializeField]
    private Material _outlineMaterial = null;
    public Material OutlineMaterial { get { return _outlineMaterial; } }

    [SerializeField]
    private Pool _coverFeedbackPool = new Pool();

    [SerializeField]
    private AnimationCurve _outlineAnimation = new AnimationCurve();

    [SerializeField]
    private float _outlinePeekTime = 0.05f;

    [SerializeField]
    private Color _outlineBaseColor = new Color();

    static InGameScene.InGameSceneAccessor _accessor = null;

    public float CoverFeedbackPeek {  get { return _outlinePeekTime; } }

    void OnDestroy()
    {
        _accessor.DismissAccessor();
        _accessor = null;
    }

    static public CoverFeedbackManager Instance
    {
        get
        {
            // Null before Awake has run and after OnDestroy has dismissed the accessor.
            return _accessor == null ? null : _accessor.InGameSceneInstance.CoverFeedbackManagerInstance;
        }
    }

    void Awake()
    {
        _accessor = InGameScene.GetInGameSceneAccessor();
        _accessor.InGameSceneInstance.CoverFeedbackManagerInstance = this;
    }

    void Start () {
        _coverFeedbackPool.AutoDisposablePool = true;
        _coverFeedbackPool.Start(gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
	}

    public GameObject GetCoverFeedbackInstance()
    {
        return _coverFeedbackPool.GetInstance();
    }

    public Color GetCoverFeedbackColor(float t)
    {
        // A curve value of 0 gives black and 1 gives the base colour. For example, a value of 0.5
        // at time t gives a colour halfway between them.
        return Color.Lerp(Color.black, _outlineBaseColor, _outlineAnimation.Evaluate(t));
    }

    public bool IsCoverFeedbackFinished(float t)
    {
        // Finished once t reaches the time of the curve's last key. For example, with a last key
        // at 0.5, a time of 0.5 ends the outline.
        return t >= _outlineAnimation[_outlineAnimation.length - 1].time;
    }
}

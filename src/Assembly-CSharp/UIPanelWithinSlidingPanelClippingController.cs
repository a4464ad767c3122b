using UnityEngine;

/// <summary>
/// Sits on a panel that lives inside a sliding (dragged and clipped) panel, such as a page of the offers menu.
/// NGUI does not clip a panel by the panels above it, so each frame this panel takes the sliding panel's clip
/// area, expressed in its own space, as its clip area: its widgets disappear with the page as it slides out.
/// </summary>
[RequireComponent(typeof(UIPanel))]
public class UIPanelWithinSlidingPanelClippingController : MonoBehaviour
{
    private UIPanel _panel;

    // The sliding panel that clips this one, given by the screen that fills it (PromoMenuScreen).
    public UIPanel SlidingPanel { get; set; }

    void Awake()
    {
        _panel = GetComponent<UIPanel>();
    }

    void LateUpdate()
    {
        if (SlidingPanel == null)
        {
            return;
        }

        Vector4 slidingClip = SlidingPanel.clipRange;
        Matrix4x4 slidingToWorld = SlidingPanel.cachedTransform.localToWorldMatrix;
        Matrix4x4 worldToPanel = _panel.cachedTransform.worldToLocalMatrix;

        // two opposite corners of the sliding panel's clip area, brought into this panel's space
        Vector3 min = worldToPanel.MultiplyPoint3x4(slidingToWorld.MultiplyPoint3x4(new Vector3(slidingClip.x - slidingClip.z * 0.5f, slidingClip.y - slidingClip.w * 0.5f, 0f)));
        Vector3 max = worldToPanel.MultiplyPoint3x4(slidingToWorld.MultiplyPoint3x4(new Vector3(slidingClip.x + slidingClip.z * 0.5f, slidingClip.y + slidingClip.w * 0.5f, 0f)));

        _panel.clipRange = new Vector4((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, Mathf.Abs(max.x - min.x), Mathf.Abs(max.y - min.y));
    }
}

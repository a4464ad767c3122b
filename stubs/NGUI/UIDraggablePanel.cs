// Stand-in for NGUI 2.x UIDraggablePanel (modified by the studio where noted): scrolls its panel by moving it and shifting the clip range back; there are no widget sizes to restrict to.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIDraggablePanel : IgnoreTimeScale
{
    // Moves the panel by a world-space offset (from the world origin to `absolute`); the clip range moves
    // the opposite way, so the panel's contents scroll while the visible area stays put.
    public void MoveAbsolute(Vector3 absolute)
    {
        Transform t = transform;
        Matrix4x4 toParent = t.parent != null ? t.parent.worldToLocalMatrix : Matrix4x4.identity;
        Vector3 inParent = toParent.MultiplyPoint3x4(absolute) - toParent.MultiplyPoint3x4(Vector3.zero);
        Matrix4x4 toPanel = t.worldToLocalMatrix;
        Vector3 inPanel = toPanel.MultiplyPoint3x4(absolute) - toPanel.MultiplyPoint3x4(Vector3.zero);

        t.localPosition = t.localPosition + inParent;
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            Vector4 clip = panel.clipRange;
            clip.x -= inPanel.x;
            clip.y -= inPanel.y;
            panel.clipRange = clip;
        }
    }

    // NGUI pulls the contents back inside the clip area; without a renderer there are no widget sizes, so
    // nothing lies outside it: nothing moves, and the answer is false (no restriction was needed).
    public bool RestrictWithinBounds(bool instant)
    {
        return false;
    }
}

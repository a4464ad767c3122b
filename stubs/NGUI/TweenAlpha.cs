// Stand-in for NGUI 2.x TweenAlpha (modified by the studio where noted): tweens the alpha of the UIPanelAlpha or the UIWidget on its object (else the first widget below it).
using UnityEngine;

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    protected override void OnUpdate(float factor)
    {
        float value = from + (to - from) * factor;
        UIPanelAlpha panelAlpha = GetComponent<UIPanelAlpha>();
        if (panelAlpha != null)
        {
            panelAlpha.alpha = value;
            return;
        }
        UIWidget widget = GetComponent<UIWidget>();
        if (widget == null)
        {
            UIWidget[] below = GetComponentsInChildren<UIWidget>(true);
            widget = below.Length > 0 ? below[0] : null;
        }
        if (widget != null)
        {
            widget.alpha = value;
        }
    }
}

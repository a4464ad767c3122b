// Stand-in for NGUI 2.x UIButton (modified by the studio where noted): a button that can be disabled; its enabled state is its collider's, and its target widget shows the disabled colour.
using UnityEngine;

public class UIButton : UIButtonColor
{
    public Color disabledColor = Color.gray;

    // Kept only for a button without a collider (the prefab stand-in makes none).
    [SerializeField]
    private bool _enabledWithoutCollider = true;

    // Whether the button takes taps: the enabled state of its collider, as in NGUI 2.x (the host takes a tap
    // on an object whose collider is disabled as no tap). Without a collider, a kept flag stands in.
    public bool isEnabled
    {
        get
        {
            Collider c = collider;
            return c != null ? c.enabled : _enabledWithoutCollider;
        }
        set
        {
            if (isEnabled == value)
            {
                return;
            }
            Collider c = collider;
            if (c != null)
            {
                c.enabled = value;
            }
            else
            {
                _enabledWithoutCollider = value;
            }
            UpdateColor(value, false);
        }
    }

    // Sets the target widget's colour to its colour at rest or to disabledColor (there is no fade to show,
    // so `immediate` changes nothing).
    public void UpdateColor(bool shouldBeEnabled, bool immediate)
    {
        UIWidget widget = TargetWidget();
        if (widget != null)
        {
            widget.color = shouldBeEnabled ? defaultColor : disabledColor;
        }
    }
}

// Stand-in for NGUI 2.x UIButtonColor (modified by the studio where noted): the button's colour target and the colour it has at rest (no hover or press colours without input).
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
    // Typed Object so that the prefab stand-in does not give it a placeholder child: null means this object.
    [SerializeField]
    private Object _tweenTarget;

    private bool _initialised;
    private Color _defaultColor = Color.white;

    // The object whose widget changes colour; this object when none is set.
    public GameObject tweenTarget
    {
        get
        {
            GameObject target = _tweenTarget as GameObject;
            return target != null ? target : gameObject;
        }
        set { _tweenTarget = value; }
    }

    protected virtual void Awake()
    {
        Init();
    }

    // The widget coloured: the one on the tween target, else the first one below it.
    protected UIWidget TargetWidget()
    {
        GameObject target = tweenTarget;
        UIWidget widget = target.GetComponent<UIWidget>();
        if (widget == null)
        {
            UIWidget[] below = target.GetComponentsInChildren<UIWidget>(true);
            widget = below.Length > 0 ? below[0] : null;
        }
        return widget;
    }

    // The target's colour at rest, read from its widget the first time it is needed.
    protected Color defaultColor
    {
        get
        {
            Init();
            return _defaultColor;
        }
    }

    private void Init()
    {
        if (_initialised)
        {
            return;
        }
        _initialised = true;
        UIWidget widget = TargetWidget();
        if (widget != null)
        {
            _defaultColor = widget.color;
        }
    }
}

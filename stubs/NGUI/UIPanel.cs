// Stand-in for NGUI 2.x UIPanel (modified by the studio where noted): the widgets' container; keeps its clip range and the widgets added to it.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    // Clipping area in the panel's local space: centre (x, y) and size (z, w).
    [SerializeField]
    private Vector4 _clipRange;

    private readonly List<UIWidget> _widgets = new List<UIWidget>();

    public Vector4 clipRange
    {
        get { return _clipRange; }
        set { _clipRange = value; }
    }

    public Transform cachedTransform
    {
        get { return transform; }
    }

    // Registers a widget as drawn by this panel (once).
    public void AddWidget(UIWidget w)
    {
        if (w != null && !_widgets.Contains(w))
        {
            _widgets.Add(w);
        }
    }
}

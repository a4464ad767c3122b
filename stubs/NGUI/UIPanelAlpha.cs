// Stand-in for NGUI 2.x UIPanelAlpha (modified by the studio where noted): one alpha for a whole panel, applied to every widget below it (active or not) times the widget's own alpha.
using System.Collections.Generic;
using UnityEngine;

public class UIPanelAlpha : MonoBehaviour
{
    [SerializeField]
    private float _alpha = 1f;

    // Each widget's own alpha, as it was when this panel first set it.
    private readonly Dictionary<UIWidget, float> _ownAlphas = new Dictionary<UIWidget, float>();

    public float alpha
    {
        get { return _alpha; }
        set
        {
            _alpha = Mathf.Clamp01(value);
            foreach (UIWidget w in GetComponentsInChildren<UIWidget>(true))
            {
                float own;
                if (!_ownAlphas.TryGetValue(w, out own))
                {
                    own = w.alpha;
                    _ownAlphas[w] = own;
                }
                w.alpha = own * _alpha;
            }
        }
    }
}

// Stand-in for NGUI 2.x UIWidget (modified by the studio where noted): the base of labels and sprites; keeps colour, alpha, depth and pivot (nothing is drawn).
using UnityEngine;

public abstract class UIWidget : MonoBehaviour
{
    public enum Pivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight
    }

    [SerializeField]
    private Color _color = Color.white;
    [SerializeField]
    private int _depth;
    [SerializeField]
    private Pivot _pivot = Pivot.Center;

    public Color color
    {
        get { return _color; }
        set { _color = value; }
    }

    // The alpha of the colour.
    public float alpha
    {
        get { return _color.a; }
        set
        {
            Color c = _color;
            c.a = value;
            _color = c;
        }
    }

    public int depth
    {
        get { return _depth; }
        set { _depth = value; }
    }

    public Pivot pivot
    {
        get { return _pivot; }
        set { _pivot = value; }
    }
}

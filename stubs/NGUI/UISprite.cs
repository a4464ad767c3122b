// Stand-in for NGUI 2.x UISprite (modified by the studio where noted): keeps the atlas, the sprite name and the fill amount (0..1) it would draw.
using UnityEngine;

public class UISprite : UIWidget
{
    [SerializeField]
    private UIAtlas _atlas;
    [SerializeField]
    private string _spriteName = "";
    [SerializeField]
    private float _fillAmount = 1f;

    public UIAtlas atlas
    {
        get { return _atlas; }
        set { _atlas = value; }
    }

    public string spriteName
    {
        get { return _spriteName; }
        set { _spriteName = value ?? ""; }
    }

    // How much of the sprite is shown, clamped to 0..1.
    public float fillAmount
    {
        get { return _fillAmount; }
        set { _fillAmount = Mathf.Clamp01(value); }
    }
}

// Stand-in for NGUI 2.x UILabel (modified by the studio where noted): keeps its text, font and line width; the studio's KeyLoc makes the text follow a localisation key.
using UnityEngine;

public class UILabel : UIWidget
{
    [SerializeField]
    private string _text = "";
    [SerializeField]
    private UIFont _font;
    [SerializeField]
    private int _lineWidth;
    [SerializeField]
    private string _keyLoc = "";

    public string text
    {
        get { return _text; }
        set { _text = value ?? ""; }
    }

    public UIFont font
    {
        get { return _font; }
        set { _font = value; }
    }

    // The widest a line may be before it wraps, in pixels; 0 for no wrapping.
    public int lineWidth
    {
        get { return _lineWidth; }
        set { _lineWidth = value; }
    }

    // Studio addition: the localisation key the text follows. Setting a key sets the text to
    // LocManager.GetLocalisation(key), and the text follows the key again when the label is enabled and when
    // the language changes (LocManager.EventLanguageHasChangedForGUI, which no other script listens to).
    // Setting an empty key (the game does so before writing a text of its own) only drops the key.
    public string KeyLoc
    {
        get { return _keyLoc; }
        set
        {
            _keyLoc = value ?? "";
            Localise();
        }
    }

    private void OnEnable()
    {
        LocManager.EventLanguageHasChangedForGUI += Localise;
        Localise();
    }

    private void OnDisable()
    {
        LocManager.EventLanguageHasChangedForGUI -= Localise;
    }

    private void Localise()
    {
        if (!string.IsNullOrEmpty(_keyLoc))
        {
            text = LocManager.GetLocalisation(_keyLoc);
        }
    }
}

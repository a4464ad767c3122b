/*
 * Builds a scrolling credits roll. At Start it reads the Credits XML resource and turns each
 * CreditsEntry into an NGUI label stacked downward inside the panel, recording the total height in
 * _yPos. Update then slides the panel upward by a fixed step each frame until it has travelled
 * that height. onSwitchMiddle puts the panel back at its recorded start so the roll can play
 * again. The entry type picks the colour and scale, and the scale also serves as line spacing.
 */
using UnityEngine;
using Valbezo.Utils;
using System;

public class CreditsMenu : MonoBehaviour
{
    [SerializeField]
    private UIPanel _creditsPanel = null;

    [SerializeField]
    private UIFont _font = null;

    /// <summary>
    /// These sizes are applied as label scale and also as the vertical gap below each label, so
    /// raising one spreads its lines further apart.
    /// </summary>
    [SerializeField]
    private float _fontSizeName =30f;

    [SerializeField]
    private float _fontSizeTitle = 50f;

    [SerializeField]
    private float _fontSizeSubTitle = 40f;

    [SerializeField]
    private float _fontSizeLegalMention = 30f;

    [SerializeField]
    private Color _nameColor = Color.black;

    [SerializeField]
    private Color _titleColor = Color.black;

    [SerializeField]
    private Color _subTitleColor = Color.black;

    [SerializeField]
    private Color _legalMentionColor = Color.black;

    /// <summary>
    /// Its reciprocal is the per-frame step: the default 1000 moves the panel 0.001 units per
    /// frame.
    /// </summary>
    [SerializeField]
    private float _movingTime = 1000;   
	
    // Y position of last element
    private float _yPos;

    // Vertical displacement
    private float _vDisp;

    // Initial position of panel
    Vector3 _startPos;

    void Start()
    {        
        // Captured before any labels are built or any scrolling happens, so onSwitchMiddle can
        // return to it.
        _startPos = _creditsPanel.transform.localPosition;
        // Reset before loading because CreateElement keeps subtracting from it.
        _yPos = 0;
        LoadConfigXml();
        
        _vDisp = 1f / _movingTime; 
    }

    void OnEnable()
    {
        NavigationManager.Instance.AskForBannerChangeState(NavigationManager.EBanner.BottomBanner, false);
    }

    void OnDisable()
    {
        NavigationManager.Instance.AskForBannerChangeState(NavigationManager.EBanner.BottomBanner, false);
    }

    void onSwitchMiddle()
    {
        // Once the panel is back at its start the Update condition holds again, so the roll
        // replays from the top.
        _creditsPanel.transform.localPosition = _startPos;
    }

    // Moving credits
    void Update()
    {
        // Compares the panel's local y, truncated to an int, with the total stacked height. With
        // entries of scale 50, 40 and 30, _yPos ends at -120, so the panel keeps rising until its
        // y passes 120 and then stops.
        if (-_yPos >= (int)_creditsPanel.transform.localPosition.y)
            _creditsPanel.transform.position += new Vector3(0, _vDisp, 0);
    }

    // Create all elements needed in Credits
    private void CreateElement(string sType, string sValue)
    {
        // An sType other than the four names below leaves the label with whatever colour and scale
        // AddWidget gave it, and that scale still sets the spacing.
        UILabel tempLabelTitle = NGUITools.AddWidget <UILabel>(_creditsPanel.gameObject);
        
        tempLabelTitle.font = _font;
        if (sType.Equals("Name"))
        {
            tempLabelTitle.color = _nameColor;
            tempLabelTitle.transform.localScale = new Vector3(_fontSizeName, _fontSizeName, 1);
        }

        if (sType.Equals("Title"))
        {
            tempLabelTitle.color = _titleColor;
            tempLabelTitle.transform.localScale = new Vector3(_fontSizeTitle, _fontSizeTitle, 1);
        }

        if (sType.Equals("SubTitle"))
        {
            tempLabelTitle.color = _subTitleColor;
            tempLabelTitle.transform.localScale = new Vector3(_fontSizeSubTitle, _fontSizeSubTitle, 1);
        }

        if (sType.Equals("LegalMention"))
        {
            tempLabelTitle.color = _legalMentionColor;
            tempLabelTitle.transform.localScale = new Vector3(_fontSizeLegalMention, _fontSizeLegalMention, 1);

        }
        tempLabelTitle.text = sValue;
        tempLabelTitle.transform.localPosition = new Vector3(0, _yPos, -1);
        // Each label moves the next one down by its own height in scale units; for example, a
        // Title at the default 50 followed by a Name puts the Name at y -50.
        _yPos -= tempLabelTitle.transform.localScale.y;
        _creditsPanel.AddWidget(tempLabelTitle);
    }

    // Load the config file
    private void LoadConfigXml()
    {
        TextAsset asset = (TextAsset)Resources.Load("Credits");
        XMLParser parser = new XMLParser(asset.text);
        XMLElement rootNode = parser.Parse();
        
        // Without a root element nothing is built and the roll stays empty.
        if (rootNode == null) 
        {
            Debug.LogError("[Credits] Unable to find or load the credits XML file!");
            return;
        }

        foreach (IXMLNode child in rootNode.Children)
        {
            string _typeValue = null;	
            string _valueValue = null;
			
            // Children named anything other than CreditsEntry are skipped with a warning and add
            // no spacing.
            if (!child.value.Equals("CreditsEntry"))
            {
                Debug.LogWarning("[Credits] Unexpected entry: " + child.value);
                continue;
            }

            // Other attributes are ignored, and if an attribute appears twice the later value
            // wins.
            foreach (XMLAttribute att in child.Attributes)
            {
                if (att.name.Equals("type"))
                {
                    _typeValue = att.value;
                }
                else if (att.name.Equals("value"))
                {
                    _valueValue = att.value;
                }
            }

            // Both attributes are required; an entry missing either one is skipped and leaves no
            // gap in the roll.
            if ((_typeValue == null) || (_valueValue == null))
            {
                Debug.LogError("[Credits] Could not find required attributes 'type' and 'value' in CreditsEntry.");
                continue;
            }
			
            CreateElement(_typeValue, _valueValue);

        }     
    }

}

/*
 * Shows a localized narrative line beside the in-game HUD and can fade it out after a delay. Awake
 * places and sizes the label once, relative to the HUD. The timed DisplayWithText overload arms a
 * countdown that Update advances only while the game is unpaused. When the countdown ends, Update
 * adds an alpha tween whose finish callback removes it.
 */
using UnityEngine;

public class NarrativeText : MonoBehaviour
{
    [SerializeField] UILabel _label;

    TweenAlpha _tween;

    bool _waiting = false;
    float _timeAccu = 0f;
    float _waitingTime = 0f;

    [SerializeField] Vector2 _relativePlacement = new Vector2(40f, 40f);

    private void Awake()
    {
        // Setting transform.parent keeps the world scale, so the local scale is reset next to
        // match the HUD root's units.
        transform.parent = HUDInGameBFFControl.Instance.HUDRoot.transform;

        transform.localScale = Vector3.one;
        if (HUDInGameBFFControl.Instance.HUDLeft)
        {
            _label.pivot = UIWidget.Pivot.BottomLeft;
            transform.localPosition = new Vector3(HUDInGameBFFControl.Instance.HUDRect.xMax + _relativePlacement.x, HUDInGameBFFControl.Instance.ScreenRect.yMin + _relativePlacement.y, 0f);
        }
        else
        {
            _label.pivot = UIWidget.Pivot.BottomRight;
            transform.localPosition = new Vector3(HUDInGameBFFControl.Instance.HUDRect.xMin - _relativePlacement.x, HUDInGameBFFControl.Instance.ScreenRect.yMin + _relativePlacement.y, 0f);
        }
        // The text width fills the screen minus the HUD and a margin on both sides; with a 1024
        // screen, a 200 HUD and x 40, this is 1024 − 200 − 80 = 744.
        _label.lineWidth = Mathf.RoundToInt(HUDInGameBFFControl.Instance.ScreenRect.width - HUDInGameBFFControl.Instance.HUDRect.width - 2f * _relativePlacement.x);
    }

    void Update()
    {
        if (!InGameScene.Paused)
        {
            if (_waiting)
            {
                _timeAccu += Time.deltaTime;
                if (_timeAccu >= _waitingTime)
                {
                    _timeAccu = 0f;
                    _waiting = false;
                    // The tween is kept in _tween so that a later DisplayWithText call or the
                    // DestroyTween callback can destroy it.
                    _tween = gameObject.AddComponent<TweenAlpha>();
                    _tween.from = 1f;
                    _tween.to = 0f;
                    _tween.eventReceiver = gameObject;
                    _tween.callWhenFinished = "DestroyTween";
                }
            }
        }
    }

    void DestroyTween()
    {
        if (_tween != null)
        {
            Destroy(_tween);
            _tween = null;
        }
    }

    public void DisplayWithText(string locId)
    {
        // Without a fade, the text stays until Hide is called.
        DisplayWithText(locId, false, 0f);
    }

    public void DisplayWithText(string locId, float displayTextDuration)
    {
        DisplayWithText(locId, true, displayTextDuration);
    }

    void DisplayWithText(string locId, bool fade, float displayTextDuration)
    {
        // Removing a running tween first stops an earlier fade from dimming the new text.
        if (_tween != null)
        {
            Destroy(_tween);
            _tween = null;
        }
        _label.KeyLoc = locId;
        _label.alpha = 1f;
        _waiting = fade;
        _waitingTime = (fade) ? displayTextDuration : 0f;
        _timeAccu = 0f;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void DisplayText()
    {
        gameObject.SetActive(true);
    }
}

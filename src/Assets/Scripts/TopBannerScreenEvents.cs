using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Valbezo;

/// <summary>
/// The top banner of the menus, also shown over the in-game pause and result screens: the player's coins (with a
/// button to buy more), rank (insignia, name, XP bar) and Facebook name, and the button to the offers menu.
/// On the result screen it shows the XP before the mission (ManageXp), then fills the bar up to the XP now
/// (DisplayXPAnimation) and tells XpAnimationFinished.
/// </summary>
public class TopBannerScreenEvents : MonoBehaviour
{
    /// <summary>
    /// Scene references; every one is used without a null check, so each must be set in the
    /// inspector.
    /// </summary>
    [SerializeField]
    private UILabel _coinsLabel = null;
    [SerializeField]
    private UISprite _rankSprite = null;
    [SerializeField]
    private UILabel _rankLabel = null;
    [SerializeField]
    private UIFilledSprite _xpBar = null;
    [SerializeField]
    private UILabel _facebookNameLabel = null;

    [SerializeField]
    private GameObject _promosOffersButton = null;
    [SerializeField]
    private UIPanel _promoMenuPanel = null;

    [SerializeField]
    private AbstractValbezoPopup _coinsPopup = null;

    // Seconds to fill the whole XP bar.
    [SerializeField]
    private float _xpAnimationDuration = 1.5f;

    // Where the popups opened from the banner go (the in-game HUD gives the anchor of its panels).
    public UIAnchor refAnchorForPopup;

    public event Action XpAnimationFinished;

    private static TopBannerScreenEvents _instance = null;
    public static TopBannerScreenEvents Instance
    {
        get { return _instance; }
    }

    // The player's Facebook name, once asked for (kept while the banners come and go).
    private static string _facebookName = string.Empty;

    private bool _promosOffersEnabled = false;
    private bool _inPromoMenu = false;
    private bool _showPromosOffers = false;

    private ShopItem _money;

    // The rank and XP shown; while _xpPending, the XP before the mission, waiting for its animation.
    private ScoreManager.LevelInfo _shownLevel;
    private bool _xpPending = false;
    private bool _xpAnimationRequested = false;
    private bool _xpAnimating = false;

    void Awake()
    {
        // The last banner to wake becomes Instance, so static calls reach only that one.
        if (_instance != null && _instance != this)
        {
            Debug.LogWarning("[TopBanner] Another top banner was there; this one takes over.");
        }
        _instance = this;
    }

    void OnDestroy()
    {
        // A banner destroyed after another took over leaves the newer Instance in place.
        if (_instance == this)
        {
            _instance = null;
        }
    }

    void OnEnable()
    {
        // Subscribed on each enable and removed on each disable, so only one handler is live while
        // shown.
        _money = Shop.Instance.GetShopItem(Shop.Instance.MoneyName);
        if (_money != null)
        {
            _money.OwnedCountHasChanged += OnMoneyChanged;
        }
        else
        {
            Debug.LogError("[TopBanner] No money item \"" + Shop.Instance.MoneyName + "\" in the shop!");
        }
        RefreshCoins();

        // While the XP before the mission waits for its animation, a re-enable must not overwrite
        // it with the XP now.
        if (!_xpPending)
        {
            ScoreManager.LevelInfo current = ScoreManager.GetCurrentLevelInfo();
            ShowLevel(current, current.Progression);
        }
        // Coroutines only start on an active object: an animation asked for while hidden, or cut
        // short by a disable, starts here.
        if (_xpAnimationRequested)
        {
            _xpAnimationRequested = false;
            StartCoroutine(AnimateXp());
        }

        RefreshPromosOffersButton();
        RefreshFacebookName();
    }

    void OnDisable()
    {
        if (_money != null)
        {
            _money.OwnedCountHasChanged -= OnMoneyChanged;
            _money = null;
        }

        // an animation cut short starts again when the banner comes back
        if (_xpAnimating)
        {
            _xpAnimating = false;
            _xpAnimationRequested = true;
        }
    }

    void LateUpdate()
    {
        // showing the banner (NavigationManager.SetActiveState) activates all its children: the offers button keeps its own state
        if (_promosOffersButton.activeSelf != _showPromosOffers)
        {
            _promosOffersButton.SetActive(_showPromosOffers);
        }
    }

    #region Coins

    private void OnMoneyChanged(ShopItem money, int newCount)
    {
        RefreshCoins();
    }

    private void RefreshCoins()
    {
        _coinsLabel.KeyLoc = string.Empty;
        _coinsLabel.text = _money != null ? _money.OwnedCount.ToString() : "0";
    }

    // NGUI message of the coins button: the coins purchase popup.
    void OnAddCoinsClick()
    {
        if (_coinsPopup == null)
        {
            Debug.LogError("[TopBanner] No coins popup set!");
            return;
        }

        // With no anchor, the popup goes under the banner's parent.
        Transform parent = refAnchorForPopup != null ? refAnchorForPopup.transform : transform.parent;
        NotificationsManager.AskForPopup(_coinsPopup, parent);
    }

    #endregion

    #region Offers

    // The map allows the offers button, except during its tutorials.
    public void EnablePromosOffers(bool enable)
    {
        _promosOffersEnabled = enable;
        RefreshPromosOffersButton();
    }

    // In the offers menu the button to it is not shown.
    public void SetInPromoMenu(bool inPromoMenu)
    {
        _inPromoMenu = inPromoMenu;
        RefreshPromosOffersButton();
    }

    private void RefreshPromosOffersButton()
    {
        _showPromosOffers = _promosOffersEnabled && !_inPromoMenu && PromoMenuScreen.HasAtLeastOneOffer();
        _promosOffersButton.SetActive(_showPromosOffers);
    }

    // NGUI message of the offers button: the offers menu slides in over the current screen.
    void OnPromosOffersClick()
    {
        // Ignored while hidden and during a screen switch, so a second switch never starts on top
        // of one in progress.
        if (!_showPromosOffers || NavigationManager.IsSwitching)
        {
            return;
        }

        Debug.Log("[TopBanner] Open the offers menu");
        NavigationManager.LaunchSwitchStatic(NavigationManager.CurrentScreen, _promoMenuPanel, ETransitionType.FromTop);
    }

    #endregion

    #region Rank and XP

    private void ShowLevel(ScoreManager.LevelInfo level, float progression)
    {
        // while the bar fills, the XP before the mission stays its start, should the animation start again
        if (!_xpAnimating)
        {
            _shownLevel = level;
        }

        _rankSprite.spriteName = level.spriteName;
        _rankLabel.KeyLoc = level.keyLoc;
        _xpBar.fillAmount = progression;
    }

    // The result screen shows the rank and XP the player had before the mission.
    public void ManageXp(ScoreManager.LevelInfo previousLevelInfo)
    {
        if (previousLevelInfo == null)
        {
            Debug.LogError("[TopBanner] No XP before the mission: the XP now is shown");
            previousLevelInfo = ScoreManager.GetCurrentLevelInfo();
        }

        // A running AnimateXp is stopped and the flags cleared before ShowLevel: ShowLevel only
        // stores the level while not animating, and OnEnable must not restart the old animation.
        StopAllCoroutines();
        _xpAnimating = false;
        _xpAnimationRequested = false;
        _xpPending = true;

        Debug.Log("[TopBanner] XP before the mission: " + previousLevelInfo);
        ShowLevel(previousLevelInfo, previousLevelInfo.Progression);
    }

    // Fills the XP bar from what is shown up to the player's XP now (through a promotion if there was one),
    // then tells XpAnimationFinished.
    public void DisplayXPAnimation()
    {
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(AnimateXp());
        }
        else
        {
            _xpAnimationRequested = true;
        }
    }

    private IEnumerator AnimateXp()
    {
        _xpAnimating = true;

        // the caller subscribes to XpAnimationFinished after asking for the animation
        yield return null;

        // With nothing stored, from and to are the same, so the bar does not move.
        ScoreManager.LevelInfo from = _shownLevel != null ? _shownLevel : ScoreManager.GetCurrentLevelInfo();
        ScoreManager.LevelInfo to = ScoreManager.GetCurrentLevelInfo();
        Debug.Log("[TopBanner] XP animation to " + to);

        // A promotion is shown as two fills, the old rank up to full and then the new rank from
        // empty. For example, 0.6 at rank 2 to 0.3 at rank 3 at 1.5 s gives 0.6 s, then 0.45 s.
        if (to.levelIndex > from.levelIndex)
        {
            yield return FillXpBar(from, from.Progression, 1f);
            yield return FillXpBar(to, 0f, to.Progression);
        }
        else
        {
            // With the same rank or a lower one, a single fill is shown under the new rank's
            // insignia.
            yield return FillXpBar(to, from.Progression, to.Progression);
        }

        // State is settled before the event, so handlers see a finished animation.
        _shownLevel = to;
        _xpPending = false;
        _xpAnimating = false;

        if (XpAnimationFinished != null)
        {
            XpAnimationFinished();
        }
    }

    private IEnumerator FillXpBar(ScoreManager.LevelInfo level, float from, float to)
    {
        ShowLevel(level, from);

        // the game is paused behind the result screen: real time
        float duration = _xpAnimationDuration * Mathf.Abs(to - from);
        float start = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - start < duration)
        {
            _xpBar.fillAmount = Mathf.Lerp(from, to, (Time.realtimeSinceStartup - start) / duration);
            yield return null;
        }

        // The last frame of the loop can stop short of the target.
        _xpBar.fillAmount = to;
    }

    #endregion

    #region Facebook name

    // Shows the player's Facebook name when signed in (asked to Facebook once), none otherwise.
    public static void CheckFacebookName()
    {
        if (Facebook.Instance == null || !Facebook.Instance.IsSessionValid())
        {
            ResetFacebookName();
            return;
        }

        // Facebook is asked only while no name is kept; a kept name is just shown again.
        if (_facebookName != string.Empty)
        {
            if (_instance != null)
            {
                _instance.RefreshFacebookName();
            }
            return;
        }

        // The callback is static, so the name is still kept if the banner is gone by then; the
        // next OnEnable shows it.
        Facebook.Instance.GraphRequest("me", "GET", null, OnFacebookMeReceived);
    }

    // After a logout: no name.
    public static void ResetFacebookName()
    {
        _facebookName = string.Empty;
        if (_instance != null)
        {
            _instance.RefreshFacebookName();
        }
    }

    private static void OnFacebookMeReceived(string error, object result)
    {
        // On an error, or with no name in the reply, the name stays empty.
        if (error != null)
        {
            Debug.LogWarning("[TopBanner] No Facebook name: " + error);
            return;
        }

        IDictionary<string, object> me = result as IDictionary<string, object>;
        object name;
        if (me != null && me.TryGetValue("name", out name) && name != null)
        {
            _facebookName = name.ToString();
            if (_instance != null)
            {
                _instance.RefreshFacebookName();
            }
        }
    }

    private void RefreshFacebookName()
    {
        _facebookNameLabel.KeyLoc = string.Empty;
        _facebookNameLabel.text = _facebookName;
    }

    #endregion
}

/*
 * Runs the in-game HUD: it picks which weapon widgets to show for each equipped weapon slot,
 * mirrors bunker health, score, dollars, multiplier, timer and high score, and opens the pause,
 * weapon, air support and result menus. Awake registers the instance with the scene accessor and
 * hooks the pause, resume and exit events. Start subscribes to magazine, bunker, score and wave
 * events, creates the menu panels under refAnchorForPanels, and narrows the game camera and touch
 * input so they leave a side strip for the HUD; OnStartExitScene removes those subscriptions.
 * Opening a menu goes through PanelCommon, which pauses the scene and shows the top banner. Update
 * resumes play once the banner is the only active panel left under the anchor.
 */
using Valbezo;
using Valbezo.Game;
using UnityEngine;
using System.Collections.Generic;
using System;


/// <summary>
/// Start reads the equipped weapons and the manager singletons only once. A weapon or manager that
/// appears after Start gets no handlers from this component.
/// </summary>
public class HUDInGameBFFControl : MonoBehaviour
{
    /// <summary>
    /// Supplies the aspect ratio used by ScreenRect and HUDRect. AskTopBanner also sets it as the
    /// reference camera of every anchor in the banner.
    /// </summary>
    public Camera Camera_HUD;

    /// <summary>
    /// Filled and tinted by the bunkerLife setter. Every use checks it first, so leaving it
    /// unassigned only skips the health display.
    /// </summary>
    public UIFilledSprite _BunkerLifeSprite;

    /// <summary>
    /// Each weapon slot has two candidate entries here. Start keeps the one that matches the
    /// equipped weapon and disables the other entry's widgets.
    /// </summary>
    public WeaponHUD simpleRifleStuff;
    public WeaponHUD mortarStuff;
    public WeaponHUD machinegunStuff;
    public WeaponHUD napalmStuff;
    public WeaponHUD ShotgunStuff;
    public WeaponHUD grenadeStuff;
    public WeaponHUD flamethrowerStuff;
    public WeaponHUD bombtrailStuff;

    public ScoreHUD scoreHud;

    /// <summary>
    /// Parent of every menu panel created in Start. Update counts the active UIPanels under it to
    /// decide when a menu has closed and play can resume.
    /// </summary>
    public UIAnchor refAnchorForPanels;
    /// <summary>
    /// Its localScale.x, in UI units, is taken as the width of the HUD strip. If it is unassigned,
    /// Start leaves the camera viewport and the input rectangle unchanged.
    /// </summary>
    public UIWidget RefSpriteForHUDWidth;

    /// <summary>
    /// Parent of the pooled score and coin labels. Its child buttons are disabled by OnPause and
    /// re-enabled by OnResume.
    /// </summary>
    public UIPanel permanentPanel;
    /// <summary>
    /// When controls are set to the right, Start moves this anchor to the right side and shifts its
    /// first child panel left by the HUD width.
    /// </summary>
    public UIAnchor controlAnchor;
    /// <summary>
    /// The panel fields in this group are prefabs. Start instantiates each one once and stores the
    /// copy in the matching private field; only the copies are shown.
    /// </summary>
    public UIPanel weaponPanel;
    public UIPanel upgradePanel;
    public UIPanel airSupportPanel;
    public UIPanel bannerTop;
    public UIPanel pausePanel;
    public UIPanel resultScreenPanel;

    /// <summary>
    /// Popups passed to NotificationsManager.AskForPopup: one by ConfirmExit and one for the free
    /// air support gift in Start.
    /// </summary>
    public AbstractValbezoPopup PopupConfirmExit;
    public AbstractValbezoPopup medalPopup;
    /// <summary>
    /// Parent transform for the free air support gift popup.
    /// </summary>
    public UIPanel refPanelForBorderIcons;
    public AbstractValbezoPopup freeAirSupportPopup;

    /// <summary>
    /// Hidden in Start and shown when the rescue team starts. While it is active, PauseButtonClick
    /// does nothing and Update sets its fill sprite from the rescue timer.
    /// </summary>
    public GameObject rescueTeamButton;

    [SerializeField]
    private GameObject _victoryPanel;

    /// <summary>
    /// Set once a victory has been shown and never cleared here. PanelCommon hides the victory
    /// panel, so Update uses this flag to show it again after the menu closes.
    /// </summary>
    private bool _displayingVictoryPanel = false;

    /// <summary>
    /// Makes AskTopBanner wire the banner's popup anchor and anchor cameras only on its first call.
    /// </summary>
    private bool _bAskForBannerFirstTime = true;
    public UIButton AirSupportButton;

    /// <summary>
    /// Only the setter stores anything. It takes a health ratio that is expected to lie between 0
    /// and 1.
    /// </summary>
    public float bunkerLife 
    { 
        get
        {
            return 0;
        }
        set
        {
            if (_BunkerLifeSprite)
            {
                _BunkerLifeSprite.fillAmount = value;
                // The red channel is min(1, (1 - v) * 2) and the green channel is v, so the bar
                // shifts from green to red. For v = 1 the colour is (0, 1, 0). For v = 0.5 it is
                // (1, 0.5, 0). For v = 0.2 it is (1, 0.2, 0).
                _BunkerLifeSprite.color = new Color(Mathf.Min(1,(1 - value) * 2), value, 0);
            }
        }
    }

    /// <summary>
    /// UI units subtracted from the reference sprite width when _relativeHUDSize is computed. The
    /// same amount is added when the right-side control panel is offset.
    /// </summary>
    static int SAFEMARGINPIXEL = 2;

    private UIPanel _weaponPanel;

    /// <summary>
    /// The entry Start chose for each weapon slot. The shell-count and cooldown handlers write to
    /// these fields rather than to the public entries.
    /// </summary>
    private WeaponHUD _tapweaponStuff;
    private WeaponHUD _longpressweaponStuff;
    private WeaponHUD _doublelongpressweaponStuff;
    private WeaponHUD _doubleslideweaponStuff;

    /// <summary>
    /// Instantiated copies of the matching public prefabs, all parented under refAnchorForPanels.
    /// </summary>
    private UIPanel _airSupportMenuPanel;
    private UIPanel _bannerTop;
    private UIPanel _pausePanel;
    private UIPanel _resultScreenPanel;

    /// <summary>
    /// Shortcut to the bunker singleton. Each caller tests it before subscribing or unsubscribing.
    /// </summary>
    private static Bunker BunkerInstance
    {
        get { return Bunker.Instance; }
    }

    private UISprite[] _simpleRifleNoBulletArray;
    private UISprite[] _simpleRifleBulletArray;
    private UISprite[] _mortarBulletArray;
    private UISprite[] _mortarNoBulletArray;
    private UISprite[] _machinegunBulletArray;
    private UISprite[] _machinegunNoBulletArray;

    [SerializeField]
    private UIFilledSprite _airSupportFilledSprite;

    /// <summary>
    /// Pools that hold the floating "+N" labels. Start initialises them under permanentPanel, and
    /// each label goes back to its pool when its position tween finishes.
    /// </summary>
    public Pool scoreLabelsPool;
    public Pool coinLabelsPool;
    /// <summary>
    /// Start positions for the score label tweens, used in turn through _scoreTweenOffsetCounter.
    /// The list must hold at least one entry, because the counter is taken modulo its Count.
    /// </summary>
    public List<Vector3> scoreTweenStartPositionOffsets;
    /// <summary>
    /// Added to both the start and end positions of each score label tween, so every label finishes
    /// at the same offset from the score text.
    /// </summary>
    public Vector3 scoreTweenOffset;
    public List<Vector3> dollarTweenStartPositionOffsets;
    public Vector3 dollarTweenOffset;
    /// <summary>
    /// These counters go up by one for each label shown. Modulo the list size they pick the next
    /// start offset, so labels that follow one another start from different points.
    /// </summary>
    private int _scoreTweenOffsetCounter;
    private int _dollarTweenOffsetCounter;

    /// <summary>
    /// Set by PanelCommon when a menu pauses the game. Update clears it once the menu has closed
    /// and it has resumed the scene.
    /// </summary>
    private bool _panelPause = false;
    /// <summary>
    /// _root is assigned only inside Start's RefSpriteForHUDWidth branch. ScreenRect and HUDRect
    /// read it, so they need that branch to have run.
    /// </summary>
    public UIRoot HUDRoot { get { return _root; } }
    private UIRoot _root;

    /// <summary>
    /// Releases the static accessor. After this, Instance returns null.
    /// </summary>
    void OnDestroy()
    {
        _accessor.DismissAccessor();
        _accessor = null;
    }

    /// <summary>
    /// Static, so Instance can reach this HUD without a reference. Awake sets it and OnDestroy
    /// clears it.
    /// </summary>
    static InGameScene.InGameSceneAccessor _accessor = null;
    public static HUDInGameBFFControl Instance
    {
        get
        {
            // Returns null before Awake has run and after OnDestroy; at other times it returns the
            // HUD that the scene holds.
            return _accessor == null ? null : _accessor.InGameSceneInstance.HudInGameInstance;
        }
    }

    /// <summary>
    /// Fraction of the screen width taken by the HUD strip. Example: sprite width 162, margin 2,
    /// activeHeight 640 and aspect 1.5 give (162 - 2) / 960 = 0.1667.
    /// </summary>
    private float _relativeHUDSize;

    /// <summary>
    /// Runs before Start, so Instance already resolves when other objects' Start methods run.
    /// OnStartExitScene removes the three scene subscriptions made here.
    /// </summary>
    void Awake()
    {
        _accessor = InGameScene.GetInGameSceneAccessor();
        _accessor.InGameSceneInstance.HudInGameInstance = this;
        _airSupportFilledSprite.fillAmount = 0f;

        InGameScene.PauseEvent += OnPause;
        InGameScene.ResumeEvent += OnResume;
        InGameScene.StartExitInGameSceneEvent += OnStartExitScene;
    }

    /// <summary>
    /// Removes every subscription made in Start and Awake, including its own handler while that
    /// event is being raised. The weapons are looked up again through MissionVariables, so the
    /// handlers come off only if GetInstance returns the same objects it returned during Start.
    /// </summary>
    void OnStartExitScene()
    {
        if (BunkerInstance)
        {
            BunkerInstance.HitPointHasChanged -= OnBunkerHitPointChanged;
        }

        InGameScene.PauseEvent -= OnPause;
        InGameScene.ResumeEvent -= OnResume;
        InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;

        WaveManager.RescueTeamHasStartedEvent -= HandleRescueTeamHasStartedEvent;
        WaveManager.MissionHasReallyFinishedEvent -= DisplayResultScreen;
        WaveManager.MissionHasFinishedEvent -= DisplayVictoryIfVictory;

        {
            AbstractWeapon equippedDoubleLongPressWeapon = AbstractWeapon.GetInstance(MissionVariables.EquippedDoubleLongPressWeapon);
            if (equippedDoubleLongPressWeapon != null)
            {
                var magazine = equippedDoubleLongPressWeapon.Magazine;

                // Only the double long press slot also listens to maxBulletCountChanged, so only
                // this slot removes that handler.
                equippedDoubleLongPressWeapon.Magazine.magazineProperties.maxBulletCountChanged -= ResetMachineGunAdapter;
                magazine.magazineProperties.bulletCountChanged -= OnDoubleLongPressWeaponShellChanged;
                magazine.CooldownProgress -= OnDoubleLongPressWeaponCooldownProgress;
            }
        }

        {
            AbstractWeapon equippedTapWeapon = AbstractWeapon.GetInstance(MissionVariables.EquippedTapWeapon);
            if (equippedTapWeapon != null)
            {
                var magazine = equippedTapWeapon.Magazine;
                magazine.magazineProperties.bulletCountChanged -= OnTapWeaponShellChanged;
                magazine.CooldownProgress -= OnTapWeaponCooldownProgress;
            }
        }

        {
            AbstractWeapon equippedLongPressWeapon = AbstractWeapon.GetInstance(MissionVariables.EquippedLongPressWeapon);
            if (equippedLongPressWeapon != null)
            {
                var magazine = equippedLongPressWeapon.Magazine;
                magazine.magazineProperties.bulletCountChanged -= OnLongPressWeaponShellChanged;
                magazine.CooldownProgress -= OnLongPressWeaponCooldownProgress;
            }
        }

        {
            AbstractWeapon equippedDoubleFingerSlideWeapon = AbstractWeapon.GetInstance(MissionVariables.EquippedDoubleFingerSlideWeapon);
            if (equippedDoubleFingerSlideWeapon != null)
            {
                var magazine = equippedDoubleFingerSlideWeapon.Magazine;
                magazine.magazineProperties.bulletCountChanged -= OnDoubleSlideWeaponShellChanged;
                magazine.CooldownProgress -= OnDoubleSlideCooldownProgress;
            }
        }

        ScoreManager.Instance.DollarsHaveBeenEarnedEvent -= HandleScoreManagerDollarsHaveBeenEarnedEvent;
        ScoreManager.Instance.PointsHaveBeenEarnedEvent -= HandleScoreManagerPointsHaveBeenEarnedEvent;
        ScoreManager.Instance.MultiplierHasChangedEvent -= HandleScoreManagerMultiplierHasChangedEvent;
    }

    /// <summary>
    /// Disables the widgets of the entry chosen for the given slot. Slot types not listed leave the
    /// HUD unchanged.
    /// </summary>
    public void HideAWeaponHud(AbstractWeapon.EWeaponType eWeaponType)
    {
        switch(eWeaponType)
        { 
        case AbstractWeapon.EWeaponType.E_TAP:
            DisableAWeaponHud(_tapweaponStuff);
            break;
        case AbstractWeapon.EWeaponType.E_LONGPRESS:
            DisableAWeaponHud(_longpressweaponStuff);
            break;
        case AbstractWeapon.EWeaponType.E_DOUBLELONGPRESS:
            DisableAWeaponHud(_doublelongpressweaponStuff);
            break;
        case AbstractWeapon.EWeaponType.E_DOUBLEFINGERSLIDE:
            DisableAWeaponHud(_doubleslideweaponStuff);
            break;
        }            
    }

    /// <summary>
    /// Decides whether the player owns any of the five air supports. It returns true when there is
    /// no shop, so the gift popup in Start is not offered in that case.
    /// </summary>
    bool hasAtLeastOneAirSupport()
    {
        if (Valbezo.Shop.Instance == null)
        {
            Debug.Log("No shop, can't determine airsupport number");
            return true;
        }
        
        return ShopItemExistAndIsOwned(StaticGameData.airSupportAmmoRecovery)
            || ShopItemExistAndIsOwned(StaticGameData.airSupportAreaBombing)
            || ShopItemExistAndIsOwned(StaticGameData.airSupportFieldRepair)
            || ShopItemExistAndIsOwned(StaticGameData.airSupportSupplies)
            || ShopItemExistAndIsOwned(StaticGameData.airSupportIncendiaryBombing);
    }

    /// <summary>
    /// An item that the shop does not know counts as not owned.
    /// </summary>
    static bool ShopItemExistAndIsOwned(string shopItemName)
    {
        var shopItem = Valbezo.Shop.Instance.GetShopItem(shopItemName);
        return shopItem != null && shopItem.IsOwned;
    }

    /// <summary>
    /// Sets enabled to false on each widget component that the entry has, while the GameObjects
    /// stay active. The checks allow an entry to lack some of its widgets.
    /// </summary>
    void DisableAWeaponHud(WeaponHUD weaponHUD)
    {
        if (weaponHUD.AmmoCount) weaponHUD.AmmoCount.enabled = false;
        if (weaponHUD.WeaponActive) weaponHUD.WeaponActive.enabled = false;
        if (weaponHUD.WeaponInactive) weaponHUD.WeaponInactive.enabled = false;
        if (weaponHUD.WeaponLoadingBar) weaponHUD.WeaponLoadingBar.enabled = false;
        if (weaponHUD.WeaponLoadingBarBackground) weaponHUD.WeaponLoadingBarBackground.enabled = false;
    }

    // Use this for initialization
    void Start()
    {
        // Both pools create their labels under permanentPanel, activate an instance when it is
        // taken out, and deactivate it when it is stored or returned.
        scoreLabelsPool.Start(permanentPanel.gameObject,
                              new Pool.Instantiator(scoreLabelsPool.NGUIInstanciatorBasicFunction),
                              Pool.DeactivateBasicFunction,
                              Pool.ActivateBasicFunction,
                              Pool.DeactivateBasicFunction);

        coinLabelsPool.Start(permanentPanel.gameObject,
                              new Pool.Instantiator(coinLabelsPool.NGUIInstanciatorBasicFunction),
                              Pool.DeactivateBasicFunction,
                              Pool.ActivateBasicFunction,
                              Pool.DeactivateBasicFunction);

        {
            // Each slot follows the same pattern: subscribe the shell and cooldown handlers, pick
            // the entry for the equipped weapon, disable the other candidate, and hide the
            // inactive icon. With no weapon in the slot, both candidates are disabled.
            AbstractWeapon equippedTapWeapon = AbstractWeapon.GetInstance(MissionVariables.EquippedTapWeapon);
            if (equippedTapWeapon != null)
            {
                var magazine = equippedTapWeapon.Magazine;

                magazine.magazineProperties.bulletCountChanged += OnTapWeaponShellChanged;
                magazine.CooldownProgress += OnTapWeaponCooldownProgress;

                if (MissionVariables.EquippedTapWeapon == AbstractWeapon.EWeapon.E_SIMPLERIFLE)
                {
                    _tapweaponStuff = simpleRifleStuff;
                    DisableAWeaponHud(ShotgunStuff);
                }
                else if (MissionVariables.EquippedTapWeapon == AbstractWeapon.EWeapon.E_SHOTGUN)
                {
                    _tapweaponStuff = ShotgunStuff;
                    DisableAWeaponHud(simpleRifleStuff);
                }
                else 
                {
                    _tapweaponStuff = null;
                }

                // Hides the inactive icon, so the slot starts in its ready look until a
                // shell-count handler changes it.
                _tapweaponStuff.WeaponInactive.enabled = false;
            }
            else
            {
                DisableAWeaponHud(ShotgunStuff);
                DisableAWeaponHud(simpleRifleStuff);
            }
        }

        {
            AbstractWeapon equippedLongPressWeapon = AbstractWeapon.GetInstance(MissionVariables.EquippedLongPressWeapon);
            if (equippedLongPressWeapon)
            {
                var magazine = equippedLongPressWeapon.Magazine;
                magazine.magazineProperties.bulletCountChanged += OnLongPressWeaponShellChanged;
                magazine.CooldownProgress += OnLongPressWeaponCooldownProgress;

                if (MissionVariables.EquippedLongPressWeapon == AbstractWeapon.EWeapon.E_MORTAR)
                {
                    _longpressweaponStuff = mortarStuff;
                    DisableAWeaponHud(grenadeStuff);
                }
                else if (MissionVariables.EquippedLongPressWeapon == AbstractWeapon.EWeapon.E_GRENADE)
                {
                    _longpressweaponStuff = grenadeStuff;
                    DisableAWeaponHud(mortarStuff);
                }
                else
                {
                    _longpressweaponStuff = null;
                }

                _longpressweaponStuff.WeaponInactive.enabled = false;
            }
            else
            {
                DisableAWeaponHud(grenadeStuff);
                DisableAWeaponHud(mortarStuff);
            }
        }

        {
            AbstractWeapon equippedDoubleLongPressWeapon = AbstractWeapon.GetInstance(MissionVariables.EquippedDoubleLongPressWeapon);
            if (equippedDoubleLongPressWeapon != null)
            {
                var magazine = equippedDoubleLongPressWeapon.Magazine;

                magazine.magazineProperties.bulletCountChanged += OnDoubleLongPressWeaponShellChanged;
                // When the magazine's maximum changes, ResetMachineGunAdapter redraws the loading
                // bar against the new maximum.
                magazine.magazineProperties.maxBulletCountChanged += ResetMachineGunAdapter;
                magazine.CooldownProgress += OnDoubleLongPressWeaponCooldownProgress;

                if (MissionVariables.EquippedDoubleLongPressWeapon == AbstractWeapon.EWeapon.E_MACHINEGUN)
                {
                    _doublelongpressweaponStuff = machinegunStuff;
                    DisableAWeaponHud(flamethrowerStuff);
                }
                else if (MissionVariables.EquippedDoubleLongPressWeapon == AbstractWeapon.EWeapon.E_FLAMETHROWER)
                {
                    _doublelongpressweaponStuff = flamethrowerStuff;
                    DisableAWeaponHud(machinegunStuff);
                }
                else
                {
                    _doublelongpressweaponStuff = null;
                }

                _doublelongpressweaponStuff.WeaponInactive.enabled = false;
            }
            else
            {
                DisableAWeaponHud(flamethrowerStuff);
                DisableAWeaponHud(machinegunStuff);
            }
        }

        {
            AbstractWeapon equippedDoubleFingerSlideWeapon = AbstractWeapon.GetInstance(MissionVariables.EquippedDoubleFingerSlideWeapon);
            if (equippedDoubleFingerSlideWeapon)
            {
                var magazine = equippedDoubleFingerSlideWeapon.Magazine;
                magazine.magazineProperties.bulletCountChanged += OnDoubleSlideWeaponShellChanged;
                magazine.CooldownProgress += OnDoubleSlideCooldownProgress;

                if (MissionVariables.EquippedDoubleFingerSlideWeapon == AbstractWeapon.EWeapon.E_NAPALM)
                {
                    _doubleslideweaponStuff = napalmStuff;
                    DisableAWeaponHud(bombtrailStuff);
                }
                else if (MissionVariables.EquippedDoubleFingerSlideWeapon == AbstractWeapon.EWeapon.E_BOMBTRAIL)
                {
                    _doubleslideweaponStuff = bombtrailStuff;
                    DisableAWeaponHud(napalmStuff);
                }
                else
                {
                    _doubleslideweaponStuff = null;
                }

                _doubleslideweaponStuff.WeaponInactive.enabled = false;
            }
            else
            {
                DisableAWeaponHud(bombtrailStuff);
                DisableAWeaponHud(napalmStuff);
            }
        }

        if (BunkerInstance)
        {
            BunkerInstance.HitPointHasChanged += OnBunkerHitPointChanged;
        }

        // Shows the current totals, hides every multiplier badge, the cup and the new high score
        // banner, then subscribes to later changes. Without a ScoreManager, the score texts keep
        // whatever they held.
        if (ScoreManager.Instance != null)
        {
            scoreHud.scorePoint.text = ScoreManager.Instance.NbPoints.ToString();
            scoreHud.dollarAmount.text = ScoreManager.Instance.NbDollarsEarnedThisMission.ToString();
            scoreHud.multiplier2.gameObject.SetActive(false);
            scoreHud.multiplier3.gameObject.SetActive(false);
            scoreHud.multiplier4.gameObject.SetActive(false);
            scoreHud.multiplier5.gameObject.SetActive(false);
            scoreHud.multiplierCombo.gameObject.SetActive(false);
            scoreHud.cup.gameObject.SetActive(false);
            scoreHud.newHighScore.gameObject.SetActive(false);

            ScoreManager.Instance.DollarsHaveBeenEarnedEvent += HandleScoreManagerDollarsHaveBeenEarnedEvent;
            ScoreManager.Instance.PointsHaveBeenEarnedEvent += HandleScoreManagerPointsHaveBeenEarnedEvent;
            ScoreManager.Instance.MultiplierHasChangedEvent += HandleScoreManagerMultiplierHasChangedEvent;
        }

        rescueTeamButton.gameObject.SetActive(false);

        // The stored setting defaults to "Left". Any value other than "Right" lays the HUD out on
        // the left, because each check here and HUDLeft compares only with "Right".
        if(!UserSettings.Instance.GetStoredValue(EEnvDict.ENV_SETTINGS, "ScreenControl", out _screenControl))
        {
            _screenControl = "Left";
        }

        WaveManager.RescueTeamHasStartedEvent += HandleRescueTeamHasStartedEvent;
        WaveManager.MissionHasFinishedEvent += DisplayVictoryIfVictory;
        WaveManager.MissionHasReallyFinishedEvent += DisplayResultScreen;

        if(RefSpriteForHUDWidth)
        {
            CameraController cameraController = (CameraController)FindObjectOfType(typeof(CameraController));
            Camera camera = cameraController.GetComponent<Camera>();
            _root = (UIRoot)FindObjectOfType(typeof(UIRoot));
            int screenHeight = _root.activeHeight;
            float aspect = camera.aspect;
            // The HUD strip width in UI units is divided by the screen width in UI units, which is
            // the active height times the camera aspect. The result is a fraction of the viewport.
            _relativeHUDSize = (RefSpriteForHUDWidth.transform.localScale.x - SAFEMARGINPIXEL)/ (screenHeight * aspect);

            if(_screenControl == "Right")
            {
                // With controls on the right, the game camera draws on the left part, 1 - r wide.
                // Touch input is limited to the same left part of the screen in pixels.
                camera.rect = new Rect(0, 0, 1 - _relativeHUDSize, 1);
                InGameInputController.PlayableRect =    new Rect(        0,  0
                                                                , Screen.width * (1 - _relativeHUDSize)
                                                                , Screen.height);
                scoreHud.newHighScore.pivot = UIWidget.Pivot.Right;

                // Places the high score banner for a right-side HUD. Tweens with no delay slide in
                // from x = 240 to -20, and delayed tweens start and end at -20.
                foreach(var tween in scoreHud.newHighScore.GetComponents<TweenPosition>())
                {
                    if(tween.delay == 0)
                    {
                        tween.from.x = 240;
                    }
                    else
                    {
                        tween.from.x = -20;
                    }
                    tween.to.x = -20;
                }
            }
            else
            {
                // With controls on the left, the camera viewport starts at r. Touch input starts
                // at r × Screen.width, leaving the left strip to the HUD.
                camera.rect = new Rect(_relativeHUDSize, 0, 1, 1);
                InGameInputController.PlayableRect =  new Rect(   _relativeHUDSize * Screen.width // Left
                                                                , 0 // Bottom
                                                                , Screen.width * (1 - _relativeHUDSize) //Width
                                                                , Screen.height); //Height
            }
        }

        // The upgrade panel is created first because the weapon panel needs its UpgradeScreen. The
        // upgrade screen's back button then returns to the weapon panel.
        UIPanel newUpgradePanel = Instantiate(upgradePanel) as UIPanel;
        newUpgradePanel.transform.parent = refAnchorForPanels.transform;
        // Setting transform.parent keeps the world scale, so each new panel's localScale is reset
        // to one after reparenting.
        newUpgradePanel.transform.localScale = Vector3.one;
        NavigationManager.SetActiveState(newUpgradePanel.transform, false);

        {
            _weaponPanel = Instantiate(weaponPanel) as UIPanel;
            _weaponPanel.transform.parent = refAnchorForPanels.transform;
            _weaponPanel.transform.localScale = Vector3.one;
            UpgradeScreen upgradeScreen = newUpgradePanel.GetComponent<UpgradeScreen>();
            _weaponPanel.GetComponent<WeaponScreenEvents>().upgradePanel = upgradeScreen;
            NavigationManager.SetActiveState(_weaponPanel.transform, false);
            upgradeScreen.backButtonDestination = _weaponPanel;
        }

        {
            _airSupportMenuPanel = Instantiate(airSupportPanel) as UIPanel;
            _airSupportMenuPanel.transform.parent = refAnchorForPanels.transform;
            _airSupportMenuPanel.transform.localScale = Vector3.one;
            NavigationManager.SetActiveState(_airSupportMenuPanel.transform, false);
        }

        {
            // Deactivated before reparenting and renamed "BannerTop". Update compares the
            // remaining panel with this instance to detect that a menu has closed.
            _bannerTop = Instantiate(bannerTop) as UIPanel;
            NavigationManager.SetActiveState(_bannerTop.transform, false);

            _bannerTop.name = "BannerTop";

            _bannerTop.transform.parent = refAnchorForPanels.transform;
            _bannerTop.transform.localScale = Vector3.one;
			_bannerTop.transform.localPosition = Vector3.zero;
        }

        {
            _pausePanel = Instantiate(pausePanel) as UIPanel;
            _pausePanel.transform.parent = refAnchorForPanels.transform;
            _pausePanel.transform.localScale = Vector3.one;
            BriefScreenEvents briefScreenEvents = _pausePanel.GetComponent<BriefScreenEvents>();
            // Adds a UIButtonMessage to the surrender button of the pause panel. A click sends
            // "ConfirmExit" to this GameObject.
            briefScreenEvents.surrenderButton.AddComponent<UIButtonMessage>();
            briefScreenEvents.surrenderButton.GetComponent<UIButtonMessage>().target = gameObject;
            briefScreenEvents.surrenderButton.GetComponent<UIButtonMessage>().functionName = "ConfirmExit";
            NavigationManager.SetActiveState(_pausePanel.transform, false);
        }

        {
            _resultScreenPanel = Instantiate(resultScreenPanel) as UIPanel;
            // This position is set before reparenting. DisplayResultScreen sets z = -0.5 again
            // after it switches to the panel.
            _resultScreenPanel.transform.localPosition = new Vector3(0, 0, -0.5f);
            _resultScreenPanel.transform.parent = refAnchorForPanels.transform;
            _resultScreenPanel.transform.localScale = Vector3.one;
            NavigationManager.SetActiveState(_resultScreenPanel.transform, false);
        }

        // Offers the free air support popup only when the player owns none and the current map's
        // info marks it as giving one. The third parameter is the name of the item given.
        if(!hasAtLeastOneAirSupport() 
            && StaticGameData.mapInfoByMapName.ContainsKey(LoadingSceneManager.CurrentLevelName)
            && StaticGameData.mapInfoByMapName[LoadingSceneManager.CurrentLevelName].GivingAirSupportItem)
        {
            //We should give the kid an airSupport...

            string[] param = new string[]
            {
                "AirSupportGiftPopup_Title",
                "AirSupportGiftPopup_Desc",
                StaticGameData.mapInfoByMapName[LoadingSceneManager.CurrentLevelName].GivenAirSupportItem.ToString()
            };

            NotificationsManager.AskForPopup(freeAirSupportPopup, refPanelForBorderIcons.transform, param);
        }

        // This branch also reads RefSpriteForHUDWidth, so a right-side layout needs that sprite
        // assigned. The child panel moves left by the strip width plus the margin, and its z is
        // kept.
        if (_screenControl == "Right" && controlAnchor)
        {
            controlAnchor.side = UIAnchor.Side.Right;
            UIPanel panel =controlAnchor.GetComponentInChildren<UIPanel>();
            float z = panel.transform.localPosition.z;
            panel.transform.localPosition = new Vector3( -RefSpriteForHUDWidth.transform.localScale.x - SAFEMARGINPIXEL, 0, z);
        }

        // In tutorial missions the air support button is hidden for the whole mission.
        if(TutoManager.Instance != null && TutoManager.Instance.MissionIsATuto)
        {
            AirSupportButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Handles MissionHasFinishedEvent. On a victory it shows the victory panel and records that it
    /// did, so Update can show it again after PanelCommon has hidden it.
    /// </summary>
    void DisplayVictoryIfVictory(bool bVictory, WaveManager.MissionDescription missionDescription)
    {
        if ( bVictory && _victoryPanel != null)
        {
            _displayingVictoryPanel = true;
            _victoryPanel.SetActive(true);
        }
    }

    /// <summary>
    /// Has the signature of maxBulletCountChanged but ignores its arguments and rereads the
    /// magazine, so the bar always uses the magazine's current values.
    /// </summary>
    void ResetMachineGunAdapter(int currentNbShell, int maxNbShell)
    {
        ResetMachineGun();
    }

    /// <summary>
    /// Reads the current and maximum shells from the equipped double long press weapon and redraws
    /// that slot. The weapon must exist.
    /// </summary>
    void ResetMachineGun()
    {
        AbstractWeapon equippedDoubleLongPressWeapon = AbstractWeapon.GetInstance(MissionVariables.EquippedDoubleLongPressWeapon);
        var magazine = equippedDoubleLongPressWeapon.Magazine;
        OnDoubleLongPressWeaponShellChanged(magazine.magazineProperties.currentNbShells,
                                            magazine.magazineProperties.maxShells);
    }

    /// <summary>
    /// Takes a GameObject argument, ignores it, and redraws the tap weapon's ammo text from its
    /// magazine.
    /// </summary>
    void ResetSimpleRifleAdapter(GameObject go)
    {
        ResetSimpleRifle();
    }

    void ResetSimpleRifle()
    {
        AbstractWeapon equippedTapWeapon = AbstractWeapon.GetInstance(MissionVariables.EquippedTapWeapon);
        var magazine = equippedTapWeapon.Magazine;
        OnTapWeaponShellChanged(magazine.magazineProperties.currentNbShells,
                                magazine.magazineProperties.maxShells);
    }

    /// <summary>
    /// Shows the combo badge only for multipliers 2 to 5 and turns on just the matching badge. For
    /// example, 3 shows the combo and the x3 badge, while 1 or 6 hides all of them.
    /// </summary>
    void HandleScoreManagerMultiplierHasChangedEvent(int oldMultiplier, int newMultiplier)
    {
        if(2 <= newMultiplier && newMultiplier <= 5)
        {
            scoreHud.multiplierCombo.gameObject.SetActive(true);
        }
        else
        {
            scoreHud.multiplierCombo.gameObject.SetActive(false);
        }

        switch (newMultiplier)
        {
            case 2:
                scoreHud.multiplier2.gameObject.SetActive(true);
                scoreHud.multiplier3.gameObject.SetActive(false);
                scoreHud.multiplier4.gameObject.SetActive(false);
                scoreHud.multiplier5.gameObject.SetActive(false);
                break;

            case 3:
                scoreHud.multiplier2.gameObject.SetActive(false);
                scoreHud.multiplier3.gameObject.SetActive(true);
                scoreHud.multiplier4.gameObject.SetActive(false);
                scoreHud.multiplier5.gameObject.SetActive(false);
                break;

            case 4:
                scoreHud.multiplier2.gameObject.SetActive(false);
                scoreHud.multiplier3.gameObject.SetActive(false);
                scoreHud.multiplier4.gameObject.SetActive(true);
                scoreHud.multiplier5.gameObject.SetActive(false);
                break;

            case 5:
                scoreHud.multiplier2.gameObject.SetActive(false);
                scoreHud.multiplier3.gameObject.SetActive(false);
                scoreHud.multiplier4.gameObject.SetActive(false);
                scoreHud.multiplier5.gameObject.SetActive(true);
                break;

            default:
                scoreHud.multiplier2.gameObject.SetActive(false);
                scoreHud.multiplier3.gameObject.SetActive(false);
                scoreHud.multiplier4.gameObject.SetActive(false);
                scoreHud.multiplier5.gameObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// The score text is taken from the ScoreManager total, not from nbPoints. A pooled label then
    /// shows "+nbPoints", for example "+150", and flies toward the score.
    /// </summary>
    void HandleScoreManagerPointsHaveBeenEarnedEvent(int nbPoints, int currentMultipler, Hittable deadObject)
    {
        scoreHud.scorePoint.text = ScoreManager.Instance.NbPoints.ToString();
        GameObject go = scoreLabelsPool.GetInstance();
        if (go != null)
        {
            go.transform.localScale = new Vector3(60, 60, 1);
            TweenAlpha alpha = go.GetComponent<TweenAlpha>();
            if (alpha != null)
            {
                // Each tween is reset before it plays, because the label may come from the pool
                // with its tweens already finished.
                alpha.Reset();
                alpha.Play(true);
            }

            TweenScale scale = go.GetComponent<TweenScale>();
            if (scale != null)
            {
                scale.Reset();
                scale.Play(true);
            }


            TweenPosition position = go.GetComponent<TweenPosition>();
            if (position != null)
            {
                position.Reset();
                // Only the position tween returns the label to the pool, by calling
                // ScoreCountTweenFinished by name on this GameObject. A label without a
                // TweenPosition is not returned.
                position.callWhenFinished = "ScoreCountTweenFinished";
                position.eventReceiver = gameObject;
                Vector3 offset = scoreTweenStartPositionOffsets[_scoreTweenOffsetCounter++ % scoreTweenStartPositionOffsets.Count];
                // Example: score text at (100, 0, 0), scoreTweenOffset (0, -20, 0) and a list
                // entry (30, 0, 0) give a tween from (130, -20, 0) to (100, -20, 0).
                position.from = scoreHud.scorePoint.transform.localPosition + scoreTweenOffset + offset;
                position.to = scoreHud.scorePoint.transform.localPosition + scoreTweenOffset;
                position.Play(true);
            }

            go.GetComponent<UILabel>().text = "+" + nbPoints;

        }

    }

    /// <summary>
    /// Receives the finished tweener and hands its GameObject back to the score label pool.
    /// </summary>
    void ScoreCountTweenFinished(UITweener tweener)
    {
        scoreLabelsPool.DisposeInstance(tweener.gameObject);
    }

    /// <summary>
    /// Works like the points handler, using the dollar text, the coin pool and the dollar offsets.
    /// The crate that sent the event is not used.
    /// </summary>
    void HandleScoreManagerDollarsHaveBeenEarnedEvent(int nbDollars, Crate sender)
    {
        scoreHud.dollarAmount.text = ScoreManager.Instance.NbDollarsEarnedThisMission.ToString();
        GameObject go = coinLabelsPool.GetInstance();
        if (go != null)
        {
            go.transform.localScale = new Vector3(60, 60, 1);
            TweenAlpha alpha = go.GetComponent<TweenAlpha>();
            if (alpha != null)
            {
                alpha.Reset();
                alpha.Play(true);
            }

            TweenScale scale = go.GetComponent<TweenScale>();
            if (scale != null)
            {
                scale.Reset();
                scale.Play(true);
            }


            TweenPosition position = go.GetComponent<TweenPosition>();
            if (position != null)
            {
                position.Reset();
                // The coin labels return to their own pool through CoinCountTweenFinished.
                position.callWhenFinished = "CoinCountTweenFinished";
                position.eventReceiver = gameObject;
                Vector3 offset = dollarTweenStartPositionOffsets[_dollarTweenOffsetCounter++ % dollarTweenStartPositionOffsets.Count];
                position.from = scoreHud.dollarAmount.transform.localPosition + dollarTweenOffset + offset;
                position.to = scoreHud.dollarAmount.transform.localPosition + dollarTweenOffset;
                position.Play(true);
            }

            go.GetComponent<UILabel>().text = "+" + nbDollars;
        }
    }

    void CoinCountTweenFinished(UITweener tweener)
    {
        coinLabelsPool.DisposeInstance(tweener.gameObject);
    }

    void OnTapWeaponCooldownProgress(float percent)
    {
    }

    /// <summary>
    /// The simple rifle shows no count. Any other tap weapon shows "x" followed by the shells left,
    /// for example "x3".
    /// </summary>
    void OnTapWeaponShellChanged(int nb, int max)
    {
        if (MissionVariables.EquippedTapWeapon == AbstractWeapon.EWeapon.E_SIMPLERIFLE)
        {
            _tapweaponStuff.AmmoCount.text = string.Empty;
        }
        else
        {
            _tapweaponStuff.AmmoCount.text = "x" + nb;
        }
    }

    void OnLongPressWeaponShellChanged(int nb, int max)
    {
        // The count is shown as "x" followed by nb, whatever the maximum.
        _longpressweaponStuff.AmmoCount.text = "x" + nb;
    }

    void OnLongPressWeaponCooldownProgress(float ratio)
    {
    }

    /// <summary>
    /// The bar fill is nb / max; for example, 30 of 120 shells gives 0.25. At zero shells the icon
    /// changes to inactive, and any other count shows it as active.
    /// </summary>
    void OnDoubleLongPressWeaponShellChanged(int nb, int max)
    {
        _doublelongpressweaponStuff.WeaponLoadingBar.fillAmount = (float)nb / (float)max;

        if (nb == 0)
        {
            _doublelongpressweaponStuff.WeaponActive.enabled = false;
            _doublelongpressweaponStuff.WeaponInactive.enabled = true;
        }
        else
        {
            _doublelongpressweaponStuff.WeaponActive.enabled = true;
            _doublelongpressweaponStuff.WeaponInactive.enabled = false;
        }
    }

    void OnDoubleLongPressWeaponCooldownProgress(float ratio)
    {
    }

    /// <summary>
    /// Fills the bar with the shell ratio. Below full it shows the inactive icon. At full it leaves
    /// the icons unchanged, and the cooldown handler is the one that switches back to active.
    /// </summary>
    void OnDoubleSlideWeaponShellChanged(int nb, int max)
    {
        _doubleslideweaponStuff.WeaponLoadingBar.fillAmount = (float)nb / (float)max;

        if (_doubleslideweaponStuff.WeaponLoadingBar.fillAmount < 1f)
        {
            _doubleslideweaponStuff.WeaponActive.enabled = false;
            _doubleslideweaponStuff.WeaponInactive.enabled = true;
        }
    }

    /// <summary>
    /// The value is used directly as the fill amount, so it is expected to lie between 0 and 1. For
    /// example, 0.4 shows the inactive icon and 1 shows the active one.
    /// </summary>
    void OnDoubleSlideCooldownProgress(float percent)
    {
        _doubleslideweaponStuff.WeaponLoadingBar.fillAmount = percent;

        if (_doubleslideweaponStuff.WeaponLoadingBar.fillAmount < 1f)
        {
            _doubleslideweaponStuff.WeaponActive.enabled = false;
            _doubleslideweaponStuff.WeaponInactive.enabled = true;
        }
        else
        {
            _doubleslideweaponStuff.WeaponActive.enabled = true;
            _doubleslideweaponStuff.WeaponInactive.enabled = false;
        }
    }

    /// <summary>
    /// Set the first time the score passes the high score, and never cleared during this HUD's
    /// life. _highscoreTime marks when the banner's five-second display began.
    /// </summary>
    private bool _highscoreBeaten = false;
    private float _highscoreTime = 0;
    // Update is called once per frame
    void Update()
    {
        if (_airSupportFilledSprite != null && AirSupportManager.Instance != null)
        {
            _airSupportFilledSprite.fillAmount = AirSupportManager.Instance.WaitingRatio;
        }

        if (InGameScene.Paused == false && ScoreManager.Instance != null)
        {
            // Escape opens the pause menu unless a popup is showing.
            if (Input.GetKeyDown(KeyCode.Escape) && NotificationsManager.DisplayingPopup == false)
            {
                PauseButtonClick();
            }

            float missionTime = ScoreManager.Instance.MissionTime;
            // Example: a mission time of 125.7 s gives Floor(2.095) = 2 and Floor(125.7) % 60 = 5,
            // which displays as "02:05".
            scoreHud.missionTimer.text = string.Format("{0:00}:{1:00}", Mathf.Floor(missionTime / 60), Mathf.Floor(missionTime) % 60);

            int currentHighScore = ScoreManager.HighScore(LoadingSceneManager.CurrentLevelName, WaveManager.Instance.CurrentMissionType);

            // A stored high score of zero or less becomes int.MaxValue, so on a map with no high
            // score yet the cup never appears.
            if (currentHighScore <= 0)
            {
                currentHighScore = int.MaxValue;
            }

            int currentScore = ScoreManager.Instance.NbPoints;
            if (_highscoreBeaten == false && currentScore > currentHighScore)
            {
                scoreHud.cup.gameObject.SetActive(true);
                scoreHud.noCup.gameObject.SetActive(false);
                _highscoreBeaten = true;
                _highscoreTime = Time.time;
            }

            if (_highscoreBeaten)
            {
                // The new high score banner stays on for five seconds after the score is beaten,
                // then turns off.
                if ((_highscoreTime + 5) > Time.time)
                {
                    scoreHud.newHighScore.gameObject.SetActive(true);
                }
                else
                {
                    scoreHud.newHighScore.gameObject.SetActive(false);
                }
            }

            if (WaveManager.Instance.WaitingForRescueTeam)
            {
                // The fill counts down as the rescue timer runs; a timer ratio of 0.3 gives 0.7.
                rescueTeamButton.GetComponentInChildren<UIFilledSprite>().fillAmount = 1 - WaveManager.Instance.RescueTeamTimerRatio;
            }
        }

        // This check runs even while paused. GetComponentsInChildren skips inactive objects, so
        // when a menu closes and only the banner remains active, the banner is hidden, play
        // resumes, and the victory panel comes back if it was showing.
        if (_panelPause && refAnchorForPanels.GetComponentsInChildren<UIPanel>().Length == 1
            && refAnchorForPanels.GetComponentsInChildren<UIPanel>()[0] == _bannerTop)
        {
            NavigationManager.SetActiveState(_bannerTop.transform, false);
            InGameScene.Resume();
            _panelPause = false;

            if (_displayingVictoryPanel)
            {
                _victoryPanel.SetActive(true);
            }
        }


    }

    /// <summary>
    /// Converts hit points into the 0 to 1 ratio the setter expects; 750 of 1000 gives 0.75, which
    /// is drawn as (0.5, 0.75, 0).
    /// </summary>
    void OnBunkerHitPointChanged(Hittable obj)
    {
        bunkerLife = (float)obj.hitPointProperties.hitPoint / (float)obj.hitPointProperties.maxHitPoint;
    }

    /// <summary>
    /// Toggles the zoom of the TouchInputController found on the main camera controller's
    /// GameObject.
    /// </summary>
    public void onAskZoom()
    {
        GameObject camera = CameraController.Instance.gameObject;
        TouchInputController touchInput = camera.GetComponent<TouchInputController>();
        touchInput.ToggleZoom();
    }

    /// <summary>
    /// Shows the banner each time it is called. On the first call only, it also gives the banner
    /// the anchor to use for popups and points every banner anchor at the HUD camera.
    /// </summary>
    void AskTopBanner()
    {
        NavigationManager.SetActiveState(_bannerTop.transform, true);

        if (_bAskForBannerFirstTime)
        {
            _bAskForBannerFirstTime = false;
            _bannerTop.GetComponent<TopBannerScreenEvents>().refAnchorForPopup = refAnchorForPanels;
            foreach (UIAnchor anch in _bannerTop.GetComponentsInChildren<UIAnchor>())
            {
                anch.CameraRef = Camera_HUD;
            }
        }
    }

    public void PauseButtonClick()
    {
        // No pause is possible while the rescue team button is visible.
        if (rescueTeamButton.gameObject.activeInHierarchy)
        {
            return;
        }

        PanelCommon();
        NavigationManager.LaunchSwitchStatic(null, _pausePanel, ETransitionType.FromLeft);
    }

    /// <summary>
    /// Moves the camera to the bunker, but only before the mission finishes and while the game
    /// reports it is in game.
    /// </summary>
    public void BunkerLifeButtonClick()
    {
        if (!WaveManager.Instance.MissionIsFinished)
        {
            GameObject camera = CameraController.Instance.gameObject;
            TouchInputController touchInput = camera.GetComponent<TouchInputController>();
            if (ValbezoGame.IsInGame())
            {
                touchInput.GoTo(Bunker.Instance.transform.position);
            }
        }
    }

    /// <summary>
    /// Shared first step for every menu. It hides the victory panel, pauses the scene and shows the
    /// banner, and the caller then switches to its own panel. Update undoes the pause once that
    /// panel has closed.
    /// </summary>
    void PanelCommon()
    {
        _victoryPanel.SetActive(false);

        _panelPause = true;
        InGameScene.Pause();

        AskTopBanner();
    }

    public void AirSupportButtonClick()
    {
        // Does nothing after the mission ends, when there is no air support manager, or while an
        // air support is already launched or waiting.
        if (WaveManager.Instance.MissionIsFinished 
            || AirSupportManager.Instance == null 
            || AirSupportManager.Instance.LaunchedOrWaiting)
        {
            return;
        }

        PanelCommon();
        NavigationManager.LaunchSwitchStatic(null, _airSupportMenuPanel, ETransitionType.FromLeft);
    }

    /// <summary>
    /// Asks for the exit confirmation popup. The parameters are the title and description keys,
    /// this GameObject's name, and the method name "PrematuredMissionFinish".
    /// </summary>
    public void ConfirmExit()
    {
        string[] param = new string[]
        {
            "ExitConfirmPopup_Title",
            "ExitConfirmPopup_Desc",
            name,
            "PrematuredMissionFinish"
        };
        NotificationsManager.AskForPopup(PopupConfirmExit, refAnchorForPanels.transform, param);
    }

    public void ExitToMenu()
    {
        // Loads the scene named "MainMenu".
        LoadingSceneManager.StartLoadingLevel("MainMenu");
    }

    public void OnWeaponMenuButtonClick()
    {
        // Does nothing after the mission ends. During an active tutorial it also does nothing
        // until the rifle has been upgraded, because && binds tighter than ||.
        if (WaveManager.Instance.MissionIsFinished 
            || !TutoManager.TutoDeactivated && !TutoManager.HasUpgradedRifle)
        {
            return;
        }

        PanelCommon();
        NavigationManager.LaunchSwitchStatic(null, _weaponPanel, ETransitionType.FromLeft);
    }

    /// <summary>
    /// Hides the pause panel before surrendering the mission.
    /// </summary>
    void PrematuredMissionFinish()
    {
        NavigationManager.SetActiveState(_pausePanel.transform, false);
        WaveManager.Instance.SurrenderMission();
    }

    /// <summary>
    /// Shows the banner and the rescue button with a full gauge. From then on, Update drains the
    /// gauge and pausing is blocked.
    /// </summary>
    void HandleRescueTeamHasStartedEvent(bool bVictory, WaveManager.MissionDescription missionDescription)
    {
        AskTopBanner();
        rescueTeamButton.gameObject.SetActive(true);
        rescueTeamButton.GetComponentInChildren<UIFilledSprite>().fillAmount = 1;
    }

    /// <summary>
    /// Hides only the banner; this method does not change the rescue button.
    /// </summary>
    public void EndRescueTeam()
    {
        NavigationManager.SetActiveState(_bannerTop.transform, false);
    }

    /// <summary>
    /// Handles MissionHasReallyFinishedEvent. It pauses through PanelCommon, shows the result panel
    /// with no transition, and fills in every result field from the ScoreManager and the current
    /// map's info.
    /// </summary>
    void DisplayResultScreen(bool bVictory, WaveManager.MissionDescription missionDescription)
    {
        ScoreManager scoreInstance = ScoreManager.Instance;

        PanelCommon();
        NavigationManager.LaunchSwitchStatic(null, _resultScreenPanel, ETransitionType.None);
		_resultScreenPanel.transform.localPosition = new Vector3(0, 0, -0.5f);

        ResultScreenEvents resultScreenEvents = _resultScreenPanel.GetComponent<ResultScreenEvents>();

        resultScreenEvents.setWinState(bVictory);

        float missionTime = scoreInstance.MissionTime;
        // Uses the same minutes and seconds format as the in-game timer.
        resultScreenEvents.TimeCount = string.Format("{0:00}:{1:00}", Mathf.Floor(missionTime / 60), Mathf.Floor(missionTime) % 60);

        // In endless missions the bunker field compares seconds survived with soldierMedalAmount
        // minutes; a value of 5 makes the goal 300 seconds.
        if (missionDescription.victoryCondition == WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS)
        {
            resultScreenEvents.BunkerStatusCount = (int)scoreInstance.MissionTime;
            resultScreenEvents.BunkerStatusGoal = StaticGameData.mapInfoByMapName[LoadingSceneManager.CurrentLevelName].soldierMedalAmount * 60;
        }
        else
        {
            // Otherwise the field shows the percentage of hit points left; 640 of 800 gives 80.
            resultScreenEvents.BunkerStatusCount = (int)(100 * ((float)Bunker.Instance.hitPointProperties.hitPoint / (float)Bunker.Instance.hitPointProperties.maxHitPoint));
            float maxHP = Bunker.Instance.hitPointProperties.maxHitPoint;
            // The goal is the percentage left after losing soldierMedalAmount hit points; with
            // 1000 max and 200, that is floor(800 × 100 / 1000) = 80.
            resultScreenEvents.BunkerStatusGoal = Mathf.FloorToInt((maxHP - StaticGameData.mapInfoByMapName[LoadingSceneManager.CurrentLevelName].soldierMedalAmount) * 100 / (maxHP));
        }

        resultScreenEvents.EnemiesCount = scoreInstance.NbKilledThisMission;
        resultScreenEvents.ScoreCount = scoreInstance.NbPoints;
        resultScreenEvents.SetWarGoodyEarned(
            scoreInstance.HasEarnedWarGoodyInThisMission,
            scoreInstance.WonWarGoodyCollectionIndex,
            scoreInstance.WonWarGoodyIndex);
        resultScreenEvents.MoneyWon = scoreInstance.NbBonusDollarsEarnedThisMission;

        // The first loop marks the medals earned in this mission. The loop further down marks the
        // medals already earned at any time.
        foreach (ScoreManager.EMedal medal in Enum.GetValues(typeof(ScoreManager.EMedal)))
        {
            resultScreenEvents.JustWonMedal(medal, scoreInstance.IsMedalEarnedThisMission(medal));
        }

        resultScreenEvents.ShareButton.isEnabled = scoreInstance.HasBeenPromotedThisMission;

        // Tutorial missions get the easy difficulty label as well.
        if (missionDescription.missionType == WaveManager.EMission.E_MISSION_EASY || WaveManager.EMission.E_MISSION_TUTO == missionDescription.missionType)
        {
            resultScreenEvents.MissionDifficulty.KeyLoc = "BriefingMenu_Easy";
        }
        else
        {
            resultScreenEvents.MissionDifficulty.KeyLoc = "BriefingMenu_Hard";
        }

        resultScreenEvents.EnemiesGoal = StaticGameData.mapInfoByMapName[LoadingSceneManager.CurrentLevelName].serviceCrossAmount;
        resultScreenEvents.ScoreGoal = StaticGameData.mapInfoByMapName[LoadingSceneManager.CurrentLevelName].serviceStarAmount;
        resultScreenEvents.HighScoreCount = scoreInstance.HighScoreForThisMission;
        resultScreenEvents.isHighScore = scoreInstance.IsHighScore;

        foreach (ScoreManager.EMedal medal in Enum.GetValues(typeof(ScoreManager.EMedal)))
        {
            resultScreenEvents.SetAlreadyWonMedal(medal, scoreInstance.IsMedalEarned(medal));
        }

        resultScreenEvents.ActOnShareButton();

        // The title key uses nextMap when MissionVariables is present and initialised, and the
        // current level name otherwise, followed by "_Title".
        string missionNameForTitle = (MissionVariables.Instance != null && MissionVariables.Instance.Init ? MissionVariables.Instance.nextMap : LoadingSceneManager.CurrentLevelName);
        resultScreenEvents.MissionTitle.KeyLoc = missionNameForTitle+"_Title";

        // Each achievement is unlocked only when AchievementsLeaderboards exists. This one needs
        // an endless mission lasting at least achievement10minutetime minutes.
        if (missionDescription.victoryCondition == WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS
            && scoreInstance.MissionTime >= 60 * StaticGameData.achievement10minutetime
            && AchievementsLeaderboards.instance != null)
        {
            AchievementsLeaderboards.instance.UnlockAchievements(E_ACHIEVEMENTS.E_ACHIEVEMENT_10);
        }

        if (scoreInstance.NbDollarsEarnedThisMission >= StaticGameData.achievement06money
            && AchievementsLeaderboards.instance != null)
        {
            AchievementsLeaderboards.instance.UnlockAchievements(E_ACHIEVEMENTS.E_ACHIEVEMENT_06);
        }

        if (bVictory
            && LoadingSceneManager.CurrentLevelName.Equals(StaticGameData.achievement01map)
            && AchievementsLeaderboards.instance != null)
        {
            AchievementsLeaderboards.instance.UnlockAchievements(E_ACHIEVEMENTS.E_ACHIEVEMENT_01);
        }

        if (bVictory
            && LoadingSceneManager.CurrentLevelName.Equals(StaticGameData.achievement09map)
            && AchievementsLeaderboards.instance != null)
        {
            AchievementsLeaderboards.instance.UnlockAchievements(E_ACHIEVEMENTS.E_ACHIEVEMENT_09);
        }

        if (bVictory
            && missionDescription.missionType == WaveManager.EMission.E_MISSION_HARD
            && AchievementsLeaderboards.instance != null)
        {
            AchievementsLeaderboards.instance.UnlockAchievements(E_ACHIEVEMENTS.E_ACHIEVEMENT_07);
        }

        // Unlocked when the four slots hold this exact loadout, whether the mission was won or
        // lost.
        if (MissionVariables.EquippedTapWeapon == AbstractWeapon.EWeapon.E_SHOTGUN
            && MissionVariables.EquippedLongPressWeapon == AbstractWeapon.EWeapon.E_GRENADE
            && MissionVariables.EquippedDoubleLongPressWeapon == AbstractWeapon.EWeapon.E_FLAMETHROWER
            && MissionVariables.EquippedDoubleFingerSlideWeapon == AbstractWeapon.EWeapon.E_BOMBTRAIL
            && AchievementsLeaderboards.instance != null)
        {
            AchievementsLeaderboards.instance.UnlockAchievements(E_ACHIEVEMENTS.E_ACHIEVEMENT_05);
        }
    }

    /// <summary>
    /// The full screen in UI units, centred on the origin. With activeHeight 640 and aspect 1.5 it
    /// is (-480, -320, 960, 640).
    /// </summary>
    public Rect ScreenRect
    {
        get
        {
            return new Rect(-_root.activeHeight * Camera_HUD.aspect * 0.5f
                            , -_root.activeHeight * 0.5f
                            , _root.activeHeight * Camera_HUD.aspect
                            , _root.activeHeight);
        }
    }

    /// <summary>
    /// The HUD strip in the same centred UI units. With a screen 960 wide and r = 0.1667, the strip
    /// is 160 wide and starts at -480 on the left, or at 480 - 160 = 320 on the right.
    /// </summary>
    public Rect HUDRect
    {
        get
        {
            float screenWidth = _root.activeHeight * Camera_HUD.aspect;

            return new Rect(HUDLeft ? -screenWidth * 0.5f : screenWidth*0.5f - (_relativeHUDSize*screenWidth)
                            , - _root.activeHeight * 0.5f
                            , _relativeHUDSize * screenWidth
                            , _root.activeHeight);
        }
    }

    public bool HUDLeft
    {
        get { return _screenControl != "Right"; }
    }

    /// <summary>
    /// Loaded in Start from user settings; "Right" puts the HUD on the right and any other value
    /// puts it on the left.
    /// </summary>
    string _screenControl;

    /// <summary>
    /// Disables every active button under the permanent panel. GetComponentsInChildren skips
    /// inactive objects, so hidden buttons are not touched.
    /// </summary>
    public void OnPause()
    {
        foreach (UIButton button in permanentPanel.GetComponentsInChildren<UIButton>())
        {
            button.isEnabled = false;
        }
    }

    /// <summary>
    /// Re-enables every active button under the permanent panel, including any that was disabled
    /// for some other reason.
    /// </summary>
    public void OnResume()
    {
        foreach (UIButton button in permanentPanel.GetComponentsInChildren<UIButton>())
        {
            button.isEnabled = true;
        }
    }
}

/*
 * Second-mission tutorial, built as a callback chain. ExtraStart raises a fake brief and presses
 * the HUD pause button in code. After the late scene-ready event, it pauses the scene, adds a
 * downlight to the camera, damages the bunker down to a starting ratio, narrates the napalm and
 * waits for its double-slide shot before launching a wave. When no enemies remain, it calls a
 * tutorial air drop and counts crate landings up to four. It then tours the four crates one by one
 * (camera move, highlight, popup, narrative, wait for destruction), restores the camera, launches
 * another wave and ends with a popup and narrative. Completion is stored only in
 * ResultScreenAction.
 */
using UnityEngine;
using Valbezo;
using Valbezo.Game;

public class TutoSecondMission : TutoManager
{
    // Poppup Tuto
    [SerializeField]
    PopupTuto _popupTutoDoubleSlide;
    [SerializeField]
    PopupTuto _popupTutoCrateHealth;
    [SerializeField]
    PopupTuto _popupTutoCrateDollar;
    [SerializeField]
    PopupTuto _popupTutoCrateAmmo;
    [SerializeField]
    PopupTuto _popupTutoCrateGolden;
    [SerializeField]
    PopupTuto _popupTutoWarGoodies;

    /// <summary>
    /// Fraction of maximum hit points the bunker keeps at the start.
    /// </summary>
    [SerializeField]
    float _bunkerStartHitPointRatio = 0.9f;

    [SerializeField]
    NarrativeTextInfo _narrativeTextNewWeapon = new NarrativeTextInfo();
    [SerializeField]
    float _timeBeforeTutoDoubleSlide = 5.0f;

    [SerializeField]
    NarrativeTextInfo _narrativeTextTutoNapalm = new NarrativeTextInfo();
    [SerializeField]
    NarrativeTextInfo _narrativeTextWellDoneNapalm = new NarrativeTextInfo();
    [SerializeField]
    NarrativeTextInfo _narrativeTextAirSupport = new NarrativeTextInfo();

    [SerializeField]
    Vector3 _moveToRelativeToCrate = new Vector3(0, 5, 0);
    [SerializeField]
    float _crateHighlightedZoneSize = 20.0f;
    [SerializeField]
    NarrativeTextInfo _narrativeTextCrateHealth = new NarrativeTextInfo();
    [SerializeField]
    NarrativeTextInfo _narrativeTextCrateDollar = new NarrativeTextInfo();
    [SerializeField]
    NarrativeTextInfo _narrativeTextCrateAmmo = new NarrativeTextInfo();
    [SerializeField]
    NarrativeTextInfo _narrativeTextCrateGolden = new NarrativeTextInfo();
    [SerializeField]
    NarrativeTextInfo _narrativeTextLastEnnemies = new NarrativeTextInfo();

    /// <summary>
    /// Counts crateTutoHasHitTheGround events; the crate tour starts on the fourth.
    /// </summary>
    int _nbTutoCrates;
    /// <summary>
    /// Index of the crate currently presented, shared by every step of the crate tour.
    /// </summary>
    int _indexInTutoCrates;
    /// <summary>
    /// Only one pastille exists at a time: it is created when a crate's popup is shown and faded
    /// out when that crate dies.
    /// </summary>
    SceneDownlight.Pastille _thePastille;
    /// <summary>
    /// Stays empty until the fourth crate has landed.
    /// </summary>
    TutoCrate[] _tutoCrates = new TutoCrate[0];

    /// <summary>
    /// True from ExtraStart until the first narrative is shown.
    /// </summary>
    public bool DisplayFakeBrief { get; private set; }

    protected override void ExtraStart()
    {
        // These subscriptions are removed either by their own handlers or in OnStartExitScene.
        WaveManager.LateSceneIsReadyEvent += SceneIsReady;
        WaveManager.MissionHasReallyFinishedEvent += HideNarrative;
        InGameScene.StartExitInGameSceneEvent += OnStartExitScene;
        DisplayFakeBrief = true;
        HUDInGameBFFControl.Instance.PauseButtonClick();
    }

    void OnStartExitScene()
    {
        WaveManager.LateSceneIsReadyEvent -= SceneIsReady;
        WaveManager.MissionHasReallyFinishedEvent -= HideNarrative;
        InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;
    }

    void HideNarrative(bool bVictory, WaveManager.MissionDescription missionDescription)
    {
        // Clears the narrative once the mission has really finished, whatever the result.
        WaveManager.MissionHasReallyFinishedEvent -= HideNarrative;
        HideNarrativeText();
    }

    void SceneIsReady()
    {
        WaveManager.LateSceneIsReadyEvent -= SceneIsReady;
        // camera view changes, so we there is no show pause clicked at the  beginning of the mission
        InGameScene.Pause();
        CameraController.Instance.gameObject.camera.gameObject.AddComponent<SceneDownlight>();
        DamageProperties topDamage = new DamageProperties();
        int bunkerHP = Bunker.Instance.hitPointProperties.maxHitPoint;
        // Example: 250 max HP with ratio 0.9 gives 250 - RoundToInt(225) = 25. DamageMin and
        // DamageMax are equal, so the hit deals exactly that much.
        int damage = bunkerHP - Mathf.RoundToInt(_bunkerStartHitPointRatio * bunkerHP);
        topDamage.ammoType = AmmoType.E_BROKEN_BUILDING;
        topDamage.DamageMin = damage;
        topDamage.DamageMax = damage;
        Bunker.Instance.Hit(topDamage);
        // The scene was just paused, and Wait counts only unpaused time, so the narrative appears
        // 0.1 s after the player resumes.
        Wait(0.1f, DisplayNarrativeNewWeapon);
    }

    void DisplayNarrativeNewWeapon()
    {
        DisplayFakeBrief = false;
        DisplayNarrativeText(_narrativeTextNewWeapon, "_narrativeTextNewWeapon");
        Wait(_timeBeforeTutoDoubleSlide, DisplayPopupTutoDoubleSlide);
    }

    WeaponTrailDrop TheNapalm
    {
        get
        {
            return (WeaponTrailDrop)AbstractWeapon.GetInstance(AbstractWeapon.EWeapon.E_NAPALM);
        }
    }

    void DisplayPopupTutoDoubleSlide()
    {
        DisplayPopup(_popupTutoDoubleSlide, DisplayNarrativeDoubleSlide);
    }

    void DisplayNarrativeDoubleSlide()
    {
        DisplayNarrativeText(_narrativeTextTutoNapalm, "_narrativeTextTutoNapalm");
        // The first wave waits for the player's napalm double-slide shot.
        TheNapalm.doubleSlideShoot += DisplayWellDoneNapalm;
    }

    void DisplayWellDoneNapalm()
    {
        TheNapalm.doubleSlideShoot -= DisplayWellDoneNapalm;
        DisplayNarrativeText(_narrativeTextWellDoneNapalm, "_narrativeTextWellDoneNapalm");
        WaveManager.Instance.LaunchWave();
        // The handler unsubscribes itself, so air support is launched only once.
        WaveManager.Instance.notAnyoneLeft += DisplayNarrativeAirSupport;
    }

    void DisplayNarrativeAirSupport(Wave sender)
    {
        WaveManager.Instance.notAnyoneLeft -= DisplayNarrativeAirSupport;
        LaunchAirSupport();
    }

    void LaunchAirSupport()
    {
        DisplayNarrativeText(_narrativeTextAirSupport, "_narrativeTextAirSupport");
        AirSupportManager.Instance.LaunchAirSupport(AirSupportManager.EDropType.E_DROP_TYPE_CRATE_TUTO);
        // This event fires once per landed crate, and LaunchTutoCrates counts the landings.
        AirSupportManager.Instance.crateTutoHasHitTheGround += LaunchTutoCrates;
    }

    void LaunchTutoCrates()
    {
        ++_nbTutoCrates;

        if (_nbTutoCrates == 4)
        {
            // Removing the handler on the fourth landing means any later landings are ignored.
            AirSupportManager.Instance.crateTutoHasHitTheGround -= LaunchTutoCrates;

            // zoom cam
            TouchInputController tic = CameraController.Instance.GetComponent<TouchInputController>();
            // Camera input is disabled, zoom is toggled and clamping is turned off for the tour.
            // CrateTutoHandleNextCrate reverses all three after the last crate.
            tic.EnableCameraInputs(false);
            tic.ToggleZoom();
            CameraController.Instance.ClampInLimits = false;

            // disable crates shaking
            AirSupportManager.Instance.droppedTutoHealthCrate.GetComponent<Crate>().shouldShake = false;
            AirSupportManager.Instance.droppedTutoDollarCrate.GetComponent<Crate>().shouldShake = false;
            AirSupportManager.Instance.droppedTutoAmmoCrate.GetComponent<Crate>().shouldShake = false;
            AirSupportManager.Instance.droppedTutoGoldenCrate.GetComponent<Crate>().shouldShake = false;

            // The array order is the presentation order: health, dollar, ammo, golden.
            _tutoCrates = new TutoCrate[4];
            _tutoCrates[0] = new TutoCrate(AirSupportManager.Instance.droppedTutoHealthCrate, _popupTutoCrateHealth, _narrativeTextCrateHealth);
            _tutoCrates[1] = new TutoCrate(AirSupportManager.Instance.droppedTutoDollarCrate, _popupTutoCrateDollar, _narrativeTextCrateDollar);
            _tutoCrates[2] = new TutoCrate(AirSupportManager.Instance.droppedTutoAmmoCrate, _popupTutoCrateAmmo, _narrativeTextCrateAmmo);
            _tutoCrates[3] = new TutoCrate(AirSupportManager.Instance.droppedTutoGoldenCrate, _popupTutoCrateGolden, _narrativeTextCrateGolden);

            CameraController.Instance.GetComponent<SceneDownlight>().Enable = true;
            _indexInTutoCrates = 0;
            CrateMoveTo();
        }
    }

    void CrateMoveTo()
    {
        // Moves the camera over 0.5 s to the crate position plus the offset (by default 5 units
        // up), then calls the popup step on arrival.
        CameraController.Instance.MoveTo(_tutoCrates[_indexInTutoCrates].crate.transform.position + _moveToRelativeToCrate, 0.5f, CrateTutoDisplayPopup);
    }

    void CrateTutoDisplayPopup()
    {
        SceneDownlight sd = CameraController.Instance.GetComponent<SceneDownlight>();
        sd.AddHighlighted(_tutoCrates[_indexInTutoCrates].crate.GetComponent<Crate>().CrateObject);
        _thePastille = sd.AddPastille();
        Matrix4x4 twoDTransform = Matrix4x4.TRS(0.25f * Vector3.up, Quaternion.Euler(0, 0, 0), Vector3.one);
        Matrix4x4 crateWorldPosition = _tutoCrates[_indexInTutoCrates].crate.transform.localToWorldMatrix;
        // The matrix product is applied right to left: a unit pastille is scaled by the zone size
        // (20 by default), lifted 0.25 along the crate's local up axis, then placed in the world
        // by the crate's transform.
        _thePastille.transform = crateWorldPosition * twoDTransform * Matrix4x4.Scale(_crateHighlightedZoneSize * Vector3.one);
        // The crate becomes destructible only now; its death event drives the next step.
        _tutoCrates[_indexInTutoCrates].crate.GetComponent<Crate>().SetImmortal(false);
        // start crate shake
        _tutoCrates[_indexInTutoCrates].crate.GetComponent<Crate>().shouldShake = true;
        DisplayPopup(_tutoCrates[_indexInTutoCrates].popup, CrateTutoDisplayNarrative);
    }

    void CrateTutoDisplayNarrative()
    {
        DisplayNarrativeText(_tutoCrates[_indexInTutoCrates].narrative, "_narrativeTutoCrate" + _tutoCrates[_indexInTutoCrates].crate.name);
        // The death handler is attached only after the popup is dismissed.
        _tutoCrates[_indexInTutoCrates].crate.GetComponent<Hittable>().onHittableDiedEvent += CrateTutoTheCrateDied;
    }

    void CrateTutoTheCrateDied(Hittable obj)
    {
        obj.onHittableDiedEvent -= CrateTutoTheCrateDied;
        SceneDownlight sd = CameraController.Instance.GetComponent<SceneDownlight>();
        // Casts the Hittable to Crate.
        sd.RemoveHighlighted(((Crate)obj).CrateObject);
        sd.RemovePastilleWithFade(_thePastille);
        // One unpaused second passes between crates.
        Wait(1.0f, CrateTutoHandleNextCrate);
    }

    void CrateTutoHandleNextCrate()
    {
        ++_indexInTutoCrates;
        // After the fourth crate the index reaches 4 and the tour ends. The second ToggleZoom
        // undoes the one made at the start.
        if (_indexInTutoCrates >= _tutoCrates.Length)
        {
            TouchInputController tic = CameraController.Instance.GetComponent<TouchInputController>();
            tic.EnableCameraInputs(true);
            tic.ToggleZoom();
            CameraController.Instance.ClampInLimits = true;
            CameraController.Instance.GetComponent<SceneDownlight>().Enable = false;
            WaveManager.Instance.LaunchWave();
            // The short wait puts the war-goodies popup just after the wave launch.
            Wait(0.1f, DisplayPopupTutoWarGoodies);
        }
        else
        {
            CrateMoveTo();
        }
    }

    void DisplayPopupTutoWarGoodies()
    {
        DisplayPopup(_popupTutoWarGoodies, DisplayNarrativeLastEnnemies);
    }

    void DisplayNarrativeLastEnnemies()
    {
        DisplayNarrativeText(_narrativeTextLastEnnemies, "_narrativeTextLastEnnemies");
    }

    public override void ResultScreenAction()
    {
        // The inverse setter stores hasFinishTuto2 as true; Synchronize runs after it, and then
        // the main menu loads.
        TutoSecondMission.ShouldLaunchTutoMission2 = false;
        Analytics.instance.LogEvent("tutorialSecondMissionComplete", new System.Collections.Generic.Dictionary<string, string>() { });
        UserSettings.Instance.Synchronize();
        LoadingSceneManager.StartLoadingLevel("MainMenu");
    }

    /// <summary>
    /// Groups a crate object with its popup and narrative for one stop of the tour.
    /// </summary>
    class TutoCrate
    {
        public GameObject crate;
        public PopupTuto popup;
        public NarrativeTextInfo narrative;

        public TutoCrate(GameObject crate, PopupTuto popup, NarrativeTextInfo narrative)
        {
            this.crate = crate;
            this.popup = popup;
            this.narrative = narrative;
        }
    }
}

/*
 * Scripts the first mission as a chain of steps. Each step is started by a popup callback, a
 * timer, a WaveManager notAnyoneLeft event or a mortar long-press event. Each event handler
 * unsubscribes itself before it subscribes the next one, so every step runs once and in order. A
 * missed or canceled mortar shot goes back to the loading prompt until a shot hits. The
 * mission-finished events show and then hide the victory text. The result screen grants a napalm,
 * sets the loadout and loads the next map.
 */
using Valbezo.Game;
using System.Collections.Generic;
using UnityEngine;


public class TutoFirstMission : TutoManager {
    [SerializeField] private PopupTuto _popupTutoDefendBunker;
    [SerializeField] private PopupTuto _popupTutoCameraAndTap;
    [SerializeField] private PopupTuto _popupTutoLongPress;
    [SerializeField] private PopupTuto _popupTutoAirSupportIncoming;

    [SerializeField] private NarrativeTextInfo _narrativeTextDefendBunker = new NarrativeTextInfo();
    [SerializeField] private float _timeAfterTutoDefendBunker = 5f;
    [SerializeField] private NarrativeTextInfo _narrativeTextFindFirstEnemy = new NarrativeTextInfo();
    [SerializeField] private NarrativeTextInfo _narrativeTextMoreEnemiesRifle = new NarrativeTextInfo();
    [SerializeField] private NarrativeTextInfo _narrativeTextLoadLongPress = new NarrativeTextInfo();
    [SerializeField] private NarrativeTextInfo _narrativeTextLongPressLoaded = new NarrativeTextInfo();
    [SerializeField] private NarrativeTextInfo _narrativeTextLongPressHasHit = new NarrativeTextInfo();
    [SerializeField] private float _timeAfterLongPressHit = 5f;
    [SerializeField] private NarrativeTextInfo _narrativeTextMoreEnemiesMortar = new NarrativeTextInfo();
    [SerializeField] private NarrativeTextInfo _narrativeTextWellDoneMortar = new NarrativeTextInfo();
    [SerializeField] private float _timeBeforeAirSupport = 3f;
    [SerializeField] private NarrativeTextInfo _narrativeTextAirSupport = new NarrativeTextInfo();
    [SerializeField] private NarrativeTextInfo _narrativeTextLastEnemies = new NarrativeTextInfo();
    [SerializeField] private NarrativeTextInfo _narrativeTextVictory = new NarrativeTextInfo();

    /// <summary>
    /// Set only when the last-enemies step is reached; HandleMissionHasFinished uses it to tell a
    /// scripted victory from an early one.
    /// </summary>
    private bool shouldProcessVictory;
    protected override void ExtraStart() {
        WaveManager.SceneIsReadyEvent += SceneIsReady;
        WaveManager.MissionHasFinishedEvent += HandleMissionHasFinished;
        WaveManager.MissionHasReallyFinishedEvent += HideNarrativeVictory;
    }

    private void SceneIsReady() {
        WaveManager.SceneIsReadyEvent -= SceneIsReady;
        Wait(0.1f, DisplayPopupDefendBunker);
    }

    private void DisplayPopupDefendBunker() {
        DisplayPopup(_popupTutoDefendBunker, DisplayNarrativeDefendBunker);
    }

    private void DisplayNarrativeDefendBunker() {
        DisplayNarrativeText(_narrativeTextDefendBunker, "_narrativeTextDefendBunker");
        Wait(_timeAfterTutoDefendBunker, LaunchFirstWave);
    }

    private void LaunchFirstWave() {
        WaveManager.Instance.LaunchWave();
        Wait(0.1f, DisplayPopupTutoCameraAndTap);
    }

    private void DisplayPopupTutoCameraAndTap()
    {
        DisplayPopup(_popupTutoCameraAndTap, DisplayNarrativeFindFirstEnemy);
    }

    private void DisplayNarrativeFindFirstEnemy() {
        DisplayNarrativeText(_narrativeTextFindFirstEnemy, "_narrativeTextFindFirstEnemy");
        // Fires once the launched wave has no one left, which moves the tutorial on to the mortar
        // steps.
        WaveManager.Instance.notAnyoneLeft += DisplayNarrativeMoreEnemiesRifle;
    }

    private void DisplayNarrativeMoreEnemiesRifle(Wave sender) {
        WaveManager.Instance.notAnyoneLeft -= DisplayNarrativeMoreEnemiesRifle;
        DisplayNarrativeText(_narrativeTextMoreEnemiesRifle, "_narrativeTextMoreEnemiesRifle");
        WaveManager.Instance.notAnyoneLeft += DisplayPopupTutoLongPress;
    }

    /// <summary>
    /// Looks up the mortar instance again on every access and casts it, so subscribing and
    /// unsubscribing go through the same lookup.
    /// </summary>
    private WeaponParabolicExplosive TheMortar { get { return (WeaponParabolicExplosive)AbstractWeapon.GetInstance(AbstractWeapon.EWeapon.E_MORTAR); } }

    private void DisplayPopupTutoLongPress(Wave sender) {
        WaveManager.Instance.notAnyoneLeft -= DisplayPopupTutoLongPress;
        DisplayPopup(_popupTutoLongPress, DisplayNarrativeLoadLongPress);
    }

    private void DisplayNarrativeLoadLongPress() {
        DisplayNarrativeText(_narrativeTextLoadLongPress, "_narrativeTextLoadLongPress");
        TheMortar.longPressLoaded += DisplayNarrativeLongPressLoaded;
    }

    private void DisplayNarrativeLongPressLoaded() {
        TheMortar.longPressLoaded -= DisplayNarrativeLongPressLoaded;
        DisplayNarrativeText(_narrativeTextLongPressLoaded, "_narrativeTextLongPressLoaded");
        TheMortar.longPressShoot += LongPressShoot;
        TheMortar.longPressCanceled += LongPressCanceled;
    }

    /// <summary>
    /// A successful shot waits for its hit; a failed shot shows the loading text again and listens
    /// for the next full load.
    /// </summary>
    private void LongPressShoot(bool successfullShot) {
        TheMortar.longPressShoot -= LongPressShoot;
        TheMortar.longPressCanceled -= LongPressCanceled;
        if (successfullShot) {
            TheMortar.longPressHit += DisplayNarrativeLongPressHasHit;
        } else {
            DisplayNarrativeText(_narrativeTextLoadLongPress, "_narrativeTextLoadLongPress");
            TheMortar.longPressLoaded += DisplayNarrativeLongPressLoaded;
        }
    }

    private void LongPressCanceled() {
        TheMortar.longPressShoot -= LongPressShoot;
        TheMortar.longPressCanceled -= LongPressCanceled;
        DisplayNarrativeText(_narrativeTextLoadLongPress, "_narrativeTextLoadLongPress");
        TheMortar.longPressLoaded += DisplayNarrativeLongPressLoaded;
    }

    private void DisplayNarrativeLongPressHasHit() {
        TheMortar.longPressHit -= DisplayNarrativeLongPressHasHit;
        DisplayNarrativeText(_narrativeTextLongPressHasHit, "_narrativeTextLongPressHasHit");
        Wait(_timeAfterLongPressHit, DisplayNarrativeMoreEnemiesMortar);
    }

    private void DisplayNarrativeMoreEnemiesMortar() {
        // The second wave starts at the same time as its narrative text.
        WaveManager.Instance.LaunchWave();
        DisplayNarrativeText(_narrativeTextMoreEnemiesMortar, "_narrativeTextMoreEnemiesMortar");
        WaveManager.Instance.notAnyoneLeft += DisplayNarrativeWellDoneMortar;
    }

    private void DisplayNarrativeWellDoneMortar(Wave sender) {
        WaveManager.Instance.notAnyoneLeft -= DisplayNarrativeWellDoneMortar;
        DisplayNarrativeText(_narrativeTextWellDoneMortar, "_narrativeTextWellDoneMortar");
        Wait(_timeBeforeAirSupport, DisplayPopupTutoAirSupportIncoming);
        // The air-support popup is timed while this subscription waits for the wave to be cleared,
        // so the two branches run side by side.
        WaveManager.Instance.notAnyoneLeft += DisplayNarrativeLastEnemies;
    }

    private void DisplayPopupTutoAirSupportIncoming()
    {
        DisplayPopup(_popupTutoAirSupportIncoming, DisplayNarrativeAirSupport);
    }

    private void DisplayNarrativeAirSupport() {
        DisplayNarrativeText(_narrativeTextAirSupport, "_narrativeTextAirSupport");
        // The napalm drop starts 1 second after its narrative text appears.
        Wait(1f, delegate
        {
            AirSupportManager.Instance.LaunchAirSupport(AirSupportManager.EDropType.E_DROP_TYPE_BOMBS_NAPALM);
        });
    }

    private void DisplayNarrativeLastEnemies(Wave sender) {
        WaveManager.Instance.notAnyoneLeft -= DisplayNarrativeLastEnemies;
        // The air-support popup and drop are both scheduled through Wait, and StopWaiting is
        // called here before the last-enemies text.
        StopWaiting();
        DisplayNarrativeText(_narrativeTextLastEnemies, "_narrativeTextLastEnemies");

        shouldProcessVictory = true;
    }

    private void HandleMissionHasFinished(bool bVictory, WaveManager.MissionDescription missionDescription)
    {
        WaveManager.MissionHasFinishedEvent -= HandleMissionHasFinished;
        // A victory before the last-enemies step logs an error but still shows the victory text; a
        // loss only logs.
        if (shouldProcessVictory && bVictory)
        {
            DisplayNarrativeVictory();
        }
        else if (bVictory)
        {
            Debug.LogError("[TutoFirstMission] Should not be here");
            DisplayNarrativeVictory();
        }
        else
        {
            Debug.Log("[TutoFirstMission] The player has lost the tuto! NOOB!  NOOB! NOOB! NOOB! NOOB! NOOB! NOOB! NOOB! CASU! CASU! CASU! CASU! CASU! CASU! CASU!");
        }
    }

    private void DisplayNarrativeVictory()
    {
        DisplayNarrativeText(_narrativeTextVictory, "_narrativeTextVictory");
    }

    private void HideNarrativeVictory(bool bVictory, WaveManager.MissionDescription missionDescription)
    {
        WaveManager.MissionHasReallyFinishedEvent -= HideNarrativeVictory;
        HideNarrativeText();
    }

    /// <summary>
    /// Grants one napalm item, equips rifle, mortar and napalm with no double-long-press weapon,
    /// and loads Map_02a with the tutorial mission selected as next.
    /// </summary>
    public override void ResultScreenAction() {
        ShouldLaunchTutoMission1 = false;
        Valbezo.Analytics.instance.LogEvent("tutorialFirstMissionComplete", new Dictionary<string, string>());
        UserSettings.Instance.Synchronize();
        Valbezo.Shop.Instance.GetShopItem(AbstractWeapon.weaponInfoByWeaponType[(int)AbstractWeapon.EWeapon.E_NAPALM].name).SetOwnedCount(1);
        MissionVariables.EquippedTapWeapon = AbstractWeapon.EWeapon.E_SIMPLERIFLE;
        MissionVariables.EquippedLongPressWeapon = AbstractWeapon.EWeapon.E_MORTAR;
        MissionVariables.EquippedDoubleFingerSlideWeapon = AbstractWeapon.EWeapon.E_NAPALM;
        MissionVariables.EquippedDoubleLongPressWeapon = AbstractWeapon.EWeapon.E_NONE;
        MissionVariables.Instance.nextMission = WaveManager.EMission.E_MISSION_TUTO;
        MissionVariables.Instance.nextMap = "Map_02a";
        LoadingSceneManager.StartLoadingLevel("Map_02a");
    }
}

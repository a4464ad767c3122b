/*
 * Third-mission tutorial. On scene ready it shows an air-support popup and narrative; when a crate
 * lands, it narrates picking up crates and launches the wave. Independently, it watches spawns for
 * the first tank or red tank. When one appears, it makes the tank immune, waits, moves the camera
 * to it and highlights it with a pastille that is updated every frame. It then restores damage and
 * camera input, shows the tank popup and narrative, and later turns the highlight off. If the tank
 * spawns while the air-support step is pending, the crate-landing listener is removed so that
 * narrative is skipped.
 */
using UnityEngine;
using Valbezo;
using Valbezo.Game;

public class TutoThirdMission : TutoManager
{
    // Poppup Tuto
    [SerializeField]
    PopupTuto _popupTutoAirSupport;
    [SerializeField]
    PopupTuto _popupTutoTank;

    [SerializeField]
    NarrativeTextInfo _narrativeTextAirSupport = new NarrativeTextInfo();
    [SerializeField]
    NarrativeTextInfo _narrativeTextPickTheCrates = new NarrativeTextInfo();
    [SerializeField]
    Vector3 _moveToRelativeToTank = new Vector3(0, 5, 0);
    [SerializeField]
    float _timeToWaitBeforeMoveToTank = 2.0f;
    [SerializeField]
    NarrativeTextInfo _narrativeTextTank = new NarrativeTextInfo();
    [SerializeField]
    float _timeToWaitBeforePopupTank = 2.0f;
    [SerializeField]
    NarrativeTextInfo _narrativeTextShootTank = new NarrativeTextInfo();
    [SerializeField]
    float _tankHighlightedZoneSize = 20.0f;
    [SerializeField]
    float _timeToWaitBeforeRemoveHigLight = 2.0f;

    // misc
    bool _waitingAirSupport = false;
    bool _tankIsHighlighted = false;
    Character _theTank;
    SceneDownlight.Pastille _thePastilleUnderTheTank = null;

    public override bool MissionIsATuto
    {
        get
        {
            return false;
        }
    }

    public override void ResultScreenAction()
    {
        // The completion flag is written only here, before Synchronize.
        UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTuto3", true);
        Analytics.instance.LogEvent("tutorialThirdMissionComplete", new System.Collections.Generic.Dictionary<string, string>() { });
        UserSettings.Instance.Synchronize();
        LoadingSceneManager.StartLoadingLevel("MainMenu");
    }

    protected override void ExtraUpdate()
    {
        // The tank moves, so its pastille is repositioned every frame while it is highlighted.
        if (_tankIsHighlighted)
        {
            UpdatePastille();
        }
    }

    protected override void ExtraStart()
    {
        WaveManager.SceneIsReadyEvent += SceneIsReady;
        SpawnPoint.characterIsSpawned += TankHasSpawn;
        InGameScene.StartExitInGameSceneEvent += OnStartExitScene;
        // The downlight stays off until TankMoveTo enables it.
        CameraController.Instance.gameObject.AddComponent<SceneDownlight>();
    }

    void OnStartExitScene()
    {
        WaveManager.SceneIsReadyEvent -= SceneIsReady;
        SpawnPoint.characterIsSpawned -= TankHasSpawn;
        InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;
    }

    void SceneIsReady()
    {
        WaveManager.SceneIsReadyEvent -= SceneIsReady;
        // The popup comes after a short wait rather than inside the event, and only once the scene
        // is unpaused.
        Wait(0.01f, DisplayPopupAirSupport);
        
    }

    void DisplayPopupAirSupport()
    {
        DisplayPopup(_popupTutoAirSupport, DisplayNarrativeAirSupport);
        // Stays true until a crate lands or the tank spawns.
        _waitingAirSupport = true;
    }

    void DisplayNarrativeAirSupport()
    {
        DisplayNarrativeText(_narrativeTextAirSupport, "_narrativeTextAirSupport");
        AirSupportManager.Instance.crateHasHitTheGround += DisplayNarrativePickTheCrates;
    }

    void DisplayNarrativePickTheCrates()
    {
        _waitingAirSupport = false;
        AirSupportManager.Instance.crateHasHitTheGround -= DisplayNarrativePickTheCrates;
        DisplayNarrativeText(_narrativeTextPickTheCrates, "_narrativeTextPickTheCrates");
        WaveManager.Instance.LaunchWave();
    }

    void TankHasSpawn(SpawnPoint sp, Character ch)
    {
        // characterIsSpawned fires for every spawn. Other character types are ignored and the
        // listener stays attached.
        if (ch.characterType == Character.ECharacterType.E_CHAR_TYPE_TANK ||
            ch.characterType == Character.ECharacterType.E_CHAR_TYPE_RED_TANK)
        {
            // because we only need to know the tank's spawn
            SpawnPoint.characterIsSpawned -= TankHasSpawn;

            // do not tuto display air supply narrative and clean listener
            if (_waitingAirSupport)
            {
                AirSupportManager.Instance.crateHasHitTheGround -= DisplayNarrativePickTheCrates;
            }

            // The tank cannot be damaged until DisplayTankPopup.
            ch.takesDamage = false;
            _theTank = ch;
            Wait(_timeToWaitBeforeMoveToTank, TankMoveTo);
        }
    }

    void TankMoveTo()
    {
        CameraController.Instance.GetComponent<TouchInputController>().EnableCameraInputs(false);
        CameraController.Instance.GetComponent<SceneDownlight>().Enable = true;
        // The camera moves to the tank plus the offset (by default 5 units up) over 0.5 s, then
        // WaitForTankPopup runs.
        CameraController.Instance.MoveTo(_theTank.transform.position + _moveToRelativeToTank, 0.5f, WaitForTankPopup);
    }

    void WaitForTankPopup()
    {
        DisplayNarrativeText(_narrativeTextTank, "_narrativeTextTank");
        _tankIsHighlighted = true;
        SceneDownlight sd = CameraController.Instance.GetComponent<SceneDownlight>();
        sd.AddHighlighted(_theTank.Child);
        _thePastilleUnderTheTank = sd.AddPastille();
        // Placed at once so the pastille is correct before the first ExtraUpdate.
        UpdatePastille();
        Wait(_timeToWaitBeforePopupTank, DisplayTankPopup);
    }

    void DisplayTankPopup()
    {
        // Damage and camera input are restored before the popup is shown.
        _theTank.takesDamage = true;
        TouchInputController tic = CameraController.Instance.GetComponent<TouchInputController>();
        tic.EnableCameraInputs(true);
        DisplayPopup(_popupTutoTank, DisplayNarrativeTank);
    }

    void DisplayNarrativeTank()
    {
        DisplayNarrativeText(_narrativeTextShootTank, "_narrativeTextShootTank");
        Wait(_timeToWaitBeforeRemoveHigLight, RemoveHighLight);
    }

    void UpdatePastille()
    {
        // The tank's local-to-world matrix times a uniform scale; with the default size of 20, a
        // unit pastille becomes 20 units wide around the tank.
        _thePastilleUnderTheTank.transform = _theTank.transform.localToWorldMatrix * Matrix4x4.Scale(_tankHighlightedZoneSize * Vector3.one);
    }

    void RemoveHighLight()
    {
        CameraController.Instance.GetComponent<SceneDownlight>().Enable = false;
        // The pastille keeps following the tank for one more unpaused second after the downlight
        // is disabled.
        Wait(1, () => _tankIsHighlighted = false);
    }
}

/*
 * Shows one popup a set delay after the scene is ready, then starts the first wave or the next
 * tutorial. A static flag reports true from the start of this tutorial until the scene begins to
 * exit.
 */
using UnityEngine;

public class TutoDedeLaBraise : TutoManager {
    [SerializeField] private AbstractValbezoPopup _popupTutoDedeLaBraise;
    [SerializeField] private float _timeBeforePopupTutoDedeLaBraise = 5f;

    private static bool _dedeLaBraise = false;
    public override bool MissionIsNotLoosable { get { return false; } }
    public override bool MissionIsATuto { get { return false; } }
    public static bool DedeLaBraise { get { return _dedeLaBraise; } }

    protected override void ExtraStart()
    {
        _dedeLaBraise = true;
        InGameScene.StartExitInGameSceneEvent += OnStartExitScene;
        // If the scene is already ready, the event that signals readiness may not come again, so
        // the delay starts right away.
        if (WaveManager.Instance != null && WaveManager.Instance.SceneIsReady) {
            Wait(_timeBeforePopupTutoDedeLaBraise, DisplayDedeLaBraisePopup);
        } else {
            WaveManager.SceneIsReadyEvent += SceneIsReady;
        }
    }

    private void SceneIsReady() {
        WaveManager.SceneIsReadyEvent -= SceneIsReady;
        Wait(_timeBeforePopupTutoDedeLaBraise, DisplayDedeLaBraisePopup);
    }
    
    private void DisplayDedeLaBraisePopup()
    {
        DisplayPopup(_popupTutoDedeLaBraise, LaunchFirstWave);
    }

    private void LaunchFirstWave()
    {
        TutoInstantiator.Instance.LaunchWaveOrNextTuto(true);
    }

    private void OnStartExitScene()
    {
        InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;
        // Clears the static flag so it does not stay true after this scene.
        _dedeLaBraise = false;
    }
}

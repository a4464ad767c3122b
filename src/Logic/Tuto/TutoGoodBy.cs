/*
 * Shows a farewell narrative text and, right away, stores its completion flag and launches a wave.
 * The text is scheduled 0.1 seconds later, so the wave starts before the text appears. It starts
 * at once if the scene is already ready, and otherwise waits for the ready event.
 */
using UnityEngine;


public class TutoGoodBy : TutoManager {
    [SerializeField] private NarrativeTextInfo _narrativeTextGoodBy = new NarrativeTextInfo();

    public override bool MissionIsNotLoosable { get { return false; } }
    public override bool MissionIsATuto { get { return false; } }

    protected override void ExtraStart() {
        if (WaveManager.Instance != null && WaveManager.Instance.SceneIsReady) {
            Wait(0.1f, delegate {
                DisplayNarrativeText(_narrativeTextGoodBy, "_narrativeTextGoodBy");
            });
            FinishTuto();
        } else {
            // The ready event unsubscribes itself on its first call, so the farewell runs once.
            WaveManager.SceneIsReadyEvent += SceneIsReady;
        }

    }

    private void SceneIsReady() {
        WaveManager.SceneIsReadyEvent -= SceneIsReady;
        Wait(0.1f, delegate {
            DisplayNarrativeText(_narrativeTextGoodBy, "_narrativeTextGoodBy");
        });
        FinishTuto();
    }

    private void FinishTuto() {
        // The completion flag is stored before the wave launch, but it is not synchronized here.
        Valbezo.Game.UserSettings.Instance.SetStoredValue(Valbezo.Game.EEnvDict.ENV_GLOBAL, "hasFinishTutoGoodBy", true);
        WaveManager.Instance.LaunchWave();
    }
}

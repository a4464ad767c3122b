/*
 * Runs a timed machine-gun tutorial as a chain of callbacks. Once the wave manager reports the
 * scene ready, it waits a configured delay and shows a popup. When the popup is dismissed, it
 * shows a narrative and listens for the weapon's double long-press shot, then for that gesture's
 * end. Each handler unsubscribes itself before subscribing the next one, so every step runs once.
 * After the last narrative it waits again, then stores a completion flag, logs an analytics event,
 * synchronizes the settings and hands control to the tutorial instantiator.
 */
using UnityEngine;
using Valbezo;
using Valbezo.Game;

public class TutoMachineGun : TutoManager
{
    [SerializeField]
    PopupTuto _popupTutoMachineGun;
    [SerializeField]
    float _timeBeforePopupTutoMachineGun = 5.0f;
    [SerializeField]
    NarrativeTextInfo _narrativeTextMachineGun = new NarrativeTextInfo();
    [SerializeField]
    NarrativeTextInfo _narrativeTextDragMachineGun = new NarrativeTextInfo();
    [SerializeField]
    NarrativeTextInfo _narrativeTextMachineGunStopped = new NarrativeTextInfo();
    [SerializeField]
    float _timeBeforeFirstWaveOrGoodBy = 5.0f;

    /// <summary>
    /// Overrides the base default of true, so this mission can be lost.
    /// </summary>
    public override bool MissionIsNotLoosable
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Overrides the base default of true.
    /// </summary>
    public override bool MissionIsATuto
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Covers both orders of startup: if the scene is already ready when Start runs, the timer
    /// starts at once; otherwise it starts from the readiness event.
    /// </summary>
    protected override void ExtraStart()
    {
        if (WaveManager.Instance != null && WaveManager.Instance.SceneIsReady)
        {
            Wait(_timeBeforePopupTutoMachineGun, DisplayMachineGunPopup);
        }
        else
        {
            WaveManager.SceneIsReadyEvent += SceneIsReady;
        }
    }

    void SceneIsReady()
    {
        // Unsubscribing first means the timer is started only once, even if the event fires again.
        WaveManager.SceneIsReadyEvent -= SceneIsReady;
        Wait(_timeBeforePopupTutoMachineGun, DisplayMachineGunPopup);
    }

    WeaponSlideZone TheMachineGun
    {
        get
        {
            // The weapon is looked up on every access instead of being cached. The explicit cast
            // throws InvalidCastException if the instance is of another type.
            return (WeaponSlideZone)AbstractWeapon.GetInstance(AbstractWeapon.EWeapon.E_MACHINEGUN);
        }
    }

    void DisplayMachineGunPopup()
    {
        DisplayPopup(_popupTutoMachineGun, DisplayNarrativeMachineGun);
    }

    void DisplayNarrativeMachineGun()
    {
        DisplayNarrativeText(_narrativeTextMachineGun, "_narrativeTextMachineGun");
        // The next step waits for the player to perform the double long-press shot; nothing
        // advances on a timer here.
        TheMachineGun.doubleLongPressShoot += DisplayNarrativeDragMachineGun;
    }

    void DisplayNarrativeDragMachineGun()
    {
        TheMachineGun.doubleLongPressShoot -= DisplayNarrativeDragMachineGun;
        DisplayNarrativeText(_narrativeTextDragMachineGun, "_narrativeTextDragMachineGun");
        TheMachineGun.doubleLongPressEnded += DisplayNarrativeMachineGunStopped;
    }

    void DisplayNarrativeMachineGunStopped()
    {
        TheMachineGun.doubleLongPressEnded -= DisplayNarrativeMachineGunStopped;
        DisplayNarrativeText(_narrativeTextMachineGunStopped, "_narrativeTextMachineGunStopped");
        // FinishTuto is reached only through Wait, so this delay counts unpaused time only.
        Wait(_timeBeforeFirstWaveOrGoodBy, FinishTuto);
    }

    void FinishTuto()
    {
        // The flag is stored before Synchronize so that the synchronized settings already contain
        // it.
        UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTutoMachineGun", true);
        Analytics.instance.LogEvent("tutorialMachineGunComplete", new System.Collections.Generic.Dictionary<string, string>() { });
        UserSettings.Instance.Synchronize();
        TutoInstantiator.Instance.LaunchWaveOrNextTuto(false);
    }
}

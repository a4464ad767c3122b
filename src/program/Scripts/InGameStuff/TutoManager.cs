/*
 * Abstract base for each scene's tutorial. Awake registers the instance with the InGameScene
 * accessor so that the static Instance resolves to it, and subscribes to the pause, resume and
 * exit events. Start then calls the subclass hook ExtraStart. The class provides one pausable
 * timer (Wait and StopWaiting, advanced in Update), one pending popup-dismissal callback, and one
 * narrative text at a time, which is hidden on pause and shown again on resume. Subclasses chain
 * their steps by passing methods to Wait and DisplayPopup. Static properties combine persisted
 * completion flags from UserSettings with a build-config debug switch to decide which tutorials
 * should run.
 */
using System;
using UnityEngine;
using Valbezo.Game;

public abstract class TutoManager : MonoBehaviour
{

    /// <summary>
    /// Prefab that DisplayNarrativeText instantiates afresh for every narrative.
    /// </summary>
    [SerializeField]
    NarrativeText _narrativeTextPrefab;

    // private variables
    NarrativeText _localNarrativeText;
    // waiting stuff
    bool _waiting;
    /// <summary>
    /// Grows by Time.deltaTime only while the scene is unpaused. It is reset to 0 when the timer
    /// fires and on every Wait and StopWaiting.
    /// </summary>
    float _waitingTimeAccu;
    float _waitingTime;
    /// <summary>
    /// Only one wait can be pending: a new Wait replaces this callback and restarts the count from
    /// zero.
    /// </summary>
    Action _waitingCallback;
    // just to display popup
    Action _popupDismissedCallback;
    /// <summary>
    /// Set by DisplayNarrativeText and cleared only by HideNarrativeText. OnPause and OnResume use
    /// it to decide whether to hide and redisplay the text.
    /// </summary>
    bool _wasDisplayingNarrative;

    /// <summary>
    /// Serializable so that subclasses can fill it in the Inspector. locId is passed to
    /// DisplayWithText, and displayDuration is used only when duration is true.
    /// </summary>
    [Serializable]
    protected class NarrativeTextInfo
    {
        public string locId;
        public bool duration;
        public float displayDuration;
    }

    /// <summary>
    /// Public field. When false, pausing and resuming leave the current narrative as it is.
    /// </summary>
    [HideInInspector]
    public bool shouldHideNarrativeAtPause = true;

    // accessor returned by InGameScene
    static InGameScene.InGameSceneAccessor _accessor = null;

    /// <summary>
    /// Subclasses override these three flags; the base returns true for each of them.
    /// </summary>
    public virtual bool MissionIsNotLoosable
    {
        get
        {
            return true;
        }
    }

    public virtual bool MissionIsScripted
    {
        get
        {
            return true;
        }
    }

    public virtual bool MissionIsATuto
    {
        get
        {
            return true;
        }
    }

    public static bool TutoDeactivated
    {
        get
        {
            // True only when the build variable exists and equals "true" after ToLower, so "TRUE"
            // counts but "yes" or "1" do not.
            return BuildConfigVariables.Instance.ContainsVariable("com.valbezo.game.debug.DeactivateTuto")
                && BuildConfigVariables.Instance.GetVariable("com.valbezo.game.debug.DeactivateTuto").ToLower().CompareTo("true") == 0;
        }
    }

    public static bool ShouldLaunchTutoMission1
    {
        get
        {
            bool res;
            // True unless tutorials are deactivated or hasFinishTuto1 is stored as true. A missing
            // flag counts as not finished.
            return !TutoDeactivated && !(UserSettings.Instance.GetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTuto1", out res) && res);
        }
        protected set
        {
            // Stores the inverse of the value: assigning false marks the tutorial as finished.
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTuto1", !value);
        }
    }

    public static bool ShouldLaunchTutoMission2
    {
        get
        {
            bool res;
            return !TutoDeactivated && !(UserSettings.Instance.GetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTuto2", out res) && res);
        }
        protected set
        {
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTuto2", !value);
        }
    }

    public static bool ShouldDisplayTutoMap
    {
        get
        {
            bool res;
            return !TutoDeactivated && !(UserSettings.Instance.GetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTuto3", out res) && res);
        }
    }

    public static bool ShouldDisplayTutoUpgrade
    {
        get
        {
            bool res;
            // This and ShouldDisplayTutoDoWhateverYouWant read the same hasFinishTutoUpgrade flag
            // and differ only in HasUpgradedRifle, so at most one of them is true.
            // HasUpgradedRifle is evaluated last and only if the earlier conditions pass.
            return !ValbezoGame.IsInGame() && !TutoDeactivated && !(UserSettings.Instance.GetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTutoUpgrade", out res) && res) && !HasUpgradedRifle;
        }
        set
        {
            // Stores the inverse, like the mission setters; false marks the upgrade tutorial as
            // finished.
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTutoUpgrade", !value);

        }
    }

    public static bool ShouldDisplayTutoDoWhateverYouWant
    {
        get
        {
            bool res;
            return !ValbezoGame.IsInGame() && !TutoDeactivated && !(UserSettings.Instance.GetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTutoUpgrade", out res) && res) && HasUpgradedRifle;
        }
    }

    public static bool HasUpgradedRifle
    {
        get
        {
            // Looks up the first offensive weapon entry by its name and reports whether the shop
            // item is owned.
            return Valbezo.Shop.Instance.GetShopItem(AbstractWeapon.weaponInfoByWeaponType[(int)AbstractWeapon.EType.E_OFFENSIVE][0].name).IsOwned;
        }
    }

    void OnDestroy()
    {
        // Releases the accessor and clears the static field, so Instance returns null from here
        // on.
        _accessor.DismissAccessor();
        _accessor = null;
    }

    // static accessor to TutoManager
    public static TutoManager Instance
    {
        get
        {
            // Returns null before any TutoManager has run Awake and after OnDestroy.
            return _accessor == null ? null : _accessor.InGameSceneInstance.TutoManagerInstance;
        }
    }

    void Awake()
    {
        _accessor = InGameScene.GetInGameSceneAccessor();
        // The most recent instance to run Awake becomes the scene's TutoManager.
        _accessor.InGameSceneInstance.TutoManagerInstance = this;

        if (WaveManager.Instance == null || !WaveManager.Instance.SceneIsReady)
        {
            // Paired with the decrement in Start, which uses the same condition.
            ++WaveManager.NbDestinationZoneAndSpawnPointAwakenButNotStarted;
        }

        InGameScene.PauseEvent += OnPause;
        InGameScene.ResumeEvent += OnResume;
        InGameScene.StartExitInGameSceneEvent += OnStartExitInGameScene;
    }

    void Start()
    {
        // Subclass setup runs before the counter raised in Awake is lowered.
        ExtraStart();

        if (WaveManager.Instance == null || !WaveManager.Instance.SceneIsReady)
        {
            --WaveManager.NbDestinationZoneAndSpawnPointAwakenButNotStarted;
        }
    }

    void Update()
    {
        // make the "wait" function works
        if (_waiting && !InGameScene.Paused)
        {
            // Example: Wait(5) at a steady 60 fps fires after about 300 unpaused frames.
            _waitingTimeAccu += Time.deltaTime;

            if (_waitingTimeAccu >= _waitingTime)
            {
                // _waiting is cleared before the callback runs, so the callback can call Wait
                // again to chain the next step.
                _waiting = false;
                _waitingTimeAccu = 0.0f;
                _waitingCallback();
            }
        }

        // Runs on every frame, paused or not.
        ExtraUpdate();
    }

    protected virtual void ExtraUpdate() { }

    void OnPause()
    {
        if (shouldHideNarrativeAtPause && _wasDisplayingNarrative)
        {
            // The instance is kept and _wasDisplayingNarrative stays true, so OnResume can show
            // the same text again.
            _localNarrativeText.Hide();
        }
    }

    void OnResume()
    {
        if (shouldHideNarrativeAtPause && _wasDisplayingNarrative)
        {
            _localNarrativeText.DisplayText();
        }
    }

    void OnStartExitInGameScene()
    {
        // These are static events, so the handlers are removed here to avoid outliving the scene.
        InGameScene.PauseEvent -= OnPause;
        InGameScene.ResumeEvent -= OnResume;
        InGameScene.StartExitInGameSceneEvent -= OnStartExitInGameScene;
    }

    protected virtual void ExtraStart() { }

    /// <summary>
    /// Called when "return" button is pressed in back grid (result screen)
    /// </summary>
    public virtual void ResultScreenAction()
    {
        LoadingSceneManager.StartLoadingLevel("MainMenu");
    }

    // wait "time" seconds and then call the "waitingCallback" method
    protected void Wait(float time, Action waitingCallback)
    {
        // A time of 0 fires on the next unpaused Update.
        _waiting = true;
        _waitingTimeAccu = 0f;
        _waitingTime = time;
        _waitingCallback = waitingCallback;
    }

    // cancel any "Wait" order
    protected void StopWaiting()
    {
        // The stored callback is left in place but will not run until a new Wait is made.
        _waiting = false;
        _waitingTimeAccu = 0f;
    }

    // display a popup, call "popupDismissedCallback" when the popup disapear
    protected void DisplayPopup(AbstractValbezoPopup popup, Action popupDismissedCallback)
    {
        if (popup != null)
        {
            // A second DisplayPopup before dismissal overwrites this callback, and the first one
            // is lost.
            _popupDismissedCallback = popupDismissedCallback;
            NotificationsManager.AskForPopup(popup, HUDInGameBFFControl.Instance.HUDRoot.transform);
        }
        else
        {
            Debug.LogWarning("[TutoManager] Null Popup!");
            if (popupDismissedCallback != null)
            {
                // With no popup, the callback runs immediately and synchronously, so the chain
                // continues without stalling.
                popupDismissedCallback();
            }
        }
    }

    // display a narrative text with provided information
    protected void DisplayNarrativeText(NarrativeTextInfo info, string debugLogMessage)
    {
        if (info != null)
        {
            // Any previous narrative is destroyed, so only one narrative text exists at a time.
            if (_wasDisplayingNarrative && _localNarrativeText != null)
            {
                Destroy(_localNarrativeText.gameObject);
                _localNarrativeText = null;
            }

            _wasDisplayingNarrative = true;
            _localNarrativeText = Instantiate(_narrativeTextPrefab) as NarrativeText;
            if (info.duration)
            {
                _localNarrativeText.DisplayWithText(info.locId, info.displayDuration);
            }
            else
            {
                _localNarrativeText.DisplayWithText(info.locId);
            }
        }
        else
        {
            // With null info, the current narrative and its state are left unchanged.
            Debug.LogWarning("[TutoManager] No narrative text!");
        }
    }

    // destroy the narrative
    protected void HideNarrativeText()
    {
        // Can be called when nothing is displayed; in that case it only resets the state.
        if (_localNarrativeText != null)
        {
            Destroy(_localNarrativeText.gameObject);
        }

        _wasDisplayingNarrative = false;
        _localNarrativeText = null;
    }

    // called when the displayed popup has been dismissed
    public void PopupHasDisapeared()
    {
        if (_popupDismissedCallback != null)
        {
            // The field is cleared before the callback runs, so a callback that calls DisplayPopup
            // again keeps its new callback.
            Action popupDismissedCallback = _popupDismissedCallback;
            _popupDismissedCallback = null;
            popupDismissedCallback();
        }
    }
}

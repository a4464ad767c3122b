/*
 * Scripts a tutorial mission as a chain of callbacks, each step starting the next when a wait,
 * camera move, popup or game event completes. It places a crate that cannot be damaged, waits for
 * the scene to be ready, and moves the camera to the crate. There it lets the player use only the
 * rifle until a shot fails for lack of visibility, then only the mortar until the crate is
 * destroyed. It then does the same for the bridge until its hit points change, and finally stores
 * a completion flag, logs an analytics event and hands control back to the tutorial launcher.
 */
using UnityEngine;

public class TutoVisibilityAndDestructible : TutoManager
{
    #region Public properties

    public override bool MissionIsNotLoosable
    {
        // Both mission flags return false.
        get { return false; }
    }
    
    public override bool MissionIsATuto
    {
        get { return false; }
    }
    
    #endregion
    
    #region Public methods

    /// <summary>
    /// Returns to the main menu from the result screen.
    /// </summary>
    public override void ResultScreenAction()
    {
        LoadingSceneManager.StartLoadingLevel("MainMenu");
	}
    
    #endregion
    
    
    #region Private attributes & properties
    
    [SerializeField]
    private GameObject _cratePrefab;
    private GameObject _localCrate;
    
    [SerializeField]
    private CratePattern _cratePattern;
    
    [SerializeField]
    private Vector3 _cratePosition = new Vector3(-86.0f, 0.0f, -18.5f);
    
    
    [SerializeField]
    private PopupTuto _popupTutoVisibility;
    
    [SerializeField]
    private float _timeBeforeVisibilityTuto = 5.0f;
    
    [SerializeField]
    private NarrativeTextInfo _narrativeTextVisibility = new NarrativeTextInfo();
    
    [SerializeField]
    private float _highlightedZoneSize = 20.0f;
    
    [SerializeField]
    private NarrativeTextInfo _narrativeTextNoVisibility = new NarrativeTextInfo();
    
    [SerializeField]
    private NarrativeTextInfo _narrativeTextWellDoneVisibility = new NarrativeTextInfo();
    
    [SerializeField]
    private PopupTuto _popupTutoDestructible;
    
    [SerializeField]
    private float _timeBeforeDestructibleTuto = 5.0f;
    
    [SerializeField]
    private NarrativeTextInfo _narrativeTextDestructible = new NarrativeTextInfo();
    
    [SerializeField]
    private NarrativeTextInfo _narrativeTextWellDoneDestructible = new NarrativeTextInfo();
    
    [SerializeField]
    private float _timeBeforeFirstWave = 2.0f;
    
    private DestroyableObjects _theBridge;
    private SceneDownlight.Pastille _thePastilleUnderTheCrate;
    
    
    /// <summary>
    /// Looked up and cast again on each access, from the shared weapon registry by input type.
    /// </summary>
    private WeaponTapProjectile TheRifle { get { return (WeaponTapProjectile)AbstractWeapon.GetInstanceByType(AbstractWeapon.EWeaponType.E_TAP); } }
    private WeaponParabolicExplosive TheMortar { get { return (WeaponParabolicExplosive)AbstractWeapon.GetInstanceByType(AbstractWeapon.EWeaponType.E_LONGPRESS); } }
    #endregion
    
    #region Override methods
    
    protected override void ExtraStart()
    {
        // The crate is placed but cannot take damage until the camera reaches it, so it cannot be
        // destroyed before its part of the tutorial.
        _localCrate = Instantiate(_cratePrefab) as GameObject;
        _localCrate.transform.position = _cratePosition;
        _localCrate.GetComponent<Crate>().Init(_cratePattern);
        _localCrate.GetComponent<Crate>().takesDamage = false;
        
        CameraController.Instance.gameObject.AddComponent<SceneDownlight>();

        // The bridge search and the first timed step wait for the scene to be ready.
        WaveManager.SceneIsReadyEvent += SceneIsReady;
    }
    
    private void SceneIsReady()
    {
        // Unsubscribes at once so the tutorial chain starts only once.
        WaveManager.SceneIsReadyEvent -= SceneIsReady;
        
        _theBridge = FindObjectOfType(typeof(DestroyableObjects)) as DestroyableObjects;
        _theBridge.takesDamage = false;

        this.Wait(_timeBeforeVisibilityTuto, MoveToCrate);
    }
    
    private void MoveToCrate()
    {
        // Camera and weapon input are turned off, then only the rifle is turned back on, so the
        // first shot at the crate has to be a rifle shot.
        CameraController.Instance.GetComponent<TouchInputController>().EnableCameraInputs(false);
        AbstractWeapon.EnableInputs(false);
        this.TheRifle.EnableInput(true);
        CameraController.Instance.GetComponent<SceneDownlight>().Enable = true;
        
        CameraController.Instance.MoveTo(_cratePosition, 0.5f, DisplayVisibilityPopup);
    }
    
    private void DisplayVisibilityPopup()
    {
        _localCrate.GetComponent<Crate>().takesDamage = true;
        
        SceneDownlight localDownlight = CameraController.Instance.GetComponent<SceneDownlight>();
        localDownlight.AddHighlighted(_localCrate.GetComponent<Crate>().CrateObject);
        _thePastilleUnderTheCrate = localDownlight.AddPastille();
        // Applying the scale after the crate's local-to-world matrix scales the marker in crate
        // space, so a size of 20 gives a marker 20 times the crate's unit size, centred on it.
        _thePastilleUnderTheCrate.transform = _localCrate.transform.localToWorldMatrix * Matrix4x4.Scale(_highlightedZoneSize * Vector3.one);
        
        DisplayPopup(_popupTutoVisibility, DisplayNarrativeVisibility);
    }
    
    private void DisplayNarrativeVisibility()
    {
        this.DisplayNarrativeText(_narrativeTextVisibility, "_narrativeTextVisibility");
        this.TheRifle.tapShoot += AttemptToShootTheCrate;
    }
    
    private void AttemptToShootTheCrate(WeaponTapProjectile.ENoShootCause eNoShootCause)
    {
        // Other failure causes are ignored and the handler stays subscribed, so the player can
        // keep trying until a shot fails for lack of visibility.
        if(eNoShootCause == WeaponTapProjectile.ENoShootCause.E_NO_VISIBILITY)
        {
            this.TheRifle.tapShoot -= AttemptToShootTheCrate;
            this.DisplayNarrativeText(_narrativeTextNoVisibility, "_narrativeTextNoVisibility");
            
            // Switches the only allowed weapon from rifle to mortar for destroying the crate.
            this.TheRifle.EnableInput(false);
            this.TheMortar.EnableInput(true);
            
            _localCrate.GetComponent<Crate>().onHittableDiedEvent += DisplayNarrativeWellDoneVisibility;
        }
    }
    
    private void DisplayNarrativeWellDoneVisibility(Hittable sender)
    {
        // Runs once, when the crate dies. It clears the highlight and gives back full camera and
        // weapon control before the next timed step.
        _localCrate.GetComponent<Crate>().onHittableDiedEvent -= DisplayNarrativeWellDoneVisibility;

        CameraController.Instance.GetComponent<SceneDownlight>().RemoveHighlighted(_localCrate.GetComponent<Crate>().CrateObject);
        CameraController.Instance.GetComponent<SceneDownlight>().Enable = false;
        CameraController.Instance.GetComponent<TouchInputController>().EnableCameraInputs(true);
        AbstractWeapon.EnableInputs(true);
        this.DisplayNarrativeText(_narrativeTextWellDoneVisibility, "_narrativeTextWellDoneVisibility");
        
        this.Wait(_timeBeforeDestructibleTuto, MoveToBridge);
    }
    
    
    
    private void MoveToBridge()
    {
        CameraController.Instance.GetComponent<TouchInputController>().EnableCameraInputs(false);
        AbstractWeapon.EnableInputs(false);
        this.TheMortar.EnableInput(true);
        CameraController.Instance.GetComponent<SceneDownlight>().Enable = true;
        // The crate's marker is removed here and not at crate death, so it stays visible through
        // the wait.
        CameraController.Instance.GetComponent<SceneDownlight>().RemovePastille(_thePastilleUnderTheCrate);
        
        CameraController.Instance.MoveTo(_theBridge.transform.position, 0.5f, DisplayDestructiblePopup);
    }
    
    private void DisplayDestructiblePopup()
    {
        // The bridge can take damage only from this point, after the camera has arrived and while
        // only the mortar is enabled.
        _theBridge.takesDamage = true;
        CameraController.Instance.GetComponent<SceneDownlight>().AddHighlighted(_theBridge.gameObject);

        DisplayPopup(_popupTutoDestructible, DisplayNarrativeDestructible);
    }
    
    private void DisplayNarrativeDestructible()
    {
        this.DisplayNarrativeText(_narrativeTextDestructible, "_narrativeTextDestructible");
        _theBridge.HitPointHasChanged += DammagedTheBridge;
    }
    
    /// <summary>
    /// Any change to the bridge's hit points counts as success, and the handler removes itself so
    /// this happens only once.
    /// </summary>
    private void DammagedTheBridge(Hittable sender)
    {
        _theBridge.HitPointHasChanged -= DammagedTheBridge;
        
        CameraController.Instance.GetComponent<TouchInputController>().EnableCameraInputs(true);
        AbstractWeapon.EnableInputs(true);
        CameraController.Instance.GetComponent<SceneDownlight>().Enable = false;
        this.DisplayNarrativeText(_narrativeTextWellDoneDestructible, "_narrativeTextWellDoneDestructible");
        
        this.Wait(_timeBeforeFirstWave, FinishTuto);
    }
    
    private void FinishTuto()
    {
		// Stores a global completion flag and logs an analytics event, then synchronizes the
		// settings before the next wave or tutorial is launched.
		Valbezo.Game.UserSettings.Instance.SetStoredValue(Valbezo.Game.EEnvDict.ENV_GLOBAL, "hasFinishTutoVisibilityAndDestructible", true);
		Valbezo.Analytics.instance.LogEvent("tutorialVisibilityAndDestructibleComplete", new System.Collections.Generic.Dictionary<string, string>());
		Valbezo.Game.UserSettings.Instance.Synchronize();
        
        TutoInstantiator.Instance.LaunchWaveOrNextTuto(true);
    }
    
    #endregion
}

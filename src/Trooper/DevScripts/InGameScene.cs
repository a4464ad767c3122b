/*
 * Keeps a registry of per-session scene objects, keyed by increasing integer ids. Each object
 * holds the session's unique managers, controllers and range feedbacks. Callers get a
 * reference-counted InGameSceneAccessor from GetInGameSceneAccessor, which reuses the newest scene
 * or starts a new one once an exit has begun. DismissAccessor decrements the count, and the scene
 * is dropped from the registry at zero. The static pause flag, the Pause/Resume events and the
 * exit event are shared by all instances. Most of them report only on the newest instance, through
 * CurrentSceneInstance.
 */
using UnityEngine;
using System.Collections.Generic;
using Valbezo;
using Valbezo.Game;

public class InGameScene {

    public delegate void func();

    public static event func StartExitInGameSceneEvent;
    public static event func PauseEvent;
    public static event func ResumeEvent;

    /// <summary>
    /// A handle that ties a caller to one scene id. The handle counts as one reference until
    /// DismissAccessor is called, which should happen once per handle.
    /// </summary>
    public class InGameSceneAccessor
    {
        private int _id;

        public InGameSceneAccessor(int id)
        {
            _id = id;
        }

        public int Id
        {
            get
            {
                return _id;
            }
        }

        public InGameScene InGameSceneInstance
        {
            get
            {
                // Throws if the scene was already removed, because GetInstance indexes the
                // dictionary directly.
                return GetInstance(_id);
            }
        }

        public void DismissAccessor()
        {
            AccessorIsDismissed(_id);
        }
    }

    /// <summary>
    /// The starting value of -1 makes the first created scene get id 0. The newest scene always has
    /// this id.
    /// </summary>
    private static int                          _lastAccessorId = -1;
    private static Dictionary<int,InGameScene>  _instances      = new Dictionary<int , InGameScene>();
    /// <summary>
    /// The number of accessors not yet dismissed. When it reaches zero, AccessorIsDismissed removes
    /// the scene.
    /// </summary>
    private int                                 _numberOfAccessors;

    /// <summary>
    /// Returns null once the newest scene has lost all its accessors, even if older scenes remain
    /// in _instances.
    /// </summary>
    private static  InGameScene                 CurrentSceneInstance
    {
        get
        {
            if(_instances.ContainsKey(_lastAccessorId))
            {
                return _instances[_lastAccessorId];
            }

            return null;
        }
    }

    /// <summary>
    /// Reuses the newest scene unless it is firing or past the exit event, or an exit was requested
    /// during this frame. In those cases a new scene with the next id is created. For example, two
    /// calls before any exit both return id 0 with a count of 2. After WillExitInGameScene, the
    /// next call creates id 1, and scene 0 lives on until its two accessors are dismissed.
    /// </summary>
    public static InGameSceneAccessor GetInGameSceneAccessor()
    {
        if(_instances.ContainsKey(_lastAccessorId))
        {
            InGameScene        currentScene = _instances[_lastAccessorId];

            if (currentScene._firingStartExitInGameSceneEvent ||
                currentScene._exitingInGameScene ||
                _willExitInGameSceneFrame == Time.frameCount)
            {
                CreateNewInGameScene();
            }    
        }
        else
        {
            CreateNewInGameScene();
        }

        // CurrentSceneInstance cannot be null here, because either branch above leaves a scene
        // under _lastAccessorId.
        CurrentSceneInstance._numberOfAccessors += 1;
        return new InGameSceneAccessor(_lastAccessorId);
    }

    public static void AccessorIsDismissed(int id)
    {
        if(_instances.ContainsKey(id))
        {
            InGameScene     inGameScene = _instances[id];
            inGameScene._numberOfAccessors -= 1;

            // At zero the scene is removed. A later call on the same id only logs an error, and
            // its counter is not decremented again.
            if (inGameScene._numberOfAccessors <= 0)
            {
                _instances.Remove(id);
                Debug.Log("[InGameScene] Destroying InGameScene with id " + id);
            }
        }
        else
        {
            Debug.LogError("[InGameScene] Accessor is dismissed, but its scene does not exist!");
        }
    }

    /// <summary>
    /// Ids only grow and are never reused, so a removed scene's id never refers to a newer scene.
    /// </summary>
    private static void CreateNewInGameScene()
    {
        _lastAccessorId += 1;
        InGameScene     newInGameScene = new InGameScene();
        _instances.Add(_lastAccessorId,newInGameScene);
        UnityEngine.Debug.Log("[InGameScene] Creating new InGameScene with id " + _lastAccessorId);
    }

    public static InGameScene GetInstance(int id)
    {
        // Throws KeyNotFoundException for an id that was never created or has already been
        // removed.
        return _instances[id];
    }

    /// <summary>
    /// The constructor is private, so scenes come only from CreateNewInGameScene through
    /// GetInGameSceneAccessor.
    /// </summary>
    private InGameScene() { }

    /// <summary>
    /// Set by WillExitInGameScene and never cleared. A scene that starts exiting stays exiting, and
    /// the next accessor request moves to a new scene.
    /// </summary>
    private bool                                        _exitingInGameScene;
    /// <summary>
    /// True only while StartExitInGameSceneEvent handlers run. If a handler requests an accessor
    /// during that time, it gets a new scene.
    /// </summary>
    private bool                                        _firingStartExitInGameSceneEvent;

    private ScoreManager                                _scoreManagerInstance;
    private AudioManager                                _audioManagerInstance;
    private FXManager                                   _fxManagerInstance;
    private CrateManager                                _crateManagerInstance;
    private AirSupportManager                           _airSupportManagerInstance;
    private NoShootFeedback                             _noShootFeedbackInstance;
    public CoverFeedbackManager                         _coverFeedbackManagerInstance;
    private Bunker                                      _bunkerInstance;
    private WaveManager                                 _waveManagerInstance;
    private int                                         _nbShootZoneAndSpawnPointAwakenButNotStarted;
    private List<DetourShootZone>                       _detourShootZoneList = new List<DetourShootZone>();
    private Dictionary<AbstractWeapon.EWeapon, AbstractWeapon>   _abstractWeaponDictionary = new Dictionary<AbstractWeapon.EWeapon, AbstractWeapon>();
    private InGameInputController                       _inGameInputControllerInstance;
    private CameraController                            _cameraControllerInstance;
    private RescueTeam                                  _rescueTeamInstance;
    private MainLight                                   _mainLightInstance;
    private TutoManager                                 _tutoManagerInstance;
    private TutoInstantiator                            _tutoInstantiatorInstance;
    private Dictionary<RangeData.ERange, RangeFeedback> _ranges = new Dictionary<RangeData.ERange, RangeFeedback>();
    private HUDInGameBFFControl                         _hudInGameInstance;

    /// <summary>
    /// Returns the live list, so callers add to and remove from this scene's shared list.
    /// </summary>
    public List<DetourShootZone> DetourShootZoneList
    {
        get { return _detourShootZoneList; }
    }

    /// <summary>
    /// A single flag shared by every scene instance, not stored per scene.
    /// </summary>
    private static bool                         _paused = false;

    public static bool Paused
    {
        // Reads false when no current scene exists, even if the static flag is still set.
        get { return CurrentSceneInstance != null && _paused; }
        set
        {
            // Without a current scene the assignment is silently ignored.
            if(CurrentSceneInstance != null)
            {
                if(value)
                {
                    Pause();
                }
                else
                {
                    Resume();
                }
            }
        }
    }

    /// <summary>
    /// Does nothing if already paused, so PauseEvent fires only on a change from running to paused.
    /// Resume follows the same rule.
    /// </summary>
    public static void Pause()
    {
        if (_paused)
            return;

        _paused = true;

        if (PauseEvent != null)
        {
            PauseEvent();
        }
    }

    public static void Resume()
    {
        if (!_paused)
            return;

        _paused = false;

        if (ResumeEvent != null)
        {
            ResumeEvent();
        }
    }

    public static bool IsInGame
    {
        // True for the newest scene until WillExitInGameScene marks it, and false once all its
        // accessors are dismissed.
        get { return CurrentSceneInstance != null && !CurrentSceneInstance._exitingInGameScene; }
    }

    public static bool IsExitingInGame
    {
        get { return CurrentSceneInstance != null && CurrentSceneInstance._exitingInGameScene; }
    }

    public static void HasExitedInGameScene()
    {
        UnityEngine.Debug.Log("[Scene] Has exit In-Game!");
    }

    private static int _willExitInGameSceneFrame = 0;

    /// <summary>
    /// Requires a current scene, because the flags are written through CurrentSceneInstance without
    /// a null check.
    /// </summary>
    public static void WillExitInGameScene()
    {
        UnityEngine.Debug.Log("[Scene] Exiting In-Game!");

        // Pausing first means PauseEvent handlers run before the exit handlers.
        Pause();
        
        CurrentSceneInstance._firingStartExitInGameSceneEvent = true;
        CurrentSceneInstance._exitingInGameScene = true;

        // Recorded before the event fires, so accessor requests made later in this frame get a new
        // scene.
        _willExitInGameSceneFrame = Time.frameCount;
        if (StartExitInGameSceneEvent != null)
        {
            StartExitInGameSceneEvent();
        }

        // Only the firing flag is cleared afterwards. _exitingInGameScene stays true.
        CurrentSceneInstance._firingStartExitInGameSceneEvent = false;
    }

    /// <summary>
    /// Each manager setter logs an error when replacing a non-null value but still assigns the new
    /// one. Assigning null clears the slot without a log.
    /// </summary>
    public ScoreManager ScoreManagerInstance
    {
        get
        {
            return _scoreManagerInstance;
        }
        set
        {
            if (_scoreManagerInstance != null)
            {
                UnityEngine.Debug.LogError("[InGameScene] The Score Manager should be unique!");
            }

            _scoreManagerInstance = value;
        }
    }

    public AudioManager AudioManagerInstance
    {
        get
        {
            return _audioManagerInstance;
        }
        set
        {
            if (_audioManagerInstance != null)
            {
                UnityEngine.Debug.LogError("[InGameScene] The Audio Manager should be unique!");
            }

            _audioManagerInstance = value;
        }
    }

    public FXManager FXManagerInstance
    {
        get
        {
            return _fxManagerInstance;
        }
        set
        {
            if (_fxManagerInstance != null)
            {
                UnityEngine.Debug.LogError("[InGameScene] The FX Manager should be unique!");
            }

            _fxManagerInstance = value;
        }
    }

    public CrateManager CrateManagerInstance
    {
        get
        {
            return _crateManagerInstance;
        }
        set
        {
            if (_crateManagerInstance != null)
            {
                UnityEngine.Debug.LogError("[InGameScene] The Crate Manager should be unique!");
            }

            _crateManagerInstance = value;
        }
    }

    public AirSupportManager AirSupportManagerInstance
    {
        get
        {
            return _airSupportManagerInstance;
        }
        set
        {
            if (_airSupportManagerInstance != null)
            {
                UnityEngine.Debug.LogError("[InGameScene] The Air Support Manager should be unique!");
            }

            _airSupportManagerInstance = value;
        }
    }

    public NoShootFeedback NoShootFeedbackInstance
    {
        get
        {
            return _noShootFeedbackInstance;
        }
        set
        {
            if (_noShootFeedbackInstance != null)
            {
                UnityEngine.Debug.LogError("[InGameScene] The No Shoot Feedback should be unique!");
            }

            _noShootFeedbackInstance = value;
        }
    }

    public CoverFeedbackManager CoverFeedbackManagerInstance
    {
        get
        {
            return _coverFeedbackManagerInstance;
        }
        set
        {
            if (_coverFeedbackManagerInstance != null)
            {
                UnityEngine.Debug.LogError("[InGameScene] The Cover Feedback Manager should be unique!");
            }

            _coverFeedbackManagerInstance = value;
        }
    }

    public Bunker BunkerInstance
    {
        get
        {
            return _bunkerInstance;
        }
        set
        {
            if (_bunkerInstance != null)
            {
                UnityEngine.Debug.LogError("[InGameScene] The Bunker should be unique!");
            }

            _bunkerInstance = value;
        }
    }

    public WaveManager WaveManagerInstance
    {
        get
        {
            return _waveManagerInstance;
        }
        set
        {
            if (_waveManagerInstance != null)
            {
                UnityEngine.Debug.LogError("[InGameScene] The Wave Manager should be unique!");
            }

            _waveManagerInstance = value;
        }
    }

    /// <summary>
    /// A plain counter with no checks, read and written directly by callers.
    /// </summary>
    public int NbDestinationZoneAndSpawnPointAwakenButNotStarted
    {
        get
        {
            return _nbShootZoneAndSpawnPointAwakenButNotStarted;
        }
        set
        {
            _nbShootZoneAndSpawnPointAwakenButNotStarted = value;
        }
    }

    /// <summary>
    /// Returns the live dictionary, shared by everything that registers weapons for this scene.
    /// </summary>
    public Dictionary<AbstractWeapon.EWeapon, AbstractWeapon> AbstractWeaponDictionary
    {
        get
        {
            return _abstractWeaponDictionary;
        }
    }

    public InGameInputController InGameInputControllerInstance
    {
        get
        {
            return _inGameInputControllerInstance;
        }
        set
        {
            if (_inGameInputControllerInstance != null)
            {
                UnityEngine.Debug.LogError("[InGameScene] The InGameInputController should be unique!");
            }

            _inGameInputControllerInstance = value;
        }
    }

    public CameraController CameraControllerInstance
    {
        get
        {
            return _cameraControllerInstance;
        }
        set
        {
            if (_cameraControllerInstance != null)
            {
                UnityEngine.Debug.LogError("[InGameScene] The CameraController should be unique!");
            }

            _cameraControllerInstance = value;
        }
    }


    public RescueTeam RescueTeamInstance
    {
        get
        {
            return _rescueTeamInstance;
        }
        set
        {
            if (_rescueTeamInstance != null)
            {
                UnityEngine.Debug.LogError("[InGameScene] The RescueTeam should be unique!");
            }

            _rescueTeamInstance = value;
        }
    }

    public MainLight MainLightInstance
    {
        get
        {
            return _mainLightInstance;
        }
        set
        {
            if (_mainLightInstance != null)
            {
                UnityEngine.Debug.LogError("[InGameScene] The MainLight should be unique!");
            }

            _mainLightInstance = value;
        }
    }

    #region /// Ranges /////////
    /// <summary>
    /// Returns null and logs an error for a range that was never registered.
    /// </summary>
    public RangeFeedback GetRange(RangeData.ERange eRange)
    {
        if (!_ranges.ContainsKey(eRange))
        {
            UnityEngine.Debug.LogError("RangeFeedback " + eRange + " is not registered! Did you forget to add a \"RangeFeedback\" to the Bunker?");
            return null;
        }

        return _ranges[eRange];
    }

    /// <summary>
    /// A duplicate range is logged and then overwritten, so the last registration wins.
    /// </summary>
    public void RegisterRange(RangeData.ERange eRange, RangeFeedback rangefeedback)
    {
        if (_ranges.ContainsKey(eRange))
        {
            UnityEngine.Debug.LogError("Multiple RangesFeedbacks with the same semantic " + eRange);
        }
        _ranges[eRange] = rangefeedback;
    }
    #endregion

    public TutoManager TutoManagerInstance
    {
        get { return _tutoManagerInstance; }
        // Unlike the other setters, this one does not check for an existing value or log anything.
        set { _tutoManagerInstance = value; }
    }

    public TutoInstantiator TutoInstantiatorInstance
    {
        get { return _tutoInstantiatorInstance; }
        set { 
            if(_tutoInstantiatorInstance != null)
            {
                UnityEngine.Debug.LogError("[InGameScene] The TutoManager should be unique!");
            }

            _tutoInstantiatorInstance = value; 
        }
    }

    public HUDInGameBFFControl HudInGameInstance
    {
        get { return _hudInGameInstance; }
        set
        {
            if (_hudInGameInstance != null)
            {
                UnityEngine.Debug.LogError("[InGameScene] The HudInGame Instance should be unique!");
            }

            _hudInGameInstance = value;
        }
    }

}

/*
 * Drives a mission's enemy waves from scene start to the final result. Awake registers the manager
 * with the shared scene accessor and subscribes to character, crate and spawn-point events. Start
 * picks the mission, loads its wave patterns and queues the start waves. Update waits until every
 * registered spawn point and destination zone has started and frame times settle, then launches
 * the first wave and steps the active waves. Each wave chains the next one through its trigger
 * condition, and victory or defeat moves through a rescue-team and camera phase that Continue can
 * undo.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Valbezo;

using UnityEngine;
using System;
using Object = UnityEngine.Object;
using Game = Valbezo.Game;

/// <summary>
/// The pool component is looked up in Start and serves every character spawn in GetACharacter.
/// </summary>
[RequireComponent(typeof(CharacterPoolManager))]
public class WaveManager : MonoBehaviour {
	[Serializable]
	public enum EMission : int {
		E_MISSION_EASY,
		E_MISSION_HARD,
		E_MISSION_TUTO
	}
	
	[Serializable]
	public enum EVictoryCondition : int {
		E_VICTORY_CONDITION_TIME,
		E_VICTORY_CONDITION_END_START_WAVE,
		E_VICTORY_CONDITION_COLLECTED_MONEY,
		E_VICTORY_CONDITION_ENDLESS
	}
	
	public enum ENotSpawnedCause : int {
		E_NOT_SPAWNED_CAUSE_NO_SHOOTZONE,
		E_NOT_SPAWNED_CAUSE_NO_SPAWNPOINT,
		E_NOT_SPAWNED_CAUSE_EMPTY_POOL
	}
	
	/// <summary>
	/// Set in Start; GetACharacter relies on it, so characters can only be requested after Start
	/// has run.
	/// </summary>
	private CharacterPoolManager _poolManager;
	
	/// <summary>
	/// When true, characterNotSpawned logs one line for each character that could not be spawned.
	/// </summary>
	[SerializeField]
	private bool showDebugLogForNoSpawnReason;
	
	#region Scene is ready
	
	public static event Action SceneIsReadyEvent;
	public static event Action LateSceneIsReadyEvent;
	
	private static Color gizmoSpawnPointRayColor = new Color( 0.5f, 1.5f, 0f, 1f );
	private static Color gizmoDestinationZoneRayColor = new Color( 1.5f, 0.5f, 0f, 1f );
	private static float gizmoSphereSize = 1f;
	
	/// <summary>
	/// Sum of AvailablePositionCount over registered zones whose exact type is ShootZone, computed
	/// once the startup counter drops to zero; it is the divisor of RatioOfEnemies.
	/// </summary>
	private int _totalNumberOfShootSpots = 0;
	
	private bool _sceneIsReady = false;
	/// <summary>
	/// A negative value means the startup countdown is not running. The counter setter sets it to 0
	/// to start it, and Update sets it back to -1 once the first launch has happened.
	/// </summary>
	private float _timeAccuBeforeSceneIsReady = -1f;
	
	/// <summary>
	/// Static, so every static property and event here reaches the current scene's WaveManager
	/// through it. OnDestroy clears it, and a later Awake fetches a new one.
	/// </summary>
	private static InGameScene.InGameSceneAccessor _accessor = null;
	
	private void OnDestroy()
	{
		_accessor.DismissAccessor();
		_accessor = null;
	}
	
	#endregion
	
	#region Mission stuff

	/// <summary>
	/// Updated from the bunker's HitPointHasChanged event; CheckVictoryConditions turns a false
	/// value into a defeat.
	/// </summary>
	private bool _bunkerIsAlive = true;
	
	[Serializable]
	public class MissionDescription
	{
		[HideInInspector]
		public EMission	missionType;
		[HideInInspector]
		public List<WavePatternCategory> startWavePatternCategories = new List<WavePatternCategory>();
		[HideInInspector]
		public List<WavePatternCategory> loopWavePatternCategories = new List<WavePatternCategory>();
		[HideInInspector]
		public EVictoryCondition victoryCondition = EVictoryCondition.E_VICTORY_CONDITION_ENDLESS;
		[HideInInspector]
		public int victoryConditionAmount = 100;
	}
	
	/// <summary>
	/// Starts with one description per EMission value in enum order, so missions[(int)type] matches
	/// the mission type. Start falls back to the easy mission when the list is shorter than the
	/// chosen index.
	/// </summary>
	[HideInInspector]
	public List<MissionDescription> missions = new List<MissionDescription>(missionEnumToMissionDescriptions());

	private MissionDescription _currentMission;

	private bool _useSponsoredWaves;
	private bool _firstWaveHasBeenLaunched;
	private bool _lastWaveHasBeenLaunched;

	/// <summary>
	/// Set when a victory or defeat begins and cleared only by Continue. While it is set,
	/// CheckVictoryConditions returns early and wave updates stop.
	/// </summary>
	private bool _hasAlreadyHandleVictoryOrGameOver;
	private bool _victory;

	/// <summary>
	/// True between a Continue and the end of the freeze timer. Wave updates and victory checks are
	/// suspended for that time.
	/// </summary>
	private bool _frozenAfterContinue;
	
	[SerializeField]
	private GameplayTimer _freezeAfterContinue = new GameplayTimer();

	private bool _aWarGoodyHasAlreadyBeenEarnedThisMission = false;
	/// <summary>
	/// Despite the name, this is true while the stored count for this level is still below
	/// StaticGameData.maxNumberOfWarGoodyPerLevel. CanGiveAWarGoody requires it to be true.
	/// </summary>
	private bool _maxNumberOfWarGoodyHasAlreadyBeenEarnedThisLevel = false;

	/// <summary>
	/// Set when the current wave waits for a manual launch, or when a scripted tutorial holds the
	/// first wave. Launching a wave without a sender clears it.
	/// </summary>
	private bool _isWaitingForManualNexWave = false;
	
	/// <summary>
	/// Builds one empty MissionDescription for each EMission value, keeping the enum's declared
	/// order.
	/// </summary>
	private static List<MissionDescription> missionEnumToMissionDescriptions()
	{
		List<MissionDescription> result = new List<MissionDescription>();
		
		// for each enum value
		foreach(EMission val in Enum.GetValues(typeof(EMission))) {
			
			// create and set mission description with the right enum
			MissionDescription td = new MissionDescription();
			td.missionType = val;
			result.Add(td);
			
		}
		
		return result;
	}
	
	public EMission CurrentMissionType
	{
		get { return _currentMission.missionType; }
	}
	
	public bool FirstWaveHasBeenLaunched
	{
		get { return _firstWaveHasBeenLaunched; }
	}
	
	#endregion

	#region Characters

 	[Serializable]
	public class OverridableCharacterAttributes {
		public WaveManager.EMission overrideForMission;
		
		public Character.ECharacterType eCharacterType;
		
		public bool useLootOverride;
		public LootProperties lootPropertiesOverride = new LootProperties();
		
		public bool useSpeedOverride;
		public SpeedProperties speedPropertiesOverride = new SpeedProperties();
		
		public bool useStartHpOverride;
		public int startHpOverride = 10;
		
		/// <summary>
		/// Runs once when a pool creates an instance. The speed override is applied here only, so
		/// it persists across reuse. The object starts inactive until a getter hands it out.
		/// </summary>
		public void PoolInitializerFunction( GameObject go )
		{
			Character character = go.GetComponent<Character>();
			if(character != null)
			{
				if( useSpeedOverride ) character.speedProperties = speedPropertiesOverride;
			}
			else
			{
				Debug.LogError("Unable to find the Character component of this instance!!!");
			}
			
			// disable the enemy by default
			go.SetActive(false);
		}
		
		/// <summary>
		/// Runs each time an instance is taken from the pool. Loot is either overridden or reset,
		/// so values from a previous use do not carry over.
		/// </summary>
		public void PoolGetterFunction( GameObject go )
		{
			// activate
			Pool.ActivateBasicFunction( go );
			
			Character character = go.GetComponent<Character>();
			if(character != null)
			{
				if( useLootOverride ) character.LootProperties = lootPropertiesOverride;
				else character.ResetLootProperties();
				
				// hp
				if( useStartHpOverride && startHpOverride < character.hitPointProperties.maxHitPoint && startHpOverride > 0 )
				{
					character.hitPointProperties.hitPoint = startHpOverride;
					character.hitProperties.MatchState( character.hitPointProperties.HitPointRatio );
				}
				else
				{
					character.hitPointProperties.hitPoint = character.hitPointProperties.maxHitPoint;
				}
			}
			else
			{
				Debug.LogError("Unable to find the Character component of this instance!!!");
			}
		}
	} 
	
	[SerializeField]
	private List<OverridableCharacterAttributes> CharacterOverridedAttributes = new List<OverridableCharacterAttributes>();
	
	#endregion
	
	#region Waves
	
	[Serializable]
	public class WavePatternCategory
	{
		public string category;
		public bool bonusPattern;
		public Character.ECharacterType characterType;
		public SpawnAndDestinationTemplate spawnAndDestinationTemplate;
		
		public WavePatternCategory(string category, bool bonusPattern)
		{
			this.category = category;
			this.bonusPattern = bonusPattern;
		}
	}
	
	/// <summary>
	/// The most recently launched wave. It is passed as the sender to notAnyoneLeft when the last
	/// active enemy dies.
	/// </summary>
	private Wave currentWave;
	
	/// <summary>
	/// Maps a category path to its loaded patterns. Each pattern is a list of template waves, and
	/// one pattern is picked at random each time the category is queued.
	/// </summary>
	private Dictionary<String,List<List<Wave>>> _patterns = new Dictionary<string, List<List<Wave>>>();
	
	// Keeps note of the current characters in the game scene.
	private Dictionary<GameObject,Pool> activeEnemies = new Dictionary<GameObject, Pool>();
	
	/// <summary>
	/// Waves queued but not yet launched, consumed from the front by LaunchNextWave.
	/// </summary>
	private LinkedList<Wave> _waveList = new LinkedList<Wave>();
	/// <summary>
	/// Launched waves that found no available spawn point, kept in launch order until
	/// SpawnPointIsAvailable hands them out.
	/// </summary>
	private LinkedList<Wave> _waitingWaveList = new LinkedList<Wave>();
	
	/// <summary>
	/// Waves updated each frame. Additions and removals go through the two lists below and are
	/// applied after the update loop, so the set is not modified while Update iterates it.
	/// </summary>
	private HashSet<Wave> _activeWaves = new HashSet<Wave>();
	private List<Wave> _toBeRemovedWaves = new List<Wave>();
	private List<Wave> _toBeAddedWaves = new List<Wave>();
	
	private Dictionary<SpawnPoint.ESpawnPointType,HashSet<SpawnPoint>> spawnPoints = new Dictionary<SpawnPoint.ESpawnPointType, HashSet<SpawnPoint>>();
	private List<DestinationZone> _destinationZones = new List<DestinationZone>();
	
	/// <summary>
	/// Raised by ACharacterHasDied when the active-enemy count reaches zero. WaitForNoOneLeft
	/// subscribes LaunchNextWave to it, and LaunchNextWave unsubscribes when it fires.
	/// </summary>
	public event Wave.TriggerNextWaveCallback notAnyoneLeft;
	
	public ICollection<GameObject> ActiveEnnemies
	{
		get { return activeEnemies.Keys; }
	}

	/// <summary>
	/// Active enemies divided by the shoot spots counted at startup, e.g. 5 enemies over 20 spots
	/// gives 0.25; 0 when no spots were counted.
	/// </summary>
	public float RatioOfEnemies
	{
		get {
			return _totalNumberOfShootSpots <= 0 ? 0f : activeEnemies.Count / (float)_totalNumberOfShootSpots;
		}
	}
	
    /// <summary>
    /// Counts spawn points, destination zones and this manager that have awakened but not yet
    /// started; this manager adds one in Awake and removes it in Start.
    /// </summary>
    public static int NbDestinationZoneAndSpawnPointAwakenButNotStarted
    {
        get
        {
			if( _accessor == null ) _accessor = InGameScene.GetInGameSceneAccessor();
            return _accessor.InGameSceneInstance.NbDestinationZoneAndSpawnPointAwakenButNotStarted;
        }
        set
        {
			if( _accessor == null ) _accessor = InGameScene.GetInGameSceneAccessor();
            _accessor.InGameSceneInstance.NbDestinationZoneAndSpawnPointAwakenButNotStarted = value;
            // When the count reaches zero, every zone has registered, so shoot spots can be
            // totalled and the startup countdown begun. This goes through Instance, which needs
            // Awake to have stored this manager in the accessor first.
            if (value == 0)
            {
				// waiting for all destination zones and spawn point to start
				Instance._totalNumberOfShootSpots = 0;
				foreach(DestinationZone dz in Instance._destinationZones)
				{
					// An exact type test, so subclasses of ShootZone do not add to the total.
					if (dz.GetType() == typeof(ShootZone))
						Instance._totalNumberOfShootSpots += dz.AvailablePositionCount;
				}
                Instance._timeAccuBeforeSceneIsReady = 0f;
            }
        }
    }
	
	public bool SceneIsReady
	{
		get { return _sceneIsReady; }
	}
	
	#endregion

	#region Wave Manager Cycle
	
	public static WaveManager Instance { 
		get {
			return _accessor == null ? null : _accessor.InGameSceneInstance.WaveManagerInstance;
		} 
	}
	
	public static event WaveManager.MissionHasFinished MissionHasFinishedEvent;
	public static event WaveManager.MissionHasFinished RescueTeamHasStartedEvent;
	public static event WaveManager.MissionHasFinished RescueTeamHasFinishedEvent;
	public static event WaveManager.MissionHasFinished MissionHasReallyFinishedEarlyEvent;
	public static event WaveManager.MissionHasFinished MissionHasReallyFinishedEvent;

	public static event WaveManager.ContinueHasBeenUsed MissionHasBeenSurrendered;
	public static event WaveManager.ContinueHasBeenUsed ContinueHasBeenUsedEvent;
	public static event WaveManager.ContinueHasBeenUsed ContinueHasBeenUsedAndFreezeDelayHavePassedEvent;

	public delegate void MissionHasFinished( bool bVictory, MissionDescription missionDescription );
	public delegate void ContinueHasBeenUsed();

	[SerializeField]
	private GameplayTimer _rescueTeamTimer = new GameplayTimer();
	public float RescueTeamTimerRatio
	{
		get { return _rescueTeamTimer.timerRatio; }
	}
	
	public bool WaitingForRescueTeam
	{
		get { return _rescueTeamTimer.inTimer; }
	}
	
	private bool _rescueTeamTimerEnd;
	private bool _cameraAnimationEnd;

	public bool MissionIsFinished
	{
		get { return _hasAlreadyHandleVictoryOrGameOver; }
	}

	private bool _continueHasBeenUsedDuringThisMission = false;
	
    void Awake()
    {
		// The manager must be stored in the accessor before the counter increment below, because
		// the counter setter reaches this object through Instance.
		_accessor = _accessor ?? InGameScene.GetInGameSceneAccessor();
		_accessor.InGameSceneInstance.WaveManagerInstance = this;
		
		InGameScene.StartExitInGameSceneEvent += OnStartExitScene;
        Character.SomethingHappenToAnyCharacter += ACharacterHasDied;
        Crate.RewardHasBeenEarnedEvent += ACrateRewardHasBeenEarned;

        NbDestinationZoneAndSpawnPointAwakenButNotStarted++;
        // Creates an empty set for every spawn point type, so registerASpawnPoint and
        // GetASpawnPoint can index spawnPoints by any type without a missing-key check.
        foreach (var t in Enum.GetValues(typeof(SpawnPoint.ESpawnPointType))) {
            spawnPoints[(SpawnPoint.ESpawnPointType)t] = new HashSet<SpawnPoint>();
        }
        
		SpawnPoint.spawnPointIsAvailableEvent += SpawnPointIsAvailable;
		// make sure each difficuly/world is only awarded X number of war goodies
		int countWarGoodies;
		// The war goody count is stored per level name. A missing value counts as zero, so a new
		// level allows goodies until the stored maximum is reached.
		if(!Game.UserSettings.Instance.GetStoredValue(Game.EEnvDict.Prod,"NumberOfEarnedWarGoodyIn"+LoadingSceneManager.CurrentLevelName,out countWarGoodies))
		{
			countWarGoodies = 0;
		}
		_maxNumberOfWarGoodyHasAlreadyBeenEarnedThisLevel = countWarGoodies < StaticGameData.maxNumberOfWarGoodyPerLevel;

	}
	
	/// <summary>
	/// Removes the handlers on static and singleton events so they do not call into this manager
	/// after the scene is left. It also removes itself from the exit event.
	/// </summary>
	void OnStartExitScene()
	{	
        Character.SomethingHappenToAnyCharacter -= ACharacterHasDied;
        Crate.RewardHasBeenEarnedEvent -= ACrateRewardHasBeenEarned;
		SpawnPoint.spawnPointIsAvailableEvent -= SpawnPointIsAvailable;
		Bunker.Instance.HitPointHasChanged -= BunkerHitPointsChanged;
		InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;
	}

	/// <summary>
	/// Only the "sponsored" and "premium" application types enable bonus pattern categories; a
	/// missing variable disables them.
	/// </summary>
	void Start () {

		///--------------
		/// First verify sponsored/premium variables:
		if( BuildConfigVariables.Instance != null && BuildConfigVariables.Instance.ContainsVariable("valbezo.application.type") )
		{
			string appType = BuildConfigVariables.Instance["valbezo.application.type"];
			_useSponsoredWaves = appType.Equals("sponsored") || appType.Equals("premium");
		}
		else
		{
			Debug.LogWarning("There is no \"valbezo.application.type\" in the BuildConfigVariables. Defaulting to false.");
			_useSponsoredWaves = false;
		}
		///---------------
		
		//Get the waveList
		var missionType = EMission.E_MISSION_EASY;
		// A tutorial mission takes priority over the mission requested in MissionVariables; with
		// neither present the easy mission is used.
		if (TutoManager.Instance != null && TutoManager.Instance.MissionIsATuto) {
			missionType = EMission.E_MISSION_TUTO;
		} else if (MissionVariables.Instance != null) {
			missionType = MissionVariables.Instance.nextMission;
		}


		if( missions.Count <= 0 )
		{
			Debug.LogError("[WaveManager] no mission defined at all!!!");
			return;
		}
		else if (missions.Count > 0 && missions.Count < (int)missionType + 1)
		{
			Debug.LogError("[WaveManager] no mission defined for " + missionType + " defaulting to " + EMission.E_MISSION_EASY);
			missionType = EMission.E_MISSION_EASY;
		}
		_currentMission = missions[(int)missionType];
		// Stored back so the description matches the type actually chosen, including after a
		// fallback.
		_currentMission.missionType = missionType;
		
		_poolManager = GetComponent<CharacterPoolManager>();
		_poolManager.AddOverridableCharacterAttributes(this.CharacterOverridedAttributes, missionType);
		
		// Patterns must be loaded before queueing, because AddPatternCategoryListToTheWaveList
		// reads _patterns by category.
		LoadAllPatternsNeededForTheCurrentMission();
		AddPatternCategoryListToTheWaveList(_currentMission.startWavePatternCategories);
		
		if (Bunker.Instance != null) {
			Bunker.Instance.HitPointHasChanged += BunkerHitPointsChanged;
		}
		
		_rescueTeamTimer.Init();
		
		// Balances the increment in Awake. If every zone has already started, this makes the count
		// zero and starts the readiness countdown.
		NbDestinationZoneAndSpawnPointAwakenButNotStarted--;
	}
	
	/// <summary>
	/// Skips the rescue and camera phase and raises the final finished events straight away as a
	/// defeat.
	/// </summary>
	public void SurrenderMission()
	{
		_victory = false;
		if( MissionHasBeenSurrendered != null ) MissionHasBeenSurrendered();
		HandleReallyVictoryOrGameOver();
	}

	void Update () {

		// scene is ready?
		if( _timeAccuBeforeSceneIsReady >= 0f )
		{
			float dt = Time.deltaTime;
			_timeAccuBeforeSceneIsReady += dt;
			if( _timeAccuBeforeSceneIsReady >= 10f || (_timeAccuBeforeSceneIsReady >= 2f && dt <= 0.07f && _previousFrameTime <= 0.07f) )
			{
				_timeAccuBeforeSceneIsReady = -1f;
				
				// Scripted tutorials hold the first wave until LaunchWave is called from outside.
				if( TutoManager.Instance != null && TutoManager.Instance.MissionIsScripted )
				{
					Debug.Log( "[WaveManager] The mission is " + CurrentMissionType + " waiting for a manual launch because of a tuto mission TutoManager." );
					_isWaitingForManualNexWave = true;
				}
				else
				{
					Debug.Log( "[WaveManager] The mission is " + CurrentMissionType + " launching the first wave right away." );
					Instance.LaunchNextWave(null);
				}
				
				_sceneIsReady = true;
				if(SceneIsReadyEvent != null) SceneIsReadyEvent.Invoke();
				if(LateSceneIsReadyEvent != null) LateSceneIsReadyEvent.Invoke();
			} 
			_previousFrameTime = dt;
		}

		// Pausing stops both timers, the victory checks and every wave update.
		if( InGameScene.Paused ) return;
		
		_freezeAfterContinue.Update();
		
		_rescueTeamTimer.Update();
		
		// A true result means the mission has ended or is frozen after a Continue, so waves are
		// not updated.
		if(CheckVictoryConditions()) return;
		
		foreach( Wave wave in _activeWaves )
		{
			wave.Update();
		}
		// Applies the removals and additions that waves requested during the loop above, now that
		// iteration over the set is over.
		foreach( Wave wave in _toBeRemovedWaves )
		{
			_activeWaves.Remove(wave);
		}
		_toBeRemovedWaves.Clear();

		foreach( Wave wave in _toBeAddedWaves )
		{
			_activeWaves.Add(wave);
		}
		_toBeAddedWaves.Clear();
	}
	
	/// <summary>
	/// Starts at float.MaxValue, so the first measured frame can never count as the fast previous
	/// frame in the readiness test.
	/// </summary>
	private float _previousFrameTime = float.MaxValue;
	
	void BunkerHitPointsChanged( Hittable obj )
	{
		_bunkerIsAlive = obj.IsAlive;
	}
	
	#endregion

	#region State machine
	
	/// <summary>
	/// Returns true whenever waves must not advance: the mission has ended, a post-continue freeze
	/// is running, or a result was decided during this call. The bunker's death is checked before
	/// any victory condition. Endless missions have no case here, so they end only on defeat or
	/// surrender.
	/// </summary>
	private bool CheckVictoryConditions()
	{
		if( _hasAlreadyHandleVictoryOrGameOver || _frozenAfterContinue ) return true;

		if( !_bunkerIsAlive )
		{
			HandleVictoryOrGameOver( false );
			return true;
		}
		
		switch( _currentMission.victoryCondition )
		{
			case EVictoryCondition.E_VICTORY_CONDITION_COLLECTED_MONEY:
				if( ScoreManager.Instance.NbDollarsEarnedThisMission >= _currentMission.victoryConditionAmount )
				{
					HandleVictoryOrGameOver( true );
					return true;
				}
				break;
			case EVictoryCondition.E_VICTORY_CONDITION_TIME:
				if( ScoreManager.Instance.MissionTime >= _currentMission.victoryConditionAmount )
				{
					HandleVictoryOrGameOver( true );
					return true;
				}
				break;
			// Won once the start waves have run out and every spawned enemy is gone.
			case EVictoryCondition.E_VICTORY_CONDITION_END_START_WAVE:
				if( _lastWaveHasBeenLaunched && activeEnemies.Count == 0 )
				{
					HandleVictoryOrGameOver( true );
					return true;
				}
				break;
		}
		return false;
	}
	
	public void HandleVictoryOrGameOverDebug( bool victory )
	{
		HandleVictoryOrGameOver(victory);
	}
	
	/// <summary>
	/// Begins the result sequence and blocks further checks through
	/// _hasAlreadyHandleVictoryOrGameOver. A defeat in a losable mission waits for both the rescue
	/// timer and the camera before the final events; any other result goes to the final events as
	/// soon as the camera finishes.
	/// </summary>
	private void HandleVictoryOrGameOver( bool victory )
	{
		_victory = victory;
		_hasAlreadyHandleVictoryOrGameOver = true;
		if( MissionHasFinishedEvent != null ) MissionHasFinishedEvent(victory, _currentMission);
		
		HUDInGameBFFControl.Instance.GetComponent<HUDInGameOnScreenIcons>().DisplayBorderIcons = false;
		CameraController.Instance.GetComponent<TouchInputController>().EnableCameraInputs(false);
		
		// A cutscene is played only when the camera's animation has a clip with this
		// level-specific name; otherwise the camera moves to the bunker.
		string cutsceneName = "CutScene"+LoadingSceneManager.CurrentLevelName;
		if( !victory && (TutoManager.Instance == null || !TutoManager.Instance.MissionIsNotLoosable) )
		{
			_rescueTeamTimerEnd = false;
			_cameraAnimationEnd = false;
			_rescueTeamTimer.timerEndedEvent += HandleRescueTeamEndTimer;
			_rescueTeamTimer.StartTimer();
			if( RescueTeamHasStartedEvent != null ) RescueTeamHasStartedEvent(victory, _currentMission);
			if( CameraController.Instance.animation[cutsceneName] != null )
			{
				CameraController.Instance.PlayCutscene(cutsceneName, HandleCameraAnimationEnd);
			}
			else
			{
				CameraController.Instance.MoveTo(Bunker.Instance.transform.position, HandleCameraAnimationEnd);
			}
		}
		else
		{
			if( CameraController.Instance.animation[cutsceneName] != null )
			{
				CameraController.Instance.PlayCutscene(cutsceneName, HandleReallyVictoryOrGameOver);
			}
			else
			{
				CameraController.Instance.MoveTo(Bunker.Instance.transform.position, HandleReallyVictoryOrGameOver);
			}
		}
	}
	
	private void HandleRescueTeamEndTimer()
	{
		_rescueTeamTimerEnd = true;
		_rescueTeamTimer.timerEndedEvent -= HandleRescueTeamEndTimer;
		
		if( RescueTeamHasFinishedEvent != null ) RescueTeamHasFinishedEvent(_victory, _currentMission);
		HandleRescueTeamEndTimerOrCameraAnimationEnd();
	}
	
	private void HandleCameraAnimationEnd()
	{
		_cameraAnimationEnd = true;
		HandleRescueTeamEndTimerOrCameraAnimationEnd();
	}
	
	/// <summary>
	/// Called by both the timer and the camera callbacks, and proceeds only once both have ended.
	/// The flag check stops it from finishing a mission that Continue has already resumed.
	/// </summary>
	private void HandleRescueTeamEndTimerOrCameraAnimationEnd()
	{
		if( _rescueTeamTimerEnd && _cameraAnimationEnd && _hasAlreadyHandleVictoryOrGameOver ) HandleReallyVictoryOrGameOver();
	}
	
	/// <summary>
	/// Raises the early event before the main one, so subscribers to the early event run first. The
	/// achievement is unlocked only for a victory after at least one Continue.
	/// </summary>
	private void HandleReallyVictoryOrGameOver()
	{
		if( _victory && _continueHasBeenUsedDuringThisMission && AchievementsLeaderboards.instance != null ) AchievementsLeaderboards.instance.UnlockAchievements(E_ACHIEVEMENTS.E_ACHIEVEMENT_04);
		
		if( MissionHasReallyFinishedEarlyEvent != null ) MissionHasReallyFinishedEarlyEvent(_victory, _currentMission);
		if( MissionHasReallyFinishedEvent != null ) MissionHasReallyFinishedEvent(_victory, _currentMission);
	}
	
	/// <summary>
	/// Only valid after a defeat in a losable mission. The bunker comes back through
	/// ResurectWithRatio(0.3f), the rescue timer and its handler are cancelled, and a freeze timer
	/// keeps waves and victory checks paused until ContinueFreezeHasEnded.
	/// </summary>
	public void Continue()
	{
		if( !_hasAlreadyHandleVictoryOrGameOver )
		{
			Debug.LogError("[WaveManager] You are trying to continue an unfinished mission!");
			return;
		}
		
		if (_victory) {
			Debug.LogError("[WaveManager] You are trying to continue a victorious mission!");
			return;
		}
		
		if( TutoManager.Instance != null && TutoManager.Instance.MissionIsNotLoosable )
		{
			Debug.LogError("[WaveManager] You are trying to continue a tutorial mission!");
			return;
		}
		
		HUDInGameBFFControl.Instance.GetComponent<HUDInGameOnScreenIcons>().DisplayBorderIcons = true;
		CameraController.Instance.GetComponent<TouchInputController>().EnableCameraInputs(true);
		
		CameraController.Instance.StopCutscene();
		_hasAlreadyHandleVictoryOrGameOver = false;
		Bunker.Instance.ResurectWithRatio(0.3f);
		_rescueTeamTimer.Stop();
		_rescueTeamTimer.timerEndedEvent -= HandleRescueTeamEndTimer;
		CameraController.Instance.StopCutscene();
		
		_continueHasBeenUsedDuringThisMission = true;
		if(ContinueHasBeenUsedEvent != null) ContinueHasBeenUsedEvent();
		
		_frozenAfterContinue = true;
		_freezeAfterContinue.timerEndedEvent += ContinueFreezeHasEnded;
		_freezeAfterContinue.StartTimer();
		
		RescueTeam.Instance.LaunchFx();
	}
	
	private void ContinueFreezeHasEnded()
	{
		_freezeAfterContinue.timerEndedEvent -= ContinueFreezeHasEnded;
		if(ContinueHasBeenUsedAndFreezeDelayHavePassedEvent != null) ContinueHasBeenUsedAndFreezeDelayHavePassedEvent();
		
		_frozenAfterContinue = false;
		
		RescueTeam.Instance.StopFx();
	}
	
	public void LaunchWave()
	{
		LaunchNextWave(null);
	}
	
	/// <summary>
	/// A null sender means a launch from Update or LaunchWave. A non-null sender is a wave whose
	/// trigger fired, and the handler that brought the call here is removed first, so each wave
	/// triggers at most one launch.
	/// </summary>
	private void LaunchNextWave(Wave sender)
	{
		_firstWaveHasBeenLaunched = true;
		if (sender != null)
		{
			if (sender.nextWaveCondition == Wave.ENextWaveCondition.E_NEXT_WAVE_CONDITION_NOT_ANYONE_LEFT)
			{
				notAnyoneLeft -= LaunchNextWave;
			}
			else if (sender.nextWaveCondition == Wave.ENextWaveCondition.E_NEXT_WAVE_CONDITION_MANUAL)
			{
				Debug.LogError("[WaveManager] A wave is triggering a manual condition! Should not happen!");
			}
			else
			{
				sender.TriggerEvent -= LaunchNextWave;
			}
			
			if (sender.CanBeDisposed)
			{
				_toBeRemovedWaves.Add(sender);
			} 
		} else if( _isWaitingForManualNexWave ) {
			_isWaitingForManualNexWave = false;
		}

		// When the queue is empty, a start-waves-only mission records that its last wave is out
		// and stops. Any other mission refills the queue with a new random pick from the loop
		// categories.
		if (_waveList.Count <= 0)
		{
			if (_currentMission.victoryCondition == EVictoryCondition.E_VICTORY_CONDITION_END_START_WAVE)
			{
				_lastWaveHasBeenLaunched = true;
				return;
			} 
			else 
			{
				AddPatternCategoryListToTheWaveList(_currentMission.loopWavePatternCategories);
			}

		} 
		if (_waveList.First == null) {
			Debug.LogWarning("[Wave] Something is wrong with waves, empty list");
			return;
		}
		Wave wave = _waveList.First.Value;
		_waveList.RemoveFirst();
		// Added through the pending list because this can run inside Update's loop over the active
		// waves.
		_toBeAddedWaves.Add(wave);
		wave.WaveEndEvent += WaveIsFinished;
		// Chooses how this wave will start the next one: a manual call, its trigger once no enemy
		// is left, or its trigger alone.
		if (wave.nextWaveCondition == Wave.ENextWaveCondition.E_NEXT_WAVE_CONDITION_MANUAL )
		{
			_isWaitingForManualNexWave = true;
		}
		else if (wave.nextWaveCondition == Wave.ENextWaveCondition.E_NEXT_WAVE_CONDITION_NOT_ANYONE_LEFT)
		{
			wave.TriggerEvent += WaitForNoOneLeft;
		} 
		else
		{
			wave.TriggerEvent += LaunchNextWave;
		}
		
		currentWave = wave;
		// The first available spawn point in the wave's preferred type order. With none, the wave
		// waits in line, and the characters it tries to spawn meanwhile are reported as having no
		// spawn point.
		SpawnPoint sp = GetASpawnPoint(currentWave.preferedSpawnPointOrder);
		if (sp != null)
		{
			sp.SpawnWave(currentWave);
		} else {
			_waitingWaveList.AddLast(currentWave);
			currentWave.WaveSpawnEvent += characterInWaitingPool;
			currentWave.WaveEndEvent += characterInWaitingPoolHasFinished;
		}
		currentWave.Start();
	}
	
	/// <summary>
	/// If enemies remain, the launch is put off until ACharacterHasDied raises notAnyoneLeft. That
	/// later call passes currentWave as the sender, not this wave.
	/// </summary>
	private void WaitForNoOneLeft(Wave sender)
	{
		if (activeEnemies.Count > 0)
		{
			notAnyoneLeft += LaunchNextWave;
		} 
		else
		{
			LaunchNextWave(sender);
		}
	}
	
	/// <summary>
	/// Returns the first available spawn point of the earliest listed type, or null. Within one
	/// type the HashSet's order decides which point is picked.
	/// </summary>
	private SpawnPoint GetASpawnPoint (List<SpawnPoint.ESpawnPointType> spawnPointTypeOrder) {
		SpawnPoint sp = null;
		foreach (SpawnPoint.ESpawnPointType spt in spawnPointTypeOrder) {
			HashSet<SpawnPoint> typedSpawnPoints = spawnPoints[spt];
			foreach (SpawnPoint tsp in typedSpawnPoints) {
				if(tsp.SpawnPointState == SpawnPoint.ESpawnPointState.E_SPAWN_POINT_STATE_AVAILABLE)
				{
					sp = tsp;
					break;
				}
			}
			if (sp != null) {
				break;
			}
		}
		return sp;
	}
	

	private void WaveIsFinished (Wave sender) {
		sender.WaveEndEvent -= WaveIsFinished;
		if (sender.CanBeDisposed)
		{
			_toBeRemovedWaves.Add(sender);
		}
	}
	
	/// <summary>
	/// Waiting waves that finished without ever spawning are dropped from the front. Then only the
	/// oldest remaining wave gets this spawn point, and its waiting-pool handlers are removed.
	/// </summary>
	private void SpawnPointIsAvailable (SpawnPoint sp) {
		while (_waitingWaveList.Count > 0 && _waitingWaveList.First.Value.Finished)
		{
			_waitingWaveList.RemoveFirst();
		}
		if (_waitingWaveList.Count > 0)
		{
			_waitingWaveList.First.Value.WaveSpawnEvent -= characterInWaitingPool;
			_waitingWaveList.First.Value.WaveEndEvent -= characterInWaitingPoolHasFinished;
			sp.SpawnWave(_waitingWaveList.First.Value);
			_waitingWaveList.RemoveFirst();
		} 
	}
	
	private void AddPatternCategoryListToTheWaveList(List<WavePatternCategory> patternCategoryList) 
	{
		foreach( WavePatternCategory patternCatdescription in patternCategoryList )
		{
			// Each category must already be a key in _patterns, which
			// LoadAllPatternsNeededForTheCurrentMission fills from the same mission lists, and
			// must hold at least one pattern for the random pick.
			if( !patternCatdescription.bonusPattern || _useSponsoredWaves )
			{
				string category = patternCatdescription.category;
				List<List<Wave>> category_patterns = _patterns[category];
				
				// get a random pattern
				List<Wave> sub_pattern = category_patterns[UnityEngine.Random.Range(0, category_patterns.Count)];
				
				// add each wave constructor from the pattern to the wave list
				foreach( Wave waveConstructor in sub_pattern )
				{
					// A new Wave is built from each template, so the loaded patterns can be reused
					// when loop categories are queued again.
					_waveList.AddLast(new Wave(waveConstructor, patternCatdescription.spawnAndDestinationTemplate, patternCatdescription.characterType));
				}
			}
		}
	}
	
 	/// <summary>
 	/// Collects the distinct categories of the start and loop lists. Every listed resource path
 	/// that begins with a category is loaded as one pattern, and each pattern's waves are converted
 	/// into templates.
 	/// </summary>
 	private void LoadAllPatternsNeededForTheCurrentMission() 
	{
		HashSet<string> allPatternNeeded = new HashSet<string>();
		// get all necessary pattern
		if (_currentMission.startWavePatternCategories.Count > 0) 
		{
			foreach (WavePatternCategory description in _currentMission.startWavePatternCategories) 
			{
				allPatternNeeded.Add(description.category);
			}
		}
		foreach (WavePatternCategory description in _currentMission.loopWavePatternCategories) 
		{
			allPatternNeeded.Add(description.category);
		}
		
		if (allPatternNeeded.Count == 0)
		{
			Debug.LogError("[WaveManager] No patterns for this mission!");
			return;
		}

		// get directory path of the pattern list
		string s = allPatternNeeded.First();
		// Finds the position just past the third '/' of the first category: for "a/b/c/d" that is
		// 6, which leaves "d". The same offset is used for every path, so every category is
		// assumed to share that prefix depth.
		int indexOfDirectoryToSearchFor = s.IndexOf('/', s.IndexOf('/', s.IndexOf('/') + 1) + 1) + 1;

		Object objectPatternList = Resources.Load("Waves/WavePatterns/WavePatternList");
		FileNameList patternListObject = objectPatternList as FileNameList;

		if( patternListObject == null ) return;

		// for each pattern
		foreach (string sDirectoryPath in allPatternNeeded)
		{
			List<List<Wave>> pattern = new List<List<Wave>>();
			// for each path of patterns that match 
			foreach (
				string wavePatternPath in patternListObject.fileNameList.FindAll(fileName => fileName.StartsWith(sDirectoryPath))) 
			{
				string wavePatternPathForResourceLoad = wavePatternPath.Replace("\\", "/");
				wavePatternPathForResourceLoad = wavePatternPathForResourceLoad.Substring(indexOfDirectoryToSearchFor);

				Object objectWavePattern = Resources.Load(wavePatternPathForResourceLoad);
				WavePattern patternObject = objectWavePattern as WavePattern;
				List<Wave> subPattern = new List<Wave>();
				// A path that does not load as a WavePattern still adds an empty pattern, so a
				// random pick can return no waves.
				if (patternObject) 
				{
					// for each wave constructor
					foreach (var waveConstructor in patternObject.waveList) 
					{
						subPattern.Add(Wave.FromWaveConstructor(waveConstructor));
					}
				} 
				else 
				{
					Debug.LogWarning("[Wave] pattern undefined ");
				}
				pattern.Add(subPattern);
			}
			_patterns.Add(sDirectoryPath, pattern);
			Resources.UnloadUnusedAssets();
		}
	}
	
	/// <summary>
	/// Links each new zone to every spawn point already registered. Together with
	/// registerASpawnPoint this links every zone and point pair whatever order they register in.
	/// </summary>
	public void registerADestinationZone(DestinationZone dz)
	{
		_destinationZones.Add(dz);
		foreach (HashSet<SpawnPoint> spawnPointsSameType in spawnPoints.Values) 
		{
			foreach (SpawnPoint sp in spawnPointsSameType) 
			{
				sp.registerADestinationZone(dz);
			}
		}
	}
	
	public void registerASpawnPoint(SpawnPoint sp) 
	{
		spawnPoints[sp.SpawnPointType].Add(sp);
		foreach( DestinationZone dz in _destinationZones )
		{
			sp.registerADestinationZone(dz);
		}
	}
	
	/// <summary>
	/// Tracks the instance against its pool so it can be returned on death. A null instance from an
	/// empty pool is returned untracked.
	/// </summary>
	public GameObject GetACharacter( Character.ECharacterType eCharacterType )
	{
		Pool pool = _poolManager.GetPool(eCharacterType);
		GameObject newCharacter = pool.GetInstance();
		if(newCharacter != null)
		{
			activeEnemies.Add(newCharacter, pool);
		}
		
		return newCharacter;
	}
	
	/// <summary>
	/// Only a final death frees the character; other event types are ignored. The character must
	/// have come from GetACharacter, because the dictionary lookup needs its pool entry.
	/// </summary>
	private void ACharacterHasDied (GameObject character, Character.ECharacterEventType eEventType) {
		if(eEventType == Character.ECharacterEventType.E_CHARACTER_EVENT_REALLY_DIED)
		{
			character.GetComponent<Character>().controller.SetNextController(null);
			activeEnemies[character].DisposeInstance(character);
			activeEnemies.Remove(character);
			
			if (activeEnemies.Count == 0 && notAnyoneLeft != null)
			{
				notAnyoneLeft(currentWave);
			}
		}
	}
	
	public bool CanGiveAWarGoody
	{
		get { return (!_aWarGoodyHasAlreadyBeenEarnedThisMission && _maxNumberOfWarGoodyHasAlreadyBeenEarnedThisLevel); }	
	}
	
	
	/// <summary>
	/// Each earned goody raises the level's stored count and recomputes the level flag, e.g. with a
	/// max of 3 the flag turns false when the count reaches 3.
	/// </summary>
	private void ACrateRewardHasBeenEarned(Crate sender, CratePattern.ERewardType eRewardType, int amount)
	{
		if (eRewardType == CratePattern.ERewardType.REWARD_TYPE_WAR_GOODIES) 
		{
			_aWarGoodyHasAlreadyBeenEarnedThisMission = true;
			int countWarGoodies;
			if(!Game.UserSettings.Instance.GetStoredValue(Game.EEnvDict.Prod,"NumberOfEarnedWarGoodyIn"+LoadingSceneManager.CurrentLevelName,out countWarGoodies))
			{
				countWarGoodies = 0;
			}
			++countWarGoodies;
			Game.UserSettings.Instance.SetStoredValue(Game.EEnvDict.Prod,"NumberOfEarnedWarGoodyIn"+LoadingSceneManager.CurrentLevelName,countWarGoodies);
			_maxNumberOfWarGoodyHasAlreadyBeenEarnedThisLevel = countWarGoodies < StaticGameData.maxNumberOfWarGoodyPerLevel;
		}
	}

	#endregion
	
	#region Gizmos
	
	/// <summary>
	/// Draws a sphere at each registered spawn point and destination zone, with a line to it from
	/// the manager.
	/// </summary>
	void OnDrawGizmosSelected() {
		foreach (var spawnPointTypeList in spawnPoints)
		{
			foreach (var spawnPoint in spawnPointTypeList.Value)
			{
				Gizmos.color = gizmoSpawnPointRayColor;
				Vector3 pos = spawnPoint.transform.position;
				Gizmos.DrawWireSphere(pos, gizmoSphereSize);
				Gizmos.DrawLine(transform.position, pos);
			}
		}
		foreach (DestinationZone dz in _destinationZones)
		{
			Gizmos.color = gizmoDestinationZoneRayColor;
			Vector3 pos = dz.transform.position;
			Gizmos.DrawWireSphere(pos, gizmoSphereSize);
			Gizmos.DrawLine(transform.position, pos);
		}
	}
	
	void OnDrawGizmos () {
		Gizmos.DrawIcon(transform.position ,"WaveManager.png",false);
	}
	
	#endregion

	void characterInWaitingPoolHasFinished(Wave sender) {
		sender.WaveSpawnEvent -= characterInWaitingPool;
		sender.WaveEndEvent -= characterInWaitingPoolHasFinished;
	}
	
	/// <summary>
	/// Logs one no-spawn-point entry for each character the waiting wave tried to spawn.
	/// </summary>
	void characterInWaitingPool (Wave sender, int nbChar) {
		for(int i = 0; i < nbChar; ++i)
		{
			characterNotSpawned(sender, ENotSpawnedCause.E_NOT_SPAWNED_CAUSE_NO_SPAWNPOINT);
		}
	}
	
	/// <summary>
	/// Public so other spawn code can report failures. It only logs, and only when
	/// showDebugLogForNoSpawnReason is set.
	/// </summary>
	public void characterNotSpawned (object sender, ENotSpawnedCause because) {
		if(showDebugLogForNoSpawnReason)
		{
			switch(because)
			{
				case ENotSpawnedCause.E_NOT_SPAWNED_CAUSE_EMPTY_POOL:
					Debug.Log("A character has not been spawned because its pool is empty ( from " + sender + " ).");
					break;
				case ENotSpawnedCause.E_NOT_SPAWNED_CAUSE_NO_SHOOTZONE:
					Debug.Log("A character has not been spawned because no shoot zone has been found for him ( from " + sender + " ).");
					break;
				case ENotSpawnedCause.E_NOT_SPAWNED_CAUSE_NO_SPAWNPOINT:
					Debug.Log("A character has not been spawned because its wave has not been assign a spawn point.");
					break;
			}
		}
	}
}

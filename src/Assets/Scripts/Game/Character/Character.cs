/*
 * Gives each enemy character its health-based visuals, death and end-game animation choices, and a
 * registry of its state controllers, and turns hits and deaths into animations, effects and
 * controller switches. `Character.Awake` finds the named animation child, builds a
 * `ControllerManager` over the `AbstractCharacterController` components on the same object and
 * initialises the property blocks that parse their comma-separated animation lists. At any moment
 * at most one controller is enabled. `SpecificHit` and `SpecificDeath` pick animations from the
 * current state and ammo type, update the healthy or destroyed visuals and spawn pooled hit
 * effects. A mission-finished event moves any character that is not dying into the end-game
 * controller.
 */
using Valbezo.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class HitProperties
{
    /// <summary>
    /// Comma-separated clip names. An entry written as "[TAG]Name" becomes the death clip for that
    /// ammo type, and entries without a tag are the random fallback pool.
    /// </summary>
    [SerializeField]
    string _deathAnimationNames = "Death_Bullet,[E_INCENDIARY]Death_Napal_Stand"; // separate names with ','
    List<string> _deathAnimationNamesList = new List<string>();
    Dictionary<AmmoType,string> _deathAnimationNamesDictionary = new Dictionary<AmmoType,string>();


    [SerializeField]
    List<ParticleSystem> _particlesToLaunch = new List<ParticleSystem>();
    [SerializeField]
    float _hitPointStateRatio = .5f;
    [SerializeField]
    public GameObject _healthyState = null;
    [SerializeField]
    public GameObject _destructionState = null;

    public GameObject hitPrefab = null;
    public GameObject fatalHitPrefab = null;

    /// <summary>
    /// Chooses among three bands: at or below 0 (death), at or below `_hitPointStateRatio`
    /// (destroyed) and above it (fine). With the default 0.5, a ratio of 0.3 takes the destroyed
    /// branch. The healthy and destroyed objects are swapped only when both are assigned, and the
    /// death band leaves them as they are.
    /// </summary>
    public void MatchState(float currentHitPointRatio)
    {
        if (currentHitPointRatio <= 0)
        {
            // Death
            if (_particlesToLaunch.Count > 0)
            {
                foreach (var particle in _particlesToLaunch)
                {
                    if (particle != null)
                    {
                        particle.Stop();
                    }
                }
            }

        }
        else if (currentHitPointRatio <= _hitPointStateRatio)
        {
            // Destroyed
            if (_healthyState != null && _destructionState != null)
            {
                _healthyState.SetActive(false);
                _destructionState.SetActive(true);
            }

            if (_particlesToLaunch.Count > 0)
            {
                foreach (var particle in _particlesToLaunch)
                {
                    if (particle != null)
                    {
                        particle.Play();
                    }
                }
            }
        }
        else
        {
            // Fine
            if (_healthyState != null && _destructionState != null)
            {
                _healthyState.SetActive(true);
                _destructionState.SetActive(false);
            }
            if (_particlesToLaunch.Count > 0)
            {
                foreach (var particle in _particlesToLaunch)
                {
                    if (particle == null)
                    {
                        // Here a null particle entry is logged. The other two branches skip null
                        // entries without logging.
                        Debug.LogWarning("[Char] ParticlesToLaunch is undefined ! " + ToString());
                    }
                    else
                    {
                        particle.Stop();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tagged clips win for their ammo type. Any other ammo type gets a random untagged name, since
    /// the integer `Random.Range` excludes its upper bound (indices 0 to Count-1). If every entry
    /// is tagged, the fallback list is empty and the index lookup throws.
    /// </summary>
    public string DeathAnimationName(AmmoType eAmmoType)
    {
        if (_deathAnimationNamesDictionary.ContainsKey(eAmmoType))
        {
            return _deathAnimationNamesDictionary[eAmmoType];
        }
        return _deathAnimationNamesList[UnityEngine.Random.Range(0,_deathAnimationNamesList.Count)];
    }

    /// <summary>
    /// Must run before `DeathAnimationName`, which reads the list and dictionary it fills. With the
    /// default string, the list first holds "Death_Bullet" and "[E_INCENDIARY]Death_Napal_Stand".
    /// Splitting the second on ']' gives "[E_INCENDIARY" and "Death_Napal_Stand", so E_INCENDIARY
    /// maps to Death_Napal_Stand. The removal then leaves only "Death_Bullet". A second entry with
    /// the same tag makes `Dictionary.Add` throw.
    /// </summary>
    public void Init()
    {
        _deathAnimationNamesList.AddRange(_deathAnimationNames.Split(','));
        List<string> list = _deathAnimationNamesList.FindAll(s => s.StartsWith("["));
        foreach (var str in list)
        {
            string[] tagSplit = str.Split(']');
            if (tagSplit[0]=="[E_INCENDIARY")
            {
                _deathAnimationNamesDictionary.Add(AmmoType.E_INCENDIARY, tagSplit[1]);
            }
            else
            {
                Debug.LogError("Unknown Tag \""+tagSplit[0]+"\", ignoring");
            }
        }
        
        // Tagged entries must not stay in the random pool, or a tag prefix could be returned as a
        // clip name.
        _deathAnimationNamesList.RemoveAll(s => s.StartsWith("["));
    }
}

/// <summary>
/// Holds comma-separated clip lists for end-of-mission animations. Each getter returns a random
/// entry and works only after `Init` has split the strings.
/// </summary>
[Serializable]
public class EndGameProperties
{
    [SerializeField]
    string _defeatAnimationName = "WC_To_Walk";
    List<string> _defeatAnimationNamesList = new List<string>();

    [SerializeField]
    string _victoryAnimationName = "WC_To_Walk";
    List<string> _victoryAnimationNamesList = new List<string>();

    [SerializeField]
    string _rescueTeamAnimationName = "Sneeze";
    List<string> _rescueAnimationNamesList = new List<string>();



    public string DefeatAnimationName
    {
        get
        {
            return _defeatAnimationNamesList[UnityEngine.Random.Range(0, _defeatAnimationNamesList.Count)];
        }
    }
    public string VictoryAnimationName
    {
        get
        {
            return _victoryAnimationNamesList[UnityEngine.Random.Range(0, _victoryAnimationNamesList.Count)];
        }
    }
    public string RescueTeamAnimationName
    {
        get
        {
            return _rescueAnimationNamesList[UnityEngine.Random.Range(0, _rescueAnimationNamesList.Count)];
        }
    }

    public void Init()
    {
        _defeatAnimationNamesList.AddRange(_defeatAnimationName.Split(','));
        _victoryAnimationNamesList.AddRange(_victoryAnimationName.Split(','));
        _rescueAnimationNamesList.AddRange(_rescueTeamAnimationName.Split(','));
    }

}

/// <summary>
/// Keeps one component per concrete controller type, keyed by exact runtime type, so asking with a
/// base type finds nothing. It tracks the single enabled one.
/// </summary>
public class ControllerManager
{
    private Dictionary<Type, AbstractCharacterController> availableControllers = new Dictionary<Type, AbstractCharacterController>();
    private AbstractCharacterController activeController;
    private GameObject gameObject;

    public ControllerManager(GameObject go)
    {
        gameObject = go;
    }

    /// <summary>
    /// Every controller starts disabled, and none is active until `SetNextController` is called. If
    /// two components share a type, the later one in the `GetComponents` order replaces the earlier
    /// one in the dictionary.
    /// </summary>
    public void Start()
    {
        // Add the available controllers to a dictionary for quick access.
        AbstractCharacterController[] controllers = gameObject.GetComponents<AbstractCharacterController>();
        foreach (AbstractCharacterController controller in controllers)
        {
            availableControllers[controller.GetType()] = controller;
            controller.enabled = false;
        }
    }

    public bool SetNextController<TController>()
    where TController : AbstractCharacterController
    {
        return SetNextController(typeof(TController));
    }

    /// <summary>
    /// A null type disables the current controller and leaves none active. Asking for the already
    /// active type changes nothing and returns true. An unregistered type logs a warning, returns
    /// false and keeps the current controller. Otherwise the old controller is disabled before the
    /// new one is enabled, so the two are never enabled together.
    /// </summary>
    public bool SetNextController(Type typeOfController)
    {
        if (typeOfController == null)
        {
            if (activeController != null)
            {
                activeController.enabled = false;
            }
            activeController = null;
            return true;
        }
        if (activeController != null && typeOfController == activeController.GetType())
        {
            // We already have the specified controller.
            return true;
        }
        else if (!availableControllers.ContainsKey(typeOfController))
        {
            Debug.LogWarning("[Character][Controller] " + typeOfController + " is not an available controller for the character! Did you forget to add the script to the character game object?");
            return false;
        }

        AbstractCharacterController nextController = availableControllers[typeOfController];
        if (activeController != null)
        {
            activeController.enabled = false;
        }
        activeController = nextController;
        activeController.enabled = true;

        return true;
    }

    public Type GetCurrentControllerType()
    {
        if (activeController != null)
        {
            return activeController.GetType();
        }
        else
        {
            return null;
        }
    }


    public AbstractCharacterController GetCurrentController()
    {
        return activeController;
    }

    public bool HasController<TController>()
    where TController : AbstractCharacterController
    {
        return HasController(typeof(TController));
    }

    public bool HasController(Type typeOfController)
    {
        return availableControllers.ContainsKey(typeOfController);
    }

    /// <summary>
    /// `as` turns a missing controller (null) or a type mismatch into null rather than an
    /// exception.
    /// </summary>
    public TController GetController<TController>()
        where TController : AbstractCharacterController
    {
        return GetController(typeof(TController)) as TController;
    }

    public AbstractCharacterController GetController(Type typeOfController)
    {
        if (availableControllers.ContainsKey(typeOfController))
        {
            return availableControllers[typeOfController];
        }
        else
        {
            return null;
        }
    }
};

public class Character : Hittable
{
    #region Character
    /// <summary>
    /// Permet d'identifier le type de personnage instancié dans le niveau.
    /// </summary>
    public enum ECharacterType
    {
        E_CHAR_TYPE_TROOPER,
        E_CHAR_TYPE_TANK,
        E_CHAR_TYPE_RED_TROOPER,
        E_CHAR_TYPE_RED_TANK,
        E_CHAR_TYPE_GUNNER,
        E_CHAR_TYPE_CLIMBER
    }

    public enum ECharacterClass
    {
        E_CHARACTER_CLASS_TROOPER,
        E_CHARACTER_CLASS_VEHICLE
    }

    /// <summary>
    /// Filled once for the class; the constructor copies the entries of the freshly built
    /// dictionary.
    /// </summary>
    private static Dictionary<ECharacterType, ECharacterClass> characterTypeByClass = new Dictionary<ECharacterType, ECharacterClass>(characterTypeByClassInit());

    private static Dictionary<ECharacterType, ECharacterClass> characterTypeByClassInit()
    {
        Dictionary<ECharacterType, ECharacterClass> dictClasses = new Dictionary<ECharacterType, ECharacterClass>();

        // Every enum value gets an entry, so the indexer lookups below cannot miss. A value with
        // no case is logged and mapped to trooper.
        foreach (ECharacterType characterType in Enum.GetValues(typeof(ECharacterType)))
        {
            switch (characterType)
            {
                case ECharacterType.E_CHAR_TYPE_TROOPER:
                case ECharacterType.E_CHAR_TYPE_RED_TROOPER:
                    dictClasses.Add(characterType, ECharacterClass.E_CHARACTER_CLASS_TROOPER);
                    break;
                case ECharacterType.E_CHAR_TYPE_GUNNER:
                    dictClasses.Add(characterType, ECharacterClass.E_CHARACTER_CLASS_TROOPER);
                    break;
                case ECharacterType.E_CHAR_TYPE_CLIMBER:
                    dictClasses.Add(characterType, ECharacterClass.E_CHARACTER_CLASS_TROOPER);
                    break;
                case ECharacterType.E_CHAR_TYPE_TANK:
                case ECharacterType.E_CHAR_TYPE_RED_TANK:
                    dictClasses.Add(characterType, ECharacterClass.E_CHARACTER_CLASS_VEHICLE);
                    break;
                default:
                    Debug.LogError("The character type " + characterType + " has no character class!");
                    dictClasses.Add(characterType, ECharacterClass.E_CHARACTER_CLASS_TROOPER);
                    break;
            }
        }

        return dictClasses;
    }

    // Check if the provided ECharacterType is of the provided ECharacterClass.
    public static bool IsCharacterTypeOfClass(ECharacterType eCharType, ECharacterClass eCharClass)
    {
        return characterTypeByClass[eCharType] == eCharClass;
    }
    // Retrieve the class of the provided ECharacterType.
    public static ECharacterClass GetClassOfCharacterType(ECharacterType eCharType)
    {
        return characterTypeByClass[eCharType];
    }

    public enum ECharacterState
    {
        E_CHARACTER_STATE_SHOOTING,
        E_CHARACTER_STATE_WALKING,
        E_CHARACTER_STATE_DYING,
        E_CHARACTER_STATE_IDLE,
        /// <summary>
        /// Same underlying value as SHOOTING, so code that compares or switches on SHOOTING also
        /// matches STANDING.
        /// </summary>
        E_CHARACTER_STATE_STANDING = E_CHARACTER_STATE_SHOOTING, // standing at a shoot spot is the shooting state
    }
    public enum ECharacterEventType
    {
        /// <summary>
        /// DEATH, E_EVENT_DEATH and ECET_DIE share this value, so listeners cannot tell them apart.
        /// Only REALLY_DIED is distinct.
        /// </summary>
        E_CHARACTER_EVENT_DIED,
        E_CHARACTER_EVENT_REALLY_DIED,
        DEATH = E_CHARACTER_EVENT_DIED,
        E_EVENT_DEATH = E_CHARACTER_EVENT_DIED,
        ECET_DIE = E_CHARACTER_EVENT_DIED
    }

    private ECharacterState characterState = ECharacterState.E_CHARACTER_STATE_IDLE;

    public ECharacterType characterType = ECharacterType.E_CHAR_TYPE_TROOPER;

    [NonSerialized]
    public ControllerManager controller;

    public SpeedProperties speedProperties;
    public WalkProperties walkProperties = new WalkProperties();
    public ShootProperties shootProperties = new ShootProperties();
    [SerializeField]
    private LootProperties lootProperties = new LootProperties(null, 10f);
    public HitProperties hitProperties = new HitProperties();
    public EndGameProperties endGameProperties = new EndGameProperties();

    LootProperties _overridenLootProperties;
    /// <summary>
    /// A non-null assigned value overrides the serialized loot settings until `ResetLootProperties`
    /// clears it.
    /// </summary>
    public LootProperties LootProperties
    {
        set { _overridenLootProperties = value; }
        get { return _overridenLootProperties != null ? _overridenLootProperties : lootProperties; }
    }

    public void ResetLootProperties()
    {
        _overridenLootProperties = null;
    }

    private GameObject _child;
    public GameObject Child
    {
        get
        {
            return _child;
        }
    }
    [SerializeField]
    private string childAnimationName = "CHA_Soldier01";
    #endregion

    #region EventSystem
    // Definition of a static and a dynamic swan song
    public delegate void CharacterEventCallback(GameObject character, ECharacterEventType eEventType);
    /// <summary>
    /// Per-instance event. The static event below lets code listen to every character at once, and
    /// both are raised by `FireCharacterEvent`.
    /// </summary>
    public event CharacterEventCallback SomethingHappenToThisCharacter;
    public static event CharacterEventCallback SomethingHappenToAnyCharacter;

    public delegate void CharacterStateEventCallback(GameObject character, ECharacterState eState);
    public event CharacterStateEventCallback CharacterStateChanged;

    public void FireCharacterEvent(ECharacterEventType eEventType)
    {
        if (SomethingHappenToThisCharacter != null)
        {
            SomethingHappenToThisCharacter(gameObject, eEventType);
        }

        if (SomethingHappenToAnyCharacter != null)
        {
            SomethingHappenToAnyCharacter(gameObject, eEventType);
        }
    }

    /// <summary>
    /// Listeners are told only when the value actually changes, and they receive it before the
    /// field is updated. Setting STANDING while SHOOTING raises nothing, because both have the same
    /// value.
    /// </summary>
    public ECharacterState CharacterState
    {
        set
        {
            if (characterState != value)
            {
                if (CharacterStateChanged != null)
                {
                    CharacterStateChanged(gameObject, value);
                }
            }
            characterState = value;
        }
        get
        {
            return characterState;
        }
    }
    #endregion

    #region MonoBehaviour Functions
    /// <summary>
    /// Searches only direct children for one named `childAnimationName`. If there are children but
    /// none matches, an error is logged. With no children no error is logged, and `Child` stays
    /// null in both cases. The controller manager must exist before the property blocks initialise;
    /// after `Start`, all controllers are disabled.
    /// </summary>
    void Awake()
    {
        //Recuperation of the child
        if (transform.childCount >= 1)
        {
            IEnumerator iterChildTransform = transform.GetEnumerator();
            while (_child == null)
            {
                if (!iterChildTransform.MoveNext())
                {
                    Debug.LogError("The Animation object has not been found!!!!");
                    break;
                }
                GameObject currentChild = (((Transform)(iterChildTransform.Current)).gameObject);
                if (currentChild.name == childAnimationName)
                {
                    _child = currentChild;
                    break;
                }
            }
        }

        controller = new ControllerManager(gameObject);
        controller.Start();

        walkProperties.Init(this);
        shootProperties.Init(this);
        hitProperties.Init();
        endGameProperties.Init();
    }

    void OnEnable()
    {
        // The removal in `OnDisable` works because delegates to the same method and target compare
        // equal.
        WaveManager.MissionHasFinishedEvent += new WaveManager.MissionHasFinished(PartyOnPlayersDefeat);
        // Brings the healthy or destroyed visuals in line with the current hit points each time
        // the object is re-enabled.
        hitProperties.MatchState(hitPointProperties.HitPointRatio);
    }

    void OnDisable()
    {
        WaveManager.MissionHasFinishedEvent -= new WaveManager.MissionHasFinished(PartyOnPlayersDefeat);
    }
    #endregion

    /// <summary>
    /// Ignored for a dying character. Otherwise it passes the mission result and the current
    /// controller type to the end-game controller before switching to it, so that controller can
    /// later restore the previous one. This requires a `CharacterControllerEndGame` component on
    /// the object, or the property assignment throws.
    /// </summary>
    void PartyOnPlayersDefeat(bool bVictory, WaveManager.MissionDescription missionDescription)
    {
        if (characterState == ECharacterState.E_CHARACTER_STATE_DYING)
        {
            return;
        }

        CharacterControllerEndGame endGameController = (CharacterControllerEndGame)controller.GetController(typeof(CharacterControllerEndGame));
        endGameController.victory = bVictory;
        endGameController.TypeOfPreviousController = controller.GetCurrentControllerType();
        controller.SetNextController<CharacterControllerEndGame>();

    }

    #region MemoryRoutine
    /// <summary>
    /// The hit animation depends on the state: shooting (including standing) uses the shoot hit
    /// clip plus the cover feedback, and walking uses the walk hit clip. Any other state only logs.
    /// The visual state and non-fatal effect follow in every case.
    /// </summary>
    public override void SpecificHit(DamageProperties info)
    {
        switch (characterState)
        {
            case ECharacterState.E_CHARACTER_STATE_SHOOTING:
                shootProperties.CurrentAnimationName = shootProperties.HitAnimationName(info.ammoType);
                HandleCover(info);
                break;
            case ECharacterState.E_CHARACTER_STATE_WALKING:
                walkProperties.CurrentAnimationName = walkProperties.HitAnimationName(info.ammoType);
                break;
            default:
                Debug.LogError("Should not be here.");
                break;
        }

        hitProperties.MatchState(hitPointProperties.HitPointRatio);
        HitFX(info,false);
    }
    /// <summary>
    /// The death clip is chosen from the ammo type and assigned before the switch enables the death
    /// controller. `MatchState(0f)` forces the death band, which stops the damage particles
    /// whatever the real hit points are.
    /// </summary>
    public override void SpecificDeath(DamageProperties info)
    {
        HandleCover(info);
        CharacterControllerSimpleDeath sdController = controller.GetController<CharacterControllerSimpleDeath>();
        sdController.animationName = hitProperties.DeathAnimationName(info.ammoType);
        
        hitProperties.MatchState(0f);
        HitFX(info,true);

        controller.SetNextController<CharacterControllerSimpleDeath>();
    }

    /// <summary>
    /// Does nothing without an effect manager. With a `SoldierHitFeedback` component, the effect is
    /// placed at its bones, turned toward the bunker start point and returned to the pool when it
    /// finishes. Without that component, an obtained instance is disposed at once without being
    /// played.
    /// </summary>
    void HitFX(DamageProperties info, bool fatal)
    {
        if (FXManager.Instance == null)
        {
            return;
        }

        GameObject hitFX = null;

        if (fatal)
        {
            hitFX = FXManager.Instance.GetInstanceByPrefab(hitProperties.fatalHitPrefab);
        }
        else
        {
            hitFX = FXManager.Instance.GetInstanceByPrefab(hitProperties.hitPrefab); 
        }
        

        SoldierHitFeedback soldierHitFeedback = GetComponent<SoldierHitFeedback>();
        if (hitFX != null && soldierHitFeedback!=null)
        {
            SimpleFx sfx = hitFX.GetComponent<SimpleFx>();
            sfx.transform.position = soldierHitFeedback.bones.transform.position;
            sfx.transform.LookAt(Bunker.Instance.GetStartPoint());
            sfx.StartFx(_fx =>
            {
                _fx.GetComponent<AutoDisposablePooledObject>().AutoDispose();
            });
        }
        else if (hitFX != null)
        {
            hitFX.GetComponent<AutoDisposablePooledObject>().AutoDispose();
        }
    }

    /// <summary>
    /// Cover feedback needs all four conditions: shooting state, covered, a destination zone and
    /// normal ammo. The destination's runtime type is then checked with the `IsDerivedFromType`
    /// extension before casting to `ShootZone`.
    /// </summary>
    void HandleCover(DamageProperties info)
    {
        //IF we are covered and damages come basic bullets, triggered a visual/sound feedback to signal that no damages are taken
        if (characterState == ECharacterState.E_CHARACTER_STATE_SHOOTING && Covered && shootProperties.shootZoneDestination != null && info.ammoType == AmmoType.E_NORMAL)
        {
            Type shootZoneType = shootProperties.shootZoneDestination.GetType();
            if (shootZoneType.IsDerivedFromType<ShootZone>())
            {
                ((ShootZone)shootProperties.shootZoneDestination).LaunchCoverFeedback();
            }
        }
    }
    #endregion

}

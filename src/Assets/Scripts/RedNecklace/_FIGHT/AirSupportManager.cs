/*
 * Runs air strikes: a group of planes flies along a fixed line and drops crates or bombs onto
 * registered drop zones. A launch picks aim points, either weighted random ones over the zones or
 * fixed editor points for the tutorial. It spreads them apart, snaps them to the terrain, sorts
 * them along the flight direction and works out where each object must be released. Update then
 * releases the next object each time the planes pass its release point. A ParabolicMover carries
 * each object down, and its finish event leads to crate landing or to pooled explosions and
 * trigger spheres that damage Hittables, with napalm leaving timed fires that keep damaging; the
 * planes' mover ends the strike.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AirSupportManager : MonoBehaviour
{
    /// <summary>
    /// Only auto-disposable pools from this list are started; Awake maps each one to a drop type by
    /// its prefab's name, so a renamed prefab leaves its type without a pool.
    /// </summary>
    [SerializeField] private List<Pool> crateAndBombPoolList = new List<Pool>();
    /// <summary>
    /// Filled in Awake from crateAndBombPoolList; the tutorial type never gets an entry because its
    /// crates are instantiated separately in Start.
    /// </summary>
    private Dictionary<EDropType, Pool> poolByType = new Dictionary<EDropType, Pool>();

    /// <summary>
    /// Explosion effect pools, detection radii and damages come in matching bomb and napalm sets,
    /// chosen in Explosion by the napalm flag.
    /// </summary>
    [SerializeField] private Pool _explosionBombPool = new Pool();
    [SerializeField] private DamageProperties _explosionBombDamage = new DamageProperties();
    [SerializeField] protected float _explosionBombRadius = 10.0f;

    [SerializeField] private Pool _explosionNapalmPool = new Pool();
    [SerializeField] private DamageProperties _explosionNapalmDamage = new DamageProperties();
    [SerializeField] protected float _explosionNapalmRadius = 10.0f;

    /// <summary>
    /// Napalm fire visuals; each fire lasts _napalmDuration and requests a damage check every
    /// _napalmTickInterval seconds at radius _napalmFlameRadius, through FireEffect and NapalmTick.
    /// </summary>
    [SerializeField] private Pool _napalmPool = new Pool();
    [SerializeField] private DamageProperties _napalmDamage = new DamageProperties();
    [SerializeField] private float _napalmDuration = 10.0f;
    [SerializeField] private float _napalmTickInterval = 1.0f;
    [SerializeField] private float _napalmFlameRadius = 10.0f;
    /// <summary>
    /// Shared pool of trigger spheres used for every damage check: bomb blasts, napalm blasts and
    /// each napalm tick. Each detection callback returns its sphere here after applying damage.
    /// </summary>
    [SerializeField] private Pool _detectionPool = new Pool();
    /// <summary>
    /// Fires still burning; Update advances them and removes each one whose Update returns true.
    /// </summary>
    private List<FireEffect> _activeFires = new List<FireEffect>();

    /// <summary>
    /// Geometry of the planes' flight and of the fall of dropped objects, shared by the plane
    /// motion, the release point calculation and the gravity handed to ParabolicMover.
    /// </summary>
    [Serializable]
    private class DropConfiguration
    {
        public Vector3 planesFrom = new Vector3(-300.0f, 50.0f, -300.0f);
        public Vector3 planesTo = new Vector3(+300.0f, 50.0f, +300.0f);
        public float speed = 150.0f;
        public float gravity = 50.0f;
        public float heightDrop = 100.0f;

        /// <summary>
        /// forward and inverseGravity are derived in Init, which Awake calls; until then
        /// inverseGravity holds a default that is not tied to gravity.
        /// </summary>
        private Vector3 forward = Vector3.zero;
        private float inverseGravity = 0.02f;

        public void Init()
        {
            // Caches 1/gravity and the unit flight direction; if gravity or the endpoints change
            // at runtime this must run again, or release points use stale values.
            inverseGravity = 1.0f / gravity;
            forward = (planesTo - planesFrom).normalized;// normally, always normalized
        }

        /// <summary>
        /// Works backward from where an object should land to where it must be released: the fall
        /// time is sqrt((heightDrop - target.y) / gravity), and the release point lies that many
        /// seconds of flight before the target, at heightDrop. With the defaults and a target at y
        /// 0 this gives sqrt(100 / 50) ≈ 1.41 s, so release is 150 × 1.41 ≈ 212 units back along
        /// the flight line, at height 100.
        /// </summary>
        public Vector3 DropPositionFromTargetPosition(Vector3 targetPosition)
        {
            Vector3 result = targetPosition;
            float timeInTheAir = Mathf.Sqrt((heightDrop - targetPosition.y) * inverseGravity);
            result.y = heightDrop;
            result = result - forward * speed * timeInTheAir;

            return result;
        }
    }

    [SerializeField] private DropConfiguration dropConfiguration = new DropConfiguration();

    [SerializeField] private List<AudioClip> _dropSounds = new List<AudioClip>();
    [SerializeField] private List<AudioClip> _pilotSound;

    /// <summary>
    /// Upper bound on non-tutorial crates alive at once; DropSomething deactivates the oldest crate
    /// when a new one pushes the count over it.
    /// </summary>
    [SerializeField] private int maxNumberOfActiveCrate = 10 ;
    [Serializable]
    private class CrateConfiguration
    {
        public CratePattern pattern;
        public int numberOfCratesPerStrike = 5;
    }

    /// <summary>
    /// One configuration per crate type: the pattern passed to Crate.InitToIdle and how many crates
    /// one strike drops.
    /// </summary>
    [SerializeField] private CrateConfiguration AmmoCrateConfig = new CrateConfiguration();
    [SerializeField] private CrateConfiguration HealthCrateConfig = new CrateConfiguration();
    [SerializeField] private CrateConfiguration NormalCrateConfig = new CrateConfiguration();
   
    [SerializeField] private int numberOfExplosiveBombsPerAirStrike = 10;
    [SerializeField] private int numberOfNapalmBombsPerAirStrike = 10;

    /// <summary>
    /// Per zone type, the registered zones and the sum of their raw surfaces; the sum is only used
    /// to reject launches with zero surface, while aiming uses camera-weighted surfaces.
    /// </summary>
    private class DropZones
    {
        public float _totalAirDropSurface;
        public List<AirSupportDropZone> dropZones = new List<AirSupportDropZone>();
    }

    /// <summary>
    /// Awake fills it with an entry for every zone type, so RegisterDropZone and the launch checks
    /// can index it directly.
    /// </summary>
    private Dictionary<AirSupportDropZone.EDropZoneType, DropZones> dropZones = new Dictionary<AirSupportDropZone.EDropZoneType, DropZones>();

    /// <summary>
    /// Cooldown length in seconds, counted from each launch by Update and exposed through
    /// WaitingRatio; it does not block LaunchAirSupport, which only checks _launched.
    /// </summary>
    [SerializeField] private float _waitingTime = 10;
    /// <summary>
    /// currentAimedPositions and currentDropPositions are parallel lists: index i holds a landing
    /// point and its release point, and this is the next index still to be dropped.
    /// </summary>
    private int _nextIndexInAimedPositions;
    private List<Vector3> currentAimedPositions;
    private List<Vector3> currentDropPositions;
    private Transform planesTransform;
    private SimpleMover planesMover;
    private bool _launched = false;
    private bool _waiting = false;
    private float _currentWaitingTime = 0.0f;

    private static InGameScene.InGameSceneAccessor _accessor = null;
    /// <summary>
    /// Resolves through the scene accessor stored in Awake, so it is null before any manager has
    /// woken and after OnDestroy clears the accessor.
    /// </summary>
    public static AirSupportManager Instance
    {
        get
        {
            if (_accessor == null)
                return null;
            else
                return _accessor.InGameSceneInstance.AirSupportManagerInstance;
        }
    }

    private void OnDestroy()
    {
        _accessor.DismissAccessor();
        _accessor = null;
    }

    private EDropType _eDropType;
    private AirSupportDropZone.EDropZoneType _eDropZoneType;

    /// <summary>
    /// True from launch until both the planes have finished and the cooldown has run out.
    /// </summary>
    public bool LaunchedOrWaiting
    {
        get { return _launched || _waiting; }
    }

    public float WaitingRatio
    {
        // Fraction of cooldown left, from 1 at launch down to 0; with _waitingTime 10 and 2.5 s
        // elapsed it returns 0.75.
        get { return _waiting ? 1.0f - _currentWaitingTime / _waitingTime : 0.0f; }
    }

    /// <summary>
    /// Non-tutorial crates in drop order, oldest first; a crate leaves it when hit
    /// (ACrateHasBeenHit) or when the cap evicts it.
    /// </summary>
    private LinkedList<Crate> activeCrates = new LinkedList<Crate>();
    public event Action crateTutoHasHitTheGround;
    public event Action crateHasHitTheGround;


    /// <summary>
    /// Needs TutoManager to exist and report a scripted mission; tutorial crate creation and
    /// tutorial strikes both depend on it.
    /// </summary>
    private bool IsInTutoMission
    {
        get { return TutoManager.Instance != null && TutoManager.Instance.MissionIsScripted; }
    }

    [SerializeField] private GameObject _tutoHealthCratePrefab;
    [SerializeField] private GameObject _tutoDollarCratePrefab;
    [SerializeField] private GameObject _tutoAmmoCratePrefab;
    [SerializeField] private GameObject _tutoGoldenCratePrefab;

    [SerializeField] private CratePattern _tutoHealthCratePattern;
    [SerializeField] private CratePattern _tutoDollarCratePattern;
    [SerializeField] private CratePattern _tutoAmmoCratePattern;
    [SerializeField] private CratePattern _tutoGoldenCratePattern;

    [HideInInspector] public GameObject droppedTutoHealthCrate;
    [HideInInspector] public GameObject droppedTutoDollarCrate;
    [HideInInspector] public GameObject droppedTutoAmmoCrate;
    [HideInInspector] public GameObject droppedTutoGoldenCrate;

    private bool IsATutoCrate(GameObject go)
    {
        return go == droppedTutoHealthCrate || go == droppedTutoDollarCrate || go == droppedTutoAmmoCrate || go == droppedTutoGoldenCrate;
    }


    /// <summary>
    /// Pools are started here so they exist before any launch request; for crate and bomb pools the
    /// creation callback adds a ParabolicMover to every new instance, which DropSomething relies
    /// on.
    /// </summary>
    void Awake()
    {
        _accessor = InGameScene.GetInGameSceneAccessor();
        _accessor.InGameSceneInstance.AirSupportManagerInstance = this;

        foreach(Pool pool in crateAndBombPoolList)
        {
            if(pool.AutoDisposablePool)
            {
                pool.Start(gameObject, (GameObject go) =>
                {
                    go.AddComponent<ParabolicMover>();
                    Pool.DeactivateBasicFunction(go);
                }, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
                // Prefab names select the drop type; a second pool with the same prefab name makes
                // Dictionary.Add throw.
                if(pool.Prefab != null)
                {
                    if(pool.Prefab.name == "PFB_OBJ_CrateAmmo")
                    {
                        poolByType.Add(EDropType.E_DROP_TYPE_CRATE_AMMO, pool);
                    }
                    else if(pool.Prefab.name == "PFB_OBJ_CrateHealth")
                    {
                        poolByType.Add(EDropType.E_DROP_TYPE_CRATE_HEALTH, pool);
                    }
                    else if(pool.Prefab.name == "PFB_OBJ_CrateNormal")
                    {
                        poolByType.Add(EDropType.E_DROP_TYPE_CRATE_NORMAL, pool);
                    }
                    else if (pool.Prefab.name == "PFB_PWR_AirSupport_Explosive")
                    {
                        poolByType.Add(EDropType.E_DROP_TYPE_BOMBS_EXPLOSIVE, pool);
                    }
                    else if (pool.Prefab.name == "PFB_PWR_AirSupport_Napalm")
                    {
                        poolByType.Add(EDropType.E_DROP_TYPE_BOMBS_NAPALM, pool);
                    }
                    else
                    {
                        Debug.LogError("[AirSupport] Unknown prefab!");
                    }
                }
                else
                {
                    Debug.LogError("[AirSupport] No prefab!");
                }
            }
            else
            {
                Debug.LogError("[AirSupport] The pool of " + pool.Prefab + " is not auto-disposable... ignoring it.");

            }
        }

        // Warns for every non-tutorial type left without a pool; launching such a type later
        // reaches DropSomething's "pool has not been defined" branch and drops nothing.
        foreach (EDropType eType in Enum.GetValues(typeof(EDropType)))
        {
            if (eType != EDropType.E_DROP_TYPE_CRATE_TUTO)
            {
                if (!poolByType.ContainsKey(eType))
                {
                    Debug.LogWarning(eType + " has no pool associated!");
                }
            }
        }


        // Lets hit crates leave activeCrates so they stop counting toward maxNumberOfActiveCrate;
        // OnStartExitScene removes this handler again.
        Crate.ACrateHasBeenHitEvent += ACrateHasBeenHit;

        //Pool initialization
        _explosionBombPool.Start(gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
        _explosionNapalmPool.Start(gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
        _napalmPool.Start(gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);
        _detectionPool.Start(gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, Pool.DeactivateBasicFunction);


        //Planes initialization
        planesTransform = transform.FindChild("Planes");
        // Requires a child named "Planes" carrying a SimpleMover; its finish event ends a strike
        // by clearing _launched in PlanesHavePassed.
        planesMover = planesTransform.GetComponent<SimpleMover>();
        planesMover.hasFinishedEvent += PlanesHavePassed;
        InGameScene.StartExitInGameSceneEvent += OnStartExitScene;
        planesTransform.gameObject.SetActive(false);

        // Must run before any launch, since release points depend on the forward and
        // inverseGravity it computes.
        dropConfiguration.Init();

        foreach(AirSupportDropZone.EDropZoneType eDropZoneType in Enum.GetValues(typeof(AirSupportDropZone.EDropZoneType)))
        {
            dropZones.Add(eDropZoneType, new DropZones());
        }

        // These counts only raise errors; nothing clamps them, and a strike larger than the cap
        // would evict its own earlier crates.
        if(AmmoCrateConfig.numberOfCratesPerStrike > maxNumberOfActiveCrate)
        {
            Debug.LogError("The number of Ammo crates launched by air strike must be under the max number of crates!");
        }
        if(HealthCrateConfig.numberOfCratesPerStrike > maxNumberOfActiveCrate)
        {
            Debug.LogError("The number of Health crates launched by air strike must be under the max number of crates!");
        }
        if(NormalCrateConfig.numberOfCratesPerStrike > maxNumberOfActiveCrate)
        {
            Debug.LogError("The number of Normal crates launched by air strike must be under the max number of crates!");
        }

        if (AmmoCrateConfig.pattern == null)
        {
            Debug.LogError("There is no Crate pattern for Ammo crates!");
        }
        if (HealthCrateConfig.pattern == null)
        {
            Debug.LogError("There is no Crate pattern for Health crates!");
        }
        if (NormalCrateConfig.pattern == null)
        {
            Debug.LogError("There is no Crate pattern for Normal crates!");
        }
        
    }

    /// <summary>
    /// Tutorial crates are created once, kept inactive with a ParabolicMover added, and activated
    /// one by one in DropSomething by drop index.
    /// </summary>
    void Start()
    {
        if (IsInTutoMission)
        {
            droppedTutoHealthCrate = Instantiate(_tutoHealthCratePrefab) as GameObject;
            droppedTutoHealthCrate.SetActive(false);
            droppedTutoHealthCrate.AddComponent<ParabolicMover>();

            droppedTutoDollarCrate = Instantiate(_tutoDollarCratePrefab) as GameObject;
            droppedTutoDollarCrate.SetActive(false);
            droppedTutoDollarCrate.AddComponent<ParabolicMover>();

            droppedTutoAmmoCrate = Instantiate(_tutoAmmoCratePrefab) as GameObject;
            droppedTutoAmmoCrate.SetActive(false);
            droppedTutoAmmoCrate.AddComponent<ParabolicMover>();

            droppedTutoGoldenCrate = Instantiate(_tutoGoldenCratePrefab) as GameObject;
            droppedTutoGoldenCrate.SetActive(false);
            droppedTutoGoldenCrate.AddComponent<ParabolicMover>();
        }
    }

    /// <summary>
    /// Unsubscribes from the events hooked in Awake, including the static Crate and InGameScene
    /// events that would otherwise keep pointing at this instance.
    /// </summary>
    private void OnStartExitScene()
    {
        planesMover.hasFinishedEvent -= PlanesHavePassed;
        Crate.ACrateHasBeenHitEvent -= ACrateHasBeenHit;
        InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;
    }

    /// <summary>
    /// A zone adds to the list and surface total of its own type; a zone registered twice is
    /// counted twice.
    /// </summary>
    public void RegisterDropZone(AirSupportDropZone dropZone)
    {
        dropZones[dropZone.dropZoneType].dropZones.Add(dropZone);
        dropZones[dropZone.dropZoneType]._totalAirDropSurface += dropZone.surface;
    }

    /// <summary>
    /// Checks a request and turns the drop type into a drop count and a zone type before the
    /// private overload plans the strike. Bombs aim at bomb zones, all crate types at crate zones.
    /// </summary>
    public void LaunchAirSupport(EDropType eDropType)
    {
        // Only an active flight blocks a new strike; a strike during the cooldown is accepted.
        if (_launched)
        {
            Debug.LogError("The previous air strike is not finished yet, aborting!");
            return;
        }

        _eDropType = eDropType;

        int numberOfDrops = 0;

        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySoundAtPos(_pilotSound, Vector3.zero);
        }

        switch (_eDropType)
        {
            case EDropType.E_DROP_TYPE_BOMBS_EXPLOSIVE:
                numberOfDrops = numberOfExplosiveBombsPerAirStrike;
                _eDropZoneType = AirSupportDropZone.EDropZoneType.E_DROP_ZONE_TYPE_BOMBS;
                break;
            case EDropType.E_DROP_TYPE_BOMBS_NAPALM:
                numberOfDrops = numberOfNapalmBombsPerAirStrike;
                _eDropZoneType = AirSupportDropZone.EDropZoneType.E_DROP_ZONE_TYPE_BOMBS;
                break;
            case EDropType.E_DROP_TYPE_CRATE_AMMO:
                numberOfDrops = AmmoCrateConfig.numberOfCratesPerStrike;
                _eDropZoneType = AirSupportDropZone.EDropZoneType.E_DROP_ZONE_TYPE_CRATES;
                break;
            case EDropType.E_DROP_TYPE_CRATE_HEALTH:
                numberOfDrops = HealthCrateConfig.numberOfCratesPerStrike;
                _eDropZoneType = AirSupportDropZone.EDropZoneType.E_DROP_ZONE_TYPE_CRATES;
                break;
            case EDropType.E_DROP_TYPE_CRATE_NORMAL:
                numberOfDrops = NormalCrateConfig.numberOfCratesPerStrike;
                _eDropZoneType = AirSupportDropZone.EDropZoneType.E_DROP_ZONE_TYPE_CRATES;
                break;
            case EDropType.E_DROP_TYPE_CRATE_TUTO:
                if(IsInTutoMission)
                {
                    // Four drops, one for each tutorial crate (health, dollar, ammo, golden) that
                    // DropSomething picks by index.
                    numberOfDrops = 4;
                    _eDropZoneType = AirSupportDropZone.EDropZoneType.E_DROP_ZONE_TYPE_CRATES;
                }
                else
                {
                    Debug.LogError("[AirSupportManager] Attempting to launch a tuto air support not in tuto! aborting.");
                    numberOfDrops = 0;
                    _eDropZoneType = AirSupportDropZone.EDropZoneType.E_DROP_ZONE_TYPE_CRATES;
                }
                break;
            // numberOfDrops stays 0, so the check below aborts the launch.
            default:
                Debug.LogError("Unknown EDropType!");
                _eDropZoneType = AirSupportDropZone.EDropZoneType.E_DROP_ZONE_TYPE_BOMBS;
                break;
        }

        // Returning here leaves _launched and _waiting untouched, so a rejected request does not
        // start the cooldown.
        if(dropZones[_eDropZoneType]._totalAirDropSurface <= 0 || dropZones[_eDropZoneType].dropZones.Count <= 0 || numberOfDrops <= 0)
        {
            Debug.LogError("There is no drop zones of type " + _eDropZoneType + " or its surface is 0 or the drop count is 0. Aborting AirSupport!");
            return;
        }

        LaunchAirSupport(numberOfDrops);
    }

    /// <summary>
    /// Starts the cooldown and the flight, then builds the aim and release lists. Aim points come
    /// from the EditablePointArray only for a tutorial strike with enough points; otherwise they
    /// are sampled over the zones of _eDropZoneType.
    /// </summary>
    private void LaunchAirSupport(int nbDrops)
    {
        _waiting = true;
        _currentWaitingTime = 0.0f;
        
        _launched = true;
        _nextIndexInAimedPositions = 0;

        //Calcul drop positions if not for tuto
        if (_eDropType != EDropType.E_DROP_TYPE_CRATE_TUTO ||
            GetComponent<EditablePointArray>() == null ||
            GetComponent<EditablePointArray>().points.Length < nbDrops)
        {
            float totalDropSurface = 0;
            {
                // Weights each zone by its surface divided by its distance from the line through
                // the camera along its view direction, favouring zones in front of the player. A
                // 200-surface zone 10 units off that line weighs 20; the same zone 40 units off
                // weighs 5.
                Vector3 cameraForward = CameraController.Instance.transform.forward;
                foreach (AirSupportDropZone dropZone in dropZones[_eDropZoneType].dropZones)
                {
                    Vector3 toDropZone = CameraController.Instance.transform.position - dropZone.transform.position;
                    Vector3 perpendicularToForward = toDropZone - Vector3.Dot(toDropZone, cameraForward) * cameraForward;
                    float distanceFromCamForwardLine = perpendicularToForward.magnitude;
                    dropZone.calculatedWeightedSurface = dropZone.surface / distanceFromCamForwardLine;
                    totalDropSurface += dropZone.calculatedWeightedSurface;
                }
            }

            float[] surfaceToHit;
            {
                // Draws one uniform sample per drop over the total weight and sorts them, so the
                // zones can be walked once, in order, below.
                List<float> lstSurface = new List<float>(nbDrops);
                for (int i = 0; i < nbDrops; ++i)
                {
                    lstSurface.Add(UnityEngine.Random.Range(0.0f, totalDropSurface));
                }
                lstSurface.Sort();
                surfaceToHit = lstSurface.ToArray();


            }

            List<Vector3> tmpAimedPositions = new List<Vector3>(nbDrops);

            {
                List<AirSupportDropZone> dropZonesList = dropZones[_eDropZoneType].dropZones;

                // Walks the zones and the sorted samples together like a cumulative distribution:
                // a sample goes to the first zone whose running weight exceeds it, and the last
                // zone takes anything left. With weights 3 and 1 and samples 0.5, 2.9, 3.5, the
                // result is zone 0, zone 0, zone 1; currentIndex starts at -1, so the first pass
                // advances into zone 0.
                int currentIndex = -1;
                int j = 0;
                float currentTotalDropSurface = -0.0f;
                while (j < surfaceToHit.Length)
                {
                    if (surfaceToHit[j] < currentTotalDropSurface || currentIndex == dropZonesList.Count - 1)
                    {
                        tmpAimedPositions.Add(dropZonesList[currentIndex].PickARandomPosition());
                        j++;
                    }
                    else
                    {
                        currentIndex++;
                        currentTotalDropSurface += dropZonesList[currentIndex].calculatedWeightedSurface;
                    }
                }
            }

            // Spreads the points apart and puts them on the terrain before they become the aim
            // list.
            PushPositionsAwayFromEachOthers(ref tmpAimedPositions);
            currentAimedPositions = tmpAimedPositions;
        }
        else
        {
            // Tutorial aim points are the first nbDrops editor points, used as given without
            // spreading or terrain snapping.
            currentAimedPositions = new List<Vector3>(nbDrops);
            for (int j = 0; j < nbDrops; ++j)
            {
                currentAimedPositions.Add(GetComponent<EditablePointArray>().points[j]);
            }
        }


        //calcul the planes from/to
        planesTransform.gameObject.SetActive(true);
        {
            // Places the planes at the start of the line facing the end and moves them there at
            // the configured speed; the release points are worked out from this same speed, which
            // keeps them consistent with the flight.
            planesTransform.position = dropConfiguration.planesFrom;
            planesTransform.forward = (dropConfiguration.planesTo - dropConfiguration.planesFrom).normalized;
            planesMover.MoveTo(dropConfiguration.planesTo, dropConfiguration.speed);
            planesTransform.GetComponentInChildren<SimpleFx>().StartFx();
        }

        // Orders aim points by how far along the flight direction they lie, so Update can release
        // them in sequence by checking only the next one.
        currentAimedPositions.Sort((Vector3 x, Vector3 y) =>
        {
            float pX = Vector3.Dot(planesTransform.forward, x);
            float pY = Vector3.Dot(planesTransform.forward, y);
            if (pX < pY)
            {
                return -1;
            }
            else if (pX == pY)
            {
                return 0;
            }
            return 1;
        });


        //calcul the drop/ending positions
        currentDropPositions = new List<Vector3>(currentAimedPositions);
        // Each release point replaces its copied aim point at the same index, keeping the two
        // lists parallel.
        for (int i = 0; i < currentDropPositions.Count; ++i)
        {
            currentDropPositions[i] = dropConfiguration.DropPositionFromTargetPosition(currentDropPositions[i]);
        }
        
    }

    /// <summary>
    /// Computes every point's push from the original positions first and applies the pushes
    /// afterwards, so the result does not depend on processing order. For a pair closer than 20
    /// units, each point moves away by half the shortfall: two points 12 apart each move 4 and end
    /// 20 apart when no other point is near.
    /// </summary>
    private void PushPositionsAwayFromEachOthers(ref List<Vector3> positions)
    {
        float minimumDistance = 20.0f;

        List<Vector3> newPos = new List<Vector3>(positions);


        for (int i = 0; i < positions.Count; ++i)
        {
            // newPos holds offsets, not positions; the two inner loops together visit every other
            // point j.
            newPos[i] = Vector3.zero;
            Vector3 pos = positions[i];
            for (int j = 0; j < i; ++j)
            {
                Vector3 vecDist = pos - positions[j];
                float distance = vecDist.magnitude;
                Vector3 toAddToPos = distance < minimumDistance ? (vecDist * ((minimumDistance - distance) / (2 * distance))) : Vector3.zero;
                newPos[i] = newPos[i] + toAddToPos;
            }

            for (int j = i + 1; j < positions.Count; ++j)
            {
                Vector3 vecDist = pos - positions[j];
                float distance = vecDist.magnitude;
                Vector3 toAddToPos = distance < minimumDistance ? (vecDist * ((minimumDistance - distance) / (2 * distance))) : Vector3.zero;
                newPos[i] = newPos[i] + toAddToPos;
            }
        }

        for (int i = 0; i < positions.Count; ++i)
        {
            Vector3 tmpPos = positions[i] + newPos[i];
            // Snaps each moved point to the active terrain surface plus 0.2, adding the terrain
            // object's y because SampleHeight is measured from it; Terrain.activeTerrain must
            // exist.
            float tmpY = Terrain.activeTerrain.SampleHeight(tmpPos) + Terrain.activeTerrain.transform.position.y + 0.2f;
            tmpPos.y = tmpY;
            positions[i] = tmpPos;
        }
    }

    /// <summary>
    /// Ends the strike when the planes reach the end of the line; aim points not yet released by
    /// then are dropped from the plan, while the cooldown keeps running on its own.
    /// </summary>
    private void PlanesHavePassed(GameObject sender)
    {
        currentAimedPositions = null;
        currentDropPositions = null;

        sender.SetActive(false);
        _launched = false;
    }

    void Update()
    {
        // While paused nothing advances: fires, cooldown and drops all wait.
        if (InGameScene.Paused)
        {
            return;
        }

        _activeFires.RemoveAll(obj => obj.Update());

        if (_waiting)
        {
            _currentWaitingTime += Time.deltaTime;
            if (_currentWaitingTime >= _waitingTime)
            {
                _waiting = false;
                _currentWaitingTime = 0.0f;
            }
        }

        // At most one object is released per frame, when the planes' position along their forward
        // passes the next release point's position along it.
        if (_launched && _nextIndexInAimedPositions < currentAimedPositions.Count)
        {
            if (Vector3.Dot(planesTransform.position, planesTransform.forward) > Vector3.Dot(currentDropPositions[_nextIndexInAimedPositions], planesTransform.forward))
            {
                DropSomething(currentDropPositions[_nextIndexInAimedPositions], currentAimedPositions[_nextIndexInAimedPositions]);
                _nextIndexInAimedPositions++;
            }
        }
    }

    /// <summary>
    /// _nextIndexInAimedPositions still names the current drop here because Update increments it
    /// only after this returns; the tutorial branches depend on that.
    /// </summary>
    private void DropSomething(Vector3 fromPosition, Vector3 ToPosition)
    {
        GameObject dropGo = null;

        if (_eDropType == EDropType.E_DROP_TYPE_CRATE_TUTO)
        {//Drops special tuto crates in tuto air support
            switch (_nextIndexInAimedPositions)
            {
                case 0:
                    dropGo = droppedTutoHealthCrate;
                    dropGo.SetActive(true);
                    break;
                case 1:
                    dropGo = droppedTutoDollarCrate;
                    dropGo.SetActive(true);
                    break;
                case 2:
                    dropGo = droppedTutoAmmoCrate;
                    dropGo.SetActive(true);
                    break;
                case 3:
                    dropGo = droppedTutoGoldenCrate;
                    dropGo.SetActive(true);
                    break;
                default:
                    dropGo = null;
                    Debug.LogError("[AirSupportManager] More than 4 crates in tuto air support!");
                    break;
            }
        }
        else
        {
            if (poolByType.ContainsKey(_eDropType))
            {
                // GetInstance may give null; then nothing falls, but Update still moves on to the
                // next point.
                dropGo = poolByType[_eDropType].GetInstance();
            }
            else
            {
                Debug.LogError("pool has not been defined!");
                return;
            }
        }

        if (dropGo != null)
        {
            dropGo.transform.position = fromPosition;
            ParabolicMover mover = dropGo.GetComponent<ParabolicMover>();

            // The drop sound is parented to the object so it follows the fall.
            AudioSource audioSource = AudioManager.Instance.PlaySoundAtPos(_dropSounds, fromPosition);
            if (audioSource != null)
            {
                audioSource.transform.parent = dropGo.transform;
            }

            //Set Crate Configuration
            Crate crate = dropGo.GetComponent<Crate>();
            // Crates and bombs share the ParabolicMover added by the pools; whether a Crate
            // component is present decides which landing handler is attached.
            if (crate != null)
            {
                mover.hasFinishedEvent += CrateHasHitTheGround;
                mover.ParabolaTo(ToPosition, dropConfiguration.gravity, false);

                // Tutorial crates are exempt from the cap. For others, adding one past
                // maxNumberOfActiveCrate deactivates and forgets the oldest: with a cap of 10, the
                // 11th crate evicts the first.
                if (!IsATutoCrate(dropGo))
                {
                    activeCrates.AddLast(crate);
                    if(activeCrates.Count > maxNumberOfActiveCrate)
                    {
                        activeCrates.First.Value.Deactivate();
                        activeCrates.RemoveFirst();
                    }
                }
                CratePattern pattern = null;

                switch (_eDropType)
                {
                    case EDropType.E_DROP_TYPE_CRATE_AMMO:
                        pattern = AmmoCrateConfig.pattern;
                        break;
                    case EDropType.E_DROP_TYPE_CRATE_HEALTH:
                        pattern = HealthCrateConfig.pattern;
                        break;
                    case EDropType.E_DROP_TYPE_CRATE_NORMAL:
                        pattern = NormalCrateConfig.pattern;
                        break;
                    case EDropType.E_DROP_TYPE_CRATE_TUTO:
                        switch (_nextIndexInAimedPositions)
                        {
                            case 0:
                                pattern = _tutoHealthCratePattern;
                                break;
                            case 1:
                                pattern = _tutoDollarCratePattern;
                                break;
                            case 2:
                                pattern = _tutoAmmoCratePattern;
                                break;
                            case 3:
                                pattern = _tutoGoldenCratePattern;
                                break;
                            default:
                                pattern = _tutoHealthCratePattern;
                                Debug.LogError("[AirSupportManager] More than 4 crates in tuto air support!");
                                break;
                        }
                        break;
                    // Falls back to the ammo pattern for any other type.
                    default:
                        pattern = AmmoCrateConfig.pattern;
                        Debug.LogError("Unknown Crate drop type : " + _eDropType);
                        break;
                }

                if(pattern != null)
                {
                    crate.InitToIdle(pattern);
                }
                else
                {
                    Debug.LogError("[AirSupportManager] The crate pattern is null!");
                    crate.InitToIdle(null);
                }
            }
            else
            {

                // Any bomb that is not explosive is treated as napalm.
                if (_eDropType == EDropType.E_DROP_TYPE_BOMBS_EXPLOSIVE)
                {
                    mover.hasFinishedEvent += BombHasHitTheGround;
                }
                else
                {
                    mover.hasFinishedEvent += NapalmHasHitTheGround;
                }
                mover.ParabolaTo(ToPosition, dropConfiguration.gravity, true);
            }
        }
    }
    
    /// <summary>
    /// Each landing handler unsubscribes itself first because pooled objects are reused and get a
    /// fresh subscription on every drop; without this, handlers would pile up and run several
    /// times.
    /// </summary>
    private void NapalmHasHitTheGround(GameObject go)
    {
        go.GetComponent<ParabolicMover>().hasFinishedEvent -= NapalmHasHitTheGround;

        Pool pool = poolByType[EDropType.E_DROP_TYPE_BOMBS_NAPALM];
        pool.DisposeInstance(go);
        // The explosion happens where the bomb landed, read from the instance after it is handed
        // back to the pool.
        Explosion(go.transform.position, true);
    }

    private void BombHasHitTheGround(GameObject go)
    {
        go.GetComponent<ParabolicMover>().hasFinishedEvent -= BombHasHitTheGround;

        Pool pool = poolByType[EDropType.E_DROP_TYPE_BOMBS_EXPLOSIVE];
        pool.DisposeInstance(go);
        Explosion(go.transform.position, false);
    }

    /// <summary>
    /// Plays the pooled blast effect and, separately, a pooled trigger sphere that damages
    /// Hittables within the blast radius once its detection is done. For napalm the lingering fire
    /// starts when the blast effect finishes, or at once if no effect instance was available.
    /// </summary>
    private void Explosion(Vector3 position,bool napalm)
    {
        //Explosion effect
        {
            Pool explosionPool = napalm ? _explosionNapalmPool : _explosionBombPool;
            GameObject fx = explosionPool.GetInstance();
            if (fx != null)
            {
                fx.transform.position = position;
                fx.GetComponent<SimpleFx>().StartFx(
                    delegate (GameObject go)
                    {
                        explosionPool.DisposeInstance(go);
                        if (napalm)
                        {
                            LaunchFire(position);
                        }
                    }
                    );
            }
            else
            {
                if (napalm)
                {
                    LaunchFire(position);
                }
            }
        }

        //Explosion detection
        {
            GameObject detectionGo = _detectionPool.GetInstance();
            if (detectionGo != null)
            {
                detectionGo.transform.position = position;
                detectionGo.GetComponent<SphereCollider>().radius = napalm ? _explosionNapalmRadius : _explosionBombRadius;
                if (napalm)
                {
                    detectionGo.GetComponent<TriggersAreaDetection>().StartTrigger(NapalmExplosionDetectionDone);
                }
                else
                {
                    detectionGo.GetComponent<TriggersAreaDetection>().StartTrigger(BombExplosionDetectionDone);
                }
            }
        }
    }

    /// <summary>
    /// Damages every Hittable the sphere detected, then stops the sphere and returns it to the
    /// shared pool so later checks can reuse it.
    /// </summary>
    private void BombExplosionDetectionDone(TriggersAreaDetection sender)
    {
        foreach (Hittable hittable in sender.Detect())
        {
            hittable.Hit(_explosionBombDamage);
        }
        sender.StopTrigger();
        _detectionPool.DisposeInstance(sender.gameObject);
    }

    private void NapalmExplosionDetectionDone(TriggersAreaDetection sender)
    {
        foreach (Hittable hittable in sender.Detect())
        {
            hittable.Hit(_explosionNapalmDamage);
        }
        sender.StopTrigger();
        _detectionPool.DisposeInstance(sender.gameObject);
    }

    /// <summary>
    /// A FireEffect is created even without a pooled visual, so napalm damage still ticks when
    /// _napalmPool is exhausted.
    /// </summary>
    private void LaunchFire(Vector3 position)
    {
        GameObject fxGO = _napalmPool.GetInstance();
        FireEffect fireEffect = new FireEffect(fxGO != null ? fxGO.GetComponent<SimpleFx>() : null, _napalmPool, position, _napalmDuration, _napalmTickInterval, NapalmTick);
        _activeFires.Add(fireEffect);
    }

    /// <summary>
    /// Each tick places a fresh detection sphere at the fire's position with the flame radius; if
    /// the shared pool is empty, that tick does no damage.
    /// </summary>
    private void NapalmTick(FireEffect fx)
    {
        GameObject detectionGo = _detectionPool.GetInstance();
        if (detectionGo != null)
        {
            detectionGo.GetComponent<SphereCollider>().radius = _napalmFlameRadius;
            detectionGo.transform.position = fx.position;
            detectionGo.GetComponent<TriggersAreaDetection>().StartTrigger(NapalmDetectionDone);
        }
    }

    private void NapalmDetectionDone(TriggersAreaDetection sender)
    {
        foreach (Hittable hittable in sender.Detect())
        {
            hittable.Hit(_napalmDamage);
        }
        sender.StopTrigger();
        _detectionPool.DisposeInstance(sender.gameObject);
    }

    private void NapalmFxHasEnded(GameObject sender)
    {
        _napalmPool.DisposeInstance(sender);
    }

    /// <summary>
    /// Crates switch to popping on landing; tutorial crates are also made immortal and raise their
    /// own event, so listeners can tell them apart from normal crates.
    /// </summary>
    private void CrateHasHitTheGround(GameObject go)
    {
        go.GetComponent<ParabolicMover>().hasFinishedEvent -= CrateHasHitTheGround;
        go.GetComponent<Crate>().InitToPopping();

        if (IsATutoCrate(go))
        {
            go.GetComponent<Crate>().SetImmortal(true);
            if (crateTutoHasHitTheGround != null)
            {
                crateTutoHasHitTheGround();
            }
        }
        else
        {
            if (crateHasHitTheGround != null)
            {
                crateHasHitTheGround();
            }
        }
    }

    /// <summary>
    /// LinkedList.Remove leaves the list unchanged when the crate is not in it, as with a tutorial
    /// crate.
    /// </summary>
    private void ACrateHasBeenHit(Crate crate)
    {
        activeCrates.Remove(crate);
    }

    /// <summary>
    /// Draws the configured flight line and, during a strike, each aim point with a line to its
    /// release point.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawLine(dropConfiguration.planesFrom, dropConfiguration.planesTo);
        Gizmos.DrawSphere(dropConfiguration.planesFrom, 2.0f);
        Gizmos.DrawSphere(dropConfiguration.planesTo, 2.0f);
        if (currentAimedPositions != null)
        {
            Gizmos.color = Color.red;
            for (int i = 0; i < currentAimedPositions.Count; ++i)
            {
                Gizmos.DrawSphere(currentAimedPositions[i], 1.0f);
                Gizmos.DrawLine(currentAimedPositions[i], currentDropPositions[i]);
            }
        }
    }
    void OnDrawGizmos()
    {
        Gizmos.DrawIcon(transform.position, "AirSupport.png", false);
    }

    /// <summary>
    /// Crate and bomb values map to pools by prefab name in Awake; E_DROP_TYPE_CRATE_TUTO has no
    /// pool and uses the crates made in Start.
    /// </summary>
    public enum EDropType
    {
        E_DROP_TYPE_CRATE_AMMO,
        E_DROP_TYPE_CRATE_HEALTH,
        E_DROP_TYPE_CRATE_NORMAL,
        E_DROP_TYPE_BOMBS_EXPLOSIVE,
        E_DROP_TYPE_BOMBS_NAPALM,
        E_DROP_TYPE_CRATE_TUTO,
    }
}

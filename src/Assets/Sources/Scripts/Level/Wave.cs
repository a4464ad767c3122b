/*
 * Runs one enemy wave as a timed spawner. Start resets the counters, and each Update call advances
 * a timer, releases one rank of characters through WaveSpawnEvent whenever the next spawn time
 * comes, and raises WaveEndEvent once the planned count is reached. ActuallySpawnACharacter and
 * the death handler keep a live count of this wave's characters, which one next-wave condition
 * reads. TriggerEvent fires at most once per Start, when the configured ENextWaveCondition is met.
 * Waves are built with FromWaveConstructor or DefaultWave, or copied with the constructor that
 * also fills the preferred spawn and destination orders.
 */
using System.Collections.Generic;
using UnityEngine;

public class Wave
{
    #region Public delegate

	public delegate void TriggerNextWaveCallback(Wave sender);
	public delegate void WaveEndCallback(Wave sender);
    public delegate void WaveSpawnCallback(Wave sender, int nbChar);

    #endregion

    #region Public events

    public event TriggerNextWaveCallback TriggerEvent;
	public event WaveSpawnCallback WaveSpawnEvent;
	public event WaveEndCallback WaveEndEvent;
    #endregion

    #region Public enums

    public enum ENextWaveCondition
	{
		E_NEXT_WAVE_CONDITION_TIMER,
		E_NEXT_WAVE_CONDITION_FINISHED,
		E_NEXT_WAVE_CONDITION_NOT_ANYONE_LEFT,
        E_NEXT_WAVE_CONDITION_NOT_ANYONE_LEFT_FROM_THIS_WAVE,
        E_NEXT_WAVE_CONDITION_MANUAL
	}
    
    public enum ELootOverrideType
    {
        E_LOOT_OVERRIDE_TYPE_NONE,
        E_LOOT_OVERRIDE_TYPE_LAST_GUY,
        E_LOOT_OVERRIDE_TYPE_FIRST_GUY,
        E_LOOT_OVERRIDE_TYPE_RANDOM_GUY,
        E_LOOT_OVERRIDE_TYPE_ALL
    }
    #endregion

    #region Private attributes
    /// <summary>
    /// Seconds between two rank spawns, added to fNextSpawnTime after each rank.
    /// </summary>
    private float fTimeBetween = 0.5f;
    private int _totalNumberOfUnits = 10;
    private int numberOfCharInARank = 3;
    /// <summary>
    /// Counts spawned units by whole ranks, even when the last rank is smaller, so it can pass
    /// _totalNumberOfUnits. For example, with 10 units and ranks of 3 it goes 3, 6, 9, 12 while 3,
    /// 3, 3 and 1 characters are requested.
    /// </summary>
    private int virtualCurrentNumberOfSpawnedUnits;
    private float fNextSpawnTime;
    private float fWaveTimer;
    /// <summary>
    /// Seconds after Start at which a TIMER-condition wave triggers the next wave.
    /// </summary>
    private float fWaveTimerTrigger = 1f;
    
    private ELootOverrideType   _lootOverrideType;
    private CratePattern        _overridenLootPattern;
    private float               _overridenLootChance;
    private LootProperties      _overridenLootProperties;
    
    private Character.ECharacterType _characterType;
    private ENextWaveCondition _nextWaveCondition;
	private Character.ECharacterClass _characterClass;


    private List<DestinationZone.EDestinationZoneType> _preferedSDestinationZoneOrder = new List<DestinationZone.EDestinationZoneType>();
    private List<SpawnPoint.ESpawnPointType> _preferedSpawnPointOrder = new List<SpawnPoint.ESpawnPointType>();

    /// <summary>
    /// Raised when the manager reports a real spawn and lowered on each real death, so it tracks
    /// this wave's characters still alive.
    /// </summary>
    private int numberOfActiveEnemiesInThisWave = 0;
    private bool bFinished;
    private bool bTrigger;
	#endregion

    #region Public properties

    /// <summary>
    /// Copies the timing, class, condition and loot settings from copy, but takes the character
    /// type from the argument. It takes the orders from template and pads them with every missing
    /// enum value. A new LootProperties is built from the copied pattern and chance, so each copy
    /// gets its own instance.
    /// </summary>
    public Wave(Wave copy, SpawnAndDestinationTemplate template, Character.ECharacterType characterType)
    {
        this.fTimeBetween = copy.fTimeBetween;
        this._totalNumberOfUnits = copy._totalNumberOfUnits;
        this.numberOfCharInARank = copy.numberOfCharInARank;
        this._nextWaveCondition = copy._nextWaveCondition;
        this.fWaveTimerTrigger = copy.fWaveTimerTrigger;
        this._characterClass = copy._characterClass;
        this._characterType = characterType;
        this._preferedSDestinationZoneOrder = new List<DestinationZone.EDestinationZoneType>(template.preferedDestinationZoneOrder);
        completeOrderList<DestinationZone.EDestinationZoneType>(ref _preferedSDestinationZoneOrder);
        this._preferedSpawnPointOrder = new List<SpawnPoint.ESpawnPointType>(template.preferedSpawnPointOrder);
        completeOrderList<SpawnPoint.ESpawnPointType>(ref _preferedSpawnPointOrder);
        
        this._lootOverrideType = copy._lootOverrideType;
        this._overridenLootPattern = copy._overridenLootPattern;
        this._overridenLootChance = copy._overridenLootChance;
        this._overridenLootProperties = new LootProperties(this._overridenLootPattern, this._overridenLootChance);
    }
    
    public Wave()
    {
        _lootOverrideType = ELootOverrideType.E_LOOT_OVERRIDE_TYPE_NONE;
        _overridenLootProperties = null;
    }
    
    public ELootOverrideType lootOverrideType
    {
        get { return _lootOverrideType; }
    }
    
    public LootProperties OverridenLootProperties
    {
        get { return _overridenLootProperties; }
    }

    /// <summary>
    /// Gets the total number of units.
    /// </summary>
    /// <value>The total number of units.</value>
    public int totalNumberOfUnits
	{
		get { return _totalNumberOfUnits; }
	}

    /// <summary>
    /// Gets the type of the character spawned in this wave.
    /// </summary>
    /// <value>The type of the character.</value>
    public Character.ECharacterType     characterType
	{
		get { return _characterType; }
	}

    /// <summary>
    /// Gets the condition until the manager go to next wave.
    /// </summary>
    /// <value>The next wave condition.</value>
    public ENextWaveCondition nextWaveCondition
	{
		get { return _nextWaveCondition; }
	}
	
	public Character.ECharacterClass characterClass
	{
		get { return _characterClass; }
	}

	public List<DestinationZone.EDestinationZoneType> preferedDestinationZoneOrder
    {
        get { return _preferedSDestinationZoneOrder; }
    }
    
    public List<SpawnPoint.ESpawnPointType> preferedSpawnPointOrder
    {
        get { return _preferedSpawnPointOrder; }
    }

    public bool CanBeDisposed
    {
        // A finished wave can go once it has fired its trigger, or when its condition is
        // NOT_ANYONE_LEFT or MANUAL, neither of which needs this wave's own trigger.
        get { return bFinished && (bTrigger || _nextWaveCondition == ENextWaveCondition.E_NEXT_WAVE_CONDITION_NOT_ANYONE_LEFT || _nextWaveCondition == ENextWaveCondition.E_NEXT_WAVE_CONDITION_MANUAL); }
    }

    public bool Finished
    {
        get { return bFinished; }
    }
    
    /// <summary>
    /// Returns true if last guy is predicted to spawn
    /// </summary>
    public bool lastSpawn
    {
        get
        {
            return this.virtualCurrentNumberOfSpawnedUnits >= this._totalNumberOfUnits;
        }
    }
    
    /// <summary>
    /// Returns true if first guys are predicted to spawn
    /// </summary>
    public bool firstSpawn
    { 
        get { 
            // Stays true from Start until the counter passes one rank. With ranks of 3, it is true
            // at 0 and 3 and false from 6 on.
            return this.virtualCurrentNumberOfSpawnedUnits <= this.numberOfCharInARank;
        }
    }
    
    /// <summary>
    /// Indicates if last guys are predicted to have the index.
    /// </summary>
    public bool LastSpawnContainsIndex(int index)
    {
        // True when index falls in the rank counted by the last step, counter minus rank up to but
        // not including counter. At counter 6 with rank 3, that covers indices 3, 4 and 5.
        return (this.virtualCurrentNumberOfSpawnedUnits-this.numberOfCharInARank <= index && this.virtualCurrentNumberOfSpawnedUnits > index);
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Starts this instance.
    /// </summary>
    public void Start()
    {
        // Must be called before Update, because it sets the spawn and trigger state back to zero
        // and false. That lets the same instance be run again.
        this.virtualCurrentNumberOfSpawnedUnits = 0;
        this.fWaveTimer = 0.0f;
        this.fNextSpawnTime = 0.0f;
        this.numberOfActiveEnemiesInThisWave = 0;

        this.bFinished = false;
        this.bTrigger = false;
    }

    /// <summary>
    /// Updates this instance.
    /// </summary>
    public void Update()
    {
        this.fWaveTimer += UnityEngine.Time.deltaTime;

        // The first rank goes out on the first Update after Start, since fNextSpawnTime starts at
        // 0. At most one rank is released per call, even when the timer has passed several spawn
        // times.
        if (this.fWaveTimer >= this.fNextSpawnTime && !this.bFinished)
        {
            if (this.virtualCurrentNumberOfSpawnedUnits >= this._totalNumberOfUnits)
            {
                // The wave is marked finished and the end event raised only while WaveEndEvent has
                // a subscriber. Without one, this branch runs again on later calls.
                if (WaveEndEvent != null)
                {
                    this.bFinished = true;
                    WaveEndEvent(this);

                    if (this._nextWaveCondition == ENextWaveCondition.E_NEXT_WAVE_CONDITION_FINISHED ||
                        this._nextWaveCondition == ENextWaveCondition.E_NEXT_WAVE_CONDITION_NOT_ANYONE_LEFT)
                        FireTriggerNextWaveEvent();
                }
            }
            else
            {
                // Asks for a full rank but caps it at the units still planned, with at least 1.
                // With 10 units, ranks of 3 and the counter at 9, this gives Clamp(3, 1, 1) = 1.
                int currentNumberOfCharToSpawn = Mathf.Clamp(numberOfCharInARank, 1, this._totalNumberOfUnits - this.virtualCurrentNumberOfSpawnedUnits);
                this.virtualCurrentNumberOfSpawnedUnits += numberOfCharInARank;
                this.fNextSpawnTime += this.fTimeBetween;

                if (WaveSpawnEvent != null)
                    WaveSpawnEvent(this, currentNumberOfCharToSpawn);
            }
        }

        // These two conditions are checked on every call, even after the wave has finished.
        // FireTriggerNextWaveEvent stops repeats. The per-wave condition waits for the planned
        // count to be reached and for no live character from this wave to remain.
        if (this._nextWaveCondition == ENextWaveCondition.E_NEXT_WAVE_CONDITION_TIMER && this.fWaveTimer >= this.fWaveTimerTrigger ||
            this._nextWaveCondition == ENextWaveCondition.E_NEXT_WAVE_CONDITION_NOT_ANYONE_LEFT_FROM_THIS_WAVE && this.numberOfActiveEnemiesInThisWave <= 0 && this.virtualCurrentNumberOfSpawnedUnits >= this._totalNumberOfUnits)
            FireTriggerNextWaveEvent();
    }

    /// <summary>
    /// Called when the manager has sucessfully instantiated a character.
    /// </summary>
    /// <param name="ch">Ch.</param>
    public void ActuallySpawnACharacter(Character ch)
    {
        this.numberOfActiveEnemiesInThisWave++;
        // Subscribes so the death handler can lower the live count. The handler unsubscribes
        // itself on death.
        ch.SomethingHappenToThisCharacter += SomethingHappenedToACharacterOfThisWave;
    }

    /// <summary>
    /// Froms the wave constructor.
    /// </summary>
    /// <returns>The wave constructor.</returns>
    /// <param name="construct">Construct.</param>
    public static Wave FromWaveConstructor(WaveConstructor construct)
    {
        Wave theWave = new Wave();;
        theWave.fTimeBetween = construct.template.timeBetween;
        theWave._totalNumberOfUnits = construct.template.totalNumberOfUnits;
        theWave.numberOfCharInARank = construct.template.numberOfCharInARank;
        theWave._characterClass = construct.template.characterClass;
        theWave._nextWaveCondition = construct.nextWaveCondition;
        theWave.fWaveTimerTrigger = construct.waveTimer;
        
        theWave._lootOverrideType = construct.OverrideLootMethod;
        
        if (construct.OverrideLootMethod == ELootOverrideType.E_LOOT_OVERRIDE_TYPE_NONE)
        {
            theWave._overridenLootPattern = null;
        }
        else
        {
            // The override pattern is instantiated, so each wave works on its own copy and not on
            // the constructor's asset.
            theWave._overridenLootPattern = (CratePattern)GameObject.Instantiate(construct.OverridenLootPattern);
        }
        
        theWave._overridenLootChance = construct.OverridenLootChance;
        
        return theWave;
    }
    
    public static Wave DefaultWave()
    {
        Wave theWave = new Wave();
        completeOrderList<DestinationZone.EDestinationZoneType>(ref theWave._preferedSDestinationZoneOrder);
        completeOrderList<SpawnPoint.ESpawnPointType>(ref theWave._preferedSpawnPointOrder);
        return theWave;
    }
    
    /// <summary>
    /// Appends to the list every value of EnumType that is not already in it, in place. An empty
    /// list gets every value, and values already listed, including duplicates, keep their positions
    /// in front. For example, with values A, B and C and a list holding C, the list ends up with C
    /// followed by A and B, in the set's enumeration order.
    /// </summary>
    private static void completeOrderList<EnumType>(ref List<EnumType> incompleteOrder)
    {
        HashSet<EnumType> otherUnusedTypes = new HashSet<EnumType>();
        
        System.Array array = System.Enum.GetValues(typeof(EnumType));
        foreach (EnumType et in array)
	    {
            otherUnusedTypes.Add(et);
        }
        
        foreach (EnumType et in incompleteOrder)
        {
            otherUnusedTypes.Remove(et);
        }
        
        foreach (EnumType et in otherUnusedTypes)
        {
            incompleteOrder.Add(et);
        }
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Somethings the happened to A character of this wave.
    /// </summary>
    /// <param name="go">Go.</param>
    /// <param name="eEventType">E event type.</param>
    private void SomethingHappenedToACharacterOfThisWave(GameObject go, Character.ECharacterEventType eEventType)
    {
        // Only the REALLY_DIED event counts. Other character events leave the count and the
        // subscription as they are.
        if (eEventType == Character.ECharacterEventType.E_CHARACTER_EVENT_REALLY_DIED)
        {
            this.numberOfActiveEnemiesInThisWave--;
            go.GetComponent<Character>().SomethingHappenToThisCharacter -= SomethingHappenedToACharacterOfThisWave;
        }
    }

    /// <summary>
    /// Fires the trigger next wave event.
    /// </summary>
    private void FireTriggerNextWaveEvent()
    {
        // bTrigger makes the event fire at most once between Start calls. It is set only when a
        // subscriber exists, so with no subscriber a later call can still fire.
        if (!this.bTrigger && this.TriggerEvent != null)
        {
            this.bTrigger = true;
            this.TriggerEvent(this);
        }
    }

    #endregion

    public override string ToString()
    {
        return "( Wave : has spawned " + this.virtualCurrentNumberOfSpawnedUnits + " units, bFinished " + this.bFinished + " bTriggered " + this.bTrigger + " )";
    }
}

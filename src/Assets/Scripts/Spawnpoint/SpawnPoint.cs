/*
 * Turns a wave's spawn requests into characters that walk along this point's serialized path
 * toward reachable destination zones. Awake builds an empty lookup for every character class and
 * zone type and subscribes to path and scene events. Start registers the point with the
 * WaveManager, and destination zones then add themselves if the path can reach them. SpawnWave
 * ties the point to one wave: each spawn request picks zones and pooled characters, spreads them
 * across the path width and applies loot overrides. When the wave ends the point goes back to idle
 * and raises the static availability event.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Valbezo.Game;

public class SpawnPoint : MonoBehaviour
{
	public delegate void SpawnPointIsAvailable (SpawnPoint sp);
	/// <summary>
	/// Raised from WaveHasEnded, after this point has unsubscribed from its wave and become idle
	/// again.
	/// </summary>
	public static event SpawnPointIsAvailable spawnPointIsAvailableEvent	;

	/// <summary>
	/// Raised at the end of SpawnOneCharacter, once the character is placed on the path and
	/// switched to walking.
	/// </summary>
	public static event Action<SpawnPoint, Character> characterIsSpawned;

	public enum ESpawnPointType
	{
		E_SPAWN_POINT_TYPE_NONE		= 0,
		E_SPAWN_POINT_TYPE_EASY		= 1,
		E_SPAWN_POINT_TYPE_MEDIUM	= 2,
		E_SPAWN_POINT_TYPE_HARD		= 3
	}
	
	public enum ESpawnPointState
	{
		E_SPAWN_POINT_STATE_IDLE		= 0,
		E_SPAWN_POINT_STATE_SPAWNING	= 1,
		/// <summary>
		/// Available is the same value as Idle, so a point is available exactly when no wave is
		/// attached.
		/// </summary>
		E_SPAWN_POINT_STATE_AVAILABLE	= E_SPAWN_POINT_STATE_IDLE
	}

    [SerializeField]
    private SpawnPoint.ESpawnPointType _spawnPointType = SpawnPoint.ESpawnPointType.E_SPAWN_POINT_TYPE_NONE;
    public SpawnPoint.ESpawnPointType SpawnPointType { get { return _spawnPointType; } }

	private SpawnPoint.ESpawnPointState _spawnPointState = SpawnPoint.ESpawnPointState.E_SPAWN_POINT_STATE_IDLE;
	public SpawnPoint.ESpawnPointState SpawnPointState { get { return _spawnPointState; } }

	/// <summary>
	/// Set by SpawnWave and cleared in WaveHasEnded; the spawn handlers read the loot and zone
	/// preferences from it.
	/// </summary>
	private Wave currentWave = null;
	
	[SerializeField]
	private ValbezoPath path;

	/// <summary>
	/// Index of the wave unit that may get the random-guy loot override; it stays -1 until
	/// SpawnWave draws it.
	/// </summary>
	private int randomGuyIndex = -1;
	/// <summary>
	/// Redrawn in SpawnWave; used modulo the number of characters in one spawn batch to choose a
	/// slot in that batch.
	/// </summary>
	private int randomGuyInRank = 100;

	/// <summary>
	/// Keyed by character class, then by zone type; Awake fills every key with an empty set, so
	/// lookups never miss a key.
	/// </summary>
	private Dictionary<Character.ECharacterClass, Dictionary<DestinationZone.EDestinationZoneType, HashSet<DestinationZone>>> accessibleShootZones = new Dictionary<Character.ECharacterClass, Dictionary<DestinationZone.EDestinationZoneType, HashSet<DestinationZone>>>();
	
	private static Color gizmoRayColor = new Color (0.5f, 1.5f, 0f, 1);
	private static Color gizmoAccessibleRayColor = new Color (1.5f, 0.5f, 0f, 1);
	private static float gizmoSphereSize = 1;
	
	void Start()
	{
		// Registration is skipped when no WaveManager instance exists, but the counter below is
		// still decremented.
		WaveManager aWaveManager = WaveManager.Instance;
		if (aWaveManager != null)
		{
			aWaveManager.registerASpawnPoint (this);
		}

		// Balances the increment in Awake, so the counter gives how many zones and spawn points
		// have run Awake but not Start.
		WaveManager.NbDestinationZoneAndSpawnPointAwakenButNotStarted = WaveManager.NbDestinationZoneAndSpawnPointAwakenButNotStarted - 1;
	}
	
	/// <summary>
	/// Needs Awake to have run first, because it indexes the nested sets directly. The zone is kept
	/// only if this point's path can reach its node, and adding the same zone twice leaves one
	/// copy.
	/// </summary>
	public void registerADestinationZone (DestinationZone dz)
	{
		if (path != null
		    && path.IsNodeAccessible (dz.m_DijsktraId))
		{
			accessibleShootZones [dz.CharacterClass][dz.ShootZoneType].Add (dz);
		}
	}

	private void Awake() 
	{
		WaveManager.NbDestinationZoneAndSpawnPointAwakenButNotStarted++;

		foreach( Character.ECharacterClass charClass in Enum.GetValues( typeof( Character.ECharacterClass ) ) )
		{
			accessibleShootZones [charClass] = new Dictionary<DestinationZone.EDestinationZoneType, HashSet<DestinationZone>>();
		    foreach( DestinationZone.EDestinationZoneType shootZoneType in Enum.GetValues( typeof( DestinationZone.EDestinationZoneType ) ) )
			{
				accessibleShootZones[charClass][shootZoneType] = new HashSet<DestinationZone>();
			}
		}
		// Subscriptions are removed in OnStartExitScene, which both scene exit and OnDestroy call;
		// removing a handler that is not subscribed does nothing.
		ValbezoPath.APathHasBeenDestroyed += APathHasBeenDestroyed;

		InGameScene.StartExitInGameSceneEvent += OnStartExitScene;
	}
	
	private void OnStartExitScene()
	{
		ValbezoPath.APathHasBeenDestroyed -= APathHasBeenDestroyed;
		InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;
	}

	private void OnDestroy()
	{
		OnStartExitScene();
	}
	
	/// <summary>
	/// Checks every registered zone again against this point's own path, whatever path was
	/// destroyed. Unreachable zones are collected first and removed afterward, because a HashSet
	/// cannot be changed while it is being enumerated.
	/// </summary>
	private void APathHasBeenDestroyed(ValbezoPath destroyedPath)
	{
		foreach (Dictionary<DestinationZone.EDestinationZoneType, HashSet<DestinationZone>> shootZonesOfThisType in accessibleShootZones.Values)
		{
			foreach (HashSet<DestinationZone> shootZones in shootZonesOfThisType.Values)
			{
				List<DestinationZone> zonesToRemove = new List<DestinationZone>();
				foreach (DestinationZone shootZone in shootZones)
				{
					if (! path.IsNodeAccessible (shootZone.m_DijsktraId))
					{
						zonesToRemove.Add (shootZone);
					}
				}
				
				foreach (DestinationZone zone in zonesToRemove)
				{
					shootZones.Remove (zone);
				}
			}
		}
	}
	
	public void SpawnWave( Wave wave )
	{
		// Random.Range with integers excludes the upper bound, so the index lies in [0,
		// totalNumberOfUnits).
		randomGuyIndex = UnityEngine.Random.Range(0, wave.totalNumberOfUnits);
		randomGuyInRank = UnityEngine.Random.Range (0, 42); // rank!

		_spawnPointState = SpawnPoint.ESpawnPointState.E_SPAWN_POINT_STATE_SPAWNING;
		currentWave = wave;
		
		currentWave.WaveEndEvent += WaveHasEnded;
		currentWave.WaveSpawnEvent += WaveWantsToSpawnCharacter;
	}
	
	private void WaveHasEnded( Wave sender )
	{
		this._spawnPointState = SpawnPoint.ESpawnPointState.E_SPAWN_POINT_STATE_IDLE;
		currentWave.WaveEndEvent -= WaveHasEnded;
		currentWave.WaveSpawnEvent -= WaveWantsToSpawnCharacter;
		currentWave = null;

		// Notifier le manager
		if( spawnPointIsAvailableEvent != null ) { spawnPointIsAvailableEvent( this ); }
	}
	
	/// <summary>
	/// First reserves one zone spot and one pooled character per requested slot. The zone is
	/// reserved only after a character is found, so a failed pool request holds no spot. When
	/// either lookup fails, each remaining slot is reported once as not spawned with its cause, and
	/// the loop stops. Only the allocated characters are then spawned.
	/// </summary>
	private void WaveWantsToSpawnCharacter( Wave sender, int nbChar )
	{
		GameObject[] characterInstances= new GameObject[nbChar];

		DestinationZone[] destZones = new DestinationZone[nbChar];
		int allocatedDestZones = 0;

		WaveManager waveManager = WaveManager.Instance;
		for( int idChar = 0; idChar < nbChar; idChar++ )
		{
			DestinationZone dz = GetAShootZone (currentWave.preferedDestinationZoneOrder, currentWave.characterClass);
			if (dz == null) 
			{
				for (; idChar < nbChar; idChar++)
				{
					WaveManager.Instance.characterNotSpawned (this, WaveManager.ENotSpawnedCause.E_NOT_SPAWNED_CAUSE_NO_SHOOTZONE);
				}
				break;
			}

			GameObject carac = waveManager.GetACharacter (currentWave.characterType);
			if (carac == null) 
			{
				for (; idChar < nbChar; idChar++)
				{
					WaveManager.Instance.characterNotSpawned (this, WaveManager.ENotSpawnedCause.E_NOT_SPAWNED_CAUSE_EMPTY_POOL);
				}
				break;
			}

			dz.ReserveASpot (carac);
			destZones[idChar] = dz;
			characterInstances[idChar] = carac;
			++allocatedDestZones;
		}

		float defaultOffset = 0;
		float offsetBetweenChar = 0;
		float waveWidth = 1.5f;

		// The batch is spread evenly over 1.5 units. For example, 3 characters give a start of
		// -0.75 and a step of 0.75, so the offsets are -0.75, 0 and 0.75. A single character stays
		// at offset 0.
		if (allocatedDestZones > 1) {
			defaultOffset = -waveWidth * 0.5f;
			offsetBetweenChar = waveWidth / (allocatedDestZones - 1.0f);
		}

		// The first and last flags apply only when the wave marks this batch as its first or last
		// spawn. The random slot is randomGuyInRank modulo the batch size; for example, 7 with 3
		// characters picks slot 1. With no allocated characters the loop does not run, so there is
		// no modulo by zero.
		for (int idChar = 0; idChar < allocatedDestZones; ++idChar) {
			SpawnOneCharacter (characterInstances [idChar], defaultOffset, destZones [idChar], (idChar == 0 && sender.firstSpawn), (idChar == allocatedDestZones - 1 && sender.lastSpawn),
			                   (idChar == randomGuyInRank % allocatedDestZones && sender.LastSpawnContainsIndex(randomGuyIndex)) // override distribution
			              );			
			defaultOffset += offsetBetweenChar;
		}
	}

	/// <summary>
	/// Reports the spawn to the wave, applies the wave's loot override if the case matches, and
	/// sets the destination, width offset and spline. The character is placed at the controller's
	/// position only after the spline and offset are set, so it starts on this path. The controller
	/// then switches to walking, and characterIsSpawned is raised.
	/// </summary>
	private void SpawnOneCharacter(GameObject character, float fPathOffset, DestinationZone sz, bool bFirstCharOfTheWave, bool bLastCharOfTheWave, bool bIsTheRandomGuy)
	{
		Character charCaract = character.GetComponent<Character>();
		currentWave.ActuallySpawnACharacter (charCaract);
		
		switch(currentWave.lootOverrideType)
		{
		case Wave.ELootOverrideType.E_LOOT_OVERRIDE_TYPE_FIRST_GUY:
			if (bFirstCharOfTheWave) charCaract.LootProperties = currentWave.OverridenLootProperties;
			break;
		case Wave.ELootOverrideType.E_LOOT_OVERRIDE_TYPE_LAST_GUY:
			if (bLastCharOfTheWave) charCaract.LootProperties = currentWave.OverridenLootProperties;
			break;
		case Wave.ELootOverrideType.E_LOOT_OVERRIDE_TYPE_ALL:
			charCaract.LootProperties = currentWave.OverridenLootProperties;
			break;
		case Wave.ELootOverrideType.E_LOOT_OVERRIDE_TYPE_RANDOM_GUY:
			if (bIsTheRandomGuy) charCaract.LootProperties = currentWave.OverridenLootProperties;
			break;
		case Wave.ELootOverrideType.E_LOOT_OVERRIDE_TYPE_NONE:
			break;
		default:
			Debug.LogWarning("The loot override type " + currentWave.lootOverrideType + " is not known!");
			break;
		}
		
		character.collider.enabled = true;
		charCaract.shootProperties.shootZoneDestination = sz;

		var cc = charCaract.GetComponent<CharacterControllerWalking>();
		cc.m_WidthOffset = fPathOffset;
		cc.Spline = this.path;

		character.transform.position = cc.GetPosition();
		charCaract.controller.SetNextController<CharacterControllerWalking>();

		if (characterIsSpawned != null) characterIsSpawned(this, charCaract);
	}
	
	/// <summary>
	/// Goes through the zone types in the wave's preferred order and returns the first zone with a
	/// free position, or null if none has one. Within one type the choice follows HashSet
	/// enumeration order.
	/// </summary>
	private DestinationZone GetAShootZone( List<DestinationZone.EDestinationZoneType> shootZoneTypeOrder, Character.ECharacterClass charClass )
	{
		DestinationZone dz = null;
		foreach( DestinationZone.EDestinationZoneType shootZoneType in shootZoneTypeOrder )
		{
			HashSet<DestinationZone> hsd = accessibleShootZones[charClass][ shootZoneType ];
			
			foreach( DestinationZone d in hsd ) {
				if( d.AvailablePositionCount > 0 ) {
					dz = d;
					break;
				}
			}
			if( dz != null ) { break; }
		}
		return dz;
	}
	
	void OnDrawGizmosSelected()
	{
		if ( path )
		{
			Gizmos.color = gizmoRayColor;
			// The first spline point is stored relative to the path, so the path's transform
			// position is added to get a world position.
			Vector3 pos = this.path.Spline.GetIterator ().GetPosition () + path.transform.position;
			
			Gizmos.DrawWireSphere(pos, gizmoSphereSize);
			Gizmos.DrawLine(transform.position, pos);
		}
		
		foreach (Dictionary<DestinationZone.EDestinationZoneType, HashSet<DestinationZone>> shootZonesOfThisType in accessibleShootZones.Values)
		{
			foreach (HashSet<DestinationZone> shootZones in shootZonesOfThisType.Values)
			{
				foreach (DestinationZone shootZone in shootZones)
				{
					Gizmos.color = gizmoAccessibleRayColor;
					Gizmos.DrawLine (transform.position, shootZone.transform.position);
				}
			}
		}
	}
	
	void OnDrawGizmos()
	{
		Gizmos.DrawIcon(transform.position, "SpawnPoint.png", false);
	}
}

/*
 * Serializable settings a character uses for speed, walking, shooting and loot, edited in the
 * Inspector. Animation names are stored as comma-separated strings; Init splits them into lists,
 * and the getters then return a random entry. Hit names prefixed with a bracketed ammo tag are
 * moved into a per-ammo lookup. The walk and stand CurrentAnimationName setters play the new clip
 * only while the character is in the matching state, and WalkProperties derives a playback rate
 * per meter from the character's scale and the clip's frame rate.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;


[Serializable]
public class SpeedProperties
{
	[SerializeField]
	private float _speed = 20.0f;
	
	public SpeedProperties()
	{}
	
	public float Speed
	{
		get { return _speed; }
	}
}

[Serializable]
public class WalkProperties
{
	[SerializeField]
	private string _walkAnimationNames = "Walk";
	private List<string> _walkAnimationNamesList = new List<string>();
	
	[SerializeField]
	private string _hitAnimationNames = "Resist_Bullet01";
	private List<string> _hitAnimationNamesList = new List<string>();
	private Dictionary<AmmoType, string> _hitAnimationNamesDictionary = new Dictionary<AmmoType, string>();
	
	[SerializeField]
	private float _distancePerFrame = 0.1875f; //The distance in m that has the runner to travel in order to display 1 more frame of run animation (at scale 1)
	
	//Current cycle
	private string _currentWalkAnimationName;

	public string WalkAnimationName
	{
		// Before Init the list is empty and indexing it throws. Random.Range with ints excludes
		// the upper bound, so every entry can be picked.
		get { return _walkAnimationNamesList[UnityEngine.Random.Range(0, _walkAnimationNamesList.Count)]; } 
	}
	
	public string HitAnimationName(AmmoType eAmmoType)
	{
		if (_hitAnimationNamesDictionary.ContainsKey(eAmmoType))
			return _hitAnimationNamesDictionary[eAmmoType];
		else
			return _hitAnimationNamesList[UnityEngine.Random.Range(0, _hitAnimationNamesList.Count)];
	}
	
	private void InitHitAnimation()
	{
		// Example: "Resist_Bullet01,[E_INCENDIARY]Burn01" leaves Resist_Bullet01 in the list and
		// maps E_INCENDIARY to Burn01. A repeated E_INCENDIARY tag makes Dictionary.Add throw.
		_hitAnimationNamesList.AddRange(_hitAnimationNames.Split(','));
		foreach (string currentHitAnimationName in _hitAnimationNamesList.FindAll(s => s.StartsWith("[")))
		{
			string[] array = currentHitAnimationName.Split(']');
			if (array[0] == "[E_INCENDIARY")
				_hitAnimationNamesDictionary.Add( AmmoType.E_INCENDIARY, array[1]);
			else
				Debug.LogError("Unknown Tag \"" + array[0] + "\", ignoring");
		}
		// Tagged entries are removed so that random picks use only untagged names.
		_hitAnimationNamesList.RemoveAll(s => s.StartsWith("["));
	}
	
	public float distancePerFrame
	{
		get { return _distancePerFrame; }
	}

	public string CurrentAnimationName
	{
		get { return _currentWalkAnimationName; }
		set
		{
			// Outside the walking state the value is neither played nor stored.
			if (_character != null && _character.CharacterState == Character.ECharacterState.E_CHARACTER_STATE_WALKING)
			{
				Animation animation = _character.Child.animation;
				// Setting the clip that is already playing rewinds it instead of crossfading into
				// itself.
				if (animation.IsPlaying(value))
				{
					animation.Rewind();
				}
				else
				{
					animation.CrossFade(value, 0.1f);
				}
				_currentWalkAnimationName = value;
			}
		}
	}
	
	public string HasFinishWalkCycle()
	{
		// Only picks the next random name; ProcessWalkAnimation is what plays it.
		_currentWalkAnimationName = WalkAnimationName;
		return _currentWalkAnimationName;
	}
	
	private Character _character;
	
	/// <summary>
	/// Set by Init. Multiplying ground speed by this value gives the animation playback speed.
	/// </summary>
	[HideInInspector]
	public float timePerMeterFrame;
	
	public void Init(Character character)
	{
		_character = character;
		_walkAnimationNamesList.AddRange(_walkAnimationNames.Split(','));
		
		InitHitAnimation();
		
		_currentWalkAnimationName = WalkAnimationName;
		
		float characterScale = character.transform.localScale.z;
		float fps = 30.0f;
		
		// Uses the name chosen just above. If no state matches that name, 30 fps is kept.
		AnimationState animState = character.Child.animation[character.walkProperties.CurrentAnimationName];
		if (animState != null)
			fps = animState.clip.frameRate;

		// Example: 0.1875 m per frame at scale 1 and 30 fps means 5.625 m/s plays at normal speed,
		// so timePerMeterFrame is about 0.178.
		timePerMeterFrame = 1.0f / (distancePerFrame * characterScale * fps);
	}
}

[Serializable]
public class ShootProperties
{
	[SerializeField]
	private DamageProperties _damage = new DamageProperties();
	
	[SerializeField]
	private float _shootCooldown = 5.0f;

	[SerializeField]
	private GameObject _projectilePrefab;
	
	[SerializeField]
	private Vector3 _projectileOffset = Vector3.zero;

	[SerializeField]
	private GameObject _hitBunkerFxPrefab;
	
	[SerializeField]
	private GameObject _fireFxPrefab;
	
	[SerializeField]
	private Vector3 _fireFxOffset = Vector3.zero;

	[SerializeField]
	private float _timeOffsetSinceAnimationStart;
	
	[SerializeField]
	private float _projectileSpeed = 300.0f;
	
	[SerializeField]
	private string _fireAnimationNames = "Fire01,Fire02";
	private List<string> _fireAnimationNamesList = new List<string>();
	
	[SerializeField]
	private string _standAnimationNames = "Idle01";
	private List<string> _standAnimationNamesList = new List<string>();

	[SerializeField]
	private string _hitAnimationNames = "Resist_Bullet02";
	private List<string> _hitAnimationNamesList = new List<string>();
	private Dictionary<AmmoType, string> _hitAnimationNamesDictionary = new Dictionary<AmmoType, string>();
	
	/// <summary>
	/// -1 means no spot is assigned, and Init resets both spots to it.
	/// </summary>
	[HideInInspector]
	public int shootSpot = -1;
	[HideInInspector]
	public int noStopShootSpot = -1;
	private string _currentStandAnimationName = "Idle01";
	[HideInInspector]
	public NoStopShootZone noStopShootZone;
	public DestinationZone shootZoneDestination;
	
	public ShootProperties()
	{}
	
	public DamageProperties DamageProperties
	{
		get { return _damage; }
	}
	
	public float ShootCooldown
	{
		get { return _shootCooldown; }
	}
	
	public GameObject ProjectilePrefab
	{
		get { return _projectilePrefab; }
	}
	
	public Vector3 ProjectileOffset
	{
		get { return _projectileOffset; }
	}
	
	public GameObject HitBunkerFxPrefab
	{
		get { return _hitBunkerFxPrefab; }
	}
	
	public GameObject FireFxPrefab
	{
		get { return _fireFxPrefab; }
	}
	
	public Vector3 FireFxOffset
	{
		get { return _fireFxOffset; }
	}
	
	public float TimeOffsetSinceAnimationStart
	{
		get { return _timeOffsetSinceAnimationStart; }
	}
	
	public float ProjectileSpeed
	{
		get { return _projectileSpeed; }
	}

	public string FireAnimationName
	{
		get { return _fireAnimationNamesList[UnityEngine.Random.Range(0, _fireAnimationNamesList.Count)]; } 
	}
	
	public string StandAnimationName
	{
		get { return _standAnimationNamesList[UnityEngine.Random.Range(0, _standAnimationNamesList.Count)]; } 
	}
	
	public string HitAnimationName(AmmoType eAmmoType)
	{
		if (_hitAnimationNamesDictionary.ContainsKey(eAmmoType))
			return _hitAnimationNamesDictionary[eAmmoType];
		else
			return _hitAnimationNamesList[UnityEngine.Random.Range(0, _hitAnimationNamesList.Count)];
	}
	
	private void InitHitAnimation()
	{
		_hitAnimationNamesList.AddRange(_hitAnimationNames.Split(','));
		foreach (string currentHitAnimationName in _hitAnimationNamesList.FindAll(s => s.StartsWith("[")))
		{
			string[] array = currentHitAnimationName.Split(']');
			if (array[0] == "[E_INCENDIARY")
				_hitAnimationNamesDictionary.Add( AmmoType.E_INCENDIARY, array[1]);
			else
				Debug.LogError("Unknown Tag \"" + array[0] + "\", ignoring");
		}
		_hitAnimationNamesList.RemoveAll(s => s.StartsWith("["));
	}
	
	public string CurrentAnimationName
	{
		get { return _currentStandAnimationName; }
		set
		{
			// Outside the standing state the value is neither played nor stored.
			if (_character != null && _character.CharacterState == Character.ECharacterState.E_CHARACTER_STATE_STANDING)
			{
				Animation animation = _character.Child.animation;
				if (animation.IsPlaying(value))
				{
					animation.Rewind();
				}
				else
				{
					animation.CrossFade(value, 0.1f);
				}
				_currentStandAnimationName = value;
			}
		}
	}
	
	/// <summary>
	/// Picks the next random stand name without playing it.
	/// </summary>
	public void HasFinishStandCycle()
	{
		_currentStandAnimationName = StandAnimationName;
	}
	
	private Character _character;
	public void Init(Character character)
	{
		shootSpot = -1;
		noStopShootSpot = -1;
		_character = character;
		_fireAnimationNamesList.AddRange(_fireAnimationNames.Split(','));
		_standAnimationNamesList.AddRange(_standAnimationNames.Split(','));
		
		InitHitAnimation();
		_currentStandAnimationName = StandAnimationName;
	}
}

[Serializable]
public class LootProperties
{
	public CratePattern cratePattern;
	public float lootChancePercentage;
	
	public LootProperties(CratePattern cratePattern, float lootChancePercentage)
	{
		this.cratePattern = cratePattern;
		this.lootChancePercentage = lootChancePercentage;
	}
	
	public LootProperties()
	{
	}
}

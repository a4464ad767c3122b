/*
 * Maps each character type to an object pool, built in Awake from the inspector list and keyed by
 * the type on each prefab's Character component. Types with no pool fall back to the last valid
 * pool and are flagged, so GetPool logs an error when one is used. Pools start only once Start has
 * run and AddOverridableCharacterAttributes has supplied the per-mission attributes, whichever of
 * the two comes last.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class CharacterPoolManager : MonoBehaviour
{
    /// <summary>
    /// class used to handle pools of characters.
    /// </summary>
    [Serializable]
    private class CharacterPool
    {
        public WaveManager.OverridableCharacterAttributes overridableAttributes = new WaveManager.OverridableCharacterAttributes();
        [HideInInspector]
        public bool isGood = true;
        public Pool characterPool = new Pool();
    }

    /// <summary>
    /// Inspector variables
    /// </summary>
    [SerializeField]
    private List<Pool> _characterPools = new List<Pool>();


    /// <summary>
    /// Private memebers
    /// </summary>
    private bool _started = false;
    private bool _attribSet = false;
    private List<Character.ECharacterType> _poolsToStart = new List<Character.ECharacterType>();
    /// <summary>
    /// After Awake this holds an entry for every value of ECharacterType.
    /// </summary>
    private Dictionary<Character.ECharacterType, CharacterPool> Pools = new Dictionary<Character.ECharacterType, CharacterPool>();


    /// <summary>
    /// Awake
    /// </summary>
    void Awake()
    {
        // lastPoolID is the list index of the last entry that has a prefab, and count also
        // advances for skipped entries. With no valid entry it stays -1, and the fallback below
        // then indexes _characterPools[-1] and throws.
        int lastPoolID = -1;
        int count = 0;
        foreach (Pool pool in _characterPools)
        {
            if (pool == null || pool.Prefab == null)
            {
                Debug.LogError("[WaveManager] One of the character pool does not define a prefab.");
                count++;
                continue;
            }
            lastPoolID = count;
            Character.ECharacterType type = pool.Prefab.GetComponent<Character>().characterType;
            Debug.Log("[WaveManager] found a pool of " + type);
            if (Pools.ContainsKey(type))
            {
                Debug.LogError("[WaveManager] There is multiple character pool with the type " + type + ". The prefabs are : " + pool.Prefab.name + " and " + Pools[type].characterPool.Prefab.name + ". Ignoring the last one.");
            }

            CharacterPool cPool = new CharacterPool();
            cPool.characterPool = pool;
            // For a repeated type this replaces the earlier entry, so the later pool in the list
            // is kept. The type is then listed twice in _poolsToStart, which Distinct removes.
            Pools[type] = cPool;
            _poolsToStart.Add(type);
            count++;

        }

        foreach (Character.ECharacterType type in Enum.GetValues(typeof(Character.ECharacterType)))
        {
            if (!Pools.ContainsKey(type))
            {
                Debug.LogWarning("[WaveManager] There is no pool associated with the character type " + type + ". defaulting to an existing pool.");
                CharacterPool pool = new CharacterPool();
                // A fallback shares another type's Pool object and is not added to _poolsToStart,
                // so it is started only through that other type.
                pool.characterPool = _characterPools[lastPoolID];
                pool.isGood = false;
                Pools[type] = pool;
            }
        }
    }

    /// <summary>
    /// Start
    /// </summary>
    void Start()
    {
        _started = true;
        if (_attribSet)
            StartThePools();
    }

    private void StartThePools()
    {
        foreach (Character.ECharacterType type in _poolsToStart.Distinct())
        {
            CharacterPool pool = Pools[type];
            pool.characterPool.Start(gameObject, pool.overridableAttributes.PoolInitializerFunction, pool.overridableAttributes.PoolGetterFunction, DeactivateCharacter);
        }
    }

    /// <summary>
    /// Passed to each pool as its deactivate callback; hit points are reset before the basic
    /// deactivation.
    /// </summary>
    void DeactivateCharacter(GameObject go)
    {
        go.GetComponent<Character>().hitPointProperties.ResetHitPoint();
        Pool.DeactivateBasicFunction(go);
    }

    /// <summary>
    /// Global API functions
    /// </summary>
    public void AddOverridableCharacterAttributes(List<WaveManager.OverridableCharacterAttributes> overridenAttributes, WaveManager.EMission eMission)
    {
        foreach (WaveManager.OverridableCharacterAttributes attr in overridenAttributes)
        {
            if (attr != null && attr.overrideForMission == eMission)
            {
                // A later match for the same type replaces an earlier one.
                Pools[attr.eCharacterType].overridableAttributes = attr;
            }
        }

        _attribSet = true;
        if (_started)
            StartThePools();

    }

    public Pool GetPool(Character.ECharacterType eType)
    {
        CharacterPool cPool = Pools[eType];

        if (!cPool.isGood)
            Debug.LogError("[WaveManager] You are trying to access a missing pool!!! " + eType);

        return cPool.characterPool;
    }

}

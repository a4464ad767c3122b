/*
 * Pre-instantiates copies of a prefab under an owner object, then hands them out and takes them
 * back without destroying them. Start fixes the callbacks and builds the first batch through
 * initPool; after that the prefab and options refuse changes. Each instance sits in one of two
 * dictionaries, available or in use, keyed by the object with its slot index in _pool as value.
 * GetInstance moves one across and DisposeInstance moves it back. Auto-growable pools double in
 * size when empty.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class Pool
{
	#region ENUMS, TYPEDEFS...
	public delegate GameObject Instantiator(GameObject prefab);
	public delegate void Initializer(GameObject go);
	public delegate bool DisposeCondition(GameObject t);
	#endregion
	
	[SerializeField]	private GameObject _prefab;
	private GameObject _owner;
	
	/// <summary>
	/// Requested size read by Start; _poolSize is the size actually built, zero until Start, and is
	/// what PoolSize returns.
	/// </summary>
	[SerializeField]	private int poolSize = 10;
	private int _poolSize;
	
	public GameObject Prefab
	{
		get { return _prefab; }
		set
		{
			if (_started)
			{
				Debug.LogError("[Pool] You are trying to modify the prefab of an already started pool");
				return;
			}
			
			_prefab = value;
		}
	}

	[SerializeField]	private bool autoGrowablePool	= false;
	[SerializeField]	private bool autoDisposablePool	= false;
	
	public bool AutoGrowablePool
	{
		get { return autoGrowablePool; }
		set
		{
			if (_started)
			{
				Debug.LogError("[Pool] You are trying to modify the pool property \"AutoGrowablePool\" of an already started pool");
				return;
			}
			
			autoGrowablePool = value;
		}
	}
	
	public bool AutoDisposablePool
	{
		get { return autoDisposablePool; }
		set
		{
			if (_started)
			{
				Debug.LogError("[Pool] You are trying to modify the pool property \"AutoDisposablePool\" of an already started pool");
				return;
			}
			
			autoDisposablePool = value;
		}
	}
	
	public int PoolSize
	{
		get { return _poolSize; }
		set
		{
			if (_started)
			{
				Debug.LogError("[Pool] You are trying to modify the size of an already started pool");
				return;
			}
			
			poolSize = value;
		}
	}
	
	private GameObject[] _pool;
	
	//Cannot be Stack because we need to access the middle of these collections
	private Dictionary<GameObject, int> _availableInstances = new Dictionary<GameObject, int>();
	private Dictionary<GameObject, int> _inUseInstances = new Dictionary<GameObject, int>();
	
	public int AvailableObjectCount { get { return _availableInstances.Count; } }
	public ICollection<GameObject> ActiveInstances { get { return _inUseInstances.Keys; } }
	
	private Instantiator _instantiateFunction;
	private Initializer _initFunction;
	private Initializer _activationFunction;
	private Initializer _deactivationFunction;
	
	private bool _started = false;
	
	private string _prefabName;

	public void Start(GameObject owner)
	{
		Start(owner, InstanciateBasicFunction);
	}
	
	public void Start(GameObject owner, Instantiator instantiateFunction)
	{
		Start(owner, instantiateFunction, null, null, null);
	}
	
	public void Start(GameObject owner, Initializer initFunction)
	{
		Start(owner, InstanciateBasicFunction, initFunction);
	}
	
	public void Start(GameObject owner, Instantiator instantiateFunction, Initializer initFunction)
	{
		Start(owner, instantiateFunction, initFunction, null, null);
	}
	
	public void Start(GameObject owner, Initializer initFunction, Initializer activationFunction, Initializer deactivationFunction)
	{
		Start(owner, InstanciateBasicFunction, initFunction, activationFunction, deactivationFunction);
	}
	
	public void Start(
		GameObject owner,
		Instantiator instantiateFunction,
		Initializer initFunction,
		Initializer activationFunction,
		Initializer deactivationFunction
		)
	{
		// A repeated Start is ignored, so callbacks and size cannot be swapped after the first
		// batch is built. The prefab must already be set.
		if (_started)
		{
			return;
		}

		_instantiateFunction = instantiateFunction;
		_owner = owner;
		_initFunction = initFunction;
		_activationFunction = activationFunction;
		_deactivationFunction = deactivationFunction;
		
		_prefabName = _prefab.name;
		
		initPool(poolSize);
		
		_started = true;
	}

	public static void DeactivateBasicFunction(GameObject go)
	{
		go.SetActive(false);
	}
	
	public static void ActivateBasicFunction(GameObject go)
	{
		go.SetActive(true);
	}

	public static GameObject InstanciateBasicFunction(GameObject prefab)
	{
		GameObject go = GameObject.Instantiate(prefab) as GameObject;
		go.transform.position = new Vector3(0, 100000, 0);
		return go;
	}

	/// <summary>
	/// Unlike NGUIInstanciatorBasicFunction, this parents new copies under the given object rather
	/// than the pool owner.
	/// </summary>
	public static Instantiator NGUIInstanciator(GameObject parent)
	{
		return prefab => NGUITools.AddChild(parent, prefab);
	}
	
	public GameObject NGUIInstanciatorBasicFunction(GameObject prefab)
	{
		return NGUITools.AddChild(_owner, prefab);
	}
	
	public GameObject GetInstance()
	{
		GameObject instance;
		
		if (_availableInstances.Count <= 0)
		{
			string warningMessage = "The pool of ";
			warningMessage += _prefabName;
			warningMessage += " is empty. ";
			warningMessage += _poolSize;
			warningMessage += " instances are currently in use. ";
			if (autoGrowablePool)
			{
				warningMessage += "Since it is auto growable, attempt to double its size.";
				// Doubling with 10 in use gives 20 slots and 10 new available instances, one of
				// which is returned. A pool built with size 0 stays at 0 and returns null.
				initPool(_poolSize * 2);
				
				instance = _availableInstances.Count > 0 ? NoCheckPickFromPool() : null;
			}
			else
			{
				warningMessage += "Maybe you should consider increasing the size of the pool?";
				instance = null;
			}
			
			Debug.LogWarning(warningMessage);
		}
		else
		{
			instance = NoCheckPickFromPool();
		}
		
		// The activation callback runs only on an instance actually handed out.
		if (instance != null && _activationFunction != null)
		{
			_activationFunction(instance);
		}
		
		return instance;
	}
	
	/// <summary>
	/// Keeps the slot index when moving an instance back to available. A missing key raises
	/// KeyNotFoundException, used to tell an already returned instance from a foreign one; a null
	/// key makes the dictionary throw ArgumentNullException. Either case only logs.
	/// </summary>
	public void DisposeInstance(GameObject instance)
	{
		try
		{
			if (_deactivationFunction != null) 	_deactivationFunction(instance);

			int index = _inUseInstances[instance];
			
			_inUseInstances.Remove(instance);
			_availableInstances.Add(instance, index);
		}
		catch (KeyNotFoundException)
		{
			try
			{
				int index = _availableInstances[instance];
				Debug.LogWarning("You are trying to dispose of an instance which is already available... ( at index " + index + " )");
			}
			catch (KeyNotFoundException)
			{
				Debug.LogWarning("You are trying to dispose of an instance which does not exist in the pool... Wrong pool maybe.");
			}
		}
		catch (ArgumentNullException)
		{
			Debug.LogWarning("You are trying to dispose of a null instance...");
		}
	}
	
	public void DisposeAll(DisposeCondition disposeCondition)
	{
		// The matches are copied to a list first because DisposeInstance removes from
		// _inUseInstances, which cannot change while it is being enumerated.
		var list = (from pair in _inUseInstances where disposeCondition(pair.Key) select pair).ToList<KeyValuePair<GameObject, int>>();
		
		foreach (KeyValuePair<GameObject, int> pair in list)
		{
			DisposeInstance(pair.Key);
		}
	}
	
	/// <summary>
	/// Visits every slot, in use or available, in index order.
	/// </summary>
	public void ApplyOnAll(Initializer func)
	{
		foreach (GameObject item in _pool)
		{
			func(item);
		}
	}
	
	/// <summary>
	/// Existing slots are copied into the larger array, and only the new range is instantiated,
	/// registered as available with its slot index and initialized. Growing from 10 to 20 slots
	/// creates indices 10 to 19.
	/// </summary>
	private void initPool(int desiredPoolSize)
	{
		if (_prefab == null)
		{
			Debug.LogWarning("No prefab has been defined!");
			return;
		}
		
		if (desiredPoolSize < _poolSize)
		{
			Debug.LogWarning("Trying to shrink the pool down. Not yet robustly implemented! Aborting.");
			return;
		}
		
		int oldSize = _poolSize;
		_poolSize = desiredPoolSize;
		GameObject[] endPool = new GameObject[desiredPoolSize];
		
		for (int i = _poolSize; i < oldSize; ++i)
		{
			if (!_availableInstances.Remove(_pool[i]))
			{
				Debug.LogWarning("Removal from availableInstances failed... Something went wrong somewhere...");
			}
			GameObject.Destroy(_pool[i]);
		}
		
		for (int i = 0; i < Math.Min(oldSize, _poolSize); ++i)
		{
			endPool[i] = _pool[i];
		}
		
		for (int i = oldSize; i < _poolSize; ++i)
		{
			endPool[i] = _instantiateFunction(_prefab);
			
			// Auto-disposable pools attach a component pointing back at this pool.
			if (autoDisposablePool)
			{
				endPool[i].AddComponent<AutoDisposablePooledObject>().ThePool = this; 
			}
			
			_availableInstances.Add(endPool[i], i);
			initObject(endPool[i]);
		}
		
		_pool = endPool;
	}
	
	private void initObject(GameObject go)
	{
		// Parents the instance under the owner before the init callback runs, so the callback sees
		// it in place.
		if (go.transform != null && _owner.transform != null)
		{
			go.transform.parent = _owner.transform;
		}
		
		if (_initFunction != null)
		{
			_initFunction(go);
		}
	}
	
	/// <summary>
	/// Callers must make sure an instance is available. The entry taken is whichever the dictionary
	/// enumerates first, which need not be the lowest index.
	/// </summary>
	private GameObject NoCheckPickFromPool()
	{
		Dictionary<GameObject, int>.Enumerator enumerator = _availableInstances.GetEnumerator();
		enumerator.MoveNext();
		var kvp = enumerator.Current;
		
		_availableInstances.Remove(kvp.Key);
		_inUseInstances.Add(kvp.Key, kvp.Value);
		
		return kvp.Key;
	}
}

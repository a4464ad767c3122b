/*
 * Keeps an ordered list of instances taken from a Pool, so callers address them by index and
 * resize the set by assigning a count. Shrinking returns instances from the end of the list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class OrderedPoolWrapper
{
	[SerializeField]
	private Pool _pool = new Pool();
	private List<GameObject> _inUseInstances = new List<GameObject>();
	
	public GameObject Prefab
	{
		get
		{
			return _pool.Prefab;
		}
	}

	public int NbInUseInstance
	{
		get
		{
			return _inUseInstances.Count;
		}

		set
		{
			int newNb;
			// Auto-growable pools with a nonzero size accept any non-negative count. Otherwise the
			// count is clamped to the pool size, so asking for 15 from a fixed pool of 10 gives
			// 10.
			if (_pool.AutoGrowablePool && _pool.PoolSize > 0)
			{
				newNb = Mathf.Max(value, 0);
			}
			else
			{
				newNb = Mathf.Clamp(value, 0, _pool.PoolSize);
			}
			
			if (newNb < _inUseInstances.Count)
			{
				int nb = _inUseInstances.Count - newNb;
				for (int i = newNb; i < newNb + nb; ++i)
				{
					_pool.DisposeInstance(_inUseInstances[i]);
				}
				
				_inUseInstances.RemoveRange(newNb, nb);
			}
			else
			{
				int nbToAdd = newNb - _inUseInstances.Count;
				for (int i = 0; i < nbToAdd; ++i)
				{
					_inUseInstances.Add(_pool.GetInstance());
				}
			}
		}
	}

	public GameObject this[int i]
	{
		get
		{
			// Reading past the end grows the list to i + 1 entries; if the clamp kept it shorter,
			// null is returned.
			if (i >= _inUseInstances.Count)
			{
					NbInUseInstance = i + 1;
				if (i >= _inUseInstances.Count)
				{
					return null;
				}
			}
			return _inUseInstances[i];
		}

	}
	
	public void Start(GameObject owner)
	{
		_pool.Start(owner, Pool.InstanciateBasicFunction);
	}
	
	public void Start(GameObject owner, Pool.Initializer initFunction)
	{
		_pool.Start(owner, Pool.InstanciateBasicFunction, initFunction);
	}
	
	public void Start(GameObject owner, Pool.Instantiator instantiateFunction, Pool.Initializer initFunction)
	{
		_pool.Start(owner, instantiateFunction, initFunction);
	}
	
	public void Start(GameObject owner, Pool.Initializer initFunction, Pool.Initializer activationFunction, Pool.Initializer deactivationFunction)
	{
		_pool.Start(owner, Pool.InstanciateBasicFunction, initFunction, activationFunction, deactivationFunction);
	}
	
	public void Start(
		GameObject owner,
		Pool.Instantiator instantiateFunction,
		Pool.Initializer initFunction,
		Pool.Initializer activationFunction,
		Pool.Initializer deactivationFunction
		)
	{
		_pool.Start(owner, instantiateFunction, initFunction, activationFunction, deactivationFunction);
	}
	
	public Pool.Instantiator NGUIInstanciator()
	{
		// The owner is read when the lambda runs, so the lambda may be built before Start.
		return prefab => _pool.NGUIInstanciatorBasicFunction(prefab);
	}
}

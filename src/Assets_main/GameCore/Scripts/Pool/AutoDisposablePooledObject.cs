using UnityEngine;

/// <summary>
/// Put by an auto-disposable Pool on each instance it makes: whoever is done with the instance (an FX at its end,
/// a crate that has disappeared...) gives it back to that pool with AutoDispose, without knowing the pool.
/// </summary>
public class AutoDisposablePooledObject : MonoBehaviour
{
	// Not serialized: a copy made by Instantiate belongs to no pool.
	private Pool _pool;

	public Pool ThePool
	{
		get { return _pool; }
		set { _pool = value; }
	}

	/// <summary>
	/// Gives this instance back to its pool, which deactivates it until it is handed out again.
	/// </summary>
	public void AutoDispose()
	{
		if (_pool == null)
		{
			Debug.LogWarning("[AutoDisposablePooledObject] " + name + " belongs to no pool: destroying it.");
			Destroy(gameObject);
			return;
		}

		_pool.DisposeInstance(gameObject);
	}
}

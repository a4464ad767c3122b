using UnityEngine;

/// <summary>
/// Put this in any scene that can start first. The prefab is created only when no ValbezoGame
/// exists yet. Instantiate runs its Awake at once, which sets the instance that later initializers
/// check.
/// </summary>
public class ValbezoGameInitializer : MonoBehaviour 
{
    public GameObject valbezoGamePrefab;

	// Use this for initialization
	void Awake () 
    {
        // Only instantiate the prefab if need be
        if (!ValbezoGame.IsInitialized)
        {
            Debug.Log("[ValbezoGameInitializer] ValbezoGame is not initialized yet, instanciate the prefab.");
            Instantiate(valbezoGamePrefab);
        }
        else
        {
            Debug.Log("[ValbezoGameInitializer] ValbezoGame has already been instanciated. Do not re-instantiate the prefab.");
        }	
	}

}

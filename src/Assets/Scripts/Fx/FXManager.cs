using System.Collections.Generic;
using UnityEngine;

public class FXManager : MonoBehaviour {
    #region changed from singleton
    private static InGameScene.InGameSceneAccessor _accessor = null;

    void OnDestroy() {
        _accessor.DismissAccessor();
        _accessor = null;
    }

    public static FXManager Instance {
        get { return _accessor == null ? null : _accessor.InGameSceneInstance.FXManagerInstance; }
    }
    #endregion


    [SerializeField]
    private List<Pool> FXPoolList = new List<Pool>();
    private Dictionary<GameObject , Pool> poolByPrefab = new Dictionary<GameObject , Pool>();

    public enum hittableType {
        E_CHARACTER,E_TANK,E_BRIDGE,E_GROUND
    }
    public enum powerType {
        E_NAPALM, E_MACHINEGUN,E_SIMPLERIFLE,E_MORTAR
    }

    [SerializeField]
    public List<Assoc> TypeToPrefab = new List<Assoc>();

    [System.Serializable]
    public class Assoc {
        [SerializeField]
        public GameObject prefab;
        [SerializeField]
        public hittableType targetType;
        [SerializeField]
        public powerType powerType;
    }

    //setup dictionnary
    private Dictionary<hittableType, Dictionary<powerType, GameObject>> prefabByEnum = new Dictionary<hittableType,Dictionary<powerType,GameObject>>();

    private void Awake() {
        _accessor = InGameScene.GetInGameSceneAccessor();
        _accessor.InGameSceneInstance.FXManagerInstance = this;

        foreach (var p in this.FXPoolList) {
#if UNITY_EDITOR && UNITY_STANDALONE
            if ( !p.AutoDisposablePool ) {
                Debug.LogWarning("Pool in FXManager should really be AutoGrowable !");
            }
#endif
            p.Start(gameObject, 
                new Pool.Initializer(Pool.DeactivateBasicFunction),
                new Pool.Initializer(Pool.ActivateBasicFunction), 
                new Pool.Initializer(Pool.DeactivateBasicFunction));

            if (p.Prefab != null) {
                if(!poolByPrefab.ContainsKey(p.Prefab) ) poolByPrefab.Add(p.Prefab, p);
                else {
                    Debug.LogError("[FXManager] Duplicate prefab : " + poolByPrefab[p.Prefab].Prefab.name + " and " + p.Prefab.name );
                }
                    
            }
        }

        foreach (hittableType t in System.Enum.GetValues(typeof(hittableType))) {
            prefabByEnum[t] = new Dictionary<powerType,GameObject>();
            foreach(powerType p in System.Enum.GetValues(typeof(powerType))) {
                prefabByEnum[t][p] = null;
            }
        }

        foreach (Assoc assoc in TypeToPrefab) {
            prefabByEnum[assoc.targetType][assoc.powerType] = assoc.prefab;
        }
    }
    
    public GameObject GetInstanceByPrefab( GameObject prefab ) {
        if (prefab == null) {
            Debug.LogError("The asked prefab is null!");
            return null;
        }

        if (poolByPrefab.ContainsKey(prefab) ) {

            Pool p = poolByPrefab[prefab];
            GameObject go = p.GetInstance();
            return go;
        }
        else {
            Debug.LogError("This prefab ( " + prefab.name + " ) does NOT exists in the FXPool");
        }

        return null;
    }

    public GameObject GetInstanceByType( hittableType hittableType, powerType powerType ) {

        GameObject prefab = prefabByEnum[hittableType][powerType];

        if (prefab == null) {
            return null;
        }
        if (poolByPrefab.ContainsKey(prefab)) {
            
            Pool p = poolByPrefab[prefab];
            GameObject go = p.GetInstance();
            return go;
        }
        else {
            Debug.LogError( "No pool for this prefab...");
        }

        return null;
    }

#if UNITY_EDITOR && UNITY_STANDALONE
    void OnDrawGizmos() {
        Gizmos.DrawIcon(transform.position, "explosion.png", false);
    }
#endif
}

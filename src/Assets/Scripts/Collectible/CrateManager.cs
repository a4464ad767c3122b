using System.Collections.Generic;
using UnityEngine;

public class CrateManager : MonoBehaviour {

    #region crate sounds

    [SerializeField]
    private List<AudioClip> _crateSpawnSounds;

    [SerializeField]
    private List<AudioClip> _crateBreakSounds;

    [SerializeField]
    private List<AudioClip> _crateCoinsSounds;

    [SerializeField]
    private List<AudioClip> _crateAmmoSounds;

    [SerializeField]
    private List<AudioClip> _crateHealthSounds;

    [SerializeField]
    private List<AudioClip> _crateWarGoodySounds;

    #endregion

    private static InGameScene.InGameSceneAccessor _accessor = null;

    void OnDestroy() {
        _accessor.DismissAccessor();
        _accessor = null;
    }

    public static CrateManager Instance {
        get { return _accessor == null ? null : _accessor.InGameSceneInstance.CrateManagerInstance; }
    }

    [SerializeField]
    private List<Pool> CratePoolList = new List<Pool>();
    private Dictionary<GameObject, Pool> poolByPrefab = new Dictionary<GameObject, Pool>();
    private string availablePrefabs;

    [SerializeField]
    private int maxNumberOfActiveCrate = 5;
    private LinkedList<Crate> activeCrates = new LinkedList<Crate>();

    private void Awake() {
        _accessor = InGameScene.GetInGameSceneAccessor();
        _accessor.InGameSceneInstance.CrateManagerInstance = this;

        availablePrefabs = string.Empty;

        foreach (var p in CratePoolList) {
            if (!p.AutoDisposablePool) {
                Debug.LogError("the pool of " + p.Prefab + " is not auto-disposable... ignoring it.");
                continue;
            }

            p.Start(gameObject,
                new Pool.Initializer(Pool.DeactivateBasicFunction),
                new Pool.Initializer(Pool.ActivateBasicFunction),
                new Pool.Initializer(Pool.DeactivateBasicFunction));

            if (p.Prefab != null) {
                availablePrefabs += " " + p.Prefab + "\n";
                poolByPrefab.Add(p.Prefab, p);
            }
        }

        Crate.ACrateHasBeenHitEvent += ACrateHasBeenHit;
        Crate.ACrateDisapearedEvent += ACrateHasDisappeared;
        Crate.RewardHasBeenEarnedEvent += ACrateRewardHasBeenEarned;
        Character.SomethingHappenToAnyCharacter += CharacterHasDied;
        InGameScene.StartExitInGameSceneEvent += OnStartExitScene;
    }

    void OnStartExitScene() {
        Crate.ACrateHasBeenHitEvent -= ACrateHasBeenHit;
        Crate.ACrateDisapearedEvent -= ACrateHasDisappeared;
        Crate.RewardHasBeenEarnedEvent -= ACrateRewardHasBeenEarned;
        Character.SomethingHappenToAnyCharacter -= CharacterHasDied;
        InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;
    }

    void CharacterHasDied(GameObject character, Character.ECharacterEventType eEventType) {
        if (eEventType == Character.ECharacterEventType.DEATH) {

            Character cha = character.GetComponent<Character>();
            float rand = UnityEngine.Random.Range(0.0f, 100.0f);
            if (rand <= cha.LootProperties.lootChancePercentage) {
                CratePattern cratePattern = cha.LootProperties.cratePattern;

                if (!poolByPrefab.ContainsKey(cratePattern.cratePrefab)) {
                    Debug.LogError("There is no pool corresponding to the prefab in the CratePattern \"" + cratePattern + "\". The prefab is \"" + cratePattern.cratePrefab + "\". Available Prefabs are : " + availablePrefabs);
                    return;
                }
                Pool p = poolByPrefab[cratePattern.cratePrefab];

                GameObject instance = p.GetInstance();
                if (instance == null) {
                    Debug.LogError("The pool is empty!");
                    return;
                }

                Crate crate = instance.GetComponent<Crate>();
                if (crate == null) {
                    Debug.LogError("The crate in the pool " + p.Prefab + " has no crate component on it!");
                    p.DisposeInstance(instance);
                    return;
                }

                activeCrates.AddLast(crate);

                // if there is too much crate it deletes first crates (the ones with no event left)
                if (activeCrates.Count > maxNumberOfActiveCrate) {
                    activeCrates.First.Value.Deactivate();
                    activeCrates.RemoveFirst();
                }

                // position
                Vector3 pos = character.transform.position;
                instance.transform.position = pos;

                // sound crate spawn
                if (AudioManager.Instance) {
                    AudioManager.Instance.PlaySoundAtPos(_crateSpawnSounds, pos);
                }

                crate.Init(cratePattern);
            }
        }
    }

    void ACrateHasBeenHit(Crate crate) {
        //sound crate break
        if (AudioManager.Instance) {
            AudioManager.Instance.PlaySoundAtPos(_crateBreakSounds, crate.transform.position);
        }

        activeCrates.Remove(crate);
    }

    void ACrateRewardHasBeenEarned(Crate arg1, CratePattern.ERewardType arg2, int arg3) {
        //sound crate take
        List<AudioClip> pSounds = null;
        switch (arg2) {
        case CratePattern.ERewardType.REWARD_TYPE_AMMO:
            pSounds = _crateAmmoSounds;
            break;
        case CratePattern.ERewardType.REWARD_TYPE_DOLLARS:
            pSounds = _crateCoinsSounds;
            break;
        case CratePattern.ERewardType.REWARD_TYPE_HEALTH:
            pSounds = _crateHealthSounds;
            break;
        case CratePattern.ERewardType.REWARD_TYPE_WAR_GOODIES:
            pSounds = _crateWarGoodySounds;
            break;
        }
        if (AudioManager.Instance!=null) {
            AudioManager.Instance.PlaySoundAtPos(pSounds, arg1.transform.position);
        }
    }

    void ACrateHasDisappeared(Crate crate) {
        AutoDisposablePooledObject auto = crate.GetComponent<AutoDisposablePooledObject>();

        if (auto != null)
            auto.AutoDispose();
    }

#if UNITY_EDITOR && UNITY_STANDALONE
    void OnDrawGizmos() {
        Gizmos.DrawIcon(transform.position, "crate.png", false);
    }
#endif
}

/*
 * Holds a crate's prefab and reward odds, and rolls which reward a broken crate gives and how
 * much.
 */
using UnityEngine;
using System.Collections.Generic;

public class CratePattern : ScriptableObject {
    public GameObject cratePrefab;

    public enum ERewardType {
        REWARD_TYPE_DOLLARS, REWARD_TYPE_AMMO, REWARD_TYPE_HEALTH, REWARD_TYPE_WAR_GOODIES
    }
    [UnityEngine.HideInInspector]
    public List<float> percentagesByRewardType = new List<float>(initListFromRewardEnum());

    private static List<float> initListFromRewardEnum() {
        List<float> tmp = new List<float>();
        // Integer division: with four reward types each gets 25.
        float perReward = 100 / (System.Enum.GetValues(typeof(ERewardType)).Length);    
        for (int i = 0; i < System.Enum.GetValues(typeof(ERewardType)).Length; ++i) {
            tmp.Add( perReward );
        }
        return tmp;
    }

    public int formulaConstant = 40;
    public int formulaDice = 6;
    public int formulaStep = 10;

    public ERewardType GetReward() {
        // When a war goody is not allowed, the roll range drops that type's share, which excludes
        // it because it is the last entry.
        bool madeThroughWaveSoWarGoodyMustBeGiven = WaveManager.Instance.CanGiveAWarGoody && !WarGoodiesManager.Instance.AllWarGoodiesHaveBeenCollected;
        float totalPer = UnityEngine.Random.Range(0.0f, madeThroughWaveSoWarGoodyMustBeGiven ?
            100.0f:
            100.0f - percentagesByRewardType[(int)ERewardType.REWARD_TYPE_WAR_GOODIES]);
        float percentBuilder = 0;
        int index = 0;
        // Walks cumulative shares until they reach the roll. With 25 each and goodies excluded, a
        // roll of 60 in [0, 75) passes 25 and 50 and stops at 75, giving HEALTH.
        for (; index < percentagesByRewardType.Count; ++index) {
            percentBuilder += percentagesByRewardType[index];

            if( percentBuilder >= totalPer) {
                break;
            }
        }
        return (ERewardType)index;
    }

    public int GetRewardAmount( ERewardType eRewardType ) {
        switch(eRewardType) {
            case ERewardType.REWARD_TYPE_DOLLARS:
                // Integer Random.Range excludes the upper bound, so dice is 1 to formulaDice;
                // defaults give 50 to 100 in steps of 10.
                int dice = UnityEngine.Random.Range(0, formulaDice) + 1;
                return formulaConstant + (dice * formulaStep);
            case ERewardType.REWARD_TYPE_AMMO:
                return 1;
            case ERewardType.REWARD_TYPE_HEALTH:
            return 50;
            case ERewardType.REWARD_TYPE_WAR_GOODIES:
            return 1;
            default:
                return 0;
        }
    }
}

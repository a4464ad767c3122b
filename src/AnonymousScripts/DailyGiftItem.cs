/*
 * Represents one slot of the daily reward cycle. It draws a reward by weighted randomness,
 * persists it in user settings under dailyGiftName, and shows it with one icon, a localised name
 * and a check or a cross. Three keys are used per slot: dailyGiftName holds the gift kind,
 * dailyGiftName + "AirSupport" holds the air-support drop, and dailyGiftName + "Given" holds a
 * flag where -1 means open, 0 missed and 1 claimed. InitNewGift writes all three keys. Init reads
 * them back and rolls a new gift when either reward key is missing, while UpdatePreviousDay
 * settles the flag for past days.
 */
using System;
using Valbezo.DailyMission;
using Valbezo.Game;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class AirSupportDailyGiftProbablity
{
    public int supplies;
    public int fieldRepair;
    public int ammoRecovery;
    public int areaBombing;
    public int incendiaryBombing;

    /// <summary>
    /// The position of each weight becomes the EDropType value in DetermineAirSupportGift, so this
    /// order must follow that enum's declaration order.
    /// </summary>
    public System.Collections.Generic.List<int> GetPropabilities()
    {
        return new System.Collections.Generic.List<int>
        {
            ammoRecovery,
            fieldRepair,
            supplies,
            areaBombing,
            incendiaryBombing
        };
    }
}

[Serializable]
public class DailyGiftProbability
{
    public int smallLottery;
    public int bigLottery;
    public int dollars;
    public int airSupport;


    /// <summary>
    /// Indexes 0 to 3 are cast to DailyGift, so this order matches E_SMALL_LOTTERY, E_BIG_LOTTERY,
    /// E_DOLLARS and E_AIR_SUPPORT.
    /// </summary>
    public System.Collections.Generic.List<int> GetPropabilities()
    {
        return new System.Collections.Generic.List<int>
        {
            smallLottery,
            bigLottery,
            dollars,
            airSupport
        };
    }
}

public class DailyGiftItem : MonoBehaviour
{
    /// <summary>
    /// Stored in user settings as its int value, so reordering the members changes what existing
    /// saved slots mean.
    /// </summary>
    public enum DailyGift
    {
        E_SMALL_LOTTERY,
        E_BIG_LOTTERY,
        E_DOLLARS,
        E_AIR_SUPPORT
    };
    
    /// <summary>
    /// Prefix for this slot's three user-settings keys; two slots with the same name would share
    /// state.
    /// </summary>
    public string dailyGiftName;
    /// <summary>
    /// Weights are meant to total 100; a different total only logs a message, and the draw then
    /// runs over the actual sum.
    /// </summary>
    public DailyGiftProbability dailyGiftPercentage;
    public AirSupportDailyGiftProbablity airSupportPercentage;

    public UISprite background;

    public UILabel giftName;

    public UISprite checkSprite;
    public UISprite crossSprite;

    public UISprite smallLotterySprite;
    public UISprite bigLotterySprite;
    public UISprite dollars;
    public UISprite airSupportSuppliesSprite;
    public UISprite airSupportAmmoSprite;
    public UISprite airSupportExplosiveSprite;
    public UISprite airSupportBurningSprite;
    public UISprite airSupportHealthSprite;

    private DailyGift _dailyGift;
    /// <summary>
    /// Rolled together with _dailyGift, but only shown when _dailyGift is E_AIR_SUPPORT.
    /// </summary>
    private AirSupportManager.EDropType _airSupportGift;
    void Start()
    {
    }

    /// <summary>
    /// Every icon and mark is cleared first because DisplayGift only turns one on.
    /// </summary>
    public void Init()
    {
        checkSprite.enabled = false;
        this.crossSprite.enabled = false;
        
        this.smallLotterySprite.enabled = false;
        this.bigLotterySprite.enabled = false;
        this.dollars.enabled = false;
        this.airSupportSuppliesSprite.enabled = false;
        this.airSupportAmmoSprite.enabled = false;
        this.airSupportExplosiveSprite.enabled = false;
        this.airSupportBurningSprite.enabled = false;
        this.airSupportHealthSprite.enabled = false;
        
        int storedDailyGift; 
        int storedAirSupport;
        int storedIsGiven;
        var hasGift = Valbezo.Game.UserSettings.Instance.GetStoredValue(EEnvDict.E_ENV_NON_SHARED, dailyGiftName, out storedDailyGift);
        var hasStoredAirSupport = Valbezo.Game.UserSettings.Instance.GetStoredValue(EEnvDict.E_ENV_NON_SHARED, dailyGiftName + "AirSupport", out storedAirSupport);
        var hasGiven = Valbezo.Game.UserSettings.Instance.GetStoredValue(EEnvDict.E_ENV_NON_SHARED, dailyGiftName + "Given", out storedIsGiven);
        // Both reward keys must exist for the saved roll to be reused; if either is missing, a new
        // gift is drawn and saved.
        if(hasGift && hasStoredAirSupport)
        {
            this._dailyGift = (DailyGift) storedDailyGift;
            this._airSupportGift = (AirSupportManager.EDropType) storedAirSupport;
            DisplayGift(this._dailyGift);
        }
        else
        {
            InitNewGift();
        }

        // A missing flag shows neither a check nor a cross.
        if(hasGiven)
        {
            SetChecked(storedIsGiven);
        }
        else
        {
            SetChecked(-1);
        }
    }

    /// <summary>
    /// Called for slots before today: a flag that is missing, -1 or anything but 1 becomes 0 and is
    /// saved, so the day shows a cross from then on.
    /// </summary>
    public void UpdatePreviousDay()
    {
        int storedTodayGiven;
        if (!Valbezo.Game.UserSettings.Instance.GetStoredValue(EEnvDict.E_ENV_NON_SHARED, dailyGiftName + "Given", out storedTodayGiven))
        {
            storedTodayGiven = 0;
        }

        if (storedTodayGiven != 1)
        {
            storedTodayGiven = 0;
        }
        
        Valbezo.Game.UserSettings.Instance.SetStoredValue(EEnvDict.E_ENV_NON_SHARED, dailyGiftName + "Given", storedTodayGiven);
        SetChecked(storedTodayGiven);
    }

    /// <summary>
    /// A missing flag is written as -1 so later reads find it; only a stored 1 counts as claimed.
    /// </summary>
    public bool AlreadyCameThatDay()
    {
        int storedTodayGiven;
        if (!Valbezo.Game.UserSettings.Instance.GetStoredValue(EEnvDict.E_ENV_NON_SHARED, dailyGiftName + "Given", out storedTodayGiven))
        {
            storedTodayGiven = -1;
            Valbezo.Game.UserSettings.Instance.SetStoredValue(EEnvDict.E_ENV_NON_SHARED, dailyGiftName + "Given", storedTodayGiven);
            return false;
        }

        if (storedTodayGiven == 1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The air-support drop is rolled even when the gift is not air support, and Given is set to -1
    /// so the new gift starts unclaimed.
    /// </summary>
    public void InitNewGift()
    {
        checkSprite.enabled = false;
        this.crossSprite.enabled = false;

        this.smallLotterySprite.enabled = false;
        this.bigLotterySprite.enabled = false;
        this.dollars.enabled = false;
        this.airSupportSuppliesSprite.enabled = false;
        this.airSupportAmmoSprite.enabled = false;
        this.airSupportExplosiveSprite.enabled = false;
        this.airSupportBurningSprite.enabled = false;
        this.airSupportHealthSprite.enabled = false;
        
            this._dailyGift = DetermineGift();
            this._airSupportGift = DetermineAirSupportGift();

            Valbezo.Game.UserSettings.Instance.SetStoredValue(EEnvDict.E_ENV_NON_SHARED, dailyGiftName, (int) this._dailyGift);
            Valbezo.Game.UserSettings.Instance.SetStoredValue(EEnvDict.E_ENV_NON_SHARED, dailyGiftName + "AirSupport", (int) this._airSupportGift);
            Valbezo.Game.UserSettings.Instance.SetStoredValue(EEnvDict.E_ENV_NON_SHARED, dailyGiftName + "Given", -1);
            DisplayGift(this._dailyGift);
        
    }

    /// <summary>
    /// -1 shows no mark, 0 shows a cross, and any other value shows a check.
    /// </summary>
    public void SetChecked(int check)
    {
        if (check == 0)
        {
            checkSprite.enabled = false;
            this.crossSprite.enabled = true;
            
        }
        else if (check == -1)
        {
            checkSprite.enabled = false;
            this.crossSprite.enabled = false;
        }
        else
        {
            checkSprite.enabled = true;
            this.crossSprite.enabled = false;
        }
    }

    private AirSupportManager.EDropType DetermineAirSupportGift()
    {
        System.Collections.Generic.List<int> airSupportProbabilities = airSupportPercentage.GetPropabilities();

        int sum = 0;
        for (int i = 0; i < airSupportProbabilities.Count; i++)
        {
            sum += airSupportProbabilities[i];
        }
        if (sum != 100)
        {
            Debug.Log("[DailyGift] Sum should be 100.");
        }

        // Random.Range with ints excludes the upper bound, so d lies between 0 and sum-1, and each
        // index wins for a run of values as wide as its weight.
        int d = Random.Range(0, sum);
        int partialSum = 0;
        for (int i = 0; i < airSupportProbabilities.Count; i++)
        {
            partialSum += airSupportProbabilities[i];
            if (d < partialSum)
            {
                return (AirSupportManager.EDropType)i;
            }
        }
        return (AirSupportManager.EDropType)airSupportProbabilities[airSupportProbabilities.Count - 1];
    }
    
    private void DisplayGift(DailyGift dailygift)
    {
        switch(dailygift)
        {
            case DailyGift.E_SMALL_LOTTERY:
                    // Lottery and dollar names use the StaticGameData key plus "Name"; the
                    // air-support names below use their StaticGameData key as it is.
                    this.giftName.KeyLoc = StaticGameData.smallLottery + "Name";
                    this.smallLotterySprite.enabled = true;
                break;
            case DailyGift.E_BIG_LOTTERY:
                    this.giftName.KeyLoc = StaticGameData.bigLottery + "Name";
                    this.bigLotterySprite.enabled = true;
                break;
            case DailyGift.E_DOLLARS:
                    this.giftName.KeyLoc = StaticGameData.dollars + "Name";
                    this.dollars.enabled = true;
                break;
            case DailyGift.E_AIR_SUPPORT:
                // The drop kind picks both the label key and the icon; a drop value outside these
                // five cases leaves the label unchanged and shows no icon.
                switch(this._airSupportGift)
                {
                    case AirSupportManager.EDropType.E_DROP_TYPE_BOMBS_EXPLOSIVE:
                        this.giftName.KeyLoc = StaticGameData.airSupportAreaBombing;
                        this.airSupportExplosiveSprite.enabled = true;
                        break;
                    case AirSupportManager.EDropType.E_DROP_TYPE_BOMBS_NAPALM:
                        this.giftName.KeyLoc = StaticGameData.airSupportIncendiaryBombing;
                        this.airSupportBurningSprite.enabled = true;
                        break;
                    case AirSupportManager.EDropType.E_DROP_TYPE_CRATE_AMMO:
                        this.giftName.KeyLoc = StaticGameData.airSupportAmmoRecovery;
                        this.airSupportAmmoSprite.enabled = true;
                        break;
                    case AirSupportManager.EDropType.E_DROP_TYPE_CRATE_HEALTH:
                        this.giftName.KeyLoc = StaticGameData.airSupportFieldRepair;
                        this.airSupportHealthSprite.enabled = true;
                        break;
                    case AirSupportManager.EDropType.E_DROP_TYPE_CRATE_NORMAL:
                        this.giftName.KeyLoc = StaticGameData.airSupportSupplies;
                        this.airSupportSuppliesSprite.enabled = true;
                        break;
                }
                break;
        }
    }
    
    private DailyGift DetermineGift()
    {
        System.Collections.Generic.List<int> giftProbabilities = dailyGiftPercentage.GetPropabilities();

        int sum = 0;
        for (int i = 0; i < giftProbabilities.Count; i++)
        {
            sum += giftProbabilities[i];
        }
        if (sum != 100)
        {
            Debug.Log("[DailyGift] Sum should 100.");
        }

        // With weights 40, 30, 20 and 10, d = 75 passes the running sums 40 and 70 and stops at
        // 90, picking index 2, E_DOLLARS. An entry with weight 0 is never picked, because an
        // earlier index already matches every d.
        int d = Random.Range(0, sum);
        int partialSum = 0;
        for (int i = 0; i < giftProbabilities.Count; i++)
        {
            partialSum += giftProbabilities[i];
            if (d < partialSum)
            {
                return (DailyGift) i;
            }
        }
        return (DailyGift) giftProbabilities[giftProbabilities.Count - 1];
    }
}

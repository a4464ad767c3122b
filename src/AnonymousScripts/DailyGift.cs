/*
 * Runs a five-day daily-reward cycle. A start date kept in user settings gives the number of whole
 * days elapsed, which selects one of five DailyGiftItem slots as today. ShowPopup re-rolls all
 * five gifts and restarts the cycle when that number is negative or five or more; otherwise it
 * marks earlier slots as claimed or missed and highlights today. Accepting records today's slot as
 * given and opens the lottery popup with the stored gift and air-support values. Gift choices and
 * given flags live in user settings, keyed by each slot's dailyGiftName.
 */
using System;
using Valbezo.Attributes;
using Valbezo.Game;
using Valbezo.Utils;
using UnityEngine;

/// <summary>
/// Plain serializable group of strings, shown as a nested group in the Inspector of DailyGift.
/// </summary>
[Serializable]
public class LotteryGiftNameLocKey
{
    public string supplies;
    public string fieldRepair;
    public string ammoRecovery;
    public string areaBombing;
    public string incendiaryBombing;
    public string dollar;
}

public class DailyGift : AbstractValbezoPopup
{
    public DailyGiftItem day1;
    public DailyGiftItem day2;
    public DailyGiftItem day3;
    public DailyGiftItem day4;
    public DailyGiftItem day5;
    
    public LotteryGiftNameLocKey lotteryGiftNameLocKey;
    
    
    public PopupLottery popupLottery;
    /// <summary>
    /// Holds the dailyGiftName of the slot ShowPopup chose as today; OnAcceptClick uses it as the
    /// settings key, so ShowPopup must run first.
    /// </summary>
    private string _today = string.Empty;
	
	
    /// <summary>
    /// The very first call stores now as the start date, so it returns 0. The date is kept as the
    /// string form of DateTime.ToBinary, and TimeSpan.Days truncates, so a start 1 day 23 hours ago
    /// gives 1. Returns -1 when the stored text is not a long or the conversion throws.
    /// </summary>
    public int getDeltaDays()
    {
        string dailyGiftStartDate;
        bool hasStartDate = Valbezo.Game.UserSettings.Instance.GetStoredValue(EEnvDict.E_ENV_NON_SHARED, "DailyGiftStartDate", out dailyGiftStartDate);
        if (!hasStartDate)
        {
            dailyGiftStartDate = DateTime.Now.ToBinary().ToString();
            Valbezo.Game.UserSettings.Instance.SetStoredValue(EEnvDict.E_ENV_NON_SHARED, "DailyGiftStartDate", dailyGiftStartDate);
        }

        var deltaDays = -1;

        try
        {
            long parsedStartDate;
            if (long.TryParse(dailyGiftStartDate, out parsedStartDate))
            {
                var timeSpan = DateTime.Now.Subtract(DateTime.FromBinary(parsedStartDate));
                deltaDays = timeSpan.Days;
            }
            else
            {
                Debug.LogError(@"DailyGift. Could not parse stored daily gift start date");
            }
        }
        catch (Exception e)
        {
            Debug.LogError(@"An exception has occurred: " + e);
            deltaDays = -1;
        }
        return deltaDays;
    }

    /// <summary>
    /// Elapsed days 0 to 4 pick day1 to day5; any other value, including -1, returns false.
    /// </summary>
    public bool AlreadyCameThatDay()
    {
        int deltaDays = getDeltaDays();

        switch (deltaDays)
        {
            case 0:
                return day1.AlreadyCameThatDay();
            case 1:
                return day2.AlreadyCameThatDay();
            case 2:
                return day3.AlreadyCameThatDay();
            case 3:
                return day4.AlreadyCameThatDay();
            case 4:
                return day5.AlreadyCameThatDay();
            default:
                return false;
        }
    }

    public override void ShowPopup(object[] args)
    {
        // Lowers the popup's local z by 5 each time it is shown.
        transform.localPosition -= new Vector3(0, 0, 5);
        bool needNewDay = false;
        
        int deltaDays = getDeltaDays();
        if (deltaDays < 0)
        {
            needNewDay = true;
        }

        DailyGiftItem itemToday = null;
        
        //time to create a new day
        if ((deltaDays >= 5) || needNewDay)
        {
            // Each slot gets a fresh random gift, and its given flag is reset to -1.
            day1.InitNewGift();
            day2.InitNewGift();
            day3.InitNewGift();
            day4.InitNewGift();
            day5.InitNewGift();
            
            deltaDays = 0;
            string now = DateTime.Now.ToBinary().ToString();
            Debug.LogError("[DailyGift] Saving now date : " + now);
            Valbezo.Game.UserSettings.Instance.SetStoredValue(EEnvDict.E_ENV_NON_SHARED, "DailyGiftStartDate", now);		
        }

        switch (deltaDays)
		{
			case 0:
				itemToday = day1;
				day2.Init();
				day3.Init();
				day4.Init();
				day5.Init();
				day1.Init();		
				break;
			case 1:
				// Earlier days are settled before Init: UpdatePreviousDay turns any flag other
				// than 1 into 0, so Init then draws a cross for a missed day and a check for a
				// claimed one.
				day1.UpdatePreviousDay();
				itemToday = day2;
				day1.Init();
				day3.Init();
				day4.Init();
				day5.Init();	
				day2.Init();
				break;
			case 2:
				day1.UpdatePreviousDay();
				day2.UpdatePreviousDay();
				itemToday = day3;
				day1.Init();
				day2.Init();
				day4.Init();
				day5.Init();
				day3.Init();	
				break;
			case 3:
				day1.UpdatePreviousDay();
				day2.UpdatePreviousDay();
				day3.UpdatePreviousDay();
				itemToday = day4;
				day1.Init();
				day2.Init();
				day3.Init();
				day5.Init();
				day4.Init();	
				break;
			case 4:
				day1.UpdatePreviousDay();
				day2.UpdatePreviousDay();
				day3.UpdatePreviousDay();
				day4.UpdatePreviousDay();
				itemToday = day5;
				day1.Init();
				day2.Init();
				day3.Init();
				day4.Init();
				day5.Init();
				
				break;
			default:
				break;
		}

        // The highlight sprite, a scale of 285 by 356 and a z offset of -2 mark today's slot; the
        // offset is added again on every show.
        this._today = itemToday.dailyGiftName;
        itemToday.background.spriteName = "MainMenu_DailyBonus_Today";
        itemToday.background.transform.localScale = new Vector3(285,356,1);
        itemToday.transform.localPosition += new Vector3(0, 0, -2);
    }

    void OnAcceptClick()
    {
        int giftType;
        int airSupportGift;
        var hasGiftType = Valbezo.Game.UserSettings.Instance.GetStoredValue(EEnvDict.E_ENV_NON_SHARED, _today, out giftType);
        var hasAirSupportGift = Valbezo.Game.UserSettings.Instance.GetStoredValue(EEnvDict.E_ENV_NON_SHARED, _today + "AirSupport", out airSupportGift);
        // If either stored value is missing, the gift type falls back to 0, which is
        // E_SMALL_LOTTERY.
        if (!hasGiftType || !hasAirSupportGift)
        {
            giftType = 0;
        }

        // Setting the flag to 1 makes AlreadyCameThatDay return true for this slot and lets Init
        // draw a check.
        Valbezo.Game.UserSettings.Instance.SetStoredValue(EEnvDict.E_ENV_NON_SHARED, _today + "Given", 1);
        object[] args = {giftType, airSupportGift};
        // The lottery popup is placed under this popup's parent and receives giftType then
        // airSupportGift as its arguments, before this popup finishes.
        NotificationsManager.AskForPopup(popupLottery, transform.parent.transform,args);
        OnFinish();
    }

    /// <summary>
    /// Backing out still claims the gift, exactly as pressing accept does.
    /// </summary>
    public override void OnBackActionCalled()
    {
        OnAcceptClick();
    }
}

/*
 * Shows a daily gift and, for lottery tickets, draws and awards a random gift. ShowPopup reads a
 * daily gift kind and an air support kind from two boxed int args. Air support and dollar gifts
 * are granted at once, while a small or big lottery only shows its ticket and relabels the button
 * to open. The first OnOpenClick draws a gift with DetermineGift from the matching
 * LotteryProbablity weights, grants it through GiveLotteryGift and relabels the button to OK; the
 * next click finishes the popup. A won war goody opens its own popup through a handler that is
 * attached only while the goody is awarded.
 */
using UnityEngine;

using System.Collections.Generic;


[System.Serializable]
public class LotteryProbablity
{
	public int supplies = 0;
	public int fieldRepair = 0;
	public int ammoRecovery = 0;
	public int areaBombing = 0;
	public int incendiaryBombing = 0;
	public int dollar = 0;
	public int wargoodie = 0;
	
	public List<int> GetPropabilities()
	{
		return new List<int> {supplies, fieldRepair, ammoRecovery, areaBombing, incendiaryBombing, dollar, wargoodie};
	}
}

public class PopupLottery : AbstractValbezoPopup
{
	/// <summary>
	/// Weight sets that OnOpenClick uses for the small and the big lottery ticket.
	/// </summary>
	public 	LotteryProbablity smallLotteryProbability;
	public 	LotteryProbablity bigLotteryProbability;

	public	UILabel	description;
	public	UILabel	title;
	public 	UILabel	buttonLabel;

	public	UISprite	dollars;
	public	UISprite	airSupportSuppliesSprite;
	public	UISprite	airSupportAmmoSprite;
	public	UISprite	airSupportExplosiveSprite;
	public	UISprite	airSupportBurningSprite;	
	public	UISprite	airSupportHealthSprite;
	
	public	UISprite	bigLottery;
	public	UISprite	smallLottery;
	
	public	UISprite	warGoodie;

	/// <summary>
	/// War goody popups, indexed by the collection index that WarGoodyHasBeenEarned receives.
	/// </summary>
	[SerializeField]
	private AbstractValbezoPopup[] _warGoodiesPopup = new AbstractValbezoPopup[0];

	DailyGiftItem.DailyGift 	_dailyGift;
	AirSupportManager.EDropType		_airSupportGift;
	
	string _dailyGiftName;
	
	/// <summary>
	/// Member order matches the list from LotteryProbablity.GetPropabilities; values 0 to 6 are
	/// cast from list indices.
	/// </summary>
	enum LotteryGift
	{
		E_AIRSUPPORT_SUPPLIES,
		E_AIRSUPPORT_FIELDREPAIR,
		E_AIRSUPPORT_AMMO,
		E_AIRSUPPORT_AREABOMBING,
		E_AIRSUPPORT_INCENDIARYBOMBING,
		E_DOLLARS,
		E_WARGOODIE,
	}
	
	/// <summary>
	/// Set by ShowPopup for lottery tickets and cleared after the first OnOpenClick, so the button
	/// first draws the gift and then closes the popup.
	/// </summary>
	bool _isALottery = false;
	
	public	string	DailyGiftName
	{
		get { return _dailyGiftName; }
		set { _dailyGiftName = value;}
	}

	public override void ShowPopup(object [] args)
	{
		transform.localPosition -= new Vector3(0, 0, 5);
		dollars.enabled = false;
		airSupportSuppliesSprite.enabled = false;
		airSupportAmmoSprite.enabled = false;
		airSupportExplosiveSprite.enabled = false;
		airSupportBurningSprite.enabled = false;
		airSupportHealthSprite.enabled = false;
		smallLottery.enabled = false;
		bigLottery.enabled = false;
		warGoodie.enabled = false;
		
		// Both args must be boxed ints: args[0] is a DailyGiftItem.DailyGift value and args[1] an
		// AirSupportManager.EDropType value. The second one only matters for air support gifts.
		int dailyGiftInt = (int)(args[0] as int?);
		int airSupportGiftInt = (int)(args[1] as int?);
		
		_dailyGift = (DailyGiftItem.DailyGift)dailyGiftInt;
		_airSupportGift = (AirSupportManager.EDropType)airSupportGiftInt;
		
		if (_dailyGift == DailyGiftItem.DailyGift.E_SMALL_LOTTERY ||
			_dailyGift == DailyGiftItem.DailyGift.E_BIG_LOTTERY)
		{
			buttonLabel.KeyLoc = "Menu_Open";
			_isALottery = true;
		}
		else
		{
			buttonLabel.KeyLoc = "Menu_Ok";
			_isALottery = false;
		}
				
		// Air support and dollar gifts are granted here as soon as the popup opens; lottery
		// tickets only show their sprite and wait for OnOpenClick.
		switch (_dailyGift)
		{
		case DailyGiftItem.DailyGift.E_AIR_SUPPORT:
		{
			switch (_airSupportGift)
			{
			case AirSupportManager.EDropType.E_DROP_TYPE_BOMBS_EXPLOSIVE:
				description.KeyLoc = StaticGameData.airSupportAreaBombing + "Desc";
				title.KeyLoc = StaticGameData.airSupportAreaBombing;

				airSupportExplosiveSprite.enabled = true;
				
				Valbezo.Shop.Instance.GetShopItem(StaticGameData.airSupportAreaBombing).Give(1, false);
				break;
			
			case AirSupportManager.EDropType.E_DROP_TYPE_BOMBS_NAPALM:
				description.KeyLoc = StaticGameData.airSupportIncendiaryBombing + "Desc";
				title.KeyLoc = StaticGameData.airSupportIncendiaryBombing;				
				
				airSupportBurningSprite.enabled = true;
				
				Valbezo.Shop.Instance.GetShopItem(StaticGameData.airSupportIncendiaryBombing).Give(1, false);
				break;
				
			case AirSupportManager.EDropType.E_DROP_TYPE_CRATE_AMMO:
				description.KeyLoc = StaticGameData.airSupportAmmoRecovery + "Desc";
				title.KeyLoc = StaticGameData.airSupportAmmoRecovery;

				airSupportAmmoSprite.enabled = true;
				
				Valbezo.Shop.Instance.GetShopItem(StaticGameData.airSupportAmmoRecovery).Give(1, false);
				break;
				
			case AirSupportManager.EDropType.E_DROP_TYPE_CRATE_HEALTH:
				description.KeyLoc = StaticGameData.airSupportFieldRepair + "Desc";
				title.KeyLoc = StaticGameData.airSupportFieldRepair;
				
				airSupportHealthSprite.enabled = true;
				
				Valbezo.Shop.Instance.GetShopItem(StaticGameData.airSupportFieldRepair).Give(1, false);
				break;
				
			case AirSupportManager.EDropType.E_DROP_TYPE_CRATE_NORMAL:
				description.KeyLoc = StaticGameData.airSupportSupplies + "Desc";
				title.KeyLoc = StaticGameData.airSupportSupplies;
				
				airSupportSuppliesSprite.enabled = true;
		
				Valbezo.Shop.Instance.GetShopItem(StaticGameData.airSupportSupplies).Give(1, false);
				break;
				
			}
			break;
		}
			
		case DailyGiftItem.DailyGift.E_DOLLARS:
			title.KeyLoc = StaticGameData.dollars + "Name";
			
			dollars.enabled = true;
			// Random.Range with int bounds excludes the upper bound, so diceValue runs from 1 to
			// the dice constant. For example, with a dice of 3, a constant of 50 and a step of 10,
			// the reward is 60, 70 or 80 dollars.
			int diceValue = Random.Range(0, StaticGameData.formulaDiceForLotteryDollarReward) + 1;
			int dollarsToWin = StaticGameData.formulaConstantForLotteryDollarReward + diceValue * StaticGameData.formulaStepForLotteryDollarReward;
			Valbezo.Shop.Instance.GetShopItem(Valbezo.Shop.Instance.MoneyName).Give(dollarsToWin, false);

			// The key is cleared so the label shows the text set directly: the localised
			// "Gift_Coins" string with @Number@ replaced by the amount.
			description.KeyLoc = string.Empty;
			description.text = LocManager.GetLocalisation("Gift_Coins").Replace("@Number@", dollarsToWin.ToString());
			break;
		
		case DailyGiftItem.DailyGift.E_SMALL_LOTTERY:
			description.KeyLoc = StaticGameData.smallLottery + "Desc";
			title.KeyLoc = StaticGameData.smallLottery + "Name";
			
			smallLottery.enabled = true;
			break;
			
		case DailyGiftItem.DailyGift.E_BIG_LOTTERY:
			description.KeyLoc = StaticGameData.bigLottery + "Desc";
			title.KeyLoc = StaticGameData.bigLottery + "Name";
			
			bigLottery.enabled = true;
			break;
		default:
			break;
		}
	}
	
	/// <summary>
	/// Shows and grants the drawn gift. Each case sets the description, enables the matching sprite
	/// and gives the item, while the title set by ShowPopup is kept. It returns before doing
	/// anything when no shop instance exists; otherwise it synchronizes user settings after the
	/// gift is given.
	/// </summary>
	void GiveLotteryGift(LotteryGift lotteryGift)
	{
		if (Valbezo.Shop.Instance == null)
		{
			return;
		}
		
		switch (lotteryGift)
		{
		
		case LotteryGift.E_AIRSUPPORT_AMMO:
			description.KeyLoc = StaticGameData.airSupportAmmoRecovery + "Desc";
			airSupportAmmoSprite.enabled = true;
			Valbezo.Shop.Instance.GetShopItem(StaticGameData.airSupportAmmoRecovery).Give(1, false);
			break;
		case LotteryGift.E_AIRSUPPORT_AREABOMBING:
			description.KeyLoc = StaticGameData.airSupportAreaBombing + "Desc";
			airSupportExplosiveSprite.enabled = true;
			Valbezo.Shop.Instance.GetShopItem(StaticGameData.airSupportAreaBombing).Give(1, false);
			break;
		case LotteryGift.E_AIRSUPPORT_FIELDREPAIR:
			description.KeyLoc = StaticGameData.airSupportFieldRepair + "Desc";
			airSupportHealthSprite.enabled = true;
			Valbezo.Shop.Instance.GetShopItem(StaticGameData.airSupportFieldRepair).Give(1, false);
			break;
		case LotteryGift.E_AIRSUPPORT_INCENDIARYBOMBING:
			description.KeyLoc = StaticGameData.airSupportIncendiaryBombing + "Desc";
			airSupportBurningSprite.enabled = true;
			Valbezo.Shop.Instance.GetShopItem(StaticGameData.airSupportIncendiaryBombing).Give(1, false);
			break;
		case LotteryGift.E_AIRSUPPORT_SUPPLIES:
			description.KeyLoc = StaticGameData.airSupportSupplies + "Desc";
			airSupportSuppliesSprite.enabled = true;
			Valbezo.Shop.Instance.GetShopItem(StaticGameData.airSupportSupplies).Give(1, false);
			break;
			
		case LotteryGift.E_DOLLARS:
			dollars.enabled = true;
			// Same dollar formula as in ShowPopup, with a fresh dice value.
			int diceValue = Random.Range(0, StaticGameData.formulaDiceForLotteryDollarReward) + 1;
			int dollarsToWin = StaticGameData.formulaConstantForLotteryDollarReward + diceValue * StaticGameData.formulaStepForLotteryDollarReward;

			description.KeyLoc = string.Empty;
			description.text = LocManager.GetLocalisation("Gift_Coins").Replace("@Number@", dollarsToWin.ToString());
			Valbezo.Shop.Instance.GetShopItem(Valbezo.Shop.Instance.MoneyName).Give(dollarsToWin, false);
			break;
			
		case LotteryGift.E_WARGOODIE:
			description.KeyLoc = StaticGameData.warGoodie + "Desc";
			warGoodie.enabled = true;
			// The handler is attached only around GiveAWarGoody, so it reacts to the goody this
			// popup awards and not to later ones.
			WarGoodiesManager.WarGoodyHasBeenEarned += WarGoodyHasBeenEarned;
			WarGoodiesManager.Instance.GiveAWarGoody();
			WarGoodiesManager.WarGoodyHasBeenEarned -= WarGoodyHasBeenEarned;
			break;
		
		default:
			break;	
		}

		Valbezo.Game.UserSettings.Instance.Synchronize();
	}

	/// <summary>
	/// Opens the popup for the earned goody's collection under this popup's parent. It passes the
	/// collection and goody indices, a null third entry and the callback name
	/// "OnWarGoodyPopupOkClick".
	/// </summary>
	private void WarGoodyHasBeenEarned(int collectionIndex, int warGoodyIndex)
	{
		string[] wargoodiesSpecialArgs = { collectionIndex.ToString(), warGoodyIndex.ToString(), null, "OnWarGoodyPopupOkClick" };
		NotificationsManager.AskForPopup(_warGoodiesPopup[collectionIndex], transform.parent, wargoodiesSpecialArgs);
	}
	
	/// <summary>
	/// Weighted draw over cumulative weights. With weights 30, 20, 20, 10, 10, 5, 5 the limits are
	/// 30, 50, 70, 80, 90, 95, 100; a pick of 72 is first below 80, at index 3, which is
	/// E_AIRSUPPORT_AREABOMBING.
	/// </summary>
	LotteryGift DetermineGift(LotteryProbablity lotteryProbability)
	{
		List<int> propabilities = lotteryProbability.GetPropabilities();
		
		int probabilitySum = 0;
		for (int i = 0; i < propabilities.Count; ++i)
		{
			probabilitySum += propabilities[i];
		}
		
		// A sum other than 100 is only logged; the draw still uses the actual sum.
		if (probabilitySum != 100) Debug.Log("[LotteryGift] Sum should 100.");

		// The war goody weight is last in the list, so removing it from the sum keeps every pick
		// below the war goody's range and that outcome can't be drawn.
		if (WarGoodiesManager.Instance.AllWarGoodiesHaveBeenCollected)
		{
			probabilitySum -= lotteryProbability.wargoodie;
		}
		
		int randomPick = Random.Range(0, probabilitySum);
		
		int limit = 0;
		for (int i = 0; i < propabilities.Count; ++i)
		{
			limit += propabilities[i];
			
			if (randomPick < limit)
			{
				return (LotteryGift)i;
			}
		}

		return (LotteryGift)propabilities[propabilities.Count - 1];
	}
	
	/// <summary>
	/// Button handler, also reached through the back action.
	/// </summary>
	void OnOpenClick()
	{
		if (_isALottery == true)
		{
			// Any lottery other than the small one uses the big weights.
			if (_dailyGift == DailyGiftItem.DailyGift.E_SMALL_LOTTERY)
			{
				smallLottery.enabled = false;
				GiveLotteryGift(DetermineGift(smallLotteryProbability));
			}
			else
			{
				bigLottery.enabled = false;
				GiveLotteryGift(DetermineGift(bigLotteryProbability));
			}
			_isALottery = false;
			buttonLabel.KeyLoc = "Menu_Ok";
		}
		else
		{
			OnFinish();
		}
	}
		
	public override	void 	OnBackActionCalled()
	{
		OnOpenClick();
	}
}

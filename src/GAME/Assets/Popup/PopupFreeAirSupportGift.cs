/*
 * Shows a free air support gift. ShowPopup hides all five air support icons, sets the title and
 * description keys from the first two args, and matches the third arg against drop type names. A
 * match shows one icon and grants one unit of the matching shop item. While the popup is open,
 * UpdateSpecific keeps pausing the game scene. OnClickOK, also reached through the back action,
 * sets the close flag first so the pausing stops, then resumes the scene and finishes the popup.
 */
using UnityEngine;

public class PopupFreeAirSupportGift : AbstractValbezoPopup
{
	[SerializeField]	UILabel titleLabel;
	[SerializeField]	UILabel descLabel;
	
	[SerializeField]	UISprite	airSupportExplosive;
	[SerializeField]	UISprite	airSupportBurn;
	[SerializeField]	UISprite	airSupportAmmo;
	[SerializeField]	UISprite	airSupportHealth;
	[SerializeField]	UISprite	airSupportSupplies;
	
	/// <summary>
	/// Stays false from ShowPopup until OnClickOK; while it is false, each UpdateSpecific call
	/// pauses the scene again.
	/// </summary>
	bool 		_bClosePopupCalled = false;

	void	OnClickOK()
	{
		_bClosePopupCalled = true;
		InGameScene.Resume();
		OnFinish();
	}

	public override void ShowPopup(object [] args)
	{
		_bClosePopupCalled = false;
		
		airSupportExplosive.enabled = false;
		airSupportBurn.enabled = false;
		airSupportAmmo.enabled = false;
		airSupportHealth.enabled = false;
		airSupportSupplies.enabled = false;
		
		// Null args leave every icon hidden and give nothing; a wrong arg count only logs.
		if (args == null) return;
		if (args.Length != 3)
		{
			Debug.Log("I need a title, a desc key loc, and a airsupport type.");
		}
		else
		{
			titleLabel.KeyLoc = args[0] as string;
			descLabel.KeyLoc = args[1] as string;
			string 	airSupportStr = args[2] as string;

			
			if (Valbezo.Shop.Instance == null)
			{
				Debug.Log ("No shop, can't give free airsupport.");
				return;
			}

			// Each check compares the string with an enum member's name, for example
			// "E_DROP_TYPE_CRATE_AMMO", so at most one branch can match. A string matching none of
			// the five shows no icon and gives nothing.
			if (airSupportStr.Equals(AirSupportManager.EDropType.E_DROP_TYPE_BOMBS_EXPLOSIVE.ToString()) == true)
			{
				airSupportExplosive.enabled = true;
				Valbezo.Shop.Instance.GetShopItem(StaticGameData.airSupportAreaBombing).Give(1, false);
			}
			if (airSupportStr.Equals(AirSupportManager.EDropType.E_DROP_TYPE_BOMBS_NAPALM.ToString()) == true)
			{
				airSupportBurn.enabled = true;
				Valbezo.Shop.Instance.GetShopItem(StaticGameData.airSupportIncendiaryBombing).Give(1, false);
			}
			if (airSupportStr.Equals(AirSupportManager.EDropType.E_DROP_TYPE_CRATE_AMMO.ToString()) == true)
			{
				airSupportAmmo.enabled = true;
				Valbezo.Shop.Instance.GetShopItem(StaticGameData.airSupportAmmoRecovery).Give(1, false);
			}
			if (airSupportStr.Equals(AirSupportManager.EDropType.E_DROP_TYPE_CRATE_HEALTH.ToString()) == true)
			{
				airSupportHealth.enabled = true;
				Valbezo.Shop.Instance.GetShopItem(StaticGameData.airSupportFieldRepair).Give(1, false);
			}
			if (airSupportStr.Equals(AirSupportManager.EDropType.E_DROP_TYPE_CRATE_NORMAL.ToString()) == true)
			{
				airSupportSupplies.enabled = true;
				Valbezo.Shop.Instance.GetShopItem(StaticGameData.airSupportSupplies).Give(1, false);
			}
		}
	}

	public override void UpdateSpecific()
	{
		if (_bClosePopupCalled == false)
		{
			InGameScene.Pause();
		}
	}
		
	public override	void 	OnBackActionCalled()
	{
		OnClickOK();
	}
}

/*
 * Debug console handlers for the shop: initialising it, buying an item, granting free currency,
 * reading an item's price and checking whether the shop is enabled, each logging the returned
 * value. The component subscribes to the purchase-completed event in Awake and unsubscribes in
 * OnDestroy, so the outcome of a purchase is logged by OnPurchaseCompleted, separately from
 * BuyItem's immediate return value.
 */
using UnityEngine;

public class DebugConsoleShop : MonoBehaviour {

	public DebugConsoleShop()
	{
	}
	
	public void Awake()
    {
		Valbezo.PrivateShopInternalFacade.Instance.PurchaseCompleted += this.OnPurchaseCompleted;
	}

	public void OnDestroy()
	{
		// Removing the same method that Awake added stops the singleton from keeping a reference
		// to this destroyed component.
		Valbezo.PrivateShopInternalFacade.Instance.PurchaseCompleted -= this.OnPurchaseCompleted;
	}

	////============================
	public void OnPurchaseCompleted(string sItemId, Valbezo.PrivateShopInternalFacade.EPurchaseResult eResult)
	{
		Debug.Log("[DebugConsoleShop] Item " + sItemId + " purchase has completed with result: " + eResult);
	}
	
///////////////////////////////
// Shop Init
///////////////////////////////

	public void	ShopInit( object []args )
	{
		bool bReturnVal = Valbezo.Shop.Instance.Init();
		Debug.Log("Shop.Init() returned: " + bReturnVal);
	}
	
///////////////////////////////
// Shop Buy
///////////////////////////////
	public void	ShopBuy( object []args )
	{
		// Guards against an empty argument array before the item name is read.
		if(args.Length <= 0)
		{
			Debug.LogError("Not enough args");
			return;
		}
		// The as cast yields null for a non-string argument instead of throwing.
		string itemName = args[0] as string;
		
		bool bReturnVal = Valbezo.PrivateShopInternalFacade.Instance.BuyItem(itemName);
		
		Debug.Log("Shop.BuyItem() returned: " + bReturnVal);
	}
	
///////////////////////////////
// Shop Free Money
///////////////////////////////
	public void	FreeMoneyShop( object []args)
	{
		if(args.Length <= 0)
		{
			Debug.LogError("Not enough args");
			return;
		}
			
		// The item is always the shop's money item; the console argument only supplies the amount.
		string itemName = Valbezo.Shop.Instance.MoneyName;
		Valbezo.Shop shop = Valbezo.Shop.Instance;
		Valbezo.ShopItem item = shop.GetShopItem(itemName);
		// The amount has to arrive boxed as a long; it is narrowed to int for Give, so an argument
		// of 500 gives 500.
		long? currAmount = args[0] as long?;
		int addAmount = (int)currAmount.Value;
		
		bool bReturnVal = item.Give(addAmount, false);
		
		Debug.Log("Shop.FreeMoney() returned: " + bReturnVal + " for " + currAmount.Value);
	}
	
///////////////////////////////
// Shop Get Item Price
///////////////////////////////
	public void	ShopGetItemPrice( object []args )
	{
		if(args.Length <= 0)
		{
			Debug.LogError("Not enough args");
			return;
		}
		string itemName = args[0] as string;

		string priceAsString = Valbezo.PrivateShopInternalFacade.Instance.GetItemPriceAsString(itemName);
		Debug.Log("Shop.GetItemPriceAsString() returned: " + priceAsString);
	}
	
///////////////////////////////
// Shop Is Enabled
///////////////////////////////
	public void	ShopIsEnabled( object []args)
	{
		bool bReturnVal = Valbezo.PrivateShopInternalFacade.Instance.Enabled;
		
		Debug.Log("Shop.IsEnabled() returned: " + bReturnVal);
	}
}

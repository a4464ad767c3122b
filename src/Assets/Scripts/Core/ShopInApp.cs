/*
 * Real-money store purchase that grants a fixed list of shop items once the facade reports success
 * or a prior purchase, and logs analytics. Buy hands the request to PrivateShopInternalFacade and
 * subscribes OnPurchaseCompleted. That handler unsubscribes itself, grants the items, updates the
 * stored paying-user counters and finally raises PurchaseCompleteEvent. Owned-count subscriptions
 * are forwarded to each contained item.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Valbezo.Game;

namespace Valbezo
{
	public class ShopInApp : ShopEntry, IShopEntryMadeOfShopItems
	{
		public ShopInApp( string name, params ShopItemInfoWithinPack[] items )
			: base( name, EShopEntryType.E_SHOP_ELEMENT_TYPE_IN_APP )
		{
			_items = new ShopItemList( items );
		}
		
		public override event Action<ShopItem, int>	OwnedCountHasChanged
		{
			// Adding a handler subscribes it on every contained item, so it is called with
			// whichever item changed and its new count; removing detaches it from all of them the
			// same way.
			add
			{
				foreach( ShopItemInfoWithinPack item in _items )
				{
					Shop.Instance.GetShopItem( item.ItemName ).OwnedCountHasChanged += value;
				}
			}
			
			remove
			{
				foreach( ShopItemInfoWithinPack item in _items )
				{
					Shop.Instance.GetShopItem( item.ItemName ).OwnedCountHasChanged -= value;
				}
			}
		}
		
		public event		Action<ShopInApp, PrivateShopInternalFacade.EPurchaseResult>	PurchaseCompleteEvent;
		
		public ShopItemList		Items
		{
			get { return _items; }
		}
		
		
		public override bool	NonConsumableAndOwned
		{
			get { return this.IsNonConsumableOnlyAndIsFullyOwned(); }
		}
		
		public override bool	DependenciesAreSatisfied
		{
			get { return this.AreDependenciesOfInnerItemsSatisfied() && base.DependenciesAreSatisfied; }
		}
		
		
		public string		DisplayedPrice
		{
			get
			{
				return PrivateShopInternalFacade.Instance.GetItemPriceAsString( Name );
			}
		}
		
		public override bool	CanBeBought
		{
			get
			{
				// Also requires the store facade to be enabled, which the virtual-money kinds do
				// not check.
				return base.CanBeBought && PrivateShopInternalFacade.Instance.Enabled;
			}
		}

		public override bool Buy()
		{
			// A disabled facade or a purchase already in progress fails at once; listeners still
			// get a FAILED result, synchronously, before false is returned.
			if( !PrivateShopInternalFacade.Instance.Enabled || PrivateShopInternalFacade.Instance.Buying )
			{
				Debug.Log("[Shop] Could not buy inapp!");
				
				if( PurchaseCompleteEvent != null )
					PurchaseCompleteEvent( this, PrivateShopInternalFacade.EPurchaseResult.FAILED );
				
				return false;
			}
			
			// Subscribed before BuyItem so that a completion reported during the call is not
			// missed; the granted items and the event come later, through OnPurchaseCompleted.
			PrivateShopInternalFacade.Instance.PurchaseCompleted += OnPurchaseCompleted;
			return PrivateShopInternalFacade.Instance.BuyItem( Name );
		}
		
		void	OnPurchaseCompleted( string inAppName, PrivateShopInternalFacade.EPurchaseResult result )
		{
			// Unsubscribing first keeps each Buy call to one handled completion.
			PrivateShopInternalFacade.Instance.PurchaseCompleted -= OnPurchaseCompleted;
			
			
			// ALREADY_BOUGHT is handled like SUCCESS, so the items are granted in both cases.
			if( result == PrivateShopInternalFacade.EPurchaseResult.ALREADY_BOUGHT || result == PrivateShopInternalFacade.EPurchaseResult.SUCCESS )
			{
				foreach( ShopItemInfoWithinPack item in Items )
				{
					ShopItem shopItem = Shop.Instance.GetShopItem( item.ItemName );
					
					if( shopItem != null )
					{
						Dictionary<string, string> dict = new Dictionary<string, string>();
						dict.Add("CurrentMission", ScoreManager.CurrentMissionNumber().ToString());
						dict.Add("XPLevel", ScoreManager.GetCurrentLevel().ToString());
						dict.Add("FromPack", Name);
						Analytics.instance.LogEvent("item"+item.ItemName+"Purchase", dict);
						
						// The in-app's own quantity promo is applied here, and Give applies the
						// item's promo as well when TakePromoIntoAccount is set.
						shopItem.Give( GivenQuantity(item.Quantity), item.TakePromoIntoAccount );
					}
				}
				
				bool		iapBoolEventSent = false;
				//Check if this is the unique paying user
				if( !UserSettings.Instance.GetStoredValue( EEnvDict.ENV_CRYPTED, "userHasBoughtSomething", out iapBoolEventSent ) || !iapBoolEventSent )
				{
					UserSettings.Instance.SetStoredValue( EEnvDict.ENV_CRYPTED, "userHasBoughtSomething", true );
					
					Dictionary<string, string> dict = new Dictionary<string, string>();
					dict.Add("CurrentMission", ScoreManager.CurrentMissionNumber().ToString());
					dict.Add("XPLevel", ScoreManager.GetCurrentLevel().ToString());
					dict.Add("IAP", Name);
					Analytics.instance.LogEvent("uniquePayingUser", dict);
				}
				
				//Get the sum of all iap purchases
				int	iapIntEventSent = 0;
				// A missing counter counts as 0, so the first purchase stores 1; a stored 2
				// becomes 3 and is logged as TotalNumberOfPurchaseIAP "3".
				if( !UserSettings.Instance.GetStoredValue( EEnvDict.ENV_CRYPTED, "numbersOfBoughtInApp", out iapIntEventSent ) )
				{
					iapIntEventSent = 0;
				}
				
				UserSettings.Instance.SetStoredValue( EEnvDict.ENV_CRYPTED, "numbersOfBoughtInApp", iapIntEventSent + 1 );
								
				Dictionary<string, string> dict2 = new Dictionary<string, string>();
				dict2.Add("CurrentMission", ScoreManager.CurrentMissionNumber().ToString());
				dict2.Add("XPLevel", ScoreManager.GetCurrentLevel().ToString());
				dict2.Add("TotalNumberOfPurchaseIAP", (iapIntEventSent + 1).ToString());
				Analytics.instance.LogEvent("iapPurchaseMade", dict2);
				
				Dictionary<string, string> dict3 = new Dictionary<string, string>();
				dict3.Add("CurrentMission", ScoreManager.CurrentMissionNumber().ToString());
				dict3.Add("XPLevel", ScoreManager.GetCurrentLevel().ToString());
				Analytics.instance.LogEvent("iap"+Name+"Purchase", dict3);
										
				// Called after all stored values above are set, so one synchronization covers both
				// the item grants and the counters.
				UserSettings.Instance.Synchronize();
			}
			
			// Raised for every result, failures included, after any items were granted.
			if( PurchaseCompleteEvent != null )
				PurchaseCompleteEvent( this, result );
		}
		
		ShopItemList	_items;
	}
}

/*
 * Bundle of shop items bought with in-game money, priced at the sum of its items' prices scaled by
 * a ratio. Buy spends the price once and then grants each listed item. Owned-count subscriptions
 * are forwarded to every contained item.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Valbezo
{
	public class ShopPack : ShopEntry, IShopEntryBuyableWithVirtualMoney, IShopEntryMadeOfShopItems
	{
		public ShopPack( string name, float basePriceRatio, params ShopItemInfoWithinPack[] items )
			: base( name, EShopEntryType.E_SHOP_ELEMENT_TYPE_PACK )
		{
			_basePriceRatio = basePriceRatio;
			
			_items = new ShopItemList( items );
		}
		
		
		public override event Action<ShopItem, int>	OwnedCountHasChanged
		{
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
		
		public ShopItemList		Items
		{
			get { return _items; }
		}
		
		
		public override bool	NonConsumableAndOwned
		{
			get { return this.IsNonConsumableOnlyAndIsFullyOwned(); }
		}
		
		
		public int				BasePrice
		{
			// The cast truncates: a sum of 999 with ratio 0.5 gives 499.
			get { return (int)( this.SumOfItemPrices() * _basePriceRatio ); }
		}
		
		public int				PriceWithoutAlreadyOwnedReduction
		{
			get { return (int)( this.SumOfItemPricesWithoutAlreadyOwnedReduction() * _basePriceRatio ); }
		}
		
		public PricePromo		Promo
		{
			get { return _promo; }
			set { _promo = value; }
		}
		
		public override bool	DependenciesAreSatisfied
		{
			get { return this.AreDependenciesOfInnerItemsSatisfied() && base.DependenciesAreSatisfied; }
		}
		
		public override bool	CanBeBought
		{
			get
			{
				// Unlike ShopItem there is no Buyable flag; dependencies, ownership and money
				// decide.
				return base.CanBeBought && this.PlayerHasEnoughMoney();
			}
		}
		
		public override bool	Buy()
		{
			// Money is spent only if CanBeBought holds; items the shop cannot find are skipped
			// after the spend.
			if( CanBeBought && PrivateShopInternalFacade.Instance.SpendMoney( this.Price() ) )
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
						
						// Applies the pack's quantity promo, then the item's own promo inside Give
						// when TakePromoIntoAccount is set.
						shopItem.Give( GivenQuantity(item.Quantity), item.TakePromoIntoAccount );
                    }
				}
				
				return true;
			}
			
			return false;
		}
		
		
		ShopItemList	_items;
		float			_basePriceRatio;
		PricePromo		_promo = null;
	}
}

/*
 * A single shop item whose owned count lives in encrypted user settings under the item's name. It
 * is bought with in-game money, or granted by packs and in-app purchases through Give. Every count
 * change goes through the private OwnedCount setter, which saves the value and raises
 * OwnedCountHasChanged. The Virtually methods answer the same questions against a VirtualShopSave,
 * falling back to the saved count, without touching user settings.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Valbezo.Game;


namespace Valbezo
{
	public class ShopItem : ShopEntry, IShopEntryBuyableWithVirtualMoney
	{
		public ShopItem( string name, bool consumable, bool buyable, int basePrice )
			: base( name, EShopEntryType.E_SHOP_ELEMENT_TYPE_ITEM )
		{
			_consumable = consumable;
			_buyable = buyable;
			_basePrice = basePrice;
			
			// Needs Shop.Instance to exist when items are built; flags the item whose name matches
			// the money name.
			_isMoney = name == Shop.Instance.MoneyName;
		}
		
		
		public override event Action<ShopItem, int>	OwnedCountHasChanged;
		
		public bool				Consumable
		{
			get
			{
				return _consumable;
			}
		}
		
		
		public override bool	NonConsumableAndOwned
		{
			get { return !Consumable && IsOwned; }
		}
		
		public bool				Buyable
		{
			get
			{
				return _buyable;
			}
		}
		
		
		public int				BasePrice
		{
			get { return _basePrice; }
		}
		
		public PricePromo		Promo
		{
			get { return _promo; }
			set { _promo = value; }
		}
			
		public override bool	CanBeBought
		{
			get
			{
				// Adds the item's own Buyable flag and the money check to the base rules.
				return base.CanBeBought &&  Buyable && this.PlayerHasEnoughMoney();
			}
		}
				
		public bool				IsMoney
		{
			get { return _isMoney; }
		}
		
		public int				OwnedCount
		{
			get
			{
				int OwnedCount;
				bool bInStorage = UserSettings.Instance.GetStoredValue( EEnvDict.ENV_CRYPTED, Name, out OwnedCount );
				
				// An item that was never stored reads as 0.
				return bInStorage ? OwnedCount : 0 ;
			}
			
			private set
			{
				UserSettings.Instance.SetStoredValue( EEnvDict.ENV_CRYPTED, Name, value );
				
				if( OwnedCountHasChanged != null )
					OwnedCountHasChanged( this, value );
			}
		}
		
		
		public bool				IsOwned
		{
			get
			{
				return OwnedCount > 0;
			}
		}
		
		public bool				UseConsumable()
		{
			if( !IsOwned || !Consumable )
				return false;
			
			// Goes through the setter, so the decrement is saved and notified.
			--OwnedCount;
			return true;
		}
		
		public override bool	Buy()
		{
			// CanBeBought is checked first, so money is spent only when the purchase is allowed;
			// with no quantity promo, one unit is added.
			if( CanBeBought && PrivateShopInternalFacade.Instance.SpendMoney( this.Price() ) )
			{
				OwnedCount += GivenQuantity(1);
				
				Dictionary<string, string> dict = new Dictionary<string, string>();
				dict.Add("CurrentMission", ScoreManager.CurrentMissionNumber().ToString());
				dict.Add("XPLevel", ScoreManager.GetCurrentLevel().ToString());
				Analytics.instance.LogEvent("item"+Name+"Purchase", dict);
				
				return true;
			}
			return false;
		}
		
		public bool		Give(int quantity, bool takePromoIntoAccount)
		{
			//Si on bénéficie du buy xy get
			if( takePromoIntoAccount )
				OwnedCount += GivenQuantity( quantity );
			else
				OwnedCount += quantity;
			
			return true;
		}
		
		public void		SetOwnedCount(int quantity)
		{
			OwnedCount = quantity;
		}
		
		
		public bool				DependenciesAreVirtuallySatisfied( VirtualShopSave virtualSave, bool ignoreGameplayDependencies )
		{
			foreach( Dependency dependency in _dependencyList )
			{
				// Gameplay dependencies can be skipped so that a simulation checks only the rest.
				if( ignoreGameplayDependencies && dependency.IsGameplayDependency )
				{
					continue;
				}
				
				if( !dependency.IsDependencyVirtuallySatisfied( virtualSave ) )
					return false;
			}
			
			return true;
		}
		
		public bool	IsVirtuallyOwned( VirtualShopSave virtualSave )
		{
			int OwnedCount;
			
			// Without a virtual entry, the real saved count is used.
			if( !virtualSave.GetEntry( EEnvDict.ENV_CRYPTED, Name, out OwnedCount ) )
				OwnedCount = this.OwnedCount;
			
			return OwnedCount > 0;
		}
		
		public void		VirtuallyGive( int quantity, bool takePromoIntoAccount, VirtualShopSave virtualSave )
		{
			int OwnedCount;
			
			if( !virtualSave.GetEntry( EEnvDict.ENV_CRYPTED, Name, out OwnedCount ) )
				OwnedCount = this.OwnedCount;
			
			//Si on bénéficie du buy xy get
			if( takePromoIntoAccount )
				OwnedCount += GivenQuantity( quantity );
			else
				OwnedCount += quantity;
			
			// Only the virtual save is written and no event is raised. Example: with no entry, a
			// saved count of 3 and quantity 2 without promo, 5 is stored.
			virtualSave.SetEntry( EEnvDict.ENV_CRYPTED, Name, OwnedCount );
		}
		
		bool		_consumable			= false;
		bool		_buyable			= false;
		int			_basePrice			= 0;
		PricePromo	_promo				= null;
		bool		_isMoney			= false;
	}
}

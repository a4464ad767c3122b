/*
 * Base of every shop entry kind. It keeps the entry's name, kind, dependency list, parsed tags and
 * optional quantity promo, while subclasses supply ownership, the owned-count event and Buy. The
 * kind passed to the constructor drives the EntryAs accessors: each gives a typed view of the
 * entry, or null. CanBeBought combines the dependency checks with the subclass's
 * NonConsumableAndOwned, and subclasses add their own conditions on top.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Valbezo
{
	public abstract class ShopEntry
	{
		public enum EShopEntryType
		{
			E_SHOP_ELEMENT_TYPE_IN_APP,
			E_SHOP_ELEMENT_TYPE_ITEM,
			E_SHOP_ELEMENT_TYPE_PACK
		}
		
		/// <summary>
		/// True for items and packs only, the kinds expected to implement
		/// IShopEntryBuyableWithVirtualMoney.
		/// </summary>
		public static bool						IsEntryTypeBuyableWithMoney( EShopEntryType eShopEntryType )
		{
			return eShopEntryType == EShopEntryType.E_SHOP_ELEMENT_TYPE_ITEM || eShopEntryType == EShopEntryType.E_SHOP_ELEMENT_TYPE_PACK;
		}
		
		
		/// <summary>
		/// True for in-app entries and packs only, the kinds that hold a list of items.
		/// </summary>
		public static bool						IsEntryTypeItemsContainer( EShopEntryType eShopEntryType )
		{
			return eShopEntryType == EShopEntryType.E_SHOP_ELEMENT_TYPE_IN_APP || eShopEntryType == EShopEntryType.E_SHOP_ELEMENT_TYPE_PACK;
		}
		
		
		public EShopEntryType					ShopEntryType
		{
			get { return _shopEntryType; }
		}
		
		/// <summary>
		/// Each view checks the declared kind first, so it yields null when the kind differs and
		/// also when the object is not of the matching class.
		/// </summary>
		public ShopItem							EntryAsItem { get { return ShopEntryType == EShopEntryType.E_SHOP_ELEMENT_TYPE_ITEM ? ( this as ShopItem ) : null; } }
		public ShopPack							EntryAsPack { get { return ShopEntryType == EShopEntryType.E_SHOP_ELEMENT_TYPE_PACK ? ( this as ShopPack ) : null; } }
		public ShopInApp						EntryAsInApp { get { return ShopEntryType == EShopEntryType.E_SHOP_ELEMENT_TYPE_IN_APP ? ( this as ShopInApp ) : null; } }
		
		public IShopEntryMadeOfShopItems		EntryAsShopItemsContainer
		{
			get { return IsEntryTypeItemsContainer( ShopEntryType ) ? ( this as IShopEntryMadeOfShopItems ) : null; }
		}
		
		public IShopEntryBuyableWithVirtualMoney	EntryAsBuyableWithVirtualMoney
		{
			get { return IsEntryTypeBuyableWithMoney( ShopEntryType ) ? ( this as IShopEntryBuyableWithVirtualMoney ) : null; }
		}
		
		public string		Name
		{ get { return _name; } }
		
		public virtual bool DependenciesAreSatisfied
		{
			get
			{
				// An entry with no dependencies counts as satisfied; the first unsatisfied one
				// ends the loop with false.
				foreach( Dependency dependency in _dependencyList )
				{
					if( !dependency.IsDependencySatisfied() )
						return false;
				}
				
				return true;
			}
		}
		
		public void AddDependency( Dependency dependency )
		{
			if( dependency != null )
				_dependencyList.Add( dependency );
			else
				Debug.LogWarning( "[Shop] Trying to add as null dependency! Aborting." );
		}
		
		public List<Dependency> Dependencies
		{
			get
			{
				// Returns a copy, so changing it leaves the entry's own list alone; use
				// AddDependency to add.
				return new List<Dependency>( _dependencyList );
			}
		}
		
		public abstract event Action<ShopItem, int>	OwnedCountHasChanged;
		
		
		public void							CheckDependenciesIntegrity()
		{
			// Drops every dependency whose CheckIntegrity fails; a single error is logged however
			// many were removed.
			int citem = _dependencyList.RemoveAll( dependency => !dependency.CheckIntegrity() );
			
			if( citem != 0 )
				Debug.LogError( "[Shop] At least one of the dependencies within the shop entry \"" + Name + "\" is not valid. Removing it." );
		}

		public ICollection<string>		Tags
		{
			get
			{
				// Live views of the tag dictionary, so they reflect later AddTag calls.
				return _Tags.Keys;
			}
		}

		public ICollection<string>		TagValues
		{
			get
			{
				return _Tags.Values;
			}
		}
		
		public bool						HasTag( string tagName )
		{
			return _Tags.ContainsKey( tagName );
		}

		public string					GetTagValue( string tagName )
		{
			// Throws KeyNotFoundException for an unknown tag; check HasTag first.
			return _Tags[tagName];
		}
		
		public bool						AddTag( string unparsedTag )
		{
			// The search starts at index 1 and the name starts there too, so the first character
			// is a marker that gets dropped. Example: "@size@large" gives iPos 5, name "size" and
			// value "large".
			int iPos = unparsedTag.IndexOf('@', 1);
			
			if( iPos < 0 )
			{
				Debug.LogError( "[Shop] The tag " + unparsedTag + " is malformed!" );
				return false;
			}
			else
			{
				string Name = unparsedTag.Substring(1, iPos-1);
				string Value = unparsedTag.Substring(iPos+1);
				
				if( HasTag( Name ) )
				{
					Debug.LogWarning("[Shop] The tag " + Name + " already exists in this ShopElement ( " + _name + " ) replacing it!" );
				}
				
				// A repeated name overwrites the earlier value after the warning.
				_Tags[Name] = Value;
				
				return true;
			}
		}
		
		public QuantityPromo			QuantityPromo
		{
			get { return _quantityPromo; }
			set { _quantityPromo = value; }
		}
		
		public bool						HasQuantityPromo
		{
			get { return _quantityPromo != null; }
		}
		
		public bool						HasPromo
		{
			get { return HasQuantityPromo || ( EntryAsBuyableWithVirtualMoney != null && EntryAsBuyableWithVirtualMoney.HasPricePromo() ); }
		}
		
		/// <summary>
		/// Subclasses pass granted quantities through here so that the entry's quantity promo, when
		/// set, changes what is given.
		/// </summary>
		protected int					GivenQuantity( int baseQuantity )
		{
			if( _quantityPromo != null )
				return _quantityPromo.ApplyPromo( baseQuantity );
			
			return baseQuantity;
		}
		
		public virtual bool				CanBeBought
		{
			get { return DependenciesAreSatisfied && !NonConsumableAndOwned; }
		}
		
		public abstract bool			NonConsumableAndOwned { get; }
		
		public ShopEntry( string name, EShopEntryType eType )
		{
			_shopEntryType = eType;
			_name = name;
		}
		
		public abstract bool			Buy();
		
		protected List<Dependency>		_dependencyList = new List<Dependency>();
		private Dictionary<string, string>	_Tags = new Dictionary<string, string>();
		private EShopEntryType			_shopEntryType;
		private string					_name;
		private QuantityPromo			_quantityPromo;
	}
}

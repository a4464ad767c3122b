/*
 * Holds one catalogue per process, created on first access. Init builds a VersionedFileManager
 * with the validity and download callbacks, loads the catalogue content it offers now, and only
 * then starts the refresh, so a download finished during this run never replaces the loaded
 * entries. Load reads every entry in one pass and sets promo nodes aside, then checks dependencies
 * and activates promos once all entries are known. Lookups go by the name attribute, and a cast
 * picks the entry kind.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Valbezo.Utils;

namespace Valbezo
{
	// The shop catalogue: items, packs and in-apps with their prices, tags, dependencies and promotions. It is
	// read from the distant catalogue once a newer version has been downloaded (VersionedFileManager, from the
	// address of the build variable "valbezo.shop.server.url"), else from Resources/Shop/ShopCatalogue.xml.
	public class Shop
	{
		public static Shop Instance
		{
			get
			{
				if( _instance == null )
					_instance = new Shop();
				return _instance;
			}
		}
		
		public string	MoneyName
		{
			get { return _moneyName; }
		}
		
		public bool		Init()
		{
			_versionedFile = new VersionedFileManager( IsCatalogueValid, OnCatalogueDownloaded, BuildConfigVariables.Instance.GetVariable( "valbezo.shop.server.url" ), "Shop", "Catalogue" );
			// When the content does not parse to a "Shop" root, Load returns false and leaves the
			// entries as they were, which is empty on the first call.
			bool loaded = Load( new XMLParser( _versionedFile.GetVersionedFileContent() ).Parse() );
			_versionedFile.RefreshFileAndCheckForDownload();
			return loaded;
		}
		
		public ShopEntry	GetShopEntry( string name )
		{
			ShopEntry entry;
			// The null check is needed because Dictionary.TryGetValue throws on a null key; a null
			// or unknown name gives null instead.
			return name != null && _entries.TryGetValue( name, out entry ) ? entry : null;
		}
		
		public ShopItem		GetShopItem( string name )
		{
			// The as cast makes a name that belongs to a pack or an in-app give null, the same as
			// a missing name.
			return GetShopEntry( name ) as ShopItem;
		}
		
		public ShopInApp	GetShopInApp( string name )
		{
			return GetShopEntry( name ) as ShopInApp;
		}
		
		public List<ShopEntry>	GetShopEntriesWithTag( string tagName )
		{
			// The result is a new list, so callers may change it freely; its order follows the
			// dictionary's enumeration, not the catalogue file.
			return new List<ShopEntry>( _entries.Values ).FindAll( entry => entry.HasTag( tagName ) );
		}
		
		bool	IsCatalogueValid( string xml )
		{
			XMLElement root = xml != null ? new XMLParser( xml ).Parse() : null;
			// This is the same root test as the one in Load, so a download is accepted only if
			// Load could read it.
			return root != null && root.value == "Shop";
		}
		
		// A newer catalogue has been downloaded: it is read at the next start, so the entries in use stay.
		bool	OnCatalogueDownloaded()
		{
			Debug.Log( "[Shop] A new catalogue has been downloaded; it is used from the next start." );
			return true;
		}
		
		bool	Load( XMLElement root )
		{
			if( root == null || root.value != "Shop" )
			{
				Debug.LogError( "[Shop] The shop catalogue could not be read!" );
				return false;
			}
			
			// The entries are cleared first so that a second Load replaces the catalogue instead
			// of merging with it.
			_entries.Clear();
			_moneyName = Attribute( root, "money" );
			List<IXMLNode> promos = new List<IXMLNode>();
			
			foreach( IXMLNode node in root.Children )
			{
				ShopEntry entry = null;
				string name = Attribute( node, "name" );
				
				// Promo nodes are only collected here, because they name items that may appear
				// later in the file.
				if( node.value == "Item" )
					entry = new ShopItem( name, Attribute( node, "consumable" ) == "true", Attribute( node, "buyable" ) == "true", int.Parse( Attribute( node, "price" ) ) );
				else if( node.value == "Pack" )
					entry = new ShopPack( name, float.Parse( Attribute( node, "priceRatio" ), CultureInfo.InvariantCulture ), Contents( node ) );
				else if( node.value == "InApp" )
					entry = new ShopInApp( name, Contents( node ) );
				else if( node.value == "Promo" )
					promos.Add( node );
				else
					Debug.LogWarning( "[Shop] Unknown catalogue entry " + node.value );
				
				// Tags and dependencies are added only to the three entry kinds; a repeated name
				// overwrites the earlier entry through the indexer.
				if( entry != null )
				{
					AddTagsAndDependencies( entry, node );
					_entries[name] = entry;
				}
			}
			
			// The checks run after every entry is stored, so a dependency may name an item
			// declared further down the file.
			foreach( ShopEntry entry in _entries.Values )
				entry.CheckDependenciesIntegrity();
			
			foreach( IXMLNode node in promos )
			{
				// When CreatePromo returns null, that promo is skipped without any message.
				AbstractPromo promo = AbstractPromo.CreatePromo( Attribute( node, "type" ), Attribute( node, "date" ), Attribute( node, "items" ) );
				if( promo != null && promo.ActivatePromoIfNecessary() )
					Debug.Log( "[Shop] " + promo + " is active" );
			}
			
			Debug.Log( "[Shop] " + _entries.Count + " entries in the catalogue" );
			return true;
		}
		
		static void		AddTagsAndDependencies( ShopEntry entry, IXMLNode node )
		{
			foreach( IXMLNode child in node.Children )
			{
				// Child nodes of other kinds, such as Content, are ignored here; Contents reads
				// those.
				if( child.value == "Tag" )
					entry.AddTag( Attribute( child, "value" ) );
				else if( child.value == "Dependency" )
					entry.AddDependency( new Dependency( Attribute( child, "item" ) ) );
				else if( child.value == "GameplayDependency" )
					entry.AddDependency( new GameplayDependency( Attribute( child, "key" ),
						(GameplayDependency.EOperation)System.Enum.Parse( typeof( GameplayDependency.EOperation ), Attribute( child, "operation" ) ),
						int.Parse( Attribute( child, "value" ) ) ) );
			}
		}
		
		static ShopItemInfoWithinPack[]	Contents( IXMLNode node )
		{
			List<ShopItemInfoWithinPack> contents = new List<ShopItemInfoWithinPack>();
			
			foreach( IXMLNode child in node.Children )
			{
				// Each flag is true only for the exact text "true", so a missing attribute means
				// false.
				if( child.value == "Content" )
					contents.Add( new ShopItemInfoWithinPack( Attribute( child, "item" ), int.Parse( Attribute( child, "quantity" ) ),
						Attribute( child, "takePromoIntoAccount" ) == "true", Attribute( child, "ignoreGameplayDependencies" ) == "true",
						Attribute( child, "reducePriceIfAlreadyBought" ) == "true" ) );
			}
			
			return contents.ToArray();
		}
		
		static string	Attribute( IXMLNode node, string name )
		{
			// The first attribute with that name wins; a missing attribute gives null rather than
			// an empty string.
			XMLAttribute attribute = node.Attributes.Find( a => a.name == name );
			return attribute != null ? attribute.value : null;
		}
		
		static Shop		_instance;
		
		Dictionary<string, ShopEntry>	_entries = new Dictionary<string, ShopEntry>();
		string							_moneyName;
		VersionedFileManager			_versionedFile;
	}
}

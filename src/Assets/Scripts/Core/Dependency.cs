namespace Valbezo
{
	// A shop entry can be bought only once the player owns this other item.
	public class Dependency
	{
		public readonly bool	IsGameplayDependency;
		
		public Dependency( string itemName )
		{
			_itemName = itemName;
		}
		
		protected Dependency()
		{
			IsGameplayDependency = true;
		}
		
		// False when the item it names is not in the shop.
		public virtual bool		CheckIntegrity()
		{
			return Shop.Instance.GetShopItem( _itemName ) != null;
		}
		
		public virtual bool		IsDependencySatisfied()
		{
			return Shop.Instance.GetShopItem( _itemName ).IsOwned;
		}
		
		public virtual bool		IsDependencyVirtuallySatisfied( VirtualShopSave virtualSave )
		{
			return Shop.Instance.GetShopItem( _itemName ).IsVirtuallyOwned( virtualSave );
		}
		
		string	_itemName;
	}
}

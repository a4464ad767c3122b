using System.Collections.ObjectModel;

namespace Valbezo
{
	// The items of a pack or an in-app, in catalogue order.
	public class ShopItemList : ReadOnlyCollection<ShopItemInfoWithinPack>
	{
		public ShopItemList( ShopItemInfoWithinPack[] items )
			: base( items )
		{
		}
	}
}

namespace Valbezo
{
	// One line of a pack or an in-app: which item, how many, and how its promos and price count.
	public class ShopItemInfoWithinPack
	{
		public string	ItemName;
		public int		Quantity;
		public bool		TakePromoIntoAccount;
		public bool		IgnoreGameplayDependencies;
		public bool		ReducePriceIfAlreadyBought;
		
		public ShopItemInfoWithinPack( string itemName, int quantity, bool takePromoIntoAccount, bool ignoreGameplayDependencies, bool reducePriceIfAlreadyBought )
		{
			ItemName = itemName;
			Quantity = quantity;
			TakePromoIntoAccount = takePromoIntoAccount;
			IgnoreGameplayDependencies = ignoreGameplayDependencies;
			ReducePriceIfAlreadyBought = reducePriceIfAlreadyBought;
		}
	}
}

/*
 * Coin-priced shop entries give a base price and an optional promo. The extension methods work out
 * the effective price and compare it with the player's coins.
 */
namespace Valbezo
{
	public interface IShopEntryBuyableWithVirtualMoney
	{
		int				BasePrice { get; }
		PricePromo		Promo { get; set; }
	}

	public static class ShopEntryBuyableWithVirtualMoneyExtensions
	{
		// The price in coins, with the price promo when there is one.
		public static int	Price( this IShopEntryBuyableWithVirtualMoney entry )
		{
			return entry.Promo != null ? entry.Promo.ApplyPromo( entry.BasePrice ) : entry.BasePrice;
		}

		public static bool	HasPricePromo( this IShopEntryBuyableWithVirtualMoney entry )
		{
			return entry.Promo != null;
		}

		public static bool	PlayerHasEnoughMoney( this IShopEntryBuyableWithVirtualMoney entry )
		{
			// The balance is the owned count of the item the catalogue names as money; price
			// promos are included through Price.
			return Shop.Instance.GetShopItem( Shop.Instance.MoneyName ).OwnedCount >= entry.Price();
		}
	}
}

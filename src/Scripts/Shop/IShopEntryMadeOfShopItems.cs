/*
 * Extension methods answer questions about a pack of shop items held in a ShopItemList: its size,
 * one element by index, whether its items are consumable or already owned, whether their
 * dependencies hold, and what they cost. Every item is looked up by name through the Shop.Instance
 * singleton, so the shop must be set up before any of these queries runs.
 * BaseShopEntryMadeOfShopItems is a minimal implementation whose list starts empty.
 */
using System.Linq;

namespace Valbezo
{
    public interface IShopEntryMadeOfShopItems
    {
        ShopItemList Items { get; }
    }

    public static class ShopEntryMadeOfShopItemsExtensions
    {
        public static int GetItemCount(this IShopEntryMadeOfShopItems itemsPack)
        {
            return itemsPack.Items.Count;
        }

        public static ShopItemInfoWithinPack GetItemAt(this IShopEntryMadeOfShopItems itemsPack, int index)
        {
            return itemsPack.Items[index];
        }

        /// <summary>
        /// All returns true on an empty list, so an empty pack counts as both consumable-only and
        /// non-consumable-only.
        /// </summary>
        public static bool IsConsumableOnly(this IShopEntryMadeOfShopItems itemsPack)
        {
            return itemsPack.Items.All(packItem => Shop.Instance.GetShopItem(packItem.ItemName).Consumable);
        }

        public static bool IsNonConsumableOnly(this IShopEntryMadeOfShopItems itemsPack)
        {
            return itemsPack.Items.All(packItem => !Shop.Instance.GetShopItem(packItem.ItemName).Consumable);
        }

        public static bool IsNonConsumableOnlyAndIsFullyOwned(this IShopEntryMadeOfShopItems itemsPack)
        {
            return itemsPack.Items.All(packItem => Shop.Instance.GetShopItem(packItem.ItemName).NonConsumableAndOwned);
        }

        /// <summary>
        /// True as soon as one item is flagged to lower the pack price and that item is a
        /// non-consumable the player already owns.
        /// </summary>
        public static bool ContainsOwnedItemsReducingCost(this IShopEntryMadeOfShopItems itemsPack)
        {
            return itemsPack.Items.Any(packItem => packItem.ReducePriceIfAlreadyBought && Shop.Instance.GetShopItem(packItem.ItemName).NonConsumableAndOwned);
        }

        public static bool AreDependenciesOfInnerItemsSatisfied(this IShopEntryMadeOfShopItems itemsPack)
        {
            // One virtual save is shared by both loops, so the second loop sees every item of the
            // pack as already given.
            VirtualShopSave virtualSave = new VirtualShopSave();
            // Giving all items first means an item that depends on another item of the same pack
            // is judged satisfied whatever their order in the list; any name the shop does not
            // know makes the whole check false, and an empty pack gives true.
            foreach(ShopItemInfoWithinPack item in itemsPack.Items)
            {
                ShopItem shopItem = Shop.Instance.GetShopItem(item.ItemName);
                if(shopItem == null)
                    return false;

                shopItem.VirtuallyGive(item.Quantity, item.TakePromoIntoAccount, virtualSave);
            }

            foreach(ShopItemInfoWithinPack item in itemsPack.Items)
            {
                ShopItem shopItem = Shop.Instance.GetShopItem(item.ItemName);
                if(shopItem == null)
                    return false;

                if(!shopItem.DependenciesAreVirtuallySatisfied(virtualSave, item.IgnoreGameplayDependencies))
                    return false;
            }

            return true;
        }

        public static int SumOfItemPrices(this IShopEntryMadeOfShopItems itemsPack)
        {
            int sumOfItemPrices = 0;

            foreach(ShopItemInfoWithinPack item in itemsPack.Items)
            {
                ShopItem shopItem = Shop.Instance.GetShopItem(item.ItemName);
                // An item is left out of the sum only when it is flagged
                // ReducePriceIfAlreadyBought, is not consumable and is already owned; unknown
                // names add nothing.
                if(shopItem != null && (!item.ReducePriceIfAlreadyBought || shopItem.Consumable || !shopItem.IsOwned))
                {
                    int itemPrice = shopItem.Price();
                    // Example: current price 80, base price 100, quantity 2 and
                    // TakePromoIntoAccount false give 100 * 2 = 200 added to the sum.
                    if(!item.TakePromoIntoAccount)
                        itemPrice = shopItem.BasePrice;
                    sumOfItemPrices += itemPrice * item.Quantity;
                }
            }

            return sumOfItemPrices;
        }

        /// <summary>
        /// Same sum as SumOfItemPrices but owned items are always counted, so the difference
        /// between the two is the discount for items already bought.
        /// </summary>
        public static int SumOfItemPricesWithoutAlreadyOwnedReduction(this IShopEntryMadeOfShopItems itemsPack)
        {
            int sumOfItemPrices = 0;

            foreach(ShopItemInfoWithinPack item in itemsPack.Items)
            {
                ShopItem shopItem = Shop.Instance.GetShopItem(item.ItemName);
                if(shopItem != null)
                {
                    int itemPrice = shopItem.Price();
                    if(!item.TakePromoIntoAccount)
                        itemPrice = shopItem.BasePrice;
                    sumOfItemPrices += itemPrice * item.Quantity;
                }
            }

            return sumOfItemPrices;
        }
    }

    internal class BaseShopEntryMadeOfShopItems : IShopEntryMadeOfShopItems
    {
        private ShopItemList _items = new ShopItemList(new ShopItemInfoWithinPack[0]);

        public ShopItemList Items
        {
            get
            {
                return _items;
            }
        }
    }
}

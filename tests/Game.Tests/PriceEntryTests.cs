/*
 * Checks SerializedPriceEntry, which shows a shop entry's price and handles its Buy button,
 * against the shop's real entries. PriceTag builds the entry's object tree, starts it, and runs
 * one frame. Label and Shown read what the entry then displays. A purchase is made by sending
 * OnBuyButtonClick, and coins are read from the Dollars item. The constructor also wires a
 * CoinsPopupManager, because a purchase without enough coins opens the coins popup and an in-app
 * answer floats up as text.
 */
using System;
using System.Globalization;
using UnityEngine;
using Valbezo;
using Xunit;
using static Game.Tests.MenuScene;

namespace Game.Tests
{
    // The price tag and Buy button of one shop entry (SerializedPriceEntry), laid out as the shop screens
    // hold it: its labels and button are children found by name.
    public class PriceEntryTests : GameTest
    {
        public PriceEntryTests()
        {
            Host.Boot.Start();
            Navigation();
            CoinsPopupManager manager = Make<CoinsPopupManager>("CoinsPopupManager", true);
            Set(manager, "_coinsPopup", Prefab<PopupDollar>("PopupDollar"));
            Set(manager, "_floatingTextPrefab", Prefab<SkippableFloatingText>("FloatingText"));
        }

        /// <summary>
        /// Dollars is the coin balance that every coin purchase here is paid from.
        /// </summary>
        private static ShopItem Item(string name) => Shop.Instance.GetShopItem(name);

        /// <summary>
        /// Returns the new child so calls can nest to build two-level paths such as
        /// NormalPrice/Label_NormalPrice.
        /// </summary>
        private static GameObject Child(Transform parent, string name, params Type[] components)
        {
            GameObject child = new GameObject(name, components);
            child.transform.parent = parent;
            return child;
        }

        // Built as the shop screens lay it out, then started at the next frame.
        internal static SerializedPriceEntry PriceTag(string entry, Transform parent)
        {
            // The entry is made inactive so _shopEntryName and all the children exist before the
            // component starts. It is activated only at the end.
            GameObject tag = Make("Price_" + entry, false, typeof(SerializedPriceEntry));
            tag.transform.parent = parent;
            Set(tag.GetComponent<SerializedPriceEntry>(), "_shopEntryName", entry);
            Child(Child(tag.transform, "NormalPrice").transform, "Label_NormalPrice", typeof(UILabel));
            Transform promoted = Child(tag.transform, "PromotedPrice").transform;
            Child(promoted, "Label_Promo_OldPrice", typeof(UILabel));
            Child(promoted, "Label_Promo_NewPrice", typeof(UILabel));
            Child(Child(tag.transform, "PromoBadge").transform, "Label_Promo_Badge", typeof(UILabel));
            Child(tag.transform, "Label_Availability", typeof(UILabel));
            Child(tag.transform, "Button_Buy", typeof(UIButton));
            Child(tag.transform, "Sprite_Dollar", typeof(UISprite));
            Child(tag.transform, "PartiallyOwnedBadge");
            tag.SetActive(true);
            // One frame lets the entry start and fill its labels before anything reads them.
            PlayerLoop.Frame();
            return tag.GetComponent<SerializedPriceEntry>();
        }

        /// <summary>
        /// Inactive children are searched too (true), because labels under a hidden group such as
        /// PromotedPrice are still read. The result is null when no label has that name.
        /// </summary>
        private static UILabel Label(SerializedPriceEntry tag, string name) => Array.Find(tag.GetComponentsInChildren<UILabel>(true), l => l.name == name);

        /// <summary>
        /// Find looks only at direct children by name. A missing name returns null, and .gameObject
        /// then throws NullReferenceException.
        /// </summary>
        private static bool Shown(SerializedPriceEntry tag, string name) => tag.transform.Find(name).gameObject.activeSelf;

        [Fact]
        public void AConsumableShowsItsPriceAndCountAndIsBoughtWithCoins()
        {
            // 400 coins against a price of 150 leaves 400 - 150 = 250 after the click, and the
            // owned count shown goes from 0 to 1.
            Item("Dollars").Give(400, false);
            SerializedPriceEntry tag = PriceTag(StaticGameData.airSupportSupplies, Anchor());
            Assert.Equal("150", Label(tag, "Label_NormalPrice").text);
            Assert.Equal(LocManager.GetLocalisation("Menu_OwnedCount") + "0", Label(tag, "Label_Availability").text);
            Assert.True(Shown(tag, "Button_Buy") && Shown(tag, "NormalPrice") && !Shown(tag, "PromotedPrice"));

            tag.SendMessage("OnBuyButtonClick");

            Assert.Equal(250, Item("Dollars").OwnedCount);
            Assert.Equal(LocManager.GetLocalisation("Menu_OwnedCount") + "1", Label(tag, "Label_Availability").text);
        }

        [Fact]
        public void WithoutEnoughCoinsTheCoinsPopupOpensAndNothingIsBought()
        {
            // 100 coins is under the 150 price, so the click opens the coins popup and changes
            // neither the balance nor the owned count.
            Item("Dollars").Give(100, false);
            SerializedPriceEntry tag = PriceTag(StaticGameData.airSupportSupplies, Anchor());

            tag.SendMessage("OnBuyButtonClick");

            Assert.Equal(100, Item("Dollars").OwnedCount);
            Assert.Equal(0, Item(StaticGameData.airSupportSupplies).OwnedCount);
            Assert.NotNull(Anchor().GetComponentInChildren<PopupDollar>());
        }

        [Fact]
        public void APackPartlyOwnedShowsItsFullPriceStruckAndTheReducedOneAndOwnedWholeNoPrice()
        {
            // Owning PowerFlamethrower lowers the pack's Price() below
            // PriceWithoutAlreadyOwnedReduction. The entry shows the full price as the old one and
            // the lowered price as the new one.
            Item("PowerFlamethrower").Give(1, false);
            ShopPack pack = (ShopPack)Shop.Instance.GetShopEntry("FirePowerPack");
            SerializedPriceEntry tag = PriceTag("FirePowerPack", Anchor());

            Assert.True(Shown(tag, "PartiallyOwnedBadge") && Shown(tag, "PromotedPrice"));
            Assert.False(Shown(tag, "NormalPrice"));
            Assert.Equal(pack.PriceWithoutAlreadyOwnedReduction.ToString(), Label(tag, "Label_Promo_OldPrice").text);
            Assert.Equal(pack.Price().ToString(), Label(tag, "Label_Promo_NewPrice").text);
            Assert.True(pack.Price() < pack.PriceWithoutAlreadyOwnedReduction);

            // No frame is run between this Give and the checks, so the entry has already hidden
            // its button and both prices by the time Give returns.
            Item("PowerNapalm").Give(1, false); // owned whole: nothing left to buy
            Assert.False(Shown(tag, "Button_Buy") || Shown(tag, "PromotedPrice") || Shown(tag, "NormalPrice"));
        }

        [Fact]
        public void APercentagePromoShowsItsReductionAndTheNewPrice()
        {
            // The percentage is the share of the price kept: 150 × 0.8 = 120, with a -20% badge.
            // The period passed covers the present, so ActivatePromoIfNecessary turns the promo
            // on.
            AbstractPromo.CreatePromo("80%", "01/01/2000:31/12/2099", StaticGameData.airSupportSupplies).ActivatePromoIfNecessary();
            SerializedPriceEntry tag = PriceTag(StaticGameData.airSupportSupplies, Anchor());

            Assert.Equal("-20%", Label(tag, "Label_Promo_Badge").text);
            Assert.Equal("150", Label(tag, "Label_Promo_OldPrice").text);
            Assert.Equal("120", Label(tag, "Label_Promo_NewPrice").text);
            Assert.True(Shown(tag, "PromoBadge") && Shown(tag, "PromotedPrice") && !Shown(tag, "NormalPrice"));
        }

        [Fact]
        public void APercentagePromoWithDecimalsGivesTheSamePriceOnADeviceWithADecimalComma()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE writes decimals with a comma. The promo is created under that culture, and
            // finally restores the old culture even if the creation throws.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                AbstractPromo.CreatePromo("87.5%", "01/01/2000:31/12/2099", StaticGameData.airSupportSupplies).ActivatePromoIfNecessary();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            SerializedPriceEntry tag = PriceTag(StaticGameData.airSupportSupplies, Anchor());
            // 87.5% of 150 is 131.25, shown as 131.
            Assert.Equal("131", Label(tag, "Label_Promo_NewPrice").text);
        }

        [Fact]
        public void AnInAppIsAskedToTheStoreAndItsAnswerFloatsUp()
        {
            // CoinsPack1 is sold through the store, not for coins, so the coin sprite is hidden.
            SerializedPriceEntry tag = PriceTag("CoinsPack1", Anchor());
            Assert.False(Shown(tag, "Sprite_Dollar"));

            tag.SendMessage("OnBuyButtonClick");
            PlayerLoop.Run(31); // the store answers a second later
            // The store's answer here is a cancel, so no coins are added and the cancel text
            // floats up.
            Assert.Equal(0, Item("Dollars").OwnedCount);
            SkippableFloatingText text = Anchor().GetComponentInChildren<SkippableFloatingText>();
            Assert.Equal(LocManager.GetLocalisation("Menu_InAppPopup_Cancel"), Get<UILabel>(text, "_text").text);
        }
    }
}

/*
 * Drives the daily gift popup and the lottery it opens from a booted menu scene. It sends the
 * popups' click messages and reads stored settings, shop counts, and each day's sprites and
 * localisation keys. The prefab's day items are kept so a test can change a day's odds before the
 * popup is asked for, while Day reads the displayed popup's items by reflection. Tests move days
 * by rewriting the stored start date. Stored day values read 1 for a claimed day, 0 for a missed
 * one and -1 after a new round resets them.
 */
using System;
using UnityEngine;
using Valbezo;
using Valbezo.Game;
using Xunit;
using static Game.Tests.MenuScene;

namespace Game.Tests
{
    // The daily gift (five days, one gift a day, claimed from the popup the map asks for) and the lottery
    // popup that hands the gift over.
    public class DailyGiftTests : GameTest
    {
        private readonly DailyGift _prefab;
        private readonly DailyGiftItem[] _days;

        public DailyGiftTests()
        {
            Host.Boot.Start();
            Navigation();
            _prefab = DailyGiftPrefab();
            _days = new[] { _prefab.day1, _prefab.day2, _prefab.day3, _prefab.day4, _prefab.day5 };
        }

        private static void StartedDaysAgo(int days)
        {
            // The date is stored as DateTime.ToBinary text. The extra minute puts the start
            // strictly more than the given number of days back.
            UserSettings.Instance.SetStoredValue(EEnvDict.E_ENV_NON_SHARED, "DailyGiftStartDate", DateTime.Now.AddDays(-days).AddMinutes(-1).ToBinary().ToString());
        }

        private static int Stored(string key)
        {
            int value;
            // Fails the test if the key was never stored, instead of returning a default.
            Assert.True(UserSettings.Instance.GetStoredValue(EEnvDict.E_ENV_NON_SHARED, key, out value));
            return value;
        }

        private static DailyGift Popup() => Anchor().GetComponentInChildren<DailyGift>();

        private static int Coins() => Shop.Instance.GetShopItem("Dollars").OwnedCount;

        /// <summary>
        /// Reads the public field day1 to day5 from the popup instance under the anchor, not from
        /// the prefab.
        /// </summary>
        private static DailyGiftItem Day(int day) => (DailyGiftItem)typeof(DailyGift).GetField("day" + day).GetValue(Popup());

        [Fact]
        public void OnTheFirstVisitTheFiveGiftsAreDrawnAndTodaysOneIsClaimedThroughTheLottery()
        {
            Assert.False(_prefab.AlreadyCameThatDay());
            NotificationsManager.AskForPopup(_prefab, Anchor());
            Assert.Equal("MainMenu_DailyBonus_Today", Day(1).background.spriteName);
            Assert.Equal("Gift_CoinsName", Day(3).giftName.KeyLoc);
            // Day 5's gift is already stored on the first visit, before anything is claimed.
            Assert.Equal((int)DailyGiftItem.DailyGift.E_DOLLARS, Stored("Day5"));

            // Accepting claims today's gift and opens the lottery that hands it over; the coins
            // given fall between 20 and 50.
            Popup().SendMessage("OnAcceptClick");
            PlayerLoop.Frame();
            Assert.Equal(1, Stored("Day1Given"));
            Assert.True(_prefab.AlreadyCameThatDay());
            PopupLottery lottery = Anchor().GetComponentInChildren<PopupLottery>();
            Assert.InRange(Coins(), 20, 50);
            Assert.Equal("Menu_Ok", lottery.buttonLabel.KeyLoc);

            // With the gift already given, the lottery button reads Menu_Ok, and clicking it
            // closes every popup.
            lottery.SendMessage("OnOpenClick");
            PlayerLoop.Frame();
            Assert.Null(Anchor().GetComponentInChildren<AbstractValbezoPopup>());
            Assert.False(NotificationsManager.DisplayingPopup);
        }

        [Fact]
        public void OnTheThirdDayATakenGiftIsTickedAMissedOneCrossedAndTheThirdIsToday()
        {
            NotificationsManager.AskForPopup(_prefab, Anchor());
            Popup().SendMessage("OnAcceptClick");
            Anchor().GetComponentInChildren<PopupLottery>().SendMessage("OnOpenClick");
            PlayerLoop.Frame();

            // Two days after the first claim, day 3 is today and day 2 was never claimed.
            StartedDaysAgo(2);
            Assert.False(_prefab.AlreadyCameThatDay());
            NotificationsManager.AskForPopup(_prefab, Anchor());
            Assert.True(Day(1).checkSprite.enabled);
            Assert.True(Day(2).crossSprite.enabled);
            Assert.False(Day(3).crossSprite.enabled || Day(3).checkSprite.enabled);
            Assert.Equal("MainMenu_DailyBonus_Today", Day(3).background.spriteName);

            Popup().SendMessage("OnAcceptClick");
            Assert.Equal(1, Stored("Day3Given"));
            Assert.Equal(0, Stored("Day2Given"));
        }

        [Fact]
        public void AfterFiveDaysANewRoundStartsFromTheFirstDay()
        {
            NotificationsManager.AskForPopup(_prefab, Anchor());
            Popup().SendMessage("OnAcceptClick");
            Anchor().GetComponentInChildren<PopupLottery>().SendMessage("OnOpenClick");
            PlayerLoop.Frame();

            // Six days on, past the five-day round, the round restarts at day 1 with its claimed
            // value reset to -1.
            StartedDaysAgo(6);
            NotificationsManager.AskForPopup(_prefab, Anchor());
            Assert.Equal("MainMenu_DailyBonus_Today", Day(1).background.spriteName);
            Assert.Equal(-1, Stored("Day1Given"));
            Assert.False(Day(1).checkSprite.enabled);
            Assert.False(_prefab.AlreadyCameThatDay());
        }

        [Fact]
        public void AnAirSupportGiftIsTheOneItsOddsName()
        {
            // All of day 1's odds go on air support supplies, set on the prefab before the popup
            // is built from it.
            _days[0].dailyGiftPercentage = new DailyGiftProbability { airSupport = 100 };
            NotificationsManager.AskForPopup(_prefab, Anchor());
            Assert.Equal(StaticGameData.airSupportSupplies, Day(1).giftName.KeyLoc);
            Assert.True(Day(1).airSupportSuppliesSprite.enabled);

            Popup().SendMessage("OnAcceptClick");
            PlayerLoop.Frame();
            Assert.Equal(1, Shop.Instance.GetShopItem(StaticGameData.airSupportSupplies).OwnedCount);
            // Only the supplies item is given; the ammo recovery item stays at 0.
            Assert.Equal(0, Shop.Instance.GetShopItem(StaticGameData.airSupportAmmoRecovery).OwnedCount);
            Assert.Equal(StaticGameData.airSupportSupplies, Anchor().GetComponentInChildren<PopupLottery>().title.KeyLoc);
        }

        [Fact]
        public void AWarGoodyWonAtTheLotteryIsKeptAndShownInItsCollectionsPopup()
        {
            // Every big lottery draw now gives a war goody.
            _prefab.popupLottery.bigLotteryProbability.wargoodie = 100;
            WarGoodyPopup[] collectionPopups = { Prefab<WarGoodyPopup>("Collection1"), Prefab<WarGoodyPopup>("Collection2"), Prefab<WarGoodyPopup>("Collection3"), Prefab<WarGoodyPopup>("Collection4") };
            Set(_prefab.popupLottery, "_warGoodiesPopup", collectionPopups);
            Make<WarGoodiesManager>("WarGoodiesManager", true);
            PlayerLoop.Frame();

            // Opens the lottery directly with a big lottery gift and a second argument of 0,
            // without going through the daily popup.
            NotificationsManager.AskForPopup(_prefab.popupLottery, Anchor(), new object[] { (int)DailyGiftItem.DailyGift.E_BIG_LOTTERY, 0 });
            // The first open click draws the goody. The second closes the lottery, which brings up
            // a collection popup counting one goody.
            Anchor().GetComponentInChildren<PopupLottery>().SendMessage("OnOpenClick");

            Assert.Equal(1, WarGoodiesManager.Instance.NbWarGoodiesCollected);
            Anchor().GetComponentInChildren<PopupLottery>().SendMessage("OnOpenClick");
            PlayerLoop.Frame();
            WarGoodyPopup shown = Anchor().GetComponentInChildren<WarGoodyPopup>();
            Assert.StartsWith("1/", Get<UILabel>(shown, "_countLabel").text);
            shown.SendMessage("OnClickOK"); // the lottery names no object to answer
            PlayerLoop.Frame();
            Assert.Null(Anchor().GetComponentInChildren<WarGoodyPopup>());
            Assert.DoesNotContain("Exception", Log.ToString());
        }

        [Fact]
        public void BuyingLotteryTicketsOpensOneLotteryPerTicketEachDrawingItsGiftByItsOdds()
        {
            // Starts with 1000 dollars and one ticket in stock before buying.
            Shop.Instance.GetShopItem("Dollars").Give(1000, false);
            Shop.Instance.GetShopItem("BigLottery").Give(1, false);
            BigLotteryPriceItem price = Make<BigLotteryPriceItem>("BigLotteryPrice", true);
            price.transform.parent = Anchor();
            Set(price, "_shopEntryName", "BigLottery");
            Set(price, "popupLottery", _prefab.popupLottery);
            _prefab.popupLottery.bigLotteryProbability.fieldRepair = 100;
            Make<WarGoodiesManager>("WarGoodiesManager", true);
            PlayerLoop.Frame();

            price.SendMessage("OnBuyButtonClick");

            // Buying costs 300 (1000 down to 700) and leaves no ticket in stock, so the owned
            // ticket and the bought one are both used.
            Assert.Equal(700, Coins());
            Assert.Equal(0, Shop.Instance.GetShopItem("BigLottery").OwnedCount);
            PopupLottery lottery = Anchor().GetComponentInChildren<PopupLottery>();
            // The button reads Menu_Open before the draw and Menu_Ok after it. The second click
            // closes this lottery and the next one, a big lottery, comes up.
            Assert.Equal("Menu_Open", lottery.buttonLabel.KeyLoc);
            lottery.SendMessage("OnOpenClick");
            Assert.Equal(1, Shop.Instance.GetShopItem(StaticGameData.airSupportFieldRepair).OwnedCount);
            Assert.Equal("Menu_Ok", lottery.buttonLabel.KeyLoc);
            lottery.SendMessage("OnOpenClick");
            PlayerLoop.Frame();
            Assert.Equal("Gift_BigLotteryName", Anchor().GetComponentInChildren<PopupLottery>().title.KeyLoc);
        }
    }
}

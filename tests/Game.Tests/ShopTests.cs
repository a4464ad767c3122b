/*
 * Tests buying in the shop after a full boot. Every case pays with the money item, and the test
 * gives it what is needed first. The cases cover an upgrade that needs its weapon, a weapon that
 * needs a rank, a pack's price and contents, and in-app purchases. The in-app answers come from
 * the facade's scripted store and arrive after some frames.
 */
using UnityEngine;
using Valbezo;
using Xunit;

namespace Game.Tests
{
    public class ShopTests : GameTest
    {
        /// <summary>
        /// The money item, named by the shop, which pays for purchases and shows the balance left.
        /// </summary>
        private readonly ShopItem _money;

        public ShopTests()
        {
            Host.Boot.Start();
            _money = Shop.Instance.GetShopItem(Shop.Instance.MoneyName);
        }

        [Fact]
        public void AnUpgradeWaitsForItsWeaponAndAWeaponOwnedIsNotBoughtAgain()
        {
            ShopItem rifle = Shop.Instance.GetShopItem("PowerRifle");
            ShopItem damage = Shop.Instance.GetShopItem("PowerRifleDamageImproved");
            _money.Give(5000, false);

            Assert.False(damage.CanBeBought);
            Assert.True(rifle.Buy());
            Assert.True(damage.CanBeBought);
            // A bought weapon cannot be bought again, and the player still owns one.
            Assert.False(rifle.Buy());
            Assert.Equal(1, rifle.OwnedCount);
        }

        [Fact]
        public void AWeaponLockedUntilARankOpensWithIt()
        {
            ShopItem napalm = Shop.Instance.GetShopItem("PowerNapalm");
            _money.Give(5000, false);
            Assert.False(napalm.CanBeBought);
            // Rank index 1 unlocks the napalm with no other change.
            Valbezo.Game.UserSettings.Instance.SetStoredValue(Valbezo.Game.EEnvDict.ENV_GLOBAL, "playerLevelIndex", 1);
            Assert.True(napalm.Buy());
        }

        [Fact]
        public void APackGivesItsItemsForItsPrice()
        {
            ShopPack pack = (ShopPack)Shop.Instance.GetShopEntry("AirSupportPack");
            Assert.Equal(2080, pack.Price());
            _money.Give(2100, false);

            Assert.True(pack.Buy());
            // 2100 given minus the pack's 2080 leaves 20. Each item in the pack is owned twice.
            Assert.Equal(20, _money.OwnedCount);
            foreach (ShopItemInfoWithinPack item in pack.Items)
            {
                Assert.Equal(2, Shop.Instance.GetShopItem(item.ItemName).OwnedCount);
            }
        }

        [Fact]
        public void APaidInAppGivesItsCoinsAndAnOwnedNoAdvertisementItemTurnsAdsOff()
        {
            // The store is scripted to succeed, and its answer comes only after 31 frames.
            PrivateShopInternalFacade.Instance.StoreAnswer = PrivateShopInternalFacade.EPurchaseResult.SUCCESS;
            Assert.True(Shop.Instance.GetShopInApp("CoinsPack2").Buy());
            PlayerLoop.Run(31); // the store answers a second later
            Assert.Equal(3500, _money.OwnedCount);

            Ads.Instance.ShowInterstitial("Map");
            Assert.DoesNotContain("ads are disabled", Log.ToString());
            // Before NoAdvertisement is bought, the interstitial is not refused. Once it is owned,
            // the interstitial is refused and the refusal is logged.
            Assert.True(Shop.Instance.GetShopInApp("NoAdvertisement").Buy());
            PlayerLoop.Run(31);
            Ads.Instance.ShowInterstitial("Map");
            Assert.Contains("[Ads] ShowInterstitial(Map): ads are disabled", Log.ToString());
        }
    }
}

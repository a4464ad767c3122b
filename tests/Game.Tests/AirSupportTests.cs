/*
 * Tests of air support run on a battlefield that Mission builds: it sets up an AirSupportManager
 * prefab with its planes, drop pools, blast pools and damages, clones it into _manager and places
 * one drop zone at (60, 0, 60). The strike tests call LaunchAirSupport directly, advance game time
 * with Wait, and read the results from target damage, the crateHasHitTheGround event and the log.
 * The card tests build a panel with Panel and Card, press its buttons through Click and read the
 * labels through Action, with shop counts set beforehand. The expected numbers follow from
 * Mission's settings of 3 bombs or 3 crates per strike and fixed blast damages.
 */
using System.Collections.Generic;
using UnityEngine;
using Valbezo;
using Xunit;
using EDropType = AirSupportManager.EDropType;
using EZone = AirSupportDropZone.EDropZoneType;

namespace Game.Tests
{
    // Air support: planes fly over the battlefield and drop crates on the crate zones, or bombs on the bomb
    // zones; the air-support cards of the menu buy them, and in a mission call them.
    public class AirSupportTests : BattleTest
    {
        /// <summary>
        /// The clone made at the end of Mission; every test calls and observes this, never the
        /// prefab.
        /// </summary>
        private AirSupportManager _manager;

        private void Mission(EZone zoneType = EZone.E_DROP_ZONE_TYPE_BOMBS)
        {
            Battlefield();
            Camera.gameObject.AddComponent<CameraController>();
            Scene<AudioManager>("AudioManager", audio => SetPool(audio, "audioSourcePool", Prefab("Sound", typeof(AudioSource))).AutoGrowablePool = true);
            GameObject manager = Prefab("AirSupport", typeof(AirSupportManager));
            Prefab("Planes", typeof(SimpleMover), typeof(SimpleFx)).transform.parent = manager.transform;
            AirSupportManager air = manager.GetComponent<AirSupportManager>();
            List<Pool> drops = Get<List<Pool>>(air, "crateAndBombPoolList");
            GameObject crate = Prefab("PFB_OBJ_CrateAmmo", typeof(BoxCollider), typeof(Crate));
            Prefab("NoRotation").transform.parent = crate.transform;
            foreach (GameObject prefab in new[] { Prefab("PFB_PWR_AirSupport_Explosive"), Prefab("PFB_PWR_AirSupport_Napalm"), crate })
            {
                Pool pool = new Pool();
                pool.Prefab = prefab;
                pool.AutoDisposablePool = true;
                drops.Add(pool);
            }
            // Each crate kind gets 3 crates per strike, which is the landing count the supplies
            // test expects.
            foreach (string config in new[] { "AmmoCrateConfig", "HealthCrateConfig", "NormalCrateConfig" })
            {
                Set(Get<object>(air, config), "pattern", new CratePattern());
                Set(Get<object>(air, config), "numberOfCratesPerStrike", 3);
            }
            foreach (string fx in new[] { "_explosionBombPool", "_explosionNapalmPool", "_napalmPool" })
            {
                SetPool(air, fx, Fx(fx));
            }
            SetPool(air, "_detectionPool", Detector());
            // These damages give the expected losses: 3 explosive bombs of 30 make the asserted
            // 90, 3 napalm bombs of 20 make at least 60, and _napalmDamage hits for 5.
            SetDamage(air, "_explosionBombDamage", 30);
            SetDamage(air, "_explosionNapalmDamage", 20);
            SetDamage(air, "_napalmDamage", 5);
            Set(air, "numberOfExplosiveBombsPerAirStrike", 3);
            Set(air, "numberOfNapalmBombsPerAirStrike", 3);
            // Only the clone takes part in the tests; all the settings above are made on the
            // prefab before it is cloned.
            _manager = ((GameObject)Object.Instantiate(manager)).GetComponent<AirSupportManager>();
            // The default zone is 10 by 10, centred at (60, 0, 60), and is a bomb zone unless a
            // test asks for crates; the targets are placed at this centre.
            Zone(new Vector3(60f, 0f, 60f), new Vector2(10f, 10f), zoneType);
            PlayerLoop.Frame();
        }

        /// <summary>
        /// Adds a drop zone of the given type to the scene; the wide-zone test shows its surface is
        /// size.x times size.y, so 40 by 10 gives 400.
        /// </summary>
        private static void Zone(Vector3 position, Vector2 size, EZone type)
        {
            Scene<AirSupportDropZone>("DropZone", zone =>
            {
                zone.size = size;
                zone.dropZoneType = type;
                zone.transform.position = position;
            });
        }

        [Fact]
        public void AnAreaBombingBlastsWhatStandsInTheBombZoneThenTheSupportWaitsBeforeTheNext()
        {
            Mission();
            DestroyableObjects inZone = Target(new Vector3(60f, 0f, 60f));
            // Scaled to 10 by 10, the target covers the whole bomb zone.
            inZone.transform.localScale = new Vector3(10f, 1f, 10f);
            // Mirrored to x = -60, outside every bomb zone, so it must lose nothing.
            DestroyableObjects away = Target(new Vector3(-60f, 0f, 60f));

            _manager.LaunchAirSupport(EDropType.E_DROP_TYPE_BOMBS_EXPLOSIVE);
            Assert.True(_manager.LaunchedOrWaiting);
            // 8 s after the launch the strike is over and the manager is in its wait: WaitingRatio
            // is above 0 and the planes are switched off.
            Wait(8f);
            Assert.True(_manager.WaitingRatio > 0f);

            Assert.Equal(90, Lost(inZone));
            Assert.Equal(0, Lost(away));
            Assert.False(_manager.transform.Find("Planes").gameObject.activeSelf);
            // 2.5 s more, 10.5 s after the launch, ends the wait, so a new call would be taken.
            Wait(2.5f);
            Assert.False(_manager.LaunchedOrWaiting);
        }

        [Fact]
        public void AnIncendiaryBombingLeavesTheZoneBurning()
        {
            Mission();
            DestroyableObjects inZone = Target(new Vector3(60f, 0f, 60f));
            inZone.transform.localScale = new Vector3(10f, 1f, 10f);

            _manager.LaunchAirSupport(EDropType.E_DROP_TYPE_BOMBS_NAPALM);
            Wait(8f);
            // This is the loss after the blasts; the 30 to 60 added over the next 3 s is the
            // burning, at 5 damage a hit, so 6 to 12 hits.
            int lost = Lost(inZone);
            Wait(3f);

            Assert.True(lost >= 60);
            Assert.InRange(Lost(inZone) - lost, 30, 60);
        }

        [Fact]
        public void SuppliesFallAsCratesThatLandInTheCrateZoneAndOpenToShots()
        {
            Mission(EZone.E_DROP_ZONE_TYPE_CRATES);
            int landed = 0;
            // Counts crateHasHitTheGround events; with 3 crates per strike set in Mission, the
            // count must reach 3.
            _manager.crateHasHitTheGround += () => landed++;

            _manager.LaunchAirSupport(EDropType.E_DROP_TYPE_CRATE_AMMO);
            Wait(8f);

            Crate[] crates = (Crate[])Object.FindObjectsOfType(typeof(Crate));
            Assert.Equal(3, landed);
            // The 3 landed crates stay active with their colliders on, so shots can reach them.
            Assert.Equal(3, System.Array.FindAll(crates, c => c.gameObject.activeInHierarchy && c.collider.enabled).Length);
            foreach (Crate crate in System.Array.FindAll(crates, c => c.gameObject.activeInHierarchy))
            {
                // Each crate rests at y 0.2 and lands within 40 of the zone's centre x of 60.
                Assert.Equal(0.2f, crate.transform.position.y, 3);
                Assert.InRange(crate.transform.position.x, 20f, 100f);
            }
        }

        [Fact]
        public void ACallIsRefusedWhileThePlanesAreOutAndWhenNoZoneTakesIt()
        {
            Mission();
            DestroyableObjects inZone = Target(new Vector3(60f, 0f, 60f));
            inZone.transform.localScale = new Vector3(10f, 1f, 10f);
            // Only a bomb zone exists, so a health-crate call finds no crate zone, launches
            // nothing and logs why.
            _manager.LaunchAirSupport(EDropType.E_DROP_TYPE_CRATE_HEALTH);
            Assert.False(_manager.LaunchedOrWaiting);
            Assert.Contains("There is no drop zones of type E_DROP_ZONE_TYPE_CRATES", Log.ToString());

            _manager.LaunchAirSupport(EDropType.E_DROP_TYPE_BOMBS_EXPLOSIVE);
            // 1 s in, the planes are still out, so the napalm call is refused and logged.
            Wait(1f);
            _manager.LaunchAirSupport(EDropType.E_DROP_TYPE_BOMBS_NAPALM);
            Assert.Contains("The previous air strike is not finished yet", Log.ToString());
            Wait(8f);
            Assert.Equal(90, Lost(inZone)); // the strike in flight drops the bombs it was called for
        }

        [Fact]
        public void AWideDropZoneIsCutIntoZonesOfTheSameSurface()
        {
            Mission();
            // A 40 by 10 crate zone centred at x = -60 spans x from -80 to -40; cut in three, each
            // piece is 13.33 wide, so the first centre is -80 + 6.67 = -73.33.
            Zone(new Vector3(-60f, 0f, 0f), new Vector2(40f, 10f), EZone.E_DROP_ZONE_TYPE_CRATES);
            PlayerLoop.Frame();

            AirSupportDropZone[] zones = System.Array.FindAll((AirSupportDropZone[])Object.FindObjectsOfType(typeof(AirSupportDropZone)), z => z.dropZoneType == EZone.E_DROP_ZONE_TYPE_CRATES);
            Assert.Equal(3, zones.Length);
            Assert.Equal(400f, zones[0].surface + zones[1].surface + zones[2].surface, 2);
            Assert.Contains(zones, z => Mathf.Abs(z.transform.position.x + 73.33f) < 0.01f);
        }

        /// <summary>
        /// Builds one air-support card under panel, named after item; its Button's UIButtonMessage
        /// forwards a click to ActionButtonClick on the card, and Label_ActionText under the button
        /// shows the card's action.
        /// </summary>
        private static GameObject Card(GameObject panel, string item, EDropType type)
        {
            GameObject card = Prefab(item, typeof(AirSupportItem));
            card.transform.parent = panel.transform;
            card.GetComponent<AirSupportItem>().airSupportName = item;
            card.GetComponent<AirSupportItem>().airSupportType = type;
            Prefab("Price", typeof(SerializedPriceEntry)).transform.parent = card.transform;
            Prefab("Locked", typeof(WeaponItemLocked)).transform.parent = card.transform;
            Prefab("Sprite_Crate", typeof(UISprite)).transform.parent = card.transform;
            GameObject button = Prefab("Button", typeof(UIButton), typeof(UIButtonMessage));
            button.transform.parent = card.transform;
            button.GetComponent<UIButtonMessage>().target = card;
            button.GetComponent<UIButtonMessage>().functionName = "ActionButtonClick";
            Prefab("Label_ActionText", typeof(UILabel)).transform.parent = button.transform;
            return card;
        }

        private static GameObject Panel()
        {
            Add<NavigationManager>("NavigationManager");
            GameObject panel = Prefab("AirSupportPanel", typeof(UIPanel), typeof(AirSupportScreenEvents));
            Card(panel, StaticGameData.airSupportAreaBombing, EDropType.E_DROP_TYPE_BOMBS_EXPLOSIVE);
            Card(panel, StaticGameData.airSupportSupplies, EDropType.E_DROP_TYPE_CRATE_NORMAL);
            // The panel is cloned once its cards are in place, and the clone gets onSwitchMiddle,
            // after which the cards already show their action text.
            panel = (GameObject)Object.Instantiate(panel);
            panel.SendMessage("onSwitchMiddle");
            return panel;
        }

        private static string Action(GameObject panel, string item)
        {
            // Cards are found by the item name they were created with, so the path only works for
            // cards made by Card.
            return panel.transform.Find(item + "/Button/Label_ActionText").GetComponent<UILabel>().text;
        }

        private static void Click(GameObject panel, string item)
        {
            // NGUI delivers a click as OnClick; the button's UIButtonMessage then calls
            // ActionButtonClick on the card.
            panel.transform.Find(item + "/Button").SendMessage("OnClick");
        }

        [Fact]
        public void InAMissionAnOwnedSupportIsCalledAndAnotherIsBoughtButKeptWhileTheFirstFlies()
        {
            Mission();
            ShopItem bombing = Shop.Instance.GetShopItem(StaticGameData.airSupportAreaBombing);
            ShopItem supplies = Shop.Instance.GetShopItem(StaticGameData.airSupportSupplies);
            ShopItem money = Shop.Instance.GetShopItem(Shop.Instance.MoneyName);
            bombing.Give(1, false);
            // Bombing is owned once and money is 1000, so bombing reads Call, while supplies,
            // which is not owned, reads Buy and call.
            money.Give(1000, false);
            GameObject panel = Panel();
            Assert.Equal("Call", Action(panel, StaticGameData.airSupportAreaBombing));
            Assert.Equal("Buy and call", Action(panel, StaticGameData.airSupportSupplies));
            Assert.True(panel.GetComponent<AirSupportScreenEvents>().backButton.gameObject.activeSelf);

            // Calling spends the owned bombing, launches the strike and hides the panel.
            Click(panel, StaticGameData.airSupportAreaBombing);
            Assert.Equal(0, bombing.OwnedCount);
            Assert.True(_manager.LaunchedOrWaiting);
            Assert.False(panel.activeSelf);

            // The panel is shown again while the bombing is still in flight.
            NavigationManager.SetActiveState(panel.transform, true);
            Click(panel, StaticGameData.airSupportSupplies);
            // Money goes from 1000 to 850, so supplies cost 150; the purchase is kept, not called,
            // because a strike is already out, and the card now reads Call.
            Assert.Equal(850, money.OwnedCount);
            Assert.Equal(1, supplies.OwnedCount);
            Assert.Equal("Call", Action(panel, StaticGameData.airSupportSupplies));
        }

        [Fact]
        public void ACallWhileAStrikeFliesLaunchesNothingAndEarnsNoBombingAchievement()
        {
            Mission();
            ShopItem bombing = Shop.Instance.GetShopItem(StaticGameData.airSupportAreaBombing);
            bombing.Give(1, false);
            GameObject panel = Panel();
            // A strike is put in flight directly, without using a card.
            _manager.LaunchAirSupport(EDropType.E_DROP_TYPE_BOMBS_NAPALM);

            Click(panel, StaticGameData.airSupportAreaBombing);

            // The owned bombing is not spent, and E_ACHIEVEMENT_02 stays locked.
            Assert.Equal(1, bombing.OwnedCount);
            Assert.False(AchievementsLeaderboards.instance.IsAchievementUnlock(E_ACHIEVEMENTS.E_ACHIEVEMENT_02));
        }

        [Fact]
        public void OutOfAMissionTheCardsOnlyBuy()
        {
            // Booted without Mission, so no AirSupportManager exists: the cards only read Buy and
            // the back button is hidden.
            Host.Boot.Start();
            ShopItem bombing = Shop.Instance.GetShopItem(StaticGameData.airSupportAreaBombing);
            Shop.Instance.GetShopItem(Shop.Instance.MoneyName).Give(400, false);
            GameObject panel = Panel();
            Assert.Equal("Buy", Action(panel, StaticGameData.airSupportAreaBombing));
            Assert.False(panel.GetComponent<AirSupportScreenEvents>().backButton.gameObject.activeSelf);

            // With 400, the first click buys bombing for 350 and leaves 50; the second click
            // cannot pay and changes nothing, and the panel stays open.
            Click(panel, StaticGameData.airSupportAreaBombing);
            Click(panel, StaticGameData.airSupportAreaBombing);

            Assert.Equal(1, bombing.OwnedCount);
            Assert.Equal(50, Shop.Instance.GetShopItem(Shop.Instance.MoneyName).OwnedCount);
            Assert.True(panel.activeSelf);
        }
    }
}

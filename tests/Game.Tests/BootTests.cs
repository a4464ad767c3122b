using UnityEngine;
using Valbezo;
using Valbezo.Game;
using Xunit;

namespace Game.Tests
{
    public class BootTests : GameTest
    {
        [Fact]
        public void TheGameObjectIsMadeOnceAndSurvivesALevelLoad()
        {
            Host.Boot.Start();
            // A second initializer, as a reloaded scene would add, must not make a second
            // ValbezoGame; it only logs that one already exists.
            new GameObject("SceneLoadedAgain").AddComponent<ValbezoGameInitializer>();
            Assert.Single(Object.FindObjectsOfType(typeof(ValbezoGame)));
            Assert.Contains("ValbezoGame has already been instanciated", Log.ToString());

            Application.LoadLevel("MainMenu");
            PlayerLoop.Frame();
            Assert.True(ValbezoGame.IsInitialized);
            Assert.NotNull(GameObject.Find("ShopManager"));
        }

        [Fact]
        public void TheSaveIsRestoredAndTheShopBuiltOnIt()
        {
            // Stored and synchronized as owned, then set back to 0 without a sync: the shop must
            // be built on the synchronized save, not the later value.
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_CRYPTED, "PowerMortar", 1);
            UserSettings.Instance.Synchronize();
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_CRYPTED, "PowerMortar", 0);

            Host.Boot.Start();

            Assert.Equal("Dollars", Shop.Instance.MoneyName);
            Assert.True(Shop.Instance.GetShopItem("PowerMortar").IsOwned);
        }

        [Fact]
        public void TheQualitySavedIsTheGraphicsTierInUseAtBoot()
        {
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_SETTINGS, "QualitySettings", "Low");
            UserSettings.Instance.Synchronize();
            Host.Boot.Start();
            Assert.Equal(ConfigList.Low, PlatformBridge.Instance.GraphConfigUsed);
        }

        [Fact]
        public void AGraphicsTierTheGameDoesNotKnowKeepsTheFullGraphics()
        {
            // "6" is no tier the game knows, so the full graphics must stay on.
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_SETTINGS, "QualitySettings", "6");
            UserSettings.Instance.Synchronize();
            Host.Boot.Start();
            Assert.True(GraphConfigManagementBFF.CocotteActivated);
        }

        [Fact]
        public void TheDebugCoinsOnStartAreGivenOnceOnly()
        {
            BuildConfigVariables.Instance.SetOverrideVariable("com.valbezo.game.debug.moneyOnStart", "300");
            Host.Boot.Start();
            Application.Quit();
            Assert.Equal(300, Shop.Instance.GetShopItem("Dollars").OwnedCount);

            // After a quit and a fresh boot the count must still be 300, not 600: the debug coins
            // are given once only.
            PlayerLoop.Reset();
            Host.Boot.Start();
            Assert.Equal(300, Shop.Instance.GetShopItem("Dollars").OwnedCount);
        }

        [Fact]
        public void WithoutTheDebugVariableNoCoinsAreGiven()
        {
            Host.Boot.Start();
            Assert.Equal(0, Shop.Instance.GetShopItem("Dollars").OwnedCount);
        }
    }
}

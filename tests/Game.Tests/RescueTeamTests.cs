using System;
using UnityEngine;
using Valbezo;
using Xunit;
using static Game.Tests.MenuScene;

namespace Game.Tests
{
    // The rescue team offered when the bunker falls (RescueTeamSerializedPriceItem on the HUD's rescue button):
    // bought with coins it revives the bunker and the fight goes on; when its time is over the offer goes.
    public class RescueTeamTests : GameTest, IDisposable
    {
        // Whatever a test checks, the game must not have thrown on the way, once the mission has started.
        private int _logFrom;

        /// <summary>
        /// Only the log written since the mission was ready is checked.
        /// </summary>
        void IDisposable.Dispose()
        {
            string log = Log.ToString().Substring(_logFrom);
            Dispose();
            Assert.DoesNotContain("Exception", log);
        }

        private GameObject _button;

        public RescueTeamTests()
        {
            Host.Boot.Start();
            Navigation();
        }

        private static HUDInGameBFFControl Hud() => HUDInGameBFFControl.Instance;

        private static int Coins() => Shop.Instance.GetShopItem("Dollars").OwnedCount;

        private static GameObject Banner() => Get<UIPanel>(Hud(), "_bannerTop").gameObject;

        /// <summary>
        /// The fill of the Time sprite is the share of the offer's time still left.
        /// </summary>
        private float TimeLeft() => _button.GetComponentInChildren<UIFilledSprite>().fillAmount;

        // A survival on Map_03a with its sounds and the rescue team's fog, and the HUD's rescue button as its prefab holds it:
        // the time left, and the rescue team's price entry whose buy button asks for it. Then the bunker falls.
        private void LoseTheBunker()
        {
            Shop.Instance.GetShopItem(StaticGameData.airSupportSupplies).Give(1, false); // no air support gift popup
            MissionScene.Open("Map_03a", WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, 0, true);
            // The rescue team and its fog effect.
            Make("RescueTeam", true, typeof(RescueTeam), typeof(SimpleFx));
            Hud().resultScreenPanel = ResultScreenTests.Prefab();
            // Inactive until the bunker falls and the offer is shown.
            _button = Make("RescueButton", false, typeof(RescueTeamSerializedPriceItem));
            Set(_button.GetComponent<RescueTeamSerializedPriceItem>(), "_shopEntryName", "RescueTeam");
            new GameObject("Time", typeof(UIFilledSprite)).transform.parent = _button.transform;
            GameObject buy = new GameObject("Button_Buy", typeof(UIButton), typeof(BoxCollider), typeof(UIButtonMessage));
            buy.transform.parent = _button.transform;
            buy.GetComponent<UIButtonMessage>().target = _button;
            // The buy button sends OnTryToBuyRescueTeam to the rescue button.
            buy.GetComponent<UIButtonMessage>().functionName = "OnTryToBuyRescueTeam";
            GameObject price = new GameObject("Price");
            price.transform.parent = _button.transform;
            new GameObject("Label_NormalPrice", typeof(UILabel)).transform.parent = price.transform;
            _button.transform.parent = Hud().transform;
            Hud().rescueTeamButton = _button;
            AudioClip crash = AudioTests.Clip("Crash");
            AudioTests.Sounds(crash);
            Set(Bunker.Instance, "destructionClip1", crash);
            Set(Bunker.Instance, "destructionClip2", crash);
            MissionScene.WaitUntilReady();
            // Log written during setup is left out of the check in Dispose.
            _logFrom = Log.ToString().Length;

            Bunker.Instance.Kill(new DamageProperties());
            // Two frames for the offer to come up.
            PlayerLoop.Run(2);
        }

        private void Buy() => _button.transform.Find("Button_Buy").SendMessage("OnClick");

        [Fact]
        public void WhenTheBunkerFallsTheRescueTeamIsOfferedAndOnceBoughtWithCoinsTheFightGoesOn()
        {
            Shop.Instance.GetShopItem("Dollars").Give(300, false);
            LoseTheBunker();
            Assert.True(_button.activeSelf && Banner().activeSelf);
            // The price is 250, so 300 coins leave 50.
            Assert.Equal("250", _button.GetComponentInChildren<UILabel>().text);
            PlayerLoop.Run(30);
            // About half the time is left after 30 frames, so the offer lasts about 60 frames.
            Assert.InRange(TimeLeft(), 0.4f, 0.6f);
            Hud().PauseButtonClick();
            Assert.False(InGameScene.Paused); // no pause while the rescue is offered

            Buy();
            Assert.Equal(50, Coins());
            Assert.Equal(0, Shop.Instance.GetShopItem("RescueTeam").OwnedCount); // bought and used
            Assert.False(_button.activeSelf || Banner().activeSelf);
            // The bunker is back up at 300 hit points.
            Assert.Equal(300, Bunker.Instance.hitPointProperties.hitPoint);
            Assert.False(WaveManager.Instance.MissionIsFinished);
            // 90 frames on, well past the offer's time, there is still no result screen.
            PlayerLoop.Run(90);
            Assert.False(Get<UIPanel>(Hud(), "_resultScreenPanel").gameObject.activeSelf);
        }

        [Fact]
        public void WithTooFewCoinsTheCoinsPopupHoldsTheRescueTimeThenTheOfferEndsAndTheDefeatIsShown()
        {
            Shop.Instance.GetShopItem("Dollars").Give(100, false);
            Set(Make<CoinsPopupManager>("CoinsPopupManager", true), "_coinsPopup", Prefab<PopupDollar>("PopupDollar"));
            LoseTheBunker();

            Buy();
            Buy(); // the popup is up: nothing more
            Assert.Single(Anchor().GetComponentsInChildren<PopupDollar>());
            Assert.Equal(100, Coins());
            // The game is paused while the coins popup is up, so the rescue time does not run.
            Assert.True(InGameScene.Paused);
            PlayerLoop.Run(90);
            // 90 frames, more than the whole offer, have passed, yet the offer is still shown.
            Assert.True(_button.activeSelf);
            Anchor().GetComponentInChildren<PopupDollar>().SendMessage("OnExit");
            PlayerLoop.Frame();
            Assert.Null(Anchor().GetComponentInChildren<PopupDollar>());

            // Once the popup is closed, the time left runs out, the offer goes and the defeat is
            // shown, with no coins taken.
            PlayerLoop.Run(60);
            Assert.False(_button.activeSelf);
            Assert.True(Get<UIPanel>(Hud(), "_resultScreenPanel").gameObject.activeSelf);
            Assert.False(WaveManager.Instance.WaitingForRescueTeam);
            Assert.Equal(100, Coins());
        }
    }
}

using System;
using UnityEngine;
using Valbezo;
using Valbezo.Game;
using Xunit;
using static Game.Tests.MenuScene;

namespace Game.Tests
{
    // The Facebook parts of the menus: the Facebook menu (connect, like the studio's pages for a coin bonus once)
    // and the button sharing a promotion. Facebook is not on this player: there is never a session, a login
    // fails and no page is ever liked, so no coins come.
    public class FacebookTests : GameTest, IDisposable
    {
        // Whatever a test checks, the game must not have thrown on the way.
        void IDisposable.Dispose()
        {
            // The log is read before the base Dispose puts the console back. The assert comes
            // after it, so a thrown exception still leaves no redirected console or save folder
            // behind.
            string log = Log.ToString();
            Dispose();
            Assert.DoesNotContain("Exception", log);
        }

        private readonly NavigationManager _navigation;

        public FacebookTests()
        {
            Host.Boot.Start();
            _navigation = Navigation();
        }

        // The Facebook screen under the UI root, its connect button's label found below the button.
        private UIPanel FacebookScreen(out UILabel connect)
        {
            UIPanel panel = Screen("Facebook", false, typeof(FacebookMenu));
            panel.transform.parent = _navigation.transform;
            connect = new GameObject("Label", typeof(UILabel)).GetComponent<UILabel>();
            // The menu finds the connect label below this button, so the test places its own label
            // there to read the key the menu sets.
            connect.transform.parent = Get<UIButton>(panel.GetComponent<FacebookMenu>(), "_connectButton").transform;
            return panel;
        }

        [Fact]
        public void TheFacebookMenuOffersTheLikeBonusButConnectingFailsAndNoCoinsCome()
        {
            UILabel connect;
            UIPanel panel = FacebookScreen(out connect);
            FacebookMenu menu = panel.GetComponent<FacebookMenu>();

            // One frame lets the switch finish and the menu fill its labels.
            _navigation.LaunchSwitch(null, panel, ETransitionType.None);
            PlayerLoop.Frame();
            // The bottom banner stays hidden while the Facebook screen is up.
            Assert.False(Get<UIPanel>(_navigation, "_botBanner").gameObject.activeSelf);
            Assert.Equal("FacebookMenu_Connect", connect.KeyLoc);
            // Each page offers 500 coins with the coin icon, and none shows as liked.
            foreach (string page in new[] { "HOG", "GARTARO", "Valbezo" })
            {
                Assert.Equal("500", Get<UILabel>(menu, "_" + page + "LikeAmount").text);
                Assert.True(Get<UISprite>(menu, "_" + page + "LikeAmountCoins").enabled);
                Assert.False(Get<UISprite>(menu, "_" + page + "Like").enabled); // not liked
            }

            // There is no Facebook on this player, so the login only logs its failure.
            panel.SendMessage("OnConnectClick");
            Assert.Contains("[Facebook] Login failed", Log.ToString());
            // Liking a page only opens it in the browser; whether it was liked is asked later.
            panel.SendMessage("OnHOGLikeClick");
            Assert.Contains("[Application] OpenURL https://www.facebook.com/100000000000001", Log.ToString());
            panel.SendMessage("OnApplicationPause", false); // back from the browser: the likes are asked again
            // Splitting on the marker gives one more piece than it occurs: two requests leave
            // three pieces, hence the minus one.
            Assert.Equal(2, Log.ToString().Split("[Facebook] RequestLikes(").Length - 1); // on opening, then on coming back
            // With no like seen, no coins are given and no "Given" mark is stored for the page, so
            // the bonus is still to come.
            Assert.Equal(0, Shop.Instance.GetShopItem("Dollars").OwnedCount);
            int given;
            Assert.False(UserSettings.Instance.GetStoredValue(EEnvDict.ENV_GLOBAL, "100000000000001Given", out given));
            Assert.Equal("FacebookMenu_Connect", connect.KeyLoc);
        }

        [Fact]
        public void TheFacebookMenuOpensAgainAfterAnotherScreenAndHidesTheBanner()
        {
            UILabel connect;
            UIPanel panel = FacebookScreen(out connect);
            UIPanel options = Screen("Options", false, typeof(OptionsScreenEvents));
            options.transform.parent = _navigation.transform;
            // Facebook, Options, then Facebook again: the banner is shown only on Options and is
            // hidden again on the way back.
            foreach (UIPanel screen in new[] { panel, options, panel })
            {
                _navigation.LaunchSwitch(null, screen, ETransitionType.None);
                PlayerLoop.Frame();
                Assert.Equal(screen == options, Get<UIPanel>(_navigation, "_botBanner").gameObject.activeSelf);
            }
            Assert.Equal("FacebookMenu_Connect", connect.KeyLoc);
        }

        [Fact]
        public void ThePromotionPopupHidesItsShareButtonWithoutASession()
        {
            NotificationsManager.AskForPopup(ResultScreenTests.PromotionPopup("RankName_Level2"), Anchor(), new object[] { "Promoted", "CongratsPRomotion" });
            SimpleTextPopup popup = Anchor().GetComponentInChildren<SimpleTextPopup>();
            Assert.Equal("Promoted", popup.titleLabel.KeyLoc);
            // With no session, the share button is hidden rather than failing on click.
            Assert.False(popup.transform.Find("Button_Share").gameObject.activeSelf);
        }
    }
}

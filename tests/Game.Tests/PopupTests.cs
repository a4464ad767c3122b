/*
 * Drives the popup queue through NotificationsManager.AskForPopup and CoinsPopupManager, and
 * checks what ends up under the UI anchor. The constructor boots the host and navigation for every
 * fact. CoinsPopups wires fresh prefabs into a CoinsPopupManager, and Shown finds what is on
 * screen. Popups are answered with the messages their buttons would send (OnClickOK, OnExit), and
 * PlayerLoop.Frame or Run advances frames so a close, and whatever comes next, can take effect.
 * The facts cover queue order, a coins popup pushing the shown one aside, shop results floating
 * one by one, the medal popup, and the coins popup with and without in-apps.
 */
using UnityEngine;
using Valbezo;
using Xunit;
using static Game.Tests.MenuScene;

namespace Game.Tests
{
    // The popup queue (NotificationsManager) and the popups themselves, opened as the game opens them: a
    // prefab asked for under the UI's centre anchor.
    public class PopupTests : GameTest
    {
        /// <summary>
        /// xUnit makes a new instance for each fact, so every test starts from a freshly booted
        /// host with navigation in place.
        /// </summary>
        public PopupTests()
        {
            Host.Boot.Start();
            Navigation();
        }

        /// <summary>
        /// Returns the first T at any depth under the anchor, or null. It sees only active objects,
        /// because GetComponentInChildren without true skips inactive ones.
        /// </summary>
        private static T Shown<T>() where T : Component => Anchor().GetComponentInChildren<T>();

        private static CoinsPopupManager CoinsPopups()
        {
            // Both private prefabs are needed. DisplayCoinsPopup shows _coinsPopup, and
            // DisplayShopResultPopup shows _floatingTextPrefab.
            CoinsPopupManager manager = Make<CoinsPopupManager>("CoinsPopupManager", true);
            Set(manager, "_coinsPopup", Prefab<PopupDollar>("PopupDollar"));
            Set(manager, "_floatingTextPrefab", Prefab<SkippableFloatingText>("FloatingText"));
            return manager;
        }

        [Fact]
        public void PopupsWaitTheirTurnAndAPriorityOneGoesOverTheShownOne()
        {
            CoinsPopups();
            SimpleTextPopup prefab = Prefab<SimpleTextPopup>("PopupText");
            int finished = 0;
            // Counts how many times the whole queue reports it has finished. The test expects
            // exactly one, after the last popup closes.
            NotificationsManager.AllPopupAreFinished += () => finished++;

            // The first request is shown at once and returns true. The second arrives while a
            // popup is up, so it is queued and returns false, and only one SimpleTextPopup exists.
            Assert.True(NotificationsManager.AskForPopup(prefab, Anchor(), new object[] { "HardRequirementsPopup_Title", "HardRequirementsPopup_Desc" }));
            Assert.False(NotificationsManager.AskForPopup(prefab, Anchor(), new object[] { "EndlessRequirementsPopup_Title", "EndlessRequirementsPopup_Desc" }));
            SimpleTextPopup first = Shown<SimpleTextPopup>();
            Assert.Equal("HardRequirementsPopup_Title", first.titleLabel.KeyLoc);
            Assert.Single(Anchor().GetComponentsInChildren<SimpleTextPopup>());

            // Not enough coins: the coins popup goes over the shown one, which waits off screen.
            CoinsPopupManager.DisplayCoinsPopup();
            // The shown popup is not closed but moved past x = -1000. Once the coins popup exits
            // and a frame passes, it is back at (0, 0, -20).
            Assert.True(first.transform.localPosition.x < -1000f);
            Shown<PopupDollar>().SendMessage("OnExit");
            PlayerLoop.Frame();
            Assert.Equal(new Vector3(0f, 0f, -20f), first.transform.localPosition);

            // Closing the first popup lets the queued one in on the next frame. Closing that one
            // empties the queue, which clears DisplayingPopup and raises AllPopupAreFinished once.
            first.SendMessage("OnClickOK");
            PlayerLoop.Frame();
            Assert.Equal("EndlessRequirementsPopup_Title", Shown<SimpleTextPopup>().titleLabel.KeyLoc);
            Shown<SimpleTextPopup>().SendMessage("OnClickOK");
            PlayerLoop.Frame();
            Assert.Null(Shown<AbstractValbezoPopup>());
            Assert.False(NotificationsManager.DisplayingPopup);
            Assert.Equal(1, finished);
        }

        [Fact]
        public void APriorityPopupAskedAgainAfterTheFirstHasClosedHidesTheShownOneAgain()
        {
            CoinsPopups();
            NotificationsManager.AskForPopup(Prefab<SimpleTextPopup>("PopupText"), Anchor(), new object[] { "HardRequirementsPopup_Title", "HardRequirementsPopup_Desc" });
            SimpleTextPopup shown = Shown<SimpleTextPopup>();
            CoinsPopupManager.DisplayCoinsPopup();
            Shown<PopupDollar>().SendMessage("OnExit");
            PlayerLoop.Frame();

            // A second coins popup, asked for after the first has gone, still pushes the text
            // popup off screen and takes the (0, 0, -20) place itself.
            CoinsPopupManager.DisplayCoinsPopup();
            Assert.True(shown.transform.localPosition.x < -1000f);
            Assert.Equal(new Vector3(0f, 0f, -20f), Shown<PopupDollar>().transform.localPosition);
        }

        [Fact]
        public void ShopResultTextsFloatInOneAfterTheOther()
        {
            CoinsPopups();
            // CANCEL is asked for before SUCCESS. The second text waits, so only one floating text
            // exists at first, and it carries the cancel string.
            CoinsPopupManager.DisplayShopResultPopup(PrivateShopInternalFacade.EPurchaseResult.CANCEL);
            CoinsPopupManager.DisplayShopResultPopup(PrivateShopInternalFacade.EPurchaseResult.SUCCESS);
            UILabel text = Get<UILabel>(Shown<SkippableFloatingText>(), "_text");
            Assert.Equal(LocManager.GetLocalisation("Menu_InAppPopup_Cancel"), text.text);
            Assert.Single(Anchor().GetComponentsInChildren<SkippableFloatingText>());

            PlayerLoop.Run(60); // in, 2 s on screen, fading
            Assert.True(NotificationsManager.DisplayingFloatingText);
            // After 100 frames in all, the cancel text has given way to the success one. After 100
            // frames more, no floating text is left and the flag is cleared.
            PlayerLoop.Run(40);
            text = Get<UILabel>(Shown<SkippableFloatingText>(), "_text");
            Assert.Equal(LocManager.GetLocalisation("Menu_InAppPopup_Success"), text.text);
            PlayerLoop.Run(100);
            Assert.Null(Shown<SkippableFloatingText>());
            Assert.False(NotificationsManager.DisplayingFloatingText);
        }

        [Fact]
        public void AMedalPopupShowsTheMedalAndItsGoalThenLetsOkThroughAfterASecond()
        {
            // The object named Results is what the popup's arguments point at, and Heard records
            // the messages it receives.
            Receiver results = Make<Receiver>("Results", true);
            PopupMedal prefab = Prefab<PopupMedal>("PopupMedal");
            // After the two text keys come the medal, a True flag, the goal 40 that must appear in
            // the description, and the name of the object and method to call on OK.
            NotificationsManager.AskForPopup(prefab, Anchor(), new object[] { "MedalEnemies_Title", "MedalEnemies_Description",
                "E_MEDAL_SERVICE_CROSS", "True", "40", "Results", "OnMedalPopupOkClick" });
            PopupMedal popup = Shown<PopupMedal>();

            Assert.Contains("40", Get<UILabel>(popup, "descLabel").text);
            Assert.True(Get<UISprite>(popup, "_serviceCross").gameObject.activeSelf);
            Assert.False(Get<UISprite>(popup, "_serviceCrossBackground").gameObject.activeSelf);
            Assert.False(Get<UISprite>(popup, "_serviceStar").gameObject.activeSelf);
            // The OK button starts hidden and is visible after 32 frames. Sending OnClickOK then
            // calls OnMedalPopupOkClick on Results, and nothing else is heard.
            Assert.False(Get<GameObject>(popup, "_buttonOkGameObject").activeSelf);
            PlayerLoop.Run(32);
            Assert.True(Get<GameObject>(popup, "_buttonOkGameObject").activeSelf);

            popup.SendMessage("OnClickOK");
            Assert.Equal(new[] { "OnMedalPopupOkClick" }, results.Heard);
        }

        [Fact]
        public void TheCoinsPopupOffersTheCoinPacksExceptInThePremiumEdition()
        {
            CoinsPopups();
            PopupDollar prefab = Prefab<PopupDollar>("PopupDollar");
            // The pack is parented into the prefab's in-app group before the popup is asked for,
            // so the shown copy contains it. CoinsPack2 is the pack whose amounts must read 3000
            // and +500.
            DollarPurchaseItem pack = PlayerLoop.Create("Pack2", true, typeof(DollarPurchaseItem)).GetComponent<DollarPurchaseItem>();
            pack.transform.parent = Get<GameObject>(prefab, "_inAppGameObject").transform;
            Set(pack, "inAppName", "CoinsPack2");

            NotificationsManager.AskForPopup(prefab, Anchor());
            DollarPurchaseItem shown = Shown<DollarPurchaseItem>();
            Assert.Equal("3000", Get<UILabel>(shown, "_amountLabel").text);
            Assert.Equal("+500", Get<UILabel>(shown, "_freeAmountLabel").text);
            Assert.False(Get<GameObject>(Shown<PopupDollar>(), "_noInAppGameObject").activeSelf);
            Shown<PopupDollar>().SendMessage("OnExit");
            PlayerLoop.Frame();

            // With the application type overridden to premium, the same prefab opens with its
            // in-app group hidden and its no-in-app group shown.
            BuildConfigVariables.Instance.SetOverrideVariable("valbezo.application.type", "premium");
            NotificationsManager.AskForPopup(prefab, Anchor());
            Assert.False(Get<GameObject>(Shown<PopupDollar>(), "_inAppGameObject").activeSelf);
            Assert.True(Get<GameObject>(Shown<PopupDollar>(), "_noInAppGameObject").activeSelf);
        }
    }
}

/*
 * Checks the navigation manager's switching: slide transitions, buttons and the back history, the
 * back key with its exit popup, and the splash. Each test gets the navigation from MenuScene,
 * builds screens with SwitchRecorder to see which switch steps each panel heard, and steps frames
 * with PlayerLoop.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuScene;

namespace Game.Tests
{
    public class NavigationTests : GameTest
    {
        private readonly NavigationManager _navigation;

        public NavigationTests()
        {
            _navigation = Navigation();
        }

        /// <summary>
        /// A button with a null destination goes back in the history. _isExitButton marks the
        /// button the back key acts on.
        /// </summary>
        private UINavigation Button(UIPanel screen, UIPanel destination, bool exit)
        {
            UINavigation button = Make<UINavigation>("Button", true);
            button.transform.parent = screen.transform;
            Set(button, "_destination", destination);
            Set(button, "_transitionType", ETransitionType.None);
            button._isExitButton = exit;
            return button;
        }

        [Fact]
        public void ASlideBringsTheNewScreenInTellsItEachStepAndHoldsTapsMeanwhile()
        {
            UIPanel map = Screen("Map", true, typeof(SwitchRecorder));
            UIPanel title = Screen("Title", false, typeof(SwitchRecorder), typeof(StartMenuScreen));

            // During the FromRight slide, taps are blocked and both screens stay active. After 8
            // frames the title is partway in (x between 1 and 700). After 18 frames it sits at
            // zero, the map is off and taps are back.
            _navigation.LaunchSwitch(map, title, ETransitionType.FromRight);
            Assert.True(UICamera.DisableAllInputs);
            Assert.True(title.gameObject.activeSelf);
            PlayerLoop.Run(8);
            Assert.InRange(title.transform.localPosition.x, 1f, 700f);
            Assert.True(map.gameObject.activeSelf);

            PlayerLoop.Run(10);
            Assert.False(map.gameObject.activeSelf);
            Assert.Equal(Vector3.zero, title.transform.localPosition);
            Assert.False(UICamera.DisableAllInputs);
            Assert.Same(title, NavigationManager.CurrentScreen);
            // The screen leaving hears only StartExit; the one coming in hears Middle, then
            // Finished.
            Assert.Equal(new[] { "StartExit" }, map.GetComponent<SwitchRecorder>().Heard);
            Assert.Equal(new[] { "Middle", "Finished" }, title.GetComponent<SwitchRecorder>().Heard);
            // The title screen, once in, wants the top banner and not the bottom one.
            Assert.True(Get<UIPanel>(_navigation, "_topBanner").gameObject.activeSelf);
            Assert.False(Get<UIPanel>(_navigation, "_botBanner").gameObject.activeSelf);
        }

        [Fact]
        public void AButtonLeadsOnItsBackTwinOrTheBackKeyReturnsButNotPastTheFirstScreen()
        {
            UIPanel title = Screen("Title", true);
            UIPanel stats = Screen("Stats", false);
            _navigation.LaunchSwitch(null, title, ETransitionType.None);
            Button(title, stats, false).SendMessage("OnClick");
            Assert.True(stats.gameObject.activeSelf);
            Assert.False(title.gameObject.activeSelf);
            Button(stats, null, true);

            // Because stats has an exit button, the back key returns to the title.
            PlayerLoop.KeyDown(KeyCode.Escape);
            PlayerLoop.Frame();
            Assert.True(title.gameObject.activeSelf);
            Assert.False(stats.gameObject.activeSelf);

            // Going back from the first screen logs an error and stays on the title.
            Button(title, null, false).SendMessage("OnClick");
            Assert.Contains("ERROR trying to go back without historic", Log.ToString());
            Assert.True(title.gameObject.activeSelf);
        }

        [Fact]
        public void WithoutAnExitButtonTheBackKeyAsksToQuitNoKeepsTheGameYesQuits()
        {
            // With no exit button on screen, the back key opens the exit popup under the anchor
            // and marks a popup as displayed.
            _navigation.popupConfirm = Prefab<PopupConfirmExitGame>("PopupConfirmExit");
            PlayerLoop.KeyDown(KeyCode.Escape);
            PlayerLoop.Frame();
            PopupConfirmExitGame popup = Anchor().GetComponentInChildren<PopupConfirmExitGame>();
            Assert.Equal("ExitGameConfirmPopup_Title", popup.titleLabel.KeyLoc);
            Assert.True(NotificationsManager.DisplayingPopup);

            // The back key again answers No: the popup goes and the game stays.
            PlayerLoop.KeyDown(KeyCode.Escape);
            PlayerLoop.Frame();
            // The == comparison uses Unity's overloaded equality, which is true once the popup's
            // object has been destroyed.
            Assert.True(popup == null);
            Assert.False(NotificationsManager.DisplayingPopup);
            Assert.False(PlayerLoop.QuitRequested);

            // A third press opens the popup again, and Yes asks the player to quit.
            PlayerLoop.KeyDown(KeyCode.Escape);
            PlayerLoop.Frame();
            Anchor().GetComponentInChildren<PopupConfirmExitGame>().SendMessage("OnClickYes");
            Assert.True(PlayerLoop.QuitRequested);
        }

        [Fact]
        public void TheSplashShowsOncePerSessionThenTheMenuGoesStraightToItsPanel()
        {
            SplashScreenEvents splash = Make<SplashScreenEvents>("Splash", true);
            Assert.True(splash.gameObject.activeSelf);

            // Back from a mission, the main menu scene is loaded again with its splash.
            UIPanel map = Screen("Map", false, typeof(SwitchRecorder));
            GameObject again = Make("Splash", false, typeof(SplashScreenEvents));
            again.GetComponent<SplashScreenEvents>()._GoDirectlyToThatPanel = map;
            // A second splash deactivates itself on enable and switches straight to
            // _GoDirectlyToThatPanel, so the map hears only Finished.
            again.SetActive(true);

            Assert.False(again.activeSelf);
            Assert.True(map.gameObject.activeSelf);
            Assert.Equal(new[] { "Finished" }, map.GetComponent<SwitchRecorder>().Heard);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuScene;

namespace Game.Tests
{
    // When the menus ask for an interstitial ad (InterstitialManager): on the switches between menus its
    // conditions name, and back from a mission. The ad stand-in shows nothing and says so.
    public class InterstitialTests : GameTest, IDisposable
    {
        // Whatever a test checks, the game must not have thrown on the way.
        void IDisposable.Dispose()
        {
            string log = Log.ToString();
            // The assert comes after Dispose so the teardown runs even when the log check fails.
            Dispose();
            Assert.DoesNotContain("Exception", log);
        }

        private readonly NavigationManager _navigation;

        public InterstitialTests()
        {
            Host.Boot.Start();
            _navigation = Navigation();
        }

        private UIPanel Menu(string name)
        {
            UIPanel screen = Screen(name, false);
            screen.transform.parent = _navigation.transform;
            return screen;
        }

        // The menu scene's InterstitialManager, its conditions set as the scene sets them.
        private static void Interstitials(params InterstitialCondition[] conditions)
        {
            // The object is made inactive so the conditions are in place before the manager wakes
            // on SetActive(true).
            InterstitialManager manager = Make<InterstitialManager>("Interstitials", false);
            Set(manager, "_interstitialAdsConditions", new List<InterstitialCondition>(conditions));
            manager.gameObject.SetActive(true);
        }

        private void Go(UIPanel screen) => _navigation.LaunchSwitch(null, screen, ETransitionType.None);

        private int Shown(string interstitial) => Regex.Matches(Log.ToString(), Regex.Escape("[Ads] ShowInterstitial(" + interstitial + "): no ad network")).Count;

        [Fact]
        public void GoingFromTheMapToTheShopAsksForTheInterstitialNamedForIt()
        {
            UIPanel map = Menu("Map"), shop = Menu("Shop"), briefing = Menu("Briefing");
            Interstitials(new InterstitialCondition { interstitialName = "MapToShop", sourceMenu = map, destinationMenu = shop });
            Go(map);
            // The round trip through the briefing must not match. Only a switch straight from the
            // map to the shop does.
            Go(briefing);
            Go(map);
            Assert.Equal(0, Shown("MapToShop"));

            Go(shop);
            Assert.Equal(1, Shown("MapToShop"));
            // The ad request does not stop the switch: the shop still opens.
            Assert.True(shop.gameObject.activeSelf);
        }

        [Fact]
        public void AConditionOnOneSideMatchesAnyOtherAndACountedOneWaitsForItsSwitchesThenCountsAgain()
        {
            UIPanel map = Menu("Map"), shop = Menu("Shop"), briefing = Menu("Briefing");
            Interstitials(
                new InterstitialCondition { interstitialName = "LeavingShop", sourceMenu = shop },
                new InterstitialCondition { interstitialName = "ToBriefing", destinationMenu = briefing, countMenuBetweenAds = 4, seeingTheMenuResetTheCounter = true });
            Go(map);
            Go(shop);
            Go(briefing); // 3 switches
            Assert.Equal(1, Shown("LeavingShop"));
            // Three switches do not reach the count of 4.
            Assert.Equal(0, Shown("ToBriefing"));

            Go(map);
            Go(briefing); // 5 switches: seen, the count starts again
            Assert.Equal(1, Shown("ToBriefing"));
            Go(map);
            Go(briefing);
            // Seven switches is only two since the last ad.
            Assert.Equal(1, Shown("ToBriefing"));
            Go(map);
            Go(briefing);
            // Nine switches is four since the last ad, so the ad shows again.
            Assert.Equal(2, Shown("ToBriefing"));
        }

        // A mission level (the loading screen kept across levels), played for a while, then back to the menu,
        // whose scene holds the InterstitialManager.
        private static void PlayAMissionThenBack(float seconds)
        {
            LoadingSceneManager.StartLoadingLevel("Map_03a");
            // This frame loads the mission level before the mission's objects are made.
            PlayerLoop.Frame();
            Make<RescueTeam>("RescueTeam", true); // something of the mission's scene
            // The run is 30 frames per second, rounded up. For example, 101 seconds is 3030
            // frames.
            PlayerLoop.Run(Mathf.CeilToInt(seconds * 30f));
            LoadingSceneManager.StartLoadingLevel("MainMenu");
            PlayerLoop.Frame();
            // The manager is made after the menu level loads, as the menu scene would bring it.
            Interstitials();
            PlayerLoop.Frame();
        }

        [Fact]
        public void BackFromAMissionTheInterstitialWaitsUntilFiveMinutesHavePassed()
        {
            Make<LoadingSceneManager>("LoadingScreen", true);
            PlayAMissionThenBack(200f);
            Assert.Equal("MainMenu", Application.loadedLevelName);
            Assert.Contains("[Ads] Show interstitial from back ingame", Log.ToString());
            // After 200 seconds the ad is asked for but not shown yet.
            Assert.Equal(0, Shown(""));

            PlayAMissionThenBack(101f);
            // The two missions together make 301 seconds, just past five minutes.
            Assert.Equal(1, Shown(""));
        }
    }
}

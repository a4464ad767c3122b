using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuScene;

namespace Game.Tests
{
    // The profile screen (ProfileScreen): on this Android player it drops the buttons it lists, moves the
    // statistics button, shows the bottom banner, and opens the game centre's achievements and leaderboards
    // (AchievementsLeaderboards: there is no game centre here, so they are only asked for).
    public class ProfileTests : GameTest, IDisposable
    {
        // Whatever a test checks, the game must not have thrown on the way.
        void IDisposable.Dispose()
        {
            string log = Log.ToString();
            Dispose();
            Assert.DoesNotContain("Exception", log);
        }

        [Fact]
        public void TheProfileDropsTheButtonsNotForAndroidAndItsButtonsAskForTheAchievementsAndEachLeaderboard()
        {
            Host.Boot.Start();
            NavigationManager navigation = Navigation();
            UIPanel profile = Screen("Profile", false, typeof(ProfileScreen));
            // The profile screen sits under the navigation manager.
            profile.transform.parent = navigation.transform;
            ProfileScreen screen = profile.GetComponent<ProfileScreen>();
            GameObject gameCenter = new GameObject("Button_GameCenter");
            gameCenter.transform.parent = profile.transform;
            Set(screen, "_deactivateOnAndroid", new List<GameObject> { gameCenter });
            Set(screen, "_statsPosition", new Vector3(0f, -120f, 0f));
            GameObject bottomBanner = Get<UIPanel>(navigation, "_botBanner").gameObject;
            bottomBanner.SetActive(false); // as the screen before left it

            navigation.LaunchSwitch(null, profile, ETransitionType.None);
            PlayerLoop.Frame();
            // The listed button is destroyed, so Unity's null check holds.
            Assert.True(gameCenter == null);
            Assert.Equal(new Vector3(0f, -120f, 0f), Get<GameObject>(screen, "_statsButton").transform.localPosition);
            Assert.True(bottomBanner.activeSelf);

            // The elite button asks for the hard campaign leaderboard, as the logs below show.
            foreach (string button in new[] { "OnOpenAchievements", "OnOpenLeaderboardCampaign", "OnOpenLeaderboardElite", "OnOpenLeaderboardSurvival" })
            {
                profile.SendMessage(button);
            }
            Assert.Contains("[AchievementsLeaderboards] OpenAchievements: no game centre", Log.ToString());
            Assert.Contains("OpenLeaderboards(E_LEADERBOARD_CAMPAIGN_EASY)", Log.ToString());
            Assert.Contains("OpenLeaderboards(E_LEADERBOARD_CAMPAIGN_HARD)", Log.ToString());
            Assert.Contains("OpenLeaderboards(E_LEADERBOARD_SURVIVAL)", Log.ToString());
        }
    }
}

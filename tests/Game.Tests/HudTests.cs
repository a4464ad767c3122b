/*
 * Exercises the mission HUD over a real mission level opened by MissionScene. Each test first
 * gives shop items or stores settings, then opens the mission. It then kills targets, hits the
 * bunker, presses Escape or answers popups, and reads the HUD's labels and panels and the camera's
 * view rect. The global Paused flag and the score manager's end flag show what the HUD's buttons
 * did.
 */
using UnityEngine;
using Valbezo;
using Valbezo.Game;
using Xunit;
using static Game.Tests.MenuScene;

namespace Game.Tests
{
    // The in-mission HUD (HUDInGameBFFControl with its ScoreHUD and panels) over a mission level.
    public class HudTests : GameTest
    {
        private readonly NavigationManager _navigation;

        public HudTests()
        {
            Host.Boot.Start();
            _navigation = Navigation();
        }

        private static HUDInGameBFFControl Hud() => HUDInGameBFFControl.Instance;

        private static T Panel<T>(string field) where T : Component => Get<UIPanel>(Hud(), field).GetComponent<T>();

        [Fact]
        public void TheHudShowsScoreMultiplierTimeAndBunkerLifeAndGivesAFreeAirSupportToPlayersWithout()
        {
            Shop.Instance.GetShopItem("Dollars").Give(10, false);
            ScoreManager score = MissionScene.Open("Map_03a", WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, 0, true);
            // With a single threshold of 2, the second kill in a row is enough to show the
            // multiplier.
            Set(score, "killStreakThresholds", new System.Collections.Generic.List<int> { 2 });
            PlayerLoop.Frame();
            ScoreHUD shown = Hud().scoreHud;
            Assert.False(Get<UIPanel>(Hud(), "_bannerTop").gameObject.activeSelf);
            PopupFreeAirSupportGift gift = Hud().refPanelForBorderIcons.GetComponentInChildren<PopupFreeAirSupportGift>();
            // Owning no air support, the player gets one field repair through the gift popup; the
            // second test owns supplies and gets no popup.
            Assert.Equal(1, Shop.Instance.GetShopItem(StaticGameData.airSupportFieldRepair).OwnedCount);
            PlayerLoop.Run(2);
            // The gift popup holds the game paused, so WaitUntilReady is called only after OK.
            Assert.True(InGameScene.Paused); // until OK
            gift.SendMessage("OnClickOK");
            MissionScene.WaitUntilReady();

            Target.Make(100).Kill(null);
            Target.Make(100).Kill(null);
            // 100 + 100 = 200: the score shown is the plain sum of the two kills.
            Assert.Equal("200", shown.scorePoint.text);
            Assert.True(shown.multiplier2.gameObject.activeSelf && shown.multiplierCombo.gameObject.activeSelf);
            PlayerLoop.Run(30);
            // 30 frames show as one second on the mission timer.
            Assert.Equal("00:01", shown.missionTimer.text);
            Bunker.Instance.Hit(new DamageProperties { DamageMin = 100, DamageMax = 100 });
            // A 100-point hit leaves a fill between 0.8 and 0.95, and the fill is exactly the
            // bunker's hit point ratio.
            Assert.InRange(Hud()._BunkerLifeSprite.fillAmount, 0.8f, 0.95f);
            Assert.Equal(Bunker.Instance.hitPointProperties.HitPointRatio, Hud()._BunkerLifeSprite.fillAmount);
        }

        [Fact]
        public void ABeatenHighScoreLightsTheCupAndTheHudSideChosenLeavesTheViewToTheOtherSide()
        {
            // The key joins map name, difficulty and HighScore; the 200-point kill below beats
            // this stored 150.
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "Map_03aE_MISSION_EASYHighScore", 150);
            // With the controls on the right, the camera's view starts at x 0 and is narrower than
            // the screen.
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_SETTINGS, "ScreenControl", "Right");
            Shop.Instance.GetShopItem(StaticGameData.airSupportSupplies).Give(1, false);
            MissionScene.Open("Map_03a", WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, 0, true);
            MissionScene.WaitUntilReady();
            Assert.Null(Hud().refPanelForBorderIcons.GetComponentInChildren<PopupFreeAirSupportGift>());
            Camera view = CameraController.Instance.GetComponent<Camera>();
            Assert.Equal(0f, view.rect.x);
            Assert.True(view.rect.width < 1f);

            Target.Make(200).Kill(null);
            PlayerLoop.Frame();
            Assert.True(Hud().scoreHud.cup.gameObject.activeSelf);
            Assert.True(Hud().scoreHud.newHighScore.gameObject.activeSelf);
            // After 160 frames the new-high-score notice has gone again.
            PlayerLoop.Run(160);
            Assert.False(Hud().scoreHud.newHighScore.gameObject.activeSelf);
        }

        [Fact]
        public void TheBackKeyPausesUnderTheTopBannerContinueResumesAndSurrenderEndsTheMission()
        {
            Shop.Instance.GetShopItem(StaticGameData.airSupportSupplies).Give(1, false);
            ScoreManager score = MissionScene.Open("Map_03a", WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, 0, true);
            MissionScene.WaitUntilReady();

            PlayerLoop.KeyDown(KeyCode.Escape);
            // Each Run(20) lets the pause switch finish before the panels are read.
            PlayerLoop.Run(20);
            BriefScreenEvents pause = Panel<BriefScreenEvents>("_pausePanel");
            Assert.True(InGameScene.Paused);
            Assert.True(pause.gameObject.activeSelf && Get<UIPanel>(Hud(), "_bannerTop").gameObject.activeSelf);
            Assert.Equal("Menu_Continue", pause.playButton.GetComponentInChildren<UILabel>().KeyLoc);
            Assert.True(pause.surrenderButton.activeSelf);

            // Continue is pressed by calling the panel's start delegate directly.
            pause.onStartGame();
            PlayerLoop.Run(20);
            Assert.False(InGameScene.Paused);
            Assert.False(pause.gameObject.activeSelf);

            PlayerLoop.KeyDown(KeyCode.Escape);
            PlayerLoop.Run(20);
            // Escape pauses again, and surrender asks through a confirm popup under the HUD's
            // panel anchor.
            pause.surrenderButton.SendMessage("OnClick");
            PopupConfirm confirm = Hud().refAnchorForPanels.GetComponentInChildren<PopupConfirm>();
            Assert.Equal("ExitConfirmPopup_Title", confirm.titleLabel.KeyLoc);
            confirm.SendMessage("OnClickYes");
            // Yes ends the mission at once, and the easy Map_03a mission is not recorded as won.
            Assert.True(Get<bool>(score, "_hasProcessEndMission"));
            Assert.False(ScoreManager.MissionIsWon("Map_03a", WaveManager.EMission.E_MISSION_EASY));
        }
    }
}

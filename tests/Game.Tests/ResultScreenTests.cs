/*
 * Plays missions to their end and checks the result screen the HUD opens. Prefab builds that
 * screen's tree of named children and tweens. Mission opens a map with that screen as the HUD's
 * result panel, and marks where the log stands so Dispose checks only later messages. Facts move
 * the mission on with PlayerLoop and RunUntil. They read the screen through Shown and Part, and
 * popups under the HUD's anchor through Popup. Popups and buttons are answered with the messages
 * their buttons would send. The three facts follow a win, a surrendered survival, and a war goody
 * won before the counts.
 */
using System;
using System.Linq;
using UnityEngine;
using Valbezo;
using Valbezo.Game;
using Xunit;
using static Game.Tests.MenuScene;

namespace Game.Tests
{
    // The end-of-mission result screen (ResultScreenEvents) as the HUD shows it over a mission level: what it is
    // filled with, its sequence (count-ups, medal popups, coins, then the top banner's XP animation and the
    // promotion popup) and its buttons.
    public class ResultScreenTests : GameTest, IDisposable
    {
        // Whatever a test checks, the game must not have thrown on the way, once the mission has started.
        private int _logFrom;

        /// <summary>
        /// The log is cut at _logFrom, so messages from booting and loading are ignored; if Mission
        /// never ran, it is 0 and the whole log is checked. Dispose is called before the assertion,
        /// so cleanup happens even when the assertion fails.
        /// </summary>
        void IDisposable.Dispose()
        {
            string log = Log.ToString().Substring(_logFrom);
            Dispose();
            Assert.DoesNotContain("Exception", log);
        }

        public ResultScreenTests()
        {
            Host.Boot.Start();
            Navigation();
            // A loading screen manager is made up front, because the facts end by loading a level
            // from the Action button.
            Make<LoadingSceneManager>("LoadingScreen", true);
        }

        #region The screen, as the HUD's prefab holds it

        // Its labels, buttons and sprites, found by name; a count-up on each of the three counts; the coins'
        // tweens, kept still until the coins are shown, the last one handing over to the XP animation; the
        // result stamp's tween, which starts the sequence once the screen is in.
        internal static UIPanel Prefab()
        {
            // The root carries the panel, its alpha and the ResultScreenEvents under test. Every
            // child below is made by Asset under it, with the name the screen is read by.
            GameObject root = PlayerLoop.Create("ResultScreen", true, typeof(UIPanel), typeof(UIPanelAlpha), typeof(ResultScreenEvents));
            ResultScreenEvents screen = root.GetComponent<ResultScreenEvents>();
            foreach (string label in new[] { "TimeTitleV", "TimeCountV", "TimeTitleD", "TimeCountD", "HighScoreCount", "HighScoreTitle",
                "Difficulty", "BunkerStatusTitle", "BunkerStatusGoal", "EnemiesGoal", "ScoreGoal", "MissionTitle" })
            {
                Asset("Label_" + label, root.transform, typeof(UILabel));
            }
            foreach (string count in new[] { "BunkerStatusCount", "EnemiesCount", "ScoreCount" })
            {
                // Each counted label gets a TextCounter that writes into that same label.
                GameObject label = Asset("Label_" + count, root.transform, typeof(UILabel));
                label.AddComponent<TextCounter>().CounterLabel = label.GetComponent<UILabel>();
            }
            // Each row pairs a button with the message its UIButtonMessage sends to the root on
            // click. Each button also gets a child named Label, which is read as
            // Button_Action/Label.
            string[,] buttons = { { "Button_Action", "OnActionClick" }, { "Button_Navigation", "ToMenuClick" }, { "Button_ShareScore", "OnShareScoreClick" } };
            for (int i = 0; i < buttons.GetLength(0); i++)
            {
                GameObject button = Asset(buttons[i, 0], root.transform, typeof(UIButton), typeof(BoxCollider), typeof(UIButtonMessage));
                button.GetComponent<UIButtonMessage>().target = root;
                button.GetComponent<UIButtonMessage>().functionName = buttons[i, 1];
                Asset("Label", button.transform, typeof(UILabel));
            }
            foreach (string sprite in new[] { "ScoreBackground", "ServiceCross", "ServiceCrossNo", "ServiceStar", "ServiceStarNo",
                "SoldierMedal", "SoldierMedalNo", "BackgroundTitleBunkerStatus", "BackgroundTitleEnemies", "BackgroundTitleScore" })
            {
                Asset("SlicedSprite_" + sprite, root.transform, typeof(UISlicedSprite));
            }
            Asset("Sprite_Coquarde", root.transform, typeof(UISprite));
            // Every tween made by Tween lasts 0.5 s. The stamp's scale tween reports to the root
            // as StartMenuAnimation.
            Tween<TweenScale>(Asset("Sprite_ResultState", root.transform, typeof(UISprite)), root, "StartMenuAnimation");
            GameObject coins = Asset("Label_MoneyWon", root.transform, typeof(UILabel));
            GameObject dollar = Asset("SlicedSprite_Dollar", root.transform, typeof(UISlicedSprite));
            Tween<TweenScale>(coins, null, null)._Updating = false;
            Tween<TweenAlpha>(coins, null, null)._Updating = false;
            Tween<TweenScale>(dollar, null, null)._Updating = false;
            Tween<TweenAlpha>(dollar, root, "AnimateTopBannerXp")._Updating = false;

            Set(screen, "_victoryAudioClip", AudioTests.Clip("Victory"));
            Set(screen, "_defeatAudioClip", AudioTests.Clip("Defeat"));
            Set(screen, "_medalPopup", Prefab<PopupMedal>("PopupMedal"));
            Set(screen, "_newMedalPopup", Prefab<PopupMedal>("PopupNewMedal"));
            // There is one promotion popup per rank after the first. Range(2, levels.Length - 1)
            // yields 2 up to levels.Length, so with five levels the popups cover RankName_Level2
            // to RankName_Level5.
            Set(screen, "_levelUpPopups", Enumerable.Range(2, StaticGameData.levels.Length - 1).Select(level => PromotionPopup("RankName_Level" + level)).ToArray());
            return root.GetComponent<UIPanel>();
        }

        /// <summary>
        /// Adds a T tween whose end calls callWhenFinished on receiver. With both null, the tween
        /// reports to no one.
        /// </summary>
        private static T Tween<T>(GameObject go, GameObject receiver, string callWhenFinished) where T : UITweener
        {
            T tween = go.AddComponent<T>();
            tween.duration = 0.5f;
            tween.eventReceiver = receiver;
            tween.callWhenFinished = callWhenFinished;
            return tween;
        }

        // The popup of a promotion to a rank: a text popup with the button that shares the new rank.
        internal static AbstractValbezoPopup PromotionPopup(string rank)
        {
            SimpleTextPopup popup = Prefab<SimpleTextPopup>("PopupPromotion");
            // The rank key goes on the share button. The first fact reads it back to check that
            // the promotion shown is to RankName_Level2.
            Set(Asset("Button_Share", popup.transform, typeof(SharePromotion), typeof(BoxCollider)).GetComponent<SharePromotion>(), "_rankKeyLoc", rank);
            return popup;
        }

        #endregion

        private static HUDInGameBFFControl Hud() => HUDInGameBFFControl.Instance;

        /// <summary>
        /// Goes through the HUD's private _resultScreenPanel field. The object Mission sets on
        /// resultScreenPanel is not read back here.
        /// </summary>
        private static ResultScreenEvents Shown() => Get<UIPanel>(Hud(), "_resultScreenPanel").GetComponent<ResultScreenEvents>();

        /// <summary>
        /// name may be a path such as Button_Action/Label, which Transform.Find accepts. A missing
        /// name ends in NullReferenceException.
        /// </summary>
        private static T Part<T>(string name) where T : Component => Shown().transform.Find(name).GetComponent<T>();

        /// <summary>
        /// Popups open under the HUD's refAnchorForPanels, not the menu anchor, and inactive ones
        /// are not found.
        /// </summary>
        private static T Popup<T>() where T : Component => Hud().refAnchorForPanels.GetComponentInChildren<T>();

        // A mission chosen on the map, its HUD showing this result screen.
        private void Mission(string map, WaveManager.EVictoryCondition victory, int amount)
        {
            MissionVariables.Instance.nextMap = map;
            Shop.Instance.GetShopItem(StaticGameData.airSupportSupplies).Give(1, false); // no air support gift popup
            MissionScene.Open(map, victory, amount, true);
            // The screen is given to the HUD after the scene opens but before WaitUntilReady, so
            // the HUD has it before the mission runs.
            Hud().resultScreenPanel = Prefab();
            MissionScene.WaitUntilReady();
            _logFrom = Log.ToString().Length;
        }

        /// <summary>
        /// Checks the condition before each frame, so no frame runs if it already holds. It stops
        /// after max frames and fails with that count if the condition is still false.
        /// </summary>
        private static void RunUntil(Func<bool> condition, int max)
        {
            for (int i = 0; i < max && !condition(); i++)
            {
                PlayerLoop.Frame();
            }
            Assert.True(condition(), "not reached in " + max + " frames");
        }

        [Fact]
        public void AWonMissionShowsItsResultsCountsThemUpWithTheMedalsWonThenTheXpAndThePromotion()
        {
            // A time victory with amount 5, which the victory side of the screen shows as 00:05.
            Mission("Map_03a", WaveManager.EVictoryCondition.E_VICTORY_CONDITION_TIME, 5);
            for (int i = 0; i < 3; i++)
            {
                // Three targets made with 500 give the score of 3000 read below, which beats the
                // 2500 goal. They count as no kills.
                Target.Make(500).Kill(null);
            }
            // Up to 900 frames are allowed for the mission to end and the screen to appear.
            RunUntil(() => Shown().gameObject.activeSelf, 900);

            Assert.Equal("ResultMenu_Victory", Part<UISprite>("Sprite_ResultState").spriteName);
            Assert.Equal("Menu_Play", Part<UILabel>("Button_Action/Label").KeyLoc);
            Assert.False(Part<UIButton>("Button_Navigation").gameObject.activeSelf);
            Assert.True(Part<UILabel>("Label_TimeCountV").gameObject.activeSelf);
            Assert.False(Part<UILabel>("Label_TimeCountD").gameObject.activeSelf);
            Assert.Equal("00:05", Part<UILabel>("Label_TimeCountV").text);
            Assert.Equal("100%", Part<UILabel>("Label_BunkerStatusGoal").text);
            Assert.Equal("60", Part<UILabel>("Label_EnemiesGoal").text);
            Assert.Equal("2500", Part<UILabel>("Label_ScoreGoal").text);
            Assert.Equal("3000", Part<UILabel>("Label_HighScoreCount").text);
            Assert.Equal("Menu_NewHighScore", Part<UILabel>("Label_HighScoreTitle").KeyLoc);
            Assert.Equal("BriefingMenu_Easy", Part<UILabel>("Label_Difficulty").KeyLoc);
            Assert.Equal("Map_03a_Title", Part<UILabel>("Label_MissionTitle").KeyLoc);
            Assert.True(Part<UISprite>("SlicedSprite_ServiceStar").enabled);
            Assert.False(Part<UISprite>("SlicedSprite_ServiceCross").enabled);
            Assert.True(Part<UISprite>("SlicedSprite_ServiceCrossNo").enabled);
            // The Action button stays disabled through the whole sequence and is enabled only once
            // the promotion popup is up.
            Assert.False(Part<UIButton>("Button_Action").isEnabled);
            TopBannerScreenEvents banner = TopBannerScreenEvents.Instance;
            Assert.Equal("RankName_Level1", Get<UILabel>(banner, "_rankLabel").KeyLoc); // the rank before the mission

            // The bunker is counted up, then the soldier medal won is shown.
            RunUntil(() => Popup<PopupMedal>() != null, 120);
            // The bunker count has reached 100 % by the time its medal popup opens. The 31 frames
            // run next let its OK button appear.
            Assert.Equal("100 %", Part<UILabel>("Label_BunkerStatusCount").text);
            PopupMedal medal = Popup<PopupMedal>();
            Assert.Equal("MedalBunker_Title", Get<UILabel>(medal, "titleLabel").KeyLoc);
            Assert.Equal("Keep 100 % of the bunker standing.", Get<UILabel>(medal, "descLabel").text);
            PlayerLoop.Run(31);
            medal.SendMessage("OnClickOK");
            PlayerLoop.Frame();

            // Then the kills (no medal) and the score, with the service star.
            RunUntil(() => Popup<PopupMedal>() != null, 200);
            // The kill count finishes with no medal, so the next popup found is the score's.
            Assert.Equal("0", Part<UILabel>("Label_EnemiesCount").text); // the targets shot are no soldiers
            Assert.Equal("3000", Part<UILabel>("Label_ScoreCount").text);
            Assert.Equal("Score 2500 points.", Get<UILabel>(Popup<PopupMedal>(), "descLabel").text);
            PlayerLoop.Run(31);
            Popup<PopupMedal>().SendMessage("OnClickOK");

            // The bonus coins, then the XP bar fills through the promotion; the promotion popup and the buttons come.
            PlayerLoop.Frame();
            // The coins label is read one frame after the last medal closes.
            Assert.Equal("+18", Part<UILabel>("Label_MoneyWon").text);
            RunUntil(() => Popup<SimpleTextPopup>() != null, 200);
            Assert.Equal("Promoted", Popup<SimpleTextPopup>().titleLabel.KeyLoc);
            Assert.Equal("RankName_Level2", Get<string>(Popup<SimpleTextPopup>().GetComponentsInChildren<SharePromotion>(true)[0], "_rankKeyLoc"));
            Assert.Equal("RankName_Level2", Get<UILabel>(banner, "_rankLabel").KeyLoc);
            // The bar at 0 together with the Level2 rank shows the bar filled and rolled over into
            // the new rank.
            Assert.Equal(0f, Get<UIFilledSprite>(banner, "_xpBar").fillAmount);
            Assert.True(Part<UIButton>("Button_Action").isEnabled);
            Assert.False(Part<UIButton>("Button_ShareScore").gameObject.activeSelf); // a high score, but no Facebook session
            PlayerLoop.Frame();
            // The medal buttons are read one frame later than the other checks.
            Assert.True(Shown().serviceStarButton.enabled);
            Assert.False(Shown().serviceCrossButton.enabled);

            // After a win, the Action button (Menu_Play) takes the game to MainMenu on the next
            // frame.
            Part<UIButton>("Button_Action").SendMessage("OnClick");
            PlayerLoop.Frame();
            Assert.Equal("MainMenu", Application.loadedLevelName);
        }

        [Fact]
        public void ASurrenderedSurvivalShowsTheDefeatAndTheTimeHeldAndRetryReplaysTheSameMissionOnce()
        {
            // Hard is set before the mission, so Retry can be shown to replay hard even after
            // nextMission is changed to easy.
            MissionVariables.Instance.nextMission = WaveManager.EMission.E_MISSION_HARD;
            Mission("Map_Endless01", WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, 0);
            // The 90 frames run here come out as the 0:03 of time held read later.
            PlayerLoop.Run(90);
            Target.Make(500).Kill(null);
            Target.Make(500).Kill(null);
            WaveManager.Instance.SurrenderMission();
            PlayerLoop.Frame();

            Assert.Equal("ResultMenu_Defeat", Part<UISprite>("Sprite_ResultState").spriteName);
            Assert.Equal("ResultMenu_DefeatBg", Part<UISprite>("SlicedSprite_ScoreBackground").spriteName);
            Assert.Equal("Menu_Retry", Part<UILabel>("Button_Action/Label").KeyLoc);
            Assert.True(Part<UIButton>("Button_Navigation").gameObject.activeSelf);
            Assert.False(Part<UISprite>("Sprite_Coquarde").gameObject.activeSelf);
            Assert.True(Part<UILabel>("Label_TimeCountD").gameObject.activeSelf);
            Assert.False(Part<UILabel>("Label_TimeTitleV").gameObject.activeSelf);
            Assert.Equal("ResultMenu_Bunker_Endless", Part<UILabel>("Label_BunkerStatusTitle").KeyLoc);
            // The goal is written as mm:ss (10:00), while the time held is written as m:ss (0:03).
            Assert.Equal("10:00", Part<UILabel>("Label_BunkerStatusGoal").text); // the soldier medal's 10 minutes
            Assert.Equal("BriefingMenu_Hard", Part<UILabel>("Label_Difficulty").KeyLoc);

            // The score count only gets text after the bunker count, so the bunker count is final
            // by then.
            RunUntil(() => Part<UILabel>("Label_ScoreCount").text != string.Empty, 200);
            Assert.Equal("0:03", Part<UILabel>("Label_BunkerStatusCount").text);
            RunUntil(() => Part<UIButton>("Button_Action").isEnabled, 200);
            Assert.Null(Popup<SimpleTextPopup>()); // 10 XP: half way to the next rank, no promotion
            Assert.Equal(0.5f, Get<UIFilledSprite>(TopBannerScreenEvents.Instance, "_xpBar").fillAmount);
            Assert.Equal("RankName_Level1", Get<UILabel>(TopBannerScreenEvents.Instance, "_rankLabel").KeyLoc);
            MissionVariables.Instance.nextMission = WaveManager.EMission.E_MISSION_EASY; // whatever is chosen meanwhile
            // The button is clicked twice in one frame. The level must load once, with no second
            // load attempted during the loading.
            Part<UIButton>("Button_Action").SendMessage("OnClick");
            Part<UIButton>("Button_Action").SendMessage("OnClick");
            PlayerLoop.Frame();
            Assert.Equal("Map_Endless01", Application.loadedLevelName);
            // Retry keeps the hard mission it started with, not the easy one set meanwhile.
            Assert.Equal(WaveManager.EMission.E_MISSION_HARD, MissionVariables.Instance.nextMission);
            Assert.DoesNotContain("attempting to load a level during a loading", Log.ToString());
        }

        [Fact]
        public void AWarGoodyWonIsShownByItsCollectionsPopupBeforeTheCountsBegin()
        {
            // Items 1 to 5 of Collection1 are stored as owned, so the goody given must come from
            // another collection, and WonWarGoodyCollectionIndex is not 0.
            for (int i = 1; i <= 5; i++)
            {
                UserSettings.Instance.SetStoredValue(EEnvDict.E_DICT_WAR_GOODIES_COLLECTION, "Collection1_Item" + i, true); // the first collection is complete
            }
            Mission("Map_03a", WaveManager.EVictoryCondition.E_VICTORY_CONDITION_TIME, 1);
            // There is one popup prefab per collection, in collection order, so the popup shown
            // can be matched to popups[WonWarGoodyCollectionIndex] through linkedPrefab.
            WarGoodyPopup[] popups = StaticGameData.warGoodyCollections.Select((c, i) => Prefab<WarGoodyPopup>("WarGoodies" + i)).ToArray();
            // The popups are set on the screen after Mission has built it and before the goody is
            // given.
            Set(Shown(), "_warGoodiesPopup", popups);
            WarGoodiesManager.Instance.GiveAWarGoody(); // as a crate gives it
            RunUntil(() => Popup<WarGoodyPopup>() != null, 900);

            ScoreManager score = ScoreManager.Instance;
            WarGoodyPopup shown = Popup<WarGoodyPopup>();
            Assert.NotEqual(0, score.WonWarGoodyCollectionIndex);
            Assert.Same(popups[score.WonWarGoodyCollectionIndex], shown.linkedPrefab);
            WarGoodiesManager.WarGoodyCollection won = WarGoodiesManager.Instance.GetWarGoodyCollection(score.WonWarGoodyCollectionIndex);
            Assert.Equal(won.GetWarGoody(score.WonWarGoodyIndex).Name, Get<UISprite>(shown, "_warGoodySprite").spriteName);
            // 1 out of NbWarGoodies: the collection holds only the goody just won.
            Assert.Equal("1/" + won.NbWarGoodies, Get<UILabel>(shown, "_countLabel").text);
            PlayerLoop.Run(10);
            // Ten frames with the popup up leave the bunker count empty, because the counts wait
            // for it. Closing the popup starts them on the next frame.
            Assert.Equal(string.Empty, Part<UILabel>("Label_BunkerStatusCount").text);
            shown.SendMessage("OnClickOK");
            PlayerLoop.Frame();
            Assert.NotEqual(string.Empty, Part<UILabel>("Label_BunkerStatusCount").text);
        }
    }
}

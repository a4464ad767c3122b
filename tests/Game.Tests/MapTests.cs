/*
 * Builds the menu scene piece by piece with the MenuScene helpers: the UI root with its
 * NavigationManager, the top banner, the tabs and the briefing screen. Per test, it also builds a
 * campaign map whose tiles carry the mission names, opened through NavigationManager.LaunchSwitch
 * and a run of frames. Progress (wins, medals, scores and tutorial flags) is written to
 * UserSettings before the screen opens, so the screen is built from that state. Tests then check
 * tile states, the selection, the tabs, the hint, the daily gift and popups, or go straight to the
 * briefing to test the easy/hard choice and the start of a mission.
 */
using UnityEngine;
using Valbezo.Game;
using Xunit;
using static Game.Tests.MenuScene;
using State = UIMapTile.EMapTileState;

namespace Game.Tests
{
    // The campaign map (MapMenuScreen and its mission tiles) and the mission briefing it leads to, in the
    // main menu scene: the tiles follow the saved wins, a tap selects a mission, a second tap briefs it, Play
    // loads it.
    public class MapTests : GameTest
    {
        // A tile for each mission but the last one, the survival.
        private static readonly string[] Missions = System.Array.ConvertAll(StaticGameData.mapInfos[..^1], info => info.mapName);
        private readonly NavigationManager _navigation;
        /// <summary>
        /// Parent of the screens and of the cloned popups, where the tests look them up.
        /// </summary>
        private readonly Transform _ui;
        private readonly UIPanel _briefing;
        private readonly MissionVariables _mission;

        public MapTests()
        {
            Host.Boot.Start();
            _navigation = Navigation();
            _ui = _navigation.transform;
            Make<TopBannerScreenEvents>("TopBanner", true);
            _mission = MissionVariables.Instance;
            _briefing = Briefing();
            // The tabs object starts inactive and is activated only after its six buttons are
            // parented, so TabManager wakes with all of them in place.
            GameObject tabs = Make("Tabs", false, typeof(TabManager));
            foreach (string name in new[] { "Button_Back", "Button_Map", "Button_Weapons", "Button_AirSupport", "Button_Cup", "Button_Option" })
            {
                new GameObject(name, typeof(TabButton), typeof(BoxCollider)).transform.parent = tabs.transform;
            }
            tabs.SetActive(true);
            PlayerLoop.Frame();
        }

        private DailyGift OfferedDailyGift()
        {
            // The offered gift is a clone of DailyGiftPrefab under the UI root; null when none was
            // spawned.
            Transform offered = _ui.Find("DailyGift(Clone)");
            return offered != null ? offered.GetComponent<DailyGift>() : null;
        }

        private static void Won(int missions)
        {
            for (int i = 0; i < missions; i++)
            {
                // The key is the map name followed by the enum's name, since string concatenation
                // uses the enum's ToString; the medal and hard high-score keys below follow the
                // same pattern.
                UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, StaticGameData.mapInfos[i].mapName + WaveManager.EMission.E_MISSION_EASY, true);
            }
        }

        private static void MenuTutorialsDone()
        {
            // Without these flags, as in the third-mission test, the map shows its hint and holds
            // the daily gift back.
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTuto3", true);
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTutoUpgrade", true);
        }

        // The mission recap a panel of the map shows: title and medals.
        private static void Recap(Transform panel)
        {
            Asset("Label_StartMission", panel, typeof(UILabel));
            Transform medals = Asset("MedalsRecap", panel).transform;
            foreach (string sprite in new[] { "Sprite_ServiceCross", "Sprite_ServiceStar", "Sprite_SoldierMedal", "SlicedSprite_ForeGround", "SlicedSprite_BackGround" })
            {
                Asset(sprite, medals, typeof(UISprite));
            }
        }

        private UIPanel Briefing()
        {
            // A clone of an inactive prefab, so it stays inactive until navigation switches to it.
            GameObject briefing = (GameObject)Object.Instantiate(BriefingPrefab("Briefing").gameObject);
            briefing.name = "Briefing";
            briefing.transform.parent = _ui;
            return briefing.GetComponent<UIPanel>();
        }

        private MapMenuScreen OpenMap()
        {
            GameObject europe = PlayerLoop.Create("EuropeMap", true, typeof(UIPanel));
            foreach (string level in Missions)
            {
                // Each tile's private _levelName is set to its mission, so Tile can find it by
                // LevelName.
                Set(Asset(level, europe.transform, typeof(UIMapTile)).GetComponent<UIMapTile>(), "_levelName", level);
            }
            // The map is built as an active prefab with every reference wired, then cloned; the
            // clone is what navigation shows.
            GameObject prefab = PlayerLoop.Create("Map", true, typeof(UIPanel), typeof(UIPanelAlpha), typeof(MapMenuScreen));
            MapMenuScreen map = prefab.GetComponent<MapMenuScreen>();
            Set(map, "_europeMap", europe.GetComponent<UIPanel>());
            Set(map, "briefingScreen", _briefing);
            Set(map, "dailyGift", DailyGiftPrefab());
            Set(map, "_simpleTextPopupPrefab", Prefab<SimpleTextPopup>("PopupText"));
            Asset("Arrow", prefab.transform, typeof(ArrowInvasion));
            Asset("ScrollView", prefab.transform, typeof(UIDraggablePanel));
            // StartPanel and SurvivalPanel are read from the prefab's own fields, so their recap
            // children are copied into the clone.
            Recap(Get<UIPanel>(map, "StartPanel").transform);
            Recap(Get<UIPanel>(map, "SurvivalPanel").transform);
            GameObject screen = (GameObject)Object.Instantiate(prefab);
            screen.name = "Map";
            screen.transform.parent = _ui;
            _navigation.LaunchSwitch(null, screen.GetComponent<UIPanel>(), ETransitionType.None);
            // Thirty frames let the switch finish before any state is read.
            PlayerLoop.Run(30);
            return screen.GetComponent<MapMenuScreen>();
        }

        private static UIMapTile Tile(MapMenuScreen map, string level) => System.Array.Find(map.GetComponentsInChildren<UIMapTile>(), t => t.LevelName == level);

        /// <summary>
        /// Only the first six missions are compared.
        /// </summary>
        private static State[] States(MapMenuScreen map) => System.Array.ConvertAll(Missions[..6], level => Tile(map, level).CurrentState);

        [Fact]
        public void TheMapOpensTheWonMissionsAndSelectsTheNextOneWithItsRecap()
        {
            Won(3);
            MenuTutorialsDone();
            MapMenuScreen map = OpenMap();

            // Three wins: those tiles are finished, the fourth is current and selected, and the
            // next two are closed.
            Assert.Equal(new[] { State.Finished, State.Finished, State.Finished,
                State.CurrentSelected, State.Closed, State.Closed }, States(map));
            // Its collider is off, so it ignores taps.
            Assert.False(Tile(map, "Map_03b").collider.enabled);
            Assert.Same(Tile(map, "Map_03a"), MapMenuScreen.SelectedTile);
            Assert.Equal(Tile(map, "Map_03a").transform.position, map.GetComponentInChildren<ArrowInvasion>().transform.position);
            UIPanel recap = Get<UIPanel>(map, "StartPanel");
            Assert.Equal(0f, recap.transform.localPosition.x);
            // The start recap sits at x = 0, and its title is the localised template with @Number@
            // replaced by the selected mission's number, 4.
            Assert.Equal(LocManager.GetLocalisation("MapMenu_MissionName").Replace("@Number@", "4"), recap.transform.Find("Label_StartMission").GetComponent<UILabel>().text);
            Assert.True(Get<UIPanel>(_navigation, "_botBanner").gameObject.activeSelf);
            // Not claimed today: the daily gift is offered.
            Assert.NotNull(OfferedDailyGift());
        }

        [Fact]
        public void ASecondTapOnTheSelectedMissionBriefsIt()
        {
            Won(3);
            MenuTutorialsDone();
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "Map_02a" + ScoreManager.EMedal.E_MEDAL_SERVICE_STAR, true);
            MapMenuScreen map = OpenMap();
            // The map offers the daily gift on opening, as in the test above; OnPopupFinished is
            // reported before any tile is tapped.
            NotificationsManager.OnPopupFinished();

            // The first tap moves the selection: Map_02a becomes Selected and Map_03a falls back
            // to Current.
            Tile(map, "Map_02a").SendMessage("OnClick");
            Assert.Equal(State.Selected, Tile(map, "Map_02a").CurrentState);
            Assert.Equal(State.Current, Tile(map, "Map_03a").CurrentState);
            // A second tap on the selected tile opens the briefing, and the 20 frames cover the
            // switch.
            Tile(map, "Map_02a").SendMessage("OnClick");
            PlayerLoop.Run(20);

            Assert.Equal("Map_02a", _mission.nextMap);
            Assert.Same(_briefing, NavigationManager.CurrentScreen);
            BriefScreenEvents brief = _briefing.GetComponent<BriefScreenEvents>();
            Assert.Equal("Map_02a_Title", brief.mapTitle.KeyLoc);
            // No high score is stored for this mission, so the label shows ---.
            Assert.Equal("---", brief.highScoreCount.text);
            // Only the stored service star medal is shown and the cross stays off; surrender is
            // hidden on a briefing opened from the map.
            Assert.True(brief.transform.Find("SlicedSprite_ServiceStar").GetComponent<UISlicedSprite>().enabled);
            Assert.False(brief.transform.Find("SlicedSprite_ServiceCross").GetComponent<UISlicedSprite>().enabled);
            Assert.False(brief.surrenderButton.activeSelf);
        }

        [Fact]
        public void UntilTheThirdMissionIsWonTheMapLeadsThereWithItsHintAndOtherTabsOff()
        {
            Won(2);
            MapMenuScreen map = OpenMap();

            // With fewer than three wins, the won tiles are forced closed and the tabs other than
            // the map are disabled, leading the player to the third mission.
            Assert.Equal(new[] { State.FinishedButForcedClosed, State.FinishedButForcedClosed,
                State.CurrentSelected, State.Closed, State.Closed, State.Closed }, States(map));
            Assert.Equal(TabButton.EButtonState.E_DISABLED, GameObject.Find("Button_Weapons").GetComponent<TabButton>().State);
            Assert.Equal(TabButton.EButtonState.E_CLICKABLE, GameObject.Find("Button_Map").GetComponent<TabButton>().State);
            TutoMenuManager hints = Get<TutoMenuManager>(map, "_tutoMenuManager");
            Assert.True(hints.IsDisplayingTuto);
            Assert.True(Get<GameObject>(hints, "_mapTuto").activeSelf);
            // The hint goes first: no daily gift over it.
            Assert.Null(OfferedDailyGift());
        }

        [Fact]
        public void AfterNineMissionsTheSurvivalIsAnnouncedButNotYetOpen()
        {
            Won(9);
            MenuTutorialsDone();
            MapMenuScreen map = OpenMap();
            NotificationsManager.OnPopupFinished();

            // After nine wins, survival is announced by the not-yet panel while its recap stays
            // hidden; OnEndlessNotYetAvailable opens a text popup with the requirements title.
            Assert.True(Get<UIPanel>(map, "NotYetAvailableSurvivalPanel").gameObject.activeSelf);
            Assert.False(Get<UIPanel>(map, "SurvivalPanel").gameObject.activeSelf);
            map.SendMessage("OnEndlessNotYetAvailable");
            Assert.Equal("EndlessRequirementsPopup_Title", _ui.GetComponentInChildren<SimpleTextPopup>().titleLabel.KeyLoc);
        }

        [Fact]
        public void TheHardMissionWaitsForTheThreeMedalsOfTheEasyOne()
        {
            MenuTutorialsDone();
            // The briefing is opened directly for Map_02a, without the map.
            _mission.nextMap = "Map_02a";
            _navigation.LaunchSwitch(null, _briefing, ETransitionType.None);
            BriefScreenEvents brief = _briefing.GetComponent<BriefScreenEvents>();
            brief.OnHardClick();
            // Without the easy mission's medals, the hard click keeps easy selected and opens the
            // hard requirements popup.
            Assert.Equal(WaveManager.EMission.E_MISSION_EASY, _mission.nextMission);
            Assert.Equal("HardRequirementsPopup_Title", _ui.GetComponentInChildren<SimpleTextPopup>().titleLabel.KeyLoc);
            NotificationsManager.OnPopupFinished();

            // Every EMedal value is stored for Map_02a, and the briefing is switched to again
            // before the second hard click.
            foreach (ScoreManager.EMedal medal in System.Enum.GetValues(typeof(ScoreManager.EMedal)))
            {
                UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "Map_02a" + medal, true);
            }
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "Map_02aE_MISSION_HARDHighScore", 4200);
            _navigation.LaunchSwitch(null, _briefing, ETransitionType.None);
            brief.OnHardClick();
            Assert.Equal(WaveManager.EMission.E_MISSION_HARD, _mission.nextMission);
            // The 4200 is the hard high score stored above, and the hard tab's sprite turns to its
            // on state.
            Assert.Equal("4200", brief.highScoreCount.text);
            Assert.Equal("BriefingMenu_TabOn", brief.hardButton.GetComponentInChildren<UISprite>().spriteName);
        }

        [Fact]
        public void PlayLoadsTheBriefedMissionBehindTheLoadingScreen()
        {
            // The loading screen exists before the start, so onStartGame can show its root at
            // once.
            LoadingSceneManager loading = Make<LoadingSceneManager>("LoadingScreen", true);
            MenuTutorialsDone();
            _mission.nextMap = "Map_03a";
            _navigation.LaunchSwitch(null, _briefing, ETransitionType.None);

            _briefing.GetComponent<BriefScreenEvents>().onStartGame();
            Assert.True(loading._root.gameObject.activeSelf);
            // One frame later the level has loaded and LoadingSceneManager records its name, while
            // nextMap still holds the briefed map.
            PlayerLoop.Frame();

            Assert.Equal("Map_03a", Application.loadedLevelName);
            Assert.Equal("Map_03a", LoadingSceneManager.CurrentLevelName);
            Assert.Equal("Map_03a", MissionVariables.Instance.nextMap);
        }
    }
}

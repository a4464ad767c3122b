/*
 * Drives the main menu's screens through the test host. Each test builds a screen with its script,
 * hangs it under the navigation manager and switches to it with no transition. It then sends the
 * messages a tap would send, and checks saved settings, label texts and keys, shop state and the
 * log. Frames are stepped with PlayerLoop so that Start and later frames run before the
 * assertions.
 */
using System;
using UnityEngine;
using Valbezo;
using Valbezo.Game;
using Xunit;
using static Game.Tests.MenuScene;

namespace Game.Tests
{
    // The other screens of the main menu: title, options, statistics, credits, tabs, top banner and offers.
    public class MenuTests : GameTest
    {
        /// <summary>
        /// Taken from MenuScene once per test. The screens opened here are parented to its
        /// transform before LaunchSwitch.
        /// </summary>
        private readonly NavigationManager _navigation;

        public MenuTests()
        {
            Host.Boot.Start();
            _navigation = Navigation();
        }

        /// <summary>
        /// Builds the screen inactive, parents it to the navigation and switches to it from no
        /// screen. With no transition the switch activates it at once.
        /// </summary>
        private UIPanel Open(string name, params Type[] scripts)
        {
            UIPanel screen = Screen(name, false, scripts);
            screen.transform.parent = _navigation.transform;
            _navigation.LaunchSwitch(null, screen, ETransitionType.None);
            return screen;
        }

        /// <summary>
        /// Set cannot take the enum as a string, so the private instance field's type is read by
        /// reflection and the name is parsed into that enum. For example "E_TIME" on _format
        /// becomes that enum's E_TIME member. A missing or public field makes GetField return null,
        /// and reading FieldType then throws.
        /// </summary>
        private static void SetEnum(object target, string field, string value)
        {
            Set(target, field, Enum.Parse(target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).FieldType, value));
        }

        /// <summary>
        /// A first start: with nothing stored, the title's tap gives the starter rifle and mortar,
        /// equips the mortar for long press and sets the tutorial as the next mission.
        /// </summary>
        [Fact]
        public void ANewPlayerGoesFromTheTitleToTheFirstTutorialMissionWithTheStarterWeapons()
        {
            MissionVariables mission = MissionVariables.Instance;
            // The loading screen exists before the tap. The level name is only checked one frame
            // after the tap, once Map_01 has loaded.
            Make<LoadingSceneManager>("LoadingScreen", true);
            UIPanel title = Open("Title", typeof(TitleMenuScreen));
            // One frame lets the title run Start before it is tapped.
            PlayerLoop.Frame();

            title.SendMessage("GoToMapOrGame", title.gameObject);

            Assert.True(Shop.Instance.GetShopItem("PowerRifle").IsOwned && Shop.Instance.GetShopItem("PowerMortar").IsOwned);
            Assert.Equal(AbstractWeapon.EWeapon.E_MORTAR, MissionVariables.EquippedLongPressWeapon);
            Assert.Equal(WaveManager.EMission.E_MISSION_TUTO, mission.nextMission);
            Assert.Contains("[Ads] First start detected", Log.ToString());
            PlayerLoop.Frame();
            Assert.Equal("Map_01", Application.loadedLevelName);
        }

        /// <summary>
        /// With both tutorials finished, the title switches to its nextPanel instead of loading a
        /// level. Since SplashFirstStart is false, the splash ad is tried and logs that there is no
        /// ad network.
        /// </summary>
        [Fact]
        public void AfterTheTutorialsTheTitleLeadsToTheMapWithTheSplashAdFromTheSecondStart()
        {
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTuto1", true);
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTuto2", true);
            UserSettings.Instance.SetStoredValue(EEnvDict.E_PLAYERENV, "SplashFirstStart", false);
            UIPanel title = Open("Title", typeof(TitleMenuScreen));
            UIPanel map = Screen("Map", false);
            // nextPanel is private, so it is set by reflection as the scene would hold it.
            Set(title.GetComponent<TitleMenuScreen>(), "nextPanel", map);
            PlayerLoop.Frame();

            title.SendMessage("GoToMapOrGame", title.gameObject);
            // Twenty frames give the switch time to finish before CurrentScreen is checked.
            PlayerLoop.Run(20);
            Assert.Same(map, NavigationManager.CurrentScreen);
            Assert.Contains("[Ads] ShowSplashInterstitial: no ad network", Log.ToString());

            // Back from a mission the main menu's title is there again: it goes straight on to the map.
            UIPanel again = Screen("Title", false, typeof(TitleMenuScreen));
            Set(again.GetComponent<TitleMenuScreen>(), "nextPanel", map);
            again.gameObject.SetActive(true);
            // activeSelf is false right after SetActive(true): the title turned itself off during
            // its own enable and handed over to the map.
            Assert.False(again.gameObject.activeSelf);
            Assert.True(map.gameObject.activeSelf);
        }

        /// <summary>
        /// Two music minus taps end at 0.9. Sound off sets the UI sound volume to 0, and a second
        /// tap brings it back to 0.5.
        /// </summary>
        [Fact]
        public void TheVolumesChosenAreSavedAndHeardByTheMenusAndTheMusic()
        {
            OptionsScreenEvents options = Open("Options", typeof(OptionsScreenEvents)).GetComponent<OptionsScreenEvents>();
            foreach (string slider in new[] { "MusicSlide", "SoundSlide" })
            {
                // The sliders report their changes through eventReceiver and functionName, so both
                // are wired here to the options object and its handler by name.
                Get<UISlider>(options, slider).eventReceiver = options.gameObject;
                Get<UISlider>(options, slider).functionName = slider == "MusicSlide" ? "OnSliderMusicChange" : "OnSliderSoundChange";
            }
            // The menus' music is the AudioSource found under the navigation.
            AudioSource menuMusic = _navigation.GetComponentInChildren<AudioSource>();

            options.SendMessage("OnMusicMinusClick");
            options.SendMessage("OnMusicMinusClick");
            options.SendMessage("OnSoundOffClick");
            Assert.Equal(0.9f, menuMusic.volume, 3);
            Assert.Equal(0f, NGUITools.soundVolume);
            options.SendMessage("OnSoundOffClick");
            Assert.Equal(0.5f, NGUITools.soundVolume);

            // Back from a mission the menus' music takes the saved volume again; the music player starts at it.
            menuMusic.volume = 1f;
            // Resetting the source to 1 first shows that CheckMusicVolume applies the saved 0.9
            // rather than keeping the source's own value.
            ValbezoGame.CheckMusicVolume();
            Assert.Equal(0.9f, menuMusic.volume, 3);
            MusicManager music = Make("Music", false, typeof(MusicManager), typeof(AudioSource)).GetComponent<MusicManager>();
            // AudioClip has no public constructor, so its non-public one is called through
            // Activator.
            music.audioFiles = new[] { (AudioClip)Activator.CreateInstance(typeof(AudioClip), true) };
            // The music object is activated only after its clip list is set. The next frame runs
            // its Start, which plays at the saved volume.
            music.gameObject.SetActive(true);
            PlayerLoop.Frame();
            Assert.Equal(0.9f, music.audio.volume, 3);
            Assert.True(music.audio.isPlaying);
        }

        [Fact]
        public void QualityHudSideAndNotificationsAreKeptForTheGame()
        {
            OptionsScreenEvents options = Open("Options", typeof(OptionsScreenEvents)).GetComponent<OptionsScreenEvents>();
            UISlider quality = Get<UISlider>(options, "_QualitySlide");
            // With six steps, one minus tap lands on ConfigList.High and the label key
            // OptionsMenu_Quality_5.
            quality.numberOfSteps = 6;
            quality.eventReceiver = options.gameObject;
            quality.functionName = "OnSliderQualityChange";

            options.SendMessage("OnQualityMinusClick");
            Assert.Equal(ConfigList.High, PlatformBridge.Instance.GraphConfigUsed);
            Assert.Equal("OptionsMenu_Quality_5", Get<UILabel>(options, "_QualityText").KeyLoc);

            // Two taps on the HUD side end on Right, stored under ENV_SETTINGS as ScreenControl.
            options.SendMessage("onClickHudControl");
            options.SendMessage("onClickHudControl");
            string side;
            Assert.True(UserSettings.Instance.GetStoredValue(EEnvDict.ENV_SETTINGS, "ScreenControl", out side));
            Assert.Equal("Right", side);
            Assert.Equal("OptionsMenu_InterfacePosition_Right", Get<UILabel>(options, "HUDOrientControlText").KeyLoc);

            // Notifications start on. One tap turns them off and logs Register(False) from the
            // cloud messaging side.
            Assert.Equal("OptionsMenu_On", Get<UILabel>(options, "_androidNotificationLabel").KeyLoc);
            options.SendMessage("OnNotificationClick");
            Assert.Equal("OptionsMenu_Off", Get<UILabel>(options, "_androidNotificationLabel").KeyLoc);
            Assert.Contains("[GoogleCloudMessaging] Register(False)", Log.ToString());
        }

        [Fact]
        public void TheStatisticsShowEachSavedValueInItsFormat()
        {
            // Each StatsFormater reads its save entry and writes it in its format. 125.5 seconds
            // as E_TIME gives 02:05, 340 as E_MONEY gives 340$, level index 4 as E_PLUSONE gives
            // 5, and the unset TotalScore as E_INT gives 0.
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "TotalTimePlayed", 125.5f);
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "MoneyEarnsInCrates", 340);
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "playerLevelIndex", 4);
            UIPanel stats = Screen("Stats", false, typeof(StatsMenu));
            string[,] shown = { { "TotalTimePlayed", "E_TIME" }, { "MoneyEarnsInCrates", "E_MONEY" }, { "playerLevelIndex", "E_PLUSONE" }, { "TotalScore", "E_INT" } };
            for (int i = 0; i < shown.GetLength(0); i++)
            {
                // The label objects go under the screen before it opens, so the switch activates
                // them with it.
                StatsFormater stat = new GameObject(shown[i, 0], typeof(UILabel), typeof(StatsFormater)).GetComponent<StatsFormater>();
                stat.transform.parent = stats.transform;
                Set(stat, "_saveEntry", shown[i, 0]);
                SetEnum(stat, "_format", shown[i, 1]);
            }
            stats.transform.parent = _navigation.transform;
            _navigation.LaunchSwitch(null, stats, ETransitionType.None);

            // GetComponentsInChildren returns the labels in hierarchy order, which is the order of
            // the rows of shown.
            Assert.Equal(new[] { "02:05", "340$", "5", "0" }, Array.ConvertAll(stats.GetComponentsInChildren<UILabel>(), l => l.text));
            // Opening the statistics hides the bottom banner.
            Assert.False(Get<UIPanel>(_navigation, "_botBanner").gameObject.activeSelf);
        }

        [Fact]
        public void TheCreditsListTheirEntriesThenScrollUp()
        {
            CreditsMenu credits = Open("Credits", typeof(CreditsMenu)).GetComponent<CreditsMenu>();
            // After one frame the credits have built six lines under _creditsPanel: the game's
            // title first, and each line below the one before.
            PlayerLoop.Frame();
            UIPanel names = Get<UIPanel>(credits, "_creditsPanel");
            UILabel[] lines = names.GetComponentsInChildren<UILabel>();
            Assert.Equal(6, lines.Length);
            Assert.Equal("Hills of Glory 3D", lines[0].text);
            Assert.True(lines[1].transform.localPosition.y < lines[0].transform.localPosition.y);

            // With _vDisp at 10, three frames leave the panel at y 30. onSwitchMiddle then puts it
            // back at 0.
            Set(credits, "_vDisp", 10f);
            PlayerLoop.Run(3);
            Assert.Equal(30f, names.transform.localPosition.y, 1);
            credits.SendMessage("onSwitchMiddle");
            Assert.Equal(0f, names.transform.localPosition.y);
        }

        [Fact]
        public void ATabTappedBecomesCurrentTheFormerOneClickableAndItsNewBadgeGoesOnceVisited()
        {
            // The weapons tab lists PowerNapalm as its new item, so its new badge shows once the
            // bar starts.
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "playerLevelIndex", 1);
            GameObject bar = Make("Tabs", false, typeof(TabManager));
            // Button_Back is made active by new GameObject and is the first child of the bar. It
            // starts as the current tab.
            TabButton back = new GameObject("Button_Back", typeof(TabButton), typeof(BoxCollider)).GetComponent<TabButton>();
            TabButton weapons = Make("Button_Weapons", false, typeof(TabButton), typeof(BoxCollider), typeof(TabButtonNewItemsOrPromo)).GetComponent<TabButton>();
            Set(weapons.GetComponent<TabButtonNewItemsOrPromo>(), "_shopItems", new System.Collections.Generic.List<string> { "PowerNapalm" });
            back.transform.parent = bar.transform;
            weapons.transform.parent = bar.transform;
            weapons.gameObject.SetActive(true);
            // The bar is activated last, once both buttons are under it.
            bar.SetActive(true);
            PlayerLoop.Frame();
            GameObject newBadge = Get<UISprite>(weapons.GetComponent<TabButtonNewItemsOrPromo>(), "_displayedSpriteNewItem").gameObject;
            Assert.Equal(TabButton.EButtonState.E_CURRENT, back.State);
            Assert.True(newBadge.activeSelf);

            // The tapped tab becomes current with its collider off, so it cannot be tapped again.
            // The former tab becomes clickable, and the badge goes once the tab is visited.
            weapons.OnClick();
            Assert.Equal(TabButton.EButtonState.E_CURRENT, weapons.State);
            Assert.False(weapons.collider.enabled);
            Assert.Equal(TabButton.EButtonState.E_CLICKABLE, back.State);
            Assert.False(newBadge.activeSelf);

            // A disabled tab ignores taps: Back stays disabled and weapons stays current.
            TabManager.Instance.DisableTabButtonByName("Button_Back");
            back.OnClick();
            Assert.Equal(TabButton.EButtonState.E_DISABLED, back.State);
            Assert.Equal(TabButton.EButtonState.E_CURRENT, weapons.State);
        }

        [Fact]
        public void TheTopBannerShowsTheCoinsAndOpensTheOffersMenuWithAPagePerOfferNotOwned()
        {
            // The offers screen needs a sliding panel holding a grid, and a page prefab with its
            // four labels. Each offer that is not owned gets one copy of the page in the grid.
            UIPanel offers = Screen("Offers", false, typeof(PromoMenuScreen));
            GameObject sliding = Make("Sliding", true, typeof(UIPanel), typeof(UIDraggablePanel), typeof(SlidingPanelPagedButtons));
            sliding.transform.parent = offers.transform;
            UIGrid grid = new GameObject("Grid", typeof(UIGrid)).GetComponent<UIGrid>();
            grid.transform.parent = sliding.transform;
            GameObject page = PlayerLoop.Create("Page", true, typeof(PromoItem), typeof(UIDragPanelContents));
            foreach (string label in new[] { "Label_Page", "Label_Title", "Label_SubTitle", "Label_Desc" })
            {
                PlayerLoop.Create(label, true, typeof(UILabel)).transform.parent = page.transform;
            }
            Set(offers.GetComponent<PromoMenuScreen>(), "_gridPannel", grid);
            Set(offers.GetComponent<PromoMenuScreen>(), "_promoItemPrefab", page.GetComponent<PromoItem>());
            offers.transform.parent = _navigation.transform;
            TopBannerScreenEvents banner = Make<TopBannerScreenEvents>("TopBanner", true);
            Set(banner, "_promoMenuPanel", offers);
            // Dollars given show on the banner's coin label at once, with no frame run.
            Shop.Instance.GetShopItem("Dollars").Give(750, false);
            Assert.Equal("750", Get<UILabel>(banner, "_coinsLabel").text);

            // Owning napalm and the flamethrower completes the fire power pack, so only the air
            // support pack is left and gets page 1/1.
            Shop.Instance.GetShopItem("PowerNapalm").Give(1, false);
            Shop.Instance.GetShopItem("PowerFlamethrower").Give(1, false);
            banner.EnablePromosOffers(true);
            // The offers are opened from the map, which is switched to first. Twenty frames then
            // let the switch finish and the pages fill.
            _navigation.LaunchSwitch(null, Screen("Map", true), ETransitionType.None);
            banner.SendMessage("OnPromosOffersClick");
            PlayerLoop.Run(20);

            PromoItem[] pages = grid.GetComponentsInChildren<PromoItem>();
            Assert.Single(pages); // the fire power pack is owned whole
            Assert.Equal("1/1", pages[0].transform.Find("Label_Page").GetComponent<UILabel>().text);
            Assert.Equal("AirSupportPack_Title", pages[0].transform.Find("Label_Title").GetComponent<UILabel>().KeyLoc);
            // While the offers are open, the banner's offers button is hidden.
            Assert.False(Get<GameObject>(banner, "_promosOffersButton").activeSelf);

            // Starting to leave clears the pages after one frame and shows the button again.
            offers.SendMessage("onSwitchStartExit");
            PlayerLoop.Frame();
            Assert.Empty(grid.GetComponentsInChildren<PromoItem>());
            Assert.True(Get<GameObject>(banner, "_promosOffersButton").activeSelf);
        }
    }
}

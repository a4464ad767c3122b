/*
 * Tests for how scripted tutorials start and behave on a mission level with its HUD. The
 * constructor boots the game, builds the menu navigation and gives one air support supply. Each
 * test then opens a level, sets the global flags that mark tutorials or maps as done, and builds a
 * TutoInstantiator with the tutorial prefabs it may choose from. The frame loop then runs, and the
 * test checks which popup, narrative line or log entry appears. Picked removes the TutoManager it
 * finds, so several choices can be checked one after another in one test.
 */
using System.Collections.Generic;
using UnityEngine;
using Valbezo;
using Valbezo.Game;
using Xunit;
using static Game.Tests.MenuScene;
using static Game.Tests.ScriptedTutorialScene;

namespace Game.Tests
{
    // What every scripted tutorial rests on, over a mission level with its HUD: the TutoInstantiator's choice of
    // tutorial, the hand-over to the next one, the tutorial clock and narrative line under the pause, the popups'
    // back key, and the air support's tutorial crates.
    public class ScriptedTutorialTests : GameTest
    {
        public ScriptedTutorialTests()
        {
            Host.Boot.Start();
            Navigation();
            Shop.Instance.GetShopItem(StaticGameData.airSupportSupplies).Give(1, false); // no free air support popup
        }

        /// <summary>
        /// Every level opens with the endless victory condition, so no test can end by winning its
        /// waves.
        /// </summary>
        private static void Level(string map)
        {
            MissionScene.Open(map, WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, 0, true);
        }

        /// <summary>
        /// Stores true under a global key. The key is either a tutorial's finish flag or a map name
        /// joined to a mission enum's name, which marks that map as won.
        /// </summary>
        private static void Flag(string flag)
        {
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, flag, true);
        }

        private static void EquipTheMachineGun()
        {
            Shop.Instance.GetShopItem("PowerMachineGun").Give(1, false);
            MissionVariables.EquippedDoubleLongPressWeapon = AbstractWeapon.EWeapon.E_MACHINEGUN;
        }

        private static BriefScreenEvents PausePanel() => Get<UIPanel>(HUDInGameBFFControl.Instance, "_pausePanel").GetComponent<BriefScreenEvents>();

        // The tutorial the level's TutoInstantiator starts, if any (then taken away for the next case).
        private static string Picked(string map, bool tutoMission = false)
        {
            // The current level name is a private static, set by reflection, so the instantiator
            // reads the map under test without a scene load.
            SetStatic(typeof(LoadingSceneManager), "_sCurLevelName", map);
            MissionVariables.Instance.nextMission = tutoMission ? WaveManager.EMission.E_MISSION_TUTO : WaveManager.EMission.E_MISSION_EASY;
            // All four candidate prefabs are offered on every call, so the result shows the
            // instantiator's own choice among them.
            Instantiator(Tutorial<TutoDedeLaBraise>("_tutoDedeLaBraisePrefab"), Tutorial<TutoMachineGun>("_tutoMachineGunPrefab"),
                Tutorial<TutoFirstMission>("_tutoFirstMissionPrefab"), Tutorial<TutoCover>("_tutoCoverPrefab"));
            TutoManager picked = (TutoManager)Object.FindObjectOfType(typeof(TutoManager));
            if (picked == null)
            {
                return null;
            }
            // The found tutorial is destroyed at once, so the next call's FindObjectOfType cannot
            // return it again.
            Object.DestroyImmediate(picked.gameObject);
            return picked.GetType().Name;
        }

        [Fact]
        public void TheInstantiatorStartsTheIntroUntilItsMapIsWonTheMachineGunLessonWhereverItIsEquippedAndNothingWhenTutorialsAreOff()
        {
            // A level must be open before Picked, because the instantiator works inside the
            // mission scene.
            Level("Map_04b");
            Assert.Equal("TutoDedeLaBraise", Picked("Map_04b"));
            // The flag key is "Map_04b" joined to the enum's name, which marks that map as won on
            // the easy mission. After that the intro is no longer chosen there.
            Flag("Map_04b" + WaveManager.EMission.E_MISSION_EASY);
            Assert.Null(Picked("Map_04b"));

            // Once the machine gun is bought and equipped on the double long press, Map_06a
            // teaches it. On Map_05a the cover lesson wins instead.
            EquipTheMachineGun();
            Assert.Equal("TutoMachineGun", Picked("Map_06a"));
            Assert.Equal("TutoCover", Picked("Map_05a")); // the map's own lesson first
            Flag("hasFinishTutoMachineGun");
            Assert.Null(Picked("Map_06a"));

            // Asking for a tutorial mission on a map that has none starts nothing and logs the
            // attempt.
            Assert.Null(Picked("Map_05a", true)); // a tutorial mission is only Map_01's or Map_02a's
            Assert.Contains("[TutoInstantiator] Attempting to launch a Tuto mission on Map_05a!", Log.ToString());
            Assert.Equal("TutoFirstMission", Picked("Map_01", true));

            // The debug override switches every tutorial off, even the first mission on Map_01.
            BuildConfigVariables.Instance.SetOverrideVariable("com.valbezo.game.debug.DeactivateTuto", "true");
            Assert.Null(Picked("Map_01", true));
        }

        [Fact]
        public void AfterTheIntroAnEquippedMachineGunIsTaughtBeforeTheWavesAndTheGoodbye()
        {
            // With the cover and visibility lessons marked done, the only candidates left are the
            // intro, the machine gun lesson and the goodbye.
            Flag("hasFinishTutoCover");
            Flag("hasFinishTutoVisibilityAndDestructible");
            EquipTheMachineGun();
            Level("Map_04b");
            Instantiator(Tutorial<TutoDedeLaBraise>("_tutoDedeLaBraisePrefab"), Tutorial<TutoMachineGun>("_tutoMachineGunPrefab"),
                Tutorial<TutoGoodBy>("_tutoGoodByPrefab"));
            MissionScene.WaitUntilReady();
            // 5 * 30 + 2 frames, five seconds at 30 frames a second plus two, are run before the
            // intro's popup is closed.
            PlayerLoop.Run(5 * 30 + 2);
            Ok();

            Assert.NotNull(Shown<TutoMachineGun>());
            Assert.Null(Shown<TutoGoodBy>());
            // The machine gun lesson takes over from the intro before any wave is sent, and the
            // goodbye waits for it.
            Assert.False(WaveManager.Instance.FirstWaveHasBeenLaunched);
        }

        [Fact]
        public void WhileTheGameIsPausedTheTutorialWaitsAndHidesItsLineAndTheBackKeyClosesItsPopup()
        {
            Flag("hasFinishTutoCover");
            Flag("hasFinishTutoVisibilityAndDestructible");
            Flag("hasFinishTutoMachineGun");
            Level("Map_04b");
            Instantiator(Tutorial<TutoDedeLaBraise>("_tutoDedeLaBraisePrefab"), Tutorial<TutoGoodBy>("_tutoGoodByPrefab"));
            MissionScene.WaitUntilReady();
            // The game is paused two seconds in. Ten seconds of frames under the pause must not
            // bring the popup, which shows that the tutorial's clock stops.
            PlayerLoop.Run(2 * 30);
            HUDInGameBFFControl.Instance.PauseButtonClick();
            PlayerLoop.Run(10 * 30);
            Assert.Null(Shown<PopupTuto>());
            PausePanel().onStartGame();
            RunUntilResumed();
            // After resuming, 2 * 30 + 25 frames still show no popup, but 10 more do. So the wait
            // goes on from where the pause stopped it.
            PlayerLoop.Run(2 * 30 + 25);
            Assert.Null(Shown<PopupTuto>());
            PlayerLoop.Run(10);
            Assert.NotNull(Shown<PopupTuto>());

            // Escape closes the tutorial popup and does not leave the game paused.
            PlayerLoop.KeyDown(KeyCode.Escape);
            PlayerLoop.Run(5);
            Assert.Null(Shown<PopupTuto>());
            Assert.False(InGameScene.Paused);
            NarrativeText line = Shown<NarrativeText>();
            Assert.Equal("_narrativeTextGoodBy", Narrative());
            HUDInGameBFFControl.Instance.PauseButtonClick();
            PlayerLoop.Run(20);
            // A narrative line on screen is hidden while the pause panel is up and shown again
            // once play resumes.
            Assert.False(line.gameObject.activeSelf);
            PausePanel().onStartGame();
            RunUntilResumed();
            Assert.True(line.gameObject.activeSelf);
        }

        private static void RunUntilResumed()
        {
            // Waits at most 60 frames for the resume, so a pause that never ends fails the assert
            // instead of looping forever.
            for (int i = 0; i < 60 && InGameScene.Paused; i++)
            {
                PlayerLoop.Frame();
            }
            Assert.False(InGameScene.Paused);
        }

        [Fact]
        public void ANarrativeLineSitsBesideTheHudOnItsSideAndFadesOutOnceItsTimeIsUp()
        {
            // With the controls on the right, the narrative line is expected on the other side,
            // beside the HUD.
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_SETTINGS, "ScreenControl", "Right");
            Level("Map_06a");
            KeyValuePair<string, GameObject> goodbye = Tutorial<TutoGoodBy>("_tutoGoodByPrefab");
            object info = Get<object>(goodbye.Value.GetComponent<TutoGoodBy>(), "_narrativeTextGoodBy");
            // The goodbye's narrative info is given a 2 second display time by reflection, so the
            // fade can be timed.
            Set(info, "duration", true);
            Set(info, "displayDuration", 2f);
            MissionScene.WaitUntilReady();
            Object.Instantiate(goodbye.Value);
            PlayerLoop.Run(5);

            HUDInGameBFFControl hud = HUDInGameBFFControl.Instance;
            UILabel label = Get<UILabel>(Shown<NarrativeText>(), "_label");
            Assert.Equal(UIWidget.Pivot.BottomRight, label.pivot);
            // The label's parent sits 40 units left of the HUD rect and 40 units above the bottom
            // of the screen.
            Assert.Equal(new Vector3(hud.HUDRect.xMin - 40f, hud.ScreenRect.yMin + 40f, 0f), label.transform.parent.localPosition);
            Assert.Equal(1f, label.alpha);
            // After 5 + 60 frames, past the 2 s display, a TweenAlpha fades the line. Once 35 more
            // frames have run, the alpha is 0 and the tween is gone.
            PlayerLoop.Run(2 * 30);
            Assert.NotNull(Shown<NarrativeText>().GetComponent<TweenAlpha>());
            PlayerLoop.Run(35);
            Assert.Equal(0f, label.alpha);
            Assert.Null(Shown<NarrativeText>().GetComponent<TweenAlpha>());
        }

        [Fact]
        public void TheTutorialCratesAreOnlyMadeAndDroppedInAScriptedMission()
        {
            // Map_05b is opened without a scripted tutorial mission, so the air support makes no
            // tutorial crates and refuses a tutorial drop.
            Level("Map_05b");
            AirSupportManager air = AirSupport();
            PlayerLoop.Frame();
            Assert.Null(TutoCrate("Health"));

            air.LaunchAirSupport(AirSupportManager.EDropType.E_DROP_TYPE_CRATE_TUTO);
            Assert.False(air.LaunchedOrWaiting);
            Assert.Contains("[AirSupportManager] Attempting to launch a tuto air support not in tuto! aborting.", Log.ToString());
        }
    }
}

/*
 * Tests the weapon tutorials from start to end, on the weapon tests' battlefield. Mission adds
 * what a real level adds: the loading manager, a WaveManager with a pool of 100-point soldiers,
 * score and goodies managers, pooled audio, a dressed HUD and a TutoInstantiator. Each test arms
 * the weapons it needs and then plays the lesson: it waits on the game clock, closes popups with
 * Ok and acts with taps, presses, slides or kills. After each step it checks the narrative key on
 * screen. Together the asserts trace each tutorial's order of steps, when the first wave is
 * launched and which flags, purchases and loadout remain at the end.
 */
using System.Collections.Generic;
using UnityEngine;
using Valbezo;
using Valbezo.Game;
using Xunit;
using static Game.Tests.ScriptedTutorialScene;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    // The scripted tutorials that teach a weapon, on the battlefield of the weapon tests with what a mission level
    // adds: the HUD (where popups and narrative lines go), the WaveManager with its soldiers, the camera's
    // controllers and the TutoInstantiator of the level. Popups are closed with their OK button; gestures are real,
    // the two-finger ones raised as the input controller raises them.
    public class ScriptedTutorialWeaponTests : BattleTest
    {
        public ScriptedTutorialWeaponTests()
        {
            Battlefield();
            MenuScene.Navigation();
            // The camera controller and the touch input controller are added to the camera,
            // because the crate lesson checks CameraController.Instance and the gestures go
            // through the input controller.
            Camera.gameObject.AddComponent<CameraController>();
            Camera.gameObject.AddComponent<TouchInputController>();
            Shop.Instance.GetShopItem(StaticGameData.airSupportSupplies).Give(1, false); // no free air support popup
        }

        /// <summary>
        /// Builds the mission scene in the order its parts are used. The level name is set before
        /// the loading manager exists. The soldier prefab is made before the WaveManager pools it.
        /// The HUD is made inactive and switched on only once dressed. The tutorials are
        /// instantiated last, when everything they drive is in place.
        /// </summary>
        private void Mission(string level, params KeyValuePair<string, GameObject>[] tutorials)
        {
            GameTest.SetStatic(typeof(LoadingSceneManager), "_sCurLevelName", level);
            MenuScene.Make<LoadingSceneManager>("LoadingScreen", true);
            GameObject soldier = Prefab("Soldier", typeof(Character), typeof(SphereCollider), typeof(CharacterControllerWalking),
                typeof(CharacterControllerShooting), typeof(CharacterControllerSimpleDeath), typeof(CharacterControllerEndGame));
            // The soldier's model is a child carrying an Animation, under the pooled soldier
            // prefab.
            Prefab("CHA_Soldier01", typeof(Animation)).transform.parent = soldier.transform;
            soldier.GetComponent<Character>().hitPointProperties = new HittableProperties { maxHitPoint = 100, hitPoint = 100 };
            Scene<WaveManager>("WaveManager", waves =>
            {
                // Four soldiers are pooled, and every mission is set to endless, so killing them
                // never ends the level while a lesson runs.
                Set(waves.GetComponent<CharacterPoolManager>(), "_characterPools", new List<Pool> { new Pool { Prefab = soldier, PoolSize = 4 } });
                waves.missions.ForEach(mission => mission.victoryCondition = WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS);
            });
            MenuScene.Make<ScoreManager>("ScoreManager", true);
            MenuScene.Make<WarGoodiesManager>("WarGoodiesManager", true);
            Scene<AudioManager>("AudioManager", audio => SetPool(audio, "audioSourcePool", Prefab("Sound", typeof(AudioSource))).AutoGrowablePool = true);
            HUDInGameBFFControl hud = MenuScene.Make("HUD", false, typeof(HUDInGameBFFControl), typeof(HUDInGameOnScreenIcons)).GetComponent<HUDInGameBFFControl>();
            DressHud(hud);
            hud.gameObject.SetActive(true);
            // One frame runs with the HUD active, and only then is the camera rect reset. This way
            // the reset comes after the HUD has started.
            PlayerLoop.Frame();
            Camera.rect = new Rect(0f, 0f, 1f, 1f); // the finger aims at the whole screen, not the view beside the HUD
            Instantiator(tutorials);
        }

        private static bool WaveLaunched() => WaveManager.Instance.FirstWaveHasBeenLaunched;

        // A soldier the WaveManager sends on the field, and its death.
        private static Character Enemy()
        {
            // Takes a trooper from the WaveManager's pool and puts it on its walking controller,
            // so it enters the field as a sent soldier would.
            Character soldier = WaveManager.Instance.GetACharacter(Character.ECharacterType.E_CHAR_TYPE_TROOPER).GetComponent<Character>();
            soldier.controller.SetNextController<CharacterControllerWalking>();
            return soldier;
        }

        private static void Kill(Character soldier)
        {
            // 1000 damage at least, far over the 100 hit points every pooled soldier has, so one
            // hit kills it. The 1.1 s wait lets the tutorial see the death.
            soldier.Hit(new DamageProperties { DamageMin = 1000, DamageMax = 1000, ammoType = AmmoType.E_NORMAL });
            Wait(1.1f);
        }

        [Fact]
        public void TheFirstMissionTeachesTheBunkerTheRifleThenTheMortarsLongPressThenCallsAFreeNapalmStrike()
        {
            // The tutorial mission must be the next mission before Mission, or the instantiator
            // would not start the first mission's tutorial.
            MissionVariables.Instance.nextMission = WaveManager.EMission.E_MISSION_TUTO;
            Mission("Map_01", Tutorial<TutoFirstMission>("_tutoFirstMissionPrefab"));
            Object.Instantiate(LobbingPrefab<WeaponMortar>("Mortar"));
            AirSupportManager air = AirSupport();
            MissionScene.WaitUntilReady();
            Wait(0.2f);
            Ok();
            Assert.Equal("_narrativeTextDefendBunker", Narrative());
            // The first wave waits for the bunker lesson and is launched only about 5.2 s later.
            Assert.False(WaveLaunched());
            Wait(5.2f);
            Assert.True(WaveLaunched());
            Ok();
            Assert.Equal("_narrativeTextFindFirstEnemy", Narrative());

            // The first kill moves the rifle lesson to more enemies, and the second kill opens the
            // mortar's long press.
            Kill(Enemy());
            Assert.Equal("_narrativeTextMoreEnemiesRifle", Narrative());
            Kill(Enemy());
            Ok();
            Assert.Equal("_narrativeTextLoadLongPress", Narrative());
            // The press is held 1.5 s to load the mortar, then released. The shell needs 3 s to
            // land before the hit line shows.
            Press(new Vector3(50f, 0f, 20f));
            Wait(1.5f);
            Assert.Equal("_narrativeTextLongPressLoaded", Narrative());
            Release();
            Wait(3f);
            Assert.Equal("_narrativeTextLongPressHasHit", Narrative());
            Character last = Enemy();
            Wait(5f);
            Assert.Equal("_narrativeTextMoreEnemiesMortar", Narrative());

            Kill(last);
            Assert.Equal("_narrativeTextWellDoneMortar", Narrative());
            Wait(3.1f);
            Ok();
            Assert.Equal("_narrativeTextAirSupport", Narrative());
            // The free air strike is not called when its line first shows, but within the next 1.1
            // s.
            Assert.False(air.LaunchedOrWaiting);
            Wait(1.1f);
            Assert.True(air.LaunchedOrWaiting);
            Kill(Enemy());
            Assert.Equal("_narrativeTextLastEnemies", Narrative());

            // From the result screen: the napalm is the player's, the loadout is set, the second mission loads.
            TutoManager.Instance.ResultScreenAction();
            Assert.False(TutoManager.ShouldLaunchTutoMission1);
            Assert.True(Shop.Instance.GetShopItem("PowerNapalm").IsOwned);
            Assert.Equal(new[] { AbstractWeapon.EWeapon.E_SIMPLERIFLE, AbstractWeapon.EWeapon.E_MORTAR, AbstractWeapon.EWeapon.E_NAPALM, AbstractWeapon.EWeapon.E_NONE },
                new[] { MissionVariables.EquippedTapWeapon, MissionVariables.EquippedLongPressWeapon, MissionVariables.EquippedDoubleFingerSlideWeapon, MissionVariables.EquippedDoubleLongPressWeapon });
            Assert.Equal(WaveManager.EMission.E_MISSION_TUTO, MissionVariables.Instance.nextMission);
            PlayerLoop.Run(3);
            Assert.Equal("Map_02a", Application.loadedLevelName);
        }

        // A two-finger slide, raised as the input controller raises it, the one finger going down where it starts.
        private void Slide(Vector3 from, Vector3 to)
        {
            // The slide events are raised by hand between Press and Release, in the order begin,
            // move, end, with the finger moved to the end point before the move.
            InGameInputController.SlidingEvents slide = InGameInputController.Instance.weaponDoubleSlideEvents;
            Press(from);
            slide.Begin();
            Hover(to);
            slide.Move();
            slide.End();
            Release();
        }

        [Fact]
        public void TheSecondMissionOpensOnAFakeBriefThenTeachesTheNapalmThenEachTutorialCrateInTurn()
        {
            MissionVariables.Instance.nextMission = WaveManager.EMission.E_MISSION_TUTO;
            // The second mission needs the napalm for its lesson and the rifle for the kill that
            // follows.
            Mission("Map_02a", Tutorial<TutoSecondMission>("_tutoSecondMissionPrefab"));
            Object.Instantiate(TrailPrefab<WeaponNapalm>("Napalm"));
            Object.Instantiate(RiflePrefab());
            AirSupport();
            List<string> rewards = new List<string>();
            // Every crate reward earned is recorded as the crate's name and reward type, in order.
            Crate.RewardHasBeenEarnedEvent += (crate, reward, amount) => rewards.Add(crate.name + " " + reward);
            PlayerLoop.Frame();
            BriefScreenEvents brief = Get<UIPanel>(HUDInGameBFFControl.Instance, "_pausePanel").GetComponent<BriefScreenEvents>();
            MissionScene.WaitUntilReady();
            Wait(1f);
            // The second mission starts on a brief used as a pause: the game is paused, the title
            // is Briefing, there is no surrender button and no narrative line. The bunker already
            // stands at 0.9 of its hit points.
            Assert.True(InGameScene.Paused);
            Assert.True(brief.gameObject.activeSelf);
            Assert.Equal("Briefing", brief.missionTitle.KeyLoc);
            Assert.False(brief.surrenderButton.activeSelf);
            Assert.Equal(0.9f, Bunker.Instance.hitPointProperties.HitPointRatio, 3);
            Assert.Null(Narrative());

            brief.onStartGame();
            PlayerLoop.Run(20);
            Assert.Equal("_narrativeTextNewWeapon", Narrative());
            Wait(5f);
            Ok();
            Assert.Equal("_narrativeTextTutoNapalm", Narrative());
            // A slide from (0,0,40) to (40,0,40) with two fingers drops the napalm and ends the
            // lesson, and the waves are launched.
            Slide(new Vector3(0f, 0f, 40f), new Vector3(40f, 0f, 40f));
            Assert.Equal("_narrativeTextWellDoneNapalm", Narrative());
            Assert.True(WaveLaunched());

            Kill(Enemy());
            Assert.Equal("_narrativeTextAirSupport", Narrative());
            Wait(7f);
            // The crates are taught one at a time in this order. During the lesson the camera is
            // not clamped to its limits.
            foreach (string crate in new[] { "Health", "Dollar", "Ammo", "Golden" })
            {
                Ok();
                Assert.Equal("_narrativeTextCrate" + crate, Narrative());
                Assert.False(CameraController.Instance.ClampInLimits);
                // Golden is tapped first on every turn, and the record shows it earned only once,
                // at the end. On its own turn the first tap already opens it.
                Tap(TutoCrate("Golden").transform.position); // the others stay out of reach until their turn
                Wait(0.5f);
                Tap(TutoCrate(crate).transform.position);
                Wait(3.2f);
            }
            Assert.Equal(new[] { "TutoCrateHealth(Clone) REWARD_TYPE_HEALTH", "TutoCrateDollar(Clone) REWARD_TYPE_DOLLARS",
                "TutoCrateAmmo(Clone) REWARD_TYPE_AMMO", "TutoCrateGolden(Clone) REWARD_TYPE_WAR_GOODIES" }, rewards);
            // Once the crate lesson ends, the camera is clamped to its limits again.
            Assert.True(CameraController.Instance.ClampInLimits);
            Ok();
            Assert.Equal("_narrativeTextLastEnnemies", Narrative());

            TutoManager.Instance.ResultScreenAction();
            // After the second mission the tutorial flag is cleared and the game goes back to the
            // main menu.
            Assert.False(TutoManager.ShouldLaunchTutoMission2);
            Assert.Equal("MainMenu", LoadingSceneManager.CurrentLevelName);
        }

        /// <summary>
        /// One mortar shot: the press is held 1.5 s to load, then released, and 3 s let the shell
        /// land.
        /// </summary>
        private void LobAt(Vector3 target)
        {
            Press(target);
            Wait(1.5f);
            Release();
            Wait(3f);
        }

        [Fact]
        public void TheVisibilityLessonTurnsARifleShotHiddenByAWallIntoAMortarShotThenHasTheBridgeShelled()
        {
            KeyValuePair<string, GameObject> lesson = Tutorial<TutoVisibilityAndDestructible>("_tutoVisibilityAndDestructiblePrefab");
            TutoVisibilityAndDestructible prefab = lesson.Value.GetComponent<TutoVisibilityAndDestructible>();
            // The lesson's crate prefab is replaced by a test crate that holds dollars, placed at
            // (60,0,0), so that a wall can hide it.
            Object.DestroyImmediate(Get<GameObject>(prefab, "_cratePrefab"));
            Set(prefab, "_cratePrefab", Crate("Crate"));
            Set(prefab, "_cratePattern", Pattern(CratePattern.ERewardType.REWARD_TYPE_DOLLARS));
            Vector3 crate = new Vector3(60f, 0f, 0f);
            Set(prefab, "_cratePosition", crate);
            Mission("Map_03a", lesson);
            Object.Instantiate(RiflePrefab());
            Object.Instantiate(LobbingPrefab<WeaponMortar>("Mortar"));
            // A 2 unit thick wall at x = 30 on the static gameplay layer stands before the crate
            // at x = 60.
            GameObject wall = new GameObject("Wall", typeof(BoxCollider));
            wall.layer = LayerMask.NameToLayer("StaticGameplayObject");
            wall.transform.position = new Vector3(30f, 0f, 0f);
            wall.GetComponent<BoxCollider>().size = new Vector3(2f, 20f, 20f);
            DestroyableObjects bridge = Target(new Vector3(-40f, 0f, 30f));
            MissionScene.WaitUntilReady();
            // Lobbing at the bridge before its turn in the lesson does no damage.
            LobAt(bridge.transform.position); // not yet its turn
            Assert.Equal(0, Lost(bridge));

            Wait(2.6f);
            Ok();
            Assert.Equal("_narrativeTextVisibility", Narrative());
            // A rifle tap on the hidden crate is answered with the no-visibility line, and a
            // mortar shot over the wall completes the step.
            Tap(crate);
            Assert.Equal("_narrativeTextNoVisibility", Narrative());
            LobAt(crate);
            Assert.Equal("_narrativeTextWellDoneVisibility", Narrative());

            Wait(7f);
            Ok();
            Assert.Equal("_narrativeTextDestructible", Narrative());
            LobAt(bridge.transform.position);
            Assert.Equal("_narrativeTextWellDoneDestructible", Narrative());
            // The waves wait for about 2 s after the last step. By then the lesson has saved its
            // flag.
            Assert.False(WaveLaunched());
            Wait(2f);
            Assert.True(Done("hasFinishTutoVisibilityAndDestructible"));
            Assert.True(WaveLaunched());
        }

        [Fact]
        public void TheMachineGunLessonFollowsTheGunsFireThenSavesItsFlagAndHandsOverToTheGoodbye()
        {
            // The machine gun is bought and equipped, and the earlier lessons are marked done, so
            // Map_06a starts the machine gun lesson.
            Shop.Instance.GetShopItem("PowerMachineGun").Give(1, false);
            MissionVariables.EquippedDoubleLongPressWeapon = AbstractWeapon.EWeapon.E_MACHINEGUN;
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTutoCover", true);
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTutoVisibilityAndDestructible", true);
            Mission("Map_06a", Tutorial<TutoMachineGun>("_tutoMachineGunPrefab"), Tutorial<TutoGoodBy>("_tutoGoodByPrefab"));
            Object.Instantiate(MachineGunPrefab());
            MissionScene.WaitUntilReady();
            // The popup has not shown at 4.9 s but has by 5.1 s, so it is opened about 5 s after
            // the mission is ready.
            Wait(4.9f);
            Assert.Null(Shown<PopupTuto>());

            Wait(0.2f);
            Ok();
            Assert.Equal("_narrativeTextMachineGun", Narrative());
            Hover(new Vector3(40f, 0f, 20f));
            // The double long press is begun over (40,0,20) and finishes loading a second later.
            // The drag line follows.
            InGameInputController.Instance.weaponDoubleLongPressEvents.Begin();
            Wait(1f);
            InGameInputController.Instance.weaponDoubleLongPressEvents.FinishLoading();
            Wait(0.2f);
            Assert.Equal("_narrativeTextDragMachineGun", Narrative());
            // A tap a few units away stops the gun. The lesson saves its flag only 5.1 s later,
            // and then hands over to the goodbye with the waves launched.
            Tap(new Vector3(46f, 0f, 20f));
            Assert.Equal("_narrativeTextMachineGunStopped", Narrative());
            Assert.False(Done("hasFinishTutoMachineGun"));

            Wait(5.1f);
            Assert.True(Done("hasFinishTutoMachineGun"));
            Assert.NotNull(Shown<TutoGoodBy>());
            Assert.True(WaveLaunched());
        }
    }
}

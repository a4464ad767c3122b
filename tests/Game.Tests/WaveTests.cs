/*
 * Drives missions through WaveManager on a battlefield with eight trench places, checking
 * spawning, pacing, wave order and how a mission ends. The constructor records each mission event
 * as a string in _events, so tests can assert the exact order of finish, rescue, continue and
 * surrender notices. Helpers either kill every soldier or lose the bunker at once; most tests then
 * run a set number of frames and count soldiers, free trench places or events.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class WaveTests : MissionTest
    {
        /// <summary>
        /// Filled in the order the events are raised; assertions compare it as a whole sequence or
        /// by index.
        /// </summary>
        private readonly List<string> _events = new List<string>();

        public WaveTests()
        {
            AddBattlefield(8);
            WaveManager.MissionHasFinishedEvent += (victory, mission) => _events.Add("finished " + victory);
            WaveManager.RescueTeamHasStartedEvent += (victory, mission) => _events.Add("rescue team");
            WaveManager.RescueTeamHasFinishedEvent += (victory, mission) => _events.Add("rescue team over");
            WaveManager.MissionHasReallyFinishedEvent += (victory, mission) => _events.Add("really finished " + victory);
            WaveManager.MissionHasBeenSurrendered += () => _events.Add("surrendered");
            WaveManager.ContinueHasBeenUsedEvent += () => _events.Add("continue");
            WaveManager.ContinueHasBeenUsedAndFreezeDelayHavePassedEvent += () => _events.Add("unfrozen");
        }

        /// <summary>
        /// Deals 1000 normal damage to every soldier currently out; the tests then expect them all
        /// gone.
        /// </summary>
        private static void KillAll()
        {
            foreach (Character soldier in Soldiers())
            {
                soldier.Hit(Damage(1000, AmmoType.E_NORMAL));
            }
        }

        /// <summary>
        /// Starts an endless mission with one Single wave, kills the bunker with one point of
        /// damage and runs a frame so the defeat is handled before events are checked.
        /// </summary>
        private void LoseTheBunker()
        {
            SendSoldiers(WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, "Single");
            TheBunker.Kill(Damage(1, AmmoType.E_NORMAL));
            PlayerLoop.Frame();
        }

        [Fact]
        public void TheMissionListHasOneDescriptionAMission()
        {
            // The mission list must hold exactly the easy, hard and tutorial types, in that order.
            List<WaveManager.EMission> missions = Prefab("WaveManager", typeof(WaveManager)).GetComponent<WaveManager>().missions.ConvertAll(mission => mission.missionType);
            Assert.Equal(new[] { WaveManager.EMission.E_MISSION_EASY, WaveManager.EMission.E_MISSION_HARD, WaveManager.EMission.E_MISSION_TUTO }, missions);
        }

        [Fact]
        public void TheFirstWaveOfTheLoadedPatternComesOnceTheSceneIsReady()
        {
            int ready = 0;
            WaveManager.SceneIsReadyEvent += () => ready++;
            AddWaveManager(WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, new[] { "Ranks" }, new string[0]);
            Open();

            // The scene must become ready between frames 60 and 64 with no enemy yet active; three
            // more frames bring the first rank of two, and the ready event is raised only once.
            Assert.InRange(RunUntil(() => ready > 0, 100), 60, 64);
            Assert.Empty(WaveManager.Instance.ActiveEnnemies);
            PlayerLoop.Run(3);
            Assert.Equal(2, Soldiers().Length);
            Assert.Equal(1, ready);
        }

        [Fact]
        public void AWaveSendsItsRanksAtItsPaceSideBySideThenFreesItsSpawnPoint()
        {
            SendSoldiers(WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, "Ranks");
            Character[] rank = Soldiers();
            Assert.Equal(2, rank.Length);
            // Soldiers of one rank stand 1.5 units apart, compared to three decimals.
            Assert.Equal(1.5f, (rank[0].transform.position - rank[1].transform.position).magnitude, 3);
            SpawnPoint spawnPoint = Object.FindObjectOfType(typeof(SpawnPoint)) as SpawnPoint;
            Assert.Equal(SpawnPoint.ESpawnPointState.E_SPAWN_POINT_STATE_SPAWNING, spawnPoint.SpawnPointState);

            // 28 frames bring the second rank, for four soldiers; 30 more leave the spawn point
            // idle and four of the eight trench places taken.
            PlayerLoop.Run(28);
            Assert.Equal(4, Soldiers().Length);
            PlayerLoop.Run(30);
            Assert.Equal(SpawnPoint.ESpawnPointState.E_SPAWN_POINT_STATE_IDLE, spawnPoint.SpawnPointState);
            Assert.Equal(4, Trench.AvailablePositionCount);
        }

        [Fact]
        public void AWaveLaunchedWhileTheSpawnPointIsBusyWaitsForItAndLosesTheRanksDueMeanwhile()
        {
            // With the Timed pattern, only four soldiers are out after 80 frames and six after 20
            // more; ranks due while the spawn point was busy are not added.
            SendSoldiers(WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, "Timed");
            PlayerLoop.Run(80);
            Assert.Equal(4, Soldiers().Length);
            PlayerLoop.Run(20);
            Assert.Equal(6, Soldiers().Length);
        }

        [Fact]
        public void AWaveWhoseUnitsAreAllOutEndsOnceAndSendsNoMoreRanks()
        {
            Wave wave = Wave.DefaultWave(); // ten soldiers, ranks of three, a rank every half second
            List<int> ranks = new List<int>();
            int ends = 0;
            wave.WaveSpawnEvent += (sender, count) => ranks.Add(count);
            wave.WaveEndEvent += sender => ends++;
            wave.Start();
            // The wave is updated directly for 120 frames, without the player loop.
            for (int frame = 0; frame < 120; frame++)
            {
                wave.Update();
            }
            // Ten soldiers in ranks of three give 3, 3, 3 and a last rank of 1; the end is raised
            // once and no rank follows it.
            Assert.Equal(new[] { 3, 3, 3, 1 }, ranks);
            Assert.Equal(1, ends);
        }

        [Fact]
        public void AWaveLeftWaitingWhenTheMissionIsLeftDoesNotHoldTheNextMissionsSpawnPoint()
        {
            // Setting the private static level name to Map_01 makes the loading scene start from
            // that map before Map_02a is loaded.
            SetStatic(typeof(LoadingSceneManager), "_sCurLevelName", "Map_01");
            MenuScene.Make<LoadingSceneManager>("LoadingScreen", true);
            Node<ScoreManager>("ScoreManager", Vector3.zero);
            SendSoldiers(WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, "Timed");
            PlayerLoop.Run(40); // the second wave waits for the busy spawn point

            // The next map is loaded while the earlier second wave still waits; 60 frames after
            // the new mission starts, five soldiers must be out.
            Load("Map_02a");
            AddBattlefield(8);
            Node<Terrain>("Terrain", Vector3.zero);
            SendSoldiers(WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, new[] { "Single" }, new[] { "Single" });
            PlayerLoop.Run(60);
            Assert.Equal(5, Soldiers().Length);
        }

        [Fact]
        public void NoSoldierIsSentToAZoneThatADestroyedPathCutOff()
        {
            SendSoldiers(WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, new[] { "Single" }, new[] { "Single" });
            // The hill path is destroyed and the first soldiers are killed; 40 frames later no
            // soldier is out and all eight trench places are free.
            Hill.DestroyThisPath();
            KillAll();
            PlayerLoop.Run(35);

            PlayerLoop.Run(5);
            Assert.Empty(Soldiers());
            Assert.Equal(8, Trench.AvailablePositionCount);
        }

        [Fact]
        public void TheMissionsCharacterOverridesSetTheStartHitPointsAndSpeedOfThePooledSoldiers()
        {
            WaveManager waves = AddWaveManager(WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, new[] { "Single" }, new string[0]);
            // The easy entry sets 40 start hit points and speed 5, and the hard entry listed
            // before it sets 1 hit point for E_MISSION_HARD only; the soldier here must get 40.
            WaveManager.OverridableCharacterAttributes easy = new WaveManager.OverridableCharacterAttributes { useStartHpOverride = true, startHpOverride = 40, useSpeedOverride = true };
            Set(easy.speedPropertiesOverride, "_speed", 5f);
            WaveManager.OverridableCharacterAttributes hard = new WaveManager.OverridableCharacterAttributes { overrideForMission = WaveManager.EMission.E_MISSION_HARD, useStartHpOverride = true, startHpOverride = 1 };
            Set(waves, "CharacterOverridedAttributes", new List<WaveManager.OverridableCharacterAttributes> { hard, easy });
            Open();
            PlayerLoop.Run(65);

            Character soldier = Soldiers()[0];
            Assert.Equal(40, soldier.hitPointProperties.hitPoint);
            PlayerLoop.Run(30);
            // After 30 more frames the soldier's z position must equal 5, compared with no
            // decimals.
            Assert.Equal(5f, soldier.transform.position.z, 0);
        }

        [Fact]
        public void TheNextWaveComesOnlyOnceNobodyIsLeft()
        {
            // The Cleared wave's two soldiers stay alone for 150 frames; only after they die does
            // the next wave send one walking soldier.
            SendSoldiers(WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, "Cleared");
            Assert.Equal(2, Soldiers().Length);
            PlayerLoop.Run(150);
            Assert.Equal(2, Soldiers().Length);

            KillAll();
            PlayerLoop.Run(35);
            Assert.Single(Soldiers());
            Assert.Equal(typeof(CharacterControllerWalking), Soldiers()[0].controller.GetCurrentControllerType());
        }

        [Fact]
        public void TheStartCategoriesComeInTurnAndClearingTheLastWaveWinsTheMissionOnceTheCutsceneIsPlayed()
        {
            // With END_START_WAVE, each of two clearings brings exactly one soldier, and no
            // mission event is raised before the last wave is cleared.
            SendSoldiers(WaveManager.EVictoryCondition.E_VICTORY_CONDITION_END_START_WAVE, "Cleared", "Last");
            for (int wave = 0; wave < 2; wave++)
            {
                KillAll();
                PlayerLoop.Run(35);
                Assert.Single(Soldiers());
            }
            PlayerLoop.Run(30);
            Assert.Empty(_events);

            // Clearing the last wave raises the victory within 32 frames and marks the mission
            // finished; the final notice follows only after another 32 frames.
            KillAll();
            PlayerLoop.Run(32);
            Assert.Equal(new[] { "finished True" }, _events);
            Assert.True(WaveManager.Instance.MissionIsFinished);
            PlayerLoop.Run(32);
            Assert.Equal(new[] { "finished True", "really finished True" }, _events);
        }

        [Fact]
        public void ALostBunkerEndsTheMissionWhenTheRescueTeamTimeIsOver()
        {
            LoseTheBunker();
            // A lost bunker raises the defeat and starts the rescue team in the same step; 61
            // frames later the rescue ends and the defeat becomes final.
            Assert.Equal(new[] { "finished False", "rescue team" }, _events);
            Assert.True(WaveManager.Instance.WaitingForRescueTeam);

            PlayerLoop.Run(61);
            Assert.Equal(new[] { "finished False", "rescue team", "rescue team over", "really finished False" }, _events);
        }

        [Fact]
        public void AContinueRevivesTheBunkerAndFreezesTheFightForAWhile()
        {
            LoseTheBunker();
            // Continue restores 300 hit points and reopens the mission; the unfreeze comes between
            // frames 59 and 61, the rescue end is never raised, and a second loss becomes the
            // fifth event.
            WaveManager.Instance.Continue();
            Assert.Equal(300, TheBunker.hitPointProperties.hitPoint);
            Assert.False(WaveManager.Instance.MissionIsFinished);
            Assert.Equal("continue", _events[2]);

            PlayerLoop.Run(59);
            Assert.DoesNotContain("unfrozen", _events);
            PlayerLoop.Run(2);
            Assert.Equal("unfrozen", _events[3]);
            Assert.DoesNotContain("rescue team over", _events);
            TheBunker.Kill(Damage(1, AmmoType.E_NORMAL));
            PlayerLoop.Frame();
            Assert.Equal("finished False", _events[4]);
        }

        [Fact]
        public void AContinueIsRefusedUnlessTheMissionIsLost()
        {
            SendSoldiers(WaveManager.EVictoryCondition.E_VICTORY_CONDITION_END_START_WAVE, "Last");
            // Both calls to Continue, one before the end and one after a victory, are refused:
            // only the victory event is recorded, and each refusal writes its own log line.
            WaveManager.Instance.Continue();
            KillAll();
            PlayerLoop.Run(32);
            WaveManager.Instance.Continue();

            Assert.Equal(new[] { "finished True" }, _events);
            Assert.Contains("continue an unfinished mission", Log.ToString());
            Assert.Contains("continue a victorious mission", Log.ToString());
        }

        [Fact]
        public void SurrenderingEndsTheMissionAsADefeatAtOnce()
        {
            SendSoldiers(WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, "Single");
            // Surrender raises its notice and the final defeat in the same call, with no rescue
            // team between them.
            WaveManager.Instance.SurrenderMission();
            Assert.Equal(new[] { "surrendered", "really finished False" }, _events);
        }
    }
}

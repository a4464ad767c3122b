/*
 * Drives ScoreManager through whole missions opened by MissionScene: targets are killed, frames
 * run, and the test then reads the score, the multiplier, the coins owned in the Shop and the keys
 * saved in UserSettings' ENV_GLOBAL. Missions end either by time (PlayUntilTheEnd waits for the
 * private end flag) or at once by surrender. Some tests seed UserSettings before opening the
 * mission, so that the end of the mission meets an earlier win, high score or medal.
 */
using System.Collections.Generic;
using UnityEngine;
using Valbezo;
using Valbezo.Game;
using Xunit;
using static Game.Tests.MenuScene;

namespace Game.Tests
{
    // The mission's score (ScoreManager): points for each kill times the kill-streak multiplier, coins from
    // crates, and what the end of a mission saves (win, XP and rank, high score, bonus coins, medals, totals).
    public class ScoreTests : GameTest
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so the game boots again before each one.
        /// </summary>
        public ScoreTests()
        {
            Host.Boot.Start();
        }

        private static void Kill(params Target[] targets)
        {
            foreach (Target target in targets)
            {
                // The targets die one after another, so each kill counts toward the streak in
                // order.
                target.Kill(null);
            }
        }

        private static Target[] Targets(int count, int points)
        {
            Target[] targets = new Target[count];
            for (int i = 0; i < count; i++)
            {
                targets[i] = Target.Make(points);
            }
            return targets;
        }

        /// <summary>
        /// The player's coins are the owned count of the Dollars shop item.
        /// </summary>
        private static int Coins() => Shop.Instance.GetShopItem("Dollars").OwnedCount;

        /// <summary>
        /// Asserts that the key exists, so a missing value fails the test here instead of reading
        /// as 0.
        /// </summary>
        private static int Saved(string key)
        {
            int value;
            Assert.True(UserSettings.Instance.GetStoredValue(EEnvDict.ENV_GLOBAL, key, out value));
            return value;
        }

        // Until the mission's end has been saved (the victory waits for the camera to reach the bunker).
        private static void PlayUntilTheEnd(ScoreManager score)
        {
            // Capped at 900 frames, so a mission that never ends fails the assertion below instead
            // of looping forever.
            for (int i = 0; i < 900 && !Get<bool>(score, "_hasProcessEndMission"); i++)
            {
                PlayerLoop.Frame();
            }
            Assert.True(Get<bool>(score, "_hasProcessEndMission"));
        }

        [Fact]
        public void AKillStreakRaisesTheMultiplierWhichFallsBackOnceTheStreakAndItsTimeAreOver()
        {
            ScoreManager score = MissionScene.Open("Map_03a", WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, 0);
            // With thresholds 2 and 4, the second kill raises the multiplier to 2 and the fourth
            // to 3: 10 + 10 at x1, then 20 + 20 at x2, which gives 60.
            Set(score, "killStreakThresholds", new List<int> { 2, 4 });
            List<int> multipliers = new List<int>();
            // Records each new multiplier in order; the test expects 2, 3 and then 1.
            score.MultiplierHasChangedEvent += (old, now) => multipliers.Add(now);
            MissionScene.WaitUntilReady();

            Kill(Targets(4, 10));
            // A 500-point target made with false adds nothing to NbPoints, as the total of 60
            // shows.
            Kill(Target.Make(500, false));
            Assert.Equal(10 + 10 + 20 + 20, score.NbPoints);
            Assert.Equal(3, score.CurrentMultiplier);

            PlayerLoop.Run(3 * 30); // the streak ends (2 s), the multiplier lasts 2 s more
            Assert.Equal(3, score.CurrentMultiplier);
            PlayerLoop.Run(2 * 30);
            Assert.Equal(1, score.CurrentMultiplier);
            Kill(Target.Make(10));
            // The multiplier is back to 1, so 60 + 10 = 70.
            Assert.Equal(70, score.NbPoints);
            Assert.Equal(new[] { 2, 3, 1 }, multipliers);
        }

        [Fact]
        public void ACrateOfCoinsPaysThePlayerAndCountsForTheMission()
        {
            ScoreManager score = MissionScene.Open("Map_03a", WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, 0);
            int told = 0;
            score.DollarsHaveBeenEarnedEvent += (amount, crate) => told = amount;
            MissionScene.WaitUntilReady();
            // CratePattern's constructor isn't public, hence Activator with nonPublic set to true;
            // the pattern puts 100% on the first reward type, dollars.
            CratePattern coins = (CratePattern)System.Activator.CreateInstance(typeof(CratePattern), true);
            coins.percentagesByRewardType = new List<float> { 100f, 0f, 0f, 0f };
            // Built inactive so that its hit points and its model child exist before SetActive
            // wakes it.
            Crate crate = Make("Crate", false, typeof(Crate), typeof(SphereCollider)).GetComponent<Crate>();
            crate.hitPointProperties = new HittableProperties();
            new GameObject("NoRotation").transform.parent = crate.transform; // the crate's model
            crate.gameObject.SetActive(true);
            crate.Init(coins);

            crate.Kill(null);

            // One amount between 50 and 100 must reach the event, the shop, the mission's count
            // and the saved total alike.
            Assert.InRange(told, 50, 100);
            Assert.Equal(told, Coins());
            Assert.Equal(told, score.NbDollarsEarnedThisMission);
            Assert.Equal(told, Saved("MoneyEarnsInCrates"));
        }

        [Fact]
        public void AFirstVictorySavesTheWinXpRankHighScoreBonusMedalsAndTotals()
        {
            ScoreManager score = MissionScene.Open("Map_03a", WaveManager.EVictoryCondition.E_VICTORY_CONDITION_TIME, 5);
            MissionScene.WaitUntilReady();
            // 3 × 500 = 1500 at the default multiplier; the victory doubles it to 3000.
            Kill(Targets(3, 500));
            PlayUntilTheEnd(score);

            Assert.Equal(3000, score.NbPoints); // doubled on victory
            Assert.True(ScoreManager.MissionIsWon("Map_03a", WaveManager.EMission.E_MISSION_EASY));
            Assert.Equal(3000, ScoreManager.HighScore("Map_03a", WaveManager.EMission.E_MISSION_EASY));
            Assert.True(score.IsHighScore);
            Assert.Equal(18, Coins()); // 3000 x 0.6 %
            // 30 XP for the score and 50 for a first win: the rank goes up (the XP stops at the new rank),
            // and the new rank's gift is given.
            Assert.True(score.HasBeenPromotedThisMission);
            Assert.Equal(20, score.NbXpEarned);
            Assert.Equal(1, ScoreManager.LevelIndex);
            Assert.True(Shop.Instance.GetShopItem("PowerNapalm").IsOwned);
            Assert.True(ScoreManager.HasEarnedMedal("Map_03a", ScoreManager.EMedal.E_MEDAL_SERVICE_STAR));
            Assert.True(ScoreManager.HasEarnedMedal("Map_03a", ScoreManager.EMedal.E_MEDAL_SOLDIER_MEDAL));
            Assert.False(ScoreManager.HasEarnedMedal("Map_03a", ScoreManager.EMedal.E_MEDAL_SERVICE_CROSS));
            Assert.True(score.IsMedalEarnedThisMission(ScoreManager.EMedal.E_MEDAL_SERVICE_STAR));
            Assert.Equal(3000, ScoreManager.TotalScore);
            // The count of plays is saved under the map name, the mission name and TimesPlayed.
            Assert.Equal(1, Saved("Map_03aE_MISSION_EASYTimesPlayed"));
            Assert.Contains("[Analytics] winRookieMission4 {Score=3000, CurrencyWon=18, NumberOfContinuesUsed=0, FirstTimeWin=True}", Log.ToString());
        }

        [Fact]
        public void ALowerScoreOnAWonMissionKeepsTheHighScoreAndGivesNoFirstWinXp()
        {
            // Seeds a previous win, a high score of 5000 and the service star, so this mission is
            // not a first win.
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "Map_03a" + WaveManager.EMission.E_MISSION_EASY, true);
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "Map_03aE_MISSION_EASYHighScore", 5000);
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "Map_03a" + ScoreManager.EMedal.E_MEDAL_SERVICE_STAR, true);
            ScoreManager score = MissionScene.Open("Map_03a", WaveManager.EVictoryCondition.E_VICTORY_CONDITION_TIME, 5);
            MissionScene.WaitUntilReady();
            // 500 doubled on victory gives 1000, below the saved 5000.
            Kill(Targets(1, 500));
            PlayUntilTheEnd(score);

            Assert.False(score.IsHighScore);
            Assert.Equal(5000, score.HighScoreForThisMission);
            Assert.Equal(5000, ScoreManager.HighScore("Map_03a", WaveManager.EMission.E_MISSION_EASY));
            // 10 XP for 1000 points, the same rate as 30 for 3000, with no 50 XP for a first win.
            Assert.Equal(10, score.NbXpEarned);
            Assert.True(score.IsMedalEarned(ScoreManager.EMedal.E_MEDAL_SERVICE_STAR));
            Assert.False(score.IsMedalEarnedThisMission(ScoreManager.EMedal.E_MEDAL_SERVICE_STAR));
            Assert.Contains("FirstTimeWin=False", Log.ToString());
        }

        [Fact]
        public void ASurrenderedMissionIsNotWonNorDoubledButItsScoreCounts()
        {
            ScoreManager score = MissionScene.Open("Map_03a", WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, 0);
            MissionScene.WaitUntilReady();
            // 2 × 500 = 1000 points, which stay undoubled because the mission is surrendered.
            Kill(Targets(2, 500));

            // Surrendering processes the end of the mission at once, without running any frame.
            WaveManager.Instance.SurrenderMission();

            Assert.True(Get<bool>(score, "_hasProcessEndMission"));
            Assert.Equal(1000, score.NbPoints);
            Assert.False(ScoreManager.MissionIsWon("Map_03a", WaveManager.EMission.E_MISSION_EASY));
            Assert.False(ScoreManager.HasEarnedMedal("Map_03a", ScoreManager.EMedal.E_MEDAL_SOLDIER_MEDAL));
            // 1000 points give 10 XP, and no first-win XP comes because the mission isn't won.
            Assert.Equal(10, ScoreManager.TotalXp);
            // 1000 × 0.6 % = 6 coins.
            Assert.Equal(6, Coins());
            Assert.Contains("[Analytics] loseRookieMission4 {Score=1000, CurrencyWon=6, NumberOfContinuesUsed=0, Surrendered=True}", Log.ToString());
        }

        [Fact]
        public void ATutorialMissionWonCountsAsTheEasyMissionOnTheMapAndTheBriefing()
        {
            MissionVariables mission = MissionVariables.Instance;
            // Set before the map opens, so that WaveManager reports E_MISSION_TUTO as the current
            // mission type.
            mission.nextMission = WaveManager.EMission.E_MISSION_TUTO;
            PlayerLoop.Frame();
            ScoreManager score = MissionScene.Open("Map_01", WaveManager.EVictoryCondition.E_VICTORY_CONDITION_TIME, 5);
            MissionScene.WaitUntilReady();
            Assert.Equal(WaveManager.EMission.E_MISSION_TUTO, WaveManager.Instance.CurrentMissionType);
            Kill(Targets(1, 500));
            PlayUntilTheEnd(score);

            Assert.True(ScoreManager.MissionIsWon("Map_01", WaveManager.EMission.E_MISSION_EASY));
            Assert.Equal(1000, ScoreManager.HighScore("Map_01", WaveManager.EMission.E_MISSION_EASY));
            // With Map_01 won on easy, the next mission to play becomes Map_02a.
            Assert.Equal("Map_02a", ScoreManager.CurrentMissionName());
        }

        [Fact]
        public void WithEveryMissionWonOnEasyTheCurrentMissionIsTheLastOne()
        {
            // Marks each map in StaticGameData.mapInfos as won on easy.
            foreach (StaticGameData.MapInfo info in StaticGameData.mapInfos)
            {
                UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, info.mapName + WaveManager.EMission.E_MISSION_EASY, true);
            }
            Assert.Equal("Map_Endless01", ScoreManager.CurrentMissionName());
        }
    }
}

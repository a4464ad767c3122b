/*
 * Plays two scripted tutorials from level load to their end, with ScriptedTutorialScene building
 * the HUD, the tutorial prefabs, the TutoInstantiator and the air support. Each test loads a
 * level, sets up its soldiers and tutorial, opens the mission, and then runs frames while checking
 * the narrative key shown, whether soldiers take damage, the saved tutorial flags and the waves.
 * Ok checks that the popup has paused the game and then presses its OK button.
 */
using System.Collections.Generic;
using UnityEngine;
using Valbezo;
using Xunit;
using static Game.Tests.ScriptedTutorialScene;

namespace Game.Tests
{
    // The scripted tutorials that show the enemy: a mission level with its road, trench and soldiers, the HUD over it
    // and the level's TutoInstantiator. Popups are closed with their OK button.
    public class ScriptedTutorialMissionTests : MissionTest
    {
        public ScriptedTutorialMissionTests()
        {
            Host.Boot.Start();
            Shop.Instance.GetShopItem(StaticGameData.airSupportSupplies).Give(1, false); // no free air support popup
            MenuScene.Make<LoadingSceneManager>("LoadingScreen", true); // the menus' loading screen, kept across levels
        }

        // The level loads as the title's Play loads it; it holds its UI root and the field.
        private new void Load(string level)
        {
            // Hides MissionTest's Load: after the base load it adds the navigation, the
            // battlefield, a Camera on the level's Camera child and a terrain at the origin.
            base.Load(level);
            MenuScene.Navigation();
            AddBattlefield();
            Level.transform.Find("Camera").gameObject.AddComponent<Camera>();
            Node<Terrain>("Terrain", Vector3.zero);
        }

        // The level opens; its HUD and its TutoInstantiator wake with it.
        private void Mission(string[] waves, params KeyValuePair<string, GameObject>[] tutorials)
        {
            // The wave manager comes first; the TutoInstantiator is built last, with its prefab
            // fields set before it wakes.
            AddWaveManager(WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, waves, new string[0]);
            Open();
            MenuScene.Make<ScoreManager>("ScoreManager", true);
            // The HUD's widgets are filled in before the HUD is enabled.
            DressHud(HUDInGameBFFControl.Instance);
            HUDInGameBFFControl.Instance.enabled = true;
            Instantiator(tutorials);
        }

        [Fact]
        public void TheThirdMissionWaitsForTheAirSupportsCratesThenShowsTheFirstTankUnhurtUntilItsPopup()
        {
            Load("Map_02b");
            // Every soldier of the wave is made a tank.
            Dress = soldier => soldier.characterType = Character.ECharacterType.E_CHAR_TYPE_TANK;
            Mission(new[] { "Single" }, Tutorial<TutoThirdMission>("_tutoThirdMissionPrefab"));
            AirSupportManager air = AirSupport();
            MissionScene.WaitUntilReady();
            PlayerLoop.Frame();
            // Closes the opening popup, which leaves the air support narrative line shown.
            Ok();
            Assert.Equal("_narrativeTextAirSupport", Narrative());

            air.LaunchAirSupport(AirSupportManager.EDropType.E_DROP_TYPE_CRATE_NORMAL);
            // Waits up to 300 frames after the crate drop for the crate narrative line, by which
            // time the first wave must be out.
            RunUntil(() => Narrative() == "_narrativeTextPickTheCrates", 300);
            Assert.True(WaveManager.Instance.FirstWaveHasBeenLaunched);
            RunUntil(() => Soldiers().Length > 0, 60);
            Character tank = Soldiers()[0];
            Assert.False(tank.takesDamage);
            // 122 frames bring the tank's narrative line, while the tank still takes no damage.
            PlayerLoop.Run(61 + 61);
            Assert.Equal("_narrativeTextTank", Narrative());
            // 61 more frames make the tank vulnerable again and bring the popup that Ok closes.
            PlayerLoop.Run(61);
            Assert.True(tank.takesDamage);
            Ok();
            Assert.Equal("_narrativeTextShootTank", Narrative());

            // Ending from the result screen clears the tutorial map flag and loads MainMenu.
            TutoManager.Instance.ResultScreenAction();
            Assert.False(TutoManager.ShouldDisplayTutoMap);
            Assert.Equal("MainMenu", LoadingSceneManager.CurrentLevelName);
        }

        [Fact]
        public void TheCoverLessonShowsAnUnhurtTrooperInCoverThenSavesItsFlagAndLetsTheWavesCome()
        {
            Load("Map_05a");
            Set(Trench, "isCover", true);
            // Sandbags 2 units ahead of the trench spot, where the trooper takes cover.
            Node<CoverFeedback>("Sandbags", TrenchSpot + new Vector3(0f, 0f, 2f));
            KeyValuePair<string, GameObject> lesson = Tutorial<TutoCover>("_tutoCoverPrefab");
            Set(lesson.Value.GetComponent<TutoCover>(), "_characterPosition", TrenchSpot);
            Mission(new[] { "Single" }, lesson);
            MissionScene.WaitUntilReady();
            PlayerLoop.Frame();
            Character trooper = Soldiers()[0];
            Assert.Equal(TrenchSpot, trooper.transform.position);
            Assert.True(trooper.Covered);
            Assert.Equal(typeof(CharacterControllerShooting), trooper.controller.GetCurrentControllerType());
            // A 10-damage piercing hit leaves 100 hit points, so the trooper is unhurt during the
            // lesson.
            trooper.Hit(Damage(10, AmmoType.E_PIERCING));
            Assert.Equal(100, trooper.hitPointProperties.hitPoint);
            // 5 × 30 + 61 = 211 frames until the popup that Ok closes.
            PlayerLoop.Run(5 * 30 + 61);
            Ok();
            // After the popup the same hit costs 10 hit points: 100 − 10 = 90.
            trooper.Hit(Damage(10, AmmoType.E_PIERCING));
            Assert.Equal(90, trooper.hitPointProperties.hitPoint);
            Assert.Equal("_narrativeTextCover", Narrative());

            // 180 frames after the popup the flag isn't saved yet; 2 frames later it is saved and
            // the first wave is out.
            PlayerLoop.Run(6 * 30);
            Assert.False(Done("hasFinishTutoCover"));
            PlayerLoop.Run(2);
            Assert.True(Done("hasFinishTutoCover"));
            Assert.True(WaveManager.Instance.FirstWaveHasBeenLaunched);
        }
    }
}

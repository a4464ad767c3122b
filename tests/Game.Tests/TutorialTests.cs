using UnityEngine;
using Valbezo;
using Valbezo.Game;
using Xunit;
using static Game.Tests.MenuScene;

namespace Game.Tests
{
    // The in-mission tutorials: TutoInstantiator picks the one of the map, a tutorial (TutoManager) waits,
    // shows its popups and narrative lines over the HUD, then hands over to the next tutorial or the waves.
    public class TutorialTests : GameTest
    {
        public TutorialTests()
        {
            Host.Boot.Start();
            Navigation();
        }

        private static TutoInstantiator Tutorials(string field, GameObject tutorial)
        {
            TutoInstantiator tutorials = Make<TutoInstantiator>("TutoInstantiator", false);
            Set(tutorials, field, tutorial);
            tutorials.gameObject.SetActive(true);
            return tutorials;
        }

        // A tutorial prefab; its narrative line is a prefab of its own.
        private static GameObject Tutorial<T>(string name) where T : TutoManager
        {
            GameObject tutorial = PlayerLoop.Create(name, true, typeof(T));
            Object.DestroyImmediate(Get<NarrativeText>(tutorial.GetComponent<T>(), "_narrativeTextPrefab").gameObject);
            Set(tutorial.GetComponent<T>(), "_narrativeTextPrefab", Prefab<NarrativeText>("NarrativeText"));
            return tutorial;
        }

        private static bool FirstWaveLaunched() => Get<bool>(WaveManager.Instance, "_firstWaveHasBeenLaunched");

        [Fact]
        public void TheMapsTutorialIsStartedUnlessItsDoneFlagIsSaved()
        {
            MissionScene.Open("Map_03a", WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, 0);
            GameObject visibility = PlayerLoop.Create("TutoVisibility", true);
            Tutorials("_tutoVisibilityAndDestructiblePrefab", visibility);
            Assert.NotNull(GameObject.Find("TutoVisibility(Clone)"));

            // The tutorial saves its flag under its own name for the dictionary; the instantiator reads it.
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTutoVisibilityAndDestructible", true);
            Object.Destroy(GameObject.Find("TutoVisibility(Clone)"));
            PlayerLoop.Frame();
            Tutorials("_tutoVisibilityAndDestructiblePrefab", visibility);
            Assert.Null(GameObject.Find("TutoVisibility(Clone)"));
        }

        [Fact]
        public void TheFlamethrowerIntroWaitsThenPausesOnItsPopupThenTheGoodbyeFollowsOnceTheOthersAreDone()
        {
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTutoCover", true);
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTutoVisibilityAndDestructible", true);
            UserSettings.Instance.SetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTutoMachineGun", true);
            Shop.Instance.GetShopItem(StaticGameData.airSupportSupplies).Give(1, false);
            MissionScene.Open("Map_04b", WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, 0, true);
            GameObject intro = Tutorial<TutoDedeLaBraise>("TutoDedeLaBraise");
            Set(intro.GetComponent<TutoDedeLaBraise>(), "_popupTutoDedeLaBraise", Prefab<PopupTuto>("PopupTuto"));
            GameObject goodbye = Tutorial<TutoGoodBy>("TutoGoodBy");
            TutoInstantiator tutorials = Tutorials("_tutoDedeLaBraisePrefab", intro);
            Set(tutorials, "_tutoGoodByPrefab", goodbye);
            MissionScene.WaitUntilReady();
            Assert.False(FirstWaveLaunched());

            PlayerLoop.Run(4 * 30);
            Assert.Null(Object.FindObjectOfType(typeof(PopupTuto)));
            PlayerLoop.Run(1 * 30 + 2);
            PopupTuto popup = (PopupTuto)Object.FindObjectOfType(typeof(PopupTuto));
            Assert.True(InGameScene.Paused);
            Assert.False(Get<UIButton>(popup, "_buttonOk").gameObject.activeSelf);
            PlayerLoop.Run(31);
            Assert.True(Get<UIButton>(popup, "_buttonOk").gameObject.activeSelf);

            popup.SendMessage("OnClickOK");
            PlayerLoop.Run(5);
            Assert.False(InGameScene.Paused);
            bool done;
            Assert.True(UserSettings.Instance.GetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTutoGoodBy", out done) && done);
            Assert.True(FirstWaveLaunched());
            Assert.NotNull(Object.FindObjectOfType(typeof(NarrativeText)));
        }
    }
}

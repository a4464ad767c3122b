using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using static Game.Tests.GameTest;

namespace Game.Tests
{
    // The pieces of the menu scene the tests build, as the MainMenu scene holds them: the UI root with its
    // camera and centre anchor (where popups go), the NavigationManager, and screens (a UIPanel with its
    // UIPanelAlpha and the screen's scripts).
    internal static class MenuScene
    {
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        // The UI root carries the NavigationManager; its camera (with the menus' music source) holds the anchor.
        public static NavigationManager Navigation()
        {
            NavigationManager navigation = PlayerLoop.Create("UI Root", false, typeof(UIRoot), typeof(NavigationManager)).GetComponent<NavigationManager>();
            GameObject camera = new GameObject("Camera", typeof(UICamera), typeof(AudioSource));
            // The camera goes under the root and the anchor under the camera, because Anchor()
            // searches only the main UI camera's children for the AnchorCenter.
            camera.transform.parent = navigation.transform;
            GameObject anchor = new GameObject("Anchor", typeof(UIAnchor), typeof(AnchorCenter));
            anchor.transform.parent = camera.transform;
            // Popups are parented to this anchor.
            navigation.refAnchorForPopup = anchor;
            return navigation;
        }

        /// <summary>
        /// This relies on UICamera.mainCamera being the camera that Navigation() built.
        /// </summary>
        public static Transform Anchor() => UICamera.mainCamera.GetComponentInChildren<AnchorCenter>().transform;

        public static UIPanel Screen(string name, bool active, params Type[] scripts)
        {
            // UIPanel and UIPanelAlpha always come first, and the screen's own scripts follow.
            List<Type> components = new List<Type> { typeof(UIPanel), typeof(UIPanelAlpha) };
            components.AddRange(scripts);
            return Make(name, active, components.ToArray()).GetComponent<UIPanel>();
        }

        // A GameObject of the scene, its serialized references wired, active or not from the start (an
        // inactive one does not wake until activated).
        public static GameObject Make(string name, bool active, params Type[] components)
        {
            GameObject prefab = PlayerLoop.Create(name, true, components);
            // The active flag is set before cloning so the clone starts in the same state, while
            // the prefab itself stays an asset.
            prefab.SetActive(active);
            GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
            // Instantiate adds a "(Clone)" suffix to the name, so the given name is put back and
            // lookups by name still work.
            go.name = name;
            return go;
        }

        public static T Make<T>(string name, bool active) where T : Component => Make(name, active, typeof(T)).GetComponent<T>();

        // A prefab (an asset: it runs nothing until cloned) carrying T, its references wired.
        public static T Prefab<T>(string name) where T : Component => PlayerLoop.Create(name, true, typeof(T)).GetComponent<T>();

        // The daily gift popup as the map's scene holds it: five days, each with its save name and its odds.
        public static DailyGift DailyGiftPrefab()
        {
            DailyGift prefab = Prefab<DailyGift>("DailyGift");
            prefab.popupLottery = Prefab<PopupLottery>("PopupLottery");
            // Both lottery odds get fresh objects so neither is left null.
            prefab.popupLottery.smallLotteryProbability = new LotteryProbablity();
            prefab.popupLottery.bigLotteryProbability = new LotteryProbablity();
            // day1 to day5 are already wired by Prefab, so only their data is filled in here.
            DailyGiftItem[] days = { prefab.day1, prefab.day2, prefab.day3, prefab.day4, prefab.day5 };
            for (int i = 0; i < days.Length; i++)
            {
                // Save names run from "Day1" to "Day5", hence i + 1.
                days[i].dailyGiftName = "Day" + (i + 1);
                days[i].dailyGiftPercentage = new DailyGiftProbability { dollars = 100 };
                days[i].airSupportPercentage = new AirSupportDailyGiftProbablity { supplies = 100 };
            }
            return prefab;
        }

        public static GameObject Asset(string name, Transform parent, params Type[] components)
        {
            GameObject go = PlayerLoop.Create(name, true, components);
            go.transform.parent = parent;
            return go;
        }

        // The briefing screen (inactive), also the in-mission pause panel: its buttons, labels and medal sprites.
        public static UIPanel BriefingPrefab(string name)
        {
            GameObject prefab = PlayerLoop.Create(name, true, typeof(UIPanel), typeof(UIPanelAlpha), typeof(BriefScreenEvents));
            BriefScreenEvents brief = prefab.GetComponent<BriefScreenEvents>();
            brief.medalPopup = Prefab<PopupMedal>("PopupMedal");
            brief.simpleTextPopup = Prefab<SimpleTextPopup>("PopupText");
            // playButton, easyButton and hardButton are already wired when Create returns, and
            // their label and tabs are added under them.
            Asset("Label", brief.playButton.transform, typeof(UILabel));
            Asset("Tab", brief.easyButton.transform, typeof(UISprite));
            Asset("Tab", brief.hardButton.transform, typeof(UISprite));
            // Each medal gets two sprites, for example "SlicedSprite_ServiceCross" and
            // "SlicedSprite_ServiceCrossNo".
            foreach (string medal in new[] { "ServiceCross", "ServiceStar", "SoldierMedal" })
            {
                Asset("SlicedSprite_" + medal, prefab.transform, typeof(UISlicedSprite));
                Asset("SlicedSprite_" + medal + "No", prefab.transform, typeof(UISlicedSprite));
            }
            // It is deactivated only after its children are added, so the finished prefab is
            // inactive and its clones start asleep.
            prefab.SetActive(false);
            return prefab.GetComponent<UIPanel>();
        }
    }

    // What a screen is told while NavigationManager switches to or away from it.
    public class SwitchRecorder : MonoBehaviour
    {
        public List<string> Heard = new List<string>();
        /// <summary>
        /// NavigationManager reaches these by message name, so the names, including the lower-case
        /// "on", must stay exactly as they are. Being private does not hide them from SendMessage.
        /// </summary>
        void onSwitchStartExit() { Heard.Add("StartExit"); }
        void onSwitchStart() { Heard.Add("Start"); }
        void onSwitchMiddle() { Heard.Add("Middle"); }
        void onSwitchFinished() { Heard.Add("Finished"); }
    }

    // A scene object that popups and screens send their callbacks to.
    public class Receiver : MonoBehaviour
    {
        public List<string> Heard = new List<string>();
        /// <summary>
        /// The method name must match the callback name the popup sends.
        /// </summary>
        void OnMedalPopupOkClick() { Heard.Add("OnMedalPopupOkClick"); }
    }
}

using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using static Game.Tests.GameTest;
using static Game.Tests.MenuScene;

namespace Game.Tests
{
    // Something worth points that dies when shot (a soldier, a tank, a barrel...).
    public class Target : Hittable
    {
        /// <summary>
        /// The target is built inactive so Awake and OnEnable see the hit points and score already
        /// set.
        /// </summary>
        public static Target Make(int points, bool scores = true)
        {
            GameObject go = new GameObject("Target");
            go.SetActive(false);
            Target target = go.AddComponent<Target>();
            target.hitPointProperties = new HittableProperties();
            // With scores false, the target dies without counting towards the score.
            target.scoreProperties = new ScoreProperties { numberOfPoint = points, participateInScore = scores };
            go.SetActive(true);
            return target;
        }
    }

    // The managers of a mission level as its scene holds them, for the menus' and score's tests: the waves
    // (no pattern: nobody comes), the bunker, the camera, the HUD registered (its widgets off), the war goodies
    // and the score. The level is the one the loading screen last loaded.
    internal static class MissionScene
    {
        public static ScoreManager Open(string level, WaveManager.EVictoryCondition victory, int victoryAmount, bool withHud = false)
        {
            // This sets directly the level name the loading screen would have left.
            SetStatic(typeof(LoadingSceneManager), "_sCurLevelName", level);

            WaveManager waves = Make<WaveManager>("WaveManager", false);
            // Every mission gets the victory condition, so it does not matter which one is played.
            foreach (WaveManager.MissionDescription mission in waves.missions)
            {
                mission.victoryCondition = victory;
                mission.victoryConditionAmount = victoryAmount;
            }
            Bunker bunker = Make<Bunker>("Bunker", false);
            bunker.hitPointProperties = new HittableProperties { maxHitPoint = 1000, hitPoint = 1000 };
            // The HUD is registered for the mission either way; withHud chooses between widgets
            // and a disabled control.
            GameObject hud = Make("HUD", false, typeof(HUDInGameBFFControl), typeof(HUDInGameOnScreenIcons));
            if (withHud)
            {
                Dress(hud.GetComponent<HUDInGameBFFControl>());
            }
            else
            {
                hud.GetComponent<HUDInGameBFFControl>().enabled = false; // registered for the mission, no widgets
            }
            GameObject[] parts =
            {
                waves.gameObject, bunker.gameObject, hud,
                Make("Camera", false, typeof(Camera), typeof(CameraController), typeof(TouchInputController), typeof(Animation)),
                Make("WarGoodiesManager", false, typeof(WarGoodiesManager)),
                Make("ScoreManager", false, typeof(ScoreManager)),
            };
            // Every part exists before any of them wakes, and they wake in the array's order, with
            // ScoreManager last.
            foreach (GameObject part in parts)
            {
                part.SetActive(true);
            }
            return ScoreManager.Instance;
        }

        // The HUD's widgets and panels, as its prefab holds them (the navigation's UI root must be there).
        private static void Dress(HUDInGameBFFControl hud)
        {
            GameObject flyer = PlayerLoop.Create("Flyer", true, typeof(UILabel), typeof(TweenPosition));
            // Both pools share the one flyer prefab, starting with two labels each and growing
            // when more are needed.
            hud.scoreLabelsPool = new Pool { Prefab = flyer, PoolSize = 2, AutoGrowablePool = true };
            hud.coinLabelsPool = new Pool { Prefab = flyer, PoolSize = 2, AutoGrowablePool = true };
            hud.scoreTweenStartPositionOffsets = new List<Vector3> { Vector3.zero };
            hud.dollarTweenStartPositionOffsets = new List<Vector3> { Vector3.zero };
            hud.scoreHud = new ScoreHUD();
            // Every public field of ScoreHUD gets a child of its own type, so each of those types
            // must be a Component.
            foreach (FieldInfo field in typeof(ScoreHUD).GetFields())
            {
                GameObject widget = new GameObject(field.Name, field.FieldType);
                widget.transform.parent = hud.transform;
                field.SetValue(hud.scoreHud, widget.GetComponent(field.FieldType));
            }
            // Every public WeaponHUD field gets an empty WeaponHUD, whatever its name.
            foreach (FieldInfo field in typeof(HUDInGameBFFControl).GetFields())
            {
                if (field.FieldType == typeof(WeaponHUD))
                {
                    field.SetValue(hud, new WeaponHUD());
                }
            }
            hud.RefSpriteForHUDWidth = new GameObject("HudWidth", typeof(UISprite)).GetComponent<UISprite>();
            hud.RefSpriteForHUDWidth.transform.localScale = new Vector3(130f, 1f, 1f);
            hud.upgradePanel = PlayerLoop.Create("Upgrades", true, typeof(UIPanel), typeof(UpgradeScreen)).GetComponent<UIPanel>();
            hud.weaponPanel = PlayerLoop.Create("Weapons", true, typeof(UIPanel), typeof(WeaponScreenEvents)).GetComponent<UIPanel>();
            hud.bannerTop = PlayerLoop.Create("BannerTop", true, typeof(UIPanel), typeof(TopBannerScreenEvents)).GetComponent<UIPanel>();
            Object.DestroyImmediate(Get<UIPanel>(hud.bannerTop.GetComponent<TopBannerScreenEvents>(), "_promoMenuPanel").gameObject); // the menus' panel, not the banner's
            hud.pausePanel = BriefingPrefab("Pause");
            // controlAnchor is already wired by Make, and the controls panel goes under it.
            new GameObject("Controls", typeof(UIPanel)).transform.parent = hud.controlAnchor.transform;
            hud.PopupConfirmExit = Prefab<PopupConfirm>("PopupConfirmExit");
            hud.freeAirSupportPopup = Prefab<PopupFreeAirSupportGift>("PopupFreeAirSupport");
        }

        // Runs until the waves' scene is ready (steady frames for two seconds).
        public static void WaitUntilReady()
        {
            // After 200 frames it returns whether or not the scene is ready; nothing here fails.
            for (int i = 0; i < 200 && !WaveManager.Instance.SceneIsReady; i++)
            {
                PlayerLoop.Frame();
            }
        }
    }
}

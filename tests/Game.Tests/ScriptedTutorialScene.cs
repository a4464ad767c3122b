using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using static Game.Tests.GameTest;
using Valbezo.Game;
using Xunit;
using static Game.Tests.MenuScene;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    // What the scripted tutorials reach in a mission level, as its scene and prefabs hold it: the HUD (popups and
    // narrative lines go over it), the TutoInstantiator with the tutorial prefabs, the air support with its planes.
    internal static class ScriptedTutorialScene
    {
        // The HUD's widgets, its weapon gauges too (the UI root and the camera's controller must be there).
        public static void DressHud(HUDInGameBFFControl hud)
        {
            // MissionScene's private static Dress is called by reflection on this HUD.
            typeof(MissionScene).GetMethod("Dress", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { hud });
            // Only public fields of type WeaponHUD are filled; any other field type gets an empty
            // list, so its loop does nothing.
            foreach (FieldInfo weapon in typeof(HUDInGameBFFControl).GetFields())
            {
                foreach (FieldInfo widget in weapon.FieldType == typeof(WeaponHUD) ? typeof(WeaponHUD).GetFields() : new FieldInfo[0])
                {
                    // Each widget is an asset named after its field, placed under the HUD, and the
                    // field receives that asset's component of the field's type.
                    widget.SetValue(weapon.GetValue(hud), Asset(widget.Name, hud.transform, widget.FieldType).GetComponent(widget.FieldType));
                }
            }
        }

        // A tutorial prefab for a field of the TutoInstantiator: its popups and narrative line are prefabs of their
        // own, and each narrative line shows a key named after its field.
        public static KeyValuePair<string, GameObject> Tutorial<T>(string field) where T : TutoManager
        {
            T tutorial = Prefab<T>(typeof(T).Name);
            // The walk goes up the base classes to MonoBehaviour, so fields declared by
            // TutoManager are filled too. DeclaredOnly keeps each field from being visited twice.
            for (Type type = typeof(T); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo info in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // The field is matched by its type name. Its locId becomes the field's name,
                    // which is what Narrative() reads back, e.g. "_narrativeTextAirSupport".
                    if (info.FieldType.Name == "NarrativeTextInfo")
                    {
                        Set(info.GetValue(tutorial), "locId", info.Name);
                    }
                    else if (typeof(AbstractValbezoPopup).IsAssignableFrom(info.FieldType) || info.FieldType == typeof(NarrativeText))
                    {
                        // Any popup or line the prefab already holds is destroyed, so Shown<T> can
                        // only find the ones made here.
                        if (info.GetValue(tutorial) != null)
                        {
                            Object.DestroyImmediate(((Component)info.GetValue(tutorial)).gameObject);
                        }
                        // A field typed as the abstract base gets a PopupTuto, the type Ok() looks
                        // for.
                        Type shown = info.FieldType == typeof(AbstractValbezoPopup) ? typeof(PopupTuto) : info.FieldType;
                        info.SetValue(tutorial, PlayerLoop.Create(info.Name, true, shown).GetComponent(shown));
                    }
                }
            }
            return new KeyValuePair<string, GameObject>(field, tutorial.gameObject);
        }

        // The level's TutoInstantiator: it picks the tutorial of the level as it wakes.
        public static TutoInstantiator Instantiator(params KeyValuePair<string, GameObject>[] tutorials)
        {
            // Made inactive so its tutorial fields are set before it wakes and picks one.
            TutoInstantiator instantiator = Make<TutoInstantiator>("TutoInstantiator", false);
            foreach (KeyValuePair<string, GameObject> tutorial in tutorials)
            {
                Set(instantiator, tutorial.Key, tutorial.Value);
            }
            // Activating it triggers the pick.
            instantiator.gameObject.SetActive(true);
            return instantiator;
        }

        // The air support: planes over the field, crates on the crate zone, napalm on the bomb zone, the four
        // scripted tutorial crates, each giving its own reward.
        public static AirSupportManager AirSupport()
        {
            GameObject manager = PlayerLoop.Create("AirSupport", true, typeof(AirSupportManager));
            AirSupportManager air = manager.GetComponent<AirSupportManager>();
            PlayerLoop.Create("Planes", true, typeof(SimpleMover), typeof(SimpleFx)).transform.parent = manager.transform;
            foreach (string drop in new[] { "PFB_OBJ_CrateNormal", "PFB_PWR_AirSupport_Napalm" })
            {
                GameObject prefab = drop.Contains("Crate") ? Crate(drop) : PlayerLoop.Create(drop, true);
                // One pool per drop: the normal crate and the napalm.
                Get<List<Pool>>(air, "crateAndBombPoolList").Add(new Pool { Prefab = prefab, AutoDisposablePool = true });
            }
            // A normal strike drops two crates, and each gives dollars.
            Set(Get<object>(air, "NormalCrateConfig"), "pattern", Pattern(CratePattern.ERewardType.REWARD_TYPE_DOLLARS));
            Set(Get<object>(air, "NormalCrateConfig"), "numberOfCratesPerStrike", 2);
            foreach (string fx in new[] { "_explosionBombPool", "_explosionNapalmPool", "_napalmPool" })
            {
                Get<Pool>(air, fx).Prefab = PlayerLoop.Create(fx, true, typeof(SimpleFx));
            }
            GameObject detector = PlayerLoop.Create("Detector", true, typeof(SphereCollider), typeof(TriggersAreaDetection));
            detector.GetComponent<SphereCollider>().isTrigger = true;
            Get<Pool>(air, "_detectionPool").Prefab = detector;
            // Each reward's index here is cast to its ERewardType (Dollar 0, Ammo 1, Health 2,
            // Golden 3), so reordering the array changes which reward each crate gives.
            string[] rewards = { "Dollar", "Ammo", "Health", "Golden" }; // as the rewards are numbered
            foreach (string crate in rewards)
            {
                // The prefab's own crate is destroyed before the test crate takes its place.
                Object.DestroyImmediate(Get<GameObject>(air, "_tuto" + crate + "CratePrefab"));
                Set(air, "_tuto" + crate + "CratePrefab", Crate("TutoCrate" + crate));
                Set(air, "_tuto" + crate + "CratePattern", Pattern((CratePattern.ERewardType)Array.IndexOf(rewards, crate)));
            }
            for (int zone = 0; zone < 2; zone++)
            {
                // Made inactive so its size, type and position are set before it wakes.
                AirSupportDropZone dropZone = Make<AirSupportDropZone>("DropZone", false);
                dropZone.size = new Vector2(10f, 10f);
                // Zone 0 sits at (30, 0, 0) and zone 1 at (30, 0, 30), and each index is cast to
                // its zone type.
                dropZone.dropZoneType = (AirSupportDropZone.EDropZoneType)zone;
                dropZone.transform.position = new Vector3(30f, 0f, 30f * zone);
                dropZone.gameObject.SetActive(true);
            }
            if (Terrain.activeTerrain == null)
            {
                new GameObject("Terrain", typeof(Terrain)); // where the crates land
            }
            // The tests get a copy of the configured object, made only after every pool, pattern
            // and zone is set.
            return ((GameObject)Object.Instantiate(manager)).GetComponent<AirSupportManager>();
        }

        // A crate that opens at the first shot.
        public static GameObject Crate(string name)
        {
            GameObject prefab = PlayerLoop.Create(name, true, typeof(BoxCollider), typeof(Crate));
            // On the Hittable layer, so shots can hit it.
            prefab.layer = LayerMask.NameToLayer("Hittable");
            // One hit point, so the first shot opens it.
            prefab.GetComponent<Crate>().hitPointProperties = new HittableProperties { maxHitPoint = 1, hitPoint = 1 };
            Asset("NoRotation", prefab.transform, typeof(MeshRenderer));
            Asset("PRO_SFX_Opening", prefab.transform, typeof(ParticleSystem));
            return prefab;
        }

        public static CratePattern Pattern(CratePattern.ERewardType reward)
        {
            CratePattern pattern = new CratePattern();
            // There is one entry per reward type, so the reward's value must be below 4. The
            // chosen reward gets 100 and every other type 0.
            pattern.percentagesByRewardType = new List<float> { 0f, 0f, 0f, 0f };
            pattern.percentagesByRewardType[(int)reward] = 100f;
            return pattern;
        }

        /// <summary>
        /// The public field stays null until that tutorial crate is dropped.
        /// </summary>
        public static GameObject TutoCrate(string kind) => (GameObject)typeof(AirSupportManager).GetField("droppedTuto" + kind + "Crate").GetValue(AirSupportManager.Instance);

        public static T Shown<T>() where T : Component => (T)Object.FindObjectOfType(typeof(T));

        // The key of the narrative line shown, if any.
        public static string Narrative() => Shown<NarrativeText>() == null ? null : Get<UILabel>(Shown<NarrativeText>(), "_label").KeyLoc;

        // The shown popup has paused the game; its OK button comes after a second.
        public static void Ok()
        {
            PopupTuto popup = Shown<PopupTuto>();
            // The popup must have paused the game. 33 frames is a little over a second at 30
            // frames a second, after which the OK button shows.
            Assert.True(InGameScene.Paused);
            PlayerLoop.Run(33);
            Assert.True(Get<UIButton>(popup, "_buttonOk").gameObject.activeSelf);
            // OnClickOK is sent as the button sends it. One frame lets the popup close.
            popup.SendMessage("OnClickOK");
            PlayerLoop.Frame();
        }

        public static bool Done(string flag)
        {
            bool done;
            // False both when the flag was never stored and when it was stored as false.
            return UserSettings.Instance.GetStoredValue(EEnvDict.ENV_GLOBAL, flag, out done) && done;
        }
    }
}

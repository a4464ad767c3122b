/*
 * Pooled and standalone SimpleFx effects over a mission level. The constructor makes the flash
 * prefab the only one in the FXManager's pool and maps a character hit by the simple rifle to it.
 * Each prefab gets one particle child, registered in the fx's start list. The tests play an effect
 * through StartFx and watch its callbacks: the pooled flash ends by itself and comes back from the
 * pool, a looping one ends only after StopFx, and an element needing better graphics than the
 * device uses is removed before it plays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class FxTests : MissionTest
    {
        private readonly GameObject _flashPrefab;
        private readonly FXManager _fxManager;

        public FxTests()
        {
            AddServices(1000);
            _flashPrefab = FxPrefab("Flash", false);
            _fxManager = Level.transform.Find("FXManager").GetComponent<FXManager>();
            // The pool list is replaced outright, so the flash is the only prefab this FXManager
            // holds in a pool.
            Set(_fxManager, "FXPoolList", new List<Pool> { NewPool(_flashPrefab, 1, true) });
            // Only this pairing is registered, so a tank hit with the same weapon finds no prefab
            // and gets null.
            _fxManager.TypeToPrefab.Add(new FXManager.Assoc { prefab = _flashPrefab, targetType = FXManager.hittableType.E_CHARACTER, powerType = FXManager.powerType.E_SIMPLERIFLE });
        }

        // A SimpleFx prefab playing one particle system child (0.5 s of emission, its particles live 0.5 s).
        private static GameObject FxPrefab(string name, bool loop)
        {
            GameObject prefab = Prefab(name, typeof(SimpleFx));
            ParticleSystem particles = PlayerLoop.Create("Particles", true, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            particles.transform.parent = prefab.transform;
            particles.startLifetime = 0.5f;
            SimpleFx fx = prefab.GetComponent<SimpleFx>();
            Set(fx, "_loop", loop);
            IList elements = Get<IList>(fx, "_particleSystemsAtStart");
            // The element type comes from the list's generic argument and is built with its
            // non-public constructor allowed, so the test never names that type.
            object element = Activator.CreateInstance(elements.GetType().GetGenericArguments()[0], true);
            Set(element, "_particleSytem", particles);
            // With looping inherited, the particle system is to take its looping from the fx's
            // _loop set above, true only for the Burning prefab.
            Set(element, "_inheritLooping", true);
            elements.Add(element);
            return prefab;
        }

        private static void BackToPool(GameObject fx)
        {
            // Given to StartFx as the end callback; the test then gets this same instance from the
            // pool again.
            fx.GetComponent<AutoDisposablePooledObject>().AutoDispose();
        }

        [Fact]
        public void AnFxFromThePoolPlaysThenGoesBackAtItsEnd()
        {
            Open();
            PlayerLoop.Frame();
            GameObject fx = _fxManager.GetInstanceByType(FXManager.hittableType.E_CHARACTER, FXManager.powerType.E_SIMPLERIFLE);
            fx.GetComponent<SimpleFx>().StartFx(BackToPool);
            ParticleSystem particles = fx.GetComponentInChildren<ParticleSystem>();
            Assert.True(particles.isPlaying);

            // With 0.5 s of emission plus 0.5 s of particle life, the effect still plays after 26
            // frames and has deactivated itself and its particles after 34.
            PlayerLoop.Run(25);
            Assert.True(fx.activeSelf);
            PlayerLoop.Run(8);
            Assert.False(fx.activeSelf);
            Assert.False(particles.gameObject.activeSelf);
            // The pool hands back the instance that just played, so its end returned it to the
            // pool.
            Assert.Same(fx, _fxManager.GetInstanceByPrefab(_flashPrefab));
            Assert.Null(_fxManager.GetInstanceByType(FXManager.hittableType.E_TANK, FXManager.powerType.E_SIMPLERIFLE));
        }

        [Fact]
        public void ALoopingFxLastsUntilItIsStopped()
        {
            SimpleFx fx = Instantiate(FxPrefab("Burning", true)).GetComponent<SimpleFx>();
            Open();
            List<string> ends = new List<string>();
            fx.StartFx(go => ends.Add("end"));
            // 90 frames pass well beyond what a non-looping prefab's emission and particle life
            // would take, and still no end is reported.
            PlayerLoop.Run(90);
            Assert.Empty(ends);

            fx.StopFx(go => ends.Add("stop"));
            PlayerLoop.Run(20);
            // The stop callback fires first and the StartFx callback follows, both within 20
            // frames.
            Assert.Equal(new[] { "stop", "end" }, ends);
        }

        private static GameObject Instantiate(GameObject prefab)
        {
            return (GameObject)UnityEngine.Object.Instantiate(prefab);
        }

        [Fact]
        public void AnFxElementBeyondTheDeviceGraphicsIsDroppedWithItsObject()
        {
            Valbezo.PlatformBridge.Instance.GraphConfigUsed = Valbezo.ConfigList.Low;
            GameObject prefab = FxPrefab("Smoke", false);
            object element = Get<IList>(prefab.GetComponent<SimpleFx>(), "_particleSystemsAtStart")[0];
            Set(element, "_minimumConfigRequirement", Valbezo.ConfigList.Normal);
            Set(element, "_notGoodBehavior", 2); // DESTROY_GAME_OBJECT
            SimpleFx fx = Instantiate(prefab).GetComponent<SimpleFx>();
            List<string> ends = new List<string>();

            fx.StartFx(go => ends.Add("end"));
            PlayerLoop.Frame();
            PlayerLoop.Frame();
            // The only element was dropped with its GameObject, so the fx reports its end within
            // two frames and keeps no children.
            Assert.Equal(new[] { "end" }, ends);
            Assert.Equal(0, fx.transform.childCount);
        }
    }
}

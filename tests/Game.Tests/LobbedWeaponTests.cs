/*
 * Fires the mortar and the grenade on a test battlefield through simulated presses, waits and
 * releases. Every long-press event the weapon raises is logged in order, so a test can compare the
 * whole sequence. Damage is checked per target with Lost, and ammunition through the magazine's
 * shell count, which starts at five.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The mortar and the grenade: a long press loads, the finger aims, the release lobs a shell that blasts
    // everything around where it falls.
    public class LobbedWeaponTests : BattleTest
    {
        /// <summary>
        /// Filled by the handlers hooked in Weapon, in the order the weapon raises its events.
        /// </summary>
        private readonly List<string> _events = new List<string>();

        public LobbedWeaponTests()
        {
            Battlefield();
        }

        private T Weapon<T>(string upgrade = null) where T : WeaponParabolicExplosive
        {
            // The upgrade is given before the weapon is armed, so it is already owned when the
            // weapon is built.
            if (upgrade != null)
            {
                Valbezo.Shop.Instance.GetShopItem(upgrade).Give(1, false);
            }
            T weapon = Arm<T>(LobbingPrefab<T>(typeof(T).Name));
            weapon.longPressLoaded += () => _events.Add("loaded");
            // The shoot event carries whether the shot went out; false is logged as refused.
            weapon.longPressShoot += shot => _events.Add(shot ? "shot" : "refused");
            weapon.longPressHit += () => _events.Add("hit");
            weapon.longPressCanceled += () => _events.Add("canceled");
            return weapon;
        }

        [Fact]
        public void AReleasedLongPressLobsAShellThatBlastsEverythingAroundItsFall()
        {
            WeaponMortar mortar = Weapon<WeaponMortar>();
            // Two targets lie within four units of the aim point and one lies fifteen units away;
            // only the near two lose 30 each, which places the blast radius between 4 and 15
            // units.
            DestroyableObjects[] targets = { Target(new Vector3(50f, 0f, 20f)), Target(new Vector3(54f, 0f, 20f)), Target(new Vector3(65f, 0f, 20f)) };

            Press(new Vector3(50f, 0f, 20f));
            Wait(1.5f);
            // Holding for 1.5 s completes the load; the 0.8 s in a later test does not.
            Assert.Equal(new[] { "loaded" }, _events);
            Release();
            // The shell is spent on release, before it lands.
            Assert.Equal(4, mortar.Magazine.magazineProperties.currentNbShells);
            Wait(3f);

            // Release raises shot and then canceled as the press ends; hit comes only when the
            // shell lands, within the 3 s wait.
            Assert.Equal(new[] { "loaded", "shot", "canceled", "hit" }, _events);
            Assert.Equal(new[] { 30, 30, 0 }, System.Array.ConvertAll(targets, Lost));
        }

        [Fact]
        public void AShellWhoseFallTakesOneFrameStillBlasts()
        {
            WeaponMortar mortar = Weapon<WeaponMortar>();
            // A 0.04 s flying time makes the shell land within one frame of the release, and the
            // blast must still apply.
            Set(mortar, "_projectileFlyingTime", 0.04f);
            DestroyableObjects target = Target(new Vector3(50f, 0f, 20f));

            Press(new Vector3(50f, 0f, 20f));
            Wait(1.5f);
            Release();
            Wait(1f);

            Assert.Equal(new[] { "loaded", "shot", "canceled", "hit" }, _events);
            Assert.Equal(30, Lost(target));
        }

        [Fact]
        public void ReleasingBeforeTheLoadIsCompleteShootsNothing()
        {
            WeaponMortar mortar = Weapon<WeaponMortar>();

            Press(new Vector3(50f, 0f, 20f));
            Wait(0.8f);
            Release();
            Wait(3f);

            // Releasing before the load completes raises only canceled, and no shell is spent.
            Assert.Equal(new[] { "canceled" }, _events);
            Assert.Equal(5, mortar.Magazine.magazineProperties.currentNbShells);
        }

        [Fact]
        public void AnAimOutOfRangeBlinksTheRangeCircleAndIsRefused()
        {
            WeaponMortar mortar = Weapon<WeaponMortar>();

            Press(new Vector3(130f, 0f, 0f));
            Wait(1.5f);
            // With the aim beyond range, the short range indicator blinks, read through its
            // private _blinking field.
            Assert.True(Get<bool>(RangeFeedback.GetInstance(RangeData.ERange.E_RANGE_SHORT), "_blinking"));
            Release();
            Wait(3f);

            // Out of range, the release refuses the shot between two canceled events and spends
            // nothing.
            Assert.Equal(new[] { "loaded", "canceled", "refused", "canceled" }, _events);
            Assert.Equal(5, mortar.Magazine.magazineProperties.currentNbShells);
        }

        [Fact]
        public void TheExtraProjectilesUpgradeThrowsTwoMoreGrenadesAround()
        {
            WeaponGrenade grenade = Weapon<WeaponGrenade>("PowerGrenadeExtraProjectiles");

            Press(new Vector3(50f, 0f, 20f));
            Wait(1.5f);
            Release();
            Assert.Equal(4, grenade.Magazine.magazineProperties.currentNbShells);
            Wait(3f);

            // One shell is spent but three shells land: the upgrade adds two grenades, and each
            // raises its own hit.
            Assert.Equal(3, _events.FindAll(e => e == "hit").Count);
        }
    }
}

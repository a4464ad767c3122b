/*
 * Arms a zone weapon and hovers over the zone, raises the two-finger long press and finishes its
 * loading after one second, then lets time run while counting shells and fire ends. The tests
 * check the firing rate, and that a tap or an empty magazine stops the fire. They also check that
 * dragging the zone moves the fire, and the damage dealt by flame cones and by the firestarter
 * upgrade.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The machine gun and the flamethrower: a two-finger long press loads a fire zone under the fingers, which
    // is then fired at, a shell each cooldown, until a tap on the zone or an empty magazine ends it. The
    // stand-in has one finger: the two-finger gesture is raised as the input controller raises it; the tap on
    // the zone and the drag of the zone are real gestures.
    public class ZoneWeaponTests : BattleTest
    {
        /// <summary>
        /// Both counters are hooked in Load before loading finishes, so the first shells and the
        /// end are counted.
        /// </summary>
        private int _shells;
        private int _ends;

        public ZoneWeaponTests()
        {
            Battlefield();
        }

        /// <summary>
        /// Hover precedes Begin so the gesture starts on the zone; Begin must return 1, and
        /// FinishLoading comes after a one-second wait.
        /// </summary>
        private T Load<T>(GameObject prefab, Vector3 at) where T : WeaponSlideZone
        {
            T weapon = Arm<T>(prefab);
            weapon.doubleLongPressShoot += () => _shells++;
            weapon.doubleLongPressEnded += () => _ends++;
            Hover(at);
            InGameInputController input = InGameInputController.Instance;
            Assert.Equal(1f, input.weaponDoubleLongPressEvents.Begin());
            Wait(1f);
            input.weaponDoubleLongPressEvents.FinishLoading();
            return weapon;
        }

        [Fact]
        public void TheLoadedZoneIsFiredAtAShellEveryCooldownUntilTheMagazineIsEmpty()
        {
            DestroyableObjects target = Target(new Vector3(40f, 0f, 20f));
            WeaponMachineGun gun = Load<WeaponMachineGun>(MachineGunPrefab(), new Vector3(40f, 0f, 20f));
            Wait(0.5f);
            // Half a second after loading, two or three shells are out; two seconds more empty the
            // five-shell magazine, at 30 per shell making 150, with one end.
            Assert.InRange(_shells, 2, 3);

            Wait(2f);

            Assert.Equal(5, _shells);
            Assert.Equal(150, Lost(target));
            Assert.Equal(1, _ends);
            Assert.True(gun.Magazine.magazineProperties.Empty);
        }

        [Fact]
        public void ATapOnTheZoneStopsTheFire()
        {
            DestroyableObjects target = Target(new Vector3(40f, 0f, 20f));
            WeaponMachineGun gun = Load<WeaponMachineGun>(MachineGunPrefab(), new Vector3(40f, 0f, 20f));

            // A tap six units from the zone's centre still hits it; no shell follows, the magazine
            // keeps five minus the shells fired, and damage is 30 per shell fired.
            Tap(new Vector3(46f, 0f, 20f));
            int shells = _shells;
            Wait(1f);

            Assert.Equal(1, _ends);
            Assert.Equal(shells, _shells);
            Assert.Equal(5 - shells, gun.Magazine.magazineProperties.currentNbShells);
            Assert.Equal(30 * shells, Lost(target));
        }

        [Fact]
        public void TheZoneDraggedByTheFingerFiresWhereItIsLeft()
        {
            DestroyableObjects first = Target(new Vector3(40f, 0f, 20f));
            DestroyableObjects second = Target(new Vector3(-40f, 0f, 20f));
            Load<WeaponMachineGun>(MachineGunPrefab(), new Vector3(40f, 0f, 20f));

            // Pressing near the zone and hovering in steps of ten down to x = -40 drags it onto
            // the second target; the first target loses nothing more after release.
            Press(new Vector3(42f, 0f, 20f));
            for (int x = 30; x >= -40; x -= 10)
            {
                Hover(new Vector3(x, 0f, 20f));
            }
            Release();
            int lost = Lost(first);
            Wait(2f);

            Assert.Equal(lost, Lost(first));
            Assert.True(Lost(second) > 0);
            Assert.Equal(5, _shells);
        }

        [Fact]
        public void TheFlamesBurnEachTargetInTheirConeOncePerShell()
        {
            // The targets at 20 and 40 on the x axis each lose 150 over five shells, 30 per shell;
            // the one at z = 40 takes nothing.
            DestroyableObjects near = Target(new Vector3(20f, 0f, 0f));
            DestroyableObjects far = Target(new Vector3(40f, 0f, 0f));
            DestroyableObjects aside = Target(new Vector3(20f, 0f, 40f));
            Load<WeaponFlameThrower>(FlameThrowerPrefab(), new Vector3(40f, 0f, 0f));

            Wait(4f);

            Assert.Equal(5, _shells);
            Assert.Equal(150, Lost(near));
            Assert.Equal(150, Lost(far));
            Assert.Equal(0, Lost(aside));
        }

        [Fact]
        public void TheFirestarterUpgradeLeavesAFireThatBurnsOnAfterTheFlames()
        {
            DestroyableObjects target = Target(new Vector3(40f, 0f, 0f));
            // The upgrade is given before loading; in the 3.5 seconds after the first three, the
            // target must lose 15 to 20 more hit points.
            Valbezo.Shop.Instance.GetShopItem("PowerFlamethrowerFirestarter").Give(1, false);
            Load<WeaponFlameThrower>(FlameThrowerPrefab(), new Vector3(40f, 0f, 0f));
            Wait(3f);
            int burnt = Lost(target);

            Wait(3.5f);

            Assert.InRange(Lost(target) - burnt, 15, 20);
        }
    }
}

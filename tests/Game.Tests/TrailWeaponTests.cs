/*
 * Arms a trail-drop weapon on a battlefield, draws a slide across ground targets, lets simulated
 * time run and then checks three things: how many helicopter runs were raised, how much damage
 * targets on and off the trail took, and what state the magazine is in afterwards.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The bomb trail and the napalm: a two-finger slide draws a trail on the ground, and a helicopter flies it
    // dropping a bomb every few metres. The stand-in has one finger: it goes down where the slide starts, and
    // the two-finger slide is raised as the input controller raises it.
    public class TrailWeaponTests : BattleTest
    {
        /// <summary>
        /// Counts doubleSlideShoot raises for the weapon built through Weapon&lt;T&gt;, so a test
        /// that expects no helicopter asserts that it stays at zero.
        /// </summary>
        private int _runs;

        public TrailWeaponTests()
        {
            Battlefield();
        }

        /// <summary>
        /// The weapon is built from a trail prefab named after its type, and the run counter is
        /// hooked before any slide, so no run can go uncounted.
        /// </summary>
        private T Weapon<T>() where T : WeaponTrailDrop
        {
            T weapon = Arm<T>(TrailPrefab<T>(typeof(T).Name));
            weapon.doubleSlideShoot += () => _runs++;
            return weapon;
        }

        /// <summary>
        /// The finger is pressed before Begin so the slide starts at its origin; four hovers at
        /// Lerp factors 0.25, 0.5, 0.75 and 1 end exactly on the end point, each followed by Move.
        /// Returns whether Begin accepted the slide.
        /// </summary>
        private bool Slide(Vector3 from, Vector3 to)
        {
            InGameInputController.SlidingEvents slide = InGameInputController.Instance.weaponDoubleSlideEvents;
            Press(from);
            bool began = slide.Begin();
            for (int step = 1; step <= 4; step++)
            {
                Hover(Vector3.Lerp(from, to, step / 4f));
                slide.Move();
            }
            slide.End();
            Release();
            return began;
        }

        [Fact]
        public void TheHelicopterBombsAlongTheTrailThenTheMagazineReloads()
        {
            WeaponBombTrail weapon = Weapon<WeaponBombTrail>();
            DestroyableObjects onTrail = Target(new Vector3(20f, 0f, 40f));
            DestroyableObjects away = Target(new Vector3(20f, 0f, 80f));

            // A 40-unit trail along z = 40 passes over the target at x = 20, while the second
            // target lies 40 units off it at z = 80 and must take no damage.
            Assert.True(Slide(new Vector3(0f, 0f, 40f), new Vector3(40f, 0f, 40f)));
            Wait(5f);

            Assert.Equal(1, _runs);
            Assert.Equal(60, Lost(onTrail));
            Assert.Equal(0, Lost(away));
            // Right after the run a new slide is refused; two more seconds bring the magazine back
            // to five shells.
            Assert.False(Slide(new Vector3(0f, 0f, 40f), new Vector3(40f, 0f, 40f)));
            Wait(2f);
            Assert.Equal(5, weapon.Magazine.magazineProperties.currentNbShells);
        }

        [Fact]
        public void ATrailTooShortCallsNoHelicopter()
        {
            WeaponBombTrail weapon = Weapon<WeaponBombTrail>();
            DestroyableObjects target = Target(new Vector3(4f, 0f, 40f));

            // A six-unit trail is still accepted by Begin, but no helicopter run is raised, no
            // damage is done and no shell is spent.
            Assert.True(Slide(new Vector3(0f, 0f, 40f), new Vector3(6f, 0f, 40f)));
            Wait(5f);

            Assert.Equal(0, _runs);
            Assert.Equal(0, Lost(target));
            Assert.Equal(5, weapon.Magazine.magazineProperties.currentNbShells);
        }

        [Fact]
        public void NapalmBombsLeaveTheGroundBurningUnderTheTrail()
        {
            Weapon<WeaponNapalm>();
            DestroyableObjects onTrail = Target(new Vector3(20f, 0f, 40f));

            Slide(new Vector3(0f, 0f, 40f), new Vector3(40f, 0f, 40f));
            Wait(5f);
            // Damage from the run itself is recorded first, so the next three seconds measure only
            // the burning ground, expected between 20 and 40.
            int lost = Lost(onTrail);
            Wait(3f);

            Assert.InRange(Lost(onTrail) - lost, 20, 40);
        }
    }
}

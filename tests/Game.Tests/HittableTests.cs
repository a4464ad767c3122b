/*
 * Damage rules of a hittable, checked on the mission's bunker. Loss reads the hit points before
 * and after one Hit, so each assert is the exact damage after armour, ammunition and cover; the
 * last test follows the events of a death.
 */
using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
    // The damage rules of everything that can be hit, seen on the bunker.
    public class HittableTests : MissionTest
    {
        private readonly Bunker _target;

        public HittableTests()
        {
            AddServices(1000);
            _target = TheBunker;
            Open();
        }

        /// <summary>
        /// Measured as a difference, so a hit that changes nothing reads 0.
        /// </summary>
        private int Loss(DamageProperties damage)
        {
            int before = _target.hitPointProperties.hitPoint;
            _target.Hit(damage);
            return before - _target.hitPointProperties.hitPoint;
        }

        [Fact]
        public void TheArmourAndTheAmmunitionSetTheDamageTaken()
        {
            Assert.Equal(100, Loss(Damage(100, AmmoType.E_NORMAL)));
            Set(_target.hitPointProperties, "_armorType", HittableArmorType.E_HEAVY_ARMOR);
            // Against heavy armour, 100 normal damage costs 20 points and 100 incendiary damage
            // costs 400.
            Assert.Equal(20, Loss(Damage(100, AmmoType.E_NORMAL)));
            Assert.Equal(400, Loss(Damage(100, AmmoType.E_INCENDIARY)));
        }

        [Fact]
        public void ACoverHalvesMachineGunFireOnly()
        {
            _target.Covered = true;
            Assert.Equal(50, Loss(Damage(100, AmmoType.E_MACHINE_GUN)));
            Assert.Equal(100, Loss(Damage(100, AmmoType.E_NORMAL)));
        }

        [Fact]
        public void AHittableDiesOnceAndIsNeitherHitNorHealedOnceDead()
        {
            List<string> events = new List<string>();
            Hittable.onHittableDiedGlobalEvent += h => events.Add("died");
            _target.onHittableDiedEvent += h => events.Add("this died");
            _target.HitPointHasChanged += h => events.Add("hp " + h.hitPointProperties.hitPoint);

            _target.takesDamage = false;
            _target.Hit(Damage(2000, AmmoType.E_NORMAL));
            _target.takesDamage = true;
            _target.Hit(Damage(2000, AmmoType.E_NORMAL));
            _target.Hit(Damage(10, AmmoType.E_NORMAL));
            _target.Heal(50);

            // While takesDamage is off, the 2000 hit leaves the bunker at 1000. The next one kills
            // it: the global death event fires before the bunker's own, and the hit points stop at
            // 0, not -1000. The later hit and heal raise nothing.
            Assert.Equal(new[] { "hp 1000", "died", "this died", "hp 0" }, events);
            Assert.False(_target.IsAlive);
        }
    }
}

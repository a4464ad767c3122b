/*
 * Fires a rifle on a test battlefield and records the cause each tap reports (E_NONE for a shot
 * that went out) to check shell spending, the cooldown and the reload. A crate reward is also
 * raised directly, to check that it refills several weapons at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Cause = WeaponTapProjectile.ENoShootCause;

namespace Game.Tests
{
    // The magazines: each shot spends a shell; a simple magazine gives a shell back every reload time, a timed
    // one reloads whole after its run; an ammo crate fills both.
    public class MagazineControllerTests : BattleTest
    {
        /// <summary>
        /// Every cause reported by tapShoot, in order; a tap swallowed by the cooldown adds
        /// nothing.
        /// </summary>
        private readonly List<Cause> _shots = new List<Cause>();
        private readonly WeaponRifle _rifle;

        public MagazineControllerTests()
        {
            Battlefield();
            _rifle = Arm<WeaponRifle>(RiflePrefab());
            _rifle.tapShoot += _shots.Add;
        }

        private void TapTarget(int times)
        {
            for (int i = 0; i < times; i++)
            {
                // The tap aims just above a target placed at (40, 0, 0); the 0.3 s wait between
                // taps clears the cooldown.
                Tap(new Vector3(40f, 2f, 0f));
                Wait(0.3f);
            }
        }

        // A crate's reward, as the crate raises it when shot.
        private static void CrateReward(CratePattern.ERewardType reward)
        {
            // Reads the private static event field of Crate and calls its delegates with a null
            // sender, the reward and 1; if nothing is subscribed, the field is null and this
            // throws.
            Delegate earned = (Delegate)typeof(Crate).GetField("RewardHasBeenEarnedEvent", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            earned.DynamicInvoke(null, reward, 1);
        }

        [Fact]
        public void AnEmptyMagazineRefusesTheShotUntilTheReloadGivesAShellBack()
        {
            DestroyableObjects target = Target(new Vector3(40f, 0f, 0f));
            List<int> counts = new List<int>();
            _rifle.Magazine.magazineProperties.bulletCountChanged += (current, max) => counts.Add(current);

            TapTarget(6);
            Assert.Equal(new[] { Cause.E_NONE, Cause.E_NONE, Cause.E_NONE, Cause.E_NONE, Cause.E_NONE, Cause.E_NO_AMMO }, _shots);
            // Five shots went out before the sixth was refused, 30 each: 5 × 30 = 150.
            Assert.Equal(150, Lost(target));
            Wait(0.5f);
            TapTarget(1);

            Assert.Equal(Cause.E_NONE, _shots[6]);
            // The count falls from 4 to 0 over five shots, the reload gives one shell back during
            // the 0.5 s wait, and the seventh shot spends it.
            Assert.Equal(new[] { 4, 3, 2, 1, 0, 1, 0 }, counts);
        }

        [Fact]
        public void ATapDuringTheCooldownBetweenTwoShellsIsIgnored()
        {
            Tap(new Vector3(40f, 2f, 0f));
            // The second tap in the same frame falls in the cooldown: it neither fires nor
            // reports, so two causes are recorded and 5 − 2 = 3 shells remain.
            Tap(new Vector3(40f, 2f, 0f));
            Wait(0.3f);
            Tap(new Vector3(40f, 2f, 0f));

            Assert.Equal(new[] { Cause.E_NONE, Cause.E_NONE }, _shots);
            Assert.Equal(3, _rifle.Magazine.magazineProperties.currentNbShells);
        }

        [Fact]
        public void AnAmmoCrateFillsTheMagazinesAndAHealthCrateDoesNot()
        {
            WeaponBombTrail trail = Arm<WeaponBombTrail>(TrailPrefab<WeaponBombTrail>("BombTrail"));
            TapTarget(5);
            trail.Magazine.magazineProperties.currentNbShells = 1;

            CrateReward(CratePattern.ERewardType.REWARD_TYPE_HEALTH);
            // Five taps emptied the rifle; the health reward leaves it at 0, while the ammo reward
            // fills both it and the trail to 5.
            Assert.Equal(0, _rifle.Magazine.magazineProperties.currentNbShells);
            CrateReward(CratePattern.ERewardType.REWARD_TYPE_AMMO);

            Assert.Equal(5, _rifle.Magazine.magazineProperties.currentNbShells);
            Assert.Equal(5, trail.Magazine.magazineProperties.currentNbShells);
        }
    }
}

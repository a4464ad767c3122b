/*
 * Tests tap weapons on the battlefield shared with the other weapon tests. Each weapon is armed
 * from its prefab, and its tapShoot event is recorded, so every tap leaves the reason the weapon
 * gave for shooting or not. Targets are hittable objects placed on the ground, and every tap aims
 * 2 units above one. After a short wait of game time, each test checks the hit points lost, the
 * shells left, the range feedback or an achievement.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Cause = WeaponTapProjectile.ENoShootCause;

namespace Game.Tests
{
    // The rifle and the shotgun: a tap on a target in range and in sight sends a bullet that hits it.
    public class TapWeaponTests : BattleTest
    {
        /// <summary>
        /// Every tap's no-shoot cause in order. E_NONE means the weapon fired.
        /// </summary>
        private readonly List<Cause> _shots = new List<Cause>();

        public TapWeaponTests()
        {
            Battlefield();
        }

        /// <summary>
        /// Arms the weapon and records its tapShoot causes into the list.
        /// </summary>
        private T Weapon<T>(GameObject prefab) where T : WeaponTapProjectile
        {
            T weapon = Arm<T>(prefab);
            weapon.tapShoot += _shots.Add;
            return weapon;
        }

        [Fact]
        public void ATapOnATargetInRangeSendsABulletThatHitsIt()
        {
            WeaponRifle rifle = Weapon<WeaponRifle>(RiflePrefab());
            DestroyableObjects target = Target(new Vector3(40f, 0f, 30f));
            List<AbstractWeapon.EWeapon> spent = new List<AbstractWeapon.EWeapon>();
            AbstractWeapon.weaponUsedAmmo += spent.Add;

            // The bullet needs travel time: nothing is lost at the tap, and 30 hit points are lost
            // after 0.3 s.
            Tap(new Vector3(40f, 2f, 30f));
            Assert.Equal(0, Lost(target));
            Wait(0.3f);

            Assert.Equal(30, Lost(target));
            Assert.Equal(new[] { Cause.E_NONE }, _shots);
            // One shell is spent, leaving 4, and the ammo event reports the rifle once.
            Assert.Equal(4, rifle.Magazine.magazineProperties.currentNbShells);
            Assert.Equal(new[] { AbstractWeapon.EWeapon.E_SIMPLERIFLE }, spent);
        }

        [Fact]
        public void ATapOutOfRangeBlinksTheRangeCircleAndShootsNothing()
        {
            WeaponRifle rifle = Weapon<WeaponRifle>(RiflePrefab());
            // A target at x = 150 is out of the rifle's short range.
            DestroyableObjects target = Target(new Vector3(150f, 0f, 0f));

            Tap(new Vector3(150f, 2f, 0f));
            Wait(0.5f);

            Assert.Equal(new[] { Cause.E_OUT_OF_RANGE }, _shots);
            Assert.True(Get<bool>(RangeFeedback.GetInstance(RangeData.ERange.E_RANGE_SHORT), "_blinking"));
            Assert.Equal(0, Lost(target));
            // An out-of-range tap spends no shell, so the magazine still holds 5.
            Assert.Equal(5, rifle.Magazine.magazineProperties.currentNbShells);
            // 0.5 s already waited plus 1.6 s makes 2.1 s, past the 2 s blink.
            Wait(1.6f); // the blink lasts its curve: 2 s
            Assert.False(Get<bool>(RangeFeedback.GetInstance(RangeData.ERange.E_RANGE_SHORT), "_blinking"));
        }

        [Fact]
        public void ATargetBehindAWallIsNotShot()
        {
            Weapon<WeaponRifle>(RiflePrefab());
            DestroyableObjects target = Target(new Vector3(60f, 0f, 0f));
            // The wall at x = 30 is on the static gameplay layer and lies between the weapon and
            // the target at x = 60.
            GameObject wall = new GameObject("Wall", typeof(BoxCollider));
            wall.layer = LayerMask.NameToLayer("StaticGameplayObject");
            wall.transform.position = new Vector3(30f, 0f, 0f);
            wall.GetComponent<BoxCollider>().size = new Vector3(2f, 20f, 20f);

            Tap(new Vector3(60f, 2f, 0f));
            Wait(0.5f);

            Assert.Equal(new[] { Cause.E_NO_VISIBILITY }, _shots);
            Assert.Equal(0, Lost(target));
        }

        [Fact]
        public void TheShotgunMainShotHitsItsTargetOnceAndThePelletsFlyAroundIt()
        {
            WeaponShotgun shotgun = Weapon<WeaponShotgun>(ShotgunPrefab());
            DestroyableObjects target = Target(new Vector3(40f, 0f, 0f));

            for (int shot = 0; shot < 3; shot++)
            {
                Tap(new Vector3(40f, 2f, 0f));
                Wait(0.5f);
            }

            Assert.Equal(new[] { Cause.E_NONE, Cause.E_NONE, Cause.E_NONE }, _shots);
            // Three shots at 30 each make 90, so the pellets add no damage to the target aimed at.
            Assert.Equal(90, Lost(target));
            Assert.Equal(2, shotgun.Magazine.magazineProperties.currentNbShells);
        }

        [Fact]
        public void TheShotgunPelletsReachATargetStandingOnTheShotLineBehindTheAim()
        {
            Weapon<WeaponShotgun>(ShotgunPrefab());
            Target(new Vector3(40f, 0f, 0f));
            DestroyableObjects behind = Target(new Vector3(51f, 0f, 0f));
            behind.transform.localScale = new Vector3(3f, 3f, 3f);

            Tap(new Vector3(40f, 2f, 0f));
            Wait(0.5f);

            Assert.Equal(30, Lost(behind));
        }

        [Fact]
        public void AHittableOnTheStaticLayerIsNoWallForTheShot()
        {
            Weapon<WeaponRifle>(RiflePrefab());
            DestroyableObjects building = Target(new Vector3(40f, 0f, 30f));
            // A target moved onto the static layer is still hit, not treated as a wall.
            building.gameObject.layer = LayerMask.NameToLayer("StaticGameplayObject");

            Tap(new Vector3(40f, 2f, 30f));
            Wait(0.3f);

            Assert.Equal(new[] { Cause.E_NONE }, _shots);
        }

        [Fact]
        public void APiercingBulletOnAnEnemyInCoverEarnsItsAchievement()
        {
            Valbezo.Shop.Instance.GetShopItem("PowerRiflePiercingBullets").Give(1, false);
            Weapon<WeaponRifle>(RiflePrefab());
            DestroyableObjects covered = Target(new Vector3(40f, 0f, 0f));
            // The covered target still loses the full 30, and the piercing hit unlocks achievement
            // 08.
            covered.Covered = true;

            Tap(new Vector3(40f, 2f, 0f));
            Wait(0.3f);

            Assert.Equal(30, Lost(covered));
            Assert.True(Valbezo.AchievementsLeaderboards.instance.IsAchievementUnlock(Valbezo.E_ACHIEVEMENTS.E_ACHIEVEMENT_08));
        }

        [Fact]
        public void FragmentationBulletsBurstOnTwoNeighboursForHalfTheDamage()
        {
            Valbezo.Shop.Instance.GetShopItem("PowerRifleFragmentationBullet").Give(1, false);
            // Arm is used directly here, so no cause is recorded for this shot.
            Arm<WeaponRifle>(RiflePrefab());
            DestroyableObjects target = Target(new Vector3(40f, 0f, 0f));
            // Two neighbours are 5 and 6 units from the target, and a third is 40 units away. The
            // first two each lose 15, half of 30, and the far one loses nothing.
            DestroyableObjects[] neighbours = { Target(new Vector3(45f, 0f, 0f)), Target(new Vector3(40f, 0f, 6f)), Target(new Vector3(80f, 0f, 0f)) };

            Tap(new Vector3(40f, 2f, 0f));
            Wait(1f);

            Assert.Equal(30, Lost(target));
            Assert.Equal(new[] { 15, 15, 0 }, System.Array.ConvertAll(neighbours, Lost));
        }
    }
}

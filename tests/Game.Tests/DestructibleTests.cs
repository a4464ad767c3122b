/*
 * Shoots barrels and buildings with a rifle by tapping just above them and waiting between shots.
 * It then checks the damage dealt to nearby targets and which model each object shows. The
 * barrel's explosion, napalm and area detector are set through private fields before it is placed.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // What the player can shoot on the battlefield besides the enemies: explosive barrels and buildings.
    public class DestructibleTests : BattleTest
    {
        public DestructibleTests()
        {
            Battlefield();
            Arm<WeaponRifle>(RiflePrefab());
        }

        private void Shoot(Vector3 at, int times)
        {
            for (int i = 0; i < times; i++)
            {
                // Taps 2 units above the given point and waits 0.3 s after each tap.
                Tap(at + 2f * Vector3.up);
                Wait(0.3f);
            }
        }

        [Fact]
        public void AShotBarrelBlowsUpThenBurnsItsSurroundingsUntilItGoes()
        {
            ExplosiveBarrel barrel = Scene<ExplosiveBarrel>("Barrel", b =>
            {
                Set(b, "_explosionPrefab", Fx("Explosion"));
                Set(b, "_napalmPrefab", LoopingFx("Napalm"));
                Set(b, "_areaDetectionPrefab", Detector());
                SetDamage(b, "_explosionDamage", 30);
                SetDamage(b, "_napalmDamage", 5);
                // A box collider centred one unit up, on the Hittable layer, gives the tap
                // something to hit.
                b.gameObject.AddComponent<BoxCollider>().center = Vector3.up;
                b.gameObject.layer = LayerMask.NameToLayer("Hittable");
            });
            barrel.transform.position = new Vector3(40f, 0f, 0f);
            // The near target is 6 units from the barrel; the far one is 20 units away, beyond the
            // fire's reach as the test expects.
            DestroyableObjects near = Target(new Vector3(46f, 0f, 0f));
            DestroyableObjects far = Target(new Vector3(60f, 0f, 0f));

            Shoot(barrel.transform.position, 1);
            Assert.False(Get<GameObject>(barrel, "_barrel").activeSelf);
            Assert.Equal(30, Lost(near));
            Wait(11f);

            // After the 30-point blast, another 90 to 100 at 5 per hit means 18 to 20 napalm hits.
            Assert.InRange(Lost(near), 120, 130);
            Assert.Equal(0, Lost(far));
            Assert.True(barrel == null);
        }

        [Fact]
        public void ABuildingShowsItsDamageBelowItsRatioThenFalls()
        {
            DestroyableObjects building = Target(new Vector3(40f, 0f, 0f), 100);
            int falls = 0;
            // Counts destroyed events so the test can check for a single fall over the five shots.
            building.HasBeenDestroyedEvent += sender => falls++;

            Shoot(building.transform.position, 1);
            Assert.True(building.HealthyObject.activeSelf);
            Shoot(building.transform.position, 1);
            Assert.False(building.HealthyObject.activeSelf);
            Assert.True(building.DestroyedObject.activeSelf);
            Shoot(building.transform.position, 3);

            Assert.Equal(1, falls);
            Assert.True(building._destroyed);
            Assert.False(building.IsAlive);
        }
    }
}

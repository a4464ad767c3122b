/*
 * Builds a WeaponInstantiator with rifle, mortar, machine gun and flamethrower prefabs and checks
 * which weapon ends up in each gesture slot. Items are given through the shop before the
 * instantiator is built. MissionVariables keeps the equipped choice when it is recreated, and a
 * weapon lent for one mission gives its slot back when the in-game scene is left.
 */
using UnityEngine;
using Valbezo;
using Xunit;
using EWeapon = AbstractWeapon.EWeapon;
using EWeaponType = AbstractWeapon.EWeaponType;

namespace Game.Tests
{
    // The weapons of a mission: the one equipped for each gesture, brought by the WeaponInstantiator with the
    // upgrades the player owns, and registered for the mission.
    public class WeaponTests : BattleTest
    {
        public WeaponTests()
        {
            Battlefield();
        }

        /// <summary>
        /// Gives one unit of each named shop item, so weapons and upgrades are owned before the
        /// instantiator reads them.
        /// </summary>
        private static void Own(params string[] items)
        {
            foreach (string item in items)
            {
                Shop.Instance.GetShopItem(item).Give(1, false);
            }
        }

        private static WeaponInstantiator Instantiator()
        {
            // The instantiator's private prefab fields are filled through reflection in the scene
            // callback.
            return Scene<WeaponInstantiator>("Weapons", weapons =>
            {
                Set(weapons, "_simpleRifle", RiflePrefab());
                Set(weapons, "_mortar", LobbingPrefab<WeaponMortar>("Mortar"));
                Set(weapons, "_machinegun", MachineGunPrefab());
                Set(weapons, "_flamethrower", FlameThrowerPrefab());
            });
        }

        [Fact]
        public void TheEquippedWeaponsComeWithTheirOwnedUpgrades()
        {
            Own("PowerRifle", "PowerRifleRangeImproved", "PowerMachineGun", "PowerMachineGunAmmoImproved");
            // One frame after the purchases and another after building the instantiator come
            // before inputs are enabled.
            PlayerLoop.Frame();
            Instantiator();
            PlayerLoop.Frame();
            AbstractWeapon.EnableInputs(true);
            DestroyableObjects target = Target(new Vector3(150f, 0f, 0f));

            // A tap at the target fires the rifle; 30 lost hit points and 40 machine gun shells
            // reflect the owned upgrades, and with no long-press weapon owned that slot stays
            // empty.
            Tap(new Vector3(150f, 2f, 0f));
            Wait(1f);

            Assert.Equal(30, Lost(target));
            Assert.Equal(40, AbstractWeapon.GetInstanceByType(EWeaponType.E_DOUBLELONGPRESS).Magazine.magazineProperties.maxShells);
            Assert.IsType<WeaponMachineGun>(AbstractWeapon.GetInstance(EWeapon.E_MACHINEGUN));
            Assert.Null(AbstractWeapon.GetInstanceByType(EWeaponType.E_LONGPRESS));
            Assert.Equal(EWeapon.E_NONE, MissionVariables.EquippedLongPressWeapon);
        }

        [Fact]
        public void AWeaponBoughtForAnEmptySlotIsEquippedAndTheChoiceIsKept()
        {
            PlayerLoop.Frame();
            Assert.Equal(EWeapon.E_NONE, MissionVariables.EquippedTapWeapon);

            Own("PowerShotgun", "PowerRifle");
            // Buying the shotgun for the empty tap slot equips it, and buying the rifle afterwards
            // does not replace it; equipping the mortar in the tap slot is refused, while the
            // rifle is accepted.
            Assert.Equal(EWeapon.E_SHOTGUN, MissionVariables.EquippedTapWeapon);
            MissionVariables.SetCurrentEquippedWeapon(EWeaponType.E_TAP, EWeapon.E_MORTAR);
            Assert.Equal(EWeapon.E_SHOTGUN, MissionVariables.EquippedTapWeapon);
            MissionVariables.SetCurrentEquippedWeapon(EWeaponType.E_TAP, EWeapon.E_SIMPLERIFLE);

            // MissionVariables is destroyed and recreated, with a frame after each step, and the
            // rifle choice must survive.
            Object.Destroy(MissionVariables.Instance.gameObject);
            PlayerLoop.Frame();
            Add<MissionVariables>("MissionVariables");
            PlayerLoop.Frame();
            Assert.Equal(EWeapon.E_SIMPLERIFLE, MissionVariables.EquippedTapWeapon);
        }

        [Fact]
        public void DedeLaBraiseMissionLendsTheFlamethrowerUntilItEnds()
        {
            Own("PowerMachineGun");
            PlayerLoop.Frame();
            // With the private static level name set to Map_04b, the flamethrower takes the double
            // long press slot although the machine gun is owned; leaving the in-game scene gives
            // the slot back to the machine gun.
            typeof(LoadingSceneManager).GetField("_sCurLevelName", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, "Map_04b");

            Instantiator();

            Assert.IsType<WeaponFlameThrower>(AbstractWeapon.GetInstanceByType(EWeaponType.E_DOUBLELONGPRESS));
            Assert.Equal(EWeapon.E_FLAMETHROWER, MissionVariables.EquippedDoubleLongPressWeapon);
            InGameScene.WillExitInGameScene();
            Assert.Equal(EWeapon.E_MACHINEGUN, MissionVariables.EquippedDoubleLongPressWeapon);
        }
    }
}

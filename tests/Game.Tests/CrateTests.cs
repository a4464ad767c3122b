/*
 * Exercises crates dropped by killed soldiers. The constructor sets the reward odds, the crate
 * pool, and the crate manager with its sound lists, and DropACrate kills the first soldier so a
 * crate comes out of the pool. A static reward event appends "reward amount" strings to a list,
 * which the tests read to see rewards. The pool's free count shows when crates are taken and given
 * back. The bunker's hit points and child models show a health reward landing, and stored settings
 * show the war goody count.
 */
using System.Collections.Generic;
using UnityEngine;
using Valbezo.Game;
using Xunit;

namespace Game.Tests
{
    public class CrateTests : MissionTest
    {
        private readonly CratePattern _pattern = new CratePattern();
        private readonly Pool _crates;
        private readonly List<string> _rewards = new List<string>();

        public CrateTests()
        {
            AddBattlefield(2);
            GameObject prefab = Prefab("Crate", typeof(BoxCollider), typeof(Crate));
            // The prefab gets a child box and a non-looping opening particle system with a
            // half-second lifetime, so the opening effect ends on its own.
            PlayerLoop.Create("NoRotation_Box", true).transform.parent = prefab.transform;
            ParticleSystem opening = PlayerLoop.Create("PRO_SFX_Opening", true, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            opening.transform.parent = prefab.transform;
            opening.loop = false;
            opening.startLifetime = 0.5f;
            // One hit point, so any damaging shot opens the crate.
            prefab.GetComponent<Crate>().hitPointProperties = Hp(1);

            _pattern.cratePrefab = prefab;
            // All odds go on the third slot, which the assertions show to be the health reward;
            // the war goody test moves them to the fourth slot.
            _pattern.percentagesByRewardType = new List<float> { 0f, 0f, 100f, 0f };
            Dress = soldier => Set(soldier, "lootProperties", new LootProperties(_pattern, 100f));
            // Two crates sit in the pool while the manager allows only one active at a time; the
            // too-many test depends on this.
            _crates = NewPool(prefab, 2, true);
            CrateManager manager = Node<CrateManager>("CrateManager", Vector3.zero);
            Set(manager, "CratePoolList", new List<Pool> { _crates });
            Set(manager, "maxNumberOfActiveCrate", 1);
            foreach (string sounds in new[] { "_crateSpawnSounds", "_crateBreakSounds", "_crateCoinsSounds", "_crateAmmoSounds", "_crateHealthSounds", "_crateWarGoodySounds" })
            {
                Set(manager, sounds, new List<AudioClip> { Clip() });
            }
            Node<WarGoodiesManager>("WarGoodiesManager", Vector3.zero);
            Crate.RewardHasBeenEarnedEvent += (crate, reward, amount) => _rewards.Add(reward + " " + amount);
        }

        private Crate DropACrate(string pattern)
        {
            SendSoldiers(WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, pattern);
            PlayerLoop.Run(170);
            Soldiers()[0].Hit(Damage(1000, AmmoType.E_NORMAL));
            // Only one soldier has died at this point, so the first active crate is the one just
            // dropped.
            return new List<GameObject>(_crates.ActiveInstances)[0].GetComponent<Crate>();
        }

        [Fact]
        public void ASoldierDropsACrateWhereItFellWhichPopsUpAndCanBeShot()
        {
            Crate crate = DropACrate("Single");
            Assert.Equal(TrenchSpot, crate.transform.position);
            // The crate starts at zero scale and pops up to full size within the next 12 steps.
            Assert.Equal(Vector3.zero, crate.transform.localScale);
            Assert.True(crate.collider.enabled);

            PlayerLoop.Run(12);
            Assert.Equal(Vector3.one, crate.transform.localScale);
            // One of the two pooled crates is still in use.
            Assert.Equal(1, _crates.AvailableObjectCount);
        }

        [Fact]
        public void AShotCrateGivesItsRewardAndOnceOpenedGoesBackToItsPool()
        {
            Crate crate = DropACrate("Single");
            // The health reward adds 50, so 530 afterwards means 480 before the crate was shot. At
            // 480 the damaged model shows; at 530 the healthy one does.
            TheBunker.Hit(Damage(520, AmmoType.E_NORMAL));
            Assert.True(TheBunker.transform.Find("damagedBunker").gameObject.activeSelf);

            crate.Hit(Damage(10, AmmoType.E_NORMAL));
            Assert.Equal(new[] { "REWARD_TYPE_HEALTH 50" }, _rewards);
            Assert.Equal(530, TheBunker.hitPointProperties.hitPoint);
            Assert.True(TheBunker.transform.Find("healthyBunker").gameObject.activeSelf);
            Assert.False(crate.collider.enabled);

            // One frame after opening, the crate's visual is hidden while its root stays active
            // for the opening. 16 steps later the root is off and both crates are free.
            PlayerLoop.Frame();
            Assert.False(crate.CrateObject.activeSelf);
            Assert.True(crate.gameObject.activeSelf);
            PlayerLoop.Run(16);
            Assert.False(crate.gameObject.activeSelf);
            Assert.Equal(2, _crates.AvailableObjectCount);
        }

        [Fact]
        public void ACrateTooManyOpensWithoutRewardAndGoesBack()
        {
            // With one active crate allowed, killing a second soldier makes the first crate go
            // back without giving a reward, leaving one crate out.
            Crate first = DropACrate("Cleared");
            Soldiers()[1].Hit(Damage(1000, AmmoType.E_NORMAL));
            PlayerLoop.Run(20);

            Assert.False(first.gameObject.activeSelf);
            Assert.Equal(1, _crates.AvailableObjectCount);
            Assert.Empty(_rewards);
        }

        [Fact]
        public void AWarGoodyComesFromOneCrateAMissionAndCountsForTheLevelThenCoinsComeInstead()
        {
            _pattern.percentagesByRewardType = new List<float> { 0f, 0f, 0f, 100f };
            // Two war goodies are already stored as earned. The one from this mission brings the
            // count to 3 and closes further goodies, so the second crate pays dollars instead.
            UserSettings.Instance.SetStoredValue(EEnvDict.Prod, "NumberOfEarnedWarGoodyInMainMenu", 2);
            DropACrate("Cleared").Hit(Damage(10, AmmoType.E_NORMAL));
            Soldiers()[1].Hit(Damage(1000, AmmoType.E_NORMAL));
            PlayerLoop.Run(20);
            new List<GameObject>(_crates.ActiveInstances)[0].GetComponent<Crate>().Hit(Damage(10, AmmoType.E_NORMAL));

            Assert.Equal("REWARD_TYPE_WAR_GOODIES 1", _rewards[0]);
            Assert.Matches("^REWARD_TYPE_DOLLARS (50|60|70|80|90|100)$", _rewards[1]); // 40 + a d6 of 10
            int earned;
            UserSettings.Instance.GetStoredValue(EEnvDict.Prod, "NumberOfEarnedWarGoodyInMainMenu", out earned);
            Assert.Equal(3, earned);
            Assert.False(WaveManager.Instance.CanGiveAWarGoody);
        }
    }
}

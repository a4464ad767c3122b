using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BunkerTests : MissionTest
    {
        private readonly Bunker _bunker;

        public BunkerTests()
        {
            AddServices(100);
            _bunker = TheBunker;
            Open();
            PlayerLoop.Frame();
        }

        private bool Shows(string state)
        {
            return _bunker.transform.Find(state).gameObject.activeSelf;
        }

        private AudioClip Playing()
        {
            AudioSource source = Object.FindObjectsOfType(typeof(AudioSource)).Cast<AudioSource>().SingleOrDefault(s => s.isPlaying);
            return source == null ? null : source.clip;
        }

        [Fact]
        public void TheBunkerShowsItsDamageStateWithASoundAsItLosesHitPoints()
        {
            // 45 damage leaves 55 of the 100 hit points, still healthy and silent; 10 more, down
            // to 45, shows the damaged state.
            _bunker.Hit(Damage(45, AmmoType.E_NORMAL));
            Assert.True(Shows("healthyBunker"));
            Assert.Null(Playing());

            _bunker.Hit(Damage(10, AmmoType.E_NORMAL));
            Assert.False(Shows("healthyBunker"));
            Assert.True(Shows("damagedBunker"));
            Assert.Same(Get<AudioClip>(_bunker, "destructionClip1"), Playing());

            // Lets the first clip end: Playing uses SingleOrDefault, which throws if two sources
            // play at once.
            PlayerLoop.Run(31);
            // 30 more leaves 15 hit points, which shows the critical state.
            _bunker.Hit(Damage(30, AmmoType.E_NORMAL));
            Assert.False(Shows("damagedBunker"));
            Assert.True(Shows("criticalBunker"));
            Assert.Same(Get<AudioClip>(_bunker, "destructionClip2"), Playing());
        }

        [Fact]
        public void ARevivedBunkerShowsItsStateAgain()
        {
            _bunker.Kill(Damage(1, AmmoType.E_NORMAL));
            Assert.True(Shows("criticalBunker"));
            // With 100 hit points, a ratio of 0.6 revives the bunker to 60.
            _bunker.ResurectWithRatio(0.6f);
            Assert.Equal(60, _bunker.hitPointProperties.hitPoint);
            Assert.True(Shows("healthyBunker"));
            Assert.False(Shows("criticalBunker"));
        }

        [Fact]
        public void AnEnemyShotIsAimedAtTheSideOfTheBunkerFacingTheShooter()
        {
            Vector3 shooter = new Vector3(30f, 0f, 40f);
            for (int i = 0; i < 20; i++)
            {
                Vector3 hit = _bunker.GetRandomHitPosition(shooter);
                Vector3 fromAxis = hit - _bunker.transform.position;
                Assert.InRange(fromAxis.y, 0f, 10f);
                fromAxis.y = 0f;
                // Hits land on a ring 12 to 13.5 units from the bunker's axis, up to 10 high, on
                // the half facing the shooter (positive dot product).
                Assert.InRange(fromAxis.magnitude, 11.99f, 13.51f);
                Assert.True(Vector3.Dot(fromAxis, shooter - _bunker.transform.position) > 0f);
            }
        }
    }
}

using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Area detection and area effects: trigger colliders gather the hittables inside, then an effect (damage)
    // is applied to each, at once or every interval for a burning time.
    public class AreaEffectTests : BattleTest
    {
        private readonly DestroyableObjects _inside;
        private readonly DestroyableObjects _rejected;
        private readonly DestroyableObjects _outside;

        public AreaEffectTests()
        {
            Battlefield();
            _inside = Target(new Vector3(3f, 0f, 0f));
            _inside.gameObject.AddComponent<SphereCollider>();
            _rejected = Target(new Vector3(-3f, 0f, 0f));
            _outside = Target(new Vector3(30f, 0f, 0f));
        }

        private static TriggersAreaDetection Zone()
        {
            TriggersAreaDetection zone = ((GameObject)Object.Instantiate(Detector())).GetComponent<TriggersAreaDetection>();
            zone.GetComponent<SphereCollider>().radius = 8f;
            return zone;
        }

        private static T Effect<T>(T effect, PowerGameplayEffect gameplay) where T : PowerAreaEffect
        {
            effect.gameplayEffect = gameplay;
            gameplay.damageProperties.DamageMin = gameplay.damageProperties.DamageMax = 10;
            return effect;
        }

        [Fact]
        public void ADetectionReportsEachHittableInsideOnceLeavingOutTheRejectedWhenAsked()
        {
            TriggersAreaDetection zone = Zone();
            List<Hittable> found = null;
            zone.AddRejected(_rejected);
            zone.StartTrigger(sender => found = sender.Detect(), true);
            Assert.Null(found);
            PlayerLoop.Frame();
            Assert.Equal(new Hittable[] { _inside }, found);

            zone.StopTrigger();
            PlayerLoop.Frame();
            zone.StartTrigger(sender => found = sender.Detect());
            PlayerLoop.Frame();
            Assert.Equal(2, found.Count);
            Assert.Contains(_rejected, found);
        }

        [Fact]
        public void ADirectEffectHitsWhatIsInsideOnceThenEnds()
        {
            DirectTriggersAreaEffect effect = Effect(Add<DirectTriggersAreaEffect>("Blast"), Add<PowerDamage>("Damage"));
            effect.areaDetection = Zone();
            int ends = 0;
            effect.end += go => ends++;

            effect.StartAreaEffect();
            Wait(1f);

            Assert.Equal(new[] { 10, 10, 0 }, new[] { Lost(_inside), Lost(_rejected), Lost(_outside) });
            Assert.Equal(1, ends);
        }

        [Fact]
        public void ADamageOverTimeHurtsEveryIntervalForItsBurningTimeThenEnds()
        {
            DotTriggersAreaEffect effect = Effect(Add<DotTriggersAreaEffect>("Fire"), Add<PowerDamageDouble>("Burn"));
            ((PowerDamageDouble)effect.gameplayEffect).damageProperties2.DamageMin = 1;
            ((PowerDamageDouble)effect.gameplayEffect).damageProperties2.DamageMax = 1;
            effect.areaDetection = Zone();
            effect.BurningTime = 3.5f;
            effect.DotEffectInterval = 1f;
            int ends = 0;
            effect.end += go => ends++;
            PlayerLoop.Frame();

            effect.StartAreaEffect();
            Wait(5f);

            Assert.Equal(33, Lost(_inside));
            Assert.Equal(1, ends);
            Assert.Equal(0, Lost(_outside));
        }
    }
}

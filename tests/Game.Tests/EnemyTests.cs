/*
 * Follows enemy soldiers through a mission: walking linked paths, taking a spot in a destination
 * zone, shooting the bunker and being hit or killed. It also covers how they react to paths that
 * are cut or whose objects disappear. Tests send soldiers by wave pattern, run the player loop for
 * a set number of steps, and compare the controller types a soldier goes through against an
 * expected order. Zones report their free spots, so a kill or a cut path shows up as a spot given
 * back. The graph tests query paths by the trench's Dijkstra id after a soldier is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Scripts.Tutorial;
using Xunit;

namespace Game.Tests
{
    public class EnemyTests : MissionTest
    {
        /// <summary>
        /// Controller types compared with GetCurrentControllerType and with the controller lists a
        /// soldier goes through.
        /// </summary>
        private static readonly Type Walking = typeof(CharacterControllerWalking);
        private static readonly Type Shooting = typeof(CharacterControllerShooting);
        private static readonly Type Dying = typeof(CharacterControllerSimpleDeath);

        public EnemyTests()
        {
            AddBattlefield();
        }

        /// <summary>
        /// Sends one endless wave of the Single pattern and returns its first soldier.
        /// </summary>
        private Character SendOneSoldier()
        {
            SendSoldiers(WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, "Single");
            return Soldiers()[0];
        }

        [Fact]
        public void ASoldierWalksItsPathsToTheirEndThenTakesASpotAndShoots()
        {
            Character soldier = SendOneSoldier();
            Assert.Equal(Walking, soldier.controller.GetCurrentControllerType());

            PlayerLoop.Run(60);
            Assert.Same(Hill, soldier.GetComponent<CharacterControllerWalking>().Spline);
            // Within the next 100 steps, only walking and then shooting are expected.
            Assert.Equal(new List<Type> { Walking, Shooting }, Controllers(soldier, 100));

            Assert.Equal(Character.ECharacterState.E_CHARACTER_STATE_SHOOTING, soldier.CharacterState);
            Assert.True((soldier.transform.position - TrenchSpot).magnitude < 0.01f);
            // The trench's only spot is taken; the kill test shows it freed again.
            Assert.Equal(0, Trench.AvailablePositionCount);
        }

        [Fact]
        public void AShooterHitsTheBunkerEachCooldownWithAMuzzleFlashAndABulletBurstingOnIt()
        {
            // One flash, one bullet and one impact, each in a pool of one, so each free count
            // shows whether its object has gone back.
            Pool[] pools = { NewPool(Prefab("Flash", typeof(SimpleFx)), 1, true), NewPool(Prefab("Bullet", typeof(PowerProjectileDirectionnal)), 1, true),
                NewPool(Prefab("Impact", typeof(SimpleFx)), 1, true) };
            Transform fxManager = Level.transform.Find("FXManager");
            Set(fxManager.GetComponent<FXManager>(), "FXPoolList", new List<Pool>(pools));
            Dress = soldier =>
            {
                Set(soldier.shootProperties, "_fireFxPrefab", pools[0].Prefab);
                Set(soldier.shootProperties, "_projectilePrefab", pools[1].Prefab);
                Set(soldier.shootProperties, "_hitBunkerFxPrefab", pools[2].Prefab);
            };
            SendOneSoldier();

            Assert.InRange(RunUntil(() => TheBunker.hitPointProperties.hitPoint < 1000, 330), 275, 300); // arrived, then the 5 s cooldown
            int afterOneShot = TheBunker.hitPointProperties.hitPoint;
            // One shot takes the bunker from 1000 to between 940 and 960.
            Assert.InRange(afterOneShot, 940, 960);
            Assert.Single(pools[0].ActiveInstances);
            GameObject bullet = pools[1].ActiveInstances.Single();
            GameObject impact = fxManager.Find("Impact(Clone)").gameObject;
            // The impact object already exists but stays off until the bullet arrives.
            Assert.False(impact.activeSelf);

            PlayerLoop.Run(10);
            Assert.All(pools, pool => Assert.Equal(1, pool.AvailableObjectCount));
            Vector3 fromAxis = impact.transform.position - TheBunker.transform.position;
            Assert.Equal(impact.transform.position, bullet.transform.position);
            // The bullet bursts 12 to 13.5 units from the bunker's vertical axis, measured in the
            // horizontal plane.
            Assert.InRange(new Vector2(fromAxis.x, fromAxis.z).magnitude, 11.99f, 13.51f);
            Assert.DoesNotContain("prefab is null", Log.ToString());
            PlayerLoop.Run(140);
            // 140 more steps bring another 40 to 60 damage, one further shot's worth.
            Assert.InRange(TheBunker.hitPointProperties.hitPoint, afterOneShot - 60, afterOneShot - 40);
        }

        [Fact]
        public void AHitSoldierPlaysTheHitOfItsAmmunitionAndABloodFxAtItsBones()
        {
            Pool blood = NewPool(Prefab("Blood", typeof(SimpleFx)), 1, true);
            Set(Level.transform.Find("FXManager").GetComponent<FXManager>(), "FXPoolList", new List<Pool> { blood });
            Dress = soldier =>
            {
                soldier.hitProperties.hitPrefab = blood.Prefab;
                // The hit animations are a comma list, and an entry tagged with an ammo type
                // serves that ammo, so the incendiary hit plays Resist_Fire.
                Set(soldier.walkProperties, "_hitAnimationNames", "Resist_Bullet01,[E_INCENDIARY]Resist_Fire");
                GameObject spine = PlayerLoop.Create("Spine", true);
                spine.transform.parent = soldier.transform;
                spine.transform.localPosition = Vector3.up;
                // The blood is expected at this spine bone, one unit above the soldier.
                soldier.gameObject.AddComponent<SoldierHitFeedback>().bones = spine;
            };
            Character hit = SendOneSoldier();

            hit.Hit(Damage(10, AmmoType.E_INCENDIARY));
            Assert.True(hit.Child.animation.IsPlaying("Resist_Fire"));
            GameObject fx = blood.ActiveInstances.Single();
            Assert.Equal(hit.transform.position + Vector3.up, fx.transform.position);
            PlayerLoop.Run(2);
            Assert.Equal(1, blood.AvailableObjectCount);
        }

        [Fact]
        public void AKilledSoldierFreesItsSpotThenGoesBackToItsPoolOnceItsDeathIsPlayed()
        {
            Character soldier = SendOneSoldier();
            PlayerLoop.Run(160);
            List<Character.ECharacterEventType> events = new List<Character.ECharacterEventType>();
            // Subscribed after the walk so only events from the kill are recorded.
            Character.SomethingHappenToAnyCharacter += (go, e) => events.Add(e);

            soldier.Hit(Damage(1000, AmmoType.E_NORMAL));
            Assert.Equal(Dying, soldier.controller.GetCurrentControllerType());
            // Right after the fatal hit: only DIED has fired, the spot is freed and the body is
            // still active.
            Assert.Equal(new[] { Character.ECharacterEventType.E_CHARACTER_EVENT_DIED }, events);
            Assert.Equal(1, Trench.AvailablePositionCount);
            Assert.True(soldier.gameObject.activeSelf);

            PlayerLoop.Run(35); // the death animation
            Assert.Equal(Character.ECharacterEventType.E_CHARACTER_EVENT_REALLY_DIED, events[1]);
            Assert.False(soldier.gameObject.activeSelf);
            Assert.Empty(WaveManager.Instance.ActiveEnnemies);
            // The pool for this character type shows 8 free again, and the soldier's hit points
            // are back to 100.
            Assert.Equal(8, WaveManager.Instance.GetComponent<CharacterPoolManager>().GetPool(soldier.characterType).AvailableObjectCount);
            Assert.Equal(100, soldier.hitPointProperties.hitPoint);
        }

        [Fact]
        public void ATeleportPathIsCrossedByItsTwoAnimationsInsteadOfWalked()
        {
            Vector3 tunnelEnd = new Vector3(0f, 0f, 60f);
            ValbezoPath tunnel = AddPath("Tunnel", RoadEnd, new Vector3(0f, 0f, 40f), tunnelEnd);
            ValbezoPath hill = AddPath("HillAfterTunnel", tunnelEnd, new Vector3(10f, 0f, 50f), TrenchSpot - Vector3.right);
            Set(tunnel, "m_PathType", ValbezoPath.ValbezoPathType.E_TeleportPath);
            // Road leads only to the tunnel, and the original Hill leads nowhere, so the only way
            // to the trench is through the teleport.
            Link(Road, new[] { tunnel }, new DestinationZone[0]);
            Link(tunnel, new[] { hill }, new DestinationZone[0]);
            Link(hill, new ValbezoPath[0], new DestinationZone[] { Trench });
            Link(Hill, new ValbezoPath[0], new DestinationZone[0]);
            Character soldier = SendOneSoldier();

            // The entry animation starts 55 to 65 steps in, at the road's end.
            Assert.InRange(RunUntil(() => soldier.controller.GetCurrentControllerType() == typeof(CharacterControllerEnterTeleport), 100), 55, 65);
            Assert.True((soldier.transform.position - RoadEnd).magnitude < 0.5f);
            // Within 31 steps the soldier moves from the entry animation to the exit one and is
            // placed at the tunnel's end.
            Assert.Equal(new List<Type> { typeof(CharacterControllerEnterTeleport), typeof(CharacterControllerLeaveTeleport) }, Controllers(soldier, 31));
            Assert.True((soldier.transform.position - tunnelEnd).magnitude < 0.01f);

            Assert.Equal(new List<Type> { typeof(CharacterControllerLeaveTeleport), Walking, Shooting }, Controllers(soldier, 150));
            Assert.True((soldier.transform.position - TrenchSpot).magnitude < 0.01f);
        }

        [Fact]
        public void ASoldierFiresOnceFromANoStopZoneOnItsWayThenWalksOnToItsDestination()
        {
            // A no-stop zone beside the road's end, with Hill as the path taken afterwards.
            NoStopShootZone crater = AddZone<NoStopShootZone>("Crater", RoadEnd + new Vector3(-3f, 0f, 2f));
            Set(crater, "_nextPath", Hill);
            Character soldier = SendOneSoldier();

            PlayerLoop.Run(70);
            Assert.Equal(Shooting, soldier.controller.GetCurrentControllerType());
            Assert.Equal(0, crater.AvailablePositionCount);
            // The soldier fires from the crater, crosses to Hill, walks it and shoots again from
            // the trench. Over these 450 steps the bunker loses one shot's worth and the crater
            // spot is given back.
            Assert.Equal(new List<Type> { Shooting, typeof(CharacterControllerWalkingBetweenTwoPaths), Walking, Shooting }, Controllers(soldier, 450));
            Assert.InRange(TheBunker.hitPointProperties.hitPoint, 940, 960);
            Assert.Equal(1, crater.AvailablePositionCount);
            Assert.True((soldier.transform.position - TrenchSpot).magnitude < 0.01f);
        }

        [Fact]
        public void ASoldierKilledInANoStopZoneGivesItsSpotToTheNextOne()
        {
            Vector3 spot = RoadEnd + new Vector3(-3f, 0f, 2f);
            Set(AddZone<NoStopShootZone>("Crater", spot), "_nextPath", Hill);
            // Two waves of one soldier each; the second must take the crater spot the first one
            // held.
            SendSoldiers(WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, new[] { "Single" }, new[] { "Single" });
            PlayerLoop.Run(80);
            Soldiers()[0].Hit(Damage(1000, AmmoType.E_NORMAL));
            PlayerLoop.Run(35);

            // After the 35-step death, 83 more steps bring the second soldier to the crater spot,
            // shooting.
            PlayerLoop.Run(83);
            Character next = Soldiers()[0];
            Assert.Equal(Shooting, next.controller.GetCurrentControllerType());
            Assert.True((next.transform.position - spot).magnitude < 0.01f);
            Assert.DoesNotContain("no available position", Log.ToString());
        }

        [Fact]
        public void ASoldierSentToAClimberZoneOnceTheTrenchIsFullClimbsThenFallsThreeSecondsLater()
        {
            ClimberZone cliff = AddZone<ClimberZone>("Cliff", TrenchSpot + new Vector3(-4f, 0f, 0f), TrenchSpot + new Vector3(-6f, 0f, 0f));
            // Hill now ends at both the trench and the cliff; with the trench's single spot taken,
            // one soldier of the Ranks pattern goes to the cliff.
            Link(Hill, new ValbezoPath[0], new DestinationZone[] { Trench, cliff });
            SendSoldiers(WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, "Ranks");
            // Single fails the test unless exactly one soldier is headed for the cliff.
            Character climber = Soldiers().Single(soldier => soldier.shootProperties.shootZoneDestination == cliff);

            Assert.Equal(new List<Type> { Walking, typeof(CharacterControllerEndClimbing), Dying }, Controllers(climber, 300).Take(3));
            Hill.DestroyThisPath(); // the spawn point drops the zones cut off, the climber zone among them
        }

        [Fact]
        public void ASoldierFallsWithThePathDestroyedUnderItsFeetAndGivesUpItsSpot()
        {
            Character soldier = SendOneSoldier();
            PlayerLoop.Run(20);

            // Destroying the path the soldier is walking kills it at once.
            Road.DestroyThisPath();
            Assert.False(soldier.IsAlive);
            Assert.Equal(Dying, soldier.controller.GetCurrentControllerType());
            Assert.Equal(1, Trench.AvailablePositionCount);
        }

        [Fact]
        public void ASoldierWhoseWayIsCutAheadGivesUpItsSpotAndFiresFromTheEndOfItsPath()
        {
            Character soldier = SendOneSoldier();
            // Hill is cut before the soldier reaches it, so the soldier stops at the road's end
            // and shoots from there with no destination zone.
            Hill.DestroyThisPath();

            Assert.Equal(new List<Type> { Walking, Shooting }, Controllers(soldier, 60));
            Assert.True((soldier.transform.position - RoadEnd).magnitude < 0.01f);
            Assert.Equal(1, Trench.AvailablePositionCount);
            Assert.Null(soldier.shootProperties.shootZoneDestination);
        }

        [Fact]
        public void TheWayToAZoneListsEveryPathOnIt()
        {
            SendOneSoldier();
            // The path list from Road to the trench holds both paths, in walking order.
            Assert.Equal(new List<ValbezoPath> { Road, Hill }, Road.GetPathAccessibility(Trench.m_DijsktraId));
        }

        [Fact]
        public void AnEmptyNextPathSlotIsSkippedWhenThePathsAreLinked()
        {
            // A null entry in the next path array is passed over, so Hill still links Road to the
            // trench.
            Link(Road, new ValbezoPath[] { null, Hill }, new DestinationZone[0]);
            SendOneSoldier();
            Assert.True(Road.IsNodeAccessible(Trench.m_DijsktraId));
        }

        // A spur path's object is destroyed while a soldier is out: the paths' shared graph goes with it.
        private static void DestroyTheObjectOf(ValbezoPath spur)
        {
            UnityEngine.Object.Destroy(spur.gameObject);
            PlayerLoop.Frame();
        }

        [Fact]
        public void TheNextPathIsStillFoundOnceAnotherPathObjectIsDestroyed()
        {
            // A spur from the road's end straight to the trench spot.
            ValbezoPath spur = AddPath("Spur", RoadEnd, TrenchSpot);
            SendOneSoldier();
            DestroyTheObjectOf(spur);
            // After the spur is gone, Road's next step toward the trench is still Hill.
            Assert.Same(Hill, Road.ComputeNextDestination(Trench.m_DijsktraId));
        }

        [Fact]
        public void ADestroyedPathStaysCutWhenTheGraphIsBuiltAgain()
        {
            ValbezoPath spur = AddPath("Spur", RoadEnd, TrenchSpot);
            SendOneSoldier();
            Hill.DestroyThisPath();
            DestroyTheObjectOf(spur);
            // Hill stays cut when removing the spur makes the graph be built again.
            Assert.False(Road.IsNodeAccessible(Trench.m_DijsktraId));
        }

        [Fact]
        public void APathDestroyedAfterAnotherPathObjectWentFellsItsSoldierWhoGivesUpItsSpot()
        {
            ValbezoPath spur = AddPath("Spur", RoadEnd, TrenchSpot);
            Character soldier = SendOneSoldier();
            DestroyTheObjectOf(spur);
            Road.DestroyThisPath();
            // Even after the graph change, destroying Road kills the soldier and frees the trench
            // spot.
            Assert.False(soldier.IsAlive);
            Assert.Equal(1, Trench.AvailablePositionCount);
        }

        [Fact]
        public void ANegativeSplineIndexWrapsIntoTheSpline()
        {
            Assert.Equal(0, SplineUtil.WrapIndex(-4, 4));
            // -4 wraps to 0 and -5 to 3, the same as taking the index modulo 4 into the range 0 to
            // 3.
            Assert.Equal(3, SplineUtil.WrapIndex(-5, 4));
        }

        [Fact]
        public void AtADefeatSoldiersCelebrateAndAfterAContinueTheyGoBackToWhatTheyDid()
        {
            Character soldier = SendOneSoldier();
            PlayerLoop.Run(160);
            // Killing the bunker ends the game; one frame later the soldier is on its end-game
            // controller.
            TheBunker.Kill(Damage(1, AmmoType.E_NORMAL));
            PlayerLoop.Frame();
            Assert.Equal(typeof(CharacterControllerEndGame), soldier.controller.GetCurrentControllerType());
            Assert.True(soldier.Child.animation.IsPlaying("WC_To_Walk"));

            WaveManager.Instance.Continue();
            // Continue plays Sneeze at once, and within 60 + 150 steps the soldier is back to
            // shooting.
            Assert.True(soldier.Child.animation.IsPlaying("Sneeze"));
            Assert.Equal(new List<Type> { typeof(CharacterControllerEndGame), Shooting }, Controllers(soldier, 60 + 150));
        }
    }
}

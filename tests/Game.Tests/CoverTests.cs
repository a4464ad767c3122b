/*
 * Checks cover feedback. When a soldier in a cover zone is hit, a pooled hit effect plays at the
 * zone and the occluder's outline lights up. The outline then fades along an animation curve until
 * its object is hidden. The constructor builds the battlefield, marks the trench as cover, and
 * wires a feedback manager and a one-triangle occluder through private fields. Each test drives
 * steps through PlayerLoop and reads the pool's free count and the outline material's red channel.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CoverTests : MissionTest
    {
        private static readonly Color Outline = new Color(1f, 0.5f, 0f, 1f);
        private readonly Pool _coverHits;
        private readonly CoverFeedback _sandbags;

        public CoverTests()
        {
            AddBattlefield();
            Set(Trench, "isCover", true);
            CoverFeedbackManager manager = Node<CoverFeedbackManager>("CoverFeedbackManager", Vector3.zero);
            Set(manager, "_outlineMaterial", new Material("Outline"));
            Set(manager, "_outlineBaseColor", Outline);
            // Keys at times 0, 0.05 and 0.5 with values 0, 1 and 0. The outline reaches full
            // strength almost at once and is back to zero by the last key.
            Set(manager, "_outlineAnimation", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.05f, 1f), new Keyframe(0.5f, 0f)));
            // The pool holds a single effect, so one cover hit empties it, and the effect's return
            // shows as the free count going from 0 back to 1.
            _coverHits = NewPool(Prefab("CoverHit", typeof(SimpleFx)), 1, false);
            Set(manager, "_coverFeedbackPool", _coverHits);

            Mesh mesh = new Mesh();
            mesh.vertices = new[] { Vector3.zero, Vector3.right, Vector3.up };
            mesh.normals = new[] { Vector3.up, Vector3.up, Vector3.up };
            mesh.triangles = new[] { 0, 1, 2 };
            _sandbags = Node<CoverFeedback>("Sandbags", TrenchSpot + new Vector3(0f, 0f, 2f));
            Set(_sandbags, "_originalMesh", mesh);
        }

        private Material OutlineMaterial
        {
            // Renderer.material gives this renderer its own material instance, so its color
            // reflects this occluder's outline alone.
            get { return _sandbags.LocalOutlineObject.GetComponent<MeshRenderer>().material; }
        }

        [Fact]
        public void ACoveredShooterHitByABulletFlashesItsCoverWhichFadesWithTheCurve()
        {
            SendSoldiers(WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, "Single");
            PlayerLoop.Run(160);
            Character soldier = Soldiers()[0];
            Assert.True(soldier.Covered);

            soldier.Hit(Damage(10, AmmoType.E_PIERCING));
            // A piercing hit leaves the pool untouched, so the test expects no cover flash for it.
            Assert.Equal(1, _coverHits.AvailableObjectCount);
            soldier.Hit(Damage(10, AmmoType.E_NORMAL));
            // Two hits of 10 take the soldier from 100 to 80, so both count as damage even though
            // only the second flashed the cover.
            Assert.Equal(80, soldier.hitPointProperties.hitPoint);
            Assert.Equal(0, _coverHits.AvailableObjectCount);
            // The hit effect is placed at the cover zone's position, not at the soldier.
            Assert.Equal(Trench.transform.position, new System.Collections.Generic.List<GameObject>(_coverHits.ActiveInstances)[0].transform.position);
            Assert.True(_sandbags.LocalOutlineObject.activeSelf);

            PlayerLoop.Run(2);
            Assert.Equal(1, _coverHits.AvailableObjectCount);
            // Red stays above 0.9 shortly after the hit, near the curve's peak, because the base
            // color's red is 1.
            Assert.True(OutlineMaterial.color.r > 0.9f);
            PlayerLoop.Run(14);
            // After 14 more steps the fade is over and the outline object is switched off.
            Assert.False(_sandbags.LocalOutlineObject.activeSelf);
        }

        [Fact]
        public void AnOccluderShotThroughAgainAndAgainStaysLitUntilTheShotsStop()
        {
            AddWaveManager(WaveManager.EVictoryCondition.E_VICTORY_CONDITION_ENDLESS, new[] { "Single" }, new string[0]);
            Open();
            PlayerLoop.Frame();
            for (int i = 0; i < 30; i++)
            {
                // Called every frame to keep the feedback going, as repeated shots through the
                // occluder would. The test expects this to hold the outline near full brightness.
                _sandbags.LaunchFeedbackContinuous();
                PlayerLoop.Frame();
            }
            Assert.True(_sandbags.LocalOutlineObject.activeSelf);
            Assert.True(OutlineMaterial.color.r > 0.9f);

            PlayerLoop.Run(15);
            Assert.False(_sandbags.LocalOutlineObject.activeSelf);
        }
    }
}

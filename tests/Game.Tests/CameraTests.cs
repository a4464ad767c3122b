using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CameraTests : MissionTest
    {
        /// <summary>
        /// Where the camera stands with no move or shake; the shake test expects it back exactly
        /// here.
        /// </summary>
        private static readonly Vector3 Start = new Vector3(0f, 50f, -60f);
        private readonly CameraController _camera;
        private readonly List<string> _calls = new List<string>();

        public CameraTests()
        {
            AddServices(1000);
            Transform camera = Level.transform.Find("Camera");
            // Looking down at 45° from height 50, the middle of the view meets the ground 50 units
            // ahead; so (10, 0, 40) is centred from (10, 50, -10).
            camera.rotation = Quaternion.Euler(45f, 0f, 0f);
            Open();
            PlayerLoop.Frame();
            _camera = CameraController.Instance;
        }

        [Fact]
        public void MovingToAPointBringsItToTheMiddleOfTheViewAtTheSameHeightThenCallsBack()
        {
            _camera.MoveTo(new Vector3(10f, 0f, 40f), () => _calls.Add("arrived"));
            // A pan during the move must neither stop it nor bring the callback early.
            _camera.Translate(new Vector3(100f, 0f, 0f));
            PlayerLoop.Run(14);
            Assert.Empty(_calls);

            // The move ends between frames 14 and 16, and only then calls back.
            PlayerLoop.Run(2);
            Assert.Equal(new[] { "arrived" }, _calls);
            Assert.True((new Vector3(10f, 50f, -10f) - _camera.transform.position).magnitude < 1f);
        }

        [Fact]
        public void APanBeyondTheBattlefieldSpringsBackToItsLimit()
        {
            for (int i = 0; i < 60; i++)
            {
                _camera.Translate(new Vector3(400f, 0f, 0f));
                PlayerLoop.Frame();
            }
            // Pushed far past the left limit, the camera is held within 10 units of it, then
            // springs back to it within 60 frames.
            Assert.True(_camera.transform.position.x > _camera.leftLimit);
            Assert.True(_camera.transform.position.x <= _camera.leftLimit + 10.01f);

            PlayerLoop.Run(60);
            Assert.Equal(_camera.leftLimit, _camera.transform.position.x, 1);
        }

        [Fact]
        public void ACutsceneHoldsThePanAndCallsBackAtItsEndOrWhenStopped()
        {
            _camera.PlayCutscene("CutSceneMap_01", () => _calls.Add("played"));
            // The pan is held while the cutscene plays, which ends between frames 29 and 31.
            _camera.Translate(new Vector3(100f, 0f, 0f));
            PlayerLoop.Run(29);
            Assert.Empty(_calls);
            PlayerLoop.Run(2);
            Assert.Equal(new[] { "played" }, _calls);

            _camera.PlayCutscene("CutSceneMap_01", () => _calls.Add("stopped"));
            // Stopping calls back at once and frees the pan again.
            _camera.StopCutscene();
            Assert.Equal(new[] { "played", "stopped" }, _calls);
            _camera.Translate(new Vector3(100f, 0f, 0f));
            PlayerLoop.Run(10);
            Assert.True(_camera.transform.position.x > 1f);
        }

        [Fact]
        public void AShakeMovesTheCameraForItsDurationOnly()
        {
            _camera.AddAmortizedRandomShake(2f, 32f, 0.5f, 2f, 0.05f);
            PlayerLoop.Run(5);
            Assert.True((_camera.transform.position - Start).magnitude > 0.01f);

            // The shake is over within 17 frames, and the camera is back exactly at Start.
            PlayerLoop.Run(12);
            Assert.Equal(Start, _camera.transform.position);
        }
    }
}

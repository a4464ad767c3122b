/*
 * Drives battlefield input through a camera: a drag and the zoom move the camera, and a tap
 * reaches a rifle's tapShoot event only while the game runs and the touch lands inside the
 * playable rect.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The finger on the battlefield: the in-game input controller turns the gestures into weapon and camera
    // events; a drag pans the camera (TouchInputController).
    public class InGameInputTests : BattleTest
    {
        public InGameInputTests()
        {
            Battlefield();
        }

        [Fact]
        public void ADragPansTheCameraAndTheZoomBringsItCloser()
        {
            Camera.gameObject.AddComponent<CameraController>();
            TouchInputController touch = Camera.gameObject.AddComponent<TouchInputController>();
            PlayerLoop.Frame();

            PlayerLoop.MouseDown(400f, 400f);
            // 25 moves of 20 pixels, each after a frame, drag the finger 500 pixels to the right.
            for (int x = 420; x <= 900; x += 20)
            {
                PlayerLoop.Frame();
                PlayerLoop.MouseMove(x, 400f);
            }
            Release();
            Wait(2f);
            Vector3 panned = Camera.transform.position;
            touch.ToggleZoom();
            Wait(3f);

            // The pan changes only x, by 10 to 250 units, keeping height 300 and z 0; the zoom
            // then lowers the camera to 290.
            Assert.InRange(Mathf.Abs(panned.x), 10f, 250f);
            Assert.Equal(0f, panned.z, 3);
            Assert.Equal(300f, panned.y, 3);
            Assert.Equal(290f, Camera.transform.position.y, 1);
        }

        [Fact]
        public void GesturesAreIgnoredWhilePausedAndOutsideThePlayableArea()
        {
            List<WeaponTapProjectile.ENoShootCause> shots = new List<WeaponTapProjectile.ENoShootCause>();
            Arm<WeaponRifle>(RiflePrefab()).tapShoot += shots.Add;
            Target(new Vector3(40f, 0f, 30f));
            Target(new Vector3(40f, 0f, -30f));

            InGameScene.Pause();
            Tap(new Vector3(40f, 2f, 30f));
            InGameScene.Resume();
            // The lower half of the screen in Unity's screen coordinates; the target at z 30 falls
            // outside it, the one at -30 inside.
            InGameInputController.PlayableRect = new Rect(0f, 0f, Screen.width, Screen.height * 0.5f);
            Tap(new Vector3(40f, 2f, 30f));
            Wait(0.3f);
            // Neither the paused tap nor the one outside the rect reached the rifle, even 0.3 s
            // later.
            Assert.Empty(shots);

            Tap(new Vector3(40f, 2f, -30f));
            Assert.Single(shots);
        }
    }
}

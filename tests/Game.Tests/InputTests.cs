/*
 * Feeds the input state machine from the mouse: a press becomes a tap, a hold of ten frames
 * becomes long press loading, a release becomes no finger, and a far move becomes a drag.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class InputTests : GameTest
    {
        [Fact]
        public void PressHoldAndReleaseGoThroughTapLongPressLoadingAndNoFinger()
        {
            InputStateMachine machine = Add<InputStateMachine>("Input");
            PlayerLoop.MouseDown(400, 300);
            PlayerLoop.Frame();
            Assert.Equal(InputStateMachine.EInputState.TAP, machine.CurrentState.State);
            PlayerLoop.Run(10);
            Assert.Equal(InputStateMachine.EInputState.LONG_PRESS_LOADING, machine.CurrentState.State);
            PlayerLoop.MouseUp();
            PlayerLoop.Frame();
            // One frame after the release the state is ZERO_FINGER, not a tap.
            Assert.Equal(InputStateMachine.EInputState.ZERO_FINGER, machine.CurrentState.State);
        }

        [Fact]
        public void AFingerMovedFarBecomesADrag()
        {
            InputStateMachine machine = Add<InputStateMachine>("Input");
            PlayerLoop.MouseDown(400, 300);
            PlayerLoop.Frame();
            // Moving 200 pixels along x within one frame takes the finger from tap to drag.
            PlayerLoop.MouseMove(600, 300);
            PlayerLoop.Frame();
            Assert.Equal(InputStateMachine.EInputState.DRAG, machine.CurrentState.State);
        }
    }
}

/*
 * Checks a one-shot timer and a looping timer by stepping the player loop one frame at a time,
 * calling each timer's Update after every frame and counting how often timerEndedEvent is raised.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TimerTests : GameTest
    {
        [Fact]
        public void GameplayTimerEndsOnceAfterItsDuration()
        {
            GameplayTimer timer = new GameplayTimer();
            timer.TimerDuration = 1f;
            int ended = 0;
            timer.timerEndedEvent += () => ended++;
            timer.StartTimer();
            for (int i = 0; i < 60; i++)
            {
                PlayerLoop.Frame();
                timer.Update();
                // Frame 25 lies before the one-second mark, so the timer must still be running
                // with no end raised; the single end is checked only after all 60 frames.
                if (i == 25)
                {
                    Assert.True(timer.inTimer);
                    Assert.Equal(0, ended);
                }
            }
            Assert.Equal(1, ended);
            Assert.False(timer.inTimer);
        }

        [Fact]
        public void GameplayLoopTimerEndsEachPeriodUntilStopped()
        {
            GameplayLoopTimer timer = new GameplayLoopTimer();
            timer.TimerDuration = 0.5f;
            int ended = 0;
            timer.timerEndedEvent += () => ended++;
            timer.StartTimer();
            for (int i = 0; i < 46; i++)
            {
                PlayerLoop.Frame();
                timer.Update();
            }
            // The 46 frames must cover three half-second periods but not a fourth; after Stop,
            // thirty more frames must add no further end.
            Assert.Equal(3, ended);
            timer.Stop();
            for (int i = 0; i < 30; i++)
            {
                PlayerLoop.Frame();
                timer.Update();
            }
            Assert.Equal(3, ended);
        }
    }
}

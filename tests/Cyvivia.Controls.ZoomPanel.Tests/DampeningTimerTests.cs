/*
 * Drives the dampening timers one step at a time through small test subclasses. The scalar timer
 * is checked to derive its limits from the start-to-end distance, to move no faster than its
 * terminal velocity, and to stop near the end value and then snap onto it. It must also keep
 * limits that were set by hand. The rect timer is checked to move its center at capped speed and
 * to keep its size.
 */
using System;
using System.Windows;
using Cyvivia.Common;
using Xunit;

namespace Cyvivia.Controls.ZoomPanel.Tests
{
    // Start and Stop hook CompositionTarget.Rendering, which Mono lacks, so the steps are run
    // through the protected DoAnimate as OnRenderingTick runs them.
    public class DampeningTimerTests
    {
        private class SteppedDampeningTimer : DampeningTimer
        {
            /// <summary>
            /// Each Step passes the same argument to DoAnimate, so the steps are uniform and their
            /// sizes can be compared across a loop.
            /// </summary>
            public bool Step(out bool stopAnimation) => DoAnimate(1, out stopAnimation);

            /// <summary>
            /// Runs one Animate step from the given value and velocity, using the timer's own end
            /// value and limits. AnimationMinDifference is passed for both threshold arguments.
            /// </summary>
            public bool Settle(double value, double velocity, out double newValue)
                => Animate(value, velocity, EndValue, Attraction, Dampening, TerminalVelocity, AnimationMinDifference, AnimationMinDifference, out newValue, out _);
        }

        private class SteppedRectDampeningTimer : RectDampeningTimer
        {
            public SteppedRectDampeningTimer(Rect currentValue)
            {
                // The field is written directly to give the timer its starting rect; the test then
                // reads it back through CurrentValue.
                _currentValue = currentValue;
            }

            public bool Step(out bool stopAnimation) => DoAnimate(1, out stopAnimation);
        }

        private static Point Center(Rect rect) => new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);

        [Fact]
        public void DampeningTimer_MovesTowardEndValue_WithinTerminalVelocity_AndStopsThere()
        {
            var timer = new SteppedDampeningTimer { StartValue = 0, EndValue = 200 };

            // Setting the values derives the limits from the distance: 20% and 0.5% of 200.
            Assert.Equal(40, timer.TerminalVelocity, 10);
            Assert.Equal(1, timer.AnimationMinDifference, 10);

            // The first pull is 200 * 0.25 = 50, capped at the terminal velocity.
            Assert.True(timer.Step(out var stopAnimation));
            Assert.False(stopAnimation);
            Assert.Equal(40, timer.CurrentValue, 10);

            // steps starts at 1 because one step has already run. The cap of 1000 ends the loop if
            // the timer never stops, and the assertions below then fail.
            int steps = 1;
            while (!stopAnimation && steps < 1000)
            {
                timer.Step(out stopAnimation);
                steps++;
            }

            Assert.True(stopAnimation);
            // Stopping leaves the value within AnimationMinDifference (1) of 200, not necessarily
            // on it.
            Assert.InRange(timer.CurrentValue, 199, 201);

            // A settled step snaps exactly onto the end value.
            Assert.False(timer.Settle(timer.CurrentValue, timer.CurrentVelocity, out var settledValue));
            Assert.Equal(200, settledValue);
        }

        [Fact]
        public void DampeningTimer_KeepsLimitsThatWereSetByHand()
        {
            // These limits are given before EndValue, so the later EndValue of 1000 does not
            // replace them with the derived 200 and 5.
            var timer = new SteppedDampeningTimer { TerminalVelocity = 5, AnimationMinDifference = 2 };
            timer.EndValue = 1000;

            Assert.Equal(5, timer.TerminalVelocity);
            Assert.Equal(2, timer.AnimationMinDifference);
        }

        [Fact]
        public void RectDampeningTimer_MovesTheCenterNoFasterThanTerminalVelocity_AndStopsAtEndValue()
        {
            // The end rect lies 1000 units to the right at the same size, so only the center has
            // to move.
            var timer = new SteppedRectDampeningTimer(new Rect(0, 0, 10, 10)) { EndValue = new Rect(1000, 0, 10, 10) };
            var target = Center(timer.EndValue);

            bool stopAnimation = false;
            int steps = 0;
            while (!stopAnimation && steps < 1000)
            {
                var before = Center(timer.CurrentValue);
                timer.Step(out stopAnimation);
                var after = Center(timer.CurrentValue);

                // The small tolerance absorbs floating-point error in the length of the step
                // vector.
                Assert.True((after - before).Length <= timer.TerminalVelocity + 1e-9, $"step {steps} moved {(after - before).Length}");
                if (steps == 0)
                    Assert.Equal(20, (after - before).Length, 10);

                steps++;
            }

            Assert.True(stopAnimation);
            Assert.True((Center(timer.CurrentValue) - target).Length <= timer.AnimationMinDifference + 1e-9);
            // The width is still 10 at the end, so the rect was moved, not resized.
            Assert.Equal(10, timer.CurrentValue.Width, 10);
        }
    }
}

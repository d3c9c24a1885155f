/*
 * Checks how the animators interpolate. The linear one maps progress 0..1 straight onto the range.
 * The quintic one eases in and out and also applies coefficients given to SetParameters.
 * CalculateViewboxAndRotationAngle interpolates a rect and an angle together.
 */
using System.Windows;
using Cyvivia.Animations;
using Xunit;

namespace Cyvivia.Controls.ZoomPanel.Tests
{
    public class AnimatorTests
    {
        [Fact]
        public void LinearAnimator_InterpolatesLinearly()
        {
            var animator = new ZoomPanelLinearAnimator();

            Assert.Equal(10, animator.CalculateValue(10, 20, 0));
            // 12.5 is 10 plus a quarter of the distance of 10.
            Assert.Equal(12.5, animator.CalculateValue(10, 20, 0.25));
            Assert.Equal(20, animator.CalculateValue(10, 20, 1));
        }

        [Fact]
        public void QuinticAnimator_EasesInAndOut_AndUsesReplacedCoefficients()
        {
            var animator = new ZoomPanelQuinticAnimator();

            Assert.Equal(10, animator.CalculateValue(10, 20, 0), 10);
            // At t = 0.5 the terms 6/32 - 15/16 + 10/8 sum to 0.5, so the eased value lands on the
            // midpoint 15.
            Assert.Equal(15, animator.CalculateValue(10, 20, 0.5), 10);
            Assert.Equal(20, animator.CalculateValue(10, 20, 1), 10);
            // Slower than linear at the start: 6/1024 - 15/256 + 10/64 of the distance.
            Assert.Equal(10 + 10 * (6.0 / 1024 - 15.0 / 256 + 10.0 / 64), animator.CalculateValue(10, 20, 0.25), 10);

            // The quadratic and linear terms take part once they are set.
            animator.SetParameters(0, 0, 0, 0.5, 0.5);
            // With t = 0.5 the expected value is 10 plus 0.375 of the distance, so 13.75; the
            // zeroed higher terms add nothing.
            Assert.Equal(10 + 10 * (0.5 * 0.25 + 0.5 * 0.5), animator.CalculateValue(10, 20, 0.5), 10);
        }

        [Fact]
        public void CalculateViewboxAndRotationAngle_PassesEqualValuesThrough_InterpolatesTheRest_AndClampsNegativeSizes()
        {
            var animator = new ZoomPanelLinearAnimator();
            var viewbox = new Rect(0.1, 0.2, 0.3, 0.4);

            // When the start and end values are equal, they come back unchanged whatever the
            // progress.
            animator.CalculateViewboxAndRotationAngle(viewbox, viewbox, 30, 30, 0.5, out var sameViewbox, out var sameAngle);
            Assert.Equal(viewbox, sameViewbox);
            Assert.Equal(30, sameAngle);

            animator.CalculateViewboxAndRotationAngle(new Rect(0, 0, 1, 1), new Rect(1, 2, 3, 5), 0, 90, 0.5, out var halfWay, out var halfAngle);
            // Halfway, each of X, Y, Width and Height is the mean of its two ends: 0.5, 1, 2 and
            // 3. The angle is (0 + 90) / 2.
            Assert.Equal(new Rect(0.5, 1, 2, 3), halfWay);
            Assert.Equal(45, halfAngle);

            // Progress past the end drives the size below zero; Rect would throw, so it is clamped.
            animator.CalculateViewboxAndRotationAngle(new Rect(0, 0, 1, 1), new Rect(0, 0, 0.25, 0.25), 0, 0, 2, out var overshoot, out _);
            // At progress 2 the size would be 1 + 2 * (0.25 - 1) = -0.5, which is clamped to 0,
            // while X and Y stay 0.
            Assert.Equal(new Rect(0, 0, 0, 0), overshoot);
        }
    }
}

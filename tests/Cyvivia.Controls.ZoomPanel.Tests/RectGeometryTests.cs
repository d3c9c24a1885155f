/*
 * Checks the RectGeometry helpers by calling each one by name through Library.Call and comparing
 * the returned object with WPF Rect and Size values or with a boolean result.
 */
using System.Windows;
using Xunit;

namespace Cyvivia.Controls.ZoomPanel.Tests
{
    public class RectGeometryTests
    {
        /// <summary>
        /// Results come back as object, so the validity checks cast them to bool before asserting.
        /// </summary>
        private static object Call(string methodName, params object[] arguments) => Library.Call("RectGeometry", methodName, arguments);

        [Fact]
        public void RectFromPoints_AcceptsTheCornersInAnyOrder()
        {
            // The corners (10,40) and (30,0) give x = min(10,30) = 10, y = 0, width 20 and height
            // 40, whichever order they are passed in.
            Assert.Equal(new Rect(10, 0, 20, 40), Call("RectFromPoints", new Point(10, 40), new Point(30, 0)));
            Assert.Equal(new Rect(10, 0, 20, 40), Call("RectFromPoints", new Point(30, 0), new Point(10, 40)));
        }

        [Fact]
        public void ValidityRules_RejectEmptyZeroAndNonFiniteValues()
        {
            Assert.True((bool)Call("IsValidRect", new Rect(-1, -1, 0.5, 2)));
            // A zero width fails even though WPF accepts it as a rect.
            Assert.False((bool)Call("IsValidRect", new Rect(0, 0, 0, 1)));
            Assert.False((bool)Call("IsValidRect", Rect.Empty));
            Assert.False((bool)Call("IsValidRect", new Rect(double.NaN, 0, 1, 1)));
            Assert.False((bool)Call("IsValidRect", new Rect(0, 0, double.PositiveInfinity, 1)));

            Assert.True((bool)Call("IsValidSize", new Size(1, 2)));
            Assert.False((bool)Call("IsValidSize", Size.Empty));
            Assert.False((bool)Call("AreValidDimensions", 1, 0));
            Assert.False((bool)Call("AreValidDimensions", double.NaN, 1));

            Assert.True((bool)Call("IsFiniteNumber", -1e300));
            Assert.False((bool)Call("IsFiniteNumber", double.NegativeInfinity));
        }

        [Fact]
        public void ScaleRectForZoom_ScalesBothAxesByTheFactor_AboveAndBelowOne()
        {
            // The origin is scaled along with the size, so (1,2,3,4) doubles to (2,4,6,8).
            Assert.Equal(new Rect(2, 4, 6, 8), Call("ScaleRectForZoom", new Rect(1, 2, 3, 4), 2.0));
            Assert.Equal(new Rect(0.5, 1, 1.5, 2), Call("ScaleRectForZoom", new Rect(1, 2, 3, 4), 0.5));
        }
    }
}

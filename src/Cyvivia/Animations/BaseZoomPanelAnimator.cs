/*
 * Drives zoom-panel animation frames: subclasses supply CalculateValue, which eases one number
 * from a start value to an end value at a progress fraction, and CalculateViewboxAndRotationAngle
 * applies it separately to the viewbox X, Y, width, height and the rotation angle.
 */
using System.Windows;

namespace Cyvivia.Animations
{
    public abstract class BaseZoomPanelAnimator
    {
        public abstract double CalculateValue(double startValue, double endValue, double progress);

        public virtual void CalculateViewboxAndRotationAngle(Rect startViewbox, Rect endViewbox, double startRotationAngle, double endRotationAngle, double progress, out Rect newViewbox, out double newRotationAngle)
        {
            // Equal viewboxes skip interpolation and are returned as given.
            if (startViewbox == endViewbox)
                newViewbox = startViewbox;
            else
            {
                var newViewboxX      = CalculateValue(startViewbox.X,      endViewbox.X,      progress);
                var newViewboxY      = CalculateValue(startViewbox.Y,      endViewbox.Y,      progress);

                var newViewboxWidth  = CalculateValue(startViewbox.Width,  endViewbox.Width,  progress);
                var newViewboxHeight = CalculateValue(startViewbox.Height, endViewbox.Height, progress);

                // An easing that overshoots can yield negative sizes, which Rect's constructor
                // rejects, so both are clamped to zero.
                if (newViewboxWidth < 0)
                    newViewboxWidth = 0;

                if (newViewboxHeight < 0)
                    newViewboxHeight = 0;

                newViewbox = new Rect(newViewboxX,
                                      newViewboxY,
                                      newViewboxWidth,
                                      newViewboxHeight);
            }


            // Equal angles likewise bypass CalculateValue.
            if (startRotationAngle == endRotationAngle)
                newRotationAngle = startRotationAngle;
            else
                newRotationAngle = CalculateValue(startRotationAngle, endRotationAngle, progress);
        }
    }
}

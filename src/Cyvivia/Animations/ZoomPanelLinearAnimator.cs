/*
 * Interpolates linearly; for example, progress 0.25 from 10 to 30 gives 10 + 20 × 0.25 = 15.
 */
namespace Cyvivia.Animations
{
    public class ZoomPanelLinearAnimator : BaseZoomPanelAnimator
    {
        public override double CalculateValue(double startValue, double endValue, double progress)
        {
            return startValue + ((endValue - startValue) * progress);
        }
    }
}

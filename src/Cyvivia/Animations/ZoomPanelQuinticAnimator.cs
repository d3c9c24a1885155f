/*
 * Eases between values with a fifth-degree polynomial of progress. Its coefficients default to 6,
 * -15 and 10 on the fifth, fourth and third powers. SetParameters can replace them at any time,
 * which changes the result of later CalculateValue calls.
 */
namespace Cyvivia.Animations
{
    public class ZoomPanelQuinticAnimator : BaseZoomPanelAnimator
    {
        protected double QuinticCoefficient, QuarticCoefficient, CubicCoefficient, QuadraticCoefficient, LinearCoefficient;

        public ZoomPanelQuinticAnimator()
        {
            // Quintic animation - starts slowly, then speeds up, and then slow down at the end
            QuinticCoefficient = 6;
            QuarticCoefficient = -15;
            CubicCoefficient = 10;
            QuadraticCoefficient = 0;
            LinearCoefficient = 0;
        }
        
        public override double CalculateValue(double startValue, double endValue, double progress)
        {
            var power2 = progress * progress;
            var power3 = power2 * progress;
            
            // With the defaults, progress 0.5 gives 6/32 − 15/16 + 10/8 = 0.5, and progress 1
            // gives 6 − 15 + 10 = 1, so the end value is reached.
            var value = this.QuinticCoefficient * power3 * power2 +
                        this.QuarticCoefficient * power2 * power2 +
                        this.CubicCoefficient * power3;

            if (this.QuadraticCoefficient != 0)
                value = value + (this.QuadraticCoefficient * power2);

            if (this.LinearCoefficient != 0)
                value = value + (this.LinearCoefficient * progress);

            return startValue + ((endValue - startValue) * value);
        }

        /// <summary>
        /// Arguments map in order from the quintic coefficient down to the linear coefficient.
        /// </summary>
        public void SetParameters(double a, double b, double c, double d, double e)
        {
            this.QuinticCoefficient = a;
            this.QuarticCoefficient = b;
            this.CubicCoefficient = c;
            this.QuadraticCoefficient = d;
            this.LinearCoefficient = e;
        }
    }
}

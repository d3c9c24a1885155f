/*
 * Animates a Rect by linear interpolation of its X, Y, Width and Height, driven by the clock's
 * progress. From and To are optional dependency properties; when either is unset, GetCurrentValue
 * falls back to the default origin or destination value that the animation system passes in. Both
 * properties are checked on set by IsValidIfSpecified, and Clone together with CreateInstanceCore
 * let the Freezable machinery copy the timeline.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Cyvivia.Controls
{
    public class RectAnimation : AnimationTimeline
    {
        #region Public properties
        public static readonly DependencyProperty FromProperty;
        public static readonly DependencyProperty ToProperty;

        /// <summary>
        /// Null passes, so From and To may stay unset; any other value must have finite X, Y, Width
        /// and Height and a Width and Height above zero, as RectGeometry.IsValidRect checks.
        /// </summary>
        private static bool IsValidIfSpecified(object value)
        {
            Rect? v = (Rect?)value;
            return (!v.HasValue || RectGeometry.IsValidRect(v.Value));
        }
        public Rect? From
        {
            get
            {
                return (Rect?)GetValue(FromProperty);
            }
            set
            {
                SetValue(FromProperty, value);
            }
        }

        public Rect? To
        {
            get
            {
                return (Rect?)GetValue(ToProperty);
            }
            set
            {
                SetValue(ToProperty, value);
            }
        }
        #endregion

        static RectAnimation()
        {
            var validateValueCallback = new ValidateValueCallback(IsValidIfSpecified);
            // Passing null metadata leaves the default value of both properties as null, meaning
            // unset.
            FromProperty = DependencyProperty.Register("From", typeof(Rect?), typeof(RectAnimation), null, validateValueCallback);
            ToProperty = DependencyProperty.Register("To", typeof(Rect?), typeof(RectAnimation), null, validateValueCallback);
        }

        #region Constructors
        public RectAnimation()
        { }

        /// <summary>
        /// Overloads that set only To leave From null, so the animation starts from whatever origin
        /// value the animated property supplies.
        /// </summary>
        public RectAnimation(Rect toValue, Duration duration)
            : this()
        {
            To = toValue;
            Duration = duration;
        }

        public RectAnimation(Rect toValue, Duration duration, System.Windows.Media.Animation.FillBehavior fillBehavior)
            : this()
        {
            To = toValue;
            Duration = duration;
            FillBehavior = fillBehavior;
        }

        public RectAnimation(Rect fromValue, Rect toValue, Duration duration)
            : this()
        {
            From = fromValue;
            To = toValue;
            Duration = duration;
        }

        public RectAnimation(Rect fromValue, Rect toValue, Duration duration, System.Windows.Media.Animation.FillBehavior fillBehavior)
            : this()
        {
            From = fromValue;
            To = toValue;
            Duration = duration;
            FillBehavior = fillBehavior;
        }
        #endregion

        public RectAnimation Clone()
        {
            return (RectAnimation)base.Clone();
        }

        protected override Freezable CreateInstanceCore()
        {
            return new RectAnimation();
        }

        /// <summary>
        /// ReadPreamble runs the Freezable access check before reporting that this timeline
        /// animates Rect properties.
        /// </summary>
        public sealed override Type TargetPropertyType
        {
            get
            {
                base.ReadPreamble();

                return typeof(Rect);
            }
        }

        public sealed override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
        {
            // A null origin or a non-Rect origin both raise ArgumentNullException, and the
            // destination is checked the same way below.
            if (defaultOriginValue == null || !(defaultOriginValue is Rect))
                throw new ArgumentNullException("defaultOriginValue");

            if (defaultDestinationValue == null || !(defaultDestinationValue is Rect))
                throw new ArgumentNullException("defaultDestinationValue");

            if (animationClock == null)
                throw new ArgumentNullException("animationClock");

            // Once the clock is stopped, the destination value is returned unchanged, with no
            // interpolation.
            if (animationClock.CurrentState == ClockState.Stopped)
                return defaultDestinationValue;

            return GetCurrentValueCore((Rect)defaultOriginValue, (Rect)defaultDestinationValue, animationClock);
        }

        protected Rect GetCurrentValueCore(Rect defaultOriginValue, Rect defaultDestinationValue, AnimationClock animationClock)
        {
            // CurrentProgress is the clock's fraction of the current iteration, from 0 to 1.
            var progress = animationClock.CurrentProgress.Value;

            Rect rectFrom;
            if (this.From.HasValue)
                rectFrom = this.From.Value;
            else
                rectFrom = defaultOriginValue;

            Rect rectTo;
            if (this.To.HasValue)
                rectTo = this.To.Value;
            else
                rectTo = defaultDestinationValue;

            // Each component moves the same fraction of the way; for example, From (0,0,100,50),
            // To (100,100,200,150) and progress 0.25 give (25,25,125,75).
            return new Rect(rectFrom.X + ((rectTo.X - rectFrom.X) * progress),
                            rectFrom.Y + ((rectTo.Y - rectFrom.Y) * progress),
                            rectFrom.Width + ((rectTo.Width - rectFrom.Width) * progress),
                            rectFrom.Height + ((rectTo.Height - rectFrom.Height) * progress));
        }
    }
}

/*
 * Carries the old and new slider values and zoom factors of one NavigatorSliderValueChanged routed
 * event. Both constructors bind the arguments to
 * ZoomPanelNavigator.NavigatorSliderValueChangedEvent, and the second also sets the event source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Cyvivia.Controls
{
    /// <summary>
    /// Represents the arguments of the <see cref="ZoomPanelNavigator.NavigatorSliderValueChanged"/> routed event.
    /// </summary>
    public class NavigatorSliderValueChangedRoutedEventArgs : RoutedEventArgs
    {
        public double OldSliderValue { get; private set; }
        public double NewSliderValue { get; private set; }

        public double OldZoomFactor { get; private set; }
        /// <summary>
        /// NewZoomFactor is the only property with a public setter, so code handling the event can
        /// replace the zoom factor after the arguments are built; the other three are fixed by the
        /// constructor.
        /// </summary>
        public double NewZoomFactor { get; set; }

        public NavigatorSliderValueChangedRoutedEventArgs(double oldSliderValue, double newSliderValue, double oldZoomFactor, double newZoomFactor)
            : base(ZoomPanelNavigator.NavigatorSliderValueChangedEvent)
        {
            this.OldSliderValue = oldSliderValue;
            this.NewSliderValue = newSliderValue;

            this.OldZoomFactor = oldZoomFactor;
            this.NewZoomFactor = newZoomFactor;
        }

        public NavigatorSliderValueChangedRoutedEventArgs(object source, double oldSliderValue, double newSliderValue, double oldZoomFactor, double newZoomFactor)
            : base(ZoomPanelNavigator.NavigatorSliderValueChangedEvent, source)
        {
            this.OldSliderValue = oldSliderValue;
            this.NewSliderValue = newSliderValue;

            this.OldZoomFactor = oldZoomFactor;
            this.NewZoomFactor = newZoomFactor;
        }
    }
}

using System.Windows;

namespace Cyvivia.Controls
{
    /// <summary>
    /// Represents the arguments of the <see cref="ZoomPanel.PreviewViewboxChanged"/> and <see cref="ZoomPanel.ViewboxChanged"/> routed events.
    /// </summary>
    public class ViewboxChangedRoutedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// The old values are fixed when the args are built. NewViewboxValue and NewRotationAngle
        /// have public setters, so a PreviewViewboxChanged handler can replace the values that
        /// will be used.
        /// </summary>
        public Rect OldViewboxValue { get; private set; }
        public Rect NewViewboxValue { get; set; }

        public double OldRotationAngle { get; private set; }
        public double NewRotationAngle { get; set; }

        /// <summary>
        /// Both constructors bind the args to ViewboxChangedEvent; the preview event sets
        /// RoutedEvent itself. This one is used when only the viewbox changes.
        /// </summary>
        public ViewboxChangedRoutedEventArgs(Rect oldViewbox, Rect newViewbox)
            : base(ZoomPanel.ViewboxChangedEvent)
        {
            this.OldViewboxValue = oldViewbox;
            this.NewViewboxValue = newViewbox;
        }

        public ViewboxChangedRoutedEventArgs(Rect oldViewbox, Rect newViewbox, double oldRotationAngle, double newRotationAngle)
            : this(oldViewbox, newViewbox)
        {
            this.OldRotationAngle = oldRotationAngle;
            this.NewRotationAngle = newRotationAngle;
        }
    }
}

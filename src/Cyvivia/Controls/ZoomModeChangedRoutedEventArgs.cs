using System.Windows;

namespace Cyvivia.Controls
{
    /// <summary>
    /// Represents the arguments of the <see cref="ZoomPanel.ZoomModeChanged"/> routed event.
    /// </summary>
    public class ZoomModeChangedRoutedEventArgs : RoutedEventArgs
    {
        public ZoomPanel.ZoomModeType OldZoomMode { get; private set; }
        public ZoomPanel.ZoomModeType NewZoomMode { get; private set; }

        /// <summary>
        /// The args are bound to ZoomModeChangedEvent, so they can be raised without setting
        /// RoutedEvent.
        /// </summary>
        public ZoomModeChangedRoutedEventArgs(ZoomPanel.ZoomModeType oldZoomMode, ZoomPanel.ZoomModeType newZoomMode)
            : base(ZoomPanel.ZoomModeChangedEvent)
        {
            this.OldZoomMode = oldZoomMode;
            this.NewZoomMode = newZoomMode;
        }
    }
}

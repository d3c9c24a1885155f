/*
 * Builds a ZoomPanelDump bound to the adorned panel and adds it as the adorner's only visual
 * child. The override pair VisualChildrenCount and GetVisualChild exposes it to layout and
 * rendering. MeasureOverride and ArrangeOverride size it to its own desired size at the adorner's
 * origin. A left click on the dump toggles its additional values and is marked handled.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Cyvivia.Controls
{
    /// <summary>
    /// Debug overlay of a ZoomPanel: shows a ZoomPanelDump of the panel in its top-left corner.
    /// Clicking the overlay shows or hides the additional values.
    /// </summary>
    internal class ZoomPanelAdorner : Adorner
    {
        private readonly ZoomPanelDump _zoomPanelDump;

        public ZoomPanelAdorner(ZoomPanel zoomPanel)
            : base(zoomPanel)
        {
            // Alpha 200 of 255 leaves the white background slightly see-through, so the values
            // stay readable over the panel content.
            _zoomPanelDump = new ZoomPanelDump()
            {
                ZoomPanel = zoomPanel,
                Background = new SolidColorBrush(Color.FromArgb(200, 255, 255, 255)),
                Padding = new Thickness(4)
            };

            _zoomPanelDump.MouseLeftButtonDown += OnZoomPanelDumpMouseLeftButtonDown;

            // AddVisualChild links the dump into the visual tree, but it is only rendered and
            // hit-tested because the two overrides below also report it.
            AddVisualChild(_zoomPanelDump);
        }

        private void OnZoomPanelDumpMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _zoomPanelDump.ShowAdditionalInfo = !_zoomPanelDump.ShowAdditionalInfo;
            // Marking the click handled stops it from bubbling further up the tree.
            e.Handled = true;
        }

        protected override int VisualChildrenCount => 1;

        /// <summary>
        /// The index is not checked because there is exactly one child.
        /// </summary>
        protected override Visual GetVisualChild(int index) => _zoomPanelDump;

        protected override Size MeasureOverride(Size constraint)
        {
            // The dump is measured against the whole constraint, so it asks only for the size its
            // values need.
            _zoomPanelDump.Measure(constraint);
            return _zoomPanelDump.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The dump is arranged at (0, 0) at its desired size rather than stretched over
            // finalSize, so it stays a small box while the adorner keeps the full size.
            _zoomPanelDump.Arrange(new Rect(_zoomPanelDump.DesiredSize));
            return finalSize;
        }
    }
}

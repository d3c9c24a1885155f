/*
 * Shows a live text readout of a ZoomPanel's state: its actual size, content size, viewbox, center
 * position in both relative and absolute units, zoom factor, visible areas, and the actual content
 * bounds and viewbox of the ViewboxEx the panel uses. Subscriptions follow the ZoomPanel property
 * and the control's load state: a property change or Loaded rehooks, and Unloaded unhooks.
 * ViewboxChanged and ActualViewboxChanged both lead to FillValues, which rewrites every text block
 * from current values. When the panel has no ViewboxEx yet, the control waits for the panel's
 * Loaded event and then subscribes again.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Cyvivia.Controls
{
    /// <summary>
    /// Interaction logic for ZoomPanelDump.xaml
    /// </summary>
    public partial class ZoomPanelDump : UserControl
    {
        /// <summary>
        /// The panel the handlers are attached to, kept apart from the ZoomPanel property so that
        /// unhooking still reaches the old panel after the property already holds a new one.
        /// </summary>
        private ZoomPanel _currentZoomPanel;
        private ViewboxEx _actualViewboxEx;

        /// <summary>
        /// The delegates are created once in the constructor and kept in fields so that each -=
        /// removes exactly the instance that += added.
        /// </summary>
        private ViewboxEx.ActualViewboxChangedEventHandler _actualViewboxChangedHandler;
        private RoutedEventHandler _viewportLoadedHandler;
        private ZoomPanel.ViewboxChangedRoutedEventHandler _viewboxChangedHandler;

        /// <summary>
        /// True while the Loaded handler is attached to _currentZoomPanel; ClearCurrentZoomPanel
        /// detaches that handler only when this is set.
        /// </summary>
        private bool _isWaitingChildLoaded;

        #region Public properties

        public static DependencyProperty ZoomPanelProperty = DependencyProperty.Register("ZoomPanel", typeof(ZoomPanel), typeof(ZoomPanelDump),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnZoomPanelChanged));

        public ZoomPanel ZoomPanel
        {
            get { return (ZoomPanel)GetValue(ZoomPanelProperty); }
            set { SetValue(ZoomPanelProperty, value); }
        }

        private static void OnZoomPanelChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var zoomPanelDump = (ZoomPanelDump)obj;
            var newZoomPanel = args.NewValue as ZoomPanel;

            // By the time this callback runs, the property already returns the new value, so the
            // overload that reads ZoomPanel directly sees the same panel as newZoomPanel.
            zoomPanelDump.ZoomPanelPropertyChanged(newZoomPanel);
        }

        public bool ShowAdditionalInfo
        {
            get
            {
                // Only the titles panel is read; the setter keeps the titles and values panels in
                // step, so either one reflects the state.
                return AdditionalTitlesPanel.Visibility == Visibility.Visible;
            }
            set
            {
                var visibility = value ? Visibility.Visible : Visibility.Collapsed;

                AdditionalTitlesPanel.Visibility = visibility;
                AdditionalValuesPanel.Visibility = visibility;
            }
        }

        #endregion

        public ZoomPanelDump()
        {
            InitializeComponent();
            _actualViewboxChangedHandler = ViewboxEx_ActualViewboxChanged;
            _viewportLoadedHandler = ZoomPanel_Viewport_Loaded;
            _viewboxChangedHandler = ZoomPanel_OnViewboxChanged;

            Loaded += ZoomPanelDump_Loaded;
            Unloaded += ZoomPanelDump_Unloaded;
        }

        /// <summary>
        /// Unhooking on unload keeps the ZoomPanel's events from holding this control alive.
        /// A later Loaded subscribes to the same ZoomPanel again.
        /// </summary>
        private void ZoomPanelDump_Unloaded(object sender, RoutedEventArgs e)
        {
            ClearCurrentZoomPanel();
        }

        private void ZoomPanelDump_Loaded(object sender, RoutedEventArgs e)
        {
            // Unloaded removed every subscription, so Loaded attaches them again; FillValues then
            // refreshes text that may have gone stale while the control was unloaded.
            ZoomPanelPropertyChanged();
            FillValues();
        }

        private void ZoomPanelPropertyChanged()
        {
            ZoomPanelPropertyChanged(ZoomPanel);
        }

        private void ClearCurrentZoomPanel()
        {
            if (_actualViewboxEx != null)
            {
                _actualViewboxEx.ActualViewboxChanged -= _actualViewboxChangedHandler;
                _actualViewboxEx = null;
            }

            if (_currentZoomPanel != null)
            {
                _currentZoomPanel.ViewboxChanged -= _viewboxChangedHandler;

                if (_isWaitingChildLoaded) // Child could be null
                    _currentZoomPanel.Loaded -= _viewportLoadedHandler;

                _currentZoomPanel = null;
            }
        }

        private void ZoomPanelPropertyChanged(ZoomPanel newZoomPanel)
        {
            // Clearing first means repeated calls, such as a property change followed by Loaded,
            // never attach a handler twice.
            ClearCurrentZoomPanel();

            if (ZoomPanel != null)
            {
                if (ZoomPanel.UsedViewboxEx != null)
                {
                    _actualViewboxEx = ZoomPanel.UsedViewboxEx;
                    _actualViewboxEx.ActualViewboxChanged += _actualViewboxChangedHandler;

                    // The ViewboxEx is already there, so no Loaded handler is attached and the
                    // flag tells ClearCurrentZoomPanel to skip removing one.
                    _isWaitingChildLoaded = false;
                }
                else
                {
                    // No Child specified -> wait until ZoomPanel is loaded. Then we can get the created ViewboxEx control instance in the Viewport_Loaded handler.
                    ZoomPanel.Loaded += _viewportLoadedHandler;
                    _isWaitingChildLoaded = true;
                }

                // Attached in both branches, so viewbox changes refresh the text even before a
                // ViewboxEx is available.
                ZoomPanel.ViewboxChanged += _viewboxChangedHandler;

                _currentZoomPanel = ZoomPanel;
            }
        }

        private void ZoomPanel_OnViewboxChanged(object sender, ViewboxChangedRoutedEventArgs e)
        {
            FillValues();
        }

        /// <summary>
        /// Rerunning the full subscription removes this Loaded handler (the waiting flag is set)
        /// and then hooks ActualViewboxChanged; if UsedViewboxEx is still null, it waits for the
        /// next Loaded instead.
        /// </summary>
        private void ZoomPanel_Viewport_Loaded(object sender, RoutedEventArgs e)
        {
            // Viewport's child is loaded - call ZoomPanelPropertyChanged to register to ActualViewboxChanged event
            ZoomPanelPropertyChanged();
        }

        private void ViewboxEx_ActualViewboxChanged(object sender, ActualViewboxChangedEventArgs e)
        {
            FillValues();
        }

        private void FillValues()
        {
            // Without a panel every panel-derived value is blanked; the ViewboxEx values below are
            // handled separately.
            if (ZoomPanel == null)
            {
                ActualSizeTextblock.Text              = "";
                ContentSizeTextBlock.Text             = "";
                ViewboxTextBlock.Text                 = "";
                CenterPositionRelTextBlock.Text       = "";
                CenterPositionAbsTextBlock.Text       = "";
                ZoomFactorTextBlock.Text              = "";
                RelativeVisibleAreaTextblock.Text     = "";
                AbsoluteVisibleAreaTextblock.Text     = "";
            }
            else
            {
                ActualSizeTextblock.Text = GetSizeText(ZoomPanel.ActualWidth, ZoomPanel.ActualHeight);

                var contentSize = ZoomPanel.GetContentSize();
                // A content size that fails RectGeometry.IsValidSize shows as empty rather than as
                // a meaningless number.
                if (RectGeometry.IsValidSize(contentSize))
                    ContentSizeTextBlock.Text = GetSizeText(contentSize);
                else
                    ContentSizeTextBlock.Text = "";

                ViewboxTextBlock.Text = GetRectText(ZoomPanel.Viewbox);

                Point? relPoint;
                Point? absPoint;
                // The stored center is in one unit and the other is derived from the content size,
                // e.g. absolute (200, 150) with 400x300 content gives relative (0.50, 0.50), and
                // relative (0.25, 0.5) gives absolute (100, 150). Without a valid content size,
                // the derived point stays null and its text stays empty.
                if (ZoomPanel.CenterPositionUnits == ZoomPanel.CenterPositionUnitsType.Absolute)
                {
                    absPoint = ZoomPanel.CenterPosition;
                    relPoint = RectGeometry.IsValidSize(contentSize) ? new Point(ZoomPanel.CenterPosition.X / contentSize.Width, ZoomPanel.CenterPosition.Y / contentSize.Height) : (Point?)null;
                }
                else // RelativeToContent
                {
                    relPoint = ZoomPanel.CenterPosition;
                    absPoint = RectGeometry.IsValidSize(contentSize) ? new Point(ZoomPanel.CenterPosition.X * contentSize.Width, ZoomPanel.CenterPosition.Y * contentSize.Height) : (Point?)null;
                }

                if (relPoint != null)
                    CenterPositionRelTextBlock.Text = String.Format(CultureInfo.InvariantCulture, "{0:0.00} {1:0.00}", relPoint.Value.X, relPoint.Value.Y);
                else
                    CenterPositionRelTextBlock.Text = "";

                if (absPoint != null)
                    CenterPositionAbsTextBlock.Text = String.Format(CultureInfo.InvariantCulture, "{0:0} {1:0}", absPoint.Value.X, absPoint.Value.Y);
                else
                    CenterPositionAbsTextBlock.Text = "";
                
                ZoomFactorTextBlock.Text = String.Format(CultureInfo.InvariantCulture, "{0:0.00}", ZoomPanel.ZoomFactor);

                Rect relVisibleArea;
                Rect absVisibleArea;
                // Both areas come from a single call; each one that fails IsValidRect is shown as
                // empty text.
                ZoomPanel.CalculateVisibleArea(out relVisibleArea, out absVisibleArea);

                if (RectGeometry.IsValidRect(relVisibleArea))
                    RelativeVisibleAreaTextblock.Text = GetRectText(relVisibleArea);
                else
                    RelativeVisibleAreaTextblock.Text = "";

                if (RectGeometry.IsValidRect(absVisibleArea))
                    AbsoluteVisibleAreaTextblock.Text = GetRectText(absVisibleArea);
                else
                    AbsoluteVisibleAreaTextblock.Text = "";
            }

            // Checked independently of ZoomPanel, because _actualViewboxEx is only set once a
            // ViewboxEx has been found.
            if (_actualViewboxEx == null)
            {
                ActualContentBoundsTextblock.Text     = "";
                ActualViewboxTextblock.Text           = "";
            }
            else
            {
                // Content bounds are shown rounded to whole numbers, while the actual viewbox
                // keeps two decimals.
                ActualContentBoundsTextblock.Text = GetRectTextWithoutDecimals(_actualViewboxEx.ActualContentBounds);
                ActualViewboxTextblock.Text       = GetRectText(_actualViewboxEx.ActualViewbox);
            }
        }

        private string GetRectText(Rect rect)
        {
            // E.g. Rect(1.5, 2, 10, 20) gives "x:1.50 y:2.00 w:10.00 h:20.00".
            return String.Format(CultureInfo.InvariantCulture, "x:{0:0.00} y:{1:0.00} w:{2:0.00} h:{3:0.00}",
                                 rect.X, rect.Y, rect.Width, rect.Height);
        }

        private string GetRectTextWithoutDecimals(Rect rect)
        {
            // The "0" format rounds to whole numbers, e.g. Rect(12.3, 4.7, 100.2, 50) gives "x:12
            // y:5 w:100 h:50".
            return String.Format(CultureInfo.InvariantCulture, "x:{0:0} y:{1:0} w:{2:0} h:{3:0}",
                                 rect.X, rect.Y, rect.Width, rect.Height);
        }

        private string GetSizeText(double width, double height)
        {
            // E.g. width 640 and height 480.5 give "w:640.00 h:480.50".
            return String.Format(CultureInfo.InvariantCulture, "w:{0:0.00} h:{1:0.00}", width, height);
        }

        private string GetSizeText(Size size)
        {
            return GetSizeText(size.Width, size.Height);
        }
    }
}

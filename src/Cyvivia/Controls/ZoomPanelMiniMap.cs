using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Cyvivia.Controls
{
    /// <summary>
    /// Displays thumbnail of content of a ZoomPanel control.
    /// </summary>
    public class ZoomPanelMiniMap : BaseMiniMap
    {
        /// <summary>
        /// Remembers the clip rectangle last computed by GetViewboxForClipRectangle, so the
        /// rectangle is only redrawn when ActualViewbox actually changes.
        /// </summary>
        private Rect _lastActualViewboxValue;

        private ZoomPanel.ZoomModeChangedRoutedEventHandler _zoomModeChangedHandler;
        private DependencyPropertyChangedEventHandler _isEnabledChangedHandler;
        private RoutedEventHandler _viewportLoadedHandler;

        /// <summary>
        /// Set only while subscribed to that panel's Loaded event; cleared before re-registering so
        /// the handler is removed exactly once.
        /// </summary>
        private ZoomPanel _waitingForLoadedZoomPanel;
        private ZoomPanel _currentTargetZoomPanel;

        private ViewboxEx.ActualViewboxChangedEventHandler _actualViewboxChangedHandler;
        private ViewboxEx _currentViewboxEx;

        #region Public properties

        /// <summary>
        /// TargetZoomPanelProperty
        /// </summary>
        public static readonly DependencyProperty TargetZoomPanelProperty = DependencyProperty.Register("TargetZoomPanel", typeof(ZoomPanel), typeof(ZoomPanelMiniMap),
            new FrameworkPropertyMetadata(null, OnTargetZoomPanelChanged));

        /// <summary>
        /// Gets or sets ZoomPanel control that is used to get the content of ZoomPanelMiniMap and position its rectangle.
        /// </summary>
        [Category("Misc"), Browsable(true), Bindable(true)]
        [Description("ZoomPanel control that is used to get the content of ZoomPanelMiniMap and position its rectangle.")]
        public ZoomPanel TargetZoomPanel
        {
            get { return (ZoomPanel)this.GetValue(TargetZoomPanelProperty); }
            set { SetValue(TargetZoomPanelProperty, value); }
        }

        private static void OnTargetZoomPanelChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as ZoomPanelMiniMap).SetTargetViewport((ZoomPanel)args.NewValue);
        }

        /// <summary>
        /// TargetZoomPanelNameProperty
        /// </summary>
        public static readonly DependencyProperty TargetZoomPanelNameProperty = DependencyProperty.Register("TargetZoomPanelName", typeof(string), typeof(ZoomPanelMiniMap),
            new FrameworkPropertyMetadata(null, OnTargetZoomPanelNameChanged));

        /// <summary>
        /// Gets or sets the name of the ZoomPanel control for which to show the thumbnail.
        /// </summary>
        public string TargetZoomPanelName
        {
            get { return (string)GetValue(TargetZoomPanelNameProperty); }
            set { SetValue(TargetZoomPanelNameProperty, value); }
        }

        /// <summary>
        /// Resolves the name in this control's namescope. If the name is not found, TargetZoomPanel
        /// is left unchanged. The Loaded handler retries the lookup later.
        /// </summary>
        private static void OnTargetZoomPanelNameChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var miniMap = (ZoomPanelMiniMap)obj;
            var foundZoomPanel = miniMap.FindName(miniMap.TargetZoomPanelName) as ZoomPanel;

            if (foundZoomPanel != null && miniMap.TargetZoomPanel != foundZoomPanel)
                miniMap.TargetZoomPanel = foundZoomPanel;
        }

        /// <summary>
        /// IsAutoZoomPanelFindingEnabledProperty
        /// </summary>
        public static readonly DependencyProperty IsAutoZoomPanelFindingEnabledProperty = DependencyProperty.Register("IsAutoZoomPanelFindingEnabled", typeof(bool), typeof(ZoomPanelMiniMap),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// IsAutoZoomPanelFindingEnabled property defines if the mini map looks for the ZoomPanel containing the map image if no ZoomPanel was specified.
        /// If no ZoomPanel was found then the mini map will not be able to alter its rectangle position.
        /// </summary>
        public bool IsAutoZoomPanelFindingEnabled
        {
            get { return (bool)GetValue(IsAutoZoomPanelFindingEnabledProperty); }
            set { SetValue(IsAutoZoomPanelFindingEnabledProperty, value); }
        }

        /// <summary>
        /// IsMouseWheelZoomEnabledProperty
        /// </summary>
        public static readonly DependencyProperty IsMouseWheelZoomEnabledProperty = DependencyProperty.Register("IsMouseWheelZoomEnabled", typeof(bool?), typeof(ZoomPanelMiniMap),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Gets or sets if zooming with mouse wheel is same as on ZoomPanel (null), enabled (true) or disabled (false).
        /// </summary>
        [Category("Misc"), Browsable(true), Bindable(true)]
        [Description("Gets or sets if zooming with mouse wheel is same as on ZoomPanel (null), enabled (true) or disabled (false).")]
        public bool? IsMouseWheelZoomEnabled
        {
            get { return (bool?)GetValue(IsMouseWheelZoomEnabledProperty); }
            set { SetValue(IsMouseWheelZoomEnabledProperty, value); }
        }

        /// <summary>
        /// Gets if mouse wheel zooming for the ZoomPanelMiniMap is enabled.
        /// This property takes into account values of TargetZoomPanel, TargetZoomPanel.IsMouseWheelZoomEnabled, TargetZoomPanel.ZoomMode and ZoomPanelMiniMap.IsMouseWheelZoomEnabled.
        /// </summary>
        protected bool CurrentIsMouseWheelZoomEnabled
        {
            get
            {
                // Wheel zoom requires panning to be allowed as well, so an explicit true here is
                // still overridden when moving is disabled.
                if (TargetZoomPanel == null || !CurrentIsMovingViewboxEnabled)
                    return false;

                if (IsMouseWheelZoomEnabled == null || IsMouseWheelZoomEnabled == false)
                {
                    // When the value is null, the ZoomPanel's own enabled state, wheel setting and
                    // zoom mode apply. An explicit false always disables wheel zoom.
                    return IsMouseWheelZoomEnabled == null && TargetZoomPanel.IsEnabled && TargetZoomPanel.IsMouseWheelZoomEnabled && TargetZoomPanel.ZoomMode != ZoomPanel.ZoomModeType.None;
                }
                else
                {
                    // IsMouseWheelZoomEnabled is true
                    return true;
                }
            }
        }

        protected override bool CurrentIsMovingViewboxEnabled
        {
            get
            {
                if (TargetZoomPanel == null)
                    return false;

                // An explicit true enables moving even when the ZoomPanel is disabled or its
                // ZoomMode is None. Explicit false disables moving, and null follows the
                // panel.
                if (IsMovingViewboxEnabled.HasValue && IsMovingViewboxEnabled.Value) // MiniMap is enabled -> move enabled
                    return true;

                // If minimap IsMovingViewboxEnabled is null -> use IsEnabled and ZoomMode from ZoomPanel otherwise the minimap could not be moved
                return !(IsMovingViewboxEnabled.HasValue && !IsMovingViewboxEnabled.Value) && TargetZoomPanel.IsEnabled && TargetZoomPanel.ZoomMode != ZoomPanel.ZoomModeType.None;
            }
        }
        #endregion

        public ZoomPanelMiniMap()
        {
            _viewportLoadedHandler = ZoomPanelMiniMap_TargetZoomPanelLoaded;
            _actualViewboxChangedHandler = TargetZoomPanel_ActualViewboxChanged;

            _zoomModeChangedHandler = TargetZoomPanel_ZoomModeChanged;
            _isEnabledChangedHandler = TargetZoomPanel_IsEnabledChanged;

            // Null is the default so moving follows the target ZoomPanel state; see
            // CurrentIsMovingViewboxEnabled.
            IsMovingViewboxEnabled = null;

            Loaded += ZoomPanelMiniMap_Loaded;

            MouseWheel += ZoomPanelMiniMap_MouseWheel;

            ViewboxChanged += ZoomPanelMiniMap_ViewboxChanged;
        }

        /// <summary>
        /// Only resolves a target when none was set directly. The explicit name is tried before
        /// searching the tree.
        /// </summary>
        private void ZoomPanelMiniMap_Loaded(object sender, RoutedEventArgs e)
        {
            if (TargetZoomPanel == null)
            {
                if (!String.IsNullOrEmpty(TargetZoomPanelName))
                {
                    // FindName could return null
                    TargetZoomPanel = FindName(TargetZoomPanelName) as ZoomPanel;
                }

                if (TargetZoomPanel == null && IsAutoZoomPanelFindingEnabled)
                    TargetZoomPanel = FindZoomPanel(); // If TargetZoomPanelProperty is set, the properties are initialized with SetTargetViewport
            }
        }

        /// <summary>
        /// This method is called to find the ZoomPanel that contains the content that is shown by this mini map.
        /// </summary>
        /// <returns>Founded ZoomPanel or null if cannot be found.</returns>
        protected virtual ZoomPanel FindZoomPanel()
        {
            ZoomPanel foundZoomPanel = null;

            try
            {
                FrameworkElement foundParent = ZoomPanelFinder.FindRootElement(this);

                if (foundParent != null)
                    foundZoomPanel = ZoomPanelFinder.FindZoomPanelInTree(foundParent);
            }
            catch
            {
                foundZoomPanel = null; // Silently ignore this exception
            }

            return foundZoomPanel;
        }

        /// <summary>
        /// This may run many times for the same panel, once per change and again on Loaded. Every
        /// subscription is therefore removed before it is added again, so handlers never stack up.
        /// </summary>
        private void SetTargetViewport(ZoomPanel zoomPanel)
        {
            // 1)  Clean old TargetZoomPanel if necessary
            if (_currentViewboxEx != null)
            {
                _currentViewboxEx.ActualViewboxChanged -= _actualViewboxChangedHandler;

                // The rotation binding belongs to the old ViewboxEx and has to go before a new one
                // is bound.
                BindingOperations.ClearBinding(this, ViewboxRotationAngleProperty);
                
                _currentViewboxEx = null;
            }

            if (_waitingForLoadedZoomPanel != null)
            {
                _waitingForLoadedZoomPanel.Loaded -= _viewportLoadedHandler;
                _waitingForLoadedZoomPanel = null;
            }

            if (_currentTargetZoomPanel != null)
            {
                _currentTargetZoomPanel.ZoomModeChanged -= _zoomModeChangedHandler; 
                _currentTargetZoomPanel.IsEnabledChanged -= _isEnabledChangedHandler;

                _currentTargetZoomPanel = null;
            }

            // 2) fill new TargetZoomPanel is set
            ViewboxEx usedViewboxEx;
            if (zoomPanel != null)
            {
                usedViewboxEx = zoomPanel.UsedViewboxEx;

                // Take the panel's viewbox, also when it is the default one and DEFAULT_VIEWBOX was
                // set while waiting for the panel to load (else the rectangle could not be dragged):
                if (Viewbox != zoomPanel.Viewbox)
                    Viewbox = zoomPanel.Viewbox;

                zoomPanel.ZoomModeChanged += _zoomModeChangedHandler;
                zoomPanel.IsEnabledChanged += _isEnabledChangedHandler;

                _currentTargetZoomPanel = zoomPanel;
            }
            else
            {
                usedViewboxEx = null;
            }

            
            // UsedViewboxEx is null until the panel's content exists. The map is blanked, and this
            // method is re-run from the Loaded handler.
            if (usedViewboxEx == null)
            {
                // Target ZoomPanel or its content is not loaded yet
                MapImageElement = null;
                Viewbox = DEFAULT_VIEWBOX;   // Set default viewbox to be empty Rect to show zoom factor 0 (zoomed out mini map)

                if (zoomPanel != null)
                {
                    // TargetZoomPanel or its content is not yet loaded - wait until this happens and then retry this method
                    zoomPanel.Loaded += _viewportLoadedHandler;
                    _waitingForLoadedZoomPanel = zoomPanel;
                }
            }
            else
            {
                // The thumbnail renders the ViewboxEx child, so the map always shows the same
                // element that the ZoomPanel displays.
                MapImageElement = usedViewboxEx.Child;

                usedViewboxEx.ActualViewboxChanged += _actualViewboxChangedHandler;

                // Bind ViewboxRotationAngle to RotationAngle 
                var binding = new Binding("RotationAngle")
                {
                    Source = usedViewboxEx,
                    Mode = BindingMode.OneWay
                };
                SetBinding(ViewboxRotationAngleProperty, binding);

                _currentViewboxEx = usedViewboxEx;
            }

            // Call this method to correctly set the state of the minimap mouse events
            UpdateRectangleMouseEvents();
        }

        private void ZoomPanelMiniMap_TargetZoomPanelLoaded(object sender, RoutedEventArgs e)
        {
            if (_waitingForLoadedZoomPanel != null)
            {
                _waitingForLoadedZoomPanel.Loaded -= _viewportLoadedHandler;
                _waitingForLoadedZoomPanel = null;
            }
            
            // Register TargetZoomPanel with same values
            SetTargetViewport(TargetZoomPanel);
        }

        /// <summary>
        /// IsEnabled changes of the target update the cursor and the mouse event registration, as
        /// ZoomMode changes do.
        /// </summary>
        private void TargetZoomPanel_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (strokeRectangle == null)
                return;

            if (CurrentIsMovingViewboxEnabled)
            {
                strokeRectangle.Cursor = panCursor;
            }
            else
            {
                strokeRectangle.Cursor = null;
            }

            UpdateRectangleMouseEvents();
        }

        private void TargetZoomPanel_ZoomModeChanged(object sender, ZoomModeChangedRoutedEventArgs e)
        {
            if (strokeRectangle == null)
                return;

            if (CurrentIsMovingViewboxEnabled)
            {
                strokeRectangle.Cursor = panCursor;
            }
            else
            {
                strokeRectangle.Cursor = null;
            }

            UpdateRectangleMouseEvents();
        }

        private void ZoomPanelMiniMap_ViewboxChanged(object sender, ViewboxChangedRoutedEventArgs e)
        {
            if (TargetZoomPanel != null)
            {
                // Pushes a viewbox dragged on the mini map to the ZoomPanel. The ZoomPanel then
                // raises ActualViewboxChanged, which copies the same value back; the equality
                // checks there stop that from looping.
                TargetZoomPanel.SetViewboxNow(e.NewViewboxValue);
            }
        }

        private void TargetZoomPanel_ActualViewboxChanged(object sender, ActualViewboxChangedEventArgs e)
        {
            if (TargetZoomPanel != null)
            {
                if (Viewbox != TargetZoomPanel.Viewbox)
                    Viewbox = TargetZoomPanel.Viewbox;

                if (ViewboxRotationAngle != TargetZoomPanel.RotationAngle)
                    ViewboxRotationAngle = TargetZoomPanel.RotationAngle;
            }

            // Skipped when the actual viewbox equals the last computed clip rectangle, to avoid
            // redundant redraws.
            if (_lastActualViewboxValue != e.NewActualViewboxValue)
                UpdateRectangle();
        }

        private void ZoomPanelMiniMap_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (CurrentIsMouseWheelZoomEnabled)
            {
                double zoomFactor;
                // A positive delta (wheel forward) zooms in by the factor, and a negative delta
                // zooms out by its inverse. For example, with a factor of 1.2, one step out uses
                // 0.833. A delta of 0 counts as zoom out.
                if (e.Delta > 0)
                    zoomFactor = TargetZoomPanel.MouseWheelZoomFactor;
                else
                    zoomFactor = 1.0 / TargetZoomPanel.MouseWheelZoomFactor;

                TargetZoomPanel.ZoomForFactor(zoomFactor);

                // Marked handled so the wheel does not also scroll or zoom a parent.
                e.Handled = true;
            }
        }

        protected override Rect GetViewboxForClipRectangle()
        {
            if (TargetZoomPanel == null || TargetZoomPanel.UsedViewboxEx == null)
                return Rect.Empty;

            _lastActualViewboxValue = TargetZoomPanel.UsedViewboxEx.ActualViewbox;

            // With no rotation the panel's ActualViewbox is used. When the content is rotated, the
            // rectangle is recomputed for angle 0, because the mini map applies the rotation
            // itself through ViewboxRotationAngle.
            if (TargetZoomPanel.RotationAngle == 0)
                _lastActualViewboxValue = TargetZoomPanel.ActualViewbox;
            else
                _lastActualViewboxValue = TargetZoomPanel.UsedViewboxEx.ComputeActualViewbox(TargetZoomPanel.Viewbox, 0);

            return _lastActualViewboxValue;
        }

        private Size GetControlSize()
        {
            if (RectGeometry.AreValidDimensions(TargetZoomPanel.ActualWidth, TargetZoomPanel.ActualHeight))
                return new Size(TargetZoomPanel.ActualWidth * TargetZoomPanel.ViewportWidth, TargetZoomPanel.ActualHeight * TargetZoomPanel.ViewportHeight);
            else if (RectGeometry.AreValidDimensions(TargetZoomPanel.Width, TargetZoomPanel.Height))
                return new Size(TargetZoomPanel.Width, TargetZoomPanel.Height);
            else
                return Size.Empty;
        }
    }
}

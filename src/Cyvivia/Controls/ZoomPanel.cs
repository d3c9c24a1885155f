using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Security;
using System.Reflection;
using System.Windows.Input;
using Cyvivia.Animations;
using Microsoft.Win32;

namespace Cyvivia.Controls
{
    /// <summary>
    /// ZoomPanel is a panel that can zoom the content of its Content property that is set to any WPF element.
    /// </summary>
    [TemplatePart(Name = "PART_BaseGrid", Type = typeof(Grid))]
    [TemplatePart(Name = "PART_ZoomViewboxEx", Type = typeof(ViewboxEx))]
    [TemplatePart(Name = "PART_ZoomRectangle", Type = typeof(Rectangle))]
    public class ZoomPanel : ContentControl, IScrollInfo
    {
        private const int DefaultAnimationDurationInMilliseconds = 200;
        private const double DefaultMouseWheelZoomFactor = 1.3;
        private const double DefaultZoomInOutFactor = 2.0;
        private const double ViewboxLimitsMinimum = 0.001;

        private const int MaxHistoryItems = 100;

        public static readonly DependencyProperty IsAnimatedProperty;
        public static readonly DependencyProperty IsPanningAnimatedProperty;
        public static readonly DependencyProperty AnimationDurationProperty;

        public static readonly DependencyProperty MouseWheelZoomFactorProperty;
        public static readonly DependencyProperty ZoomInOutFactorProperty;
        public static readonly DependencyProperty IsMouseWheelZoomEnabledProperty;
        public static readonly DependencyProperty IsToggleZoomModeEnabledProperty;
        public static readonly DependencyProperty IsZoomPositionPreservedProperty;

        public static readonly DependencyProperty RectangleStrokeProperty;
        public static readonly DependencyProperty RectangleFillProperty;

        public static readonly DependencyProperty ViewboxLimitsProperty;
        public static readonly DependencyProperty ViewboxMinSizeProperty;
        public static readonly DependencyProperty IsViewboxLimitedProperty;

        public static readonly DependencyProperty RotationAngleProperty;
        public static readonly DependencyProperty ZoomFactorProperty;

        public static readonly DependencyProperty StretchProperty;

        public static readonly RoutedEvent ZoomModeChangedEvent;
        public BaseZoomPanelAnimator ZoomPanelAnimator; // If this value is null then the viewbox changes are not animated

        public static readonly RoutedEvent PreviewViewboxChangedEvent;
        public static readonly RoutedEvent ViewboxChangedEvent;
        public static readonly RoutedEvent ViewboxAnimationStartedEvent;
        public static readonly RoutedEvent ViewboxAnimationCompletedEvent;

        #region Private and protected fields

        private bool _mouseDown;
        private bool _zoomRectangleDown;
        private Point _mouseDownStartPosition;
        private Point _zoomRectangleStart;
        private Point _initialViewBoxPosition;

        private bool _isLoaded;

        private Rect _currentViewbox;
        private Rect _initialViewbox;

        private bool _isZoomModePropertySyncInProgress;

        private bool _isCustomContent;
        private CustomContentProviderDelegate _updateCustomContentDelegate;
        private Rect _lastViewboxBeforeUpdateCustomContent;

        private Size _zoomPanelSize;
        private Size _desiredSize;

        private Rect _relativeVisibleArea;
        private Rect _absoluteVisibleArea;

        private UIElement _contentWithChangedBitmapScalingMode;
        private BitmapScalingMode _oldBitmapMode;

        private RenderAnimation _viewboxAnimation;
        private Rect _viewboxAnimationFromVal;
        private Rect _viewboxAnimationToVal;
        private double _startRotationAngle;
        private double _endRotationAngle;

        private Rect _lastZoompanelViewboxBeforeSwitchingZoompanelAndCustomContent;
        private Rect _lastZoompanelViewboxAfterSwitchingZoompanelAndCustomContent;

        private bool _isZoomFactorPropertySyncInProgress;
        private bool _isOnlyRotationChange;
        private bool _isTouchEnabled;

        protected Storyboard zoomStoryboard;
        protected Panel baseZoomPanel;
        protected ViewboxEx viewbox;
        protected Rectangle zoomRectangle;

        private static bool _areCursorsInitialized;
        protected static Cursor panCursor;
        protected static Cursor panCursorDown;
        protected static Cursor rectangleCursor;
        protected static Cursor zoomInCursor;
        protected static Cursor zoomOutCursor;

        private ZoomModeType _zoomMode;

        private double _scrollLineSizeInPercent;

        private bool _wasSetZoomCalled;
        private Point? _centerPosition;
        private CenterPositionUnitsType _centerPositionUnits;

        private bool _useLowQualityBitmapScalingModeWhenAnimating;
        private bool _isHistoryEnabled;

        private bool _areMouseScrollValuesFilled;
        private int _mouseWheelScrollChars;
        private int _mouseWheelScrollLines;

        private bool _canHorizontallyScroll = true;
        private bool _canVerticallyScroll = true;
        private ScrollViewer _scrollOwner;

        private double _extentHeight;
        private double _extentWidth;
        private double _viewportHeight;
        private double _viewportWidth;

        protected double _scrollInfoHorizontalOffset;
        protected double _scrollInfoVerticalOffset;

        #endregion

        #region Static constructor

        static ZoomPanel()
        {
            // Sets a new FrameworkPropertyMetadata with DefaultStyleKey = typeof(ZoomPanel) 
            // This enables ZoomPanel to define its own style and so the style for ZoomPanel needs to be defined in themes/generic.xaml

            Type ownerType = typeof (ZoomPanel);
            // The default style key points to this type, so the template with the named parts
            // comes from themes/generic.xaml.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(ownerType, new FrameworkPropertyMetadata(typeof(ZoomPanel)));


            // Create a default Duration
            var defaultAnimationDuration = new Duration(TimeSpan.FromMilliseconds(DefaultAnimationDurationInMilliseconds));

            //  Create the registerted dependency properties
            IsAnimatedProperty = DependencyProperty.Register("IsAnimated", typeof(bool), ownerType,
                new FrameworkPropertyMetadata(true));

            IsPanningAnimatedProperty = DependencyProperty.Register("IsPanningAnimated", typeof(bool), ownerType,
                new FrameworkPropertyMetadata(false));

            AnimationDurationProperty = DependencyProperty.Register("AnimationDuration", typeof(Duration), ownerType,
                new FrameworkPropertyMetadata(defaultAnimationDuration));

            MouseWheelZoomFactorProperty = DependencyProperty.Register("MouseWheelZoomFactor", typeof(double), ownerType,
                new FrameworkPropertyMetadata(DefaultMouseWheelZoomFactor), IsGreaterThanZeroValidateCallback);

            ZoomInOutFactorProperty = DependencyProperty.Register("ZoomInOutFactor", typeof(double), ownerType,
                new FrameworkPropertyMetadata(DefaultZoomInOutFactor), IsGreaterThanZeroValidateCallback);

            IsZoomPositionPreservedProperty = DependencyProperty.Register("IsZoomPositionPreserved", typeof(bool),
                ownerType,
                new FrameworkPropertyMetadata(true));

            IsMouseWheelZoomEnabledProperty = DependencyProperty.Register("IsMouseWheelZoomEnabled", typeof(bool),
                ownerType,
                new FrameworkPropertyMetadata(true));

            IsToggleZoomModeEnabledProperty = DependencyProperty.Register("IsToggleZoomModeEnabled", typeof(bool),
                ownerType,
                new FrameworkPropertyMetadata(true));

            RectangleStrokeProperty = DependencyProperty.Register("RectangleStroke", typeof(Brush), ownerType,
                new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Blue)));
            RectangleFillProperty = DependencyProperty.Register("RectangleFill", typeof(Brush), ownerType,
                new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromArgb(70, 170, 170, 255))));

            // The validation callbacks reject invalid rects and sizes at assignment. The change
            // callback re-clamps the current viewbox once the panel is loaded.
            ViewboxLimitsProperty = DependencyProperty.Register("ViewboxLimits", typeof(Rect), ownerType,
                new FrameworkPropertyMetadata(ViewboxEx.DefaultViewbox, FrameworkPropertyMetadataOptions.AffectsRender, ViewboxLimitsPropertyChangedCallback), IsViewboxLimitChangedValidateCallback);
            ViewboxMinSizeProperty = DependencyProperty.Register("ViewboxMinSize", typeof(Size), ownerType,
                new FrameworkPropertyMetadata(new Size(ViewboxLimitsMinimum, ViewboxLimitsMinimum), FrameworkPropertyMetadataOptions.AffectsRender, ViewboxLimitsPropertyChangedCallback), IsViewboxMinSizeValidateCallback);
            IsViewboxLimitedProperty = DependencyProperty.Register("IsViewboxLimited", typeof(bool), ownerType,
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, ViewboxLimitsPropertyChangedCallback));

            // Routed events
            ZoomModeChangedEvent = EventManager.RegisterRoutedEvent("ZoomModeChanged", RoutingStrategy.Bubble, typeof(ZoomModeChangedRoutedEventHandler), ownerType);

            PreviewViewboxChangedEvent = EventManager.RegisterRoutedEvent("PreviewViewboxChanged", RoutingStrategy.Tunnel, typeof(ViewboxChangedRoutedEventHandler), ownerType);
            ViewboxChangedEvent = EventManager.RegisterRoutedEvent("ViewboxChanged", RoutingStrategy.Bubble, typeof(ViewboxChangedRoutedEventHandler), ownerType);
            ViewboxAnimationStartedEvent = EventManager.RegisterRoutedEvent("ViewboxAnimationStarted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), ownerType);
            ViewboxAnimationCompletedEvent = EventManager.RegisterRoutedEvent("ViewboxAnimationCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), ownerType);


            RotationAngleProperty = DependencyProperty.Register("RotationAngle", typeof(double), typeof(ZoomPanel),
                                                                 new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure, RotationPropertyChangedCallback));

            // Zero and negative zoom factors are rejected by validation, so assigning one throws.
            ZoomFactorProperty = DependencyProperty.Register("ZoomFactor", typeof(double), typeof(ZoomPanel),
                                                             new FrameworkPropertyMetadata(1.0, ZoomFactorPropertyChangedCallback),
                                                                 IsGreaterThanZeroValidateCallback);

            StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(ZoomPanel),
                new FrameworkPropertyMetadata(Stretch.Uniform, FrameworkPropertyMetadataOptions.AffectsMeasure));

            // The commands must exist before the class bindings reference them.
            CreateRoutedCommands();
            AssignCommandBindings();
        }


        /// <summary>
        /// OnContentChanged
        /// </summary>
        /// <param name="oldContent">oldContent</param>
        /// <param name="newContent">newContent</param>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
        }

        #endregion

        #region Instance constructor

        /// <summary>
        /// ZoomPanel
        /// </summary>
        public ZoomPanel()
        {
            _isLoaded = false;

            _isCustomContent = false;

            _initialViewbox = ViewboxEx.DefaultViewbox;
            _currentViewbox = ViewboxEx.DefaultViewbox;

            // History must exist before anything below can set a viewbox or rotation, because
            // those paths call HistoryItems.
            InitializeHistory();

            ZoomPanelInitializer.Initialize(this);

            // By default zoom panel does not have any content and so Background would not have any effect if not set. To enable MouseDown and MouseMove events there need to be some background and since Transparent is also enough we set it to Transparent.
            this.Background = Brushes.Transparent;

            _scrollLineSizeInPercent = 0.1; // by default 10% of the viewport is scrolled per one mouse wheel change

            // RenderCapability.Tier holds the rendering tier in its high word. Below tier 2,
            // animations switch Image content to low-quality scaling.
            UseLowQualityBitmapScalingModeWhenAnimating = RenderCapability.Tier >> 16 < 2; // Since .NET 3.5 Service Pack 1 the Tier 0 does not use BitmapHighQuality so we need change to BitmapLowQuality if Tier 0

            // Setting ZoomPanelAnimator to null makes every viewbox change immediate.
            ZoomPanelAnimator = new ZoomPanelQuinticAnimator();

            Loaded += OnZoomPanelLoaded;
            SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object o, SizeChangedEventArgs e)
        {
            if (!_isLoaded)
                return;

            // During an animation the target is used, so a resize does not reset the view to a
            // half-way frame.
            Rect viewboxDuringAnimation;
            if (this.IsAnimated && _viewboxAnimation != null && _viewboxAnimation.IsRunning)
                viewboxDuringAnimation = _viewboxAnimationToVal;
            else
                viewboxDuringAnimation = _currentViewbox;


            UpdateZoomPanelSize();

            // Custom content is rendered for the panel size, so a resize needs a new visible area
            // and fresh content.
            if (_isCustomContent)
            {
                UpdateVisibleAreaSize();
                UpdateCustomContent(viewboxDuringAnimation);
            }

            
            // With Stretch.None the reachable area depends on the panel size, so the limits and
            // scroll values must be checked again. The other stretch modes scale with the panel
            // and keep them.
            if (Stretch == Stretch.None)
            {
                // We need to check viewbox limits
                bool isViewboxUpdated = false;
                if (IsViewboxLimited)
                {
                    var changedViewbox = viewboxDuringAnimation;
                    // The corrected viewbox is not used. SetViewboxNow gets the unchanged value
                    // and checks the limits again itself, which also stops a running animation.
                    if (CheckAndFixViewboxLimits(ref changedViewbox))
                    {
                        // Call SetViewboxNow to stop animation (if any is active)
                        SetViewboxNow(viewboxDuringAnimation);
                        isViewboxUpdated = true;
                    }
                }

                if (!isViewboxUpdated)
                    InvalidateScrollInfo(viewboxDuringAnimation);
            }
        }


        /// <summary>
        /// OnZoomPanelLoaded
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        protected virtual void OnZoomPanelLoaded(object sender, RoutedEventArgs e)
        {
            // This is the second attempt at a pending SetZoom from before loading, now that layout
            // has run.
            if (_wasSetZoomCalled)
            {
                // If SetZoom method was called in CenterPositionUnits.Absolute then we need to update the Viewbox before the first show
                var newViewbox = GetViewboxFromCenterAndZoomFactor(CenterPosition, CenterPositionUnits, ZoomFactor);

                if (RectGeometry.IsValidRect(newViewbox))
                {
                    if (_isCustomContent)
                    {
                        // Remember the initial Viewboxes
                        if (_initialViewbox == ViewboxEx.DefaultViewbox)
                            _initialViewbox = newViewbox;
                    }
                    else
                    {
                        SetViewboxNow(newViewbox);
                    }

                    _wasSetZoomCalled = false;
                }
            }

            // Update the size of the zoom panel after the Loaded event
            UpdateZoomPanelSize();

            // Custom content always gets an explicit initial viewbox here. That renders it for the
            // first time at the real panel size.
            if (_isCustomContent)
            {
                // if _initialViewbox was set then we use it instead of resetting zoom
                if (_initialViewbox != ViewboxEx.DefaultViewbox)
                {
                    SetViewboxNow(_initialViewbox);
                    _initialViewbox = ViewboxEx.DefaultViewbox;
                }
                else
                {
                    SetViewboxNow(ViewboxEx.DefaultViewbox);
                }
            }

            // Touch handlers are attached on load, because the property callback may have run
            // before loading or may not have run at all for the default value.
            EnableDisableMultiTouchSupport(IsTouchEnabled);
            IsManipulationEnabled = IsTouchEnabled; // enables mouse manipulation
        }

#endregion

        #region Commands

        private static void CreateRoutedCommands()
        {
            ChangeZoomModeCommand = new RoutedCommand("ChangeZoomModeCommand", typeof(ZoomPanel));
                 
            SetZoomInModeCommand = new RoutedUICommand("ZoomIn", "SetZoomInModeCommand", typeof(ZoomPanel));
            SetMoveModeCommand = new RoutedUICommand("Move", "SetMoveModeCommand", typeof(ZoomPanel));
            SetZoomOutModeCommand = new RoutedUICommand("Zoom Out", "SetZoomOutModeCommand", typeof(ZoomPanel));
            SetRectangleModeCommand = new RoutedUICommand("Rectangle", "SetRectangleModeCommand", typeof(ZoomPanel));
            SetNoneZoomModeCommand = new RoutedUICommand("None", "SetNoneZoomModeCommand", typeof(ZoomPanel));

            ResetCommand = new RoutedUICommand("Reset", "ResetCommand", typeof(ZoomPanel));
            ResetToLimitsCommand = new RoutedUICommand("ResetToLimits", "ResetToLimitsCommand", typeof(ZoomPanel));
            MoveLeftCommand = new RoutedUICommand("Move Left", "MoveLeftCommand", typeof(ZoomPanel));
            MoveRightCommand = new RoutedUICommand("Move Right", "MoveRightCommand", typeof(ZoomPanel));
            MoveUpCommand = new RoutedUICommand("Move Up", "MoveUpCommand", typeof(ZoomPanel));
            MoveDownCommand = new RoutedUICommand("Move Down", "MoveDownCommand", typeof(ZoomPanel));
        }

        private static void AssignCommandBindings()
        {
            // Class bindings
            var changeZoomModeBindings = new CommandBinding(ChangeZoomModeCommand);
            changeZoomModeBindings.CanExecute += CanExecuteZoomPanelCommand;
            changeZoomModeBindings.Executed += OnExecuteChangeZoomModeCommand;

            var setZoomInModeBindings = new CommandBinding(SetZoomInModeCommand);
            setZoomInModeBindings.CanExecute += CanExecuteZoomPanelCommand;
            setZoomInModeBindings.Executed += OnExecuteSetZoomInModeCommand;

            var setMoveModeBindings = new CommandBinding(SetMoveModeCommand);
            setMoveModeBindings.CanExecute += CanExecuteZoomPanelCommand;
            setMoveModeBindings.Executed += OnExecuteSetMoveModeCommand;

            var setZoomOutModeBindings = new CommandBinding(SetZoomOutModeCommand);
            setZoomOutModeBindings.CanExecute += CanExecuteZoomPanelCommand;
            setZoomOutModeBindings.Executed += OnExecuteSetZoomOutModeCommand;

            var setRectangleModeBindings = new CommandBinding(SetRectangleModeCommand);
            setRectangleModeBindings.CanExecute += CanExecuteZoomPanelCommand;
            setRectangleModeBindings.Executed += OnExecuteSetRectangleModeCommand;

            var setNoneModeBindings = new CommandBinding(SetNoneZoomModeCommand);
            setNoneModeBindings.CanExecute += CanExecuteZoomPanelCommand;
            setNoneModeBindings.Executed += OnExecuteSetNoneModeCommand;

            var resetBindings = new CommandBinding(ResetCommand);
            resetBindings.CanExecute += CanExecuteZoomPanelCommand;
            resetBindings.Executed += OnExecuteResetBindingsCommand;

            var resetToLimitsBindings = new CommandBinding(ResetToLimitsCommand);
            resetToLimitsBindings.CanExecute += CanExecuteZoomPanelCommand;
            resetToLimitsBindings.Executed += OnExecuteResetToLimitsBindingsCommand;

            var moveLeftBindings = new CommandBinding(MoveLeftCommand);
            moveLeftBindings.CanExecute += CanExecuteZoomPanelCommand;
            moveLeftBindings.Executed += OnExecuteMoveLeftCommand;

            var moveRightBindings = new CommandBinding(MoveRightCommand);
            moveRightBindings.CanExecute += CanExecuteZoomPanelCommand;
            moveRightBindings.Executed += OnExecuteMoveRightCommand;

            var moveUpBindings = new CommandBinding(MoveUpCommand);
            moveUpBindings.CanExecute += CanExecuteZoomPanelCommand;
            moveUpBindings.Executed += OnExecuteMoveUpCommand;

            var moveDownBindings = new CommandBinding(MoveDownCommand);
            moveDownBindings.CanExecute += CanExecuteZoomPanelCommand;
            moveDownBindings.Executed += OnExecuteMoveDownCommand;

            CommandManager.RegisterClassCommandBinding(typeof(ZoomPanel), changeZoomModeBindings);
            CommandManager.RegisterClassCommandBinding(typeof(ZoomPanel), setZoomInModeBindings);
            CommandManager.RegisterClassCommandBinding(typeof(ZoomPanel), setMoveModeBindings);
            CommandManager.RegisterClassCommandBinding(typeof(ZoomPanel), setZoomOutModeBindings);
            CommandManager.RegisterClassCommandBinding(typeof(ZoomPanel), setRectangleModeBindings);
            CommandManager.RegisterClassCommandBinding(typeof(ZoomPanel), setNoneModeBindings);
            CommandManager.RegisterClassCommandBinding(typeof(ZoomPanel), resetBindings);
            CommandManager.RegisterClassCommandBinding(typeof(ZoomPanel), resetToLimitsBindings);
            CommandManager.RegisterClassCommandBinding(typeof(ZoomPanel), moveLeftBindings);
            CommandManager.RegisterClassCommandBinding(typeof(ZoomPanel), moveRightBindings);
            CommandManager.RegisterClassCommandBinding(typeof(ZoomPanel), moveUpBindings);
            CommandManager.RegisterClassCommandBinding(typeof(ZoomPanel), moveDownBindings);
        }


        private static void OnExecuteChangeZoomModeCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var zoomPanel = (ZoomPanel)sender;
            // The command parameter must be a ZoomModeType. Any other parameter is ignored without
            // error.
            if (e.Parameter is ZoomModeType)
                zoomPanel.ZoomMode = (ZoomModeType) e.Parameter;
        }

        private static void CanExecuteZoomPanelCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            var zoomPanel = (ZoomPanel) sender;
            // All panel commands follow IsEnabled, so disabling the panel greys out bound buttons.
            e.CanExecute = zoomPanel.IsEnabled;
        }

        private static void OnExecuteSetZoomInModeCommand(Object sender, ExecutedRoutedEventArgs e)
        {
            var zoomPanel = (ZoomPanel)sender;
            zoomPanel.ZoomMode = ZoomModeType.ZoomIn;
        }

        private static void OnExecuteSetMoveModeCommand(Object sender, ExecutedRoutedEventArgs e)
        {
            var zoomPanel = (ZoomPanel)sender;
            zoomPanel.ZoomMode = ZoomModeType.Move;
        }

        private static void OnExecuteSetZoomOutModeCommand(Object sender, ExecutedRoutedEventArgs e)
        {
            var zoomPanel = (ZoomPanel)sender;
            zoomPanel.ZoomMode = ZoomModeType.ZoomOut;
        }

        private static void OnExecuteSetRectangleModeCommand(Object sender, ExecutedRoutedEventArgs e)
        {
            var zoomPanel = (ZoomPanel)sender;
            zoomPanel.ZoomMode = ZoomModeType.Rectangle;
        }

        private static void OnExecuteSetNoneModeCommand(Object sender, ExecutedRoutedEventArgs e)
        {
            var zoomPanel = (ZoomPanel)sender;
            zoomPanel.ZoomMode = ZoomModeType.None;
        }

        private static void OnExecuteResetBindingsCommand(Object sender, ExecutedRoutedEventArgs e)
        {
            var zoomPanel = (ZoomPanel)sender;
            zoomPanel.Reset();
        }
        private static void OnExecuteResetToLimitsBindingsCommand(Object sender, ExecutedRoutedEventArgs e)
        {
            var zoomPanel = (ZoomPanel)sender;
            zoomPanel.ResetToLimits();
        }

        private static void OnExecuteMoveLeftCommand(Object sender, ExecutedRoutedEventArgs e)
        {
            var zoomPanel = (ZoomPanel)sender;
            zoomPanel.ProcessMoveCommand(-1, 0);
        }

        private static void OnExecuteMoveRightCommand(Object sender, ExecutedRoutedEventArgs e)
        {
            var zoomPanel = (ZoomPanel)sender;
            zoomPanel.ProcessMoveCommand(1, 0);
        }

        private static void OnExecuteMoveUpCommand(Object sender, ExecutedRoutedEventArgs e)
        {
            var zoomPanel = (ZoomPanel)sender;
            zoomPanel.ProcessMoveCommand(0, -1);
        }

        private static void OnExecuteMoveDownCommand(Object sender, ExecutedRoutedEventArgs e)
        {
            var zoomPanel = (ZoomPanel)sender;
            zoomPanel.ProcessMoveCommand(0, 1);
        }

        /// <summary>
        /// Method that is called from OnExecuteMoveLeft, OnExecuteMoveRight, OnExecuteMoveUp and OnExecuteMoveDown
        /// </summary>
        /// <param name="dx">dx</param>
        /// <param name="dy">dy</param>
        protected virtual void ProcessMoveCommand(int dx, int dy)
        {
            // One move command shifts by a tenth of the current viewbox.
            TranslateRelative(dx * 0.1, dy * 0.1);
        }

        #region NavigationCommands

        /// <summary>
        /// Gets the value that represents the ChangeZoomModeCommand command.
        /// </summary>
        public static RoutedCommand ChangeZoomModeCommand { get; private set; }

        /// <summary>
        /// Gets the value that represents the SetMoveModeCommand command.
        /// </summary>
        public static RoutedUICommand SetMoveModeCommand { get; private set; }

        /// <summary>
        /// Gets the value that represents the SetZoomInModeCommand command.
        /// </summary>
        public static RoutedUICommand SetZoomInModeCommand { get; private set; }

        /// <summary>
        /// Gets the value that represents the SetZoomOutModeCommand command.
        /// </summary>
        public static RoutedUICommand SetZoomOutModeCommand { get; private set; }

        /// <summary>
        /// Gets the value that represents the SetRectangleModeCommand command.
        /// </summary>
        public static RoutedUICommand SetRectangleModeCommand { get; private set; }

        /// <summary>
        /// Gets the value that represents the SetNoneZoomModeCommand command.
        /// </summary>
        public static RoutedUICommand SetNoneZoomModeCommand { get; private set; }

        /// <summary>
        /// Gets the value that represents the ResetCommand command.
        /// </summary>
        public static RoutedUICommand ResetCommand { get; private set; }

        /// <summary>
        /// Gets the value that represents the ResetToLimitsCommand command.
        /// </summary>
        public static RoutedUICommand ResetToLimitsCommand { get; private set; }

        /// <summary>
        /// Gets the value that represents the MoveLeftCommand command.
        /// </summary>
        public static RoutedUICommand MoveLeftCommand { get; private set; }

        /// <summary>
        /// Gets the value that represents the MoveRightCommand command.
        /// </summary>
        public static RoutedUICommand MoveRightCommand { get; private set; }

        /// <summary>
        /// Gets the value that represents the MoveUpCommand command.
        /// </summary>
        public static RoutedUICommand MoveUpCommand { get; private set; }

        /// <summary>
        /// Gets the value that represents the MoveDownCommand command.
        /// </summary>
        public static RoutedUICommand MoveDownCommand { get; private set; }

        #endregion

        #endregion

        #region Zoom Dependency Property Changed Callbacks

        private static void ZoomFactorPropertyChangedCallback(DependencyObject zoomPanel, DependencyPropertyChangedEventArgs e)
        {
            var zp = zoomPanel as ZoomPanel;
            // The flag is set while UpdateCurrentViewboxWithoutSettingViewboxObject writes
            // ZoomFactor back from a viewbox. Without it, that write would rebuild a square
            // viewbox from the centre and replace the real one.
            if (zp == null || zp._isZoomFactorPropertySyncInProgress)
                return;            
         
            // When new Zoom Factor is set the view box needs to be updated.
            var newZoomFactor = (double)e.NewValue;

            var newViewbox = zp.GetViewboxFromCenterAndZoomFactor(zp.CenterPosition, zp.CenterPositionUnits, newZoomFactor);

            // An unmeasured content in Absolute units gives Rect.Empty, and then the property
            // value changes without moving the view.
            if (RectGeometry.IsValidRect(newViewbox))
                zp.SetViewboxNow(newViewbox);
        }

        private static bool IsGreaterThanZeroValidateCallback(object value)
        {            
            if (!(value is double))
                return false;

            return ((double)value) > 0; 
        }

        private static void RotationPropertyChangedCallback(DependencyObject zoomPanel, DependencyPropertyChangedEventArgs e)
        {
            var zp = (zoomPanel as ZoomPanel);
            if (zp == null)
                return;

            // Rotation changes outside animations, such as touch rotation or direct setting, are
            // recorded with the old angle. Changes made inside SetViewbox or an animation set the
            // flag and are recorded there with the viewbox.
            if (!zp._isOnlyRotationChange && zp.IsHistoryEnabled)
                zp.HistoryItems.AddItem(new ZoomPanelHistoryItem(zp.Viewbox, (double)e.OldValue));
        }

        #endregion

        #region ViewboxLimits & ViewboxMinSize & IsViewboxLimited Dependency Property Changed Callbacks

        private static void ViewboxLimitsPropertyChangedCallback(DependencyObject zoomPanel, DependencyPropertyChangedEventArgs e)
        {
            var zp = zoomPanel as ZoomPanel;
            // Limits set before loading are applied by the first SetViewbox after loading.
            if (zp == null || !zp._isLoaded)
                return;

            var viewbox = zp.Viewbox;        
            var wasLimited = zp.CheckAndFixViewboxLimits(ref viewbox);

            // The corrected viewbox is applied immediately and without checking again, since it is
            // already within the limits.
            if (wasLimited)
                zp.SetViewbox(viewbox, forceImmediateChange: true, checkViewboxLimits: false);
            else
                zp.InvalidateScrollInfo(viewbox);
        }

        private static bool IsViewboxLimitChangedValidateCallback(object value)
        {            
            if (!(value is Rect))
                return false;

            return RectGeometry.IsValidRect((Rect)value);
        }

        private static bool IsViewboxMinSizeValidateCallback(object value)
        {            
            if (!(value is Size))
                return false;

            return RectGeometry.IsValidSize((Size)value);
        }
        #endregion

        #region OnApplyTemplate

        /// <summary>
        /// Gets the template parts, attaches mouse events and sets the initial Viewbox.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            baseZoomPanel = GetTemplateChild("PART_BaseGrid") as Panel;
            viewbox = GetTemplateChild("PART_ZoomViewboxEx") as ViewboxEx;
            zoomRectangle = GetTemplateChild("PART_ZoomRectangle") as Rectangle;

            AttachMouseEvents();
            InitializeCursors();
            RefreshCursor();

            if (!DesignerProperties.GetIsInDesignMode(this))
                AddIDZoomPanelDebugProbe();

            // The flag is set before the pending viewbox is applied below. Otherwise SetViewbox
            // would only store it again as pending.
            _isLoaded = true;

            // A viewbox given before loading wins over a pending SetZoom centre. For custom
            // content it is applied later, in OnZoomPanelLoaded, after the panel size is known.
            if (_initialViewbox != ViewboxEx.DefaultViewbox && !_isCustomContent)
            {
                SetViewboxNow(_initialViewbox);
                _wasSetZoomCalled = false;
            }

            // A centre and factor set before loading in Absolute units need the measured content.
            // If the content is still not measurable, the flag stays set and OnZoomPanelLoaded
            // tries again.
            if (_wasSetZoomCalled)
            {
                var newViewbox = GetViewboxFromCenterAndZoomFactor(CenterPosition, CenterPositionUnits, ZoomFactor);

                if (RectGeometry.IsValidRect(newViewbox))
                {
                    SetViewboxNow(newViewbox);
                    _wasSetZoomCalled = false;
                }
            }
        }

        #endregion

        #region Cursors
        /// <summary>
        /// Loads embedded cursors that are used in ZoomMode.Move, ZoomMode.Rectangle, ZoomMode.ZoomIn, ZoomMode.ZoomOut
        /// </summary>
        protected virtual void InitializeCursors()
        {
            // Cursors are static and are loaded once for all panels. The flag stops later panels
            // from reopening the resource streams.
            if (_areCursorsInitialized)
                return;

            // usese Reflection because cursors can be stored as embedded resources and WPF wants Application.GetResourceStream (that does not work in self-executable exe
            try
            {
                Assembly currentAssembly = typeof(ZoomPanel).Assembly;

                if (panCursor == null)
                    panCursor = new Cursor(currentAssembly.GetManifestResourceStream("Cyvivia.Controls.Resources.Cursors.PanCursor.cur"));

                if (panCursorDown == null)
                    panCursorDown = new Cursor(currentAssembly.GetManifestResourceStream("Cyvivia.Controls.Resources.Cursors.PanCursorMouseDown.cur"));

                if (rectangleCursor == null)
                    rectangleCursor = new Cursor(currentAssembly.GetManifestResourceStream("Cyvivia.Controls.Resources.Cursors.RectangleCursor.cur"));

                if (zoomInCursor == null)
                    zoomInCursor = new Cursor(currentAssembly.GetManifestResourceStream("Cyvivia.Controls.Resources.Cursors.ZoomInCursor.cur"));

                if (zoomOutCursor == null)
                    zoomOutCursor = new Cursor(currentAssembly.GetManifestResourceStream("Cyvivia.Controls.Resources.Cursors.ZoomOutCursor.cur"));
            }
            catch (SecurityException)
            {
                // If application does not have rights to rad embedded resources then use some default cursors

                panCursor = Cursors.Hand;
                panCursorDown = Cursors.Hand;
                rectangleCursor = Cursors.Cross;
                zoomInCursor = Cursors.Cross;
                zoomOutCursor = Cursors.Cross;
            }

            _areCursorsInitialized = true;
        }
        #endregion

        #region Properties

        /// <summary>
        /// If false (default) the ZoomPanel zooms and pans the content of the ZoomPanel with applying Transformation to the content.
        /// If true the user of ZoomPanel provides a custom content (UIElement) each time the Viewbox property is changed. The content is provided by setting the CustomContentProvider delegate.
        /// </summary>
        [Category("Misc"), Browsable(false), Bindable(false), Description("If false (default) the ZoomPanel zooms and pans the content of the ZoomPanel with applying Transformation to the content. If true the user of ZoomPanel provides a custom content (UIElement) each time the Viewbox property is changed. The content is provided by setting the CustomContentProvider delegate.")]
        public bool IsCustomContent
        {
            get { return _isCustomContent; }
        }
              

        /// <summary>
        /// Gets or sets the Viewbox of the ZoomPanel.
        /// </summary>
        public Rect Viewbox
        {
            // In the designer, a zero width or height from XAML keeps the current dimension, so a
            // partially typed value does not collapse the view.
            set
            {
                var newViewbox = value;


                // Hack to set viewbox in xaml
                if (DesignerProperties.GetIsInDesignMode(this))
                {
                    if (newViewbox.Width == 0)
                        newViewbox = new Rect(newViewbox.X, newViewbox.Y, this.Viewbox.Width, newViewbox.Height); // Set to current viewbox width

                    if (newViewbox.Height == 0)
                        newViewbox = new Rect(newViewbox.X, newViewbox.Y, newViewbox.Width, this.Viewbox.Height); // Set to current viewbox height
                }

                SetViewbox(newViewbox);
            }
            get
            {
                // Before the template is applied, the getter returns the pending viewbox, so
                // reading back a value set early gives what was set.
                if (viewbox == null)
                    return _initialViewbox;

                return _currentViewbox;
            }
        }

        /// <summary>
        /// Gets and sets if multi touch should be used.
        /// Default is true but multi-touch manipuation is active only the IsManipulationEnabled property is set to true.
        /// </summary>
        public bool IsTouchEnabled
        {
            get { return (bool)GetValue(IsTouchEnabledProperty); }
            set { SetValue(IsTouchEnabledProperty, value); }
        }

        /// <summary>
        /// Identifies the IsTouchEnabled dependency property.
        /// </summary>
        public static readonly DependencyProperty IsTouchEnabledProperty =
            DependencyProperty.Register("IsTouchEnabled", typeof(bool), typeof(ZoomPanel),
                                        new FrameworkPropertyMetadata(true,
                                                                      (d, e) =>
                                                                      {
                                                                          ZoomPanel zoomPanel = (ZoomPanel)d;

                                                                          bool isTouchEnabled = (bool)e.NewValue;
                                                                          zoomPanel.EnableDisableMultiTouchSupport(isTouchEnabled);
                                                                          zoomPanel.IsManipulationEnabled = isTouchEnabled;
                                                                      }));

        /// <summary>
        /// Gets or sets if moving with touch is enabled.
        /// </summary>
        public bool IsTouchMoveEnabled
        {
            get { return (bool)GetValue(IsTouchMoveEnabledProperty); }
            set { SetValue(IsTouchMoveEnabledProperty, value); }
        }

        /// <summary>
        /// Identifies the IsTouchMoveEnabled dependency property.
        /// </summary>
        public static readonly DependencyProperty IsTouchMoveEnabledProperty =
            DependencyProperty.Register("IsTouchMoveEnabled", typeof(bool), typeof(ZoomPanel),
                                        new FrameworkPropertyMetadata(true));


        /// <summary>
        /// Gets or sets if scaling with touch is enabled.
        /// </summary>
        public bool IsTouchScaleEnabled
        {
            get { return (bool)GetValue(IsTouchScaleEnabledProperty); }
            set { SetValue(IsTouchScaleEnabledProperty, value); }
        }

        /// <summary>
        /// Identifies the IsTouchScaleEnabled dependency property.
        /// </summary>
        public static readonly DependencyProperty IsTouchScaleEnabledProperty =
            DependencyProperty.Register("IsTouchScaleEnabled", typeof(bool), typeof(ZoomPanel),
                                        new FrameworkPropertyMetadata(true));


        /// <summary>
        /// Gets or sets if rotating with touch is enabled.
        /// </summary>
        public bool IsTouchRotateEnabled
        {
            get { return (bool)GetValue(IsTouchRotateEnabledProperty); }
            set { SetValue(IsTouchRotateEnabledProperty, value); }
        }

        /// <summary>
        /// Identifies the IsTouchRotateEnabled dependency property.
        /// </summary>
        public static readonly DependencyProperty IsTouchRotateEnabledProperty =
            DependencyProperty.Register("IsTouchRotateEnabled", typeof(bool), typeof(ZoomPanel),
                                        new FrameworkPropertyMetadata(true));

        /// <summary>
        /// This event is raised when ZoomMode is changed
        /// </summary>
        public event ZoomModeChangedRoutedEventHandler ZoomModeChanged
        {
            add { AddHandler(ZoomModeChangedEvent, value); }
            remove { RemoveHandler(ZoomModeChangedEvent, value); }
        }

        /// <summary>
        /// Event that is raised before the zoom panel starts animation between two Viewbox values.
        /// It allows changing the animation target values.
        /// </summary>
        public event ViewboxChangedRoutedEventHandler PreviewViewboxChanged
        {
            add { AddHandler(PreviewViewboxChangedEvent, value); }
            remove { RemoveHandler(PreviewViewboxChangedEvent, value); }
        }

        /// <summary>
        /// Event that is raised when Viewbox property is changed.
        /// If animation is enabled then this event is raised directly after the animation is started.
        /// </summary>
        public event ViewboxChangedRoutedEventHandler ViewboxChanged
        {
            add { AddHandler(ViewboxChangedEvent, value); }
            remove { RemoveHandler(ViewboxChangedEvent, value); }
        }

        /// <summary>
        /// Event that is raised when the animation of Viewbox property is started.
        /// </summary>
        public event RoutedEventHandler ViewboxAnimationStarted
        {
            add { AddHandler(ViewboxAnimationStartedEvent, value); }
            remove { RemoveHandler(ViewboxAnimationStartedEvent, value); }
        }

        /// <summary>
        /// Event that is raised after the animation of Viewbox property is completed. If animation is not started this event will not be raised.
        /// </summary>
        public event RoutedEventHandler ViewboxAnimationCompleted
        {
            add { AddHandler(ViewboxAnimationCompletedEvent, value); }
            remove { RemoveHandler(ViewboxAnimationCompletedEvent, value); }
        }

        /// <summary>
        /// Gets or sets the current zoom mode of the ZoomPanel.
        /// </summary>
        [Category("Misc"), Browsable(true), Bindable(true), Description("Gets or sets the current zoom mode of the ZoomPanel.")]
        public ZoomModeType ZoomMode
        {
            get { return _zoomMode; }
            set { SetZoomMode(value); }
        }

        /// <summary>
        /// If True than zoom changes are animated. Default value is true.
        /// </summary>
        [Category("Animation"), Browsable(true), Bindable(true), Description("If True than zoom changes are animated. Default value is true.")]
        public bool IsAnimated
        {
            get { return (bool)GetValue(IsAnimatedProperty); }
            set { SetValue(IsAnimatedProperty, value); }
        }

        /// <summary>
        /// If true than also mouse panning is animated, if false mouse panning has immediate effect. Default value is false.
        /// </summary>
        [Category("Animation"), Browsable(true), Bindable(true), Description("If true than also mouse panning is animated, if false mouse panning has immediate effect. Default value is false.")]
        public bool IsPanningAnimated
        {
            get { return (bool)GetValue(IsPanningAnimatedProperty); }
            set { SetValue(IsPanningAnimatedProperty, value); }
        }

        /// <summary>
        /// Duration of zoom change animation. Default value is 200 milliseconds.
        /// </summary>
        [Category("Animation"), Browsable(true), Bindable(true), Description("Duration of zoom change animation. Default value is 200 milliseconds.")]
        public Duration AnimationDuration
        {
            get { return (Duration)GetValue(AnimationDurationProperty); }
            set { SetValue(AnimationDurationProperty, value); }
        }

        /// <summary>
        /// Zoom factor that is applied when user uses mouse wheel to zoom
        /// </summary>
        [Category("Misc"), Browsable(true), Bindable(true), Description("Gets or sets the zoom factor that is applied when user uses mouse wheel to zoom.")]
        public double MouseWheelZoomFactor
        {
            get { return (double)GetValue(MouseWheelZoomFactorProperty); }
            set { SetValue(MouseWheelZoomFactorProperty, value ); }
        }


        /// <summary>
        /// Zoom factor that is applied when the ZoomMode is set to ZoolmIn or ZoomOut
        /// </summary>
        [Category("Misc"), Browsable(true), Bindable(true), Description("Gets or sets the zoom in and out factor for ZoomIn and ZoomOut mode.")]
        public double ZoomInOutFactor
        {
            get { return (double)GetValue(ZoomInOutFactorProperty); }
            set { SetValue(ZoomInOutFactorProperty, value ); }
        }

        /// <summary>
        /// Gets or sets a Boolean that specifies if the position of the point where zooming in or out occurs is preserved.
        /// If false than zooming is also centering the zooming point.
        /// Default value is true.
        /// </summary>
        [Category("Misc"), Browsable(true), Bindable(true), Description("Gets or sets a Boolean that specifies if the position of the point where zooming in or out occurs is preserved. If false than zooming is also centering the zooming point. Default value is true.")]
        public bool IsZoomPositionPreserved
        {
            get { return (bool)GetValue(IsZoomPositionPreservedProperty); }
            set { SetValue(IsZoomPositionPreservedProperty, value); }
        }

        /// <summary>
        /// Gets or sets if zooming with mouse wheel is enabled or disabled.
        /// Default value is true (enabled).
        /// </summary>
        [Category("Misc"), Browsable(true), Bindable(true), Description("Gets or sets if zooming with mouse wheel is enabled or disabled. Default value is true (enabled).")]
        public bool IsMouseWheelZoomEnabled
        {
            get { return (bool)GetValue(IsMouseWheelZoomEnabledProperty); }
            set { SetValue(IsMouseWheelZoomEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets if zoom mode toggling is enabled.
        /// If true than when setting zoom mode once again to the current zoom mode, the zoom mode goes to None.
        /// Default value is true (enabled).
        /// </summary>
        [Category("Misc"), Browsable(true), Bindable(true), Description("Gets or sets if zoom mode toggling is enabled. If true than when setting zoom mode once again to the current zoom mode, the zoom mode goes to None. Default value is true (enabled).")]
        public bool IsToggleZoomModeEnabled
        {
            get { return (bool)GetValue(IsToggleZoomModeEnabledProperty); }
            set { SetValue(IsToggleZoomModeEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets the stroke of the rectangle that is displayed when user is dragging to zoom in Rectangle zoom mode
        /// </summary>
        [Category("Misc"), Browsable(true), Bindable(true), Description("Stroke of the Rectangle used in Rectangle ZoomMode.")]
        public Brush RectangleStroke
        {
            get { return (Brush)GetValue(RectangleStrokeProperty); }
            set { SetValue(RectangleStrokeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the color which should override the color of the fill of the rectangle that is displayed when user is dragging to zoom in Rectangle zoom mode
        /// </summary>
        [Category("Misc"), Browsable(true), Bindable(true), Description("Fill Brush of the Rectangle used in Rectangle ZoomMode.")]
        public Brush RectangleFill
        {
            get { return (Brush)GetValue(RectangleFillProperty); }
            set { SetValue(RectangleFillProperty, value); }
        }


        /// <summary>
        /// Gets or sets the System.Rect that limits the maximum Viewbox size used by ZoomPanel if IsViewboxLimited property is true.
        /// </summary>
        [Category("Misc"), Browsable(true), Bindable(true), Description("Gets or sets the System.Rect that limits the maximum Viewbox size used by ZoomPanel if IsViewboxLimited property is true.")]
        public Rect ViewboxLimits
        {
            get { return (Rect)GetValue(ViewboxLimitsProperty); }
            set { SetValue(ViewboxLimitsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the System.Size that limits the Viewbox minimum size used by ZoomPanel if IsViewboxLimited property is true.
        /// </summary>
        [Category("Misc"), Browsable(true), Bindable(true), Description("Gets or sets the System.Size that limits the Viewbox minimum size used by ZoomPanel if IsViewboxLimited property is true.")]
        public Size ViewboxMinSize
        {
            get { return (Size)GetValue(ViewboxMinSizeProperty); }
            set { SetValue(ViewboxMinSizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets a Boolean value that specifies if ViewboxLimits is used to limit the ZoomPanel.
        /// </summary>
        [Category("Misc"), Browsable(true), Bindable(true), Description("Gets or sets a Boolean value that specifies if ViewboxLimits is used to limit the ZoomPanel.")]
        public bool IsViewboxLimited
        {
            get { return (bool)GetValue(IsViewboxLimitedProperty); }
            set { SetValue(IsViewboxLimitedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the rotation angle in degrees, which determines the angle with witch the content of the ZoomPanel is rotated around the center of the ZoomPanel.
        /// </summary>
        [Category("Misc"), Browsable(true), Bindable(true), Description("Gets or sets the rotation angle in degrees, which determines the angle with witch the content of the ZoomPanel is rotated around the center of the ZoomPanel.")]
        public double RotationAngle
        {
            get { return (double)GetValue(RotationAngleProperty); }
            set { SetValue(RotationAngleProperty, value); }
        }


        /// <summary>
        /// ZoomFactor
        /// </summary>
        public double ZoomFactor
        {
            get { return (double)GetValue(ZoomFactorProperty); }
            set { SetValue(ZoomFactorProperty, value); }
        }


        /// <summary>
        /// Gets or sets the ZoomPanel System.Windows.Media.Stretch mode, which determines how content fits into the available space.
        /// </summary>
        [Category("Misc"), Browsable(true), Bindable(true), Description("Gets or sets the ZoomPanel\u00A0System.Windows.Media.Stretch mode, which determines how content fits into the available space.")]
        public Stretch Stretch
        {
            get { return (Stretch)GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }
        #endregion

        #region IScrollInfo Members

        /// <summary>
        /// ScrollLineSizeInPercent
        /// </summary>
        public double ScrollLineSizeInPercent
        {
            get { return _scrollLineSizeInPercent; }
            set { _scrollLineSizeInPercent = value; }
        }

        /// <summary>
        /// Gets the bounds of the actual zoom panel scene.
        /// </summary>
        [Browsable(false)]
        public Rect ActualContentBounds
        {
            get
            {
                Rect result;

                if (_isCustomContent)
                {
                    UpdateZoomPanelSize();
                    
                    // For custom content, the bounds are derived from the panel size and the
                    // current viewbox rather than from the ViewboxEx; the content origin is at
                    // minus the viewbox offset in content pixels, as ViewboxEx places it.
                    if (RectGeometry.IsValidSize(_zoomPanelSize))
                        result = new Rect((-_currentViewbox.X * _zoomPanelSize.Width / _currentViewbox.Width), (-_currentViewbox.Y * _zoomPanelSize.Height / _currentViewbox.Height), (_zoomPanelSize.Width / _currentViewbox.Width), (_zoomPanelSize.Height / _currentViewbox.Height));
                    else
                        result = Rect.Empty;
                }
                else
                {
                    if (viewbox == null)
                        result = Rect.Empty;
                    else
                        result = viewbox.ActualContentBounds;                    
                }

                return result;
            }
        }


        /// <summary>
        /// Gets the actual viewbox of the used ViewboxEx control.
        /// </summary>
        public Rect ActualViewbox
        {
            get
            {
                if (viewbox == null)
                    return Rect.Empty;

                return viewbox.ActualViewbox;
            }
        }

        /// <summary>
        /// Gets the used ViewboxEx control inside the ZoomControl
        /// </summary>
        [Browsable(false)]
        public ViewboxEx UsedViewboxEx
        {
            get { return viewbox; }
        }

        /// <summary>
        /// CenterPosition property holds the center position of zoom (where the user is zooming)
        /// The get methdod tries to find the center of the _currentViewbox inside the ZoomPanel content.
        /// 
        /// On set the center position of the ZoomPanel is changed with changing the Viewbox property so it has the
        /// desired center and size set by current ZoomFactor property.
        /// </summary>
        public Point CenterPosition
        {
            get
            {
                if (!_centerPosition.HasValue)
                    _centerPosition = GetCenterPosition(_currentViewbox, _centerPositionUnits);

                return _centerPosition.Value;
            }
            set
            {
                // Setting the same centre again does nothing. Before loading, only the flag is
                // set, and the viewbox is built when loading completes.
                if (!_centerPosition.HasValue || (_centerPosition.Value != value))
                {
                    _centerPosition = value;

                    if (!_isLoaded)
                    {
                        _wasSetZoomCalled = true;
                    }
                    else
                    {
                        var newViewbox = GetViewboxFromCenterAndZoomFactor(value, CenterPositionUnits, ZoomFactor);

                        if (RectGeometry.IsValidRect(newViewbox))
                            SetViewboxNow(newViewbox);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets in which units the center position is set/get.
        /// This value can be one of the CenterPositionUnitsType type values.
        /// </summary>
        public CenterPositionUnitsType CenterPositionUnits
        {
            get { return _centerPositionUnits; }
            set { _centerPositionUnits = value; }
        }


        /// <summary>
        /// UseLowQualityBitmapScalingModeWhenAnimating
        /// </summary>
        public bool UseLowQualityBitmapScalingModeWhenAnimating
        {
            get { return _useLowQualityBitmapScalingModeWhenAnimating; }
            set { _useLowQualityBitmapScalingModeWhenAnimating = value; }
        }

        #region Zoom History

        /// <summary>
        /// IsHistoryEnabled
        /// </summary>
        public bool IsHistoryEnabled
        {
            get { return _isHistoryEnabled; }
            set
            {
                if (_isHistoryEnabled == value)
                    return;

                _isHistoryEnabled = value;

                // Enabling or disabling history always clears the existing items, through the
                // MaxItems setter.
                if (_isHistoryEnabled)
                    HistoryItems.MaxItems = MaxHistoryItems;
                else
                    HistoryItems.MaxItems = 0;
            }
        }

        /// <summary>
        /// HistoryItems
        /// </summary>
        public ZoomPanelHistoryItemsCollection HistoryItems { get; private set; }

        private void InitializeHistory()
        {
            HistoryItems = new ZoomPanelHistoryItemsCollection();
            HistoryItems.CurrentHistoryItemChanged += OnHistoricalZoomPanelHistoryItemChanged;
            // MoveBack uses this callback to capture the live state before the first back step.
            HistoryItems.GetCurrentItemCallback = GetCurrentHistoryItemForCallback;
        }

        private ZoomPanelHistoryItem GetCurrentHistoryItemForCallback()
        {
            // When history is moved back the first item will be the current values (they will be added to top of history items)
            return new ZoomPanelHistoryItem(Viewbox, RotationAngle);
        }


        private void OnHistoricalZoomPanelHistoryItemChanged(object sender, HistoryItemsChangedEventArgs e)
        {
            if (e.NewHistoryItem == null)
                return;

            if (e.ChangeType == HistoryItemsChangedEventArgs.HistoryItemsChangeType.MoveBack || 
                e.ChangeType == HistoryItemsChangedEventArgs.HistoryItemsChangeType.MoveNext)
            {
                // History is suspended while a history entry is applied, so navigating back and
                // forth does not itself add items and cut off the forward branch.
                HistoryItems.Suspend();   // To ignore changes in Viewbox

                // A history step animates and respects the limits, like an ordinary SetViewbox.
                SetViewbox(e.NewHistoryItem.Viewbox, e.NewHistoryItem.RotationAngle, forceImmediateChange: false, checkViewboxLimits: true);

                HistoryItems.Resume();
            }
        }

        /// <summary>
        /// ZoomPanelHistoryItemsCollection
        /// </summary>
        public class ZoomPanelHistoryItemsCollection : INotifyPropertyChanged
        {
            private List<ZoomPanelHistoryItem> _items;
            
            private bool _isSuspended;    
            private int _currentIndex;

            private int _maxItems;
            private int _itemsCount;

            private HistoryItemsChangedEventHandler _currentHistoryItemChanged;

            public delegate ZoomPanelHistoryItem GetCurrentItemCallbackDelegate();
            /// <summary>
            /// The owning panel sets this callback. MoveBack calls it to read the live state and
            /// never calls it when it is null.
            /// </summary>
            public GetCurrentItemCallbackDelegate GetCurrentItemCallback; 


            /// <summary>
            /// IsSuspended
            /// </summary>
            public bool IsSuspended
            {
                get { return _isSuspended; }
                private set { _isSuspended = value; }
            }

            /// <summary>
            /// CurrentIndex
            /// </summary>
            public int CurrentIndex
            {
                get { return _currentIndex; }
                private set
                {
                    _currentIndex = value;

                    // Changing the index affects every derived property, so all of them are
                    // announced.
                    OnPropertyChanged("CurrentIndex");
                    OnPropertyChanged("CurrentItem");
                    OnPropertyChanged("IsBackAvailable");
                    OnPropertyChanged("IsNextAvailable");
                }
            }

            /// <summary>
            /// CurrentItem
            /// </summary>
            public ZoomPanelHistoryItem CurrentItem
            {
                get
                {
                    if (_items.Count == 0 || _currentIndex < 0)
                        return null;

                    return _items[_currentIndex];
                }
            }

            /// <summary>
            /// MaxItems
            /// </summary>
            public int MaxItems
            {
                get { return _maxItems; }
                set
                {
                    // Any change of capacity discards the whole history, including switching
                    // history on or off.
                    if (_maxItems != value)
                    {
                        _maxItems = value;
                        Clear();
                    }
                }
            }

            /// <summary>
            /// ItemsCount
            /// </summary>
            public int ItemsCount
            {
                get { return _itemsCount; }
                private set
                {
                    if (value != _itemsCount)
                    {
                        _itemsCount = value;

                        OnPropertyChanged("ItemsCount");
                        OnPropertyChanged("IsBackAvailable");
                        OnPropertyChanged("IsNextAvailable");
                    }
                }
            }

            /// <summary>
            /// IsBackAvailable
            /// </summary>
            public bool IsBackAvailable
            {
                // Index 0 is the newest item, and going back increases the index. A single item at
                // index 0 still counts as available, because MoveBack can first insert the live
                // state in front of it.
                get { return (_itemsCount > 0 && _currentIndex < _itemsCount - 1) || (_itemsCount == 1 && _currentIndex == 0); }
            }

            /// <summary>
            /// IsNextAvailable
            /// </summary>
            public bool IsNextAvailable
            {
                // Next means toward newer items, so it is possible only when the index is above 0.
                get { return _itemsCount > 0 && _currentIndex > 0; }
            }


            /// <summary>
            /// CurrentHistoryItemChanged
            /// </summary>
            public event HistoryItemsChangedEventHandler CurrentHistoryItemChanged
            {
                add { _currentHistoryItemChanged += value; }
                remove { _currentHistoryItemChanged -= value; }
            }

            /// <summary>
            /// Internal constructor
            /// </summary>
            internal ZoomPanelHistoryItemsCollection()
                : this(0)
            {
            }

            /// <summary>
            /// Internal constructor that enables setting maxItems parameter
            /// </summary>
            /// <param name="maxItems">maxItems</param>
            internal ZoomPanelHistoryItemsCollection(int maxItems)
            {
                _items = new List<ZoomPanelHistoryItem>();

                _itemsCount = 0;
                _currentIndex = -1;
                _maxItems = maxItems;
            }

            /// <summary>
            /// Clears all current items
            /// </summary>
            public void Clear()
            {
                _items.Clear();
                ItemsCount = 0;
                CurrentIndex = -1;

                OnCurrentHistoryItemChanged(HistoryItemsChangedEventArgs.HistoryItemsChangeType.Clear);
            }

            /// <summary>
            /// AddItem adds a new history item in front of current one.
            /// If IsNextAvailable return true, then all "old" history items after current one are removed.
            /// </summary>
            /// <param name="historyItem">historyItem</param>
            public void AddItem(ZoomPanelHistoryItem historyItem)
            {
                // MaxItems 0 means history is off, -1 means no capacity limit, and while suspended
                // nothing is recorded.
                if (MaxItems == 0 || IsSuspended)
                    return;

                // Consecutive identical states are stored only once.
                if (CurrentItem != null)
                {
                    // If both values of the new item are the same as current item then do not add it
                    if (CurrentItem.Viewbox == historyItem.Viewbox && CurrentItem.RotationAngle == historyItem.RotationAngle)
                        return;
                }

                // Adding after going back discards the newer branch. The items before the current
                // index are removed from the front, the same way a browser drops forward history.
                if (IsNextAvailable)
                {
                    for (var i = 0; i < _currentIndex; i++)
                        _items.RemoveAt(0);
                }

                // When full, the oldest item, the one at the end, is dropped to make room.
                if (MaxItems != -1 && _items.Count == MaxItems)
                    _items.RemoveAt(_items.Count - 1);

                _items.Insert(0, historyItem);
                ItemsCount = _items.Count;
                CurrentIndex = 0;

                OnCurrentHistoryItemChanged(HistoryItemsChangedEventArgs.HistoryItemsChangeType.AddItem);
            }

            /// <summary>
            /// MoveBack
            /// </summary>
            public void MoveBack()
            {
                if (!IsBackAvailable || IsSuspended)
                    return;

                // On the first back step, the live state is inserted at index 0 if it differs from
                // the newest item. The increment then lands on that newest item, and Next can
                // return to the live state.
                if (_currentIndex == 0 && GetCurrentItemCallback != null)
                {
                    var currentItem = GetCurrentItemCallback.Invoke();

                    if (currentItem != null)
                    {
                        // CurrentItem is not null here, because IsBackAvailable requires at least
                        // one item.
                        if (CurrentItem.Viewbox != currentItem.Viewbox ||
                            CurrentItem.RotationAngle != currentItem.RotationAngle)
                        {
                            // Current zoom panel state differs from the item at the 0 index - add it and so when pressing back it will be back to this one...
                            _items.Insert(0, currentItem);
                            ItemsCount = _items.Count;
                        }
                    }
                }

                // A single item equal to the live state leaves nothing older to go back to.
                if (_currentIndex >= _items.Count - 1)
                    return;

                CurrentIndex++;
                OnCurrentHistoryItemChanged(HistoryItemsChangedEventArgs.HistoryItemsChangeType.MoveBack);
            }

            /// <summary>
            /// MoveNext
            /// </summary>
            public void MoveNext()
            {
                if (!IsNextAvailable || IsSuspended)
                    return;
                
                CurrentIndex--;
                OnCurrentHistoryItemChanged(HistoryItemsChangedEventArgs.HistoryItemsChangeType.MoveNext);
            }     
            
            /// <summary>
            /// GetItem
            /// </summary>
            /// <param name="itemIndex">itemIndex</param>
            /// <returns>ZoomPanelHistoryItem</returns>
            public ZoomPanelHistoryItem GetItem(int itemIndex)
            {
                if (itemIndex < 0 || itemIndex > (_items.Count - 1))
                    return null;

                return _items[itemIndex];
            }  

            /// <summary>
            /// Suspend history. No items will be added to them until Resume is called. It also does not change current item.
            /// </summary>
            public void Suspend()
            {
                IsSuspended = true;
            }

            /// <summary>
            /// Resume history. Now adding items to history again works.
            /// </summary>
            public void Resume()
            {
                IsSuspended = false;
            }

            /// <summary>
            /// OnCurrentHistoryItemChanged
            /// </summary>
            /// <param name="changeType">changeType</param>
            private void OnCurrentHistoryItemChanged(HistoryItemsChangedEventArgs.HistoryItemsChangeType changeType)
            {
                if (_currentHistoryItemChanged != null)
                    _currentHistoryItemChanged(this, new HistoryItemsChangedEventArgs(CurrentItem, changeType));
            }

            /// <summary>
            /// PropertyChanged
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;
            private void OnPropertyChanged(string info)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        #region Scroll info

        /// <summary>
        /// Updates the scroll extent, viewport and offset values for the specified viewbox.
        /// </summary>
        /// <param name="viewbox">viewbox</param>
        protected virtual void InvalidateScrollInfo(Rect viewbox)
        {
            // Scroll values are normalised: the extent is always 1, and viewport and offset are
            // fractions of it. Example: xMin 1 and viewbox width 0.25 give viewport 0.25. A centre
            // at 0.5 inside the allowed range 0.125..0.875 gives 0.5 of the range, times 0.75, so
            // offset 0.375.
            double viewportWidth, viewportHeight;
            double extentWidth = 1;
            double extentHeight = 1;
            double horizontalOffset, verticalOffset;

            double actualToDesiredAspectRatio = GetWindowsToTargetSizeRatio();

            double xMin, yMin;
            GetStretchScalingsForXandY(actualToDesiredAspectRatio, out xMin, out yMin);

            double viewboxWidthInv = 1 / viewbox.Width;
            double viewboxHeightInv = 1 / viewbox.Height;

            Rect visibleArea = Rect.Empty;

            // When the whole width is already visible there is nothing to scroll, so the viewport
            // fills the extent and the offset is 0.
            if (viewboxWidthInv <= xMin)
            {
                horizontalOffset = 0;
                viewportWidth = extentWidth;
            }
            else
            {
                viewportWidth = xMin / viewboxWidthInv;

                double centerX = viewbox.X + viewbox.Width / 2;
                // The visible area is computed once and reused for the vertical part. Rect.Empty
                // marks it as not yet computed.
                visibleArea = GetVisibleAreaToUseForViewboxLimits(viewboxWidthInv, xMin, viewboxHeightInv, yMin);

                horizontalOffset = (centerX - visibleArea.X) / visibleArea.Width;
                horizontalOffset *= 1 - viewportWidth;
            }

            if (viewboxHeightInv <= yMin)
            {
                verticalOffset = 0;
                viewportHeight = extentHeight;
            }
            else
            {
                viewportHeight = yMin / viewboxHeightInv;

                double centerY = viewbox.Y + viewbox.Height / 2;

                if (visibleArea.IsEmpty)
                    visibleArea = GetVisibleAreaToUseForViewboxLimits(viewboxWidthInv, xMin, viewboxHeightInv, yMin);

                verticalOffset = (centerY - visibleArea.Y) / visibleArea.Height;
                verticalOffset *= 1 - viewportHeight;
            }

            bool isChanged = false;

            if (viewportWidth != _viewportWidth)
            {
                _viewportWidth = viewportWidth;
                isChanged = true;
            }

            if (viewportHeight != _viewportHeight)
            {
                _viewportHeight = viewportHeight;
                isChanged = true;
            }

            if (extentWidth != _extentWidth)
            {
                _extentWidth = extentWidth;
                isChanged = true;
            }

            if (extentHeight != _extentHeight)
            {
                _extentHeight = extentHeight;
                isChanged = true;
            }

            if (horizontalOffset != _scrollInfoHorizontalOffset)
            {
                _scrollInfoHorizontalOffset = horizontalOffset;
                isChanged = true;
            }

            if (verticalOffset != _scrollInfoVerticalOffset)
            {
                _scrollInfoVerticalOffset = verticalOffset;
                isChanged = true;
            }

            // The ScrollViewer is asked to re-read only when a value really changed, which avoids
            // layout passes during animation frames with equal values.
            if (_scrollOwner != null && isChanged)
                _scrollOwner.InvalidateScrollInfo();
        }

        /// <summary>
        /// SetHorizontalOffsetInternal
        /// </summary>
        /// <param name="offset">offset</param>
        protected virtual void SetHorizontalOffsetInternal(double offset)
        {
            // A full viewport has no scroll range. Returning here also avoids dividing by 1 -
            // _viewportWidth = 0 below.
            if (_viewportWidth >= 1)
                return;

            if (offset < 0 || _viewportWidth >= _extentWidth)
                offset = 0;
            else if (offset + _viewportWidth >= _extentWidth)
                offset = _extentWidth - _viewportWidth;

            var visibleArea = GetVisibleAreaToUseForViewboxLimits(_currentViewbox);

            // This inverts InvalidateScrollInfo. Example: offset 0.375, viewport 0.25 and area
            // 0.125 wide 0.75 give X = 0.375 * 0.75 / 0.75 + 0.125 - 0.125 = 0.375, which is the
            // centre 0.5 again.
            double newX = offset * visibleArea.Width / (1 - _viewportWidth) + visibleArea.X - _currentViewbox.Width / 2;

            var newViewbox = new Rect(newX, _currentViewbox.Y, _currentViewbox.Width, _currentViewbox.Height);
            // Scroll-bar moves are immediate, so dragging the thumb does not start an animation
            // for every step.
            SetViewboxNow(newViewbox);
        }

        /// <summary>
        /// SetVerticalOffsetInternal
        /// </summary>
        /// <param name="offset">offset</param>
        protected virtual void SetVerticalOffsetInternal(double offset)
        {
            if (_viewportHeight >= 1)
                return;

            if (offset < 0 || _viewportHeight >= _extentHeight)
                offset = 0;
            else if (offset + _viewportHeight >= _extentHeight)
                offset = _extentHeight - _viewportHeight;

            var visibleArea = GetVisibleAreaToUseForViewboxLimits(_currentViewbox);

            double newY = offset * visibleArea.Height / (1 - _viewportHeight) + visibleArea.Y - _currentViewbox.Height / 2;

            var newViewbox = new Rect(_currentViewbox.X, newY, _currentViewbox.Width, _currentViewbox.Height);
            SetViewboxNow(newViewbox);
        }

        /// <summary>
        /// Scrolls for the specified percent of the viewport.
        /// </summary>
        /// <param name="dx">dx</param>
        /// <param name="dy">dy</param>
        protected virtual void ScrollForPercent(double dx, double dy)
        {
            // dx and dy are fractions of the viewport. Example: 0.1 moves by a tenth of the
            // visible width, and 1 moves by a page.
            if (dx != 0)
                SetHorizontalOffsetInternal(HorizontalOffset + _viewportWidth * dx);

            if (dy != 0)
                SetVerticalOffsetInternal(VerticalOffset + _viewportHeight * dy);
        }

        /// <summary>
        /// Windows stores the wheel settings as strings under this registry key. They are read once
        /// per panel. A missing or unreadable value falls back to 3 lines, and missing horizontal
        /// chars fall back to the line count.
        /// </summary>
        private void FillWindowsMouseScrollValuesIfNotFilled()
        {
            if (_areMouseScrollValuesFilled)
                return;

            int scrollLines = -1;
            int scrollChars = -1;

            try
            {
                RegistryKey desktopKey = Registry.CurrentUser.OpenSubKey("Control Panel\\Desktop", false);
                if (desktopKey != null)
                {
                    string valueText = (string)desktopKey.GetValue("WheelScrollLines");
                    if (!string.IsNullOrEmpty(valueText))
                        int.TryParse(valueText, out scrollLines);

                    valueText = (string)desktopKey.GetValue("WheelScrollChars");
                    if (!string.IsNullOrEmpty(valueText))
                        int.TryParse(valueText, out scrollChars);

                    desktopKey.Close();
                }
            }
            catch
            {
            }

            if (scrollLines == -1)
                scrollLines = 3;

            if (scrollChars == -1)
                scrollChars = scrollLines;

            _mouseWheelScrollLines = scrollLines;
            _mouseWheelScrollChars = scrollChars;

            _areMouseScrollValuesFilled = true;
        }

        #endregion

        #endregion

        #region Public methods

        /// <summary>
        /// MouseWheelUp
        /// </summary>
        public void MouseWheelUp()
        {
            if (IsMouseWheelZoomEnabled)
                return;

            FillWindowsMouseScrollValuesIfNotFilled();

            // Example: 3 wheel lines at 0.1 scroll 0.3 of the viewport per wheel notch.
            ScrollForPercent(0, -ScrollLineSizeInPercent * _mouseWheelScrollLines);
        }

        /// <summary>
        /// MouseWheelLeft
        /// </summary>
        public void MouseWheelLeft()
        {
            if (IsMouseWheelZoomEnabled)
                return;

            FillWindowsMouseScrollValuesIfNotFilled();

            ScrollForPercent(-ScrollLineSizeInPercent * _mouseWheelScrollChars, 0);
        }

        /// <summary>
        /// MouseWheelRight
        /// </summary>
        public void MouseWheelRight()
        {
            if (IsMouseWheelZoomEnabled)
                return;

            FillWindowsMouseScrollValuesIfNotFilled();

            ScrollForPercent(ScrollLineSizeInPercent * _mouseWheelScrollChars, 0);
        }

        /// <summary>
        /// MouseWheelDown
        /// </summary>
        public void MouseWheelDown()
        {
            if (IsMouseWheelZoomEnabled)
                return;

            FillWindowsMouseScrollValuesIfNotFilled();
            
            ScrollForPercent(0, ScrollLineSizeInPercent * _mouseWheelScrollLines);
        }


        /// <summary>
        /// LineUp
        /// </summary>
        public void LineUp()
        {
            ScrollForPercent(0, -ScrollLineSizeInPercent);
        }

        /// <summary>
        /// LineLeft
        /// </summary>
        public void LineLeft()
        {
            ScrollForPercent(-ScrollLineSizeInPercent, 0);
        }

        /// <summary>
        /// LineRight
        /// </summary>
        public void LineRight()
        {
            ScrollForPercent(ScrollLineSizeInPercent, 0);
        }


        /// <summary>
        /// LineDown
        /// </summary>
        public void LineDown()
        {
            ScrollForPercent(0, ScrollLineSizeInPercent);
        }


        /// <summary>
        /// PageUp
        /// </summary>
        public void PageUp()
        {
            ScrollForPercent(0, -1);
        }

        /// <summary>
        /// PageLeft
        /// </summary>
        public void PageLeft()
        {
            ScrollForPercent(-1, 0);
        }

        /// <summary>
        /// PageRight
        /// </summary>
        public void PageRight()
        {
            ScrollForPercent(1, 0);
        }

        /// <summary>
        /// PageDown
        /// </summary>
        public void PageDown()
        {
            ScrollForPercent(0, 1);
        }


        /// <summary>
        /// SetHorizontalOffset
        /// </summary>
        /// <param name="offset">offset</param>
        public void SetHorizontalOffset(double offset)
        {
            SetHorizontalOffsetInternal(offset);
        }

        /// <summary>
        /// SetVerticalOffset
        /// </summary>
        /// <param name="offset">offset</param>
        public void SetVerticalOffset(double offset)
        {
            SetVerticalOffsetInternal(offset);
        }

        /// <summary>
        /// MakeVisible
        /// </summary>
        /// <param name="visual">visual</param>
        /// <param name="rectangle">rectangle</param>
        /// <returns>Rect</returns>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return rectangle;
        }

        /// <summary>
        /// CanHorizontallyScroll
        /// </summary>
        public bool CanHorizontallyScroll
        {
            get { return _canHorizontallyScroll; }
            set { _canHorizontallyScroll = value; }
        }

        /// <summary>
        /// CanVerticallyScroll
        /// </summary>
        public bool CanVerticallyScroll
        {
            get { return _canVerticallyScroll; }
            set { _canVerticallyScroll = value; }
        }

        /// <summary>
        /// ScrollOwner
        /// </summary>
        public ScrollViewer ScrollOwner 
        {
            get { return _scrollOwner; }
            set { _scrollOwner = value; }
        }

        /// <summary>
        /// ExtentHeight
        /// </summary>
        public double ExtentHeight
        {
            get { return _extentHeight; }
        }

        /// <summary>
        /// ExtentWidth
        /// </summary>
        public double ExtentWidth 
        {
            get { return _extentWidth; }
        }

        /// <summary>
        /// ViewportHeight
        /// </summary>
        public double ViewportHeight
        {
            get { return _viewportHeight; }
        }
        
        /// <summary>
        /// ViewportWidth
        /// </summary>
        public double ViewportWidth
        {
            get { return _viewportWidth; }
        }

        /// <summary>
        /// HorizontalOffset
        /// </summary>
        public double HorizontalOffset
        {
            get { return _scrollInfoHorizontalOffset; }
        }

        /// <summary>
        /// VerticalOffset
        /// </summary>
        public double VerticalOffset
        {
            get { return _scrollInfoVerticalOffset; }
        }

        #endregion

        #region Magic overlay

        /// <summary>
        /// Adds a magic overlay to ZoomPanel that when clicking allows changing
        /// different properties of the ZoomPanel.
        /// This method is called from OnApplyTemplate when not in design mode.
        /// </summary>
        [DebuggerNonUserCode]
        private void AddIDZoomPanelDebugProbe()
        {
            // The debug overlay is added only when the runtime setting enables it. A missing
            // adorner layer throws, and that failure is ignored.
            if (RuntimeSettings.Current.IsDebugOverlayEnabled)
            {
                try
                {
                    AdornerLayer.GetAdornerLayer(this).Add(new ZoomPanelAdorner(this));
                }
                catch
                {
                }
            }
        }
        #endregion

        #region SetViewbox & SetCenterPosition

        /// <summary>
        /// This method must be called from SetViewbox to update zoom state.
        /// SetViewbox method also checks is ZoomPanel is loaded and will not try to change the viewbox of the internal ViewboxEx control if zoom panel is not loaded.
        /// </summary>
        /// <param name="newViewbox">newViewbox</param>
        /// <param name="forceImmediateChange">forceImmediateChange</param>
        /// <param name="checkViewboxLimits">checkViewboxLimits</param>
        protected void SetViewbox(Rect newViewbox, bool forceImmediateChange, bool checkViewboxLimits)
        {
            SetViewbox(newViewbox, RotationAngle, forceImmediateChange, checkViewboxLimits);
        }

        /// <summary>
        /// This method must be called from SetViewbox to update zoom state.
        /// SetViewbox method also checks is ZoomPanel is loaded and will not try to change the viewbox of the internal ViewboxEx control if zoom panel is not loaded.
        /// </summary>
        /// <param name="newViewbox">newViewbox</param>
        /// <param name="newRotationAngle">newRotationAngle</param>
        /// <param name="forceImmediateChange">forceImmediateChange</param>
        /// <param name="checkViewboxLimits">checkViewboxLimits</param>
        protected void SetViewbox(Rect newViewbox, double newRotationAngle, bool forceImmediateChange, bool checkViewboxLimits)
        {
            // Before the template is applied there is no ViewboxEx to drive. Only the last
            // non-default viewbox is kept, and OnApplyTemplate or OnZoomPanelLoaded applies it
            // later. A request for DefaultViewbox before loading is dropped because DefaultViewbox
            // doubles as the marker for "nothing pending".
            if (!_isLoaded)
            {
                // Not loaded yet, remember the first Viewbox and set it later when the ZoomPanel is loaded                
                if (newViewbox != ViewboxEx.DefaultViewbox)
                    _initialViewbox = newViewbox;
                return;
            }

            // The limits are applied before the no-change check, so a request that is clamped back
            // to the current viewbox ends in no change and no event.
            if (checkViewboxLimits && IsViewboxLimited)
                CheckAndFixViewboxLimits(ref newViewbox);

            // No change? Exit!
            if ((_currentViewbox == newViewbox) && (RotationAngle == newRotationAngle))
                return;

            // The state being left is stored, not the new one. AddItem skips it while suspended,
            // for example during a mouse pan or a history move, and also skips it when it equals
            // the current item.
            if (IsHistoryEnabled)
                HistoryItems.AddItem(new ZoomPanelHistoryItem(_currentViewbox, RotationAngle));

            Rect oldViewbox;
            double oldRotationAngle;

            // This must be read before StopAnimation below, because stopping clears IsRunning. The
            // custom-content zoom-in branch depends on knowing that an animation was interrupted.
            bool wasAnimationRunning = _viewboxAnimation != null && _viewboxAnimation.IsRunning;

            // Any running animation is stopped first, so the old viewbox read next is the value
            // shown at this moment and not a later animation frame.
            StopAnimation();

            // Just fire the event with new Viewbox and Rotation angle values
            // and if event is not handled than animate or change the Viewbox and Rotation angle
            oldViewbox = _currentViewbox;
            oldRotationAngle = RotationAngle;

            var previewViewboxArgs = new ViewboxChangedRoutedEventArgs(oldViewbox, newViewbox, oldRotationAngle, newRotationAngle)
            { RoutedEvent = PreviewViewboxChangedEvent };

            // PreviewViewboxChanged tunnels before anything is applied. A handler can cancel the
            // change by setting Handled, or replace the target through NewViewboxValue and
            // NewRotationAngle, which are read back below.
            RaiseEvent(previewViewboxArgs);

            // A cancelled change has already stopped any running animation and may already have
            // added a history item. Only the new viewbox is not applied.
            if (previewViewboxArgs.Handled)
                return;

            // These values are re-read after the handlers run and are not checked against the
            // limits again.
            newViewbox = previewViewboxArgs.NewViewboxValue;
            newRotationAngle = previewViewboxArgs.NewRotationAngle;


            // Any one of these conditions makes the change immediate: a forced change, animation
            // switched off, no animator, a zero duration, or a mouse pan while IsPanningAnimated
            // is false. A mouse pan fires on every MouseMove, so animating it would restart the
            // animation many times a second.
            if (forceImmediateChange || !IsAnimated || ZoomPanelAnimator == null || (AnimationDuration.TimeSpan.TotalMilliseconds == 0) || (_mouseDown && !IsPanningAnimated))
            {
                // Set current viewbox without animation 

                UpdateCurrentViewboxWithoutSettingViewboxObject(newViewbox);
                    
                if (_isCustomContent)
                    UpdateCustomContent(newViewbox);
                else
                    viewbox.Viewbox = newViewbox;

                // The flag keeps RotationPropertyChangedCallback from storing a second history
                // item; the state being left was stored above.
                if (RotationAngle != newRotationAngle)
                {
                    _isOnlyRotationChange = true;
                    RotationAngle = newRotationAngle;
                    _isOnlyRotationChange = false;
                }
            }
            else
            {
                // Animate the zoom change
                Rect animationFrom, animationTo;

                // With custom content, the ViewboxEx does not show the real viewbox. It shows a
                // viewbox relative to the rendered content, where 0 0 1 1 means the whole rendered
                // area. The animation therefore runs in that relative space. The real viewboxes
                // are kept in the _lastZoompanelViewbox... fields so OnAnimationUpdated can
                // interpolate _currentViewbox as well.
                if (_isCustomContent)
                {
                    // If current viewbox is smaller than the new viewbox then we need to update custom content immediately to higher res.
                    if ((newViewbox.Width > oldViewbox.Width) || (newViewbox.Height > oldViewbox.Height))
                    {
                        UpdateCustomContent(newViewbox);

                        // We need to animate the viewbox that will be multiplied with the ViewboxEx size
                        animationFrom = new Rect((oldViewbox.X - newViewbox.X) / newViewbox.Width, 
                            (oldViewbox.Y - newViewbox.Y) / newViewbox.Height, 
                            oldViewbox.Width / newViewbox.Width, 
                            oldViewbox.Height / newViewbox.Height);

                        animationTo = ViewboxEx.DefaultViewbox;
                    }
                    else
                    {
                        // When zooming in (the new viewbox is smaller then the old one) we keep the old content
                        // until the zoom viewbox animation is complete and update the custom content when the animation is completed
                        if (wasAnimationRunning)
                        {
                            // An interrupted animation may have left the ViewboxEx part-way
                            // through a relative viewbox. Re-rendering at _currentViewbox makes 0
                            // 0 1 1 match oldViewbox again before the new relative animation
                            // starts.
                            UpdateCustomContent(_currentViewbox);

                            // We need to animate the viewbox that will be multiplied with the ViewboxEx size
                            animationFrom = ViewboxEx.DefaultViewbox;

                            animationTo = new Rect((newViewbox.X - oldViewbox.X) / oldViewbox.Width,
                                (newViewbox.Y - oldViewbox.Y) / oldViewbox.Height,
                                newViewbox.Width / oldViewbox.Width,
                                newViewbox.Height / oldViewbox.Height);
                        }
                        else
                        {
                            animationFrom = ViewboxEx.DefaultViewbox;
                            animationTo = new Rect((newViewbox.X - oldViewbox.X) / oldViewbox.Width,
                                (newViewbox.Y - oldViewbox.Y) / oldViewbox.Height,
                                newViewbox.Width / oldViewbox.Width,
                                newViewbox.Height / oldViewbox.Height);
                        }
                    }

                    // Remember last to values needed in OnAnimationUpdated
                    _lastZoompanelViewboxBeforeSwitchingZoompanelAndCustomContent = oldViewbox;
                    _lastZoompanelViewboxAfterSwitchingZoompanelAndCustomContent = newViewbox;
                }
                else
                {
                    // Normal animation - between two zoom panel contents
                    animationFrom = _currentViewbox;
                    animationTo = newViewbox;
                }

                if (RotationAngle != newRotationAngle)
                    StartAnimation(animationFrom, animationTo, RotationAngle, newRotationAngle);
                else
                    StartAnimation(animationFrom, animationTo);
            }

            // Scroll info and ViewboxChanged use the target viewbox even when animating, so for
            // animations the event arrives at the start and not at the end.
            InvalidateScrollInfo(newViewbox);
            OnViewboxChanged(oldViewbox, newViewbox, oldRotationAngle, newRotationAngle);
        }

        /// <summary>
        /// Sets the Viewbox to the specified rectangle (if the ZoomMode is set to ZoomIn or ZoomOut an animation is used).
        /// Use SetViewboxNow if you need the zoom to be without animation.
        /// </summary>
        /// <param name="newViewbox">newViewbox</param>
        public void SetViewbox(Rect newViewbox)
        {
            SetViewbox(newViewbox, false, true);
        }

        /// <summary>
        /// SetViewboxNow
        /// </summary>
        /// <param name="newViewbox">newViewbox</param>
        public void SetViewboxNow(Rect newViewbox)
        {
            SetViewbox(newViewbox, true, true);
        }


        /// <summary>
        /// Updates current viewbox and the ZoomFactor value. It does not update the viewbox object - this needs to be updated by the caller
        /// </summary>
        /// <param name="viewboxToStore">viewboxToStore</param>
        private void UpdateCurrentViewboxWithoutSettingViewboxObject(Rect viewboxToStore)
        {
            // Every viewbox change goes through here, so ZoomFactor and the cached CenterPosition
            // always follow _currentViewbox, also per animation frame.
            _currentViewbox = viewboxToStore;

            var newZoomFactor = GetZoomFactor(viewboxToStore);

            // A NaN factor never equals the stored value, so this branch runs, and the validation
            // callback then rejects NaN with an exception.
            if (newZoomFactor != ZoomFactor)
            {
                _isZoomFactorPropertySyncInProgress = true;
                ZoomFactor = newZoomFactor;
                _isZoomFactorPropertySyncInProgress = false;
            }

            // The centre is recomputed on demand, because converting to Absolute units needs a
            // measure of the content.
            _centerPosition = null; // Invalidate _centerPosition - next time it is requested it will be calculated in the get function
        }

        /// <summary>
        /// SetCenterPosition
        /// </summary>
        /// <param name="centerPosition">centerPosition</param>
        public void SetCenterPosition(Point centerPosition)
        {
            SetZoom(centerPosition);
        }

        #endregion

        #region SetZoom overloads

        /// <summary>
        /// Sets the Viewbox to the specified rectangle (if the ZoomMode is set to ZoomIn or ZoomOut an animation is used)
        /// </summary>
        /// <param name="viewbox">viewbox</param>
        public void SetZoom(Rect viewbox)
        {
            SetViewbox(viewbox);
        }

        /// <summary>
        /// Sets the Viewbox to the specified rectangle (if the ZoomMode is set to ZoomIn or ZoomOut an animation is used)
        /// </summary>
        /// <param name="viewbox">viewbox</param>
        /// <param name="rotationAngle">rotationAngle</param>
        public void SetZoom(Rect viewbox, double rotationAngle)
        {
            SetViewbox(viewbox, rotationAngle, false, true);
        }

        /// <summary>
        /// Changes the zoom factor by keeping the center position of the zoompanel
        /// </summary>
        /// <param name="zoomFactor">zoomFactor</param>
        public void SetZoom(double zoomFactor)
        {
            SetZoom(CenterPosition, CenterPositionUnits, zoomFactor, RotationAngle, false, true);
        }

        /// <summary>
        /// Changes the position of the center of the Viewbox by using a existing zoom factor.
        /// This method uses the ZoomPanel CenterPositionUnitsType units to set the passed centerPosition.
        /// </summary>
        /// <param name="centerPosition">centerPosition</param>
        public void SetZoom(Point centerPosition)
        {
            SetZoom(centerPosition, CenterPositionUnits, ZoomFactor, RotationAngle, false, true);
        }

        /// <summary>
        /// Changes the position of the center of the Viewbox and the zoomFactor
        /// This method uses the ZoomPanel CenterPositionUnitsType units to the passed centerPosition.
        /// 
        /// Note that zoom center position and the zoomFactor
        /// can be quite unpredictable if the ZoomPanel does not preserve aspect ratio.
        /// </summary>
        /// <param name="centerPosition">centerPosition</param>
        /// <param name="zoomFactor">zoomFactor</param>
        public void SetZoom(Point centerPosition, double zoomFactor)
        {
            SetZoom(centerPosition, CenterPositionUnits, zoomFactor, RotationAngle, false, true);
        }

        /// <summary>
        /// SetZoom
        /// </summary>
        /// <param name="centerPosition">centerPosition</param>
        /// <param name="units">units</param>
        /// <param name="zoomFactor">zoomFactor</param>
        public void SetZoom(Point centerPosition, CenterPositionUnitsType units, double zoomFactor)
        {
            SetZoom(centerPosition, units, zoomFactor, RotationAngle, false, true);
        }

        /// <summary>
        /// SetZoom
        /// </summary>
        /// <param name="centerPosition">centerPosition</param>
        /// <param name="units">units</param>
        /// <param name="zoomFactor">zoomFactor</param>
        /// <param name="rotationAngle">rotationAngle</param>
        public void SetZoom(Point centerPosition, CenterPositionUnitsType units, double zoomFactor, double rotationAngle)
        {
            SetZoom(centerPosition, units, zoomFactor, rotationAngle, false, true);
        }
        #endregion

        #region SetZoomNow overloads

        /// <summary>
        /// Immediately sets the Viewbox to the specified rectangle (without any animation)
        /// </summary>
        /// <param name="viewbox">viewbox</param>
        public void SetZoomNow(Rect viewbox)
        {
            SetViewbox(viewbox, true, true);
        }

        /// <summary>
        /// Immediately sets the Viewbox to the specified rectangle (without any animation)
        /// </summary>
        /// <param name="viewbox">viewbox</param>
        /// <param name="rotationAngle">rotationAngle</param>
        public void SetZoomNow(Rect viewbox, double rotationAngle)
        {
            SetViewbox(viewbox, rotationAngle, true, true);
        }

        /// <summary>
        /// Sets the zoom factor without any animation
        /// </summary>
        /// <param name="zoomFactor">zoomFactor</param>
        public void SetZoomNow(double zoomFactor)
        {
            SetZoom(CenterPosition, CenterPositionUnits, zoomFactor, RotationAngle, true, true);
        }

        /// <summary>
        /// Changes the position of the center of the Viewbox by using a existing zoom factor and without any animation.
        /// This method uses the ZoomPanel CenterPositionUnitsType units to set the passed centerPosition.
        /// </summary>
        /// <param name="centerPosition">centerPosition</param>
        public void SetZoomNow(Point centerPosition)
        {
            SetZoom(centerPosition, CenterPositionUnits, ZoomFactor, RotationAngle, true, true);
        }

        /// <summary>
        /// Changes the position of the center of the Viewbox and the zoomFactor without any animation.
        /// This method uses the ZoomPanel CenterPositionUnitsType units to the passed centerPosition.
        /// 
        /// Note that zoom center position and the zoomFactor
        /// can be quite unpredictable if the ZoomPanel does not preserve aspect ratio.
        /// </summary>
        /// <param name="centerPosition">centerPosition</param>
        /// <param name="zoomFactor">zoomFactor</param>
        public void SetZoomNow(Point centerPosition, double zoomFactor)
        {
            SetZoom(centerPosition, CenterPositionUnits, zoomFactor, RotationAngle, true, true);
        }

        /// <summary>
        /// SetZoomNow
        /// </summary>
        /// <param name="centerPosition">centerPosition</param>
        /// <param name="units">units</param>
        /// <param name="zoomFactor">zoomFactor</param>
        public void SetZoomNow(Point centerPosition, CenterPositionUnitsType units, double zoomFactor)
        {
            SetZoom(centerPosition, units, zoomFactor, RotationAngle, true, true);
        }

        /// <summary>
        /// SetZoom
        /// </summary>
        /// <param name="centerPosition">centerPosition</param>
        /// <param name="units">units</param>
        /// <param name="zoomFactor">zoomFactor</param>
        /// <param name="rotationAngle">rotationAngle</param>
        public void SetZoomNow(Point centerPosition, CenterPositionUnitsType units, double zoomFactor, double rotationAngle)
        {
            SetZoom(centerPosition, units, zoomFactor, rotationAngle, true, true);
        }
        #endregion

        #region SetZoom

        /// <summary>
        /// Changes the zoom panel zoom changes its center and the last parameters define if the change
        /// is forced (meaning also animation is stopped) and if the viewbox limits are checked.
        /// </summary>
        /// <param name="centerPosition">centerPosition</param>
        /// <param name="units">units</param>
        /// <param name="zoomFactor">zoomFactor</param>
        /// <param name="rotationAngle">rotationAngle</param>
        /// <param name="forceImmediateChange">forceImmediateChange</param>
        /// <param name="checkViewboxLimits">checkViewboxLimits</param>
        public void SetZoom(Point centerPosition, CenterPositionUnitsType units, double zoomFactor, double rotationAngle, bool forceImmediateChange, bool checkViewboxLimits)
        {
            var newViewbox = GetViewboxFromCenterAndZoomFactor(centerPosition, units, zoomFactor);

            if (RectGeometry.IsValidRect(newViewbox))
                SetViewbox(newViewbox, rotationAngle, forceImmediateChange, checkViewboxLimits);
        }
        #endregion

        #region GetZoomFactor

        /// <summary>
        /// Returns the zoom factor for the specified viewbox.
        /// </summary>
        /// <param name="viewbox">viewbox</param>
        /// <returns>double</returns>
        public virtual double GetZoomFactor(Rect viewbox)
        {
            // If width or height is not a real number or either width or height is zero then we do not calculate Zoom factor
            if (!RectGeometry.IsFiniteNumber(viewbox.Width) || viewbox.Width == 0 || !RectGeometry.IsFiniteNumber(viewbox.Height) || viewbox.Height == 0)
                return double.NaN;

            // Artificially chosen formula so with initial viewbox size the return value is 1
            return 2/(viewbox.Width + viewbox.Height);
        }
        #endregion

        #region GetZoomFactorFromViewboxSize
        /// <summary>
        /// This methods calculates the inverse of GetZoomFactor method.
        /// It should be overridden when the GetZoomFactor method is overridden.
        /// </summary>
        /// <param name="zoomFactor">zoomFactor</param>
        /// <returns>double</returns>
        protected virtual double GetViewboxSizeFromZoomFactor(double zoomFactor)
        {
            if (!RectGeometry.IsFiniteNumber(zoomFactor) || zoomFactor == 0)
                return double.NaN;

            // This inverts GetZoomFactor only for square viewboxes. Example: factor 2 gives side
            // 0.5, and 2 / (0.5 + 0.5) = 2. Overrides of one method must keep the pair consistent.
            return 1 / zoomFactor;
        }
        #endregion

        #region GetCenterPosition

        /// <summary>
        /// Returns a new Point that represents a center point of the passed viewbox
        /// </summary>
        /// <param name="viewbox">viewbox</param>
        /// <param name="units">units</param>
        /// <returns>Point</returns>
        public Point GetCenterPosition(Rect viewbox, CenterPositionUnitsType units)
        {
            var centerPosition = new Point(viewbox.X + (viewbox.Width / 2), viewbox.Y + (viewbox.Height / 2));
            // Absolute units are content pixels. Example: centre 0.5 on a content 800 px wide
            // gives 400. An unmeasured content gives 0 0.
            if (units == CenterPositionUnitsType.Absolute)
            {
                UpdateDesiredSizeIfNeeded();

                if (RectGeometry.IsValidSize(_desiredSize))
                    centerPosition = new Point(centerPosition.X * _desiredSize.Width, centerPosition.Y * _desiredSize.Height);
                else
                    centerPosition = new Point(0, 0);
            }

            return centerPosition;
        }
        #endregion

        #region GetViewboxFromCenterAndZoomFactor

        /// <summary>
        /// Returns a new Rect that represents a new viewbox defined by the center of the zoom
        /// and zoomFactor
        /// </summary>
        /// <param name="centerPosition">centerPosition</param>
        /// <param name="units">units</param>
        /// <param name="zoomFactor">zoomFactor</param>
        /// <returns>Rect</returns>
        public Rect GetViewboxFromCenterAndZoomFactor(Point centerPosition, CenterPositionUnitsType units, double zoomFactor)
        {
            Rect newViewbox;
            Point centerPositionCopy;

            if (units == CenterPositionUnitsType.Relative)
                centerPositionCopy = centerPosition;
            else
            {
                UpdateDesiredSizeIfNeeded();

                if (RectGeometry.IsValidSize(_desiredSize))
                    centerPositionCopy = new Point(centerPosition.X / _desiredSize.Width, centerPosition.Y / _desiredSize.Height);
                else
                    centerPositionCopy = new Point(double.NaN, double.NaN);
            }

            // An unmeasured content in Absolute units makes the centre NaN, and callers receive
            // Rect.Empty, which they check with IsValidRect.
            if (RectGeometry.IsFiniteNumber(centerPositionCopy.X) && RectGeometry.IsFiniteNumber(centerPositionCopy.Y))
            {
                var viewboxSize = GetViewboxSizeFromZoomFactor(zoomFactor);

                // The built viewbox is always square.
                newViewbox = new Rect(centerPositionCopy.X - (viewboxSize / 2), centerPositionCopy.Y - (viewboxSize / 2), viewboxSize, viewboxSize);
            }
            else
                newViewbox = Rect.Empty;

            return newViewbox;
        }
        #endregion

        #region GetActualViewbox
        /// <summary>
        /// Returns the actual Viewbox that is set to content that is bigger than the ZoomPanel size.
        /// The real viewbox of the ZoomPanel always matches the ZoomPanel size and so it displays also
        /// places that are actually not inside the Viewbox.
        /// This method return the rectangle that is actually used (that is inside the _currentViewbox Rect.
        /// </summary>
        /// <returns>Rect</returns>
        public Rect GetActualViewbox(Rect viewbox)
        {
            var contentSize = GetContentSize();
            if (contentSize.IsEmpty || ActualWidth == 0 || double.IsNaN(ActualWidth))
                return Rect.Empty;

            return GetActualViewbox(viewbox, new Size(ActualWidth, ActualHeight), contentSize);
        }

        /// <summary>
        /// This method gets the actual Viewbox that is set to content that is bigger than the ZoomPanel size.
        /// The real viewbox of the ZoomPanel always matches the ZoomPanel size and so it displays also
        /// places that are actually not inside the Viewbox.
        /// This method return the rectangle that is actually used (that is inside the _currentViewbox Rect.
        /// </summary>
        public static Rect GetActualViewbox(Rect viewbox, Size zoomPanelSize, Size contentSize)
        {
            var desiredSize = contentSize;
            
            // Example: a 200 x 100 panel (ratio 2) with square content (ratio 1) gives a
            // difference of 2. A viewbox 1 wide then gains 1, half on each side, so X moves by
            // -0.5 and the width becomes 2.
            var panelAspectRatio = zoomPanelSize.Width / zoomPanelSize.Height;
            var contentAspectRatio = desiredSize.Width / desiredSize.Height;

            Rect newViewbox;
            var aspectRatioDifference = panelAspectRatio / contentAspectRatio;
            if (aspectRatioDifference > 1)
            {
                var xDiff = viewbox.Width * aspectRatioDifference - viewbox.Width; // the difference that is added on left and right to both Viewbox sides
                var newX = -0.5 * xDiff + viewbox.X;

                newViewbox = new Rect(newX, viewbox.Y, viewbox.Width + xDiff, viewbox.Height);
            }
            else
            {
                // When the panel is relatively taller, the extra space goes above and below
                // instead. Dividing by the ratio again gives a factor above 1.
                var yDiff = viewbox.Height / aspectRatioDifference - viewbox.Height;  // the difference that is added on top and bottom to both Viewbox sides
                var newY = -0.5 * yDiff + viewbox.Y;

                newViewbox = new Rect(viewbox.X, newY, viewbox.Width, viewbox.Height + yDiff);
            }

            return newViewbox;
        }
        
        #endregion

        #region Other public methods 

            #region Refresh
            /// <summary>
        /// Refreshes the viewbox and scrolling information
        /// </summary>
        public void Refresh()
        {
            if (viewbox != null)
            {
                viewbox.UpdateLayout();

                InvalidateScrollInfo(_currentViewbox);
            }
        }
            #endregion

            #region Reset
            /// <summary>
            /// Resets the Viewbox to the default Rect(0 0 1 1)
            /// </summary>
            public void Reset()
            {
                // Reset also returns the rotation to 0, animated together with the viewbox.
                SetViewbox(ViewboxEx.DefaultViewbox, 0, false, true);
            }

            /// <summary>
            /// Immediately Resets the Viewbox to the default Rect(0 0 1 1)
            /// </summary>
            public void ResetNow()
            {
                // The viewbox is set first and the rotation afterwards, so this produces two
                // changes and can add two history items.
                SetViewboxNow(ViewboxEx.DefaultViewbox);
                RotationAngle = 0;
            }
            #endregion

            #region ResetToLimits

            /// <summary>
            /// Resets the Viewbox to the default ViewboxLimits if IsViewboxLimited is true, otherwise it resets to the default Rect(0 0 1 1)
            /// </summary>
            public void ResetToLimits()
            {
                if (IsViewboxLimited)
                    SetViewbox(ViewboxLimits, 0, false, true);
                else
                    Reset();
            }

            /// <summary>
            /// Immediately Resets the Viewbox to the default ViewboxLimits if IsViewboxLimited is true, otherwise it resets to the default Rect(0 0 1 1)
            /// </summary>
            public void ResetToLimitsNow()
            {
                if (IsViewboxLimited)
                {
                    SetViewboxNow(ViewboxLimits);
                    RotationAngle = 0;
                }
                else
                {
                    ResetNow();
                }
            }

            #endregion

            #region FitToWidth
            /// <summary>
            /// Resets the Viewbox to the default zoom factor and fits the zoom taking into account the Stretch property value.
            /// If Viewbox is smaller or larger than default Rect(0 0 1 1), the new Viewbox is set to match the panel width when
            /// the panel width is bigger than panel height - otherwise it is set to match the panel height.
            /// </summary>
            public void FitToWidth()
            {
                FitToRect(ViewboxEx.DefaultViewbox, true);
            }

        /// <summary>
        /// Resets the Viewbox to the default ViewboxLimits if IsViewboxLimited is true, otherwise it resets to the default Rect(0 0 1 1)
        /// and fits the Viewbox taking into account the Stretch property value.
        /// If the new Viewbox is smaller or larger than default Rect(0 0 1 1), the new Viewbox is set to match the panel width
        /// when the panel width is bigger than panel height - otherwise it is set to match the panel height.
        /// </summary>
        public void FitToLimitsWidth()
            {
                if (IsViewboxLimited)
                    FitToRect(ViewboxLimits, true);
                else
                    FitToRect(ViewboxEx.DefaultViewbox, true);
            }
            #endregion

            #region FitToHeight
            /// <summary>
            /// Resets the Viewbox to the default zoom factor and fits the zoom by matching the Viewbox height to the panel height.
            /// </summary>
            public void FitToHeight()
            {
                FitToRect(ViewboxEx.DefaultViewbox, false);
            }

            /// <summary>
            /// Resets the Viewbox to the default ViewboxLimits if IsViewboxLimited is true, otherwise it resets to the default Rect(0 0 1 1)
            /// and fits the Viewbox by matching the Viewbox height to the panel height.
            /// </summary>
            public void FitToLimitsHeight()
            {
                if (IsViewboxLimited)
                    FitToRect(ViewboxLimits, false);
                else
                    FitToRect(ViewboxEx.DefaultViewbox, false);
            }
            #endregion

            #region ZoomToFactor

            /// <summary>
            /// Zooms the center of the rectangle (that fills the ZoomPanel). The zoomFactor can be less than 1 to zoom out.
            /// </summary>
            /// <param name="zoomFactor">zoomFactor</param>
            public void ZoomToFactor(double zoomFactor)
            {
                if (viewbox == null)
                    return;

                // Zero or negative factors would give infinite or negative viewbox sizes.
                if (zoomFactor <= 0)
                    throw new ArgumentException("zoomFactor");

                // The zoom is absolute: zoomFactor 2 always yields a box 0.5 wide around the
                // current centre, whatever the current zoom. ZoomForFactor is the relative
                // version.
                var centerPoint = new Point(_currentViewbox.X + (_currentViewbox.Width/2), _currentViewbox.Y + (_currentViewbox.Height/2));

                // Calculate new viewbox
                var width = 1 / zoomFactor;
                var height = 1 / zoomFactor;

                var newViewbox = new Rect(centerPoint.X - width / 2,
                                          centerPoint.Y - height / 2,
                                          width,
                                          height);

                SetViewbox(newViewbox);
            }

            /// <summary>
            /// Zooms the zoomPanel for a given zoomFactor.
            /// The zoomFactor can be less than 1 to zoom out.
            /// Use ZoomToFactor method to zoom into the center of the ZoomPanel.
            /// </summary>
            /// <param name="zoomFactor">zoomFactor</param>
            public void ZoomForFactor(double zoomFactor)
            {
                if (viewbox == null)
                    return;

                // Passing a zero target means no move, so only the size change applies. The
                // viewbox then shrinks or grows around its own centre.
                var fromPoint = new Point(_currentViewbox.X, _currentViewbox.Y); // use the left-top corner of the current Viewbox

                ZoomAndTranslateToCenterRelativeInternal(zoomFactor, fromPoint, new Point(0, 0));
            }

        #endregion

            #region ZoomForRectangle
            /// <summary>
            /// Zooms the ZoomPanel for the specified gui coordinates
            /// </summary>
            /// <param name="startPoint">startPoint</param>
            /// <param name="endPoint">endPoint</param>
            public void ZoomForRectangle(Point startPoint, Point endPoint)
            {
                var newZoomRectangle = RectGeometry.RectFromPoints(startPoint, endPoint);
                ZoomForRectangle(newZoomRectangle);
            }

            /// <summary>
            /// Zooms the ZoomPanel for the specified UI relative coordinates
            /// </summary>
            /// <param name="newZoomRectangle">newZoomRectangle</param>
            public void ZoomForRectangle(Rect newZoomRectangle)
            {
                UpdateZoomPanelSize();

                // A zero-size rectangle, such as a plain click in Rectangle mode, or a panel with
                // no size would give an infinite zoom factor, so nothing happens.
                if (newZoomRectangle.Width == 0 || newZoomRectangle.Height == 0 || _zoomPanelSize.Width == 0 || _zoomPanelSize.Height == 0)
                    return;

            Point centerPoint;
            double zoomFactor;
            
            double xZoom = _zoomPanelSize.Width / newZoomRectangle.Width;
            double yZoom = _zoomPanelSize.Height / newZoomRectangle.Height;

            // The smaller of the two factors makes the whole dragged rectangle fit. Example: panel
            // 400 x 300 and rectangle 100 x 100 give 4 and 3, so 3 is used.
            zoomFactor = xZoom < yZoom ? xZoom : yZoom;
            centerPoint = new Point(newZoomRectangle.X + (newZoomRectangle.Width / 2), newZoomRectangle.Y + (newZoomRectangle.Height / 2));

            ZoomAndTranslateToCenter(zoomFactor, centerPoint);
            }

            /// <summary>
            /// Zooms the ZoomPanel for the specified relative coordinates (0.5, 0.5, 2, 2 corresponds to screen coordinates (ZoomPanel.ActualWidth/2, ZoomPanel.ActualHeight/2, ZoomPanel.ActualWidth * 2, ZoomPanel.ActualHeight *2)
            /// </summary>
            /// <param name="newZoomRectangle">newZoomRectangle</param>
            public void ZoomForRectangleRelative(Rect newZoomRectangle)
            {
                UpdateZoomPanelSize();

                // Relative units are scaled by the panel size. Example: 0.5 0.5 2 2 on a 400 x 300
                // panel becomes 200 150 800 600 pixels.
                ZoomForRectangle(new Rect(newZoomRectangle.X * _zoomPanelSize.Width, 
                                          newZoomRectangle.Y * _zoomPanelSize.Height,
                                          newZoomRectangle.Width * _zoomPanelSize.Width, 
                                          newZoomRectangle.Height * _zoomPanelSize.Height));
            }

        #endregion

            #region UnregisterCustomContentProvider

            /// <summary>
            /// Changes the ZoomPanel back to scaling the Content of zoom panel.
            /// </summary>
            public void UnregisterCustomContentProvider()
        {
            _updateCustomContentDelegate = null;
            _isCustomContent = false;

            // Switching back to normal content clears the stored visible area, so it is rebuilt if
            // custom content is registered again.
            UpdateVisibleAreaSize();            
            InvalidateVisual();
        }

            #endregion

            #region RegisterCustomContentProvider
            /// <summary>
            /// Changes the ZoomPanel to use custom content provider instead of scaling the Content of zoom panel.
            /// </summary>
            /// <param name="customContentProvider">customContentProvider</param>
            /// <param name="customContentSize">customContentSize</param>
            public void RegisterCustomContentProvider(CustomContentProviderDelegate customContentProvider, Size customContentSize)
            {
                _updateCustomContentDelegate = customContentProvider;
                // The registered size becomes _desiredSize and stays fixed, because
                // UpdateDesiredSizeIfNeeded leaves it alone for custom content.
                _desiredSize = customContentSize;

                _isCustomContent = true;

                UpdateZoomPanelSize();
                UpdateVisibleAreaSize();

                // When already loaded, the ViewboxEx is reset to the identity viewbox. In custom
                // mode it always shows the rendered content relative to 0 0 1 1.
                if (_isLoaded)
                {
                    viewbox.Viewbox = ViewboxEx.DefaultViewbox;
                    InvalidateVisual();
                }
            }
            #endregion

            #region Calculate VisibleSize
            /// <summary>
            /// This method can be used only after the RegisgerCustomContentProvider method was called.
            /// The method calculates the visible area.
            /// </summary>
            /// <param name="relativeVisibleArea">relativeVisibleArea</param>
            /// <param name="absoluteVisibleArea">absoluteVisibleArea</param>
            /// <returns>bool</returns>
            public bool CalculateVisibleArea(out Rect relativeVisibleArea, out Rect absoluteVisibleArea)
            {
                relativeVisibleArea = new Rect();
                absoluteVisibleArea = new Rect();

                UpdateDesiredSizeIfNeeded();

                // Without a content size there is no aspect ratio, so the area cannot be computed.
                if (!RectGeometry.IsValidSize(_desiredSize))
                    return false;


                if (!RectGeometry.IsValidSize(_zoomPanelSize))
                {
                    // If _zoomPanelSize is not real or area (width * height) then update again
                    UpdateZoomPanelSize();

                    if (!RectGeometry.IsValidSize(_zoomPanelSize))
                        return false;
                }

                var desiredSizeAspectRatio = _desiredSize.Width / _desiredSize.Height;
                var zoomPanelAspectRatio = _zoomPanelSize.Width / _zoomPanelSize.Height;


                double relativeWidth, relativeHeight;

                // Content relatively wider than the panel overflows vertically in panel-relative
                // units. Example: content ratio 2 and panel ratio 1 give height 2, so the area is
                // 0 -0.5 1 2.
                if (desiredSizeAspectRatio > zoomPanelAspectRatio)
                {
                    relativeWidth = 1;
                    relativeHeight = desiredSizeAspectRatio / zoomPanelAspectRatio;
                }
                else
                {
                    relativeHeight = 1;
                    relativeWidth = zoomPanelAspectRatio / desiredSizeAspectRatio;
                }

                relativeVisibleArea = new Rect((1 - relativeWidth) / 2,
                                               (1 - relativeHeight) / 2,
                                               relativeWidth,
                                               relativeHeight);

                // The same area converted to content pixels by scaling with the content size.
                absoluteVisibleArea = new Rect(relativeVisibleArea.X * _desiredSize.Width, 
                                               relativeVisibleArea.Y * _desiredSize.Height, 
                                               relativeVisibleArea.Width * _desiredSize.Width,
                                               relativeVisibleArea.Height * _desiredSize.Height);

                return true;
            }
            #endregion
        #region Translate
        /// <summary>
        /// Move the Viewbox by the given number of pixels, 
        /// </summary>
        /// <param name="dx">dx</param>
        /// <param name="dy">dy</param>
        public void Translate(double dx, double dy)
        {
            // Pixels are converted with the content's on-screen size. Moving content right means
            // moving the viewbox left, hence the minus. Example: 100 px with content bounds 400 px
            // wide moves X by -0.25.
            var newViewbox = new Rect(_currentViewbox.X - dx / ActualContentBounds.Width,
                                      _currentViewbox.Y - dy / ActualContentBounds.Height,
                                     _currentViewbox.Width,
                                     _currentViewbox.Height);

            SetViewbox(newViewbox);
        }

        /// <summary>
        /// Move the Viewbox by the given number of pixels and stops animation
        /// </summary>
        /// <param name="dx">dx</param>
        /// <param name="dy">dy</param>
        public void TranslateNow(double dx, double dy)
        {
            var newViewbox = new Rect(_currentViewbox.X - dx / ActualContentBounds.Width,
                                      _currentViewbox.Y - dy / ActualContentBounds.Height,
                                     _currentViewbox.Width,
                                     _currentViewbox.Height);

            SetViewboxNow(newViewbox);
        }


        /// <summary>
        /// Move the Viewbox by a given relative value (from 0 to 1)
        /// relative to the current Viewbox.
        /// </summary>
        /// <param name="dx">dx</param>
        /// <param name="dy">dy</param>
        public void TranslateRelative(double dx, double dy)
        {
            // The offset is in viewbox sizes. Example: dx 0.1 on a viewbox 0.5 wide moves X by
            // -0.05.
            var newViewbox = new Rect(_currentViewbox.X - _currentViewbox.Width * dx,
                                      _currentViewbox.Y - _currentViewbox.Height * dy,
                                     _currentViewbox.Width,
                                     _currentViewbox.Height);

            SetViewbox(newViewbox);
        }

        /// <summary>
        /// Move the Viewbox so the specified position is the new center.
        /// </summary>
        /// <param name="mouseNewCenterPoint">mouseNewCenterPoint</param>
        public void TranslateToCenter(Point mouseNewCenterPoint)
        {
            ZoomAndTranslateToCenter(1, mouseNewCenterPoint);
        }

        /// <summary>
        /// Move the Viewbox so the specified relative position is the new center.
        /// </summary>
        /// <param name="newRelativeCenterPoint">newRelativeCenterPoint</param>
        public void TranslateToCenterRelative(Point newRelativeCenterPoint)
        {
            UpdateZoomPanelSize();

            ZoomAndTranslateToCenter(1, new Point(newRelativeCenterPoint.X * _zoomPanelSize.Width, 
                                                  newRelativeCenterPoint.Y * _zoomPanelSize.Height));
        }

        #endregion

        #region ZoomAndTranslateToCenterRelative

        /// <summary>
        /// Zooms and moves the Viewbox so the specified relative position is the new center.
        /// </summary>
        /// <param name="zoomFactor">zoomFactor</param>
        /// <param name="newRelativeCenterPoint">newRelativeCenterPoint</param>
        public void ZoomAndTranslateToCenterRelative(double zoomFactor, Point newRelativeCenterPoint)
        {
            UpdateZoomPanelSize();

            var fromPoint = new Point(_currentViewbox.X, _currentViewbox.Y); // use the left-top corner of the current Viewbox
            // A centre at 0.5 0.5 gives a zero offset, which means no move. Example: X 0.75 on a
            // 400 px panel gives -100 px, and the viewbox moves right.
            var toPoint = new Point(_zoomPanelSize.Width * (0.5 - newRelativeCenterPoint.X), _zoomPanelSize.Height * (0.5 - newRelativeCenterPoint.Y));

            ZoomAndTranslateToCenterRelativeInternal(zoomFactor, fromPoint, toPoint);
        }

        #endregion

        #region ZoomAndTranslateToCenter

        /// <summary>
        /// ZoomAndTranslateToCenter
        /// </summary>
        /// <param name="zoomFactor">zoomFactor</param>
        /// <param name="mouseNewCenterPoint">mouseNewCenterPoint</param>
        public void ZoomAndTranslateToCenter(double zoomFactor, Point mouseNewCenterPoint)
        {
            UpdateZoomPanelSize();

            var fromPoint = new Point(_currentViewbox.X, _currentViewbox.Y); // use the left-top corner of the current Viewbox
            // This is the pixel distance from the clicked point to the panel centre, so the
            // clicked point becomes the centre.
            var toPoint = new Point(_zoomPanelSize.Width / 2 - mouseNewCenterPoint.X, _zoomPanelSize.Height / 2 - mouseNewCenterPoint.Y);

            ZoomAndTranslateToCenterRelativeInternal(zoomFactor, fromPoint, toPoint);
        }
        #endregion

        #region ZoomAtMousePosition

        /// <summary>
        /// ZoomAtRelativePosition
        /// </summary>
        /// <param name="zoomFactor">zoomFactor</param>
        /// <param name="relativeMousePosition">relativeMousePosition</param>
        public void ZoomAtRelativeMousePosition(double zoomFactor, Point relativeMousePosition)
        {
            UpdateZoomPanelSize();

            // ZoomAtMousePosition takes a position from the panel's top-left corner.
            var absolutePosition = new Point(_zoomPanelSize.Width * relativeMousePosition.X, _zoomPanelSize.Height * relativeMousePosition.Y);
            ZoomAtMousePosition(zoomFactor, absolutePosition);
        }


        /// <summary>
        /// Zooms increate the zoom rate by the given zoom factor and moves the Viewbox so the zoom is centered at the specified position.
        /// </summary>
        /// <param name="zoomFactor">zoomFactor</param>
        /// <param name="mousePosition">mousePosition</param>
        /// <remarks>This allows zooming around the mouse position</remarks>
        public void ZoomAtMousePosition(double zoomFactor, Point mousePosition)
        {
            // Without a UIElement as Content and without custom content there is nothing to
            // measure, so the zoom is ignored.
            if (!(Content is UIElement) && !_isCustomContent)
                return;
     
            UpdateZoomPanelSize();

            // calculating percentage from current mouse position
            var mousePercent = new Point(mousePosition.X / _zoomPanelSize.Width, 
                                         mousePosition.Y / _zoomPanelSize.Height);
            Rect newZoomViewBox, oldZoomViewBox;


            // set old and new zoom view boxes to be used in calculations

            // Check for animation - IsAnimated may have changed while animation was running
            if (_viewboxAnimation != null && _viewboxAnimation.IsRunning)
            {
                // animation is running, we need to use the target value of the animation
                if (_isCustomContent)
                {
                    oldZoomViewBox = _lastZoompanelViewboxAfterSwitchingZoompanelAndCustomContent;
                }
                else
                {
                    oldZoomViewBox = _viewboxAnimationToVal;
                }
            }
            else
            {
                oldZoomViewBox = Viewbox; // the current Viewbox
            }
                
            // newWidth is the amount removed from the width, not the resulting width. Example:
            // width 1 with zoomFactor 2 removes 0.5, so the new box is 0.5 wide and is moved right
            // by 0.25 to stay centred. A zoomFactor below 1 gives a negative amount and enlarges
            // the box.
            var newWidth = oldZoomViewBox.Width - (oldZoomViewBox.Width / zoomFactor);
            var newHeight = oldZoomViewBox.Height - (oldZoomViewBox.Height / zoomFactor);
            newZoomViewBox = new Rect(oldZoomViewBox.X + (newWidth / 2), 
                                      oldZoomViewBox.Y + (newHeight / 2), 
                                      oldZoomViewBox.Width - newWidth, 
                                      oldZoomViewBox.Height - newHeight);

            // To convert the percent from viewbox to diplayed viewbox we use the actual viewbox of the ViewboxEx
            var oldContentBounds = viewbox.ComputeActualViewbox(oldZoomViewBox);
            var newContentBounds = viewbox.ComputeActualViewbox(newZoomViewBox);

            // converting percent to doubles
            var oldTopLeft = new Point(oldContentBounds.X + mousePercent.X * oldContentBounds.Width, oldContentBounds.Y + mousePercent.Y * oldContentBounds.Height);
            var newTopLeft = new Point(newContentBounds.X + mousePercent.X * newContentBounds.Width, newContentBounds.Y + mousePercent.Y * newContentBounds.Height);

            // translate newZoomViewBox to be at the same percent of places as oldZoomViewBox
            newZoomViewBox.X -= (newTopLeft.X - oldTopLeft.X);
            newZoomViewBox.Y -= (newTopLeft.Y - oldTopLeft.Y);
            SetViewbox(newZoomViewBox);
        }
        #endregion

        #region GetContentSize

        /// <summary>
        /// GetContentSize
        /// </summary>
        /// <returns>Size</returns>
        public Size GetContentSize()
        {
            UpdateDesiredSizeIfNeeded();

            return _desiredSize;
        }

        #endregion
        #endregion

        #region Mouse & Touch Events

        private Point GetMousePosition(MouseEventArgs e)
        {
            return e.GetPosition(baseZoomPanel);
        }

        private Point CalculateUntransformedMousePosition(Point mouseWindowPosition)
        {
            if (RotationAngle != 0)
            {
                UpdateZoomPanelSize();

                // The content is rotated around the panel centre. Applying the inverse rotation
                // around the same centre turns a screen point into the point the unrotated layout
                // would use.
                mouseWindowPosition = new RotateTransform(-RotationAngle, _zoomPanelSize.Width / 2, _zoomPanelSize.Height / 2).Transform(mouseWindowPosition);
            }

            return mouseWindowPosition;
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!IsMouseWheelZoomEnabled || (ZoomMode == ZoomModeType.None))
                return;

            double zoomFactor;
            if (e.Delta > 0)
                zoomFactor = MouseWheelZoomFactor;
            else
                zoomFactor = GetZoomOutFactor(MouseWheelZoomFactor);

            var mouseWindowPosition = GetMousePosition(e);            
            mouseWindowPosition = CalculateUntransformedMousePosition(mouseWindowPosition);

            if (IsZoomPositionPreserved)
                ZoomAtMousePosition(zoomFactor, mouseWindowPosition);
            else
                ZoomForFactor(zoomFactor);

            e.Handled = true;
        }


        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_mouseDown || _zoomRectangleDown)
            {
                // If the button was released where MouseUp is not seen, the first move without a
                // pressed button ends the drag. Without this, the panel would keep panning, and
                // history, suspended in StartPanning, would stay suspended. Mouse capture, the
                // pan cursor and the zoom rectangle are released here as on MouseUp.
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    baseZoomPanel.ReleaseMouseCapture();
                    if (_mouseDown)
                        SetCursor(panCursor);
                    if (_zoomRectangleDown)
                        MakeZoomRectangleInvisible();

                    _mouseDown = false;
                    _zoomRectangleDown = false;

                    HistoryItems.Resume(); // resume history (it was suspended in StartPanning)
                    return;
                }

                var mouseWindowPosition = GetMousePosition(e);

                if (_mouseDown)
                {                
                    // Old mouse position
                    var oldMouseAbsolutePositionWithoutRotation = CalculateUntransformedMousePosition(_mouseDownStartPosition);

                    // New mouse position
                    var newMouseAbsolutePositionWithoutRotation = CalculateUntransformedMousePosition(mouseWindowPosition);

                    // The pan target is always computed from the viewbox position and mouse
                    // position saved at mouse down. Errors do not accumulate over many MouseMove
                    // events.
                    var toPoint = new Point(_initialViewBoxPosition.X + (newMouseAbsolutePositionWithoutRotation.X - oldMouseAbsolutePositionWithoutRotation.X), 
                                            _initialViewBoxPosition.Y + (newMouseAbsolutePositionWithoutRotation.Y - oldMouseAbsolutePositionWithoutRotation.Y));

                    TranslateTo(_initialViewBoxPosition, toPoint);              
                }
                else if (_zoomRectangleDown)
                {
                    SetMouseRectangleForZoom(_zoomRectangleStart, mouseWindowPosition);
                }
            }
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // MouseUp ends a pan or a rectangle drag first. Click-zoom in the ZoomIn and ZoomOut
            // modes happens only when no drag was in progress.
            if (e.LeftButton == MouseButtonState.Released)
            {
                var mouseWindowPosition = GetMousePosition(e);

                if (_mouseDown)
                {
                    StopPanning();
                    e.Handled = true;
                    return;
                }
                if (_zoomRectangleDown)
                {
                    StopDraggingZoomRectangle(mouseWindowPosition);
                    e.Handled = true;
                    return;
                }

                if (ZoomMode == ZoomModeType.ZoomIn || ZoomMode == ZoomModeType.ZoomOut)
                {
                    double zoomFactor;
                    if (ZoomMode == ZoomModeType.ZoomIn)
                        zoomFactor = ZoomInOutFactor;
                    else
                        zoomFactor = GetZoomOutFactor(ZoomInOutFactor);

                    mouseWindowPosition = CalculateUntransformedMousePosition(mouseWindowPosition);

                    if (IsZoomPositionPreserved)
                        ZoomAtMousePosition(zoomFactor, mouseWindowPosition);
                    else
                        ZoomAndTranslateToCenter(zoomFactor, mouseWindowPosition);

                    e.Handled = true;
                }
            }
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button starts a pan or a rectangle, and only in the matching mode.
            // Other buttons and modes leave the event unhandled.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var mouseWindowPosition = GetMousePosition(e);

                if (ZoomMode == ZoomModeType.Move && !_mouseDown)
                {
                    StartPanning(mouseWindowPosition);
                    e.Handled = true;
                    return;
                }
                if (ZoomMode == ZoomModeType.Rectangle && !_zoomRectangleDown)
                {
                    StartDraggingZoomRectangle(mouseWindowPosition);
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// The state before the pan is recorded once, and history is then suspended. The pan's many
        /// steps produce no items, and the whole pan becomes one back-step.
        /// </summary>
        private void StartPanning(Point mouseDownPosition)
        {
            if (_mouseDown)
                return;

            _mouseDown = true;
            HistoryItems.AddItem(new ZoomPanelHistoryItem(_currentViewbox, RotationAngle));
            HistoryItems.Suspend(); // To prevent saving all viewboxes when panning with mouse


            _mouseDownStartPosition = mouseDownPosition;
            
            _initialViewBoxPosition = new Point(_currentViewbox.X, _currentViewbox.Y);

            // Capture keeps MouseMove and MouseUp arriving even when the pointer leaves the panel
            // during the drag.
            baseZoomPanel.CaptureMouse();

            SetCursor(panCursorDown);
        }

        private void StopPanning()
        {
            if (!_mouseDown)
                return;

            // Capture is released before the cursor and flags change back, so later mouse events
            // route normally.
            baseZoomPanel.ReleaseMouseCapture();

            SetCursor(panCursor);
            _mouseDown = false;

            HistoryItems.Resume();            
        }

        private void StartDraggingZoomRectangle(Point mouseDownPosition)
        {
            if (_zoomRectangleDown)
                return;

            _zoomRectangleDown = true;
            _zoomRectangleStart = mouseDownPosition;

            baseZoomPanel.CaptureMouse();
            // The rectangle starts with zero size at the press point and is then shown, so no
            // stale rectangle from an earlier drag flashes up.
            SetMouseRectangleForZoom(_zoomRectangleStart, _zoomRectangleStart);
            MakeZoomRectangleVisible();
        }


        private void StopDraggingZoomRectangle(Point mouseUpPosition)
        {
            if (!_zoomRectangleDown)
                return;

            baseZoomPanel.ReleaseMouseCapture();

            // The rectangle is drawn in screen space. Both corners are only mapped into unrotated
            // panel space at the end, so the zoom targets the area the user saw.
            _zoomRectangleStart = CalculateUntransformedMousePosition(_zoomRectangleStart);
            mouseUpPosition = CalculateUntransformedMousePosition(mouseUpPosition);

            ZoomForRectangle(_zoomRectangleStart , mouseUpPosition);
            MakeZoomRectangleInvisible();

            _zoomRectangleDown = false;
        }

        #endregion

        #region Protected virtual methods called from events

        #region ChangeZoomMode

        /// <summary>
        /// SetZoomMode
        /// </summary>
        /// <param name="newZoomMode">newZoomMode</param>
        protected virtual void SetZoomMode(ZoomModeType newZoomMode)
        {
            ZoomModeType zoomModeToSet;

            // Setting the current mode again toggles to None when IsToggleZoomModeEnabled is true.
            // A toolbar button bound to a mode therefore acts as an on/off switch.
            if (_zoomMode != newZoomMode)
                zoomModeToSet = newZoomMode;
            else
            {
                // if new zoom mode is the same as the current one then combine with None when IsToggleZoomModeEnabled is true
                if (IsToggleZoomModeEnabled)
                    zoomModeToSet = ZoomModeType.None;
                else
                    zoomModeToSet = _zoomMode;
            }

            if (zoomModeToSet != _zoomMode)
            {
                var oldZoomMode = _zoomMode;
                _zoomMode = zoomModeToSet;

                // This guard stops a ZoomModeChanged handler that sets ZoomMode again from raising
                // nested events. The inner change is still applied.
                if (!_isZoomModePropertySyncInProgress)
                {
                    _isZoomModePropertySyncInProgress = true;
                    OnZoomModeChanged(oldZoomMode, zoomModeToSet);
                    _isZoomModePropertySyncInProgress = false;
                }

                RefreshCursor();
            }
        }

        /// <summary>
        /// OnZoomModeChanged
        /// </summary>
        /// <param name="oldZoomMode">oldZoomMode</param>
        /// <param name="newZoomMode">newZoomMode</param>
        protected virtual void OnZoomModeChanged(ZoomModeType oldZoomMode, ZoomModeType newZoomMode)
        {
            var zoomModeChangedArgs = new ZoomModeChangedRoutedEventArgs(oldZoomMode, newZoomMode);
            RaiseEvent(zoomModeChangedArgs);
        }

        /// <summary>
        /// OnViewboxChanged
        /// </summary>
        /// <param name="oldViewBox">oldViewBox</param>
        /// <param name="newViewBox">newViewBox</param>
        /// <param name="oldRotationAngle">oldRotationAngle</param>
        /// <param name="newRotationAngle">newRotationAngle</param>
        protected virtual void OnViewboxChanged(Rect oldViewBox, Rect newViewBox, double oldRotationAngle, double newRotationAngle)
        {
            var viewboxChangedArgs = new ViewboxChangedRoutedEventArgs(oldViewBox, newViewBox, oldRotationAngle, newRotationAngle);
            viewboxChangedArgs.RoutedEvent = ViewboxChangedEvent;

            RaiseEvent(viewboxChangedArgs);
        }

        /// <summary>
        /// OnViewboxChanged (this method is called when only Viewbox changes)
        /// </summary>
        /// <param name="oldViewBox">oldViewBox</param>
        /// <param name="newViewBox">newViewBox</param>
        protected virtual void OnViewboxChanged(Rect oldViewBox, Rect newViewBox)
        {
            var viewboxChangedArgs = new ViewboxChangedRoutedEventArgs(oldViewBox, newViewBox);
            viewboxChangedArgs.RoutedEvent = ViewboxChangedEvent;

            RaiseEvent(viewboxChangedArgs);
        }

        /// <summary>
        /// OnViewboxAnimationStarted
        /// </summary>
        protected virtual void OnViewboxAnimationStarted()
        {
            var routedEventArgs = new RoutedEventArgs(ViewboxAnimationStartedEvent);
            RaiseEvent(routedEventArgs);
        }


        /// <summary>
        /// OnViewboxAnimationCompleted
        /// </summary>
        protected virtual void OnViewboxAnimationCompleted()
        {
            var routedEventArgs = new RoutedEventArgs(ViewboxAnimationCompletedEvent);
            RaiseEvent(routedEventArgs);
        }

        #endregion

        #region Mouse Events

        /// <summary>
        /// AttachMouseEvents
        /// </summary>
        protected virtual void AttachMouseEvents()
        {
            if (baseZoomPanel != null)
            {
                baseZoomPanel.MouseDown += OnMouseDown;
                baseZoomPanel.MouseUp += OnMouseUp;
                baseZoomPanel.MouseWheel += OnMouseWheel;
                baseZoomPanel.MouseMove += OnMouseMove;
            }
        }
        #endregion

        /// <summary>
        /// Sets the cursor for the current zoom mode
        /// </summary>
        protected virtual void RefreshCursor()
        {
            // None and any unknown mode clear the cursor, so the parent's cursor shows.
            switch(_zoomMode)
            {
                case ZoomModeType.Move:
                    SetCursor(panCursor);
                    break;

                case ZoomModeType.Rectangle:
                    SetCursor(rectangleCursor);
                    break;

                case ZoomModeType.ZoomIn:
                    SetCursor(zoomInCursor);
                    break;
            
                case ZoomModeType.ZoomOut:
                    SetCursor(zoomOutCursor);
                    break;

                default:
                    SetCursor(null);
                    break;
            }
        }
        
        /// <summary>
        /// SetCursor
        /// </summary>
        /// <param name="newCursor">newCursor</param>
        protected virtual void SetCursor(Cursor newCursor)
        {
            if (baseZoomPanel != null)
                baseZoomPanel.Cursor = newCursor;
        }

        #endregion

        #region Zoom animation

        /// <summary>
        /// This method returns the zoom factor that is used when zooming out.
        /// 
        /// This method can be overridden to provide a custom value
        /// </summary>
        /// <param name="zoomInFactor">zoomInFactor</param>
        /// <returns>double</returns>
        protected virtual double GetZoomOutFactor(double zoomInFactor)
        {
            return 1 / zoomInFactor;
        }

        #region StartAnimation
        /// <summary>
        /// StartAnimation
        /// </summary>
        /// <param name="to">to</param>
        protected void StartAnimation(Rect to)
        {
            StartAnimation(_currentViewbox, to);
        }
        /// <summary>
        /// StartAnimation
        /// </summary>
        /// <param name="from">from</param>
        /// <param name="to">to</param>
        protected void StartAnimation(Rect from, Rect to)
        {
            StartAnimation(from, to, AnimationDuration.TimeSpan);
        }

        /// <summary>
        /// StartAnimation that also animates rotation
        /// </summary>
        /// <param name="from">from viewbox</param>
        /// <param name="to">to viewbox</param>
        /// <param name="startRotationAngle">startRotationAngle</param>
        /// <param name="endRotationAngle">endRotationAngle</param>
        protected void StartAnimation(Rect from, Rect to, double startRotationAngle, double endRotationAngle)
        {
            StartAnimation(from, to, startRotationAngle, endRotationAngle, AnimationDuration.TimeSpan);
        }

        /// <summary>
        /// StartAnimation
        /// </summary>
        /// <param name="from">from</param>
        /// <param name="to">to</param>
        /// <param name="duration">duration</param>
        protected virtual void StartAnimation(Rect from, Rect to, TimeSpan duration)
        {
            StartAnimation(from, to, RotationAngle, RotationAngle, duration);
        }

        /// <summary>
        /// StartAnimation
        /// </summary>
        /// <param name="from">from</param>
        /// <param name="to">to</param>
        /// <param name="startRotationAngle">startRotationAngle</param>
        /// <param name="endRotationAngle">endRotationAngle</param>
        /// <param name="duration">duration</param>
        protected virtual void StartAnimation(Rect from, Rect to, double startRotationAngle, double endRotationAngle, TimeSpan duration)
        {
            // Starting a new animation always cancels the previous one. The from and to fields are
            // then overwritten, so the callbacks of the old run must not fire afterwards.
            StopAnimation(); // stop if an animation was running before

            _viewboxAnimationFromVal = from;
            _viewboxAnimationToVal = to;

            _startRotationAngle = startRotationAngle;
            _endRotationAngle = endRotationAngle;

            // A single RenderAnimation is created lazily and reused. Handlers are attached only
            // once, so repeated starts do not stack Updated or Completed handlers.
            if (_viewboxAnimation == null)
            {
                _viewboxAnimation = new RenderAnimation();

                _viewboxAnimation.Updated += OnAnimationUpdated;
                _viewboxAnimation.Completed += OnAnimationCompleted;
            }

            if (_viewboxAnimation.Duration != duration)
                _viewboxAnimation.Duration = duration;
                      
            // Check for animation quality
            if (UseLowQualityBitmapScalingModeWhenAnimating)
                SetLowQualityBitmapScalingMode();

            // Start animation
            _viewboxAnimation.Start();

            OnViewboxAnimationStarted();
        }

        #endregion

        #region Stop animation

        /// <summary>
        /// StopAnimation
        /// </summary>
        protected virtual void StopAnimation()
        {
            // If an animation is still running stop it
            if (_viewboxAnimation != null && _viewboxAnimation.IsRunning)
                _viewboxAnimation.StopAndNotify(false);
        }

        #endregion

        /// <summary>
        /// OnAnimationCompleted
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void OnAnimationCompleted(object sender, EventArgs e)
        {
            // Custom content is re-rendered only if the last rendered viewbox differs from the
            // final one, which happens after a zoom-in. Resetting the ViewboxEx to 0 0 1 1 then
            // shows the new rendering unscaled.
            if (_isCustomContent)
            {
                if (_lastViewboxBeforeUpdateCustomContent != _currentViewbox)
                    UpdateCustomContent(_currentViewbox);

                viewbox.Viewbox = ViewboxEx.DefaultViewbox;
            }
            else
            {
                // Bitmap quality is restored only for normal content, which is the only content
                // SetLowQualityBitmapScalingMode can have switched.
                RestoreBitmapScalingMode();
                // The final target is stored exactly, so rounding in the animator's last frame
                // does not leave _currentViewbox slightly off target.
                UpdateCurrentViewboxWithoutSettingViewboxObject(_viewboxAnimationToVal);

                viewbox.Viewbox = _currentViewbox;

                // The angle is set here only for rotating animations. The guard flag keeps this
                // last step out of history, just as the per-frame changes are kept out.
                if (_startRotationAngle != _endRotationAngle)
                {
                    // set _isOnlyRotationChange so the rotation change is not stored to history separately from the Viewbox
                    _isOnlyRotationChange = true;
                    RotationAngle = _endRotationAngle;
                    _isOnlyRotationChange = false;
                }

            }

            OnViewboxAnimationCompleted();
        }

        /// <summary>
        /// This runs once per rendered frame. Progress runs from 0 to 1, and the animator maps it
        /// to an eased viewbox and angle between the stored from and to values.
        /// </summary>
        private void OnAnimationUpdated(object sender, EventArgs e)
        {
            Rect newViewboxValue;
            double newRotationAngle;

            if (ZoomPanelAnimator == null)
            {
                newViewboxValue = _viewboxAnimationToVal;
                newRotationAngle = _endRotationAngle;
            }
            else
            {
                ZoomPanelAnimator.CalculateViewboxAndRotationAngle(_viewboxAnimationFromVal, _viewboxAnimationToVal, _startRotationAngle, _endRotationAngle,
                                                                   _viewboxAnimation.Progress, out newViewboxValue, out newRotationAngle);
                
                // A zero width or height from the animator would collapse the ViewboxEx. The
                // dimension is taken from the value already shown instead.
                if (newViewboxValue.Width == 0) newViewboxValue.Width = viewbox.Viewbox.Width;
                if (newViewboxValue.Height == 0) newViewboxValue.Height = viewbox.Viewbox.Height;
            }

            viewbox.Viewbox = newViewboxValue;

            // RotationPropertyChangedCallback would otherwise add a history item for every
            // animation frame. The flag marks the change as animation-driven.
            if (RotationAngle != newRotationAngle)
            {
                // set _isOnlyRotationChange so the rotation change is not stored to history separately from the Viewbox
                _isOnlyRotationChange = true;
                RotationAngle = newRotationAngle;
                _isOnlyRotationChange = false;
            }


            // For custom content the current viewbox is calculated from the zoom panel viewboxes
            if (_isCustomContent)
            {
                if (ZoomPanelAnimator == null)
                {
                    newViewboxValue = _viewboxAnimationToVal;
                }
                else
                {
                    ZoomPanelAnimator.CalculateViewboxAndRotationAngle(_lastZoompanelViewboxBeforeSwitchingZoompanelAndCustomContent,
                                                                       _lastZoompanelViewboxAfterSwitchingZoompanelAndCustomContent, 
                                                                       _startRotationAngle, _endRotationAngle, 
                                                                       _viewboxAnimation.Progress,
                                                                       out newViewboxValue, out newRotationAngle);

                    if (newViewboxValue.Width == 0) newViewboxValue.Width = _currentViewbox.Width;
                    if (newViewboxValue.Height == 0) newViewboxValue.Height = _currentViewbox.Height;
                }
            }

            // Without an animator this stores the final target directly. That is also the value
            // OnAnimationCompleted stores again.
            UpdateCurrentViewboxWithoutSettingViewboxObject(newViewboxValue);
        }
        #endregion

        #region FitToRect

        /// <summary>
        /// FitToRect
        /// </summary>
        /// <param name="targetRect">targetRect</param>
        /// <param name="isFitToWidth">isFitToWidth</param>
        protected void FitToRect(Rect targetRect, bool isFitToWidth)
        {
            // Without content or without a usable panel size, the target rect is used as it is.
            var contentControl = GetZoomPanelContent() as FrameworkElement;
            UpdateZoomPanelSize();

            Rect newViewbox;
            if (contentControl == null || !RectGeometry.IsFiniteNumber(_zoomPanelSize.Width) || !RectGeometry.IsFiniteNumber(_zoomPanelSize.Height))
                newViewbox = targetRect;
            else
            {
                double zoomPanelFromTargetSizeRatio = GetWindowsToTargetSizeRatio();
                var scalingFactor = 1.0;
                
                switch (this.Stretch)
                {
                    // With Uniform, fitting to width narrows the viewbox only when the panel is
                    // relatively wider than the content. Example: ratio 2 halves the width.
                    // Fitting to height narrows it only when the panel is relatively taller.
                    case Stretch.Uniform:
                        if (isFitToWidth)
                        {
                            if (zoomPanelFromTargetSizeRatio > 1)
                                scalingFactor = 1 / zoomPanelFromTargetSizeRatio;
                        }
                        else
                        {
                            if (zoomPanelFromTargetSizeRatio < 1)
                                scalingFactor = zoomPanelFromTargetSizeRatio;
                        }
                        break;

                    // UniformToFill scales in the opposite cases, because the content already
                    // overflows one direction.
                    case Stretch.UniformToFill:
                        if (isFitToWidth)
                        {
                            if (zoomPanelFromTargetSizeRatio < 1)
                                scalingFactor = 1 / zoomPanelFromTargetSizeRatio;
                        }
                        else
                        {
                            if (zoomPanelFromTargetSizeRatio > 1)
                                scalingFactor = zoomPanelFromTargetSizeRatio;
                        }
                        break;
                    
                    case Stretch.Fill:
                        // scalingFactor stays 1
                        break;

                    // With Stretch.None, the factor is the content size over the panel size in the
                    // chosen direction, so one content width fills the panel.
                    default:
                        if (isFitToWidth)
                        {            
                            scalingFactor = _desiredSize.Width / _zoomPanelSize.Width;
                        }
                        else
                        {
                            scalingFactor = _desiredSize.Height / _zoomPanelSize.Height;
                        }
                        break;
                }

                var newWidth = targetRect.Width * scalingFactor;
                var newHeight = targetRect.Height * scalingFactor;

                var centerX = targetRect.X + targetRect.Width / 2;
                var centerY = targetRect.Y + targetRect.Height / 2;

                newViewbox = new Rect(centerX - newWidth / 2,
                                      centerY - newHeight / 2,
                                      newWidth,
                                      newHeight);
            }

            // Limits are not checked here, so a fit can produce a viewbox outside ViewboxLimits.
            if (newViewbox != Viewbox)
                SetViewbox(newViewbox, forceImmediateChange: false, checkViewboxLimits: false);
        }

        #endregion

        #region TranslateTo

        /// <summary>
        /// TranslateTo
        /// </summary>
        /// <param name="fromPoint">fromPoint</param>
        /// <param name="toPoint">toPoint</param>
        private void TranslateTo(Point fromPoint, Point toPoint)
        {
            ZoomAndTranslateToCenterRelativeInternal(1, fromPoint, toPoint);
        }

        /// <summary>
        /// ZoomAndTranslateToCenterRelativeInternal
        /// </summary>
        /// <param name="zoomFactor">zoomFactor</param>
        /// <param name="fromPoint">fromPoint</param>
        /// <param name="toPoint">toPoint</param>
        private void ZoomAndTranslateToCenterRelativeInternal(double zoomFactor, Point fromPoint, Point toPoint)
        {
            // fromPoint is in viewbox units. toPoint is a pixel offset converted with the content
            // bounds in pixels. Example: 100 px with content bounds 400 px wide moves the viewbox
            // by 0.25.
            double dx, dy, newWidth, newHeight;
            var desiredSize = ActualContentBounds.Size;

            if (!RectGeometry.IsValidSize(desiredSize))
                return;

            // A zero target component is treated as no movement at all, not as moving to zero.
            if (toPoint.X != 0)
                dx = (toPoint.X - fromPoint.X) / desiredSize.Width;
            else
                dx = 0;

            if (toPoint.Y != 0)
                dy = (toPoint.Y - fromPoint.Y) / desiredSize.Height;
            else
                dy = 0;

            // The shrink amount is taken from the animation target, but it is subtracted from
            // _currentViewbox. Example: current width 1, target 1 and zoomFactor 2 give newWidth
            // 0.5, so the result is 0.5 wide and shifted by 0.25 to keep its centre.
            if (zoomFactor != 1)
            {
                Rect oldZoomViewbox;
                if (_viewboxAnimation != null && _viewboxAnimation.IsRunning)
                {
                    oldZoomViewbox = _viewboxAnimationToVal;
                }
                else
                {
                    oldZoomViewbox = _currentViewbox;
                }
                newWidth = _currentViewbox.Width - (oldZoomViewbox.Width / zoomFactor);
                newHeight = _currentViewbox.Height - (oldZoomViewbox.Height / zoomFactor);
            }
            else
            {
                newWidth = 0;
                newHeight = 0;
            }

            // The move and the zoom are combined into one SetViewbox, so there is one history item
            // and one event.
            SetViewbox(new Rect(fromPoint.X - dx + newWidth / 2,
                                fromPoint.Y - dy + newHeight / 2,
                                _currentViewbox.Width - newWidth,
                                _currentViewbox.Height - newHeight));
        }

        #endregion

        #region Touch events

        /// <summary>
        /// OnManipulationDelta
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        protected virtual void OnManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (!IsTouchEnabled ||
                (!IsTouchMoveEnabled && !IsTouchRotateEnabled && !IsTouchScaleEnabled))
                return;

            var manipulationDelta = e.DeltaManipulation;

            // Rotation, scale and translation from one gesture are applied in this order, each one
            // independently.
            if (IsTouchRotateEnabled && manipulationDelta.Rotation != 0.0)
            {
                RotationAngle += manipulationDelta.Rotation;

                e.Handled = true;
            }

            if (IsTouchScaleEnabled && manipulationDelta.Scale != new Vector(1, 1))
            {
                // Pinch steps arrive very often. Animation is turned off for each step so every
                // step applies immediately, and the previous setting is restored afterwards.
                var currentIsAnimated = IsAnimated;

                double x = 0;
                double y = 0;
                int touchPoints = 0;

                foreach (var manipulator in e.Manipulators)
                {
                    var manipulatorPosition = manipulator.GetPosition(this);
                    
                    x += manipulatorPosition.X;
                    y += manipulatorPosition.Y;
                    touchPoints += 1;
                }

                // The zoom centre is the average of all touch points. A manipulation with a scale
                // always has at least one manipulator, so touchPoints is above zero.
                x = x / touchPoints;
                y = y / touchPoints;

                if (currentIsAnimated)
                    IsAnimated = false;

                // Uneven X and Y scales are averaged, because the viewbox zoom is uniform.
                var scaleFactor = (manipulationDelta.Scale.X + manipulationDelta.Scale.Y) / 2;
                ZoomAtMousePosition(scaleFactor, new Point(x, y));                                

                if (currentIsAnimated)
                    IsAnimated = true;

                e.Handled = true;
            }

            if (IsTouchMoveEnabled && (manipulationDelta.Translation.X != 0 || manipulationDelta.Translation.Y != 0))
            {
                if (!double.IsNaN(ActualContentBounds.Width) && ActualContentBounds.Width != 0 && 
                    !double.IsNaN(ActualContentBounds.Height) && ActualContentBounds.Height != 0)
                {
                    var delta = new Point(e.DeltaManipulation.Translation.X, e.DeltaManipulation.Translation.Y);
                    // The finger movement is in screen space. The inverse rotation turns it into
                    // unrotated content space before it is applied as a translation.
                    if (RotationAngle != 0)
                        delta = new RotateTransform(-RotationAngle).Transform(delta);

                    TranslateNow(delta.X, delta.Y);

                    e.Handled = true;
                }
            }
        }


        private void EnableDisableMultiTouchSupport(bool turnEnabled)
        {
            if (turnEnabled)
            {
                // A subclass with this type name enabling touch throws. The check looks at the
                // runtime type name only.
                if (GetType().Name == "MultiTouchZoomPanel")
                    throw new Exception("ZoomPanel version 5 and newer cannot work correctly with MultiTouchZoomPanel when multi-touch is enabled. ZoomPanel already has multi-touch control integrated and therefore usage of MultiTouchZoomPanel is not needed any more. It is recommended to use ZoomPanel control without MultiTouchZoomPanel or if you need to use MultiTouchZoomPanel set IsTouchEnabled on ZoomPanel to false to prevent duplicate event handling.");

                // _isTouchEnabled tracks whether the handler is attached, so repeated calls never
                // subscribe it twice.
                if (!_isTouchEnabled)
                {
                    ManipulationDelta += OnManipulationDelta;

                    _isTouchEnabled = true;
                }
            }
            else
            {
                if (_isTouchEnabled)
                {
                    ManipulationDelta -= OnManipulationDelta;
                    _isTouchEnabled = false;
                }
            }
        }
        #endregion

        #region Drag zoom methods

        private void SetMouseRectangleForZoom(Point startPoint, Point endPoint)
        {
            var newRect = RectGeometry.RectFromPoints(startPoint, endPoint);

            // The rectangle is positioned through Canvas attached properties, so the template must
            // host it in a Canvas for the position to take effect.
            zoomRectangle.SetValue(Canvas.LeftProperty, newRect.X);
            zoomRectangle.SetValue(Canvas.TopProperty, newRect.Y);

            zoomRectangle.Width = newRect.Width;
            zoomRectangle.Height = newRect.Height;
		}

		private void MakeZoomRectangleVisible()
		{
            zoomRectangle.Visibility = Visibility.Visible;
		}

		private void MakeZoomRectangleInvisible()
		{
            zoomRectangle.Visibility = Visibility.Hidden;
		}

        #endregion

        #region Use of bitmap scaling mode

        /// <summary>                
        /// SetLowQualityBitmapScalingMode
        /// </summary>
        protected virtual void SetLowQualityBitmapScalingMode()
        {
            var content = GetZoomPanelContent();
            // Only an Image content has its scaling mode lowered. The original mode and element
            // are saved, so exactly that element is restored later.
            if (content is Image)
            {
                var currentBitmapScalingMode = RenderOptions.GetBitmapScalingMode(content);
                if (currentBitmapScalingMode != BitmapScalingMode.LowQuality)
                {
                    RenderOptions.SetBitmapScalingMode(content, BitmapScalingMode.LowQuality);

                    // Save original BitmapScalingMode
                    _oldBitmapMode = currentBitmapScalingMode;
                    _contentWithChangedBitmapScalingMode = content;
                }
            }
        }


        /// <summary>
        /// RestoreBitmapScalingMode
        /// </summary>
        protected virtual void RestoreBitmapScalingMode()
        {
            if (_contentWithChangedBitmapScalingMode != null)
            {
                RenderOptions.SetBitmapScalingMode(_contentWithChangedBitmapScalingMode, _oldBitmapMode);
                _contentWithChangedBitmapScalingMode = null;
            }
        }


        /// <summary>
        /// Returns the zoom pnael content used inside the ZoomPanel.
        /// If content is set using ContentPresenter than this method return the content set to ContentPresenter.
        /// </summary>
        /// <returns>UIElement</returns>
        protected UIElement GetZoomPanelContent()
        {
            UIElement contentControl = null;
            if (viewbox != null && viewbox.Child != null)
            {
                // When Content is not itself a visual, the ViewboxEx child is a ContentPresenter,
                // and the real element is its Content.
                if (viewbox.Child is ContentPresenter)
                {
                    contentControl = ((ContentPresenter)viewbox.Child).Content as UIElement;
                }
                else
                {
                    contentControl = viewbox.Child;
                }
            }
            return contentControl;
        }
        #endregion

        #region CheckAndFixViewboxLimits

        /// <summary>
        /// Checks if the Viewbox limits are correct.
        /// </summary>
        /// <param name="viewbox">viewbox</param>
        /// <returns>bool</returns>
        private bool CheckAndFixViewboxLimits(ref Rect viewbox)
        {
            // Returns true if the viewbox was changed. The viewbox is changed in place. Size
            // limits are applied first, then the centre is clamped into the area reachable for
            // that size.
            var result = false;
            var limitedValueX = viewbox.X;
            var limitedValueY = viewbox.Y;
            var limitedValueWidth = viewbox.Width;
            var limitedValueHeight = viewbox.Height;

            bool changeCenterToZero;
            var x = limitedValueX + limitedValueWidth/2;
            var y = limitedValueY + limitedValueHeight/2;

            result = false;
            changeCenterToZero = false;
            // With Stretch.None the content keeps its pixel size. The limits are scaled by the
            // ratio of content size to panel size, so they stay in units relative to the content.
            // The ratio is raised to at least the limit size.
            if (Stretch == Stretch.None)
            {
                UpdateZoomPanelSize();
                
                // Update _desiredSize if it is not yet set
                UpdateDesiredSizeIfNeeded();

                // Without a measured content size or a panel size, no scale can be built, so no
                // limiting is done.
                if (!RectGeometry.IsValidSize(_desiredSize) || !RectGeometry.IsValidSize(_zoomPanelSize))
                    return false;

                double xScale = _desiredSize.Width / _zoomPanelSize.Width;
                double yScale = _desiredSize.Height / _zoomPanelSize.Height;

                if (xScale < ViewboxLimits.Width)
                    xScale = ViewboxLimits.Width;

                if (yScale < ViewboxLimits.Height)
                    yScale = ViewboxLimits.Height;

                // Enforce limits on the maximum viewbox size
                double maxWidth = ViewboxLimits.Width * xScale;
                double maxHeight = ViewboxLimits.Height * yScale;

                // The box is replaced only when both dimensions are too large. It is made square,
                // using the limit of the dimension that constrains the display, and it is
                // re-centred on the current or animation-target centre.
                if (limitedValueWidth > maxWidth && limitedValueHeight > maxHeight)
                {
                    double desiredSizeAspectRatio = _desiredSize.Width / _desiredSize.Height;
                    double zoomPanelAspectRatio = _zoomPanelSize.Width / _zoomPanelSize.Height;
                    if (desiredSizeAspectRatio < zoomPanelAspectRatio)
                    {
                        limitedValueWidth = maxHeight;
                        limitedValueHeight = maxHeight;
                    }
                    else
                    {
                        limitedValueWidth = maxWidth;
                        limitedValueHeight = maxWidth;
                    }
                    changeCenterToZero = true;
                    result = true;
                }

                // Enforce limits on the minimum viewbox size
                double minWidth = ViewboxMinSize.Width * xScale;
                double minHeight = ViewboxMinSize.Height * yScale;

                // The minimum is enforced only when both dimensions are below it, so a box
                // narrower in only one direction is kept.
                if (limitedValueWidth < minWidth && limitedValueHeight < minHeight)
                {
                    limitedValueWidth = minWidth;
                    limitedValueHeight = minHeight;
                    result = true;
                    changeCenterToZero = true;
                }
            }
            else
            {
                // Enforce limits on the viewbox size
                if (limitedValueWidth > ViewboxLimits.Width)
                {
                    if (limitedValueHeight > ViewboxLimits.Height)
                    {
                        UpdateZoomPanelSize();
                        UpdateDesiredSizeIfNeeded();

                        if (!RectGeometry.IsValidSize(_zoomPanelSize))
                            return false;

                        var limitsAspectRatio = ViewboxLimits.Width / ViewboxLimits.Height;
                        var zoomPanelAspectRatio = _zoomPanelSize.Width / _zoomPanelSize.Height;
                        if (limitsAspectRatio < zoomPanelAspectRatio)
                        {
                            limitedValueWidth = ViewboxLimits.Height;
                            limitedValueHeight = ViewboxLimits.Height;
                        }
                        else
                        {
                            limitedValueWidth = ViewboxLimits.Width;
                            limitedValueHeight = ViewboxLimits.Width;
                        }
                        changeCenterToZero = true;
                        result = true;
                    }
                }

                if (limitedValueWidth < ViewboxMinSize.Width)
                {
                    if (limitedValueHeight < ViewboxMinSize.Height)
                    {
                        // Growing to the minimum keeps the requested centre by moving the origin
                        // back by half the growth. Example: width 0.0005 grown to 0.001 moves X
                        // left by 0.00025.
                        limitedValueX = limitedValueX - ((ViewboxMinSize.Width - limitedValueWidth) / 2);
                        limitedValueY = limitedValueY - ((ViewboxMinSize.Height - limitedValueHeight) / 2);
                        limitedValueWidth = ViewboxMinSize.Width;
                        limitedValueHeight = ViewboxMinSize.Height;
                        result = true;
                        changeCenterToZero = false;
                    }
                }
            }

            if (result)
            {
                // After a maximum-size clamp, the centre is taken from the current viewbox, or
                // from the animation target while animating, and not from the request. The x and y
                // values used for the centre check below are updated as well.
                if (changeCenterToZero)
                {
                    var currentViewboxCopy = GetCurrentViewboxFromAnimationIfNeeded();
                    
                    limitedValueX = currentViewboxCopy.X;
                    limitedValueY = currentViewboxCopy.Y;

                    x = limitedValueX + currentViewboxCopy.Width / 2;
                    y = limitedValueY + currentViewboxCopy.Height / 2;

                    // The clamped size is centred on the chosen centre point.
                    viewbox = new Rect(x - limitedValueWidth / 2, 
                                       y - limitedValueHeight / 2, 
                                       limitedValueWidth, 
                                       limitedValueHeight);
                }
                else
                {
                    viewbox = new Rect(limitedValueX, limitedValueY, limitedValueWidth, limitedValueHeight);
                }
            }

            // The area is computed for the final size. The centre is then clamped into it, so for
            // large viewboxes the content cannot be panned out of view.
            var visibleArea = GetVisibleAreaToUseForViewboxLimits(viewbox);

            // Clamping only moves the box. Its size is kept.
            if (x < visibleArea.X)
            {
                viewbox.X = visibleArea.X - (viewbox.Width / 2);
                result = true;
            }
            else if (x > visibleArea.Right)
            {
                viewbox.X = visibleArea.Right - (viewbox.Width / 2);
                result = true;
            }

            if (y < visibleArea.Y)
            {
                viewbox.Y = visibleArea.Y - (viewbox.Height / 2);
                result = true;
            }
            else if (y > visibleArea.Bottom)
            {
                viewbox.Y = visibleArea.Bottom - (viewbox.Height / 2);
                result = true;
            }

            return result;
        }


        /// <summary>
        /// Gets the rectangle of the visible area if the Viewbox would be the current rect, parameter
        /// </summary>
        /// <param name="viewboxToCheck">Current viewbox</param>
        /// <returns>Rect</returns>
        private Rect GetVisibleAreaToUseForViewboxLimits(Rect viewboxToCheck)
        {
            double actualToDesiredAspectRatio = GetWindowsToTargetSizeRatio();

            double xMin, yMin;
            GetStretchScalingsForXandY(actualToDesiredAspectRatio, out xMin, out yMin);

            var viewboxWidthInv = 1 / viewboxToCheck.Width;
            var viewboxHeightInv = 1 / viewboxToCheck.Height;

            return GetVisibleAreaToUseForViewboxLimits(viewboxWidthInv, xMin, viewboxHeightInv, yMin);
        }

        /// <summary>
        /// This is a static version of the GetVisibleAreaToUseForViewboxLimits that gets value from the passed parameters.
        /// </summary>
        private static Rect GetVisibleAreaToUseForViewboxLimits(double viewboxWidthInv, double xMin, double viewboxHeightInv, double yMin)
        {
            // Returns the range in which the viewbox centre may lie, in content-relative units.
            // When the viewbox shows more than the panel needs (inverse below xMin), the range
            // spreads around 0.5. Otherwise the centre must stay half a visible width inside the
            // edges.
            double minX, maxX, minY, maxY;

            // Get the minumal and maximal positions of the viewbox
            if (viewboxWidthInv < xMin)
            {
                // Example: xMin 2 and viewbox width 1 (inverse 1) give xr 0.5, so the centre may
                // lie between 0 and 1.
                var xr = (xMin / viewboxWidthInv - 1) / 2;
                minX = 0.5 - xr;
                maxX = 0.5 + xr;
            }
            else
            {
                // Example: xMin 1 and viewbox width 0.25 (inverse 4) give 0.125, so the centre may
                // lie between 0.125 and 0.875.
                var xrv = xMin / (viewboxWidthInv * 2);
                minX = xrv;
                maxX = 1 - xrv;
            }


            if (viewboxHeightInv < yMin)
            {
                var yr = (yMin / viewboxHeightInv - 1) / 2;
                minY = 0.5 - yr;
                maxY = 0.5 + yr;
            }
            else
            {
                var yrv = yMin / (viewboxHeightInv * 2);
                minY = yrv;
                maxY = 1 - yrv;
            }

            // For some ratios the bounds cross. Swapping keeps the width non-negative, so Rect
            // does not throw.
            if (minX > maxX)
            {
                var temp = minX;
                minX = maxX;
                maxX = temp;
            }

            if (minY > maxY)
            {
                var temp = minY;
                minY = maxY;
                maxY = temp;
            }

            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// Used in GetVisibleAreaToUseForViewboxLimits
        /// </summary>
        /// <param name="actualToDesiredAspectRatio">actualToDesiredAspectRatio</param>
        /// <param name="xMin">out xMin</param>
        /// <param name="yMin">out yMin</param>
        private void GetStretchScalingsForXandY(double actualToDesiredAspectRatio, out double xMin, out double yMin)
        {
            // xMin and yMin give how many content widths or heights fit across the panel at zoom
            // 1. With Uniform, the panel direction that is wider than the content gets the ratio,
            // and the other gets 1. UniformToFill is the reverse. Fill is always 1 and 1.
            switch (Stretch)
            {
                case Stretch.Uniform:
                    if (actualToDesiredAspectRatio > 1)
                    {
                        xMin = actualToDesiredAspectRatio;
                        yMin = 1;
                    }
                    else
                    {
                        xMin = 1;
                        yMin = 1 / actualToDesiredAspectRatio;
                    }
                    break;

                case Stretch.UniformToFill:
                    if (actualToDesiredAspectRatio > 1)
                    {
                        xMin = 1;
                        yMin = 1 / actualToDesiredAspectRatio;
                    }
                    else
                    {
                        xMin = actualToDesiredAspectRatio;
                        yMin = 1;
                    }
                    break;

                case Stretch.Fill:
                    xMin = 1;
                    yMin = 1;
                    break;

                // With Stretch.None, these are the panel size in content pixels. A missing content
                // or panel size gives NaN or infinity here.
                default: // Stretch.None
                    {
                        xMin = _zoomPanelSize.Width / _desiredSize.Width;
                        yMin = _zoomPanelSize.Height / _desiredSize.Height;
                    }
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Returns the ratio between the aspect ratio of the zoom panel and the aspect ratio of the content.
        /// </summary>
        private double GetWindowsToTargetSizeRatio()
        {
            // Example: a 200 x 100 panel (ratio 2) and a square content (ratio 1) give 2. NaN
            // ratios from empty sizes fall back to 1, so an unmeasured panel behaves like a
            // matching shape.
            double windowToTargetSizeRatio;

            if (Stretch == Stretch.Fill)
            {
                windowToTargetSizeRatio = 1;
            }
            else
            {
                UpdateZoomPanelSize();
                var windowSizeAspectRatio = _zoomPanelSize.Width / _zoomPanelSize.Height;
                if (double.IsNaN(windowSizeAspectRatio))
                    windowSizeAspectRatio = 1.0;

                UpdateDesiredSizeIfNeeded();
                var targetSizeAspectRatio = _desiredSize.Width / _desiredSize.Height;
                if (double.IsNaN(targetSizeAspectRatio))
                    targetSizeAspectRatio = 1.0;

                windowToTargetSizeRatio = windowSizeAspectRatio / targetSizeAspectRatio;
            }

            return windowToTargetSizeRatio;
        }

        private Rect GetCurrentViewboxFromAnimationIfNeeded()
        {

            Rect currentViewboxCopy;

            // Unlike ZoomAtMousePosition, this also needs IsAnimated to be true before it uses the
            // animation target.
            if (this.IsAnimated && _viewboxAnimation != null && _viewboxAnimation.IsRunning)
            {
                if (!_isCustomContent)
                {
                    currentViewboxCopy = _viewboxAnimationToVal;
                }
                else
                {
                    currentViewboxCopy = _lastZoompanelViewboxAfterSwitchingZoompanelAndCustomContent;
                }
            }
            else
            {
                currentViewboxCopy = _currentViewbox;
            }

            return currentViewboxCopy;
        }

        #region Misc
        /// <summary>
        /// UpdateVisibleAreaSize
        /// </summary>
        private bool UpdateVisibleAreaSize()
        {
            Rect relativeVisibleArea, absoluteVisibleArea;
            var result = CalculateVisibleArea(out relativeVisibleArea, out absoluteVisibleArea);

            _relativeVisibleArea = relativeVisibleArea;
            _absoluteVisibleArea = absoluteVisibleArea;

            return result;
        }

        /// <summary>
        /// UpdateDesiredSizeIfNeeded
        /// </summary>
        private void UpdateDesiredSizeIfNeeded()
        {
            // For custom content, _desiredSize is the size given at registration and must not be
            // overwritten. For normal content it is reset and measured again on every call, so
            // Size.Empty means not measurable.
            if (!_isCustomContent)
            {
                _desiredSize = Size.Empty;

                var contentControl = GetZoomPanelContent();
                if (contentControl == null)
                    return;

                // Content that has not been through layout is measured with infinite space to get
                // its natural size.
                if (!RectGeometry.IsValidSize(contentControl.DesiredSize))  // If value was not calculated yet - if it is infinite use Measure to update it
                {
                    contentControl.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                    if (!RectGeometry.IsValidSize(contentControl.DesiredSize))
                        return; // Measure function cannot set the DesiredSize (it is still not correct) - leave it empty value
                }

                _desiredSize = contentControl.DesiredSize;
            }
        }

        /// <summary>
        /// UpdateCustomContent
        /// </summary>
        /// <param name="newViewbox">newViewbox</param>
        protected virtual void UpdateCustomContent(Rect newViewbox)
        {
            // Without a provider, a placeholder message is shown and nothing else is rendered.
            if (_updateCustomContentDelegate == null)
            {
                // Provide default content when no delegate is set
                var textBox = new TextBlock();
                textBox.Foreground = Brushes.Gray;
                textBox.FontWeight = FontWeights.ExtraBold;

                if (!DesignerProperties.GetIsInDesignMode(this))
                    textBox.Text = "ZoomPanel:\nCustomContentProvider not set!";
                else
                    textBox.Text = "ZoomPanel:\nCustom Content";

                viewbox.Child = textBox;
            }

            if (_updateCustomContentDelegate != null)
            {
                // Without a valid visible area there is no way to map the viewbox to content, so
                // no content is requested.
                if (!RectGeometry.IsValidRect(_relativeVisibleArea) && !UpdateVisibleAreaSize())
                    return;

                var relativeVisibleArea = _relativeVisibleArea;

                // The viewbox is relative to the panel-shaped visible area. It is mapped into
                // content-relative units first and then into content pixels for the provider.
                var realVisibleArea = new Rect((newViewbox.X * relativeVisibleArea.Width) + relativeVisibleArea.X,
                                               (newViewbox.Y * relativeVisibleArea.Height) + relativeVisibleArea.Y,
                                               newViewbox.Width * relativeVisibleArea.Width,
                                               newViewbox.Height * relativeVisibleArea.Height);

                var actualSizeVisibleArea = new Rect(realVisibleArea.X * _desiredSize.Width, 
                                                     realVisibleArea.Y * _desiredSize.Height, 
                                                     realVisibleArea.Width * _desiredSize.Width,
                                                     realVisibleArea.Height * _desiredSize.Height);
                
                var zoomFactor = GetZoomFactor(realVisibleArea);

                // The provider's element replaces the ViewboxEx child on every call, so it must
                // return a new or re-parentable element each time.
                viewbox.Child = _updateCustomContentDelegate(realVisibleArea, actualSizeVisibleArea, zoomFactor, _zoomPanelSize);

                _lastViewboxBeforeUpdateCustomContent = newViewbox;
            }
        }

        /// <summary>
        /// UpdateZoomPanelSize
        /// </summary>
        private void UpdateZoomPanelSize()
        {
            // The template grid is used once it has a real size. Before layout, an explicit Width
            // and Height minus the border serve instead, and otherwise the size stays empty.
            if (baseZoomPanel != null && RectGeometry.AreValidDimensions(baseZoomPanel.ActualWidth, baseZoomPanel.ActualHeight))
                _zoomPanelSize = new Size(baseZoomPanel.ActualWidth, baseZoomPanel.ActualHeight);
            else if (RectGeometry.AreValidDimensions(Width, Height))
            {
                if (BorderBrush != null)
                    _zoomPanelSize = new Size(Width - BorderThickness.Left - BorderThickness.Right, Height - BorderThickness.Top - BorderThickness.Bottom);
                else
                    _zoomPanelSize = new Size(Width, Height);
            }
            else
                _zoomPanelSize = Size.Empty;
        }
        #endregion

        #region Nested types

        /// <summary>
        /// ZoomPanelHistoryItem holds a Viewbox and RotationAngle of one history state.
        /// </summary>
        public class ZoomPanelHistoryItem
        {
            /// <summary>
            /// Viewbox
            /// </summary>
            public Rect Viewbox { get; private set; }

            /// <summary>
            /// RotationAngle
            /// </summary>
            public double RotationAngle { get; private set; }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="viewbox">viewbox</param>
            public ZoomPanelHistoryItem(Rect viewbox)
            {
                Viewbox = viewbox;
                RotationAngle = 0;
            }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="viewbox">viewbox</param>
            /// <param name="rotationAngle">rotationAngle</param>
            public ZoomPanelHistoryItem(Rect viewbox, double rotationAngle)
            {
                Viewbox = viewbox;
                RotationAngle = rotationAngle;
            }
        }

        /// <summary>
        /// HistoryItemsChangedEventArgs
        /// </summary>
        public class HistoryItemsChangedEventArgs : EventArgs
        {
            /// <summary>
            /// NewHistoryItem
            /// </summary>
            public ZoomPanelHistoryItem NewHistoryItem { get; private set; }

            /// <summary>
            /// ChangeType
            /// </summary>
            public HistoryItemsChangeType ChangeType { get; private set; }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="newHistoryItem">newHistoryItem</param>
            /// <param name="changeType">changeType</param>
            public HistoryItemsChangedEventArgs(ZoomPanelHistoryItem newHistoryItem, HistoryItemsChangeType changeType)
            {
                NewHistoryItem = newHistoryItem;
                ChangeType = changeType;
            }

            /// <summary>
            /// HistoryItemsChangeType
            /// </summary>
            public enum HistoryItemsChangeType
            {
                Clear = 0,
                MoveNext = 1,
                MoveBack = 2,
                AddItem = 3
            }
        }

        /// <summary>
        /// CenterPositionUnitsType
        /// </summary>
        public enum CenterPositionUnitsType
        {
            Relative = 0,
            Absolute = 1
        }

        /// <summary>
        /// Delegate that provides custom content for the specified viewbox.
        /// </summary>
        public delegate UIElement CustomContentProviderDelegate(Rect relativeCustomContentViewbox, Rect absoluteCustomContentViewbox, double zoomFactor, Size availableSize);

        /// <summary>
        /// HistoryItemsChangedEventHandler
        /// </summary>
        public delegate void HistoryItemsChangedEventHandler(object sender, HistoryItemsChangedEventArgs e);

        /// <summary>
        /// ViewboxChangedRoutedEventHandler
        /// </summary>
        public delegate void ViewboxChangedRoutedEventHandler(object sender, ViewboxChangedRoutedEventArgs e);

        /// <summary>
        /// ZoomModeChangedRoutedEventHandler
        /// </summary>
        public delegate void ZoomModeChangedRoutedEventHandler(object sender, ZoomModeChangedRoutedEventArgs e);

        /// <summary>
        /// ZoomModeType
        /// </summary>
        public enum ZoomModeType
        {
            None = 0,
            Move = 1,
            Rectangle = 2,
            ZoomIn = 3,
            ZoomOut = 4
        }

        #endregion
    }
}

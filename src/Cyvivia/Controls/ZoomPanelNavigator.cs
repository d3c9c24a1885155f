using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Cyvivia.Controls
{
    /// <summary>
    /// ZoomPanelNavigator control works together with ZoomPanel and allows simple navigation functionality over a user control. 
    /// The simple version contains buttons for zooming in, zooming out and reset, but there is also an advanced version available
    /// that allows scaling and panning of the user control.
    /// </summary>
    [TemplatePart(Name = "PART_NavigationSlider", Type = typeof(NavigationSlider))]
    [TemplatePart(Name = "PART_NavigationCircle", Type = typeof(NavigationCircle))]
    public class ZoomPanelNavigator : Control
    {
        #region Public properties

        /// <summary>
        ///  Gets or sets the used NavigationCircle.
        ///</summary>
        public NavigationCircle UsedNavigationCircle
        {
            get { return _navigationCircle; }
            protected set { _navigationCircle = value; }
        }

        /// <summary>
        ///  Gets or sets the used NavigationSlider.
        ///</summary>
        public NavigationSlider UsedNavigationSlider
        {
            get { return _navigationSlider; }
            protected set { _navigationSlider = value; }
        }

        
        private NavigationCircle _navigationCircle;
        private NavigationSlider _navigationSlider;

        /// <summary>
        /// Gets or sets the ZoomPanel that is controlled by the navigator.
        /// </summary>
        public ZoomPanel TargetZoomPanel
        {
            get => (ZoomPanel)GetValue(TargetZoomPanelProperty);
            set => SetValue(TargetZoomPanelProperty, value); // dependency property
        }

        // DP
        /// <summary>
        /// The target zoom panel whose zooming will be changed by the button clicks. 
        /// The target zoom panel is also searched in the Loaded event handler.
        /// </summary>
        public static readonly DependencyProperty TargetZoomPanelProperty =
            DependencyProperty.Register("TargetZoomPanel", typeof(ZoomPanel), typeof(ZoomPanelNavigator),
            new FrameworkPropertyMetadata(null, OnTargetZoomPanelChanged));

        /// <summary>
        /// Detaches the handler from the previous panel before attaching to the new one, so an old
        /// panel can no longer move this navigator's slider. The new panel first takes the
        /// navigator's ZoomFactor, and then the slider is moved to the panel's own factor.
        /// </summary>
        private static void OnTargetZoomPanelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var zoomPanelNavigator = (ZoomPanelNavigator)d;
            var newTargetZoomPanel = zoomPanelNavigator.TargetZoomPanel;

            // Unsubscribe from any previous target set
            if (zoomPanelNavigator._targetZoomPanel != null)
                zoomPanelNavigator._targetZoomPanel.ViewboxChanged -= zoomPanelNavigator.ZoomPanel_ViewboxChanged;

            zoomPanelNavigator._targetZoomPanel = newTargetZoomPanel;


            if (newTargetZoomPanel != null)
            {
                // Uses SetZoomNow rather than SetZoom, so a newly attached panel jumps straight to
                // the navigator's current zoom.
                newTargetZoomPanel.SetZoomNow(zoomPanelNavigator.ZoomFactor);

                newTargetZoomPanel.ViewboxChanged += zoomPanelNavigator.ZoomPanel_ViewboxChanged;

                if (zoomPanelNavigator.UsedNavigationSlider != null)
                {
                    // The _updatingSlider flag makes HandleNavigationSliderValueChanged ignore the
                    // slider change caused here, so it is not sent back to ZoomFactor as if the
                    // user had moved the slider.
                    zoomPanelNavigator._updatingSlider = true;
                    zoomPanelNavigator.UpdateSliderPosition(newTargetZoomPanel.ZoomFactor);
                    zoomPanelNavigator._updatingSlider = false;
                }

                if (zoomPanelNavigator.IsZoomPanelLimitedToMinMaxZoomFactors)
                    zoomPanelNavigator.UpdateZoomPanelLimits(zoomPanelNavigator.MinZoomFactor, zoomPanelNavigator.MaxZoomFactor, true);
            }


            // Set CommandTarget on the navigation circle
            zoomPanelNavigator.SetNavigationCircleCommandTarget(newTargetZoomPanel);
        }

        /// <summary>
        /// Called when the target changes and on Loaded, because a target set before the circle's
        /// template was applied had no buttons to reach yet.
        /// </summary>
        private void SetNavigationCircleCommandTarget(ZoomPanel newTargetZoomPanel)
        {
            if (UsedNavigationCircle != null)
            {
                // The circle buttons send their commands to the target panel. When the target is
                // cleared, a null CommandTarget is assigned to them too.
                var navigationCircle = UsedNavigationCircle;
                
                if (navigationCircle.CenterButton != null)
                    navigationCircle.CenterButton.CommandTarget = newTargetZoomPanel;

                if (navigationCircle.LeftButton != null)
                    navigationCircle.LeftButton.CommandTarget = newTargetZoomPanel;

                if (navigationCircle.RightButton != null)
                    navigationCircle.RightButton.CommandTarget = newTargetZoomPanel;

                if (navigationCircle.UpButton != null)
                    navigationCircle.UpButton.CommandTarget = newTargetZoomPanel;

                if (navigationCircle.DownButton != null)
                    navigationCircle.DownButton.CommandTarget = newTargetZoomPanel;
            }
        }


        /// <summary>
        /// Gets or sets TargetZoomPanelName. TargetZoomPanel
        /// </summary>
        public string TargetZoomPanelName
        {
            get => (string)GetValue(TargetZoomPanelNameProperty);
            set => SetValue(TargetZoomPanelNameProperty, value); // dependency property
        }

        
        /// <summary>
        /// The name of the TargetZoomPanel zoom panel whose zooming will be changed by the button clicks. 
        /// If the TargetZoomPanelName is set the TargetZoomPanelName will be initialized in the ZoomPanelNavigator loaded procedure.
        /// </summary>
        public static readonly DependencyProperty TargetZoomPanelNameProperty =
            DependencyProperty.Register("TargetZoomPanelName", typeof(string), typeof(ZoomPanelNavigator),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnTargetZoomPanelNameChanged));

        private static void OnTargetZoomPanelNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var zoomPanelNavigator = (ZoomPanelNavigator)d;    
            // FindName looks the name up in this navigator's name scope. A name that is not found,
            // or that belongs to something other than a ZoomPanel, leaves TargetZoomPanel
            // unchanged.
            var newTargetZoomPanel = zoomPanelNavigator.FindName(zoomPanelNavigator.TargetZoomPanelName) as ZoomPanel;

            if (newTargetZoomPanel != null && zoomPanelNavigator.TargetZoomPanel != newTargetZoomPanel)
                zoomPanelNavigator.TargetZoomPanel = newTargetZoomPanel;
        }
        

        /// <summary>
        /// Gets or sets IsAutoZoomPanelFindingEnabled. 
        /// </summary>
        public bool IsAutoZoomPanelFindingEnabled
        {
            get => (bool)GetValue(IsAutoZoomPanelFindingEnabledProperty);
            set => SetValue(IsAutoZoomPanelFindingEnabledProperty, value); // dependency property
        }

        /// <summary>
        /// If IsAutoZoomPanelFindingEnabled is enabled and TargetZoomPanel is not yet set the TargetZoomPanel will be searched by walking through the visual control tree.
        /// The default value is true.
        /// </summary>
        public static readonly DependencyProperty IsAutoZoomPanelFindingEnabledProperty =
            DependencyProperty.Register("IsAutoZoomPanelFindingEnabled", typeof(bool), typeof(ZoomPanelNavigator),
            new FrameworkPropertyMetadata(true));

        

        /// <summary>
        /// Gets or sets Orientation. 
        /// </summary>
        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value); // dependency property
        }

        // DP
        /// <summary>
        /// Identifies the Orientation dependency property.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ZoomPanelNavigator),
            new FrameworkPropertyMetadata(Orientation.Vertical));


        /// <summary>
        /// Gets or sets ZoomFactor. 
        /// </summary>
        public double ZoomFactor
        {
            get => (double)GetValue(ZoomFactorProperty);
            set => SetValue(ZoomFactorProperty, value); // dependency property
        }

        /// <summary>
        /// Gets or sets the ZoomFactor. 
        /// </summary>
        public static readonly DependencyProperty ZoomFactorProperty =
            DependencyProperty.Register("ZoomFactor", typeof(double), typeof(ZoomPanelNavigator),
            new FrameworkPropertyMetadata(1.0, OnZoomFactorChanged, OnZoomFactorCoerce));

        
        private static void OnZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var newZoomFactor = (double)e.NewValue;
            
            var zoomPanelNavigator = d as ZoomPanelNavigator;

            // While _updatingZoomFactor is set, the change came from the slider itself, so the
            // slider is not moved again.
            if (!zoomPanelNavigator._updatingZoomFactor && zoomPanelNavigator.UsedNavigationSlider != null)
            {
                zoomPanelNavigator._updatingSlider = true;
                zoomPanelNavigator.UpdateSliderPosition(newZoomFactor);
                zoomPanelNavigator._updatingSlider = false;
            }
            
            if (zoomPanelNavigator._targetZoomPanel != null)
            {
                // With snap-to-tick on, SetZoom is used, and otherwise SetZoomNow. A maintainer
                // changing either path should check what the two ZoomPanel calls do.
                if (zoomPanelNavigator.IsSnapToTickEnabled)
                    zoomPanelNavigator._targetZoomPanel.SetZoom(newZoomFactor);
                else
                    zoomPanelNavigator._targetZoomPanel.SetZoomNow(newZoomFactor);
            }
        }

        /// <summary>
        /// Clamps ZoomFactor to [MinZoomFactor, MaxZoomFactor], for example 7.0 becomes 5.0 with
        /// the default limits. While the slider is pushing a value, the value passes through
        /// unchanged, although GetUsedZoomFactorValueFromSliderValue has already clamped it.
        /// </summary>
        private static object OnZoomFactorCoerce(DependencyObject d, object baseValue)
        {
            double value = (double)baseValue;

            var zoomPanelNavigator = d as ZoomPanelNavigator;

            // this is used to prevent overriding provided zoom factor when the slider is moved
            if (zoomPanelNavigator._updatingZoomFactor)
                return baseValue;


            if (value < zoomPanelNavigator.MinZoomFactor)
                return zoomPanelNavigator.MinZoomFactor;

            if (value > zoomPanelNavigator.MaxZoomFactor)
                return zoomPanelNavigator.MaxZoomFactor;

            return value;
        }

        /// <summary>
        /// Get or sets MinZoomFactor.
        /// </summary>
        public double MinZoomFactor
        {
            get => (double)GetValue(MinZoomFactorProperty);
            set => SetValue(MinZoomFactorProperty, value);
        }

        /// <summary>
        /// Get or sets MinZoomFactor.
        /// </summary>
        public static readonly DependencyProperty MinZoomFactorProperty =
            DependencyProperty.Register("MinZoomFactor", typeof(double), typeof(ZoomPanelNavigator),
                new FrameworkPropertyMetadata(1.0, OnMinZoomFactorChanged));

        
        private static void OnMinZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var newMinZoomFactor = (double)e.NewValue;

            var zoomPanelNavigator = d as ZoomPanelNavigator;

            // MinZoomFactor must stay strictly below MaxZoomFactor, so raising both limits above
            // the current max has to set MaxZoomFactor first. The check runs in the changed
            // callback, so the new value is already stored when it throws.
            if (newMinZoomFactor >= zoomPanelNavigator.MaxZoomFactor)
                throw new ArgumentOutOfRangeException($"MinZoomFactor ({newMinZoomFactor:0.0}) must be smaller than MaxZoomFactor ({zoomPanelNavigator.MaxZoomFactor:0.0})!");

            // Pulls ZoomFactor up into the new range before the panel limits and slider are
            // refreshed, so those steps use a value inside the range.
            if (zoomPanelNavigator.ZoomFactor < newMinZoomFactor)
                zoomPanelNavigator.ZoomFactor = newMinZoomFactor;

            if (zoomPanelNavigator.IsZoomPanelLimitedToMinMaxZoomFactors)
                zoomPanelNavigator.UpdateZoomPanelLimits(newMinZoomFactor, zoomPanelNavigator.MaxZoomFactor, true);

            
            // The slider follows the new limits; the flag keeps that move from being taken as the
            // user's.
            zoomPanelNavigator._updatingSlider = true;
            zoomPanelNavigator.UpdateSliderPosition();
            zoomPanelNavigator._updatingSlider = false;
            zoomPanelNavigator.UpdateSliderTicks();
        }


        /// <summary>
        /// Get or sets MaxZoomFactor.
        /// </summary>
        public double MaxZoomFactor
        {
            get => (double)GetValue(MaxZoomFactorProperty);
            set => SetValue(MaxZoomFactorProperty, value);
        }

        /// <summary>
        /// Get or sets MaxZoomFactor.
        /// </summary>
        public static readonly DependencyProperty MaxZoomFactorProperty =
            DependencyProperty.Register("MaxZoomFactor", typeof(double), typeof(ZoomPanelNavigator),
                new FrameworkPropertyMetadata(5.0, OnMaxZoomFactorChanged));

        
        private static void OnMaxZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var newMaxZoomFactor = (double)e.NewValue;

            var zoomPanelNavigator = d as ZoomPanelNavigator;

            // Mirror of the MinZoomFactor rule: MaxZoomFactor must stay strictly above
            // MinZoomFactor, so lowering both limits has to set MinZoomFactor first.
            if (newMaxZoomFactor <= zoomPanelNavigator.MinZoomFactor)
                throw new ArgumentOutOfRangeException($"MaxZoomFactor ({newMaxZoomFactor:0.0}) must be larger than MinZoomFactor ({zoomPanelNavigator.MinZoomFactor:0.0})!");

            if (zoomPanelNavigator.ZoomFactor > newMaxZoomFactor)
                zoomPanelNavigator.ZoomFactor = newMaxZoomFactor;

            if (zoomPanelNavigator.IsZoomPanelLimitedToMinMaxZoomFactors)
                zoomPanelNavigator.UpdateZoomPanelLimits(zoomPanelNavigator.MinZoomFactor, newMaxZoomFactor, true);

            // The slider follows the new limits; the flag keeps that move from being taken as the
            // user's.
            zoomPanelNavigator._updatingSlider = true;
            zoomPanelNavigator.UpdateSliderPosition();
            zoomPanelNavigator._updatingSlider = false;
            zoomPanelNavigator.UpdateSliderTicks();
        }


        /// <summary>
        ///  Gets or sets a value indicating whether this <see cref="NavigationCircle" /> is visible.
        /// The default value is <see cref="Visibility.Visible" />.
        /// </summary>
        public Visibility NavigationCircleVisibility
        {
            get => (Visibility)GetValue(NavigationCircleVisibilityProperty);
            set => SetValue(NavigationCircleVisibilityProperty, value);
        }

        public static readonly DependencyProperty NavigationCircleVisibilityProperty =
            DependencyProperty.Register("NavigationCircleVisibility", typeof(Visibility), typeof(ZoomPanelNavigator),
            new FrameworkPropertyMetadata(Visibility.Visible));



        /// <summary>
        ///  Gets or sets a value indicating whether this <see cref="NavigationSlider" /> is visible.
        /// The default value is <see cref="Visibility.Visible" />.
        /// </summary>
        public Visibility NavigationSliderVisibility
        {
            get => (Visibility)GetValue(NavigationSliderVisibilityProperty);
            set => SetValue(NavigationSliderVisibilityProperty, value);
        }

        public static readonly DependencyProperty NavigationSliderVisibilityProperty =
            DependencyProperty.Register("NavigationSliderVisibility", typeof(Visibility), typeof(ZoomPanelNavigator),
            new FrameworkPropertyMetadata(Visibility.Visible));

        

        /// <summary>
        /// Gets or sets if slider's values ticks will be aligned with the moves in the ZoomPanel.
        /// </summary>
        public bool IsSnapToTickEnabled
        {
            get => (bool)GetValue(IsSnapToTickEnabledProperty);
            set => SetValue(IsSnapToTickEnabledProperty, value);
        }

        /// <summary>
        /// IsSnapToTickEnabled Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsSnapToTickEnabledProperty =
            DependencyProperty.Register("IsSnapToTickEnabled", typeof(bool), typeof(ZoomPanelNavigator),
            new FrameworkPropertyMetadata(false));


        public bool IsZoomPanelLimitedToMinMaxZoomFactors
        {
            get => (bool)GetValue(IsZoomPanelLimitedToMinMaxZoomFactorsProperty);
            set => SetValue(IsZoomPanelLimitedToMinMaxZoomFactorsProperty, value);
        }

        public static readonly DependencyProperty IsZoomPanelLimitedToMinMaxZoomFactorsProperty =
            DependencyProperty.Register("IsZoomPanelLimitedToMinMaxZoomFactors", typeof(bool), typeof(ZoomPanelNavigator),
            new FrameworkPropertyMetadata(true, OnIsZoomPanelLimitedToMinMaxZoomFactorsChanged));

        private static void OnIsZoomPanelLimitedToMinMaxZoomFactorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var isZoomPanelLimitedToMinMaxZoomFactors = (bool)e.NewValue;

            var zoomPanelNavigator = d as ZoomPanelNavigator;

            // Toggling the limit flag applies the current limits to the panel, or removes them.
            if (zoomPanelNavigator.TargetZoomPanel != null)
                zoomPanelNavigator.UpdateZoomPanelLimits(zoomPanelNavigator.MinZoomFactor, zoomPanelNavigator.MaxZoomFactor, isZoomPanelLimitedToMinMaxZoomFactors);
        }


        // -----------------------------------------------------------------
        public delegate void NavigatorSliderValueChangedRoutedEventHandler(object sender, NavigatorSliderValueChangedRoutedEventArgs e);

        /// <summary>
        /// NavigatorSliderValueChanged Routed Event
        /// </summary>
        public event NavigatorSliderValueChangedRoutedEventHandler NavigatorSliderValueChanged
        {
            add { AddHandler(NavigatorSliderValueChangedEvent, value); }
            remove { RemoveHandler(NavigatorSliderValueChangedEvent, value); }
        }

        /// <summary>
        /// NavigatorSliderValueChanged Routed Event
        /// </summary>
        public static readonly RoutedEvent NavigatorSliderValueChangedEvent = EventManager.RegisterRoutedEvent("NavigatorSliderValueChanged", RoutingStrategy.Bubble, typeof(NavigatorSliderValueChangedRoutedEventHandler), typeof(ZoomPanelNavigator));
#endregion

        /// <summary>
        /// Optional overrides for the slider/zoom mapping. When one is set it replaces the built-in
        /// curve, but its result is still clamped to the zoom limits or to the slider range.
        /// </summary>
        public delegate double ZoomFactorCalculatorDelegate(double value);

        /// <summary>
        /// Delegate to set ZoomFactorCalculatorFromSliderValueDelegate
        /// </summary>
        public ZoomFactorCalculatorDelegate CalculateZoomFactorFromSliderValue;

        /// <summary>
        /// Delegate to set SliderValueCalculatorFromZoomFactorDelegate
        /// </summary>
        public ZoomFactorCalculatorDelegate CalculateSliderValueFromZoomFactor;


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ZoomPanel _targetZoomPanel;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _updatingZoomFactor;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _updatingSlider;

        /// <summary>
        /// This constructor is placed after all the property definitions to ensure all property default values are assigned correctly when designer is used.
        /// </summary>
        public ZoomPanelNavigator()
        {
            // The target panel is resolved on Loaded, because name lookup and the tree walk need
            // the control to be placed in its tree.
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Resolution order: an explicit TargetZoomPanel wins, then TargetZoomPanelName, then
            // the automatic search, which runs only if IsAutoZoomPanelFindingEnabled is set.
            if (TargetZoomPanel == null)
            {
                if (!String.IsNullOrEmpty(TargetZoomPanelName))
                    TargetZoomPanel = this.FindName(TargetZoomPanelName) as ZoomPanel;

                if (TargetZoomPanel == null && IsAutoZoomPanelFindingEnabled)
                    TargetZoomPanel = FindZoomPanel();
            }

            SetNavigationCircleCommandTarget(TargetZoomPanel);
            UpdateSliderPosition();
            UpdateSliderTicks();
        }


        static ZoomPanelNavigator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ZoomPanelNavigator), new FrameworkPropertyMetadata(typeof(ZoomPanelNavigator)));
        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.UsedNavigationCircle   = base.GetTemplateChild("PART_NavigationCircle") as NavigationCircle;
            this.UsedNavigationSlider   = base.GetTemplateChild("PART_NavigationSlider") as NavigationSlider;

            if (UsedNavigationSlider != null)
            {
                // Slider positions are fixed to 0..100. The built-in mapping converts these to and
                // from a normalized 0..1 position, and TickFrequency is recalculated later by
                // UpdateSliderTicks.
                UsedNavigationSlider.Minimum = 0;
                UsedNavigationSlider.Maximum = 100;
                UsedNavigationSlider.Value = 50;

                UsedNavigationSlider.SmallChange = 5;
                UsedNavigationSlider.LargeChange = 20;
                UsedNavigationSlider.TickFrequency = 20;

                UsedNavigationSlider.ValueChanged += HandleNavigationSliderValueChanged;
            }
        }



        /// <summary>
        /// This method is called when TargetZoomPanel is not set.
        /// </summary>
        protected virtual ZoomPanel FindZoomPanel()
        {
            ZoomPanel foundZoomPanel = null;

            // Any failure while searching is treated as "no panel found", so loading never fails
            // because of the search.
            try
            {
                var rootElement = ZoomPanelFinder.FindRootElement(this);

                if (rootElement != null)
                    foundZoomPanel = ZoomPanelFinder.FindZoomPanelInTree(rootElement);
            }
            catch
            {
                // In some cases finding ZoomPanel can raise exception (for example when a Window is opened as modeless, ...)

                foundZoomPanel = null;
            }

            return foundZoomPanel;
        }


        protected void UpdateSliderPosition()
        {
            UpdateSliderPosition(this.ZoomFactor);
        }

        protected void UpdateSliderPosition(double zoomFactor)
        {
            if (UsedNavigationSlider == null)
                return;

            var newValue = GetUsedSliderValueFromZoomFactor(zoomFactor);

            // Writes the slider value only when it differs, so no ValueChanged event is raised
            // needlessly.
            if (UsedNavigationSlider.Value != newValue)
                UsedNavigationSlider.Value = newValue;
        }

        protected virtual void UpdateSliderTicks()
        {
            if (UsedNavigationSlider == null)
                return;

            double range = GetWholeZoomFactorRange();
            // Places one tick per unit of the whole zoom range. With Min 1 and Max 5, the range is
            // 4, so a tick falls every 25 slider units.
            UsedNavigationSlider.TickFrequency = 100.0 / range;
        }

        protected virtual double GetZoomFactorFromSliderValue(double sliderValue)
        {
            // The _navigationSlider.Value changes from 0 to 100
            // We must calculate both zoom from 1.0 to maxZoom as well as from minZoom to 1.0
            // We must make sure that 1.0 is in the centr of all the slider

            double zoomFactor;

            double navigationSliderPosition; // will be from 0 to 1; 0.5 is in the middle of the panel when both max and min zoom are positive

            if (UsedNavigationSlider != null)
                navigationSliderPosition = (sliderValue - this.UsedNavigationSlider.Minimum) / (this.UsedNavigationSlider.Maximum - this.UsedNavigationSlider.Minimum);
            else
                navigationSliderPosition = sliderValue / 100;


            // When 1.0 is not strictly inside the limits, the mapping is linear. For example, with
            // Min 1 and Max 5, slider position 0.5 gives 3.0.
            if (MinZoomFactor >= 1.0 || MaxZoomFactor <= 1.0)
            {
                // Nothing to do - just calculate from MinZoomFactor and MaxZoomFactor
                zoomFactor = (navigationSliderPosition * (MaxZoomFactor - MinZoomFactor)) + MinZoomFactor;
            }
            else
            {
                // When more than half of the slider is taken by decreasing the zoom factor then
                // a correction must be made because decreasing the zoom factor needs to be exponential
                double fullRange = GetWholeZoomFactorRange();

                // Fraction of the slider given to zooming out, which is also the position of zoom
                // 1.0. With Min 0.25 and Max 3, the full range is 3 + 4 - 2 = 5 and this fraction
                // is (5 - 2) / 5 = 0.6, so zoom 1.0 sits at slider value 60.
                double lessZoomSliderPosition = (fullRange - (this.MaxZoomFactor - 1)) * (1 / fullRange); 

                if (navigationSliderPosition >= lessZoomSliderPosition)
                {
                    // ZoomPanel is above 1.0 zoom factor

                    // to bin this calculation the navigationSliderPosition from lessZoomSliderPosition to 1.0 in zoomFactor
                    double normalizedSliderPosition = (navigationSliderPosition - lessZoomSliderPosition) / (1.0 - lessZoomSliderPosition);

                    // Above the split the mapping is linear from 1.0 to Max. With the numbers
                    // above, position 0.8 gives normalized 0.5, which is zoom 2.0.
                    zoomFactor = (normalizedSliderPosition * (MaxZoomFactor - 1.0)) + 1.0;
                }
                else
                {
                    // ZoomPanel is below 1.0 zoom factor
                    double zoomRange = fullRange - (this.MaxZoomFactor- 1);

                    // To get the correct dimension in between zoomFactor 1.0 and minZoomFactor we first calculate the normalized slider position between 0 and 1 as if the zoom factor is between 1/1.0 and 1/minZoomFactor (instead of between 1.0 and minZoomFactor)
                    double lessZoomSliderNormalizedPosition = navigationSliderPosition / lessZoomSliderPosition;

                    // Below the split the mapping is linear in 1/zoom. With the numbers above,
                    // position 0.3 gives 0.5 here, then 3 - 1.5 + 1 = 2.5, so the zoom is 0.4.
                    // Position 0 gives 1/4 = 0.25, the minimum.
                    double zoomFactorNormalizedFromOneToMinOne = zoomRange - lessZoomSliderNormalizedPosition * zoomRange + 1;

                    zoomFactor = 1 / zoomFactorNormalizedFromOneToMinOne;
                }
            }

            return zoomFactor;
        }

        protected virtual double GetSliderValueFromZoomFactor(double zoomFactor)
        {
            double navigationSliderPosition;
            double sliderValue;

            if (MinZoomFactor >= 1.0 || MaxZoomFactor <= 1.0)
            {
                // Nothing to do - just calculate from MinZoomFactor and MaxZoomFactor
                navigationSliderPosition = (zoomFactor - MinZoomFactor) / (MaxZoomFactor - MinZoomFactor);
            }
            else
            {
                // When more than half of the slider is taken by decreasing the zoom factor then
                // a correction must be made because decreasing the zoom factor needs to be exponential
                double fullRange = GetWholeZoomFactorRange();

                double lessZoomSliderPosition = (fullRange - (this.MaxZoomFactor - 1)) * (1 / fullRange); 

                if (zoomFactor >= 1.0)
                {
                    // ZoomFactor above 1.0 zoom factor
                    double normalizedSlider = ((zoomFactor - 1) / (MaxZoomFactor - 1)) * (1 - lessZoomSliderPosition) + lessZoomSliderPosition;
                    navigationSliderPosition = normalizedSlider;
                }
                else
                {
                    // ZoomPanel is below 1.0 zoom factor
                    
                    // To get the correct dimension in between zoomFactor 1.0 and minZoomFactor we first calculate the normalized slider position between 0 and 1 as if the zoom factor is between 1/1.0 and 1/minZoomFactor (instead of between 1.0 and minZoomFactor)

                    double zoomRange = fullRange - (this.MaxZoomFactor - 1);

                    // Inverse of the zoom-out branch. Zoom 0.4 gives a ratio of 1.5, then (3 -
                    // 1.5) / 3 × 0.6 = 0.3, which is slider value 30.
                    var zoomRatio = 1 / zoomFactor - 1;
                    
                    navigationSliderPosition = ((zoomRange - zoomRatio) / zoomRange) * lessZoomSliderPosition;
                }
            }

            // Now we have the normalized slider position between 0 and 1 - we stretch it to the actual usedu _navigationSlider.Minimum to _navigationSlider.Maximum
            if (UsedNavigationSlider != null)
                sliderValue = navigationSliderPosition * (this.UsedNavigationSlider.Maximum - this.UsedNavigationSlider.Minimum) + this.UsedNavigationSlider.Minimum;
            else
                sliderValue = navigationSliderPosition * 100;

            return sliderValue;
        }

        // From - to with the MinZoomFactor - MaxZoomFactor
        private double GetWholeZoomFactorRange()
        {
            double range;
            
            if (MinZoomFactor >= 1.0)
            {
                range = (MaxZoomFactor - MinZoomFactor);
            }
            else if (MaxZoomFactor <= 1.0)
            {
                // When both limits are at or below 1.0, the range is measured in 1/zoom. For
                // example, Min 0.25 and Max 0.5 give 4 - 2 = 2.
                range = (1.0 / MinZoomFactor) - (1.0 / MaxZoomFactor);
            }
            else
            {
                // From 1.0 to 1.0 to max is positive values
                double positiveValue = MaxZoomFactor;

                // From 1.0 to min is negative value so 1/MinZoomFactor provides positive values that needs to be added
                double negativeValue = 1 / MinZoomFactor;

                // From 1.0 to 1.0 is double counted - so we need to subtract 2
                range = positiveValue + negativeValue - 2;
            }

            return range;
        }

        private void ZoomPanel_ViewboxChanged(object sender, ViewboxChangedRoutedEventArgs e)
        {
            if (this.UsedNavigationSlider == null)
                return;

            // Syncs the slider to zoom changes made on the panel itself, for example by mouse or
            // by command, while stopping that slider change from being fed back as a new
            // ZoomFactor.
            _updatingSlider = true;

            var zoomFactor = _targetZoomPanel.GetZoomFactor(e.NewViewboxValue);
            UsedNavigationSlider.Value = GetUsedSliderValueFromZoomFactor(zoomFactor);

            _updatingSlider = false;
        }


        private void HandleNavigationSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Ignores changes made before the control has loaded, and changes the navigator made
            // itself, such as the 50 set in OnApplyTemplate.
            if (!this.IsLoaded || _updatingSlider)
                return;

            // calculate what is the zoomFactor for current slider position
            var newZoomFactor = GetUsedZoomFactorValueFromSliderValue(e.NewValue);


            var sliderValueChangedArgs = new NavigatorSliderValueChangedRoutedEventArgs(e.OldValue, e.NewValue, this.ZoomFactor, newZoomFactor);
            // Listeners may replace NewZoomFactor in the event args. The value read back from the
            // args is the one that gets applied.
            RaiseEvent(sliderValueChangedArgs);


            // if new zoom factor is changed then notify the dependency property
            if (sliderValueChangedArgs.NewZoomFactor != this.ZoomFactor)
            {
                // With this flag set, the slider is not repositioned from the slider's own value,
                // and coercion is skipped.
                _updatingZoomFactor = true;
                this.ZoomFactor = sliderValueChangedArgs.NewZoomFactor;
                _updatingZoomFactor = false;
            }
        }


        private void UpdateZoomPanelLimits(double minZoomFactor, double maxZoomFactor, bool isZoomPanelLimitedToMinMaxZoomFactors)
        {
            if (TargetZoomPanel == null)
                return;

            if (isZoomPanelLimitedToMinMaxZoomFactors)
            {
                // The minimum zoom gives the largest viewbox, which becomes the outer limit. The
                // maximum zoom gives the smallest viewbox, which becomes the minimum size. Both
                // are centred at the relative point (0.5, 0.5).
                var minZoomViewBox = TargetZoomPanel.GetViewboxFromCenterAndZoomFactor(new Point(0.5, 0.5), ZoomPanel.CenterPositionUnitsType.Relative, minZoomFactor);
                var maxZoomViewbox = TargetZoomPanel.GetViewboxFromCenterAndZoomFactor(new Point(0.5, 0.5), ZoomPanel.CenterPositionUnitsType.Relative, maxZoomFactor);

                TargetZoomPanel.ViewboxMinSize = maxZoomViewbox.Size;
                TargetZoomPanel.ViewboxLimits  = minZoomViewBox;
                TargetZoomPanel.IsViewboxLimited = true;
            }
            else
            {
                TargetZoomPanel.IsViewboxLimited = false;
            }
        }

        private double GetUsedZoomFactorValueFromSliderValue(double sliderValue)
        {
            var zoomFactor = CalculateZoomFactorFromSliderValue?.Invoke(sliderValue) ?? GetZoomFactorFromSliderValue(sliderValue);

            if (zoomFactor < this.MinZoomFactor)
                zoomFactor = this.MinZoomFactor;

            if (zoomFactor > this.MaxZoomFactor)
                zoomFactor = this.MaxZoomFactor;

            return zoomFactor;
        }

        private double GetUsedSliderValueFromZoomFactor(double zoomFactor)
        {
            var sliderValue = CalculateSliderValueFromZoomFactor?.Invoke(zoomFactor) ?? GetSliderValueFromZoomFactor(zoomFactor);
            
            if (UsedNavigationSlider != null)
            {
                if (sliderValue < this.UsedNavigationSlider.Minimum)
                    sliderValue = this.UsedNavigationSlider.Minimum;

                if (sliderValue > this.UsedNavigationSlider.Maximum)
                    sliderValue = this.UsedNavigationSlider.Maximum;
            }

            return sliderValue;
        }
    }
}

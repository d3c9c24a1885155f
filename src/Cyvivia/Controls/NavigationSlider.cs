using System;
using System.Windows;
using Cyvivia.Common.ZoomPanel;

namespace Cyvivia.Controls
{
    /// <summary>
    /// These template parts are declared so that designers and styles know what a custom template
    /// is expected to supply. No code in this class looks them up by name.
    /// </summary>
    [TemplatePart(Name = "PART_Border", Type = typeof(System.Windows.Shapes.Rectangle))]
    [TemplatePart(Name = "PART_BottomTick", Type = typeof(System.Windows.Controls.Primitives.TickBar))]
    [TemplatePart(Name = "PART_Track", Type = typeof(System.Windows.Controls.Primitives.Track))]
    [TemplatePart(Name = "PART_Thumb", Type = typeof(System.Windows.Controls.Primitives.Thumb))]
    [TemplatePart(Name = "PART_IncreaseRepeatButton", Type = typeof(System.Windows.Controls.Primitives.RepeatButton))]
    [TemplatePart(Name = "PART_DecreaseRepeatButton", Type = typeof(System.Windows.Controls.Primitives.RepeatButton))]
    public class NavigationSlider : System.Windows.Controls.Slider
    {
        static NavigationSlider()
        {
            // Points the default style key at this type, so the theme style for NavigationSlider
            // is used instead of the plain Slider style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationSlider),
                                                     new System.Windows.FrameworkPropertyMetadata(typeof(NavigationSlider)));
        }

        public override void OnApplyTemplate()
        {
            // We need to add common zoom panel resources manually because we cannot use
            //    <ResourceDictionary Source="pack://application:,,,/Cyvivia.Common;component/Themes/ZoomPanel/CommonResources.xaml" />
            // because we get the error "A resource with the name 'ZoomPanelVerticalNavigator_Slider'" has already been added to the dictionary."
            // this is probably because CommonResources.xaml is also added in ZoomPanel/ZoomPanel.xaml.

            // PS: we need to use Instance object in order to preserve static resources between instances
            var commonResources = CommonNavigationResources.Instance;

            Resources.MergedDictionaries.Add(commonResources._resources);

            // The common resources are merged before the base call, so resource lookups made while
            // the template is applied can already find them.
            base.OnApplyTemplate();
        }
    }
}

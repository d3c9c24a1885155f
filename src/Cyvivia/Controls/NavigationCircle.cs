using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Cyvivia.Common.ZoomPanel;

namespace Cyvivia.Controls
{
    /// <summary>
    /// Circle of five buttons used by ZoomPanelNavigator: the center button resets the zoom and
    /// the arrow buttons move the content. The buttons carry ZoomPanel's commands; the navigator
    /// sets their CommandTarget to its target panel.
    /// </summary>
    [TemplatePart(Name = "PART_CenterButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_LeftButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_RightButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_UpButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_DownButton", Type = typeof(ButtonBase))]
    public class NavigationCircle : Control
    {
        public ButtonBase CenterButton { get; private set; }
        public ButtonBase LeftButton { get; private set; }
        public ButtonBase RightButton { get; private set; }
        public ButtonBase UpButton { get; private set; }
        public ButtonBase DownButton { get; private set; }

        static NavigationCircle()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationCircle), new FrameworkPropertyMetadata(typeof(NavigationCircle)));
        }

        public override void OnApplyTemplate()
        {
            // The template uses the resources that it shares with NavigationSlider.
            Resources.MergedDictionaries.Add(CommonNavigationResources.Instance._resources);

            base.OnApplyTemplate();

            CenterButton = GetTemplateChild("PART_CenterButton") as ButtonBase;
            LeftButton   = GetTemplateChild("PART_LeftButton") as ButtonBase;
            RightButton  = GetTemplateChild("PART_RightButton") as ButtonBase;
            UpButton     = GetTemplateChild("PART_UpButton") as ButtonBase;
            DownButton   = GetTemplateChild("PART_DownButton") as ButtonBase;
        }
    }
}

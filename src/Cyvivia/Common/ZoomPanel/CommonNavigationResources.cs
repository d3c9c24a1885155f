using System;
using System.Windows;

namespace Cyvivia.Common.ZoomPanel
{
    /// <summary>
    /// Holds the resources that the navigation templates share (Themes/ZoomPanel/CommonResources.xaml),
    /// loaded once per process.
    /// </summary>
    internal class CommonNavigationResources
    {
        private static CommonNavigationResources _instance;

        /// <summary>
        /// The shared instance; the resources are loaded when it is first used.
        /// </summary>
        public static CommonNavigationResources Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new CommonNavigationResources();

                return _instance;
            }
        }

        internal readonly ResourceDictionary _resources;

        private CommonNavigationResources()
        {
            _resources = new ResourceDictionary()
            {
                Source = new Uri("/Cyvivia.Controls.ZoomPanel;component/Themes/ZoomPanel/CommonResources.xaml", UriKind.Relative)
            };
        }
    }
}

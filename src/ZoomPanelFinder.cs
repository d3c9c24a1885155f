using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Cyvivia.Controls;

static class ZoomPanelFinder
{
    /// <summary>
    /// Searches only through Content and direct Panel children, recursing as it goes. Elements of
    /// other types, for example a Border or an ItemsControl, end the search on that branch. A null
    /// start returns null, and the first panel found wins.
    /// </summary>
    public static ZoomPanel FindZoomPanelInTree(object startElement)
    {
        ZoomPanel foundZoomPanel = null;

        // Find the zoom panel that is placed in the visual tree of the rootFrameworkElement
        if (startElement is ZoomPanel)
        {
            foundZoomPanel = startElement as ZoomPanel;
        }
        else if (startElement is ContentControl)
        {
            foundZoomPanel = (FindZoomPanelInTree(((ContentControl)startElement).Content));
        }
        else if (startElement is Page)
        {
            foundZoomPanel = (FindZoomPanelInTree(((Page)startElement).Content));
        }
        else if (startElement is Panel)
        {
            // we walk through panel children (and do not use visual tree because it is about 6-times faster) - children are only direct children without whole visual tree
            foreach (var childElement in (startElement as Panel).Children)
            {
                foundZoomPanel = FindZoomPanelInTree(childElement);
                if (foundZoomPanel != null)
                    break;
            }
        }

        return foundZoomPanel;
    }

    public static FrameworkElement FindRootElement(FrameworkElement frameworkElement)
    {
        FrameworkElement mainFrameworkElement;

        // The designer hosts the control in its own root types, which are matched by type name, so
        // a different root is searched for at design time.
        if (DesignerProperties.GetIsInDesignMode(frameworkElement))
        {
            // In design mode walk in parent tree (from the current element to the top most parent that is DesignTimeWindow or ArtboardBorder)

            mainFrameworkElement = FindDesignTimeRoot(frameworkElement);
        }
        else
        {
            // In runtime mode walk in parent tree (from the current element to the first parent that is UserControl, Window or Page)

            mainFrameworkElement = FindRuntimeRoot(frameworkElement);
        }

        return mainFrameworkElement;
    }

    public static FrameworkElement FindDesignTimeRoot(FrameworkElement frameworkElement)
    {
        FrameworkElement mainFrameworkElement;

        string parentTypeName = null;

        if (frameworkElement == null)
            return null;

        // walk in parent tree (from the current element to the top most parent that is DesignTimeWindow or ArtboardBorder)
        mainFrameworkElement = frameworkElement;

        while (mainFrameworkElement != null)
        {
            var mainFrameworkElementParent = mainFrameworkElement.Parent;
            // Stops just below a designer host, or at the topmost element that has a logical
            // parent. The element itself is returned when it has no parent.
            if (mainFrameworkElementParent == null)
                break;

            parentTypeName = mainFrameworkElementParent.GetType().Name;
            
            if (parentTypeName == "DesignTimeWindow" || parentTypeName == "ArtboardBorder")
                break;

            // A parent that is not a FrameworkElement ends the walk with null.
            mainFrameworkElement = mainFrameworkElement.Parent as FrameworkElement;
        }


        return mainFrameworkElement;
    }

    public static FrameworkElement FindRuntimeRoot(FrameworkElement frameworkElement)
    {
        FrameworkElement mainFrameworkElement = frameworkElement;

        while (mainFrameworkElement != null)
        {
            // Stops at the nearest UserControl, Window or Page. If none is found in the logical
            // parents, the result is null, and no search follows.
            if (mainFrameworkElement is UserControl || mainFrameworkElement is Window || mainFrameworkElement is Page)
                break;

            mainFrameworkElement = mainFrameworkElement.Parent as FrameworkElement;
        }

        return mainFrameworkElement;
    }
}

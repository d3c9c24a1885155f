using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Cyvivia.Common.ZoomPanel;

internal static class RectGeometry
{
    /// <summary>
    /// The corners may be given in any order. For example, (10,40) and (30,0) give
    /// Rect(10,0,20,40).
    /// </summary>
    public static Rect RectFromPoints(System.Windows.Point point1, System.Windows.Point point2)
    {
        double left = Math.Min(point1.X, point2.X);
        double top = Math.Min(point1.Y, point2.Y);

        double width = Math.Abs(point2.X - point1.X);
        double height = Math.Abs(point2.Y - point1.Y);

        return new Rect(left, top, width, height);
    }

    /// <summary>
    /// Zero-sized rects count as invalid here, as do NaN and infinite values. An empty Rect
    /// therefore fails this check.
    /// </summary>
    public static bool IsValidRect(System.Windows.Rect windowsRect)
    {
        return IsFiniteNumber(windowsRect.X) && IsFiniteNumber(windowsRect.Y) &&
               IsFiniteNumber(windowsRect.Width) && IsFiniteNumber(windowsRect.Height) &&
               windowsRect.Width > 0 && windowsRect.Height > 0;
    }

    public static bool IsValidSize(System.Windows.Size windowsSize)
    {
        return AreValidDimensions(windowsSize.Width, windowsSize.Height);
    }

    public static bool AreValidDimensions(double width, double height)
    {
        return IsFiniteNumber(width) &&
               IsFiniteNumber(height) &&
               width > 0 && height > 0;
    }

    /// <summary>
    /// A value is finite only if it is neither NaN nor positive or negative infinity.
    /// </summary>
    public static bool IsFiniteNumber(double doubleToTest)
    {
        return !double.IsInfinity(doubleToTest) && !double.IsNaN(doubleToTest);
    }

    /// <summary>
    /// Returns a Rect that represents the size and position of rect when it is uniformly stretched and centered inside a container with containerSize.
    /// </summary>
    /// <param name="rect">Rect to stretch</param>
    /// <param name="containerSize">Container size</param>
    public static System.Windows.Rect ComputeUniformFit(System.Windows.Rect rect, Size containerSize)
    {
        return ComputeStretchedRect(rect, containerSize, Stretch.Uniform, StretchDirection.Both);
    }

    /// <summary>
    /// Returns a Rect that represents the size and position of rect when it is stretched with the specified Stretch value and centered inside a container with containerSize.
    /// </summary>
    /// <param name="rect">Rect to stretch</param>
    /// <param name="containerSize">Container size</param>
    /// <param name="stretch">Stretch</param>
    /// <param name="stretchDirection">Stretch direction</param>
    public static System.Windows.Rect ComputeStretchedRect(System.Windows.Rect rect, Size containerSize, Stretch stretch, StretchDirection stretchDirection)
    {
        double scaleX;
        double scaleY;
        CalculateStretchFactors(containerSize, rect.Size, stretch, stretchDirection, out scaleX, out scaleY);

        var newWidth  = rect.Width  * scaleX;
        var newHeight = rect.Height * scaleY;

        // The result is centred in the container, and the original rect.X and rect.Y are ignored.
        // For example, a 100x50 rect fitted uniformly into 400x400 scales by 4 to 400x200 at
        // (0,100).
        return new System.Windows.Rect((containerSize.Width - newWidth) / 2, 
                                       (containerSize.Height - newHeight) / 2, 
                                       newWidth, 
                                       newHeight);
    }

    public static System.Windows.Rect ScaleRectForZoom(System.Windows.Rect rect, double zoomFactor)
    {
        var windowsRect = rect;

        windowsRect.X *= zoomFactor;
        windowsRect.Y *= zoomFactor;
        windowsRect.Width *= zoomFactor;
        windowsRect.Height *= zoomFactor;

        return windowsRect;
    }

    /// <summary>
    /// Helper method that calculates image (windows visual tree) width and height factor
    /// </summary>
    /// <param name="outsideSize">Container size</param>
    /// <param name="insideSize">Content Size</param>
    /// <param name="stretch">Stretch</param>
    /// <param name="stretchDirection">Stretch direction</param>
    /// <param name="scaleX">output result</param>
    /// <param name="scaleY">output result</param>
    public static void CalculateStretchFactors(Size outsideSize, Size insideSize,
                                               Stretch stretch, StretchDirection stretchDirection,
                                               out double scaleX, out double scaleY)
    {
        if (stretch == Stretch.None)
        {
            scaleX = 1.0;
            scaleY = 1.0;
        }
        else
        {
            // A zero content width or height gives an infinite scale, or NaN when the container
            // side is also zero. Callers can use IsValidSize beforehand.
            scaleX = outsideSize.Width / insideSize.Width;
            scaleY = outsideSize.Height / insideSize.Height;

            switch (stretch)
            {
                case Stretch.Uniform:
                    // Uniform uses the smaller factor so that the whole content fits. For example,
                    // 400/100 and 400/50 give min(4, 8) = 4.
                    double minimum = scaleX < scaleY ? scaleX : scaleY;
                    scaleX = scaleY = minimum;
                    break;
                case Stretch.UniformToFill:
                    // UniformToFill uses the larger factor so that the container is fully covered,
                    // and the content may overflow on the other axis.
                    double maximum = scaleX > scaleY ? scaleX : scaleY;
                    scaleX = scaleY = maximum;
                    break;
                case Stretch.Fill:
                    // Nothing to do since we already calculated raw scaleX and scaleY
                    break;
            }

            // The direction clamp is applied after the stretch mode. DownOnly caps both factors at
            // 1, so content that is already smaller than the container keeps its size.
            switch (stretchDirection)
            {
                case StretchDirection.UpOnly:
                    if (scaleX < 1.0)
                        scaleX = 1.0;
                    if (scaleY < 1.0)
                        scaleY = 1.0;
                    break;
                case StretchDirection.DownOnly:
                    if (scaleX > 1.0)
                        scaleX = 1.0;
                    if (scaleY > 1.0)
                        scaleY = 1.0;
                    break;
                case StretchDirection.Both:
                    // Nothing to do since we already calculated raw scaleX an scalY
                    break;
            }
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Cyvivia.Controls
{
    /// <summary>
    /// Base of the mini maps: shows the picture of MapImageElement fitted uniformly and a rectangle
    /// over the part of it given by GetViewboxForClipRectangle. While CurrentIsMovingViewboxEnabled,
    /// the rectangle can be dragged; the drag moves Viewbox and raises ViewboxChanged.
    /// </summary>
    [TemplatePart(Name = "PART_MapGrid", Type = typeof(Panel))]
    [TemplatePart(Name = "PART_MapImage", Type = typeof(Shape))]
    [TemplatePart(Name = "PART_ViewboxRectangle", Type = typeof(Rectangle))]
    public class BaseMiniMap : Control
    {
        /// <summary>
        /// Viewbox shown before a target is loaded: an empty rect, so no rectangle is drawn.
        /// </summary>
        public static readonly Rect DEFAULT_VIEWBOX = Rect.Empty;

        protected static Cursor panCursor;

        /// <summary>
        /// The rectangle that shows the viewbox; null until the template is applied.
        /// </summary>
        protected Rectangle strokeRectangle;

        private Panel _mapGrid;
        private readonly VisualBrush _mapBrush;
        private Rect _viewbox = ViewboxEx.DefaultViewbox;
        private bool? _isMovingViewboxEnabled;

        private Point _dragStartPosition;
        private Rect _dragStartViewbox;

        static BaseMiniMap()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseMiniMap), new FrameworkPropertyMetadata(typeof(BaseMiniMap)));

            panCursor = new Cursor(typeof(BaseMiniMap).Assembly.GetManifestResourceStream("Cyvivia.Controls.Resources.Cursors.PanCursor.cur"));
        }

        public BaseMiniMap()
        {
            // The brush shows the element at its desired size (the size ViewboxEx gives it), so
            // map-relative units are the same as the content-relative units of a viewbox.
            _mapBrush = new VisualBrush() { Stretch = Stretch.Uniform, ViewboxUnits = BrushMappingMode.Absolute };

            SizeChanged += (sender, e) => UpdateRectangle();
        }

        #region Public properties

        /// <summary>
        /// Gets or sets the visible part of the map content in relative units (0 0 1 1 is the whole map).
        /// </summary>
        public Rect Viewbox
        {
            get { return _viewbox; }
            set
            {
                _viewbox = value;
                UpdateRectangle();
            }
        }

        /// <summary>
        /// Occurs when the user moves the viewbox by dragging the rectangle.
        /// </summary>
        public event ZoomPanel.ViewboxChangedRoutedEventHandler ViewboxChanged;

        public static readonly DependencyProperty ViewboxRotationAngleProperty = DependencyProperty.Register("ViewboxRotationAngle", typeof(double), typeof(BaseMiniMap),
            new FrameworkPropertyMetadata(0.0, (d, e) => ((BaseMiniMap)d).UpdateRectangle()));

        /// <summary>
        /// Gets or sets the angle in degrees by which the viewed content is rotated; the rectangle is drawn rotated back by it.
        /// </summary>
        public double ViewboxRotationAngle
        {
            get { return (double)GetValue(ViewboxRotationAngleProperty); }
            set { SetValue(ViewboxRotationAngleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the element whose picture is shown as the map.
        /// </summary>
        public UIElement MapImageElement
        {
            get { return _mapBrush.Visual as UIElement; }
            set
            {
                _mapBrush.Visual = value;
                UpdateRectangle();
            }
        }

        /// <summary>
        /// Gets or sets if the rectangle can be dragged: null uses the default of the mini map, true enables and false disables dragging.
        /// </summary>
        public bool? IsMovingViewboxEnabled
        {
            get { return _isMovingViewboxEnabled; }
            set
            {
                _isMovingViewboxEnabled = value;
                UpdateRectangleMouseEvents();
            }
        }

        #endregion

        /// <summary>
        /// Gets if the rectangle can be dragged now.
        /// </summary>
        protected virtual bool CurrentIsMovingViewboxEnabled
        {
            get { return IsMovingViewboxEnabled != false; }
        }

        /// <summary>
        /// Returns the rect, in map-relative units, where the rectangle is drawn.
        /// </summary>
        protected virtual Rect GetViewboxForClipRectangle()
        {
            return Viewbox;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _mapGrid = GetTemplateChild("PART_MapGrid") as Panel;
            strokeRectangle = GetTemplateChild("PART_ViewboxRectangle") as Rectangle;

            var mapImage = GetTemplateChild("PART_MapImage") as Shape;
            if (mapImage != null)
                mapImage.Fill = _mapBrush;

            UpdateRectangleMouseEvents();
            UpdateRectangle();
        }

        /// <summary>
        /// Returns where the map content is drawn inside the map grid, or Rect.Empty when there is nothing to draw.
        /// </summary>
        private Rect GetMapRect()
        {
            if (_mapGrid == null || MapImageElement == null || !RectGeometry.IsValidSize(MapImageElement.DesiredSize))
                return Rect.Empty;

            return RectGeometry.ComputeUniformFit(new Rect(MapImageElement.DesiredSize), _mapGrid.RenderSize);
        }

        /// <summary>
        /// Places strokeRectangle over GetViewboxForClipRectangle on the map, or hides it when there is no valid rect.
        /// </summary>
        protected void UpdateRectangle()
        {
            if (strokeRectangle == null)
                return;

            var mapRect = GetMapRect();
            var viewbox = GetViewboxForClipRectangle();

            if (RectGeometry.IsValidRect(mapRect))
                _mapBrush.Viewbox = new Rect(MapImageElement.DesiredSize);

            if (!RectGeometry.IsValidRect(mapRect) || !RectGeometry.IsValidRect(viewbox))
            {
                strokeRectangle.Visibility = Visibility.Hidden;
                return;
            }

            Canvas.SetLeft(strokeRectangle, mapRect.X + viewbox.X * mapRect.Width);
            Canvas.SetTop(strokeRectangle, mapRect.Y + viewbox.Y * mapRect.Height);
            strokeRectangle.Width = viewbox.Width * mapRect.Width;
            strokeRectangle.Height = viewbox.Height * mapRect.Height;

            // The content is rotated around the viewbox center, so on the unrotated map the
            // visible area is the rect turned back by the same angle around its center.
            strokeRectangle.RenderTransform = new RotateTransform(-ViewboxRotationAngle);
            strokeRectangle.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Attaches dragging of strokeRectangle while CurrentIsMovingViewboxEnabled and detaches it otherwise.
        /// </summary>
        protected void UpdateRectangleMouseEvents()
        {
            if (strokeRectangle == null)
                return;

            strokeRectangle.MouseLeftButtonDown -= OnStrokeRectangleMouseLeftButtonDown;
            strokeRectangle.MouseMove -= OnStrokeRectangleMouseMove;
            strokeRectangle.MouseLeftButtonUp -= OnStrokeRectangleMouseLeftButtonUp;

            if (CurrentIsMovingViewboxEnabled)
            {
                strokeRectangle.MouseLeftButtonDown += OnStrokeRectangleMouseLeftButtonDown;
                strokeRectangle.MouseMove += OnStrokeRectangleMouseMove;
                strokeRectangle.MouseLeftButtonUp += OnStrokeRectangleMouseLeftButtonUp;

                strokeRectangle.Cursor = panCursor;
            }
            else
            {
                strokeRectangle.ReleaseMouseCapture();
                strokeRectangle.Cursor = null;
            }
        }

        private void OnStrokeRectangleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Without a valid viewbox there is nothing to move.
            if (!RectGeometry.IsValidRect(Viewbox))
                return;

            _dragStartPosition = e.GetPosition(_mapGrid);
            _dragStartViewbox = Viewbox;

            strokeRectangle.CaptureMouse();
            e.Handled = true;
        }

        private void OnStrokeRectangleMouseMove(object sender, MouseEventArgs e)
        {
            var mapRect = GetMapRect();

            if (!strokeRectangle.IsMouseCaptured || !RectGeometry.IsValidRect(mapRect))
                return;

            // The drag distance is converted to map-relative units: dragging over the whole
            // width of the map moves the viewbox by 1.
            var dragVector = e.GetPosition(_mapGrid) - _dragStartPosition;

            var oldViewbox = Viewbox;
            var newViewbox = new Rect(_dragStartViewbox.X + dragVector.X / mapRect.Width,
                                      _dragStartViewbox.Y + dragVector.Y / mapRect.Height,
                                      _dragStartViewbox.Width,
                                      _dragStartViewbox.Height);

            if (newViewbox == oldViewbox)
                return;

            Viewbox = newViewbox;

            ViewboxChanged?.Invoke(this, new ViewboxChangedRoutedEventArgs(oldViewbox, newViewbox));
        }

        private void OnStrokeRectangleMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            strokeRectangle.ReleaseMouseCapture();
        }
    }
}

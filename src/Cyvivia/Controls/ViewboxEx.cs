using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Cyvivia.Controls
{
    /// <summary>
    /// Represents a ViewboxEx, which takes a single child and scales it to fill or fit into the
    /// available space.
    /// </summary>
    /// <remarks>
    /// Two properties in ViewboxEx govern the transformation of the content: <see cref="Viewbox"/> and
    /// <see cref="RotationAngle"/>. <see cref="Viewbox"/> governs how much of the <see cref="Child"/>
    /// will be visible after the ViewBox is done applying scale, and <see cref="RotationAngle"/> lets  you
    /// rotate the entire contents of ViewboxEx by N degrees.
    /// </remarks>
    public class ViewboxEx : Decorator, IScrollInfo
    {
        /// <summary>Defines the default Rect for the Viewbox.</summary>
        public static readonly Rect DefaultViewbox = new Rect(0, 0, 1, 1);

        /// <summary>Identifies the StretchDirection dependency property.</summary>
        /// <returns>The identifier for the StretchDirection dependency property.</returns>
        public static readonly DependencyProperty StretchDirectionProperty = DependencyProperty.Register("StretchDirection", typeof(StretchDirection), typeof(ViewboxEx), new FrameworkPropertyMetadata(StretchDirection.Both, FrameworkPropertyMetadataOptions.AffectsMeasure), new ValidateValueCallback(ViewboxEx.IsValidStretchDirection));

        /// <summary>Identifies the Stretch dependency property.</summary>
        /// <returns>The identifier for the Stretch dependency property.</returns>
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(ViewboxEx), new FrameworkPropertyMetadata(Stretch.Uniform, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>Identifies the Viewbox dependency property.</summary>
        /// <returns>The identifier for the Viewbox dependency property.</returns>
        public static readonly DependencyProperty ViewboxProperty = DependencyProperty.Register("Viewbox", typeof(Rect), typeof(ViewboxEx), new FrameworkPropertyMetadata(ViewboxEx.DefaultViewbox, FrameworkPropertyMetadataOptions.AffectsMeasure), new ValidateValueCallback(ViewboxEx.IsValidViewbox));

        /// <summary>Identifies the ViewboxUnits dependency property.</summary>
        /// <returns>The identifier for the ViewboxUnits dependency property.</returns>
        public static readonly DependencyProperty ViewboxUnitsProperty = DependencyProperty.Register("ViewboxUnits", typeof(BrushMappingMode), typeof(ViewboxEx), new FrameworkPropertyMetadata(BrushMappingMode.RelativeToBoundingBox, FrameworkPropertyMetadataOptions.AffectsMeasure), new ValidateValueCallback(ViewboxEx.IsValidViewboxUnits));

        /// <summary>Identifies the RotationAngle dependency property.</summary>
        public static readonly DependencyProperty RotationAngleProperty = DependencyProperty.Register("RotationAngle", typeof(double), typeof(ViewboxEx), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Gets or sets the System.Windows.Controls.StretchDirection, which determines
        /// how scaling is applied to the contents of a ViewboxEx.
        /// </summary>
        [Category("Misc"), Browsable(true), Bindable(true), Description("Gets or sets the System.Windows.Controls.StretchDirection, which determines how scaling is applied to the contents of a ViewboxEx.")]
        public StretchDirection StretchDirection
        {
            get => (StretchDirection)this.GetValue(ViewboxEx.StretchDirectionProperty);
            set => this.SetValue(ViewboxEx.StretchDirectionProperty, value);
        }

        private static bool IsValidStretchDirection(object value)
        {
            StretchDirection stretchDirection = (StretchDirection)value;
            return stretchDirection == StretchDirection.Both || stretchDirection == StretchDirection.DownOnly || stretchDirection == StretchDirection.UpOnly;
        }

        /// <summary>
        /// Gets or sets the ViewboxEx System.Windows.Media.Stretch mode, which determines 
        /// how content fits into the available space.
        /// </summary>
        [Category("Misc"), Browsable(true), Bindable(true), Description("Gets or sets the ViewboxEx\u00A0System.Windows.Media.Stretch mode, which determines how content fits into the available space.")]
        public Stretch Stretch
        {
            get => (Stretch)this.GetValue(ViewboxEx.StretchProperty);
            set => this.SetValue(ViewboxEx.StretchProperty, value);
        }

        /// <summary>
        /// Gets or sets the box as Rect that determines which part of the the contents of a ViewboxEx
        /// is shown.
        /// </summary>
        [Category("Misc"), Browsable(true), Bindable(true), Description("Gets or sets the box as Rect that determines which part of the the contents of a ViewboxEx is shown.")]
        public Rect Viewbox
        {
            get => (Rect)this.GetValue(ViewboxEx.ViewboxProperty);
            set => this.SetValue(ViewboxEx.ViewboxProperty, value);
        }

        private static bool IsValidViewbox(object value)
        {
            return value is Rect && RectGeometry.IsValidRect((Rect)value);
        }

        /// <summary>
        /// Specifies the coordinate system used by Viewbox property
        /// Default value is BrushMappingMode.RelativeToBoundingBox.
        /// </summary>
        [Category("Misc"), Browsable(true), Bindable(true), Description("Specifies the coordinate system used by Viewbox property Default value is BrushMappingMode.RelativeToBoundingBox.")]
        public BrushMappingMode ViewboxUnits
        {
            get => (BrushMappingMode)this.GetValue(ViewboxEx.ViewboxUnitsProperty);
            set => this.SetValue(ViewboxEx.ViewboxUnitsProperty, value);
        }

        /// <summary>
        /// Gets or sets the rotation angle in degress, which determines the angle with witch the content of the
        /// ZoomPanel is rotated around the center of the ZoomPanel.
        /// </summary>
        [Category("Misc"), Browsable(true), Bindable(true), Description("Gets or sets the rotation angle in degress, which determines the angle with witch the content of the ZoomPanel is rotated around the center of the ZoomPanel.")]
        public double RotationAngle
        {
            get => (double)this.GetValue(ViewboxEx.RotationAngleProperty);
            set => this.SetValue(ViewboxEx.RotationAngleProperty, value);
        }

        /// <summary>
        /// Occurs when the actual Viewbox changes
        /// </summary>
        public event ActualViewboxChangedEventHandler ActualViewboxChanged;

        /// <summary>
        /// Represents the method that will handle the ActualViewboxChanged event of a ViewboxEx control.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">Event data for the event.</param>
        public delegate void ActualViewboxChangedEventHandler(object sender, ActualViewboxChangedEventArgs e);

        private void OnActualViewboxChanged(Rect oldViewbox, Rect newViewbox)
        {
            if (this.ActualViewboxChanged == null)
                return;
            this.ActualViewboxChanged(this, new ActualViewboxChangedEventArgs(oldViewbox, newViewbox));
        }

        /// <summary>Constructs a new instance of ViewboxEx.</summary>
        public ViewboxEx()
        {
        }

        /// <summary>
        /// When overridden in a derived class, returns child <see cref="T:System.Windows.Media.Visual"/> at the specified index position.
        /// </summary>
        /// <returns>
        /// Returns System.Windows.Media.Visual.  The child <see cref="T:System.Windows.Media.Visual"/> at the specified index
        /// position.
        /// </returns>
        /// <param name="index">The zero-based index of the FrameworkContentElement whose System.Windows.Media.Visual
        /// to retrieve.</param>
        /// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="index"/> is less than
        /// zero or greater than or equal to
        /// <see cref="P:System.Windows.Media.VisualTreeHelper.GetChildrenCount(System.Windows.DependencyObject)"/>.</exception>
        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
                throw new ArgumentOutOfRangeException(nameof(index), index, "Out of range");
            return this.ContentContainer;
        }

        private static bool IsValidViewboxUnits(object value)
        {
            BrushMappingMode brushMappingMode = (BrushMappingMode)value;
            return brushMappingMode == BrushMappingMode.Absolute || brushMappingMode == BrushMappingMode.RelativeToBoundingBox;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private UIElement ChildElement
        {
            get
            {
                VisualCollection children = this.ContentContainer.Children;
                return children.Count != 0 ? children[0] as UIElement : null;
            }
            set
            {
                VisualCollection children = this.ContentContainer.Children;
                // The container holds at most one visual, so any previous child is cleared before
                // the new one is added.
                if (children.Count != 0)
                    children.Clear();
                children.Add(value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ContainerVisual containerVisual;

        /// <summary>
        /// Bounds of the transformed child (without rotation).
        /// </summary>
        protected Rect childBounds;

        private Rect actualViewbox;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ScrollViewer scrollOwner;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Transform ContentTransform
        {
            get => this.ContentContainer.Transform;
            set => this.ContentContainer.Transform = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ContainerVisual ContentContainer
        {
            get
            {
                if (this.containerVisual == null)
                {
                    this.containerVisual = new ContainerVisual();
                    // The container is created lazily and registered once as the only visual
                    // child. VisualChildrenCount is always 1 even with no Child, which
                    // GetVisualChild relies on.
                    this.AddVisualChild(this.containerVisual);
                }
                return this.containerVisual;
            }
        }

        /// <summary>
        /// Gets the number of child elements in the object of type <see cref="T:System.Windows.Media.VisualCollection"/>.
        /// </summary>
        /// <returns>
        /// An integer that represents the number of child elements in the visual collection.
        /// </returns>
        protected override int VisualChildrenCount => 1;

        /// <summary>
        /// Gets the Viewbox expressed as a ratio of the desired size of the child.
        /// </summary>
        public Rect GetRelativeViewbox()
        {
            Rect rect;
            if (this.ChildElement != null)
            {
                Size desiredSize = this.ChildElement.DesiredSize;
                rect = this.GetRelativeViewboxRect(desiredSize, this.Viewbox);
            }
            else
                rect = ViewboxEx.DefaultViewbox;
            
            return rect;
        }

        /// <summary>Gets or sets the single child of a ViewboxEx.</summary>
        /// <returns>The child element being hosted.  The default is null.</returns>
        public override UIElement Child
        {
            get => this.ChildElement;
            set
            {
                UIElement child = this.ChildElement;
                if (child == value)
                    return;
                // The old child's logical parent link must be removed before the visual swap, so
                // the element can be reparented elsewhere.
                this.RemoveLogicalChild(child);
                if (value != null)
                    this.AddLogicalChild(value);
                this.ChildElement = value;
                // A new child changes the desired size and transform, so layout must run again.
                this.InvalidateMeasure();
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Size lastArrangeSize;

        /// <summary>
        /// Gets the desired size of the ViewboxEx's content
        /// </summary>
        [Browsable(false)]
        public Size ContentSize
        {
            get => this.containerVisual != null && this.ChildElement != null ? this.ChildElement.DesiredSize : new Size(0.0, 0.0);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Size extentSize = new Size(1.0, 1.0);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Size viewportSize = new Size(1.0, 1.0);

        /// <summary>
        /// Gets the size of the ActualContentBounds.
        /// </summary>
        [Browsable(false)]
        public Size ActualContentSize => this.childBounds.Size;

        /// <summary>
        /// Gets the bounds of the transformed content (without rotation).
        /// </summary>
        [Browsable(false)]
        public Rect ActualContentBounds => this.childBounds;

        /// <summary>Gets a rectangle that represents the actual Viewbox.</summary>
        public Rect ActualViewbox => this.actualViewbox;

        /// <summary>Updates DesiredSize of the Viewbox.</summary>
        /// <param name="measureSize">The constraint size to measure against.</param>
        /// <returns>The desired size.</returns>
        protected override Size MeasureOverride(Size measureSize)
        {
            UIElement child = this.ChildElement;
            Size availableSize;
            if (child != null)
            {
                // The child is measured unconstrained so its natural size drives scaling; the
                // available size here does not limit it.
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                availableSize = child.DesiredSize;
            }
            else
                availableSize = new Size(0.0, 0.0);
            // An explicit Width or Height wins, then a finite constraint, then the child's natural
            // size. With no child and infinite constraints the result is 0x0.
            return this.CalculateDesiredSize(this.Width, this.Height, measureSize, availableSize);
        }

        /// <summary>Updates the transform on the Viewbox.</summary>
        /// <param name="arrangeSize">The computed size that is used to determine the final
        /// size of the ViewboxEx.</param>
        /// <returns>The size that this ViewboxEx element requires to arrange its content.</returns>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            this.lastArrangeSize = arrangeSize;
            Rect previousViewbox;
            Size contentSize;
            Size resultSize;
            UIElement child = this.ChildElement;
            // Capture the old value before any branch overwrites actualViewbox, so the change
            // event can report both old and new values.
            previousViewbox = this.actualViewbox;
            if (child != null && RectGeometry.IsValidSize(arrangeSize))
            {
                contentSize = child.DesiredSize;
                if (RectGeometry.IsValidSize(contentSize))
                {
                    this.ContentTransform = this.CreateContentTransform(this.Viewbox, arrangeSize, contentSize, this.RotationAngle);
                    child.Arrange(new Rect(new Point(), contentSize));
                    this.childBounds = this.GetContentBounds(this.ContentTransform);
                    // ActualViewbox is the arrange area expressed in units of the scaled content,
                    // ignoring rotation. Example: content bounds (-100,-50, 400x200) in a 200x100
                    // arrange area give (0.25, 0.25, 0.5, 0.5). A zero-width bound yields infinity
                    // or NaN here.
                    this.actualViewbox = new Rect(-this.childBounds.X / this.childBounds.Width, -this.childBounds.Y / this.childBounds.Height, this.lastArrangeSize.Width / this.childBounds.Width, this.lastArrangeSize.Height / this.childBounds.Height);
                    // The extent is measured after the transform and content bounds are set,
                    // because it unions childBounds with the arrange corner.
                    resultSize = this.CalculateExtentSize(arrangeSize);
                    // This must follow the actualViewbox assignment, because the scroll viewport
                    // and offset are copied from actualViewbox.
                    this.UpdateScrollInfo();
                }
                else
                {
                    this.ContentTransform = null;
                    // Content with an invalid desired size gets no transform, and the actual
                    // viewbox is reported as empty.
                    this.actualViewbox = Rect.Empty;
                    resultSize = new Size();
                }
            }
            else
            {
                resultSize = new Size();
                this.actualViewbox = Rect.Empty;
            }
            // Rect equality is by value, so the event fires only when the visible area really
            // changes. A change to or from Rect.Empty also counts.
            if (previousViewbox != this.actualViewbox)
                this.OnActualViewboxChanged(previousViewbox, this.actualViewbox);
            return resultSize;
        }

        internal Rect ComputeActualViewbox(Rect viewbox)
        {
            if (this.ChildElement == null)
                return ViewboxEx.DefaultViewbox;
            Size contentSize = this.ChildElement.DesiredSize;
            // Without a valid content size or a completed arrange there is nothing to map, so the
            // default full viewbox is returned.
            if (!RectGeometry.IsValidSize(contentSize) || !RectGeometry.IsValidSize(this.lastArrangeSize))
                return ViewboxEx.DefaultViewbox;
            Transform transform = this.CreateContentTransform(viewbox, this.lastArrangeSize, contentSize, this.RotationAngle);
            Rect rect = this.GetContentBounds(transform);
            return new Rect(-rect.X / rect.Width, -rect.Y / rect.Height, this.lastArrangeSize.Width / rect.Width, this.lastArrangeSize.Height / rect.Height);
        }

        internal Rect ComputeViewboxFromActual(Rect actualViewbox)
        {
            Size desiredContentSize = this.ChildElement.DesiredSize;
            // Inverse of the actualViewbox formula. The scaled content size is the arrange size
            // divided by the viewbox fraction. Example: arrange 200 wide with ActualViewbox width
            // 0.5 gives a scaled width of 400.
            double scaledWidth = this.lastArrangeSize.Width / actualViewbox.Width;
            double scaledHeight = this.lastArrangeSize.Height / actualViewbox.Height;
            // The content origin sits at minus scaled size times the relative offset, which
            // mirrors -childBounds.X / childBounds.Width in ArrangeOverride.
            Rect contentRect = new Rect(-scaledWidth * actualViewbox.X, -scaledHeight * actualViewbox.Y, scaledWidth, scaledHeight);
            double offsetX = contentRect.X;
            double offsetY = contentRect.Y;
            double scaleX = scaledWidth / desiredContentSize.Width;
            double scaleY = scaledHeight / desiredContentSize.Height;
            double height;
            double width;
            // With Stretch.None the scale comes only from the viewbox size, so the viewbox size is
            // the reciprocal of the scale.
            if (this.Stretch == Stretch.None)
            {
                width = 1.0 / scaleX;
                height = 1.0 / scaleY;
            }
            else
            {
                double contentAspectRatio = desiredContentSize.Width / desiredContentSize.Height;
                // Which axis limits a uniform fit depends on whether the arrange area is wider
                // than the content. Uniform takes the limiting axis, UniformToFill takes the
                // other, and both set width and height to the same relative value.
                if (this.lastArrangeSize.Width / this.lastArrangeSize.Height > contentAspectRatio)
                {
                    switch (this.Stretch)
                    {
                        case Stretch.UniformToFill:
                            width = actualViewbox.Width;
                            height = actualViewbox.Width;
                            break;

                        case Stretch.Fill:
                            width = actualViewbox.Width;
                            height = actualViewbox.Height;
                            break;

                        default:
                            width = actualViewbox.Height;
                            height = actualViewbox.Height;
                            break;
                    }
                }
                else
                {
                    switch (this.Stretch)
                    {
                        case Stretch.UniformToFill:
                            width = actualViewbox.Height;
                            height = actualViewbox.Height;
                            break;

                        case Stretch.Fill:
                            width = actualViewbox.Width;
                            height = actualViewbox.Height;
                            break;

                        default:
                            width = actualViewbox.Width;
                            height = actualViewbox.Width;
                            break;
                    }
                }
            }
            Point arrangeCenter = new Point(this.lastArrangeSize.Width / 2.0, this.lastArrangeSize.Height / 2.0);
            Point contentCenter = new Point(arrangeCenter.X - offsetX, arrangeCenter.Y - offsetY);
            Size size = new Size(desiredContentSize.Width * scaleX, desiredContentSize.Height * scaleY);
            // Center the recovered viewbox on the content point under the arrange center. This is
            // the inverse of the translation built in CreateTransform.
            double x = (contentCenter.X - width * size.Width / 2.0) / size.Width;
            double y = (contentCenter.Y - height * size.Height / 2.0) / size.Height;
            return new Rect(x, y, width, height);
        }

        internal Transform CreateContentTransform(Rect viewbox, Size arrangeSize, Size contentSize, double rotationAngle)
        {
            // Absolute viewboxes are converted to fractions of the content size, so the rest of
            // the math works only in relative units.
            Rect rect = this.GetRelativeViewboxRect(contentSize, viewbox);
            double scaleX;
            double scaleY;
            if (this.Stretch == Stretch.None)
            {
                scaleX = 1.0 / rect.Width;
                scaleY = 1.0 / rect.Height;
            }
            else
            {
                // The stretch is computed against the size of the viewbox region of the content,
                // not the whole content, so that region fills the arrange area.
                Size destinationSize = new Size(contentSize.Width * rect.Width, contentSize.Height * rect.Height);
                RectGeometry.CalculateStretchFactors(arrangeSize, destinationSize, this.Stretch, this.StretchDirection, out scaleX, out scaleY);
            }
            return this.CreateTransform(arrangeSize, contentSize, rect, scaleX, scaleY, rotationAngle);
        }

        private Size CalculateDesiredSize(double explicitWidth, double explicitHeight, Size constraint, Size contentSize)
        {
            double width;
            if (!double.IsNaN(explicitWidth))
                width = explicitWidth;
            else if (!double.IsNaN(constraint.Width) && !double.IsPositiveInfinity(constraint.Width))
                width = constraint.Width;
            else
                width = contentSize.Width;
            double height;
            if (!double.IsNaN(explicitHeight))
                height = explicitHeight;
            else if (!double.IsNaN(constraint.Height) && !double.IsPositiveInfinity(constraint.Height))
                height = constraint.Height;
            else
                height = contentSize.Height;
            return new Size(width, height);
        }

        private Rect GetRelativeViewboxRect(Size contentSize, Rect viewbox)
        {
            Rect rect;
            // An empty viewbox or empty content falls back to showing the whole content.
            if (viewbox.IsEmpty || contentSize.IsEmpty)
                rect = ViewboxEx.DefaultViewbox;
            else if (this.ViewboxUnits == BrushMappingMode.Absolute)
                rect = new Rect(viewbox.X / contentSize.Width, viewbox.Y / contentSize.Height, viewbox.Width / contentSize.Width, viewbox.Height / contentSize.Height);
            else
                rect = viewbox;
            return rect;
        }

        private Transform CreateTransform(Size arrangeSize, Size contentSize, Rect relativeViewbox, double scaleX, double scaleY, double rotationAngle)
        {
            Size size = new Size(contentSize.Width * scaleX, contentSize.Height * scaleY);
            Point arrangeCenter = new Point(arrangeSize.Width / 2.0, arrangeSize.Height / 2.0);
            // Center of the viewbox region in scaled content coordinates. Example: viewbox (0.25,
            // 0.25, 0.5, 0.5) on content scaled to 400x200 gives (200, 100).
            Point viewboxCenter = new Point(relativeViewbox.Left * size.Width + relativeViewbox.Width * size.Width / 2.0, relativeViewbox.Top * size.Height + relativeViewbox.Height * size.Height / 2.0);
            double x = arrangeCenter.X - viewboxCenter.X;
            double y = arrangeCenter.Y - viewboxCenter.Y;
            TransformGroup transformGroup = new TransformGroup();
            // The rotation is listed first and its center is divided by the scale, so it turns
            // around the viewbox center in unscaled content space before scaling and translation
            // apply.
            if (rotationAngle != 0.0)
                transformGroup.Children.Add(new RotateTransform(rotationAngle, viewboxCenter.X / scaleX, viewboxCenter.Y / scaleY));
            if (scaleX != 1.0 || scaleY != 1.0)
                transformGroup.Children.Add(new ScaleTransform(scaleX, scaleY));
            if (x != 0.0 || y != 0.0)
                transformGroup.Children.Add(new TranslateTransform(x, y));
            Transform transform;
            // Identity components are skipped. A null transform means no transform, and a lone
            // component is used directly instead of a group.
            if (transformGroup.Children.Count == 0)
                transform = null;
            else if (transformGroup.Children.Count == 1)
                transform = transformGroup.Children[0];
            else
                transform = transformGroup;
            return transform;
        }

        private Size CalculateExtentSize(Size arrangeSize)
        {
            // The extent covers both the content bounds and the arrange area's far corner. A
            // positive origin is added back so the gap before the content counts toward the
            // extent.
            Rect rect = Rect.Union(this.childBounds, new Point(arrangeSize.Width, arrangeSize.Height));
            double width;
            // Rect.Union with an empty childBounds can give infinite sizes, and those are reported
            // as 0.
            if (RectGeometry.IsFiniteNumber(rect.Width))
                width = rect.Width;
            else
                width = 0.0;
            double height;
            if (RectGeometry.IsFiniteNumber(rect.Height))
                height = rect.Height;
            else
                height = 0.0;
            if (rect.X > 0.0)
                width += rect.X;
            if (rect.Y > 0.0)
                height += rect.Y;
            return new Size(width, height);
        }

        internal Rect GetBoundsForViewbox(Rect viewbox, double rotationAngle)
        {
            Rect rect;
            UIElement child = this.ChildElement;
            if (child != null)
            {
                // This uses the current rendered size, not lastArrangeSize, so the result can
                // differ until the next arrange.
                Transform rectTransform = this.CreateContentTransform(viewbox, new Size(this.ActualWidth, this.ActualHeight), child.DesiredSize, rotationAngle);
                rect = this.GetContentBounds(rectTransform);
            }
            else
                rect = Rect.Empty;
            return rect;
        }

        internal Rect ComputeActualViewbox(Rect viewbox, double rotationAngle)
        {
            return this.ComputeActualViewbox(viewbox, this.lastArrangeSize, rotationAngle);
        }

        internal Rect ComputeActualViewbox(Rect viewbox, Size arrangeSize, double rotationAngle)
        {
            Rect rect;
            UIElement child = this.ChildElement;
            if (child != null)
            {
                Transform rectTransform = this.CreateContentTransform(viewbox, arrangeSize, child.DesiredSize, rotationAngle);
                Rect contentBounds = this.GetContentBounds(rectTransform);
                rect = new Rect(-contentBounds.X / contentBounds.Width, -contentBounds.Y / contentBounds.Height, arrangeSize.Width / contentBounds.Width, arrangeSize.Height / contentBounds.Height);
            } else
                rect = Rect.Empty;
            
            return rect;
        }

        private Rect GetContentBounds()
        {
            return this.GetContentBounds(this.ContentTransform);
        }

        private Rect GetContentBounds(Transform transform)
        {
            UIElement child = this.ChildElement;
            if (child == null)
                return Rect.Empty;
            Size desiredSize = child.DesiredSize;
            Point topLeft = new Point(0.0, 0.0);
            Point bottomRight = new Point(desiredSize.Width, desiredSize.Height);
            if (transform != null)
            {
                // Rotation is removed so that the bounds, ActualViewbox and scrolling follow the
                // unrotated scaled layout.
                Transform withoutRotation = this.RemoveRotation(transform);
                if (withoutRotation != null)
                {
                    topLeft = withoutRotation.Transform(topLeft);
                    bottomRight = withoutRotation.Transform(bottomRight);
                }
            }
            return new Rect(topLeft, bottomRight);
        }

        private Transform RemoveRotation(Transform transform)
        {
            Transform result;
            // The components are copied into a new group instead of being removed from the
            // existing one, so the applied transform keeps its rotation.
            if (transform is TransformGroup)
            {
                TransformGroup transformGroup = transform as TransformGroup;
                TransformGroup withoutRotation = new TransformGroup();
                foreach (Transform component in transformGroup.Children)
                {
                    if (!(component is RotateTransform))
                        withoutRotation.Children.Add(component);
                }
                result = withoutRotation;
            }
            else
                result = !(transform is RotateTransform) ? transform : null;
            return result;
        }

        /// <summary>
        /// Flag indicating whether horizontal scrolling is enabled
        /// </summary>
        public bool CanHorizontallyScroll { get => this.canHorizontallyScroll; set => this.canHorizontallyScroll = value; }

        /// <summary>
        /// Flag indicating whether vertical scrolling is enabled
        /// </summary>
        public bool CanVerticallyScroll { get => this.canVerticallyScroll; set => this.canVerticallyScroll = value; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool canHorizontallyScroll = true;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool canVerticallyScroll = true;

        /// <summary>Scroll viewport down by an increment.</summary>
        public void LineDown() => this.SetVerticalOffset(this.VerticalOffset + this.viewportSize.Height / 15.0);

        /// <summary>Scroll viewport left by an increment.</summary>
        public void LineLeft() => this.SetHorizontalOffset(this.HorizontalOffset - this.viewportSize.Width / 15.0);

        /// <summary>Scroll viewport right by an increment.</summary>
        public void LineRight() => this.SetHorizontalOffset(this.HorizontalOffset + this.viewportSize.Width / 15.0);

        /// <summary>Scroll viewport up by an increment.</summary>
        public void LineUp() => this.SetVerticalOffset(this.VerticalOffset - this.viewportSize.Height / 15.0);

        /// <summary>
        /// Returns the specified rectangle unchanged.
        /// </summary>
        /// <param name="visual">The child element that is made visible.</param>
        /// <param name="rectangle">The rectangle that identifies the coordinates of the content to make into view.</param>
        /// <returns>Returns the rectangle.</returns>
        public Rect MakeVisible(Visual visual, Rect rectangle) => rectangle;

        /// <summary>Does nothing.</summary>
        public void MouseWheelDown()
        {
        }

        /// <summary>Does nothing.</summary>
        public void MouseWheelLeft()
        {
        }

        /// <summary>Does nothing.</summary>
        public void MouseWheelRight()
        {
        }

        /// <summary>Does nothing.</summary>
        public void MouseWheelUp()
        {
        }

        /// <summary>Scroll viewport down by a page.</summary>
        public void PageDown() => this.SetVerticalOffset(this.VerticalOffset + this.viewportSize.Height);

        /// <summary>Scroll viewport left by a page.</summary>
        public void PageLeft() => this.SetHorizontalOffset(this.HorizontalOffset - this.viewportSize.Width);

        /// <summary>Scroll viewport right by a page.</summary>
        public void PageRight() => this.SetHorizontalOffset(this.HorizontalOffset + this.viewportSize.Width);

        /// <summary>Scroll viewport up by a page.</summary>
        public void PageUp() => this.SetVerticalOffset(this.VerticalOffset - this.viewportSize.Height);

        /// <summary>
        /// Scrolling support
        /// </summary>
        public ScrollViewer ScrollOwner { get => this.scrollOwner; set => this.scrollOwner = value; }

        /// <summary>Sets the horizontal offset to the specified value.</summary>
        /// <param name="offset">The offset to set.</param>
        public void SetHorizontalOffset(double offset)
        {
            // The offset is the left of the actual viewbox, which is centred on the viewbox, in
            // content-relative units; the viewbox X is taken from it and turned into ViewboxUnits.
            // Setting Viewbox triggers a measure, and the next arrange updates the scroll offset.
            Rect relativeViewbox = this.GetRelativeViewbox();
            this.Viewbox = new Rect((offset / this.ExtentWidth + (this.ViewportWidth - relativeViewbox.Width) / 2.0) * this.Viewbox.Width / relativeViewbox.Width, this.Viewbox.Y, this.Viewbox.Width, this.Viewbox.Height);
        }

        /// <summary>Sets the vertical offset to the specified value.</summary>
        /// <param name="offset">The offset to set.</param>
        public void SetVerticalOffset(double offset)
        {
            Rect relativeViewbox = this.GetRelativeViewbox();
            this.Viewbox = new Rect(this.Viewbox.X, (offset / this.ExtentHeight + (this.ViewportHeight - relativeViewbox.Height) / 2.0) * this.Viewbox.Height / relativeViewbox.Height, this.Viewbox.Width, this.Viewbox.Height);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Point scrollOffset;

        /// <summary>
        /// Gets the extent height
        /// </summary>
        public double ExtentHeight => this.extentSize.Height;

        /// <summary>
        /// Gets the extent width
        /// </summary>
        public double ExtentWidth => this.extentSize.Width;

        /// <summary>
        /// Gets the viewport height
        /// </summary>
        public double ViewportHeight => this.viewportSize.Height;

        /// <summary>
        /// Gets the viewport width
        /// </summary>
        public double ViewportWidth => this.viewportSize.Width;

        /// <summary>
        /// Gets the horizontal offset
        /// </summary>
        public double HorizontalOffset => this.scrollOffset.X;

        /// <summary>
        /// Gets the vertical offset
        /// </summary>
        public double VerticalOffset => this.scrollOffset.Y;

        private void UpdateScrollInfo()
        {
            // The scroll extent is always 1x1, so viewport and offset are fractions of the
            // content. This matches SetHorizontalOffset and SetVerticalOffset dividing by the
            // extent.
            var extent = new Size(1.0, 1.0);
            var offset = new Point(actualViewbox.X, actualViewbox.Y);
            var viewport = new Size(actualViewbox.Width, actualViewbox.Height);

            bool hasChanges = false;

            if (viewport != this.viewportSize)
            {
                this.viewportSize = viewport;
                hasChanges = true;
            }

            if (extent != this.extentSize)
            {
                this.extentSize = extent;
                hasChanges = true;
            }

            if (offset != this.scrollOffset)
            {
                this.scrollOffset = offset;
                hasChanges = true;
            }

            // Notify the scroll owner only on a real change, to avoid needless re-layout of its
            // scroll bars.
            if (this.scrollOwner != null && hasChanges)
                this.scrollOwner.InvalidateScrollInfo();
        }
    }
}

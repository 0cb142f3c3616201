/*
 * Maps content coordinates to the screen through one MatrixTransform, so that screen = (content −
 * offset) × scale. Measure lays the content out with no bound and records its natural size.
 * Arrange puts the transform on the child and records the viewport size. Every change to the scale
 * or to an offset rebuilds the matrix and asks the ScrollViewer to read the scroll values again.
 * The IScrollInfo positions are the offsets times the scale, so the scroll bars work in screen
 * pixels while the properties stay in content units; nothing clamps the offsets, so they may be
 * negative or run past the extent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ZoomPanCon
{
    /// <summary>
    /// Shows its content scaled by ContentScale, with the content point (ContentOffsetX,
    /// ContentOffsetY) at the top left of the viewport. Offsets are in content units. As the
    /// IScrollInfo of an enclosing ScrollViewer (CanContentScroll) it drives its scroll bars.
    /// </summary>
    public class ZoomAndPanControl : ContentControl, IScrollInfo
    {
        /// <summary>
        /// Screen pixels per line or wheel step, because it is added to the screen-unit offsets: at
        /// scale 2 one step moves 8 content units.
        /// </summary>
        private const double LineStep = 16;

        public static readonly DependencyProperty ContentScaleProperty = DependencyProperty.Register(
            "ContentScale", typeof(double), typeof(ZoomAndPanControl), new FrameworkPropertyMetadata(1.0, OnContentScaleChanged));

        public static readonly DependencyProperty ContentOffsetXProperty = DependencyProperty.Register(
            "ContentOffsetX", typeof(double), typeof(ZoomAndPanControl), new FrameworkPropertyMetadata(0.0, OnContentOffsetChanged));

        public static readonly DependencyProperty ContentOffsetYProperty = DependencyProperty.Register(
            "ContentOffsetY", typeof(double), typeof(ZoomAndPanControl), new FrameworkPropertyMetadata(0.0, OnContentOffsetChanged));

        /// <summary>
        /// One instance is shared: arrange assigns it to the child and UpdateTransform only
        /// replaces its Matrix, so the child follows each change without being given a new
        /// transform.
        /// </summary>
        private readonly MatrixTransform _contentTransform = new MatrixTransform();
        /// <summary>
        /// The arranged size in screen pixels, which stays zero until the first arrange, so the
        /// viewport sizes and the zoom focus read 0 before that.
        /// </summary>
        private Size _viewport;
        /// <summary>
        /// The content's desired size at scale 1. It is the base for the scaled extent and for
        /// MoveToCenter.
        /// </summary>
        private Size _unscaledExtent;

        public ZoomAndPanControl()
        {
            // Scaled or panned content reaches past the control's bounds, so drawing is clipped to
            // them.
            ClipToBounds = true;
        }

        public event EventHandler ContentScaleChanged;

        public double ContentScale
        {
            get { return (double)GetValue(ContentScaleProperty); }
            set { SetValue(ContentScaleProperty, value); }
        }

        public double ContentOffsetX
        {
            get { return (double)GetValue(ContentOffsetXProperty); }
            set { SetValue(ContentOffsetXProperty, value); }
        }

        public double ContentOffsetY
        {
            get { return (double)GetValue(ContentOffsetYProperty); }
            set { SetValue(ContentOffsetYProperty, value); }
        }

        /// <summary>
        /// For example, an 800-pixel viewport at scale 2 shows 400 content units; at scale 0 the
        /// division gives infinity.
        /// </summary>
        public double ContentViewportWidth => _viewport.Width / ContentScale;

        public double ContentViewportHeight => _viewport.Height / ContentScale;

        /// <summary>
        /// The content point at the centre of the viewport.
        /// </summary>
        public double ContentZoomFocusX => ContentOffsetX + ContentViewportWidth / 2;

        public double ContentZoomFocusY => ContentOffsetY + ContentViewportHeight / 2;

        /// <summary>
        /// Sets the scale, keeping the content point contentZoomFocus where it is on screen.
        /// </summary>
        public void ZoomAboutPoint(double newContentScale, Point contentZoomFocus)
        {
            // The focus's screen position is taken before the scale changes, because it must be
            // computed with the old scale and offset.
            double screenX = (contentZoomFocus.X - ContentOffsetX) * ContentScale;
            double screenY = (contentZoomFocus.Y - ContentOffsetY) * ContentScale;

            ContentScale = newContentScale;
            // Example: focus 100, offset 50, scale 1 gives screenX 50; at new scale 2 the offset
            // becomes 100 − 50/2 = 75, and (100 − 75) × 2 is 50 again. Each setter rebuilds the
            // matrix, so for a moment it pairs the new scale with the old offset.
            ContentOffsetX = contentZoomFocus.X - screenX / newContentScale;
            ContentOffsetY = contentZoomFocus.Y - screenY / newContentScale;
        }

        /// <summary>
        /// Centres the content in the viewport at the current scale.
        /// </summary>
        public void MoveToCenter()
        {
            // For example, content 1000 wide in a 400-unit viewport gives offset 300. Content
            // narrower than the viewport gives a negative offset, which leaves equal margins.
            ContentOffsetX = (_unscaledExtent.Width - ContentViewportWidth) / 2;
            ContentOffsetY = (_unscaledExtent.Height - ContentViewportHeight) / 2;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The content is measured unbounded: it is laid out at its own size and then scaled.
            _unscaledExtent = base.MeasureOverride(new Size(double.PositiveInfinity, double.PositiveInfinity));

            // Without a bound (no scrolling owner), the scaled content decides the size.
            return new Size(double.IsInfinity(constraint.Width) ? ExtentWidth : constraint.Width,
                            double.IsInfinity(constraint.Height) ? ExtentHeight : constraint.Height);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // The child is arranged at its natural size rather than at the bounds, so all scaling
            // comes from the transform.
            base.ArrangeOverride(_unscaledExtent);
            if (VisualChildrenCount > 0)
                ((UIElement)GetVisualChild(0)).RenderTransform = _contentTransform;

            _viewport = arrangeBounds;
            // The viewport may have changed size, so the ScrollViewer must read the sizes and
            // offsets again.
            ScrollOwner?.InvalidateScrollInfo();
            return arrangeBounds;
        }

        private void UpdateTransform()
        {
            double scale = ContentScale;
            // The translation −offset × scale puts the content point (ContentOffsetX,
            // ContentOffsetY) at the origin. For example, offset 75 at scale 2 shifts by −150, and
            // content point 100 lands at 200 − 150 = 50.
            _contentTransform.Matrix = new Matrix(scale, 0, 0, scale, -ContentOffsetX * scale, -ContentOffsetY * scale);
            ScrollOwner?.InvalidateScrollInfo();
        }

        private static void OnContentScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ZoomAndPanControl)d;
            control.UpdateTransform();
            // Raised after the transform is rebuilt, so handlers read consistent values. Offset
            // changes raise no event.
            control.ContentScaleChanged?.Invoke(control, EventArgs.Empty);
        }

        private static void OnContentOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ZoomAndPanControl)d).UpdateTransform();

        #region IScrollInfo
        // Scroll positions are the offsets in screen units; the extent is the scaled content.
        public bool CanVerticallyScroll { get; set; }
        public bool CanHorizontallyScroll { get; set; }
        /// <summary>
        /// The extent is the scaled content size, so it grows as the control zooms in and shrinks
        /// as it zooms out.
        /// </summary>
        public double ExtentWidth => _unscaledExtent.Width * ContentScale;
        public double ExtentHeight => _unscaledExtent.Height * ContentScale;
        public double ViewportWidth => _viewport.Width;
        public double ViewportHeight => _viewport.Height;
        public double HorizontalOffset => ContentOffsetX * ContentScale;
        public double VerticalOffset => ContentOffsetY * ContentScale;
        public ScrollViewer ScrollOwner { get; set; }

        /// <summary>
        /// Converts a screen offset back to content units: a scroll position of 300 at scale 2
        /// gives ContentOffsetX 150. The value is not clamped.
        /// </summary>
        public void SetHorizontalOffset(double offset) => ContentOffsetX = offset / ContentScale;
        public void SetVerticalOffset(double offset) => ContentOffsetY = offset / ContentScale;
        public void LineUp() => SetVerticalOffset(VerticalOffset - LineStep);
        public void LineDown() => SetVerticalOffset(VerticalOffset + LineStep);
        public void LineLeft() => SetHorizontalOffset(HorizontalOffset - LineStep);
        public void LineRight() => SetHorizontalOffset(HorizontalOffset + LineStep);
        /// <summary>
        /// A page is one viewport of screen pixels, which is ViewportHeight / ContentScale in
        /// content units.
        /// </summary>
        public void PageUp() => SetVerticalOffset(VerticalOffset - ViewportHeight);
        public void PageDown() => SetVerticalOffset(VerticalOffset + ViewportHeight);
        public void PageLeft() => SetHorizontalOffset(HorizontalOffset - ViewportWidth);
        public void PageRight() => SetHorizontalOffset(HorizontalOffset + ViewportWidth);
        public void MouseWheelUp() => LineUp();
        public void MouseWheelDown() => LineDown();
        public void MouseWheelLeft() => LineLeft();
        public void MouseWheelRight() => LineRight();
        /// <summary>
        /// Bringing an element into view leaves the offsets as they are; the rectangle is returned
        /// as given.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle) => rectangle;
        #endregion
    }
}

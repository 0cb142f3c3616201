/*
 * Shows a WriteableBitmap inside a ZoomAndPanControl, with two canvases sized to the image that
 * hold overlay shapes and overlay controls, plus text readouts for scale, rotation and the pixel
 * under the mouse. Changes to the dependency properties reach PropertyChangedCallback, which sizes
 * the canvases and refills the overlays; when an overlay value is an ObservableCollection, its
 * CollectionChanged events also redraw the matching canvas. Shape stroke thickness is divided by
 * the current content scale and corrected on each scale change through _oldScale, so strokes keep
 * a steady width on screen. A 100 ms timer refreshes the readouts on the UI dispatcher from the
 * last mouse position, and the mouse handlers pan by left-drag and zoom by wheel about points
 * mapped back through any RotateTransform.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Timers;
using ZoomPanCon;

namespace UI.Core.CustomControls
{
    /// <summary>
    /// 显示images
    /// </summary>
    public partial class SolmetorDisplay : UserControl, INotifyPropertyChanged
    {
        #region Fields
        private object m_LockData = new object();
        /// <summary>
        /// The content scale that overlay strokes were last divided by; it starts at 1 to match a
        /// fresh zoom control, and OnContentScaleChanged multiplies it back out before dividing by
        /// the new scale.
        /// </summary>
        private double _oldScale = 1;
        /// <summary>
        /// The last pointer position relative to canvas_display, written on every mouse move and
        /// read by the timer to build the pixel readout.
        /// </summary>
        private Point mousePoint;
        private string pixelCoordinate;

        private string displayScale;

        /// <summary>
        /// Each readout setter returns early on an equal value, and SetProperty then raises
        /// PropertyChanged under the property's own name through CallerMemberName, so bindings
        /// refresh only on a real change.
        /// </summary>
        public string DisplayScale
        {
            get { return displayScale; }
            set
            {
                if (displayScale == value)
                    return;

                SetProperty(ref displayScale, value);
            }
        }

        private string displayRotate;

        public string DisplayRotate
        {
            get { return displayRotate; }
            set
            {
                if (displayRotate == value)
                    return;

                SetProperty(ref displayRotate, value);
            }
        }
        public string PixelCoordinate
        {
            get { return pixelCoordinate; }
            set
            {
                if (pixelCoordinate == value)
                    return;

                SetProperty(ref pixelCoordinate, value);
            }
        }
        #endregion

        #region Dependency Property Methods
        /// <summary>
        /// InputImage uses the plain callback, while the other three properties below use
        /// OnCollectionPropertyChangedCallback; both paths end in PropertyChangedCallback, and the
        /// coerce callback passes every value through unchanged.
        /// </summary>
        public static readonly DependencyProperty InputImageProperty = DependencyProperty.Register(
            "InputImage", typeof(WriteableBitmap), typeof(SolmetorDisplay), new PropertyMetadata(null, OnPropertyChangedCallback, OnPropertyCoerceValueCallback));

        public WriteableBitmap InputImage
        {
            get { return (WriteableBitmap)GetValue(InputImageProperty); }
            set { SetValue(InputImageProperty, value); }
        }

        /// <summary>
        /// When the value is an ObservableCollection&lt;Shape&gt;, later adds, removes and moves
        /// redraw the shape canvas; any other enumerable is drawn once, when it is assigned.
        /// </summary>
        public static readonly DependencyProperty ShapeOverlaysProperty = DependencyProperty.Register("ShapeOverlays", typeof(IEnumerable<Shape>), typeof(SolmetorDisplay),
            new PropertyMetadata(null, OnCollectionPropertyChangedCallback, OnPropertyCoerceValueCallback));

        public IEnumerable<Shape> ShapeOverlays
        {
            get { return (IEnumerable<Shape>)GetValue(ShapeOverlaysProperty); }
            set { SetValue(ShapeOverlaysProperty, value); }
        }

        public static readonly DependencyProperty ControlOverlaysProperty = DependencyProperty.Register("ControlOverlays", typeof(IEnumerable<Control>), typeof(SolmetorDisplay),
            new PropertyMetadata(null, OnCollectionPropertyChangedCallback, OnPropertyCoerceValueCallback));

        public IEnumerable<Control> ControlOverlays
        {
            get { return (IEnumerable<Control>)GetValue(ControlOverlaysProperty); }
            set { SetValue(ControlOverlaysProperty, value); }
        }

        /// <summary>
        /// Applied as the LayoutTransform of canvas_display; its RotateTransform children drive the
        /// rotation readout, the fit calculation and the mapping of mouse points.
        /// </summary>
        public static readonly DependencyProperty LayoutTransformGroupProperty = DependencyProperty.Register("LayoutTransformGroup", typeof(TransformGroup), typeof(SolmetorDisplay),
            new PropertyMetadata(null, OnCollectionPropertyChangedCallback, OnPropertyCoerceValueCallback));

        public TransformGroup LayoutTransformGroup
        {
            get { return (TransformGroup)GetValue(LayoutTransformGroupProperty); }
            set { SetValue(LayoutTransformGroupProperty, value); }
        }

        /// <summary>
        /// Has no case in PropertyChangedCallback, so setting it only stores the value for
        /// bindings.
        /// </summary>
        public static readonly DependencyProperty FrameInfoProperty = DependencyProperty.Register("FrameInfo", typeof(string), typeof(SolmetorDisplay),
            new PropertyMetadata(null, OnCollectionPropertyChangedCallback, OnPropertyCoerceValueCallback));

        public string FrameInfo
        {
            get { return (string)GetValue(FrameInfoProperty); }
            set { SetValue(FrameInfoProperty, value); }
        }

        /// <summary>
        /// Read-only view of the zoom control's current scale; it raises no change notification.
        /// </summary>
        public double ZoompanScale { get { return zoomAndPanControl.ContentScale; } }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a worker thread, so all work is queued onto the
        /// application dispatcher before any UI element is touched; when Application.Current is
        /// null the tick is dropped.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (InputImage == null)
                    return;

                try
                {
                    // With ContentScale 1.5 the readout becomes "Scale: x1.50".
                    DisplayScale = string.Format($"Scale: x{zoomAndPanControl.ContentScale:F2}");


                    // Only a TransformGroup layout transform is inspected; when several
                    // RotateTransforms exist, the last one in Children sets the readout.
                    TransformGroup transformGroup = canvas_display.LayoutTransform as TransformGroup;
                    if (transformGroup != null)
                    {
                        foreach (Transform transform in transformGroup.Children)
                        {
                            RotateTransform rotateTransform = transform as RotateTransform;
                            if (rotateTransform != null)
                            {
                                // The C# remainder keeps the sign, so an angle of 450 shows 90°
                                // and -90 stays -90°.
                                DisplayRotate = string.Format($"Rotate: {rotateTransform.Angle % 360}°");
                            }
                        }
                    }
                    // Exceptions thrown while reading the pixel under the pointer are swallowed by
                    // the catch below, so one bad tick does not stop later updates.
                    ImagePixelCoordinate(mousePoint);

                }
                catch (Exception)
                {
                }
            }));
        }

        #endregion

        #region Other.
        public SolmetorDisplay()
        {
            // InitializeComponent has to run first because it creates zoomAndPanControl and the
            // canvases that the statements below use.
            InitializeComponent();

            // The readouts are refreshed every 100 ms, up to ten times a second, while the
            // control is loaded; a running timer would keep a removed control alive.
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Elapsed += Timer_Elapsed;
            Loaded += (s, e) => timer.Start();
            Unloaded += (s, e) => timer.Stop();

            // Setting FrameInfo already runs OnCollectionPropertyChangedCallback, which falls
            // through to the default case and changes nothing on screen.
            FrameInfo = "Frame Info.";
            PixelCoordinate = "Pixel Coordinate";
            DisplayScale = "Display Scale";
            DisplayRotate = "Rotate: 0°";
            // From here on each change of content scale rescales the shape strokes.
            zoomAndPanControl.ContentScaleChanged += OnContentScaleChanged;

        }
        /// <summary>
        /// Central handler for the dependency properties, called with the property's registered
        /// name and new value; cases not listed, such as FrameInfo, do nothing.
        /// </summary>
        public void PropertyChangedCallback(string PropertyName, object Value)
        {
            switch (PropertyName)
            {
                case "InputImage":
                    if (Value is WriteableBitmap newImage)
                    {
                        display_image.Source = newImage;

                        // The image, the shape canvas and the control canvas all take the bitmap's
                        // Width and Height, so overlays placed in the same units line up with the
                        // image.
                        canvas_display.Width = newImage.Width;
                        canvas_display.Height = newImage.Height;

                        canvas_shapeOverlay.Width = newImage.Width;
                        canvas_shapeOverlay.Height = newImage.Height;

                        canvas_controlOverlay.Width = newImage.Width;
                        canvas_controlOverlay.Height = newImage.Height;
                    }
                    else
                    {
                        // A null or non-bitmap value clears the picture with an empty BitmapImage
                        // and collapses all three canvases to zero size.
                        display_image.Source = new BitmapImage();

                        canvas_display.Width = 0;
                        canvas_display.Height = 0;

                        canvas_shapeOverlay.Width = 0;
                        canvas_shapeOverlay.Height = 0;

                        canvas_controlOverlay.Width = 0;
                        canvas_controlOverlay.Height = 0;
                    }
                    break;
                case "ShapeOverlays":
                    // Clearing first makes sure shapes from a replaced collection do not stay on
                    // screen.
                    canvas_shapeOverlay.Children.Clear();
                    if (Value is IEnumerable<Shape> shapes)
                    {
                        foreach (Shape shape in shapes)
                        {
                            // Dividing by the current scale keeps the on-screen stroke width equal
                            // to the assigned value: a stroke of 2 added at scale 4 becomes 0.5 in
                            // content units and still draws 2 pixels wide.
                            shape.StrokeThickness /= zoomAndPanControl.ContentScale;
                            canvas_shapeOverlay.Children.Add(shape);
                        }
                    }
                    break;
                case "ControlOverlays":
                    // Controls are re-added as they are, with no scale correction.
                    canvas_controlOverlay.Children.Clear();
                    if (Value is IEnumerable<Control> controls)
                    {
                        foreach (Control control in controls)
                            canvas_controlOverlay.Children.Add(control);
                    }
                    break;
                case "LayoutTransformGroup":
                    // A null value leaves the earlier LayoutTransform in place.
                    if (Value is TransformGroup transformGroup)
                    {
                        canvas_display.LayoutTransform = transformGroup;
                    }
                    break;
                default:
                    break;

            }
        }
        #endregion

        #region Display
        #region Scale class events
        /// <summary>
        /// Takes every shape back to its on-screen thickness by multiplying by the previous scale,
        /// then divides by the new one; a stroke of 2 at scale 1 becomes 1 at scale 2 and 0.5 at
        /// scale 4, so it always draws 2 pixels wide.
        /// </summary>
        private void OnContentScaleChanged(object sender, EventArgs e)
        {
            try
            {
                if (ShapeOverlays != null && ShapeOverlays.Count() > 0)
                {
                    canvas_shapeOverlay.Children.Clear();

                    foreach (Shape shape in ShapeOverlays)
                    {
                        // Depends on _oldScale being the scale these strokes were last divided by,
                        // which both PropertyChangedCallback and OnOverlaysCollectionChanged
                        // assume by dividing by the current scale.
                        shape.StrokeThickness *= _oldScale;
                        shape.StrokeThickness /= zoomAndPanControl.ContentScale;

                        canvas_shapeOverlay.Children.Add(shape);
                    }
                }

                // Recorded even when there are no shapes, so shapes added later are corrected
                // against the right scale.
                _oldScale = zoomAndPanControl.ContentScale;
            }
            catch (Exception )
            {
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The static dependency-property callback forwards the property name and new value to the
        /// instance handler.
        /// </summary>
        private static void OnPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SolmetorDisplay).PropertyChangedCallback(e.Property.Name, e.NewValue);
        }

        /// <summary>
        /// Moves the CollectionChanged subscription from the old collection to the new one, so a
        /// replaced collection stops redrawing this control, and then redraws through
        /// PropertyChangedCallback.
        /// </summary>
        private static void OnCollectionPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SolmetorDisplay solmetorDisplay = d as SolmetorDisplay;

            // Only ObservableCollection values are tracked; a different IEnumerable passes the
            // casts as null and is never subscribed.
            if (e.Property.Name == "ShapeOverlays")
            {
                ObservableCollection<Shape> oldValue = e.OldValue as ObservableCollection<Shape>;
                if (oldValue != null)
                    oldValue.CollectionChanged -= solmetorDisplay.OnOverlaysCollectionChanged;

                ObservableCollection<Shape> newValue = e.NewValue as ObservableCollection<Shape>;
                if (newValue != null)
                    newValue.CollectionChanged += solmetorDisplay.OnOverlaysCollectionChanged;
            }
            else if (e.Property.Name == "ControlOverlays")
            {
                ObservableCollection<Control> oldValue = e.OldValue as ObservableCollection<Control>;
                if (oldValue != null)
                    oldValue.CollectionChanged -= solmetorDisplay.OnControlOverlaysCollectionChanged;

                ObservableCollection<Control> newValue = e.NewValue as ObservableCollection<Control>;
                if (newValue != null)
                    newValue.CollectionChanged += solmetorDisplay.OnControlOverlaysCollectionChanged;
            }

            // Runs for every property routed here, including LayoutTransformGroup and FrameInfo,
            // which subscribe to nothing.
            solmetorDisplay.PropertyChangedCallback(e.Property.Name, e.NewValue);
        }

        /// <summary>
        /// Rebuilds the whole shape canvas from the sender collection on every change, correcting
        /// the stroke thickness of new items only, because items already shown were corrected when
        /// they were first added.
        /// </summary>
        private void OnOverlaysCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            canvas_shapeOverlay.Children.Clear();

            // A move lists the moved item in NewItems too, but it is not new.
            if (e.NewItems != null && e.Action != NotifyCollectionChangedAction.Move)
            {
                foreach (Shape newShapeOverlay in e.NewItems)
                {
                    newShapeOverlay.StrokeThickness /= zoomAndPanControl.ContentScale;
                }
            }
            // The sender is the ObservableCollection itself, so the canvas ends up matching its
            // current contents and order.
            if (sender is IEnumerable<Shape> sources)
            {
                foreach (Shape shape in sources)
                {
                    canvas_shapeOverlay.Children.Add(shape);
                }
            }
        }

        /// <summary>
        /// Controls need no scale correction, so the canvas is just cleared and refilled from the
        /// sender collection.
        /// </summary>
        private void OnControlOverlaysCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            canvas_controlOverlay.Children.Clear();

            if (sender is IEnumerable<Control> sources)
            {
                foreach (Control control in sources)
                {
                    canvas_controlOverlay.Children.Add(control);
                }
            }
        }

        /// <summary>
        /// Returns every value unchanged, so the coerce step adds no limits to any of the four
        /// properties.
        /// </summary>
        private static object OnPropertyCoerceValueCallback(DependencyObject d, object value)
        {
            return value;
        }


        /// <summary>
        /// 获取图像坐标
        /// </summary>
        /// <param name="point"></param>
        private void ImagePixelCoordinate(Point point)
        {
            // Builds the PixelCoordinate text for a point in canvas_display coordinates; points
            // left of or above the image leave the last readout in place.
            try
            {
                if (point.X < 0 || point.Y < 0)
                    return;

                // The point's coordinates are truncated to int for the pixel lookup, so 10.7 reads
                // column 10.
                if (point.X > InputImage.Width || point.Y > InputImage.Height)
                    return;

                // A format not listed below leaves this empty, so the readout is cleared.
                string strPixel = string.Empty;

                // Gray8 shows one value; Bgr24 shows R, G and B; Bgra32 and Bgr32 also show the
                // fourth byte as A.
                if (InputImage.Format == PixelFormats.Gray8)
                {
                    int pixel = GetPixelGray(InputImage, (int)point.X, (int)point.Y);

                    strPixel = string.Format($"(X:{(int)point.X}, Y:{(int)point.Y}) = {pixel}");
                }
                else if (InputImage.Format == PixelFormats.Bgr24)
                {

                    var pixel = GetPixelColor(InputImage, (int)point.X, (int)point.Y);

                    strPixel = string.Format($"(X:{(int)point.X}, Y:{(int)point.Y}) = R:{pixel.R} G:{pixel.G} B:{pixel.B}");

                }
                else if (InputImage.Format == PixelFormats.Bgra32)
                {
                    var pixel = GetPixelColor(InputImage, (int)point.X, (int)point.Y);

                    strPixel = string.Format($"(X:{(int)point.X}, Y:{(int)point.Y}) = R:{pixel.R} G:{pixel.G} B:{pixel.B} A:{pixel.A}");
                }
                else if (InputImage.Format == PixelFormats.Bgr32)
                {

                    var pixel = GetPixelColor(InputImage, (int)point.X, (int)point.Y);

                    strPixel = string.Format($"(X:{(int)point.X}, Y:{(int)point.Y}) = R:{pixel.R} G:{pixel.G} B:{pixel.B} A:{pixel.A}");

                }

                PixelCoordinate = strPixel;

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Copies the single pixel at (x, y) and rebuilds a Color from its bytes, which are stored
        /// blue first; formats other than the three handled give black.
        /// </summary>
        private Color GetPixelColor(BitmapSource bitmap, int x, int y)
        {
            Color color;

            // Rounds bits up to whole bytes: Bgr24 gives (24 + 7) / 8 = 3 bytes and Bgra32 gives
            // 4.
            int bytesPerPixel = (bitmap.Format.BitsPerPixel + 7) / 8;
            byte[] pixelBytes = new byte[bytesPerPixel];
            Int32Rect sourceRect = new Int32Rect(x, y, 1, 1);
            // The source rectangle is one pixel wide, so the stride equals the byte count of one
            // pixel.
            bitmap.CopyPixels(sourceRect, pixelBytes, bytesPerPixel, 0);

            // Byte 0 is blue and byte 2 is red, so the bytes are passed in reverse to FromRgb and
            // FromArgb.
            if (bitmap.Format == PixelFormats.Bgr24)
            {
                //RGB
                color = Color.FromRgb(pixelBytes[2], pixelBytes[1], pixelBytes[0]);
            }
            else if (bitmap.Format == PixelFormats.Bgra32)
            {
                //RGB
                color = Color.FromArgb(pixelBytes[3], pixelBytes[2], pixelBytes[1], pixelBytes[0]);
            }
            else if (bitmap.Format == PixelFormats.Bgr32)
            {
                //RGB
                color = Color.FromArgb(pixelBytes[3], pixelBytes[2], pixelBytes[1], pixelBytes[0]);
            }
            else
            {
                // The pixel has already been copied at this point; its bytes are ignored for other
                // formats.
                color = Colors.Black;
            }

            return color;
        }
        /// <summary>
        /// Returns the one-byte value of a Gray8 pixel and 0 for any other format, copying the
        /// pixel in both cases.
        /// </summary>
        private byte GetPixelGray(BitmapSource bitmap, int x, int y)
        {
            byte data = 0;
            int bytesPerPixel = (bitmap.Format.BitsPerPixel + 7) / 8;
            byte[] pixelBytes = new byte[bytesPerPixel];
            Int32Rect sourceRect = new Int32Rect(x, y, 1, 1);
            bitmap.CopyPixels(sourceRect, pixelBytes, bytesPerPixel, 0);

            if (bitmap.Format == PixelFormats.Gray8)
            {
                data = pixelBytes[0];
            }
            else
            {
                data = 0;
            }
            return data;
        }

        /// <summary>
        /// Zooms to the next level of the power-of-two ladder from 0.125 to 16, about the image
        /// centre, then recentres the view; nothing happens without an image.
        /// </summary>
        public void CenterZoomIn()
        {
            try
            {
                if (InputImage != null)
                {
                    double tmpScale = 1.0;
                    if (zoomAndPanControl.ContentScale == 16.0)
                        return;

                    // The current scale picks the next level above its bucket: 1.5 goes to 2,
                    // exactly 2 goes to 4, 0.1 goes to 0.125, and any scale of at least 8, such as
                    // 20, goes to 16.
                    if (zoomAndPanControl.ContentScale >= 8.0)
                        tmpScale = 16.0;
                    else if (zoomAndPanControl.ContentScale >= 4.0)
                        tmpScale = 8.0;
                    else if (zoomAndPanControl.ContentScale >= 2.0)
                        tmpScale = 4.0;
                    else if (zoomAndPanControl.ContentScale >= 1.0)
                        tmpScale = 2.0;
                    else if (zoomAndPanControl.ContentScale >= 0.5)
                        tmpScale = 1.0;
                    else if (zoomAndPanControl.ContentScale >= 0.25)
                        tmpScale = 0.5;
                    else if (zoomAndPanControl.ContentScale >= 0.125)
                        tmpScale = 0.25;
                    else
                        tmpScale = 0.125;

                    // The zoom point is the image centre in content coordinates, and MoveToCenter
                    // then brings that centre into view.
                    zoomAndPanControl.ZoomAboutPoint(tmpScale, new Point(InputImage.Width / 2, InputImage.Height / 2));
                    zoomAndPanControl.MoveToCenter();

                }

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Mirror of CenterZoomIn, stepping down the ladder from 8 to 0.0625 and returning at once
        /// when the scale is exactly 0.0625.
        /// </summary>
        public void CenterZoomOut()
        {
            try
            {
                if (InputImage != null)
                {
                    double tmpScale = 1.0;
                    if (zoomAndPanControl.ContentScale == 0.0625)
                        return;

                    // 3 goes to 2, exactly 1 goes to 0.5, 12 goes to 8, and anything at or below
                    // 0.125, such as 0.05, goes to 0.0625.
                    if (zoomAndPanControl.ContentScale <= 0.125)
                        tmpScale = 0.0625;
                    else if (zoomAndPanControl.ContentScale <= 0.25)
                        tmpScale = 0.125;
                    else if (zoomAndPanControl.ContentScale <= 0.5)
                        tmpScale = 0.25;
                    else if (zoomAndPanControl.ContentScale <= 1.0)
                        tmpScale = 0.5;
                    else if (zoomAndPanControl.ContentScale <= 2.0)
                        tmpScale = 1.0;
                    else if (zoomAndPanControl.ContentScale <= 4.0)
                        tmpScale = 2.0;
                    else if (zoomAndPanControl.ContentScale <= 8.0)
                        tmpScale = 4.0;
                    else
                        tmpScale = 8.0;

                    zoomAndPanControl.ZoomAboutPoint(tmpScale, new Point(InputImage.Width / 2, InputImage.Height / 2));
                    zoomAndPanControl.MoveToCenter();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Picks the largest scale at which the whole image fits inside the control minus 30 units
        /// in each direction, allowing for a quarter-turn rotation, then zooms to it about the
        /// image centre.
        /// </summary>
        public void CenterZoomFit()
        {
            try
            {
                if (InputImage != null)
                {
                    double tmpScale = 1.0;
                    double scaleWidth = 1.0;
                    double scaleHeight = 1.0;
                    double angle = 0.0;

                    // The angle comes from the last RotateTransform in the group;
                    // TranslateTransforms are skipped.
                    TransformGroup transformGroup = canvas_display.LayoutTransform as TransformGroup;
                    if (transformGroup != null)
                    {
                        foreach (Transform transform in transformGroup.Children)
                        {
                            if (transform is TranslateTransform)
                            {
                                continue;
                            }
                            else
                            {
                                RotateTransform rotateTransform = transform as RotateTransform;
                                if (rotateTransform != null)
                                {
                                    angle = rotateTransform.Angle;
                                }
                            }
                        }
                    }

                    // True only for odd multiples of 90, such as 90, 270 or -90, where the
                    // displayed image's width and height swap; 45 gives 0.5 and is fitted as
                    // unrotated.
                    if (Math.Abs(angle) / 90.0 % 2 == 1)
                    {
                        //旋转90度、270度
                        scaleWidth = (this.ActualWidth - 30) / InputImage.Height;
                        scaleHeight = (this.ActualHeight - 30) / InputImage.Width;
                    }
                    else
                    {
                        scaleWidth = (this.ActualWidth - 30) / InputImage.Width;
                        scaleHeight = (this.ActualHeight - 30) / InputImage.Height;
                    }

                    // Taking the smaller ratio makes both sides fit: a 2000x1000 image in a
                    // 1030x830 control gives 1000/2000 = 0.5 and 800/1000 = 0.8, so the scale is
                    // 0.5.
                    if (scaleWidth > scaleHeight)
                        tmpScale = scaleHeight;
                    else
                        tmpScale = scaleWidth;

                    zoomAndPanControl.ZoomAboutPoint(tmpScale, new Point(InputImage.Width / 2, InputImage.Height / 2));
                    zoomAndPanControl.MoveToCenter();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns to a 1:1 scale about the image centre and recentres the view.
        /// </summary>
        public void CenterZoomOrigin()
        {
            try
            {
                if (InputImage != null)
                {
                    zoomAndPanControl.ZoomAboutPoint(1.0, new Point(InputImage.Width / 2, InputImage.Height / 2));
                    zoomAndPanControl.MoveToCenter();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 针对旋转后的坐标
        /// </summary>
        /// <returns></returns>
        public Point RotatePoint(Point original, double centerX, double centerY, double angle)
        {
            // Rotates the point by the angle in degrees about (centerX, centerY) with the standard
            // rotation matrix.
            double angleInRadians = angle * Math.PI / 180;
            double cosTheta = Math.Cos(angleInRadians);
            double sinTheta = Math.Sin(angleInRadians);
            double newX, newY, tempX, tempY, rotatedX, rotatedY;

            tempX = original.X - centerX;
            tempY = original.Y - centerY;

            rotatedX = (tempX * cosTheta) - (tempY * sinTheta);
            rotatedY = (tempX * sinTheta) + (tempY * cosTheta);

            newX = rotatedX + centerX;
            newY = rotatedY + centerY;

            // For odd multiples of 90 the centre offsets are added back swapped, because the
            // rotated content's width and height trade places; rotating (10, 0) by 90 about (50,
            // 25) gives about (25, -40) from the centre, then (25 + 25, -40 + 50) = (50, 10).
            if (Math.Abs(angle) / 90.0 % 2 == 1)
            {
                newX = rotatedX + centerY;
                newY = rotatedY + centerX;
            }

            return new Point(newX, newY);
        }
        #endregion


        #region Zoom
        /// <summary>
        /// Each step multiplies or divides the scale by 1.2, so two steps in from 1 give 1.44,
        /// zooming about a point in content coordinates.
        /// </summary>
        private void ZoomIn(Point contentZoomCenter) => zoomAndPanControl.ZoomAboutPoint(zoomAndPanControl.ContentScale * 1.2, contentZoomCenter);
        private void ZoomOut(Point contentZoomCenter) => zoomAndPanControl.ZoomAboutPoint(zoomAndPanControl.ContentScale / 1.2, contentZoomCenter);
        #endregion

        #region Control events.

        /// <summary>
        /// Command handlers that zoom about the zoom control's stored focus point instead of the
        /// mouse position.
        /// </summary>
        private void ZoomIn_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ZoomIn(new Point(zoomAndPanControl.ContentZoomFocusX, zoomAndPanControl.ContentZoomFocusY));
        }

        private void ZoomOut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ZoomOut(new Point(zoomAndPanControl.ContentZoomFocusX, zoomAndPanControl.ContentZoomFocusY));
        }
        #endregion

        #region ZoomAndPanControl Mouse Events

        /// <summary>
        /// Pointer state shared by the mouse handlers between a press and its release: the press
        /// point in control and content coordinates, the button, and the current mode.
        /// </summary>
        private Point origZoomAndPanControlMouseDownPoint;
        private MouseButton mouseButtonDown;
        /// <summary>
        /// Reset to None on mouse up; MouseMove pans only while it is Panning.
        /// </summary>
        private MouseHandlingMode mouseHandlingMode = MouseHandlingMode.None;
        private Point origContentMouseDownPoint;

        private void zoomAndPanControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the wheel event handled keeps it from also reaching ancestor elements.
            e.Handled = true;
            //鼠标区域坐标，根据旋转角度变换位置
            Point origWheelPoint = e.GetPosition(canvas_display);
            //旋转图像还原坐标
            TransformGroup transformGroup = canvas_display.LayoutTransform as TransformGroup;
            // The pointer position is passed through RotatePoint for each RotateTransform so that
            // the zoom keeps its centre under the pointer on a rotated image.
            if (transformGroup != null)
            {
                foreach (Transform transform in transformGroup.Children)
                {
                    if (transform is TranslateTransform)
                    {
                        continue;
                    }
                    else
                    {
                        RotateTransform rotateTransform = transform as RotateTransform;
                        if (rotateTransform != null)
                        {
                            origWheelPoint = RotatePoint(origWheelPoint, rotateTransform.CenterX, rotateTransform.CenterY, rotateTransform.Angle);
                        }
                    }
                }
            }

            // A delta of zero zooms neither way.
            if (e.Delta > 0)
            {
                ZoomIn(origWheelPoint);
            }
            else if (e.Delta < 0)
            {
                ZoomOut(origWheelPoint);
            }
        }

        private void zoomAndPanControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Moves keyboard focus onto the image canvas when a mouse button goes down.
            this.canvas_display.Focus();

            mouseButtonDown = e.ChangedButton;
            origZoomAndPanControlMouseDownPoint = e.GetPosition(zoomAndPanControl);
            origContentMouseDownPoint = e.GetPosition(canvas_display);

            //旋转图像还原坐标
            TransformGroup transformGroup = canvas_display.LayoutTransform as TransformGroup;
            if (transformGroup != null)
            {
                foreach (Transform transform in transformGroup.Children)
                {
                    if (transform is TranslateTransform)
                    {
                        continue;
                    }
                    else
                    {
                        RotateTransform rotateTransform = transform as RotateTransform;
                        if (rotateTransform != null)
                        {
                            origContentMouseDownPoint = RotatePoint(origContentMouseDownPoint, rotateTransform.CenterX, rotateTransform.CenterY, rotateTransform.Angle);
                        }
                    }
                }
            }

            // Only the left button starts panning; other buttons leave the mode as it was.
            if (mouseButtonDown == MouseButton.Left)
            {
                mouseHandlingMode = MouseHandlingMode.Panning;
            }

            if (mouseHandlingMode != MouseHandlingMode.None)
            {
                // Capture the mouse so that we eventually receive the mouse up event.
                zoomAndPanControl.CaptureMouse();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ends the gesture started in MouseDown: a Zooming gesture zooms in or out about the press
        /// point by button, then capture is released and the mode goes back to None.
        /// </summary>
        private void zoomAndPanControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (mouseHandlingMode != MouseHandlingMode.None)
            {
                // Panning needs nothing more here because MouseMove has already shifted the view.
                if (mouseHandlingMode == MouseHandlingMode.Zooming)
                {
                    if (mouseButtonDown == MouseButton.Left)
                    {
                        ZoomIn(origContentMouseDownPoint);
                    }
                    else if (mouseButtonDown == MouseButton.Right)
                    {
                        ZoomOut(origContentMouseDownPoint);
                    }
                }

                // Releasing capture and resetting the mode together lets the next press start a
                // fresh gesture.
                zoomAndPanControl.ReleaseMouseCapture();
                mouseHandlingMode = MouseHandlingMode.None;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Event raised on mouse move in the ZoomAndPanControl.
        /// </summary>
        private void zoomAndPanControl_MouseMove(object sender, MouseEventArgs e)
        {
            // While panning, the content moves by the distance between the pointer's current
            // content position and the press point.
            if (mouseHandlingMode == MouseHandlingMode.Panning)
            {
                //
                // The user is left-dragging the mouse.
                // Pan the viewport by the appropriate amount.
                //
                Point origContentMouseDragPoint = e.GetPosition(canvas_display);

                TransformGroup transformGroup = canvas_display.LayoutTransform as TransformGroup;
                if (transformGroup != null)
                {
                    foreach (Transform transform in transformGroup.Children)
                    {
                        if (transform is TranslateTransform)
                        {
                            continue;
                        }
                        else
                        {
                            RotateTransform rotateTransform = transform as RotateTransform;
                            if (rotateTransform != null)
                            {
                                origContentMouseDragPoint = RotatePoint(origContentMouseDragPoint, rotateTransform.CenterX, rotateTransform.CenterY, rotateTransform.Angle);
                            }
                        }
                    }
                }

                // Once the offset shifts the content, the pointer lies over the grabbed content
                // point again, so the press point stays fixed and each move measures only fresh
                // motion.
                Vector dragOffset = origContentMouseDragPoint - origContentMouseDownPoint;

                // Subtracting moves the content with the pointer: dragging 5 units right lowers
                // ContentOffsetX by 5.
                zoomAndPanControl.ContentOffsetX -= dragOffset.X;
                zoomAndPanControl.ContentOffsetY -= dragOffset.Y;

                e.Handled = true;
            }
            else if (mouseHandlingMode == MouseHandlingMode.Zooming)
            {
                Point curZoomAndPanControlMousePoint = e.GetPosition(zoomAndPanControl);
                Vector dragOffset = curZoomAndPanControlMousePoint - origZoomAndPanControlMouseDownPoint;
                // A left drag of more than 10 units on either axis, measured in zoom-control
                // coordinates, turns a click-zoom into DragZooming.
                double dragThreshold = 10;
                if (mouseButtonDown == MouseButton.Left)
                {
                    if (Math.Abs(dragOffset.X) > dragThreshold || Math.Abs(dragOffset.Y) > dragThreshold)
                    {
                        mouseHandlingMode = MouseHandlingMode.DragZooming;
                    }
                }

                e.Handled = true;
            }
            // Updated on every move, whatever the mode, so the timer's pixel readout follows the
            // pointer.
            mousePoint = e.GetPosition(canvas_display);
        }
        #endregion

        #endregion
    }

    #region INotifyPropertyChanged

    public partial class SolmetorDisplay
    {
        /// <summary>
        /// Raised by NotifyPropertyChanged for the DisplayScale, DisplayRotate and PixelCoordinate
        /// readouts.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional call makes raising the event a no-op when no handler is attached.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged only when it differs under the default
        /// equality comparer, returning whether it changed; the caller's name becomes the property
        /// name.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T member, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(member, value)) return false;

            member = value;

            NotifyPropertyChanged(propertyName);

            return true;
        }

        #endregion
    }
}

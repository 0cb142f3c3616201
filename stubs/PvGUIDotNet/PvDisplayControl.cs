// Stand-in for PvGUIDotNet.PvDisplayControl, the camera SDK's Windows Forms image display
// control: only the members meltaNix's DeviceWindows uses.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using PvDotNet;

namespace PvGUIDotNet
{
    /// <summary>
    /// Shows the last buffer given to Display, converted to BGR8 through PvBufferConverter and
    /// scaled to fit, over the background colour, with the text overlay on top.
    /// </summary>
    public class PvDisplayControl : Control
    {
        private readonly object _lock = new object();
        private Bitmap _image;

        public PvDisplayControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public Color BackgroundColor { get; set; } = Color.Black;

        /// <summary>Part of the image shown; an empty rectangle shows the whole image.</summary>
        public Rectangle ROI { get; set; }

        public string TextOverlay { get; set; } = "";
        public Color TextOverlayColor { get; set; } = Color.Lime;
        public int TextOverlayOffsetX { get; set; }
        public int TextOverlayOffsetY { get; set; }
        public int TextOverlaySize { get; set; } = 12;

        /// <summary>
        /// Converts the buffer's image and shows it. May be called from any thread.
        /// </summary>
        public void Display(PvBuffer aBuffer)
        {
            PvImage source = aBuffer.Image;
            int width = (int)source.Width, height = (int)source.Height;
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            using (PvBuffer converted = new PvBuffer())
            using (PvBufferConverter converter = new PvBufferConverter())
            {
                converted.Image.Alloc(source.Width, source.Height, PvPixelType.BGR8);
                converter.Convert(aBuffer, converted);
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                unsafe
                {
                    byte* from = (byte*)converted.Image.DataPointer;
                    for (int y = 0; y < height; y++)
                    {
                        Buffer.MemoryCopy(from + y * width * 3, (byte*)data.Scan0 + y * data.Stride, data.Stride, width * 3);
                    }
                }
                bitmap.UnlockBits(data);
            }
            SetImage(bitmap);
        }

        /// <summary>Removes the image, leaving the background.</summary>
        public void Clear()
        {
            SetImage(null);
        }

        private void SetImage(Bitmap bitmap)
        {
            lock (_lock)
            {
                _image?.Dispose();
                _image = bitmap;
            }
            if (IsHandleCreated)
            {
                BeginInvoke((Action)Invalidate);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackgroundColor);
            lock (_lock)
            {
                if (_image != null)
                {
                    Rectangle source = ROI.IsEmpty ? new Rectangle(Point.Empty, _image.Size) : ROI;
                    float scale = Math.Min((float)ClientSize.Width / source.Width, (float)ClientSize.Height / source.Height);
                    var target = new RectangleF((ClientSize.Width - source.Width * scale) / 2,
                        (ClientSize.Height - source.Height * scale) / 2, source.Width * scale, source.Height * scale);
                    g.DrawImage(_image, target, source, GraphicsUnit.Pixel);
                }
            }
            if (!string.IsNullOrEmpty(TextOverlay))
            {
                using (var font = new Font(FontFamily.GenericSansSerif, TextOverlaySize))
                using (var brush = new SolidBrush(TextOverlayColor))
                {
                    g.DrawString(TextOverlay, font, brush, TextOverlayOffsetX, TextOverlayOffsetY);
                }
            }
            base.OnPaint(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SetImage(null);
            }
            base.Dispose(disposing);
        }
    }
}

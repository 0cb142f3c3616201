// Stand-in for the camera SDK's image buffers and pixel conversion (PvDotNet.dll: PvBuffer,
// PvImage, PvPixelType, PvPayloadType, PvBufferConverter, PvBayerFilterType), written from the
// calls made by velvaLix and meltaNix. The converter really converts: Mono 8/10/12 (plain and
// packed), the four Bayer orders at 8/10/12 (plain and packed), RGB8/BGR8/RGBa8/BGRa8 and
// YUV422 packed (UYVY) into Mono8, BGR8, RGB8, BGRa8 or RGBa8.
using System;
using System.Runtime.InteropServices;

namespace PvDotNet
{
    /// <summary>
    /// Pixel types by their GigE Vision / PFNC codes: bits 16-23 hold the bits per pixel. Both
    /// naming generations are declared (PvPixelMono8 and Mono8 name the same code).
    /// </summary>
    public enum PvPixelType : uint
    {
        PvPixelUndefined = 0,
        PvPixelMono8 = 0x01080001, PvPixelMono10 = 0x01100003, PvPixelMono10Packed = 0x010C0004,
        PvPixelMono12 = 0x01100005, PvPixelMono12Packed = 0x010C0006,
        PvPixelBayerGR8 = 0x01080008, PvPixelBayerRG8 = 0x01080009, PvPixelBayerGB8 = 0x0108000A, PvPixelBayerBG8 = 0x0108000B,
        PvPixelBayerGR10 = 0x0110000C, PvPixelBayerRG10 = 0x0110000D, PvPixelBayerGB10 = 0x0110000E, PvPixelBayerBG10 = 0x0110000F,
        PvPixelBayerGR12 = 0x01100010, PvPixelBayerRG12 = 0x01100011, PvPixelBayerGB12 = 0x01100012, PvPixelBayerBG12 = 0x01100013,
        PvPixelBayerGR10Packed = 0x010C0026, PvPixelBayerRG10Packed = 0x010C0027, PvPixelBayerGB10Packed = 0x010C0028, PvPixelBayerBG10Packed = 0x010C0029,
        PvPixelBayerGR12Packed = 0x010C002A, PvPixelBayerRG12Packed = 0x010C002B, PvPixelBayerGB12Packed = 0x010C002C, PvPixelBayerBG12Packed = 0x010C002D,
        PvPixelRGB8 = 0x02180014, PvPixelBGR8 = 0x02180015, PvPixelRGBa8 = 0x02200016, PvPixelBGRa8 = 0x02200017,
        PvPixelYUV422Packed = 0x0210001F,

        Mono8 = PvPixelMono8, Mono10 = PvPixelMono10, Mono10Packed = PvPixelMono10Packed, Mono12 = PvPixelMono12, Mono12Packed = PvPixelMono12Packed,
        BayerGR8 = PvPixelBayerGR8, BayerRG8 = PvPixelBayerRG8, BayerGB8 = PvPixelBayerGB8, BayerBG8 = PvPixelBayerBG8,
        BayerGR10 = PvPixelBayerGR10, BayerRG10 = PvPixelBayerRG10, BayerGB10 = PvPixelBayerGB10, BayerBG10 = PvPixelBayerBG10,
        BayerGR12 = PvPixelBayerGR12, BayerRG12 = PvPixelBayerRG12, BayerGB12 = PvPixelBayerGB12, BayerBG12 = PvPixelBayerBG12,
        BayerGR10Packed = PvPixelBayerGR10Packed, BayerRG10Packed = PvPixelBayerRG10Packed, BayerGB10Packed = PvPixelBayerGB10Packed, BayerBG10Packed = PvPixelBayerBG10Packed,
        BayerGR12Packed = PvPixelBayerGR12Packed, BayerRG12Packed = PvPixelBayerRG12Packed, BayerGB12Packed = PvPixelBayerGB12Packed, BayerBG12Packed = PvPixelBayerBG12Packed,
        RGB8 = PvPixelRGB8, RGB8Packed = PvPixelRGB8, BGR8 = PvPixelBGR8, BGR8Packed = PvPixelBGR8, RGBa8 = PvPixelRGBa8, BGRa8 = PvPixelBGRa8,
        YUV422Packed = PvPixelYUV422Packed,
    }

    public enum PvPayloadType { Unknown, Image, RawData, File, ChunkData }

    public enum PvBayerFilterType { Simple = 1, Filter3X3 = 2 }

    public unsafe class PvImage
    {
        private readonly PvBuffer _buffer;
        private byte* _attached;

        internal PvImage(PvBuffer aBuffer) => _buffer = aBuffer;

        public uint Width { get; private set; }
        public uint Height { get; private set; }
        public PvPixelType PixelType { get; private set; }
        public uint BitsPerPixel => ((uint)PixelType >> 16) & 0xFF;
        public uint ImageSize => (Width * Height * BitsPerPixel + 7) / 8;
        public byte* DataPointer => _attached != null ? _attached : _buffer.Owned;

        public void Alloc(uint aWidth, uint aHeight, PvPixelType aPixelType)
        {
            Set(aWidth, aHeight, aPixelType);
            _attached = null;
            _buffer.Alloc(ImageSize);
        }

        /// <summary>Uses memory that the caller owns; nothing is copied or freed here.</summary>
        public void Attach(byte* aData, uint aWidth, uint aHeight, PvPixelType aPixelType)
        {
            Set(aWidth, aHeight, aPixelType);
            _attached = aData;
        }

        public void Detach() => _attached = null;

        internal void Set(uint aWidth, uint aHeight, PvPixelType aPixelType)
        {
            Width = aWidth;
            Height = aHeight;
            PixelType = aPixelType;
        }
    }

    public unsafe class PvBuffer : IDisposable
    {
        private IntPtr _memory;

        public PvBuffer(PvPayloadType aPayloadType = PvPayloadType.Image)
        {
            PayloadType = aPayloadType;
            Image = new PvImage(this);
        }

        public PvImage Image { get; }
        public PvPayloadType PayloadType { get; internal set; }
        public uint Size { get; private set; }
        public byte* DataPointer => Image.DataPointer;
        internal byte* Owned => (byte*)_memory;

        public void Alloc(uint aSize)
        {
            Free();
            _memory = Marshal.AllocHGlobal((int)Math.Max(aSize, 1));
            Size = aSize;
        }

        public void Free()
        {
            if (_memory != IntPtr.Zero)
                Marshal.FreeHGlobal(_memory);
            _memory = IntPtr.Zero;
            Size = 0;
        }

        public void Dispose()
        {
            Free();
            GC.SuppressFinalize(this);
        }

        ~PvBuffer() => Free();
    }

    public unsafe class PvBufferConverter : IDisposable
    {
        public PvBayerFilterType BayerFilter { get; set; } = PvBayerFilterType.Simple;

        public PvResult Convert(PvBuffer aSource, PvBuffer aDestination)
        {
            PvImage src = aSource.Image, dst = aDestination.Image;
            if (src.Width != dst.Width || src.Height != dst.Height || dst.DataPointer == null)
                throw new PvException(PvResultCode.INVALID_PARAMETER, "The destination buffer is not allocated for the source image size.");
            var output = PixelCodec.Describe(dst.PixelType);
            if (output.Kind != "Mono" && output.Kind != "RGB" && output.Kind != "BGR" || output.Depth != 8 || output.Packed)
                throw new PvException(PvResultCode.NOT_SUPPORTED, $"Conversion to {dst.PixelType} is not supported.");

            var input = PixelCodec.Describe(src.PixelType);
            int w = (int)src.Width, h = (int)src.Height;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    PixelCodec.ReadRgba(src, input, x, y, BayerFilter, out int r, out int g, out int b, out int a);
                    PixelCodec.WriteRgba(dst, output, x, y, r, g, b, a);
                }
            return new PvResult(PvResultCode.OK);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Pixel layouts: reading any supported type as RGBA, writing the 8-bit outputs, and the simulated pattern.</summary>
    internal static unsafe class PixelCodec
    {
        internal struct Layout
        {
            public string Kind;   // Mono, Bayer, RGB, BGR, YUV
            public string Cfa;    // Bayer order: RG, GR, GB, BG
            public int Depth;     // bits of one sample
            public bool Packed;   // two samples in three bytes
            public bool Alpha;
        }

        internal static Layout Describe(PvPixelType aType)
        {
            var name = aType.ToString().Replace("PvPixel", "").Replace("8Packed", "8");
            var l = new Layout { Packed = name.EndsWith("Packed") && !name.StartsWith("YUV") };
            name = name.Replace("Packed", "");
            if (name.StartsWith("Bayer")) { l.Kind = "Bayer"; l.Cfa = name.Substring(5, 2); }
            else if (name.StartsWith("YUV")) { l.Kind = "YUV"; l.Depth = 8; return l; }
            else if (name.StartsWith("Mono")) l.Kind = "Mono";
            else if (name.StartsWith("RGB") || name.StartsWith("BGR")) { l.Kind = name.Substring(0, 3); l.Alpha = name.Contains("a"); l.Depth = 8; return l; }
            else throw new PvException(PvResultCode.NOT_SUPPORTED, $"Pixel type {aType} is not supported.");
            l.Depth = int.Parse(name.Substring(l.Kind == "Bayer" ? 7 : 4));
            return l;
        }

        /// <summary>One sample of a Mono or Bayer image at pixel index i, at its full depth.</summary>
        internal static int GetSample(PvImage aImage, Layout l, long i)
        {
            byte* p = aImage.DataPointer;
            if (l.Depth == 8) return p[i];
            if (!l.Packed) return p[2 * i] | (p[2 * i + 1] << 8);
            byte* q = p + (i / 2) * 3;
            int low = (i % 2 == 0 ? q[1] : q[1] >> 4) & ((1 << (l.Depth - 8)) - 1);
            return ((i % 2 == 0 ? q[0] : q[2]) << (l.Depth - 8)) | low;
        }

        internal static void SetSample(PvImage aImage, Layout l, long i, int v)
        {
            byte* p = aImage.DataPointer;
            if (l.Depth == 8) { p[i] = (byte)v; return; }
            if (!l.Packed) { p[2 * i] = (byte)v; p[2 * i + 1] = (byte)(v >> 8); return; }
            byte* q = p + (i / 2) * 3;
            int shift = l.Depth - 8, low = v & ((1 << shift) - 1);
            if (i % 2 == 0) { q[0] = (byte)(v >> shift); q[1] = (byte)((q[1] & 0xF0) | low); }
            else { q[2] = (byte)(v >> shift); q[1] = (byte)((q[1] & 0x0F) | (low << 4)); }
        }

        private static int Sample8(PvImage aImage, Layout l, int x, int y) =>
            GetSample(aImage, l, (long)y * aImage.Width + x) >> (l.Depth - 8);

        /// <summary>The colour (0 R, 1 G, 2 B) of the Bayer cell at x, y; aCfa is the first row's pair.</summary>
        private static int CfaColor(string aCfa, int x, int y)
        {
            char top = aCfa[x % 2];
            char c = y % 2 == 0 ? top : top != 'G' ? 'G' : aCfa.Contains("R") ? 'B' : 'R';
            return c == 'R' ? 0 : c == 'G' ? 1 : 2;
        }

        internal static void ReadRgba(PvImage aImage, Layout l, int x, int y, PvBayerFilterType aFilter, out int r, out int g, out int b, out int a)
        {
            int w = (int)aImage.Width, h = (int)aImage.Height;
            byte* p = aImage.DataPointer;
            a = 255;
            switch (l.Kind)
            {
                case "Mono":
                    r = g = b = Sample8(aImage, l, x, y);
                    return;
                case "RGB":
                case "BGR":
                    {
                        int n = l.Alpha ? 4 : 3;
                        byte* q = p + ((long)y * w + x) * n;
                        r = l.Kind == "RGB" ? q[0] : q[2]; g = q[1]; b = l.Kind == "RGB" ? q[2] : q[0];
                        if (l.Alpha) a = q[3];
                        return;
                    }
                case "YUV":
                    {
                        // UYVY: U Y0 V Y1 for each pair of pixels (BT.601).
                        byte* q = p + ((long)y * w + (x & ~1)) * 2;
                        double u = q[0] - 128, v = q[2] - 128, yy = q[x % 2 == 0 ? 1 : 3];
                        r = Clamp(yy + 1.402 * v); g = Clamp(yy - 0.344136 * u - 0.714136 * v); b = Clamp(yy + 1.772 * u);
                        return;
                    }
                default:
                    {
                        int* sum = stackalloc int[3];
                        int* count = stackalloc int[3];
                        // Filter3X3 (bilinear): each missing colour is the mean of its neighbours in
                        // the 3x3 window. Simple: the colours of the 2x2 cell that holds the pixel.
                        bool bilinear = aFilter == PvBayerFilterType.Filter3X3;
                        int x0 = bilinear ? x - 1 : Math.Min(x & ~1, w - 2), y0 = bilinear ? y - 1 : Math.Min(y & ~1, h - 2);
                        int size = bilinear ? 3 : 2;
                        for (int yy = y0; yy < y0 + size; yy++)
                            for (int xx = x0; xx < x0 + size; xx++)
                            {
                                if (xx < 0 || yy < 0 || xx >= w || yy >= h) continue;
                                int c = CfaColor(l.Cfa, xx, yy);
                                sum[c] += Sample8(aImage, l, xx, yy); count[c]++;
                            }
                        if (bilinear)
                        {
                            int own = CfaColor(l.Cfa, x, y);
                            sum[own] = Sample8(aImage, l, x, y); count[own] = 1;
                        }
                        r = sum[0] / Math.Max(count[0], 1); g = sum[1] / Math.Max(count[1], 1); b = sum[2] / Math.Max(count[2], 1);
                        return;
                    }
            }
        }

        private static int Clamp(double v) => v < 0 ? 0 : v > 255 ? 255 : (int)Math.Round(v);

        internal static void WriteRgba(PvImage aImage, Layout l, int x, int y, int r, int g, int b, int a)
        {
            long i = (long)y * aImage.Width + x;
            byte* p = aImage.DataPointer;
            if (l.Kind == "Mono")
            {
                p[i] = (byte)((299 * r + 587 * g + 114 * b + 500) / 1000);
                return;
            }
            int n = l.Alpha ? 4 : 3;
            byte* q = p + i * n;
            q[0] = (byte)(l.Kind == "RGB" ? r : b); q[1] = (byte)g; q[2] = (byte)(l.Kind == "RGB" ? b : r);
            if (l.Alpha) q[3] = (byte)a;
        }

        /// <summary>
        /// Fills an image with the simulated camera's picture for one frame: the 8-bit level
        /// (x + 2y + 3 frame) mod 256, widened to the sample depth; colour formats get that level
        /// in R, +85 in G and +170 in B; YUV gets it as Y with neutral chroma.
        /// </summary>
        internal static void FillPattern(PvImage aImage, long aFrame)
        {
            var l = Describe(aImage.PixelType);
            int w = (int)aImage.Width, h = (int)aImage.Height;
            byte* p = aImage.DataPointer;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int level = (int)((x + 2 * y + 3 * aFrame) & 0xFF);
                    long i = (long)y * w + x;
                    if (l.Kind == "Mono" || l.Kind == "Bayer")
                        SetSample(aImage, l, i, (level << (l.Depth - 8)) | ((x + y) & ((1 << (l.Depth - 8)) - 1)));
                    else if (l.Kind == "YUV")
                    {
                        p[2 * i] = 128;
                        p[2 * i + 1] = (byte)level;
                    }
                    else
                        WriteRgba(aImage, l, x, y, level, (level + 85) & 0xFF, (level + 170) & 0xFF, 255);
                }
        }
    }
}

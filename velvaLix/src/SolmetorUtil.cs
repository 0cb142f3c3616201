/*
 * Turns camera frames held as RawImage (a byte array with width, height, channel count, row step
 * and a pixel format string) into GDI+ Bitmaps and WPF images. Each format converter maps the
 * format string to a PvDotNet pixel type, hands the pinned source array to an input PvBuffer, lets
 * PvBufferConverter fill a newly allocated output buffer, copies that into a fresh managed array
 * and disposes the PvDotNet objects in finally. A converter returns its input unchanged when the
 * format is not its own, so callers can chain several of them. The image builders then pick the
 * target layout from Channels and copy pixels, row by row when strides differ.
 */
using PvDotNet;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Color = System.Drawing.Color;

namespace velvaLix
{
    /// <summary>
    /// SOLMETOR 관련 도우미 메서드를 제공하는 클래스
    /// </summary>
    public static class SolmetorUtil
    {
        #region 비트맵 생성 관련
        /// <summary>
        /// 원시 픽셀 데이터를 이용해 Bitmap을 생성합니다.
        /// </summary>
        /// <param name="imageData">원본 픽셀 데이터에 대한 포인터</param>
        /// <param name="width">이미지 너비</param>
        /// <param name="height">이미지 높이</param>
        /// <param name="channels">채널</param>
        /// <param name="step">한 행의 바이트 수</param>
        /// <returns>생성된 Bitmap</returns>
        /// <exception cref="System.ArgumentException">잘못된 파라미터</exception>
        public static unsafe Bitmap CreateBitmap(
            IntPtr imageData,
            int width,
            int height,
            int channels,
            int step)
        {
            // Both locals are set in every switch branch that does not throw. pixelFormat is
            // passed to LockBits later, so the locked layout always matches the bitmap's own
            // format.
            Bitmap bitmap;
            PixelFormat pixelFormat;

            // channels에 맞는 Bitmap 형식 만들기
            switch (channels)
            {
                // One channel maps to an 8-bit indexed bitmap. Its pixels are palette indices, so
                // the grayscale palette below is what makes byte value i appear as gray level i.
                case 1:
                    // 8비트 흑백(Gray8) → Format8bppIndexed 사용
                    pixelFormat = PixelFormat.Format8bppIndexed;
                    // A width or height of zero or less makes the Bitmap constructor throw
                    // ArgumentException before any pixel copy is attempted.
                    bitmap = new Bitmap(width, height, pixelFormat);

                    // 그레이스케일 팔레트 설정
                    var palette = bitmap.Palette;
                    // Fills all 256 entries so every possible byte value has a gray: 0 shows as
                    // black, 128 as mid gray, 255 as white.
                    for (int i = 0; i < 256; i++)
                    {
                        // (A=255, R=i, G=i, B=i)
                        palette.Entries[i] = Color.FromArgb(255, i, i, i);
                    }
                    // Bitmap.Palette hands back a copy, so the edited entries only take effect
                    // once the palette is assigned back here.
                    bitmap.Palette = palette;
                    break;

                // Three channels are read as B, G, R per pixel, which is the in-memory byte order
                // GDI+ uses for Format24bppRgb despite the name; no byte swap is done, so the
                // source must already be in BGR order.
                case 3:
                    // BGR 3채널 → 24비트 BGR (Format24bppRgb)
                    pixelFormat = PixelFormat.Format24bppRgb;
                    bitmap = new Bitmap(width, height, pixelFormat);
                    break;

                // Four channels go to Format32bppArgb, so the fourth byte of each pixel is read as
                // alpha; a zero there makes that pixel transparent when the bitmap is drawn.
                case 4:
                    // BGRA 4채널 → 32비트 BGRA (Format32bppArgb)
                    pixelFormat = PixelFormat.Format32bppArgb;
                    bitmap = new Bitmap(width, height, pixelFormat);
                    break;

                // Any other channel count, such as 2, throws ArgumentException naming the channels
                // parameter; no bitmap has been created at that point.
                default:
                    throw new ArgumentException(
                        $"지원하지 않는 채널 수입니다. channels={channels}",
                        nameof(channels));
            }

            #region 픽셀 데이터 복사
            // Bitmap 메모리 Lock
            Rectangle rect = new Rectangle(0, 0, width, height);
            // Stays null until LockBits succeeds, so the finally block only unlocks a bitmap that
            // was actually locked.
            BitmapData bmpData = null;
            try
            {
                // GDI+ returns Stride padded to a multiple of four bytes; whether that equals the
                // caller's step decides between the single block copy and the row loop below.
                bmpData = bitmap.LockBits(rect, ImageLockMode.WriteOnly, pixelFormat);

                // 실제 백버퍼(Bitmap) 시작 포인터 & 한 행의 바이트 수(Stride)
                byte* dstPtr = (byte*)bmpData.Scan0;
                // The source must hold at least height rows of step bytes. Nothing here checks the
                // pointer or its length, so that guarantee belongs to the caller.
                byte* srcPtr = (byte*)imageData;

                // stride가 Bitmap과 입력 width가 동일 → 한 번에 복사
                if (step == bmpData.Stride)
                {
                    // Equal strides mean both buffers share one layout, so a single block copy
                    // replaces the loop; e.g. a 640×480 gray image with step 640 gets Stride 640
                    // and copies 307,200 bytes at once. The long cast keeps height × stride from
                    // overflowing int on large frames.
                    long totalBytes = (long)height * bmpData.Stride;
                    // Destination size and byte count are the same value, so MemoryCopy's size
                    // check always passes on this path.
                    Buffer.MemoryCopy(srcPtr, dstPtr, totalBytes, totalBytes);
                }
                else
                {
                    // 한 줄만큼 min(srcStride, dstStride) 만큼 복사
                    int copyBytes = Math.Min(step, bmpData.Stride);
                    // Strides differ, e.g. a 641-pixel BGR row has step 1923 while GDI+ pads
                    // Stride to 1924. Each row is then placed at its own offset and copyBytes is
                    // min(1923, 1924) = 1923, leaving the one padding byte per row unwritten.
                    for (int row = 0; row < height; row++)
                    {
                        // The bitmap row start uses the padded Stride, while the source row start
                        // uses step, so two different paddings still line up row for row.
                        byte* dstRow = dstPtr + row * bmpData.Stride;

                        // Stride is passed as the destination capacity, and MemoryCopy throws if
                        // the count exceeds it; the Math.Min above rules that out. When step is
                        // larger than Stride, the extra source bytes at each row end are simply
                        // skipped.
                        Buffer.MemoryCopy(
                            srcPtr + row * step, // src offset
                            dstRow,              // dst offset
                            bmpData.Stride,      // dst max bytes
                            copyBytes            // copy bytes
                        );
                    }
                }
            }
            finally
            {
                // Null when LockBits itself threw. Unlocking in finally keeps the bitmap usable
                // even if a copy failed partway.
                if (bmpData != null)
                {
                    bitmap.UnlockBits(bmpData);
                }
            }

            #endregion

            // The caller owns the returned Bitmap and must dispose it. The pixels were copied into
            // it, so the memory behind imageData is no longer read after this returns.
            return bitmap;
        }



        /// <summary>
        /// RawImage 객체를 기반으로 Bitmap을 생성합니다.
        /// 내부적으로 포맷 변환 후 복사하는 구조.
        /// </summary>
        /// <param name="rawImage">변환할 RawImage 객체</param>
        /// <returns>변환된 Bitmap 객체</returns>
        /// <exception cref="NotSupportedException"></exception>
        public static unsafe Bitmap CreateBitmap(RawImage rawImage)
        {
            // 1) 새 포맷으로 변환
            RawImage newImage;
            // Picks the converter by substrings of the format string, tested in the order Mono,
            // Bayer, RGB, YUV422Packed. A format containing none of them, such as BGR8Packed, ends
            // in NotSupportedException. A Mono format that MonoToGray8 does not map, e.g. Mono16,
            // comes back unchanged, and the bitmap is then built from its own Channels and Step.
            if (rawImage.PixelFormat.Contains("Mono"))
            {
                // For Mono10, Mono12 and their packed forms the result is 1-channel Mono8 with
                // Step equal to Width, which leads to the indexed gray bitmap below.
                newImage = MonoToGray8(rawImage);
            }
            else if (rawImage.PixelFormat.Contains("Bayer"))
            {
                // Called with the default FilterSimple interpolation; the result is 3-channel
                // BGR8Packed with Step = Width × 3, matching the 24-bit bitmap layout.
                newImage = BayerToBGR(rawImage);
            }
            else if (rawImage.PixelFormat.Contains("RGB"))
            {
                // RGB data is swapped to BGR because the 3- and 4-channel bitmaps below expect
                // blue first in memory. An RGB string other than RGB8, RGB8Packed or RGBA8Packed
                // comes back unchanged.
                newImage = RGBToBGR(rawImage);
            }
            else if (rawImage.PixelFormat.Contains("YUV422Packed"))
            {
                // The converter yields 3-channel BGR8Packed with Step = Width × 3, e.g. 1920 for a
                // 640-pixel row.
                newImage = YUV422PackedToBGR(rawImage);
            }
            else
            {
                throw new NotSupportedException("지원하지 않는 PixelFormat입니다. " + rawImage.PixelFormat);
            }

            // 2) 채널별로 Bitmap을 생성
            Bitmap bitmap;
            PixelFormat pixelFormat;

            // The channel count of the converted image, not of the input, selects the GDI+ format:
            // 1 gives 8-bit indexed gray, 3 gives 24-bit BGR, 4 gives 32-bit with alpha.
            switch (newImage.Channels)
            {
                case 1:
                    // 8bppIndexed + 팔레트 => Gray
                    pixelFormat = PixelFormat.Format8bppIndexed;
                    bitmap = new Bitmap(newImage.Width, newImage.Height, pixelFormat);

                    // 흑백 팔레트 설정
                    var palette = bitmap.Palette;
                    for (int i = 0; i < 256; i++)
                    {
                        // (A=255, R=i, G=i, B=i)
                        palette.Entries[i] = Color.FromArgb(255, i, i, i);
                    }
                    // As with the pointer overload, the edited palette is a copy and only applies
                    // once reassigned here.
                    bitmap.Palette = palette;
                    break;

                case 3:
                    // 24bppRgb → BGR
                    pixelFormat = PixelFormat.Format24bppRgb;
                    bitmap = new Bitmap(newImage.Width, newImage.Height, pixelFormat);
                    break;

                case 4:
                    // 32bppArgb → BGRA
                    pixelFormat = PixelFormat.Format32bppArgb;
                    bitmap = new Bitmap(newImage.Width, newImage.Height, pixelFormat);
                    break;

                // Thrown as NotSupportedException here, whereas the pointer overload throws
                // ArgumentException for the same case, so callers catching one type will not catch
                // the other.
                default:
                    throw new NotSupportedException(
                        $"지원하지 않는 채널 수입니다. channels={newImage.Channels}");
            }

            // 3) 픽셀 데이터 복사
            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            // Stays null if LockBits throws, which the finally block checks before unlocking.
            BitmapData bmpData = null;

            try
            {
                // Bitmap 메모리 Lock
                bmpData = bitmap.LockBits(rect, ImageLockMode.WriteOnly, pixelFormat);

                // Pins the managed array for the whole copy so the garbage collector cannot move
                // it while raw pointers into it are in use.
                fixed (byte* srcBase = newImage.RawImageData)
                {
                    byte* dstPtr = (byte*)bmpData.Scan0;

                    // srcStride == bmpData.Stride 이면 한 번에 복사
                    if (newImage.Step == bmpData.Stride)
                    {
                        // One block copy of Height × Stride bytes when layouts match; e.g. a
                        // 640-wide BGR image has Step 1920, already a multiple of four, so GDI+
                        // also uses Stride 1920 and this path is taken.
                        long totalBytes = (long)newImage.Height * bmpData.Stride;
                        Buffer.MemoryCopy(
                            srcBase,
                            dstPtr,
                            totalBytes,
                            totalBytes);
                    }
                    else
                    {
                        // 행 단위 복사
                        int copyBytes = Math.Min(newImage.Step, bmpData.Stride);
                        // Row copy when paddings differ; e.g. a 101-pixel Mono8 image has Step 101
                        // but Stride 104, so 101 bytes go into each row and three padding bytes
                        // per row stay unwritten.
                        for (int row = 0; row < newImage.Height; row++)
                        {
                            byte* srcRow = srcBase + row * newImage.Step;
                            // Destination rows advance by the padded Stride and source rows by
                            // Step, so each row lands at its proper offset.
                            byte* dstRow = dstPtr + row * bmpData.Stride;

                            // The destination row size bounds each copy, and copyBytes never
                            // exceeds it because of the Math.Min above.
                            Buffer.MemoryCopy(
                                srcRow,
                                dstRow,
                                bmpData.Stride,   // dst row byte 수
                                copyBytes);       // 복사할 byte 수
                        }
                    }
                }
            }
            finally
            {
                // 메모리 Lock 해제
                if (bmpData != null)
                {
                    // Runs even when a copy throws; the pin on RawImageData has already ended
                    // because the fixed block closed inside try.
                    bitmap.UnlockBits(bmpData);
                }
            }

            // The returned Bitmap holds its own pixel memory, independent of newImage, and must be
            // disposed by the caller.
            return bitmap;
        }
        #endregion

        #region WPF BitmapSource 관련
        /// <summary>
        /// RawImage를 이용해 WPF BitmapSource 생성
        /// </summary>
        /// <param name="rawImage">변환할 RawImage 객체</param>
        /// <returns>생성된 BitmapSource</returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="NotSupportedException"></exception>
        public static BitmapSource RawImageToWpfImage(RawImage rawImage)
        {
            // Null input is rejected here with ArgumentNullException instead of failing later when
            // BayerToBGR reads PixelFormat.
            if (rawImage == null)
                throw new ArgumentNullException(nameof(rawImage));

            // Only Bayer frames are converted on this path; any other frame, including RGB or YUV
            // data, reaches BitmapSource.Create as stored, and its own Channels choose the WPF
            // format.
            RawImage result = BayerToBGR(rawImage);

            // Channel count maps to Gray8 with the 256-level gray palette, to Bgr24, or to Bgr32.
            switch (result.Channels)
            {
                case 1:
                    // Step is passed as the stride, so row padding inside the source array is
                    // honored; 96 DPI makes one image pixel one device-independent unit on screen.
                    return BitmapSource.Create(
                        result.Width,
                        result.Height,
                        96, 96,
                        PixelFormats.Gray8,
                        System.Windows.Media.Imaging.BitmapPalettes.Gray256,
                        result.RawImageData,
                        result.Step);
                // Bgr24 expects blue, green, red per pixel, the same order BayerToBGR produces.
                case 3:
                    return BitmapSource.Create(
                        result.Width,
                        result.Height,
                        96, 96,
                        PixelFormats.Bgr24,
                        null,
                        result.RawImageData,
                        result.Step);
                // Four channels are shown as Bgr32, where the fourth byte of each pixel is ignored
                // rather than read as alpha.
                case 4:
                    return BitmapSource.Create(
                        result.Width,
                        result.Height,
                        96, 96,
                        PixelFormats.Bgr32,
                        null,
                        result.RawImageData,
                        result.Step);
                // Any other channel count throws NotSupportedException.
                default:
                    throw new NotSupportedException(
                        $"지원하지 않는 채널 수입니다. channels={result.Channels}");
            }
        }

        /// <summary>
        /// RawImage(프레임)로부터 WriteableBitmap을 업데이트
        /// </summary>
        /// <param name="bitmap">업데이트할 WriteableBitmap</param>
        /// <param name="frame">변환할 프레임 데이터</param>
        /// <returns>업데이트된 WriteableBitmap</returns>
        /// <exception cref="NotSupportedException"></exception>
        public unsafe static WriteableBitmap RawImageToWpfImage(WriteableBitmap bitmap, RawImage frame)
        {
            #region Null 체크
            // A null frame leaves the bitmap untouched, so the last displayed image stays (or
            // null, if none was made yet).
            if (frame == null)
            {
                return bitmap;
            }
            #endregion

            // 새로운 프레임을 BGR8으로 변환
            var newFrame = frame;
            // Converters run in a fixed order, each passing through frames it does not handle:
            // Bayer becomes BGR8Packed, then RGB8, RGB8Packed or RGBA8Packed become BGR, then
            // Mono10/Mono12 (packed or not) become Mono8. The BGR8Packed string from the first
            // step contains neither RGB nor Mono, so the later two return it unchanged.
            newFrame = BayerToBGR(newFrame);
            newFrame = RGBToBGR(newFrame);
            newFrame = MonoToGray8(newFrame);

            #region WriteableBitmap 초기화/재생성
            // Both are derived from the converted frame; the palette stays null except for Gray8,
            // where Gray256 maps each byte to its gray level.
            System.Windows.Media.PixelFormat format;
            System.Windows.Media.Imaging.BitmapPalette paletteToUse = null;
            switch (newFrame.Channels)
            {
                case 1:
                    format = PixelFormats.Gray8;
                    paletteToUse = BitmapPalettes.Gray256;
                    break;
                case 3:
                    format = PixelFormats.Bgr24;
                    break;
                case 4:
                    format = PixelFormats.Bgr32;
                    break;
                default:
                    throw new NotSupportedException(
                        $"지원하지 않는 채널 수입니다. channels={newFrame.Channels}");
            }

            // The bitmap is reused across frames and rebuilt only when it is null or its width,
            // height or pixel format differs from the new frame. Callers must keep the returned
            // reference, since it may be a new object.
            if (bitmap == null ||
                bitmap.PixelWidth != newFrame.Width ||
                bitmap.PixelHeight != newFrame.Height ||
                bitmap.Format != format)
            {
                // The replacement uses 96 DPI and the palette chosen above; the previous bitmap is
                // just no longer referenced by this method.
                bitmap = new WriteableBitmap(
                    newFrame.Width,
                    newFrame.Height,
                    96, 96,
                    format,
                    paletteToUse);
            }
            #endregion

            // 픽셀 데이터 복사
            bitmap.Lock();
            // Lock is taken before try so Unlock in finally only runs for a locked bitmap. Both
            // calls, like any access to a WPF DispatcherObject, must happen on the thread that
            // owns the bitmap.
            try
            {
                // The source stride is the frame's Step; the destination stride is whatever WPF
                // chose for the back buffer, which may be larger.
                int srcStride = newFrame.Step;
                int dstStride = bitmap.BackBufferStride;

                // RawImage 배열과 WriteableBitmap의 BackBuffer 포인터를 둘 다 pin/fix
                fixed (byte* srcPtrBase = newFrame.RawImageData)
                {
                    // BackBuffer is unmanaged memory the garbage collector does not move, so only
                    // the managed source array needs the fixed pin.
                    byte* dstPtrBase = (byte*)bitmap.BackBuffer;

                    // Copies one row per iteration because the two strides can differ; each row is
                    // placed using each side's own stride, so padding on either side is kept out
                    // of the picture.
                    for (int row = 0; row < newFrame.Height; row++)
                    {
                        // 각 라인(row)에 대한 포인터 계산
                        byte* srcRow = srcPtrBase + (row * srcStride);
                        // dstStride is passed as capacity and srcStride as count, so if a frame's
                        // Step exceeded the back-buffer stride MemoryCopy would throw
                        // ArgumentOutOfRangeException, which still reaches Unlock through finally.
                        byte* dstRow = dstPtrBase + (row * dstStride);

                        // Buffer.MemoryCopy: dstPtr에 srcPtr을 복사
                        // ( dstStride >= srcStride라고 가정하고 srcStride만큼 복사)
                        Buffer.MemoryCopy(
                            srcRow,
                            dstRow,
                            dstStride,
                            srcStride
                        );
                    }
                }

                // 전체 업데이트 완료
                bitmap.AddDirtyRect(new Int32Rect(0, 0, newFrame.Width, newFrame.Height));
            }
            finally
            {
                // The dirty rectangle covering the whole frame is added while the lock is held;
                // after Unlock, WPF redraws that region from the back buffer.
                bitmap.Unlock();
            }

            // Returns either the caller's bitmap updated in place or the newly created one.
            return bitmap;
        }
        #endregion

        #region 흑백 변환
        /// <summary>
        /// Mono16 → Mono8 등으로 변환
        /// </summary>
        /// <param name="rawImage">변환할 RawImage 객체</param>
        /// <returns>변환된 RawImage 객체</returns>
        public static unsafe RawImage MonoToGray8(RawImage rawImage)
        {
            // 이미 Mono8이라면 그대로 반환
            if (rawImage.PixelFormat == "Mono8")
                return rawImage;

            // Mono 계열이 아니면 그대로 반환
            if (!rawImage.PixelFormat.Contains("Mono"))
                return rawImage;

            // ---------------------------
            // 1) PixelFormat -> PvPixelType
            // ---------------------------
            PvDotNet.PvPixelType expectedPixelType;
            // Only these four Mono formats are converted; Mono8 already returned above, and any
            // other Mono string, such as Mono16, falls to default and comes back unchanged.
            switch (rawImage.PixelFormat)
            {
                case "Mono10":
                    expectedPixelType = PvPixelType.PvPixelMono10;
                    break;
                case "Mono12":
                    expectedPixelType = PvPixelType.PvPixelMono12;
                    break;
                case "Mono10Packed":
                    expectedPixelType = PvPixelType.PvPixelMono10Packed;
                    break;
                case "Mono12Packed":
                    expectedPixelType = PvPixelType.PvPixelMono12Packed;
                    break;
                default:
                    // 지원하지 않는 Mono 포맷이면 그대로 반환
                    return rawImage;
            }

            // PvBuffer 선언
            PvBuffer inBuffer = null;
            // All three start null so the finally block can dispose whichever were created before
            // an exception.
            PvBuffer convertedBuffer = null;
            PvBufferConverter converter = null;

            try
            {
                // -------------------------------------
                // 2) PvBuffer + PvBufferConverter 초기화
                // -------------------------------------

                // 입력용 PvBuffer
                inBuffer = new PvBuffer();

                // 출력용 PvBuffer
                convertedBuffer = new PvBuffer();

                // 변환기(PvBufferConverter)
                converter = new PvBufferConverter();

                // ---------------------------------------------------------
                // 3) convertedBuffer에 Mono8 이미지(Alloc)로 메모리 할당
                // ---------------------------------------------------------
                // PvPixelMono8 = 0x01080001
                convertedBuffer.Image.Alloc(
                    (UInt32)rawImage.Width,
                    (UInt32)rawImage.Height,
                    PvPixelType.PvPixelMono8);

                // ---------------------------------------------------------
                // 4) inBuffer에 원본 이미지를 Attach하여 PvBuffer 초기화
                // ---------------------------------------------------------
                fixed (byte* srcPtr = rawImage.RawImageData)
                {
                    // Attach hands the pinned array's address to the input buffer with the input's
                    // Width, Height and mapped pixel type, so the array must hold a full image in
                    // that type, and Convert must run inside this fixed block while the address
                    // stays pinned.
                    inBuffer.Image.Attach(
                        srcPtr,
                        (UInt32)rawImage.Width,
                        (UInt32)rawImage.Height,
                        expectedPixelType);

                    // ---------------------------------------------------------
                    // 5) 변환 수행: converter.Convert(inBuffer, convertedBuffer)
                    // ---------------------------------------------------------
                    converter.Convert(inBuffer, convertedBuffer);
                }

                // ---------------------------------------------------------
                // 6) 변환된 이미지(Buffer -> RawImage)로 복사
                // ---------------------------------------------------------
                int dataSize = (int)convertedBuffer.Image.ImageSize;

                // 관리드(Mono8) 버퍼 준비
                byte[] resultData = new byte[dataSize];

                // (A) PvBuffer.Image.DataPointer => 비관리 포인터
                // (B) Marshal.Copy로 managed 배열에 복사
                System.Runtime.InteropServices.Marshal.Copy(
                    (IntPtr)convertedBuffer.Image.DataPointer,
                    resultData,
                    0,
                    dataSize);

                // 결과 RawImage 만들기
                return new RawImage(
                    RawImageData: resultData,
                    Width: (int)convertedBuffer.Image.Width,
                    Height: (int)convertedBuffer.Image.Height,
                    Channels: 1,
                    BufferSize: dataSize,
                    Step: (int)convertedBuffer.Image.Width,
                    PixelFormat: "Mono8"
                );
            }
            finally
            {
                // Disposed whether conversion succeeds or throws; by then the result already lives
                // in the managed resultData array, so releasing the native buffers loses nothing.
                convertedBuffer?.Dispose();
                inBuffer?.Dispose();
                converter?.Dispose();
            }
        }

        /// <summary>
        /// Bayer → Mono8 등으로 변환
        /// </summary>
        /// <param name="rawImage">변환할 RawImage 객체</param>
        /// <returns>변환된 RawImage 객체</returns>
        public static unsafe RawImage BayerToGray8(RawImage rawImage)
        {
            // Bayer 계열이 아니면 그대로 반환
            if (!rawImage.PixelFormat.Contains("Bayer"))
                return rawImage;

            // ---------------------------
            // 1) PixelFormat -> PvPixelType
            // ---------------------------
            PvDotNet.PvPixelType expectedPixelType;
            // Maps each of the 20 supported Bayer strings (four color orders at 8, 10, 12,
            // 10Packed and 12Packed) to its PvPixelType; any other Bayer string is returned
            // unchanged.
            switch (rawImage.PixelFormat)
            {
                case "BayerBG8":
                    expectedPixelType = PvPixelType.PvPixelBayerBG8;
                    break;
                case "BayerGB8":
                    expectedPixelType = PvPixelType.PvPixelBayerGB8;
                    break;
                case "BayerRG8":
                    expectedPixelType = PvPixelType.PvPixelBayerRG8;
                    break;
                case "BayerGR8":
                    expectedPixelType = PvPixelType.PvPixelBayerGR8;
                    break;
                case "BayerBG10":
                    expectedPixelType = PvPixelType.PvPixelBayerBG10;
                    break;
                case "BayerGB10":
                    expectedPixelType = PvPixelType.PvPixelBayerGB10;
                    break;
                case "BayerRG10":
                    expectedPixelType = PvPixelType.PvPixelBayerRG10;
                    break;
                case "BayerGR10":
                    expectedPixelType = PvPixelType.PvPixelBayerGR10;
                    break;
                case "BayerBG12":
                    expectedPixelType = PvPixelType.PvPixelBayerBG12;
                    break;
                case "BayerGB12":
                    expectedPixelType = PvPixelType.PvPixelBayerGB12;
                    break;
                case "BayerRG12":
                    expectedPixelType = PvPixelType.PvPixelBayerRG12;
                    break;
                case "BayerGR12":
                    expectedPixelType = PvPixelType.PvPixelBayerGR12;
                    break;
                case "BayerBG10Packed":
                    expectedPixelType = PvPixelType.PvPixelBayerBG10Packed;
                    break;
                case "BayerGB10Packed":
                    expectedPixelType = PvPixelType.PvPixelBayerGB10Packed;
                    break;
                case "BayerRG10Packed":
                    expectedPixelType = PvPixelType.PvPixelBayerRG10Packed;
                    break;
                case "BayerGR10Packed":
                    expectedPixelType = PvPixelType.PvPixelBayerGR10Packed;
                    break;
                case "BayerBG12Packed":
                    expectedPixelType = PvPixelType.PvPixelBayerBG12Packed;
                    break;
                case "BayerGB12Packed":
                    expectedPixelType = PvPixelType.PvPixelBayerGB12Packed;
                    break;
                case "BayerRG12Packed":
                    expectedPixelType = PvPixelType.PvPixelBayerRG12Packed;
                    break;
                case "BayerGR12Packed":
                    expectedPixelType = PvPixelType.PvPixelBayerGR12Packed;
                    break;
                default:
                    // 지원하지 않는 Bayer 포맷이면 그대로 반환
                    return rawImage;
            }

            // PvBuffer 선언
            PvBuffer inBuffer = null;
            // Null until created, so a failure while constructing one of them still lets finally
            // dispose the others.
            PvBuffer convertedBuffer = null;
            PvBufferConverter converter = null;

            try
            {
                // -------------------------------------
                // 2) PvBuffer + PvBufferConverter 초기화
                // -------------------------------------

                // 입력용 PvBuffer
                inBuffer = new PvBuffer();

                // 출력용 PvBuffer
                convertedBuffer = new PvBuffer();

                // 변환기(PvBufferConverter)
                converter = new PvBufferConverter();

                // ---------------------------------------------------------
                // 3) convertedBuffer에 Mono8 이미지(Alloc)로 메모리 할당
                // ---------------------------------------------------------
                // PvPixelMono8 = 0x01080001
                convertedBuffer.Image.Alloc(
                    (UInt32)rawImage.Width,
                    (UInt32)rawImage.Height,
                    PvPixelType.PvPixelMono8);

                // ---------------------------------------------------------
                // 4) inBuffer에 원본 이미지를 Attach하여 PvBuffer 초기화
                // ---------------------------------------------------------
                fixed (byte* srcPtr = rawImage.RawImageData)
                {
                    // The source array is pinned only inside this block, so the attach and the
                    // conversion that reads from it both have to stay here. No BayerFilter is set,
                    // so the converter's own default filter is used for this gray output.
                    inBuffer.Image.Attach(
                        srcPtr,
                        (UInt32)rawImage.Width,
                        (UInt32)rawImage.Height,
                        expectedPixelType);

                    // ---------------------------------------------------------
                    // 5) 변환 수행: converter.Convert(inBuffer, convertedBuffer)
                    // ---------------------------------------------------------
                    converter.Convert(inBuffer, convertedBuffer);
                }

                // ---------------------------------------------------------
                // 6) 변환된 이미지(Buffer -> RawImage)로 복사
                // ---------------------------------------------------------
                int dataSize = (int)convertedBuffer.Image.ImageSize;

                // 관리드(Mono8) 버퍼 준비
                byte[] resultData = new byte[dataSize];

                // (A) PvBuffer.Image.DataPointer => 비관리 포인터
                // (B) Marshal.Copy로 managed 배열에 복사
                System.Runtime.InteropServices.Marshal.Copy(
                    (IntPtr)convertedBuffer.Image.DataPointer,
                    resultData,
                    0,
                    dataSize);

                // 결과 RawImage 만들기
                return new RawImage(
                    RawImageData: resultData,
                    Width: (int)convertedBuffer.Image.Width,
                    Height: (int)convertedBuffer.Image.Height,
                    Channels: 1,
                    BufferSize: dataSize,
                    Step: (int)convertedBuffer.Image.Width,
                    PixelFormat: "Mono8"
                );
            }
            finally
            {
                // Releases the native buffers and converter; the returned RawImage holds only
                // managed data, with Step equal to Width and Channels 1.
                convertedBuffer?.Dispose();
                inBuffer?.Dispose();
                converter?.Dispose();
            }
        }
        #endregion

        #region 컬러 변환
        /// <summary>
        /// Bayer → BGR 등으로 변환 (Pleora .NET 라이브러리)
        /// </summary>
        /// <param name="rawImage">변환할 RawImage 객체</param>
        /// <param name="bayerInterpolation">Bayer 보간 방식</param>
        /// <returns>변환된 RawImage 객체</returns>
        public static unsafe RawImage BayerToBGR(
            RawImage rawImage,
            BayerInterpolation bayerInterpolation = BayerInterpolation.FilterSimple)
        {
            // Non-Bayer frames come back unchanged, which is what lets RawImageToWpfImage call
            // this on every frame.
            if (!rawImage.PixelFormat.Contains("Bayer"))
                return rawImage;

            // ---------------------------
            // 1) PixelFormat -> PvPixelType
            // ---------------------------
            PvDotNet.PvPixelType expectedPixelType;
            // Same 20 Bayer strings as BayerToGray8; unmapped Bayer strings are returned as they
            // are.
            switch (rawImage.PixelFormat)
            {
                case "BayerBG8":
                    expectedPixelType = PvPixelType.PvPixelBayerBG8;
                    break;
                case "BayerGB8":
                    expectedPixelType = PvPixelType.PvPixelBayerGB8;
                    break;
                case "BayerRG8":
                    expectedPixelType = PvPixelType.PvPixelBayerRG8;
                    break;
                case "BayerGR8":
                    expectedPixelType = PvPixelType.PvPixelBayerGR8;
                    break;
                case "BayerBG10":
                    expectedPixelType = PvPixelType.PvPixelBayerBG10;
                    break;
                case "BayerGB10":
                    expectedPixelType = PvPixelType.PvPixelBayerGB10;
                    break;
                case "BayerRG10":
                    expectedPixelType = PvPixelType.PvPixelBayerRG10;
                    break;
                case "BayerGR10":
                    expectedPixelType = PvPixelType.PvPixelBayerGR10;
                    break;
                case "BayerBG12":
                    expectedPixelType = PvPixelType.PvPixelBayerBG12;
                    break;
                case "BayerGB12":
                    expectedPixelType = PvPixelType.PvPixelBayerGB12;
                    break;
                case "BayerRG12":
                    expectedPixelType = PvPixelType.PvPixelBayerRG12;
                    break;
                case "BayerGR12":
                    expectedPixelType = PvPixelType.PvPixelBayerGR12;
                    break;
                case "BayerBG10Packed":
                    expectedPixelType = PvPixelType.PvPixelBayerBG10Packed;
                    break;
                case "BayerGB10Packed":
                    expectedPixelType = PvPixelType.PvPixelBayerGB10Packed;
                    break;
                case "BayerRG10Packed":
                    expectedPixelType = PvPixelType.PvPixelBayerRG10Packed;
                    break;
                case "BayerGR10Packed":
                    expectedPixelType = PvPixelType.PvPixelBayerGR10Packed;
                    break;
                case "BayerBG12Packed":
                    expectedPixelType = PvPixelType.PvPixelBayerBG12Packed;
                    break;
                case "BayerGB12Packed":
                    expectedPixelType = PvPixelType.PvPixelBayerGB12Packed;
                    break;
                case "BayerRG12Packed":
                    expectedPixelType = PvPixelType.PvPixelBayerRG12Packed;
                    break;
                case "BayerGR12Packed":
                    expectedPixelType = PvPixelType.PvPixelBayerGR12Packed;
                    break;
                default:
                    // 지원하지 않는 Bayer 포맷이면 그대로 반환
                    return rawImage;
            }

            // PvBuffer 선언
            PvBuffer inBuffer = null;
            // Null until created, so finally can dispose whichever objects exist even if an
            // earlier step throws.
            PvBuffer convertedBuffer = null;
            PvBufferConverter converter = null;

            try
            {
                // -------------------------------------
                // 2) PvBuffer + PvBufferConverter 초기화
                // -------------------------------------

                // 입력용 PvBuffer
                inBuffer = new PvBuffer();

                // 출력용 PvBuffer
                convertedBuffer = new PvBuffer();

                // 변환기(PvBufferConverter)
                converter = new PvBufferConverter();

                // ---------------------------------------------------------
                // 3) convertedBuffer에 Bgr8 이미지(Alloc)로 메모리 할당
                // ---------------------------------------------------------
                // PvPixelBGR8 = 0x02180015
                convertedBuffer.Image.Alloc(
                    (UInt32)rawImage.Width,
                    (UInt32)rawImage.Height,
                    PvPixelType.PvPixelBGR8);

                // ---------------------------------------------------------
                // 4) inBuffer에 원본 이미지를 Attach하여 PvBuffer 초기화
                // ---------------------------------------------------------
                fixed (byte* srcPtr = rawImage.RawImageData)
                {
                    // The input buffer refers to the pinned array through its address, so the
                    // conversion below must finish before this fixed block ends.
                    inBuffer.Image.Attach(
                        srcPtr,
                        (UInt32)rawImage.Width,
                        (UInt32)rawImage.Height,
                        expectedPixelType);

                    // ---------------------------------------------------------
                    // 5) 변환 수행: converter.Convert(inBuffer, convertedBuffer)
                    // ---------------------------------------------------------
                    converter.BayerFilter = (PvBayerFilterType)bayerInterpolation;
                    // BayerFilter comes from the caller's BayerInterpolation by a plain enum cast,
                    // so the two enums have to share numeric values; with the default argument
                    // every call uses FilterSimple.
                    converter.Convert(inBuffer, convertedBuffer);
                }

                // ---------------------------------------------------------
                // 6) 변환된 이미지(Buffer -> RawImage)로 복사
                // ---------------------------------------------------------
                int dataSize = (int)convertedBuffer.Image.ImageSize;

                // 결과 배열
                byte[] resultData = new byte[dataSize];
                // The result's Step is set to Width × 3, e.g. 1920 for a 640-pixel row, so
                // consumers treat the output rows as unpadded.
                System.Runtime.InteropServices.Marshal.Copy(
                    (IntPtr)convertedBuffer.Image.DataPointer,
                    resultData,
                    0,
                    dataSize
                );

                // 새로운 RawImage 생성
                return new RawImage(
                    RawImageData: resultData,
                    Width: (int)convertedBuffer.Image.Width,
                    Height: (int)convertedBuffer.Image.Height,
                    Channels: 3,
                    BufferSize: dataSize,
                    Step: (int)convertedBuffer.Image.Width * 3,
                    PixelFormat: "BGR8Packed"
                );
            }
            finally
            {
                // Native resources are freed on every exit path, including a failed Alloc or
                // Convert.
                convertedBuffer?.Dispose();
                inBuffer?.Dispose();
                converter?.Dispose();
            }
        }

        /// <summary>
        /// Bayer → RGB 등으로 변환 (Pleora .NET 라이브러리)
        /// </summary>
        /// <param name="rawImage">변환할 RawImage 객체</param>
        /// <param name="bayerInterpolation">Bayer 보간 방식</param>
        /// <returns>변환된 RawImage 객체</returns>
        public static unsafe RawImage BayerToRGB(
            RawImage rawImage,
            BayerInterpolation bayerInterpolation = BayerInterpolation.FilterSimple)
        {
            // Non-Bayer frames are returned unchanged, so this can be chained like the other
            // converters.
            if (!rawImage.PixelFormat.Contains("Bayer"))
                return rawImage;

            // ---------------------------
            // 1) PixelFormat -> PvPixelType
            // ---------------------------
            PvDotNet.PvPixelType expectedPixelType;
            // Same 20 Bayer mappings as the BGR and gray variants.
            switch (rawImage.PixelFormat)
            {
                case "BayerBG8":
                    expectedPixelType = PvPixelType.PvPixelBayerBG8;
                    break;
                case "BayerGB8":
                    expectedPixelType = PvPixelType.PvPixelBayerGB8;
                    break;
                case "BayerRG8":
                    expectedPixelType = PvPixelType.PvPixelBayerRG8;
                    break;
                case "BayerGR8":
                    expectedPixelType = PvPixelType.PvPixelBayerGR8;
                    break;
                case "BayerBG10":
                    expectedPixelType = PvPixelType.PvPixelBayerBG10;
                    break;
                case "BayerGB10":
                    expectedPixelType = PvPixelType.PvPixelBayerGB10;
                    break;
                case "BayerRG10":
                    expectedPixelType = PvPixelType.PvPixelBayerRG10;
                    break;
                case "BayerGR10":
                    expectedPixelType = PvPixelType.PvPixelBayerGR10;
                    break;
                case "BayerBG12":
                    expectedPixelType = PvPixelType.PvPixelBayerBG12;
                    break;
                case "BayerGB12":
                    expectedPixelType = PvPixelType.PvPixelBayerGB12;
                    break;
                case "BayerRG12":
                    expectedPixelType = PvPixelType.PvPixelBayerRG12;
                    break;
                case "BayerGR12":
                    expectedPixelType = PvPixelType.PvPixelBayerGR12;
                    break;
                case "BayerBG10Packed":
                    expectedPixelType = PvPixelType.PvPixelBayerBG10Packed;
                    break;
                case "BayerGB10Packed":
                    expectedPixelType = PvPixelType.PvPixelBayerGB10Packed;
                    break;
                case "BayerRG10Packed":
                    expectedPixelType = PvPixelType.PvPixelBayerRG10Packed;
                    break;
                case "BayerGR10Packed":
                    expectedPixelType = PvPixelType.PvPixelBayerGR10Packed;
                    break;
                case "BayerBG12Packed":
                    expectedPixelType = PvPixelType.PvPixelBayerBG12Packed;
                    break;
                case "BayerGB12Packed":
                    expectedPixelType = PvPixelType.PvPixelBayerGB12Packed;
                    break;
                case "BayerRG12Packed":
                    expectedPixelType = PvPixelType.PvPixelBayerRG12Packed;
                    break;
                case "BayerGR12Packed":
                    expectedPixelType = PvPixelType.PvPixelBayerGR12Packed;
                    break;
                default:
                    // 지원하지 않는 Bayer 포맷이면 그대로 반환
                    return rawImage;
            }

            // PvBuffer 선언
            PvBuffer inBuffer = null;
            // Null until created so finally can skip objects that were never made.
            PvBuffer convertedBuffer = null;
            PvBufferConverter converter = null;

            try
            {
                // -------------------------------------
                // 2) PvBuffer + PvBufferConverter 초기화
                // -------------------------------------

                // 입력용 PvBuffer
                inBuffer = new PvBuffer();

                // 출력용 PvBuffer
                convertedBuffer = new PvBuffer();

                // 변환기(PvBufferConverter)
                converter = new PvBufferConverter();

                // ---------------------------------------------------------
                // 3) convertedBuffer에 RGB8 이미지(Alloc)로 메모리 할당
                // ---------------------------------------------------------
                // PvPixelRGB8 = 0x02180014
                convertedBuffer.Image.Alloc(
                    (UInt32)rawImage.Width,
                    (UInt32)rawImage.Height,
                    PvPixelType.PvPixelRGB8);

                // ---------------------------------------------------------
                // 4) inBuffer에 원본 이미지를 Attach하여 PvBuffer 초기화
                // ---------------------------------------------------------
                fixed (byte* srcPtr = rawImage.RawImageData)
                {
                    // Conversion reads through this attached address, so it must run inside the
                    // fixed block that pins RawImageData.
                    inBuffer.Image.Attach(
                        srcPtr,
                        (UInt32)rawImage.Width,
                        (UInt32)rawImage.Height,
                        expectedPixelType);

                    // ---------------------------------------------------------
                    // 5) 변환 수행: converter.Convert(inBuffer, convertedBuffer)
                    // ---------------------------------------------------------
                    converter.BayerFilter = (PvBayerFilterType)bayerInterpolation;
                    // The filter set just before this call applies to the Bayer interpolation into
                    // RGB8.
                    converter.Convert(inBuffer, convertedBuffer);
                }

                // ---------------------------------------------------------
                // 6) 변환된 이미지(Buffer -> RawImage)로 복사
                // ---------------------------------------------------------
                int dataSize = (int)convertedBuffer.Image.ImageSize;

                // 결과 배열
                byte[] resultData = new byte[dataSize];
                // Output is tagged RGB8Packed; CreateBitmap(RawImage) would pass such a frame
                // through RGBToBGR before building a bitmap.
                System.Runtime.InteropServices.Marshal.Copy(
                    (IntPtr)convertedBuffer.Image.DataPointer,
                    resultData,
                    0,
                    dataSize
                );

                // 새로운 RawImage 생성
                return new RawImage(
                    RawImageData: resultData,
                    Width: (int)convertedBuffer.Image.Width,
                    Height: (int)convertedBuffer.Image.Height,
                    Channels: 3,
                    BufferSize: dataSize,
                    Step: (int)convertedBuffer.Image.Width * 3,
                    PixelFormat: "RGB8Packed"
                );
            }
            finally
            {
                // Frees the native buffers and converter on every exit path.
                convertedBuffer?.Dispose();
                inBuffer?.Dispose();
                converter?.Dispose();
            }
        }

        /// <summary>
        /// RGB → BGR로 변환
        /// </summary>
        /// <param name="rawImage">변환할 RawImage 객체</param>
        /// <returns>변환된 RawImage 객체</returns>
        public unsafe static RawImage RGBToBGR(RawImage rawImage)
        {
            // 1) 입력 체크
            if (!rawImage.PixelFormat.Contains("RGB"))    // RGB 이미지인지 확인
                return rawImage;   // RGB가 아니면 변환 불필요 → 그대로 반환

            // 2) Pleora 라이브러리에서 사용할 픽셀 타입 확인
            //    RGB8 => PvPixelRGB8
            //    BGR8 => PvPixelBGR8
            PvPixelType inputPixelType, outputPixelType;
            string outputPixelFormat;
            int outputChannels;
            // RGB8 and RGB8Packed become 3-channel BGR8, RGBA8Packed becomes 4-channel
            // BGRA8Packed; any other string containing RGB comes back unchanged. The 3-channel
            // output is tagged BGR8, not BGR8Packed as from BayerToBGR.
            switch (rawImage.PixelFormat)
            {
                case "RGB8":
                case "RGB8Packed":
                    inputPixelType = PvPixelType.PvPixelRGB8;
                    outputPixelType = PvPixelType.PvPixelBGR8;
                    outputPixelFormat = "BGR8";
                    outputChannels = 3;
                    break;
                case "RGBA8Packed":
                    inputPixelType = PvPixelType.PvPixelRGBa8;
                    outputPixelType = PvPixelType.PvPixelBGRa8;
                    outputPixelFormat = "BGRA8Packed";
                    outputChannels = 4;
                    break;
                default:
                    // 그 외 포맷은 변환 안 함
                    return rawImage;
            }

            // 3) Pleora PvBuffer를 사용해 변환
            // using-block 대신 수동으로 Dispose() 호출
            PvBuffer inputBuffer = null;
            // Null until created so finally disposes only what exists.
            PvBuffer outputBuffer = null;
            PvBufferConverter converter = null;

            try
            {
                // 입력 버퍼 준비
                inputBuffer = new PvBuffer();

                // 출력 버퍼 준비 (BGR)
                outputBuffer = new PvBuffer();

                // 변환기 객체
                converter = new PvBufferConverter();

                // Output is allocated at the input's size in the target type before the source is
                // attached.
                outputBuffer.Image.Alloc(
                    (UInt32)rawImage.Width,
                    (UInt32)rawImage.Height,
                    outputPixelType
                );

                fixed (byte* srcPtr = rawImage.RawImageData)
                {
                    // The input type comes from the switch, so RGBA input is read as four bytes
                    // per pixel and RGB as three.
                    inputBuffer.Image.Attach(
                        srcPtr,                          // 원본 배열 포인터
                        (UInt32)rawImage.Width,          // 이미지 폭
                        (UInt32)rawImage.Height,         // 이미지 높이
                        inputPixelType
                    );

                    // 실제 변환
                    converter.Convert(inputBuffer, outputBuffer);
                }

                // 4) 변환된 이미지(Buffer) → RawImage로 저장
                //    PvBuffer에서 데이터를 빼내어 새 배열에 기록
                int dataSize = (int)outputBuffer.Image.ImageSize;
                // dataSize comes from the output buffer's image size, not from the input's
                // BufferSize.
                byte[] bgrData = new byte[dataSize];

                // PvBuffer → Managed 배열 복사
                System.Runtime.InteropServices.Marshal.Copy(
                    (IntPtr)outputBuffer.Image.DataPointer,
                    bgrData,
                    0,
                    dataSize
                );

                // Step is Width × channels, e.g. 640 × 4 = 2560 for RGBA input; width and height
                // are taken from the input rather than the output buffer.
                int newStep = rawImage.Width * outputChannels;

                // 변환된 데이터를 RawImage 객체로 생성
                return new RawImage(
                    RawImageData: bgrData,          // 변환된 배열
                    Width: rawImage.Width,       // 폭/높이는 그대로
                    Height: rawImage.Height,     // 높이도 그대로
                    Channels: outputChannels,    // 출력 채널 수
                    BufferSize: dataSize,          // 배열 크기
                    Step: newStep,               // 1행당 Width*채널 수 바이트
                    PixelFormat: outputPixelFormat
                );
            }
            finally
            {
                // finally 블록에서 Dispose 순서대로 해제
                outputBuffer?.Dispose();
                // Each object is disposed if it was created, whether or not the conversion
                // succeeded.
                inputBuffer?.Dispose();
                converter?.Dispose();
            }
        }

        /// <summary>
        /// BGR → RGB로 변환
        /// </summary>
        /// <param name="rawImage">변환할 RawImage 객체</param>
        /// <returns>변환된 RawImage 객체</returns>
        public unsafe static RawImage BGRToRGB(RawImage rawImage)
        {
            // 1) 입력 체크
            if (!rawImage.PixelFormat.Contains("BGR"))    // BGR 이미지인지 확인
                return rawImage;   // BGR가 아니면 변환 불필요 → 그대로 반환

            // 2) Pleora 라이브러리에서 사용할 픽셀 타입 확인
            //    RGB8 => PvPixelRGB8
            //    BGR8 => PvPixelBGR8
            PvPixelType inputPixelType, outputPixelType;
            string outputPixelFormat;
            int outputChannels;
            // Accepts both BGR8 (from RGBToBGR) and BGR8Packed (from BayerToBGR and
            // YUV422PackedToBGR); BGRA8Packed becomes 4-channel RGBA8Packed, and any other BGR
            // string comes back unchanged.
            switch (rawImage.PixelFormat)
            {
                case "BGR8":
                case "BGR8Packed":
                    inputPixelType = PvPixelType.PvPixelBGR8;
                    outputPixelType = PvPixelType.PvPixelRGB8;
                    outputPixelFormat = "RGB8";
                    outputChannels = 3;
                    break;
                case "BGRA8Packed":
                    inputPixelType = PvPixelType.PvPixelBGRa8;
                    outputPixelType = PvPixelType.PvPixelRGBa8;
                    outputPixelFormat = "RGBA8Packed";
                    outputChannels = 4;
                    break;
                default:
                    // 그 외 포맷은 변환 안 함
                    return rawImage;
            }

            // 3) Pleora PvBuffer를 사용해 변환
            // using-block 대신 수동으로 Dispose() 호출
            PvBuffer inputBuffer = null;
            PvBuffer outputBuffer = null;
            PvBufferConverter converter = null;

            try
            {
                // 입력 버퍼 준비
                inputBuffer = new PvBuffer();

                // 출력 버퍼 준비 (RGB)
                outputBuffer = new PvBuffer();

                // 변환기 객체
                converter = new PvBufferConverter();

                // The output buffer is sized from the input's width and height in the chosen RGB
                // type.
                outputBuffer.Image.Alloc(
                    (UInt32)rawImage.Width,
                    (UInt32)rawImage.Height,
                    outputPixelType
                );

                fixed (byte* srcPtr = rawImage.RawImageData)
                {
                    // Reads the source through the pinned address, so Convert must stay within
                    // this fixed block.
                    inputBuffer.Image.Attach(
                        srcPtr,                          // 원본 배열 포인터
                        (UInt32)rawImage.Width,          // 이미지 폭
                        (UInt32)rawImage.Height,         // 이미지 높이
                        inputPixelType
                    );

                    // 실제 변환
                    converter.Convert(inputBuffer, outputBuffer);
                }

                // 4) 변환된 이미지(Buffer) → RawImage로 저장
                //    PvBuffer에서 데이터를 빼내어 새 배열에 기록
                int dataSize = (int)outputBuffer.Image.ImageSize;
                byte[] rgbData = new byte[dataSize];

                // PvBuffer → Managed 배열 복사
                System.Runtime.InteropServices.Marshal.Copy(
                    (IntPtr)outputBuffer.Image.DataPointer,
                    rgbData,
                    0,
                    dataSize
                );

                // Step is Width × channels, e.g. 640 × 3 = 1920 for BGR8 input, assuming unpadded
                // rows.
                int newStep = rawImage.Width * outputChannels;

                // 변환된 데이터를 RawImage 객체로 생성
                return new RawImage(
                    RawImageData: rgbData,          // 변환된 배열
                    Width: rawImage.Width,       // 폭/높이는 그대로
                    Height: rawImage.Height,     // 높이도 그대로
                    Channels: outputChannels,    // 출력 채널 수
                    BufferSize: dataSize,          // 배열 크기
                    Step: newStep,               // 1행당 Width*채널 수 바이트
                    PixelFormat: outputPixelFormat
                );
            }
            finally
            {
                // finally 블록에서 Dispose 순서대로 해제
                outputBuffer?.Dispose();
                // Releases the native objects on every exit path; the result already sits in
                // rgbData.
                inputBuffer?.Dispose();
                converter?.Dispose();
            }
        }

        /// <summary>
        /// YUV422Packed → RGB 등으로 변환
        /// </summary>
        /// <param name="rawImage">변환할 RawImage 객체</param>
        /// <returns>변환된 RawImage 객체</returns>
        public static unsafe RawImage YUV422PackedToRGB(RawImage rawImage)
        {
            // Exact match only, unlike the Contains checks elsewhere, so a string that merely
            // includes YUV422Packed is returned unchanged.
            if (rawImage.PixelFormat != "YUV422Packed")
                return rawImage;

            // Null until created, so finally can dispose whatever exists if a later step throws.
            PvBuffer inBuffer = null;
            PvBuffer convertedBuffer = null;
            PvBufferConverter converter = null;

            try
            {
                // -------------------------------------
                // 2) PvBuffer + PvBufferConverter 초기화
                // -------------------------------------

                // 입력용 PvBuffer
                inBuffer = new PvBuffer();

                // 출력용 PvBuffer
                convertedBuffer = new PvBuffer();

                // 변환기(PvBufferConverter)
                converter = new PvBufferConverter();

                // ---------------------------------------------------------
                // 3) convertedBuffer에 RGB8 이미지(Alloc)로 메모리 할당
                // ---------------------------------------------------------
                // PvPixelRGB8 = 0x02180014
                convertedBuffer.Image.Alloc(
                    (UInt32)rawImage.Width,
                    (UInt32)rawImage.Height,
                    PvPixelType.PvPixelRGB8);

                // ---------------------------------------------------------
                // 4) inBuffer에 원본 이미지를 Attach하여 PvBuffer 초기화
                // ---------------------------------------------------------
                fixed (byte* srcPtr = rawImage.RawImageData)
                {
                    // The input type is fixed to PvPixelYUV422Packed, since only that exact format
                    // gets this far; no Bayer filter applies.
                    inBuffer.Image.Attach(
                        srcPtr,
                        (UInt32)rawImage.Width,
                        (UInt32)rawImage.Height,
                        PvPixelType.PvPixelYUV422Packed);

                    // ---------------------------------------------------------
                    // 5) 변환 수행: converter.Convert(inBuffer, convertedBuffer)
                    // ---------------------------------------------------------
                    converter.Convert(inBuffer, convertedBuffer);
                }

                // ---------------------------------------------------------
                // 6) 변환된 이미지(Buffer -> RawImage)로 복사
                // ---------------------------------------------------------
                int dataSize = (int)convertedBuffer.Image.ImageSize;

                // 결과 배열
                byte[] resultData = new byte[dataSize];
                // Copies the RGB8 output into a managed array so the native buffer can be released
                // in finally.
                System.Runtime.InteropServices.Marshal.Copy(
                    (IntPtr)convertedBuffer.Image.DataPointer,
                    resultData,
                    0,
                    dataSize
                );

                // Tagged RGB8Packed with 3 channels and Step = Width × 3, e.g. 1920 for a
                // 640-pixel row.
                return new RawImage(
                    RawImageData: resultData,
                    Width: (int)convertedBuffer.Image.Width,
                    Height: (int)convertedBuffer.Image.Height,
                    Channels: 3,
                    BufferSize: dataSize,
                    Step: (int)convertedBuffer.Image.Width * 3,
                    PixelFormat: "RGB8Packed"
                );
            }
            finally
            {
                // Frees the native buffers and converter whether conversion succeeded or threw.
                convertedBuffer?.Dispose();
                inBuffer?.Dispose();
                converter?.Dispose();
            }
        }

        /// <summary>
        /// YUV422Packed → BGR 등으로 변환
        /// </summary>
        /// <param name="rawImage">변환할 RawImage 객체</param>
        /// <returns>변환된 RawImage 객체</returns>
        public static unsafe RawImage YUV422PackedToBGR(RawImage rawImage)
        {
            // Exact string match, so only frames tagged exactly YUV422Packed are converted.
            if (rawImage.PixelFormat != "YUV422Packed")
                return rawImage;

            // Null until created so a failure during setup still disposes the objects already
            // made.
            PvBuffer inBuffer = null;
            PvBuffer convertedBuffer = null;
            PvBufferConverter converter = null;

            try
            {
                // -------------------------------------
                // 2) PvBuffer + PvBufferConverter 초기화
                // -------------------------------------

                // 입력용 PvBuffer
                inBuffer = new PvBuffer();

                // 출력용 PvBuffer
                convertedBuffer = new PvBuffer();

                // 변환기(PvBufferConverter)
                converter = new PvBufferConverter();

                // ---------------------------------------------------------
                // 3) convertedBuffer에 BGR8 이미지(Alloc)로 메모리 할당
                // ---------------------------------------------------------
                // PvPixelBGR8 = 0x02180015
                convertedBuffer.Image.Alloc(
                    (UInt32)rawImage.Width,
                    (UInt32)rawImage.Height,
                    PvPixelType.PvPixelBGR8);

                // ---------------------------------------------------------
                // 4) inBuffer에 원본 이미지를 Attach하여 PvBuffer 초기화
                // ---------------------------------------------------------
                fixed (byte* srcPtr = rawImage.RawImageData)
                {
                    // The YUV422Packed input is read through the pinned address, so conversion
                    // must finish inside this fixed block.
                    inBuffer.Image.Attach(
                        srcPtr,
                        (UInt32)rawImage.Width,
                        (UInt32)rawImage.Height,
                        PvPixelType.PvPixelYUV422Packed);

                    // ---------------------------------------------------------
                    // 5) 변환 수행: converter.Convert(inBuffer, convertedBuffer)
                    // ---------------------------------------------------------
                    converter.Convert(inBuffer, convertedBuffer);
                }

                // ---------------------------------------------------------
                // 6) 변환된 이미지(Buffer -> RawImage)로 복사
                // ---------------------------------------------------------
                int dataSize = (int)convertedBuffer.Image.ImageSize;

                // 결과 배열
                byte[] resultData = new byte[dataSize];
                System.Runtime.InteropServices.Marshal.Copy(
                    (IntPtr)convertedBuffer.Image.DataPointer,
                    resultData,
                    0,
                    dataSize
                );

                // BGR8Packed with 3 channels is what CreateBitmap(RawImage) copies straight into a
                // 24-bit bitmap without any further byte swap.
                return new RawImage(
                    RawImageData: resultData,
                    Width: (int)convertedBuffer.Image.Width,
                    Height: (int)convertedBuffer.Image.Height,
                    Channels: 3,
                    BufferSize: dataSize,
                    Step: (int)convertedBuffer.Image.Width * 3,
                    PixelFormat: "BGR8Packed"
                );
            }
            finally
            {
                // Releases the native objects on every exit path; the returned RawImage holds only
                // managed data.
                convertedBuffer?.Dispose();
                inBuffer?.Dispose();
                converter?.Dispose();
            }
        }
        #endregion
    }
}

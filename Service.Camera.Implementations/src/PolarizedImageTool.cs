/*
 * Computes per-pixel polarization data from a 2x2 mosaic frame and renders it as 8-bit grayscale
 * or colour images with OpenCV. A pool of worker threads waits on per-worker start events, with
 * one worker per physical core up to 64. The calling thread sets CalcMode, signals every worker,
 * and blocks until all end events fire. Each worker covers an interleaved subset of columns. The
 * Stokes pass fills S0, S1 and S2; the angle, degree and reflection planes are built from them
 * only when a requested mode needs them, tracked by flags that CalcStokes clears for each new
 * frame.
 */
using System;
using System.Management;
using System.Linq;
using OpenCvSharp;

using System.Threading;
using Prism.Mvvm;
using Service.Core.Types.Camera;


namespace Service.Camera.Implementations
{
    /// <summary>
    /// Converts a raw frame whose 2x2 pixel blocks hold four polarizer positions into Stokes planes
    /// at half resolution. It then derives display images from those planes on request, each scaled
    /// back to full frame size. Call PrepareConversion once, then CalcStokes for each frame, then
    /// GetProcImage. Calls must not overlap, because all workers share CalcMode and the same
    /// planes.
    /// </summary>
    public class PolarizedImageTool
    {
        /// <summary>
        /// Number of worker threads, clamped to 1..64 in the constructor; it is also the column
        /// stride each worker uses when it walks a plane.
        /// </summary>
        private int cpuCount;

        /// <summary>
        /// One worker per entry, each running ParallelProc with its own index.
        /// </summary>
        private Thread[] threadProcs;

        /// <summary>
        /// Manual-reset, so once it is set every worker sees it on its next loop check and exits.
        /// </summary>
        private ManualResetEvent terminate;

        /// <summary>
        /// Per-worker start signals; auto-reset, so each Set releases one pass of that worker.
        /// </summary>
        private AutoResetEvent[] procStart;

        /// <summary>
        /// Per-worker completion signals that the caller waits on with WaitHandle.WaitAll;
        /// auto-reset, so the wait consumes them and the next pass starts clear.
        /// </summary>
        private AutoResetEvent[] procEnd;

        private static double PI = 3.141592653589793;
        /// <summary>
        /// R2D converts radians to degrees and D2R the reverse; CalcAop uses R2D on the table
        /// angle.
        /// </summary>
        private static double R2D = 180.0 / PI;
        private static double D2R = PI / 180.0;


        /// <summary>
        /// Selects which image GetProcImage builds; the constructor starts it at AopProc.
        /// </summary>
        public PolarizedImageProcessingMode ProcessingMode { get; set; }

        /// <summary>
        /// Set after the first CalcStokes; nothing in this class reads it.
        /// </summary>
        public bool IsCalcStokes { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }


        private bool IsParallelProc { get; set; }

        private bool IsTerminated { get; set; }

        /// <summary>
        /// Tells the workers which pass to run: 0 for Stokes, 1 for angle, 2 for degree. It is
        /// written before the start events are set and not changed until all end events fire.
        /// </summary>
        private int CalcMode { get; set; }

        /// <summary>
        /// IsCalcAop, IsCalcDolp and IsCalcReflection mark derived planes as current for the
        /// present frame, so several modes on one frame compute each plane once.
        /// </summary>
        private bool IsCalcAop { get; set; }

        private bool IsCalcDolp { get; set; }

        private bool IsCalcReflection { get; set; }




        /// <summary>
        /// 1x256 three-channel colour table applied to the angle image in GetAopPseudo.
        /// </summary>
        private Mat PseudoLut { get; set; }

        private Mat SrcImage { get; set; }

        /// <summary>
        /// Angle plane as bytes at half frame size; every derived plane shares the half size of
        /// S0..S2.
        /// </summary>
        private Mat AopImage { get; set; }

        /// <summary>
        /// Degree plane as float, capped at 1 by CalcDolp.
        /// </summary>
        private Mat DolpImage { get; set; }

        private Mat ReflectionImage { get; set; }



        /// <summary>
        /// S0 holds the sum of two samples of each 2x2 block, so it ranges 0..510; S1 and S2 hold
        /// differences in -255..255.
        /// </summary>
        private Mat S0 { get; set; }

        private Mat S1 { get; set; }

        private Mat S2 { get; set; }

        /// <summary>
        /// Lookup tables indexed by S values offset by 255, so each index runs 0..510.
        /// </summary>
        private double[,] Aop => LookUpData.aop;
        private double[,] Dolp => LookUpData.dolp;



        public PolarizedImageTool()
        {
            try
            {
                this.ProcessingMode = PolarizedImageProcessingMode.AopProc;
                this.IsCalcStokes = false;
                this.IsCalcAop = false;
                this.IsCalcDolp = false;
                this.IsCalcReflection = false;

                // The colour table is built once here and reused for every frame.
                this.CreatePseudoLut();

                // The physical core count is summed over all processor sockets; a result of 0 is
                // raised to 1 and anything above 64 is lowered to 64, since WaitHandle.WaitAll
                // accepts at most 64 handles.
                this.cpuCount = this.GetCoreCount();
                this.cpuCount = Math.Min(Math.Max(cpuCount, 1), 64);

                // With a single core no threads or events are created, and every pass runs inline
                // on the caller's thread with start 0 and step 1.
                if (cpuCount > 1)
                {
                    this.IsParallelProc = true;
                    this.CreateThreads();
                    this.IsTerminated = false;
                }
                else
                {
                    this.IsParallelProc = false;
                }

            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Stops the workers if Release was not called. TerminateThread ignores a second call.
        /// </summary>
        ~PolarizedImageTool()
        {
            if (this.IsParallelProc)
            {
                this.TerminateThread();
            }
        }


        public void Release()
        {
            // Blocks until every worker has left its loop, which takes up to about one 100 ms poll
            // plus any pass in progress.
            if (this.IsParallelProc)
            {
                this.TerminateThread();
            }
        }

        /// <summary>
        /// Must run before CalcStokes and again whenever the frame size changes. Each 2x2 block
        /// yields one sample, so the planes are half size: 2448x2048 gives 1224x1024. An odd width
        /// or height drops the last column or row.
        /// </summary>
        public void PrepareConversion(int width, int height)
        {
            try
            {
                // Old planes are disposed first, so that resizing does not leave native OpenCV
                // memory behind.
                this.AopImage?.Dispose();
                this.DolpImage?.Dispose();
                this.ReflectionImage?.Dispose();
                this.S0?.Dispose();
                this.S1?.Dispose();
                this.S2?.Dispose();

                this.Width = width;
                this.Height = height;

                int w = width / 2;
                int h = height / 2;

                // The angle plane is 8-bit because its values become hue bytes; the rest are
                // 32-bit float, so negative differences and fractions are kept.
                this.AopImage = new Mat(h, w, MatType.CV_8UC1);
                this.DolpImage = new Mat(h, w, MatType.CV_32FC1);
                this.ReflectionImage = new Mat(h, w, MatType.CV_32FC1);
                this.S0 = new Mat(h, w, MatType.CV_32FC1);
                this.S1 = new Mat(h, w, MatType.CV_32FC1);
                this.S2 = new Mat(h, w, MatType.CV_32FC1);
            }
            catch (Exception)
            {

                throw;
            }

        }


        public void CalcStokes(ref Mat srcImg)
        {
            try
            {
                // Throws when the frame size differs from the size given to PrepareConversion,
                // since the planes were sized for that frame.
                if (this.Width != srcImg.Width || this.Height != srcImg.Height)
                {
                    throw new Exception("srcImg의 Width 또는 Height가 초기 설정값과 다릅니다.");
                }

                // Workers read the caller's Mat through this reference, so it must stay unchanged
                // until this call returns.
                this.SrcImage = srcImg;

                if (this.IsParallelProc)
                {
                    // CalcMode must be set before any start event fires, because each worker reads
                    // it right after its wait succeeds.
                    this.CalcMode = 0;
                    for (int n = 0; n < cpuCount; n++)
                    {
                        this.procStart[n].Set();
                    }
                    // The planes are complete only after every worker has signalled its end event.
                    WaitHandle.WaitAll(this.procEnd);
                }
                else
                {
                    this.CalcStokes(0, 1);
                }

                // Clearing the derived flags makes the next GetProcImage rebuild angle, degree and
                // reflection from the new planes.
                this.IsCalcStokes = true;
                this.IsCalcAop = false;
                this.IsCalcDolp = false;
                this.IsCalcReflection = false;

            }
            catch (Exception)
            {
                throw;
            }
        }



        public Mat GetProcImage()
        {
            Mat procImg;
            try
            {
                procImg = null;
                // Each mode computes only the planes it needs, and an unlisted mode returns null.
                // The returned Mat is new and belongs to the caller.
                switch (this.ProcessingMode)
                {
                    case PolarizedImageProcessingMode.AopProc:
                        procImg = this.GetAop();
                        break;
                    case PolarizedImageProcessingMode.AopPseudoProc:
                        procImg = this.GetAopPseudo();
                        break;
                    case PolarizedImageProcessingMode.DolpProc:
                        procImg = this.GetDolp();
                        break;
                    case PolarizedImageProcessingMode.IntensityProc:
                        procImg = this.GetIntensity();
                        break;
                    case PolarizedImageProcessingMode.ExtractedReflectionProc:
                        procImg = this.GetExtractedReflection();
                        break;
                    case PolarizedImageProcessingMode.RemoveReflectionProc:
                        procImg = this.GetRemoveReflection();
                        break;
                    case PolarizedImageProcessingMode.DirectionOfPolarizationProc:
                        procImg = this.GetDirectionOfPolarization();
                        break;
                    default:
                        break;
                }

                return procImg;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Works apart from the planes and workers. It copies each of the four positions of every
        /// 2x2 block into its own half-size byte image and scales each back to the source size.
        /// Because it reads one byte per pixel, it expects a single-channel 8-bit frame.
        /// </summary>
        public unsafe Mat[] Split(ref Mat srcImg)
        {
            Mat[] dstImgs;
            try
            {
                dstImgs = new Mat[] { new Mat(), new Mat(), new Mat(), new Mat() };
                int srcWidth = srcImg.Width;
                int srcHeight = srcImg.Height;
                // Odd sizes are rejected here rather than trimmed as in PrepareConversion.
                if (srcWidth % 2 != 0 || srcHeight % 2 != 0)
                {
                    throw new Exception("가로 세로 크기는 짝수여야 합니다.");
                }
                int width = srcWidth / 2;
                int height = srcHeight /2;

                Mat mat0 = new Mat(height, width, MatType.CV_8UC1);
                Mat mat1 = new Mat(height, width, MatType.CV_8UC1);
                Mat mat2 = new Mat(height, width, MatType.CV_8UC1);
                Mat mat3 = new Mat(height, width, MatType.CV_8UC1);

                int x, y, sx, si;

                Size size;

                byte* pSrc = null;
                byte* p0 = null;
                byte* p1 = null; ;
                byte* p2 = null;
                byte* p3 = null;

                for (y = 0; y < height; y++)
                {
                    // sx is the even source row for half-size row y; the odd row follows at sx +
                    // 1.
                    sx = y << 1;
                    pSrc = (byte*)srcImg.Ptr(sx).ToPointer();
                    si = 0;
                    p2 = (byte*)mat2.Ptr(y).ToPointer();
                    p1 = (byte*)mat1.Ptr(y).ToPointer();
                    x = 0; 
                    // Even row: the left sample goes to mat2 and the right sample to mat1, with si
                    // advancing two bytes per output pixel.
                    while (x < width) 
                    {
                        p2[x] = pSrc[si];
                        si++;
                        p1[x] = pSrc[si];
                        si++;
                        x++;
                    }


                    sx++;
                    pSrc = (byte*)srcImg.Ptr(sx).ToPointer();
                    si = 0;
                    p3 = (byte*)mat3.Ptr(y).ToPointer();
                    p0 = (byte*)mat0.Ptr(y).ToPointer();
                    x = 0; 
                    // Odd row: the left sample goes to mat3 and the right to mat0. With these
                    // positions S0 = mat0 + mat2, S1 = mat0 - mat2 and S2 = mat1 - mat3, as in
                    // CalcStokes.
                    while(x < width)
                    {
                        p3[x] = pSrc[si];
                        si++;
                        p0[x] = pSrc[si];
                        si++;
                        x++;
                    }
                }


                // Linear resizing fills the other positions by interpolation; entry n of the
                // result is position n at the full source size.
                size = new Size(srcWidth, srcHeight);
                Cv2.Resize(mat0, dstImgs[0], size, 0, 0, InterpolationFlags.Linear);
                Cv2.Resize(mat1, dstImgs[1], size, 0, 0, InterpolationFlags.Linear);
                Cv2.Resize(mat2, dstImgs[2], size, 0, 0, InterpolationFlags.Linear);
                Cv2.Resize(mat3, dstImgs[3], size, 0, 0, InterpolationFlags.Linear);

                // The half-size buffers are freed here; the four returned images belong to the
                // caller.
                mat0.Dispose();
                mat1.Dispose();
                mat2.Dispose();
                mat3.Dispose();
                 
                return dstImgs;
            }
            catch (Exception)
            {
                throw;
            }
        }




        public void ParallelProc(Object obj)
        {
            int threadId = (int)obj;
            // Checks terminate without waiting; the 100 ms timeout on the start event means an
            // idle worker notices termination within about 100 ms.
            while (!this.terminate.WaitOne(0))
            {
                if (this.procStart[threadId].WaitOne(100))
                {
                    // Each pass gets this worker's index as start and the worker count as step.
                    // With 4 workers, worker 1 handles columns 1, 5, 9 and so on, so no two
                    // workers write the same element. A CalcMode outside 0..2 runs nothing but
                    // still signals completion.
                    switch (this.CalcMode)
                    {
                        case 0:
                            this.CalcStokes(threadId, this.cpuCount);
                            break;
                        case 1:
                            this.CalcAop(threadId, this.cpuCount);
                            break;
                        case 2:
                            this.CalcDolp(threadId, this.cpuCount);
                            break;
                    }
                    // Signalled after the pass, so the caller's WaitAll returns only once every
                    // worker is done.
                    this.procEnd[threadId].Set();
                }
            }
        }



        private void CreatePseudoLut()
        {
            try
            {
                this.PseudoLut?.Dispose();
                this.PseudoLut = new Mat(1, 256, MatType.CV_8UC3);
                // Builds five ramps over the 256 entries, split at 52, 103, 155 and 207, with
                // steps of 4.9 after the first. For n = 26 red is 127.5, stored as 127. For n =
                // 103 green is 249.9 and red 5.1, stored as 249 and 5. Every segment stays within
                // 0..255, so the byte casts never wrap.
                for (int n = 0;  n < 256;  n++)
                {
                    double red, blue, green;
                    if (n >= 0 && n <= 52)
                    {
                        blue = 0.0;
                        green = 0.0;
                        red = 255.0 * ((double)n / 52);
                    }
                    else if ((n > 52) && (n <= 103))
                    {
                        blue = 0.0;
                        green = (double)(n - 52) * 4.9;
                        red = 255.0 - ((double)(n - 52) * 4.9);
                    }
                    else if ((n > 103) && (n <= 155))
                    {
                        blue = (double)(n - 103) * 4.9;
                        green = 255.0 - ((double)(n - 103) * 4.9);
                        red = 0.0;
                    }
                    else if ((n > 155) && (n <= 207))
                    {
                        blue = 255.0;
                        green = 0.0;
                        red = (double)(n - 155) * 4.9;
                    }
                    else
                    {
                        blue = 255.0;
                        green = (double)(n - 207) * 4.9;
                        red = 255.0;
                    }
                    this.PseudoLut.Set<Vec3b>(0, n, new Vec3b((byte)red, (byte)green, (byte)blue));
                }
            }
            catch (Exception)
            {
                throw;
            }
        }


        private int GetCoreCount()
        {
            try
            {
                int cpuCount = 0;

                // Sums NumberOfCores over every Win32_Processor instance, so a two-socket machine
                // reports the cores of both; a WMI failure propagates out of the constructor.
                using (ManagementObjectSearcher Mos = new ManagementObjectSearcher("Select NumberOfCores from Win32_Processor"))
                    foreach (ManagementObject Mo in Mos.Get())
                        cpuCount += Convert.ToInt32(Mo["NumberOfCores"]);

                return cpuCount;
            }
            catch (Exception)
            {
                throw;
            }
        }


        private void CreateThreads()
        {
            try
            {
                // Arrays are sized before any thread starts, since each worker indexes procStart
                // and procEnd with its own index.
                this.threadProcs = new Thread[cpuCount];
                this.terminate = new ManualResetEvent(false);
                this.procStart = new AutoResetEvent[cpuCount];
                this.procEnd = new AutoResetEvent[cpuCount];

                for (int n = 0; n < this.cpuCount; n++)
                {
                    this.procStart[n] = new AutoResetEvent(false);
                    this.procEnd[n] = new AutoResetEvent(false);

                    this.threadProcs[n] = new Thread(new ParameterizedThreadStart(this.ParallelProc));
                    // Background workers let the process exit when Release was never called.
                    this.threadProcs[n].IsBackground = true;
                    // The index passed here arrives boxed in ParallelProc's argument.
                    this.threadProcs[n].Start(n);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }


        private  void TerminateThread()
        {
            // Guards against a second call, for example from Release and then the finalizer.
            if (this.IsTerminated)
            {
                return;
            }
            for (int n = 0; n < this.cpuCount; n++)
            {
                // End events are set before terminate, which lets any WaitAll on procEnd still
                // pending return.
                this.procEnd[n].Set();
            }
            this.terminate.Set();
            for (int n = 0; n < this.cpuCount; n++)
            {
                // Join waits for each worker to leave its loop; null entries are skipped.
                this.threadProcs[n]?.Join();
            }
            this.IsTerminated = true;
        }

        private Mat GetAop()
        {
            try
            {
                // The angle plane is rebuilt once per frame; later calls reuse it until CalcStokes
                // clears the flag.
                if (!this.IsCalcAop)
                {
                    this.CreateAop();
                }

                var procImg = new Mat();
                // Linear interpolation brings the half-size plane back to the frame size set by
                // PrepareConversion.
                Cv2.Resize(this.AopImage, procImg, new Size(this.Width, this.Height), 0, 0, InterpolationFlags.Linear);

                return procImg;
            }
            catch (Exception)
            {
                throw;
            }
        }


        private Mat GetAopPseudo()
        {
            try
            {
                var  aop = this.GetAop();

                var  grayscale = new Mat();
                // GRAY2BGR copies the angle byte into three channels, so LUT maps each through the
                // matching channel of the table, giving one colour per angle value.
                Cv2.CvtColor(aop, grayscale, ColorConversionCodes.GRAY2BGR);

                var pseudo = new Mat();
                Cv2.LUT(grayscale, this.PseudoLut, pseudo);


                aop.Dispose();
                grayscale.Dispose();

                return pseudo;
            }
            catch (Exception)
            {
                throw;
            }
        }


        private Mat GetDolp()
        {
            try
            {
                if (!this.IsCalcDolp)
                {
                    this.CreateDolp();
                }

                var tmp = new Mat();
                // Scaling by 255 maps the 0..1 degree to 0..255; ConvertTo rounds and saturates,
                // so 0.5 becomes 128.
                this.DolpImage.ConvertTo(tmp, MatType.CV_8UC1, 255.0, 0.0);

                var procImg = new Mat();
                Cv2.Resize(tmp, procImg, new Size(this.Width, this.Height), 0, 0, InterpolationFlags.Linear);

                tmp.Dispose();

                return procImg;
            }
            catch (Exception)
            {
                throw;
            }
        }


        private Mat GetIntensity()
        {
            try
            {

                var tmp = new Mat();
                // S0 reaches 510, so halving brings it into byte range: an S0 of 300 gives 150.
                this.S0.ConvertTo(tmp, MatType.CV_8UC1, 0.5, 0.0);

                var procImg = new Mat();
                Cv2.Resize(tmp, procImg, new Size(this.Width, this.Height), 0, 0, InterpolationFlags.Linear);

                tmp.Dispose();
                return procImg;
            }
            catch (Exception)
            {
                throw;
            }
        }


        private Mat GetExtractedReflection()
        {
            try
            {
                if (!this.IsCalcReflection)
                {
                    this.CreateReflection();
                }

                var tmp = new Mat();
                // ConvertTo saturates any reflection above 255 to 255.
                this.ReflectionImage.ConvertTo(tmp, MatType.CV_8UC1, 1.0, 0.0);

                var procImg = new Mat();
                Cv2.Resize(tmp, procImg, new Size(this.Width, this.Height), 0, 0, InterpolationFlags.Linear);

                tmp.Dispose();
                return procImg;
            }
            catch (Exception)
            {
                throw;
            }
        }


        private Mat GetRemoveReflection()
        {
            try
            {
                if (!this.IsCalcReflection)
                {
                    this.CreateReflection();
                }

                var intensity = new Mat();
                // Halved S0 is kept as float, so the subtraction can go negative before clamping.
                this.S0.ConvertTo(intensity, MatType.CV_32FC1, 0.5, 0.0);


                // With S0 = 300 and a reflection of 51, the result is 150 - 51 = 99; anything
                // below zero is set to 0 through the mask.
                var result = (Mat)(intensity - this.ReflectionImage);
                var lessThan0 = (Mat)(result.LessThan(0.0));
                result.SetTo(0.0, lessThan0);

                // In-place conversion to bytes; the values are already at least 0.
                result.ConvertTo(result, MatType.CV_8UC1, 1.0, 0.0);

                var procImg = new Mat();
                Cv2.Resize(result, procImg, new Size(this.Width, this.Height), 0, 0, InterpolationFlags.Linear);

                intensity.Dispose();
                result.Dispose();
                lessThan0.Dispose();

                return procImg;
            }
            catch (Exception)
            {
                throw;
            }
        }


        private Mat GetDirectionOfPolarization()
        {
            try
            {
                // Both angle and degree are needed, so each is rebuilt if it is stale.
                if (!this.IsCalcAop)
                {
                    this.CreateAop();
                }
                if (!this.IsCalcDolp)
                {
                    this.CreateDolp();
                }

                var tmp = new Mat();
                this.DolpImage.ConvertTo(tmp, MatType.CV_8UC1, 255.0, 0.0);

                // Hue comes from the angle bytes, saturation from the degree scaled to 0..255, and
                // value is fixed at 217, so only colour and its strength vary. OpenCV's 8-bit
                // HSV2BGR reads hue as degrees halved, 0..180.
                var val = new Mat(tmp.Height, tmp.Width, MatType.CV_8UC1, new Scalar(217.0));

                // AopImage goes in directly; Merge only reads it.
                Mat[] matBuffer = { this.AopImage, tmp, val };
                var mat = new Mat();
                Cv2.Merge(matBuffer, mat);

                var tmp2 = new Mat();
                Cv2.CvtColor(mat, tmp2, ColorConversionCodes.HSV2BGR);

                var procImg = new Mat();
                Cv2.Resize(tmp2, procImg, new Size(this.Width, this.Height), 0, 0, InterpolationFlags.Linear);

                tmp.Dispose();
                val.Dispose();
                mat.Dispose();
                tmp2.Dispose();

                return procImg;

            }
            catch (Exception)
            {
                throw;
            }
        }


        private void CreateAop()
        {
            try
            {
                if (this.IsParallelProc)
                {
                    // Same dispatch as in CalcStokes, with CalcMode 1 selecting the angle pass.
                    this.CalcMode = 1;
                    for (int n = 0; n < this.cpuCount; n++)
                    {
                        this.procStart[n].Set();
                    }
                    WaitHandle.WaitAll(this.procEnd);
                }
                else
                {
                    this.CalcAop(0, 1);
                }

                // Set only after the pass completes, so a throw leaves the flag clear.
                this.IsCalcAop = true;
            }
            catch (Exception)
            {
                throw;
            }
        }


        private void CreateDolp()
        {
            try
            {

                if (this.IsParallelProc)
                {
                    // CalcMode 2 selects the degree pass.
                    this.CalcMode = 2;

                    for (int n = 0; n < this.cpuCount; n++)
                    {
                        this.procStart[n].Set();
                    }
                    WaitHandle.WaitAll(this.procEnd);
                }
                else
                {
                    this.CalcDolp(0, 1);
                }

                this.IsCalcDolp = true;
            }
            catch (Exception)
            {
                throw;
            }
        }


        private void CreateReflection()
        {
            try
            {
                // Reflection runs on the calling thread only, with whole-matrix OpenCV operations
                // instead of the workers.
                this.CalcReflection();

                this.IsCalcReflection = true;
            }
            catch (Exception)
            {
                throw;
            }
        }



        private unsafe void CalcStokes(int start = 0, int step = 1)
        {
            try
            {
                int x, y, sx, si;

                // Half sizes come from the frame size; an odd last row or column is never read.
                int w = (Width >> 1);
                int h = (Height >> 1);


                byte* pSrc0 = null;
                byte* pSrc1 = null;
                float* pS0 = null;
                float* pS1 = null;
                float* pS2 = null;


                // Every worker walks all rows but writes only its own columns.
                for (y = 0; y < h ; y++)
                {
                    sx = y << 1;
                    pSrc0 = (byte*)this.SrcImage.Ptr(sx).ToPointer();
                    pSrc1 = (byte*)this.SrcImage.Ptr(sx+1).ToPointer();
                    si = 0;
                    pS0 = (float*)this.S0.Ptr(y).ToPointer();
                    pS1 = (float*)this.S1.Ptr(y).ToPointer();
                    pS2 = (float*)this.S2.Ptr(y).ToPointer();
                    for (x = start; x < w; x += step)
                    {
                        // si is the left column of the block. For example, even row 100, 40 and
                        // odd row 60, 200 give S0 = 200 + 100 = 300, S1 = 200 - 100 = 100 and S2 =
                        // 40 - 60 = -20. Byte arithmetic is done in int, so negatives survive.
                        si = x << 1;
                        pS0[x] = pSrc1[si + 1] + pSrc0[si];
                        pS1[x] = pSrc1[si + 1] - pSrc0[si];
                        pS2[x] = pSrc0[si + 1] - pSrc1[si];
                    }

                }

            }
            catch (Exception)
            {
                throw;
            }
        }


        private unsafe void CalcAop(int start = 0, int step = 1)
        {
            try
            {
                int x, y, sx, si;
                float dx;


                // Loop bounds come from AopImage, which PrepareConversion sized like S1 and S2.
                int w = AopImage.Width;
                int h = AopImage.Height;

                float* pS1 = null;
                float* pS2 = null;
                byte* pAop = null;

                for (y = 0; y < h; y++)
                {
                    pS1 = (float*)this.S1.Ptr(y).ToPointer();
                    pS2 = (float*)this.S2.Ptr(y).ToPointer();
                    pAop = (byte*)this.AopImage.Ptr(y).ToPointer();
                    for (x = start; x < w; x += step)
                    {

                        // The float S values are truncated to int and offset by 255, moving
                        // -255..255 into 0..510; the table row comes from S2 and the column from
                        // S1.
                        si = (int)pS1[x] + 255;
                        sx = (int)pS2[x] + 255;

                        dx = (float)Aop[sx, si];

                        // R2D turns the table angle into degrees, and 90 is added before the byte
                        // cast, so a table value of 0 gives 90.
                        pAop[x] = (byte)(dx * R2D + 90.0);
                    }

                }

            }
            catch (Exception)
            {
                throw;
            }
        }


        private unsafe void CalcDolp(int start = 0, int step = 1)
        {
            try
            {
                int x, y, s0, s1, s2;
                float dx;


                int w = DolpImage.Width;
                int h = DolpImage.Height;

                float* pS0 = null;
                float* pS1 = null;
                float* pS2 = null;
                float* pDolp = null;

                for (y = 0; y < h; y++)
                {
                    pS0 = (float*)this.S0.Ptr(y).ToPointer();
                    pS1 = (float*)this.S1.Ptr(y).ToPointer();
                    pS2 = (float*)this.S2.Ptr(y).ToPointer();
                    pDolp = (float*)this.DolpImage.Ptr(y).ToPointer();
                    for (x = start; x < w; x += step)
                    {
                        // s0 is truncated, and a zero sum is replaced by 1 so the division below
                        // never divides by zero.
                        s0 = (int)pS0[x];
                        s1 = (int)pS1[x] + 255;
                        s2 = (int)pS2[x] + 255;
                        if (s0 == 0)
                        {
                            s0 = 1;
                        }
                        // Here the table row comes from S1 and the column from S2; the quotient is
                        // capped at 1.
                        dx = (float)Dolp[s1, s2] / s0;

                        if (dx > 1.0f)
                        {
                            pDolp[x] = 1.0f;
                        }
                        else
                        {
                            pDolp[x] = dx;
                        }

                    }

                }

            }
            catch (Exception)
            {
                throw;
            }
        }


        private void CalcReflection()
        {
            try
            {
                var mat0 = new Mat();
                var mat1 = new Mat();
                var sqrt = new Mat();

                // Reflection is half the magnitude of (S1, S2): S1 = 100 and S2 = -20 give
                // sqrt(10400), about 101.98, then about 51.
                Cv2.Pow(S1, 2.0, mat0);
                Cv2.Pow(S2, 2.0, mat1);
                var sum = (Mat)(mat0 + mat1);
                Cv2.Sqrt(sum, sqrt);

                // The old plane is disposed and replaced by a fresh Mat each time, including the
                // one PrepareConversion made.
                this.ReflectionImage?.Dispose();
                this.ReflectionImage = (Mat)(sqrt * 0.5);


                // Temporaries hold native memory and are freed before returning.
                mat0.Dispose();
                mat1.Dispose();
                sum.Dispose();
                sqrt.Dispose();

            }
            catch (Exception)
            {
                throw;
            }
        }



       
    }
}

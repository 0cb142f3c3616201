/*
 * Keeps per-camera state in three dictionaries keyed by serial number: the opened device, a video
 * writer holder, and polarization state for models with 'P' at index 7 of the model name.
 * CameraDiscovery fills CameraInfos, which CameraOpen searches, so discovery must run before a
 * camera can be opened. CameraClose removes the entries in the reverse of the order CameraOpen
 * adds them, and CloseService runs it for every open camera when ExitApplicationEvent is
 * published. Frames go through MonoToPolarization or MonoToDegree, which need buffers sized by
 * CreatePolarizationImage or CreatePolarizationDegreeImage, and through VideoWrite, which needs a
 * writer from CreateVideoWriter.
 */
using velvaLix;
using OpenCvSharp;
using Prism.Events;
using Service.Core.Events.Log;
using Service.Core.Interfaces.Camera;
using Service.Core.Types;
using Service.Core.Types.Camera;
using Service.Core.Types.Log;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using static OpenCvSharp.VideoCapture;
using CamGuide.Core.Events;
using CamGuide.Core;


namespace Service.Camera.Implementations
{
    public class CameraService : ICameraService
    {
        private readonly IEventAggregator _eventAggregator;

        public List<ICameraInfo> CameraInfos { get; set; }
        /// <summary>
        /// All three dictionaries use the serial number as key. A key in SolmetorDevices is what
        /// IsOpenCamera tests, and CameraOpen adds the video writer entry alongside it, while a
        /// polarization entry exists only for polarization models.
        /// </summary>
        public Dictionary<string, SolmetorDevice> SolmetorDevices { get; set; }
        public Dictionary<string, PolarizationService> SolmetorPolarization { get; set; }
        public Dictionary<string, cvVideoWriter> SolmetorVideoWriter { get; set; }


        public CameraService(IEventAggregator eventAggregator)
        {
            this._eventAggregator = eventAggregator;

            //Device Manager
            this.SolmetorDevices = new Dictionary<string, SolmetorDevice>();
            this.CameraInfos = new List<ICameraInfo>();
            this.SolmetorPolarization = new Dictionary<string, PolarizationService>();
            this.SolmetorVideoWriter = new Dictionary<string, cvVideoWriter>();
            // CloseService is subscribed so that every open camera is stopped and released when
            // the application exits.
            this._eventAggregator.GetEvent<ExitApplicationEvent>().Subscribe(this.CloseService);
        }


        #region Device Manager

        public bool IsOpenCamera(string serialNumber)
        {
            return SolmetorDevices.ContainsKey(serialNumber);
        }

        //카메라 정보 확인
        public List<ICameraInfo> CameraDiscovery()
        {
            try
            {
                // Clear empties the list object returned by the previous call before the field is
                // replaced, so a caller still holding that old list sees it become empty.
                this.CameraInfos.Clear();
                this.CameraInfos = SolmetorSystem.GetAvailableCameraInformation();

                return this.CameraInfos;

            }
            catch (Exception)
            {
                throw;
            }
        }

        //카메라 Open
        public void CameraOpen(string serialnumber)
        {
            try
            {
                // Without a prior CameraDiscovery the list is empty and the call fails here. A
                // serial that matches no entry returns without opening anything.
                if (CameraInfos.Count == 0)
                {
                    throw new Exception("No Device");
                }
                foreach (var cameraInfo in CameraInfos)
                {
                    if (cameraInfo.SerialNumber == serialnumber)
                    {
                        // Dictionary.Add throws ArgumentException when the serial is already a
                        // key; IsOpenCamera reports whether it is.
                        this.SolmetorDevices.Add(serialnumber, SolmetorSystem.OpenCamera(cameraInfo, false));
                        this.SolmetorVideoWriter.Add(serialnumber, new cvVideoWriter());

                        //Model을 확인한 후 카메라가 Polar일 경우 Polarization을 추가
                        // index 7부터 P는 Polarization
                        if (cameraInfo.ModelName.Length > 7)
                        {
                            if (cameraInfo.ModelName[7].Equals('P'))
                            {
                                this.SolmetorPolarization.Add(serialnumber, new PolarizationService());
                            }
                        }

                        // Only the first entry with a matching serial is used.
                        break;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        //카메라 Close
        public void CameraClose(string serialnumber)
        {
            try
            {
                // Each of the three teardown steps checks its own key, so closing a serial that is
                // not open, or only partly registered, skips the missing parts instead of
                // throwing.
                if (this.SolmetorPolarization.ContainsKey(serialnumber))
                {
                    // SrcImage stays null until one of the Create...Image methods runs, hence the
                    // null checks before the entry is removed.
                    this.SolmetorPolarization[serialnumber].SrcImage?.Dispose();
                    this.SolmetorPolarization[serialnumber].PolarizationTool?.Release();

                    this.SolmetorPolarization.Remove(serialnumber);
                }

                if (this.SolmetorVideoWriter.ContainsKey(serialnumber))
                {
                    // 자원 해제
                    this.SolmetorVideoWriter[serialnumber].VideoWriter?.Dispose();

                    this.SolmetorVideoWriter.Remove(serialnumber);
                }

                // 카메라 연결이 끊어진 경우 오류가 발생하지 않도록

                  if (this.SolmetorDevices.ContainsKey(serialnumber))
                {
                    // Grabbing is stopped before Close. The entry is removed only after both
                    // succeed; if either throws, the entry stays and the exception reaches the
                    // caller.
                    this.SolmetorDevices[serialnumber]?.GrabStop();
                   
                    this.SolmetorDevices[serialnumber].Close();
                       

                    this.SolmetorDevices.Remove(serialnumber);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        // 카메라 Force Ip
        public void CameraForceIp(ICameraInfo info, string ipAddress)
        {
            try
            {
                // Only GigE cameras take an IP setting here; any other interface raises an
                // exception before SolmetorSystem is called.
                if (info.CamInterface == CameraInterface.GigE)
                {
                    SolmetorSystem.SetIPConfiguration(info, ipAddress);
                }
                else
                {
                    throw new Exception("Camera interface is not GigE.");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Errors are published as WriteSystemLogEvent instead of being thrown. The serial goes
        /// into LogData for a failure of one camera, and an empty string for a failure outside the
        /// loop.
        /// </summary>
        private void CloseService()
        {
            try
            {
                // CameraClose removes entries from SolmetorDevices, so the keys are copied first;
                // removing while enumerating Keys directly would throw InvalidOperationException.
                var serials = new List<string>(this.SolmetorDevices.Keys);

                foreach (var serial in serials)
                {
                    // A camera that fails to close is logged, and the others are still closed.
                    try
                    {
                        this.CameraClose(serial);
                    }
                    catch (Exception ex)
                    {
                        this._eventAggregator.GetEvent<WriteSystemLogEvent>().Publish(new LogData(LogType.Error, serial, ex, false));
                    }
                }
            }
            catch (Exception ex)
            {
                this._eventAggregator.GetEvent<WriteSystemLogEvent>().Publish(new LogData(LogType.Error, "", ex, false));
            }

        }
        #endregion

        #region Polarization

        public void CreatePolarizationImage(string serialNumber, int width, int height, PolarizedImageProcessingMode polarizedImageProcessingMode)
        {
            if (!SolmetorPolarization.ContainsKey(serialNumber))
            {
                throw new Exception("Invalid serialNumber");
            }

            var item = SolmetorPolarization[serialNumber];
            // The mode is stored before the early return, so selecting None turns later
            // MonoToPolarization calls into pass-throughs and leaves the existing buffers as they
            // are.
            item.PolarizedProcessingMode = polarizedImageProcessingMode;

            if (polarizedImageProcessingMode == PolarizedImageProcessingMode.None)
            {
                return;
            }

            // The previous source Mat is disposed, and a new one with height rows, width columns
            // and one byte per pixel replaces it; MonoToPolarization copies each raw frame into
            // it.
            item.SrcImage?.Dispose();

            item.SrcImage = new Mat(height, width, MatType.CV_8UC1);


            // Pseudo colour and direction of polarization produce 3 bytes per pixel, e.g. 640x480
            // needs 921,600 bytes; other modes need 307,200.
            if (polarizedImageProcessingMode == PolarizedImageProcessingMode.AopPseudoProc || polarizedImageProcessingMode == PolarizedImageProcessingMode.DirectionOfPolarizationProc)
            {
                item.Output_bufferSize = (uint)(width * height * 3);
            }
            else
            {
                item.Output_bufferSize = (uint)(width * height);
            }

            // CvtImage is reused for every converted frame, and its length sets how many bytes
            // MonoToPolarization copies out of the processed image.
            item.CvtImage = new byte[item.Output_bufferSize];

            item.PolarizationTool.PrepareConversion(width, height);
        }

        /// <summary>
        /// Prepares for MonoToDegree with four one-byte-per-pixel buffers of width times height,
        /// e.g. 1024x768 gives 786,432 bytes each. The processing mode is left unchanged.
        /// </summary>
        public void CreatePolarizationDegreeImage(string serialNumber, int width, int height)
        {
            if (!SolmetorPolarization.ContainsKey(serialNumber))
            {
                throw new Exception("Invalid serialNumber");
            }

            var item = SolmetorPolarization[serialNumber];

            item.SrcImage?.Dispose();

            item.SrcImage = new Mat(height, width, MatType.CV_8UC1);

            item.Output_bufferSize = (uint)(width * height);

            item.Image_0 = new byte[item.Output_bufferSize];

            item.Image_45 = new byte[item.Output_bufferSize];

            item.Image_90 = new byte[item.Output_bufferSize];

            item.Image_135 = new byte[item.Output_bufferSize];

            item.PolarizationTool.PrepareConversion(width, height);
        }

        /// <summary>
        /// Returns the input unchanged when the serial has no polarization entry, the pixel format
        /// name lacks "Mono", or the mode is None. Otherwise it returns a new RawImage built over
        /// CvtImage.
        /// </summary>
        public RawImage MonoToPolarization(string serialNumber, RawImage rawImage)
        {
            if (!SolmetorPolarization.ContainsKey(serialNumber))
            {
                return rawImage;
            }

            Mat procImage = null;

            try
            {
                var polarizationService = SolmetorPolarization[serialNumber];
                PolarizedImageProcessingMode polarizedProcessingMode = polarizationService.PolarizedProcessingMode;

                if (!rawImage.PixelFormat.Contains("Mono"))
                {
                    return rawImage;
                }

                if (polarizedProcessingMode == PolarizedImageProcessingMode.None)
                {
                    return rawImage;
                }

                // BufferSize bytes are copied into the Mat prepared by CreatePolarizationImage, so
                // the frame must not be larger than the width and height given there.
                Marshal.Copy(rawImage.RawImageData, 0, polarizationService.SrcImage.Data, rawImage.BufferSize);

                int stride = 1;
                int cvtImageWidth = rawImage.Width;
                string cvtPixelFormat = "Mono8";

                // For a 640-wide frame in the two colour modes this gives stride 3 and a row width
                // of 1920 in RGB8Packed. All other modes keep stride 1 and a row width of 640 in
                // Mono8.
                if (polarizedProcessingMode == PolarizedImageProcessingMode.AopPseudoProc || polarizedProcessingMode == PolarizedImageProcessingMode.DirectionOfPolarizationProc)
                {
                    stride = 3;
                    cvtImageWidth = rawImage.Width * 3;
                    cvtPixelFormat = "RGB8Packed";
                }

                // SrcImage is passed by ref, which needs a field and not a property.
                polarizationService.PolarizationTool.CalcStokes(ref polarizationService.SrcImage);

                polarizationService.PolarizationTool.ProcessingMode = polarizedProcessingMode;

                procImage = polarizationService.PolarizationTool.GetProcImage();

                // The processed Mat is copied into the managed buffer before the finally block
                // disposes it. The copy length is taken from CvtImage, so procImage must hold at
                // least that many bytes.
                System.Runtime.InteropServices.Marshal.Copy(procImage.Data, polarizationService.CvtImage, 0, polarizationService.CvtImage.Length);

                return new RawImage(polarizationService.CvtImage, rawImage.Width, rawImage.Height, stride, polarizationService.CvtImage.Length, cvtImageWidth, cvtPixelFormat);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                procImage?.Dispose();
            }
        }

        /// <summary>
        /// Returns null, not the input, when the serial has no polarization entry or the format is
        /// not Mono. It needs CreatePolarizationDegreeImage to have allocated the four angle
        /// buffers first.
        /// </summary>
        public RawImage[] MonoToDegree(string serialNumber, RawImage rawImage)
        {
            if (!SolmetorPolarization.ContainsKey(serialNumber))
            {
                return null;
            }

            try
            {
                var polarizationService = SolmetorPolarization[serialNumber];

                if (!rawImage.PixelFormat.Contains("Mono"))
                {
                    return null;
                }

                var cvtRawImages = new RawImage[4];

                Marshal.Copy(rawImage.RawImageData, 0, polarizationService.SrcImage.Data, rawImage.BufferSize);

                // The four Mats from Split are read in order as the 0, 45, 90 and 135 degree
                // images. Each copy length is that buffer's length, width times height.
                var splitImages = polarizationService.PolarizationTool.Split(ref polarizationService.SrcImage);

                Marshal.Copy(splitImages[0].Data, polarizationService.Image_0, 0, polarizationService.Image_0.Length);

                Marshal.Copy(splitImages[1].Data, polarizationService.Image_45, 0, polarizationService.Image_45.Length);

                Marshal.Copy(splitImages[2].Data, polarizationService.Image_90, 0, polarizationService.Image_90.Length);

                Marshal.Copy(splitImages[3].Data, polarizationService.Image_135, 0, polarizationService.Image_135.Length);

                // The split Mats can be disposed once their bytes are in the managed buffers.
                splitImages[0]?.Dispose();
                splitImages[1]?.Dispose();
                splitImages[2]?.Dispose();
                splitImages[3]?.Dispose();



                // Each result is Mono8 with stride 1 and a row width equal to the frame width,
                // built over the same per-angle buffers on every call.
                cvtRawImages[0] = new RawImage(polarizationService.Image_0, rawImage.Width, rawImage.Height, 1, polarizationService.Image_0.Length, rawImage.Width, "Mono8");
                cvtRawImages[1] = new RawImage(polarizationService.Image_45, rawImage.Width, rawImage.Height, 1, polarizationService.Image_45.Length, rawImage.Width, "Mono8");
                cvtRawImages[2] = new RawImage(polarizationService.Image_90, rawImage.Width, rawImage.Height, 1, polarizationService.Image_90.Length, rawImage.Width, "Mono8");
                cvtRawImages[3] = new RawImage(polarizationService.Image_135, rawImage.Width, rawImage.Height, 1, polarizationService.Image_135.Length, rawImage.Width, "Mono8");



                return cvtRawImages;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
        #region Video
        public void CreateVideoWriter(string serialNumber, string outputFolder, int frameWidth, int frameHeight, double fps, bool isColor)
        {
            try
            {
                if (!this.SolmetorVideoWriter.ContainsKey(serialNumber))
                {
                    throw new Exception("Invalid serialNumber");
                }

                var solmetorVideoWriter = this.SolmetorVideoWriter[serialNumber];

                //FPS 기본값
                if (fps > cvVideoWriter.RECORD_FPS)
                {
                    fps = cvVideoWriter.RECORD_FPS;
                }

                //Frame Size 기본값
                if (frameWidth > cvVideoWriter.RECORD_HD_WIDTH)
                {
                    frameWidth = cvVideoWriter.RECORD_HD_WIDTH;
                }

                if (frameHeight > cvVideoWriter.RECORD_HD_HEIGHT)
                {
                    frameHeight = cvVideoWriter.RECORD_HD_HEIGHT;
                }

                // The name carries the serial and the current local time to the second.
                var recordFileName = this.GetRecordFileName(serialNumber);

                // The native writer gets the path as is, so it is joined with the platform's separator.
                var outputPath = System.IO.Path.Combine(outputFolder, recordFileName);

                // A writer left open by an earlier call is closed first, with its file.
                solmetorVideoWriter.VideoWriter?.Dispose();
                // DIVX is the codec. The frame size given here is the size VideoWrite later
                // resizes every frame to.
                solmetorVideoWriter.VideoWriter = new VideoWriter(outputPath, FourCC.DIVX, fps, new OpenCvSharp.Size(frameWidth, frameHeight), isColor);

                // A writer that failed to open makes the call throw instead of silently dropping
                // frames later.
                if (!solmetorVideoWriter.VideoWriter.IsOpened())
                {
                    throw new Exception("Failed to create the video file.");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void VideoClose(string serialNumber)
        {
            try
            {
                if (!this.SolmetorVideoWriter.ContainsKey(serialNumber))
                {
                    throw new Exception("Invalid serialNumber");
                }

                var solmetorVideoWriter = this.SolmetorVideoWriter[serialNumber];

                // Disposing the writer closes the file. Setting the field to null makes VideoWrite
                // reject further frames, and lets a later CreateVideoWriter skip its Dispose.
                solmetorVideoWriter.VideoWriter?.Dispose();
                solmetorVideoWriter.VideoWriter = null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void VideoWrite(string serialNumber, RawImage rawImage)
        {
            try
            {
                if (!this.SolmetorVideoWriter.ContainsKey(serialNumber))
                {
                    throw new Exception("Invalid serialNumber");
                }

                var solmetorVideoWriter = this.SolmetorVideoWriter[serialNumber];

                // Frames are rejected until CreateVideoWriter has opened a writer, and again after
                // VideoClose has cleared it.
                if (solmetorVideoWriter.VideoWriter == null || !solmetorVideoWriter.VideoWriter.IsOpened())
                {
                    throw new Exception("VideoWriter is not initialized.");
                }

                // Any format whose name lacks "Mono" is treated as three 8-bit channels, so the
                // raw buffer then holds width times height times 3 bytes.
                var matType = rawImage.PixelFormat.Contains("Mono") ? MatType.CV_8UC1 : MatType.CV_8UC3;


                using (var resizeMat = new Mat(solmetorVideoWriter.VideoWriter.FrameSize.Height, solmetorVideoWriter.VideoWriter.FrameSize.Width, matType))
                using (var srcMat = new Mat(rawImage.Height, rawImage.Width, matType))
                {
                    // BufferSize bytes are copied into a Mat sized from the frame, so BufferSize
                    // must not exceed Height times Width times channels.
                    Marshal.Copy(rawImage.RawImageData, 0, srcMat.Data, rawImage.BufferSize);

                    // 원화면을 출력하고 싶다면 Width, Height 에 srcMat 의 Width, Height 적용하면 됨. 
                    Cv2.Resize(srcMat, resizeMat, new OpenCvSharp.Size(solmetorVideoWriter.VideoWriter.FrameSize.Width, solmetorVideoWriter.VideoWriter.FrameSize.Height), interpolation: OpenCvSharp.InterpolationFlags.Linear);

                    // Every frame is first resized with linear interpolation to the writer's
                    // FrameSize, e.g. a 1920x1080 source into a 1280x720 writer. The using blocks
                    // dispose both Mats after the write.
                    solmetorVideoWriter.VideoWriter.Write(resizeMat);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion


        #region Record Name
        private string GetRecordFileName(string deviceName)
        {
            // Local time is formatted as yyyyMMdd and HHmmss, so two recordings of the same serial
            // started within one second get the same file name.
            var currentDateTime = DateTime.Now;
            var date = currentDateTime.ToString("yyyyMMdd");
            var time = currentDateTime.ToString("HHmmss");

            return $"Evnedor_{deviceName}_({date}_{time}).avi";
        }

        #endregion
    }
}

/*
 * Declares the camera contract: discovery, open and close, forced IP assignment, polarization
 * image processing and per-camera video writing, with frames passed as RawImage.
 */
using velvaLix;
using Service.Core.Types.Camera;
using System;
using System.Collections.Generic;

namespace Service.Core.Interfaces.Camera;

/// <summary>
/// Operations address cameras by serial number, which also keys SolmetorDevices.
/// </summary>
public interface ICameraService
{
    List<ICameraInfo> CameraInfos { get; }
    Dictionary<String, SolmetorDevice> SolmetorDevices { get; }

    Boolean IsOpenCamera(String serialNumber);

    List<ICameraInfo> CameraDiscovery();
    void CameraOpen(String serialnumber);
    void CameraClose(String serialnumber);
    /// <summary>
    /// Unlike most members it takes an ICameraInfo, the type CameraDiscovery returns, rather than a
    /// serial number.
    /// </summary>
    void CameraForceIp(ICameraInfo info, String ipAddress);

    void CreatePolarizationImage(String serialNumber, Int32 width, Int32 height, PolarizedImageProcessingMode polarizedImageProcessingMode);
    void CreatePolarizationDegreeImage(String serialNumber, Int32 width, Int32 height);
    RawImage MonoToPolarization(String serialNumber, RawImage rawImage);
    /// <summary>
    /// Returns several images from one raw frame, where MonoToPolarization returns one.
    /// </summary>
    RawImage[] MonoToDegree(String serialNumber, RawImage rawImage);
    void CreateVideoWriter(String serialNumber, String outputFolder, int frameWidth, int frameHeight, double fps, bool isColor);
    void VideoClose(string serialNumber);
    void VideoWrite(String serialNumber, RawImage rawImage);


}

/*
 * Declares the library controller wrapper's operations as an interface: set-up, per-device data
 * callbacks, streaming and storage commands, device listing, and calibration retrieval and export.
 */
using System.Collections.Generic;
using JalriNor.Api;
using static JalriNor.Api.BradanexApiControllerWrapper;

namespace LanroTor
{
    public interface IBradanexApiControllerWrapper
    {
        /// <summary>
        /// Takes the delegates for new connections and device health issues, plus a domain number
        /// and a QoS profile file path.
        /// </summary>
        void Initialize(BradanexApiControllerWrapper.NewConnectionDelegate newConnectionCb, BradanexApiControllerWrapper.DeviceHealthDelegate onDeviceHealthIssueCallback, int ddsDomain, string qosProfilePath);
        /// <summary>
        /// Per-device calls name their target device by its serial number.
        /// </summary>
        void SetRGBDImageCallback(string serialNumber, RGBDImageDelegate callback);
        void SetStereoImageStreamCallback(string serialNumber, StereoImageDelegate callback);
        void SetStereoStillsPreviewCallback(string serialNumber, StereoStillsPreviewDelegate callback);
        void SetImageDataCallback(string serialNumber, ImageDataDelegate callback);
        void SetImuDataCallback(string serialNumber, ImuDataDelegate callback);
        void SetVideoPacketCallback(string serialNumber, VideoPacketDelegate callback);
        void SetSystemStatusCallback(string serialNumber, SystemStatusDelegate callback);
        /// <summary>
        /// Each Set*Callback call takes a serial number and a delegate for one data kind, one call
        /// for each value of BradanexCallbackTypes.
        /// </summary>
        void SetCurrentSettingsCallback(string serialNnumber, CurrentSettingsDelegate callback);
        void SetMCUStatusCallback(string serialNumber, MCUStatusDelegate callback);
        void SetNavDataCallback(string serialNumber, NavDataDelegate callback);
        /// <summary>
        /// These commands return a ReturnCode and take a timeout, in seconds per the parameter
        /// name.
        /// </summary>
        ReturnCode SendNewSettingsRequest(string serialNumber, SettingsRequest request, float timeout_sec);
        ReturnCode ClearCameraStorage(string serialNumber, float timeout_sec);
        ReturnCode StartStreaming(string serialNumber, float timeout_sec);
        ReturnCode StopStreaming(string serialNumber, float timeout_sec);
        List<Device> GetKnownDevices();
        CalibrationData GetCalibrationData(string serialNumber);
        /// <summary>
        /// Calibration export has three forms: one writes a single file, and two write into a
        /// folder.
        /// </summary>
        ReturnCode SaveCalibration(string serialNumber, string outputFile);
        ReturnCode SaveAgisoftCalibration(string serialNumber, string outputFolder);
        ReturnCode Save3dZephyrCalibration(string serialNumber, string outputFolder);
        /// <summary>
        /// Declared directly here, because this interface does not extend IDisposable as
        /// IBradanexApiInstance does.
        /// </summary>
        void Dispose();
    }
}

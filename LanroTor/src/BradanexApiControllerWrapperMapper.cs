/*
 * Forwards every camera-control call unchanged to one held BradanexApiControllerWrapper, so
 * callers can depend on the IBradanexApiControllerWrapper interface instead of the concrete
 * wrapper. The wrapper is built either by the four-argument constructor or later by Initialize.
 * Both take the same connection callback, device-health callback, DDS domain and QoS profile path.
 * With the parameterless constructor, Initialize must run before any other member, because every
 * forwarding method and Dispose dereference the held wrapper. Return codes, data and callback
 * registrations pass through with no checks or translation, so what happens with an unknown serial
 * number or a timeout is up to the wrapper.
 */
using System.Collections.Generic;
using JalriNor.Api;

namespace LanroTor
{
    /// <summary>
    /// Passes each call straight to one BradanexApiControllerWrapper instance, so callers can depend
    /// on the IBradanexApiControllerWrapper interface.
    /// </summary>
    internal class BradanexApiControllerWrapperMapper : IBradanexApiControllerWrapper
    {
        /// <summary>
        /// The only state in the class. It stays null until the argument-taking constructor or
        /// Initialize assigns it, and every forwarding call below shares it.
        /// </summary>
        private BradanexApiControllerWrapper bradanexApiControllerWrapper;

        /// <summary>
        /// Creates the wrapper at once, so an instance built this way is ready without calling
        /// Initialize.
        /// </summary>
        internal BradanexApiControllerWrapperMapper(BradanexApiControllerWrapper.NewConnectionDelegate newConnectionCb,
            BradanexApiControllerWrapper.DeviceHealthDelegate onDeviceHealthIssueCallback, int ddsDomain, string QosProfilePath)
        {
            bradanexApiControllerWrapper = new BradanexApiControllerWrapper(
                newConnectionCb,
                onDeviceHealthIssueCallback,
                ddsDomain,
                QosProfilePath
                );
        }

        /// <summary>
        /// Leaves the wrapper unset, so the object can be created first and connected later through
        /// Initialize.
        /// </summary>
        internal BradanexApiControllerWrapperMapper()
        {
            // empty
        }
        /// <summary>
        /// Builds a new wrapper from the given callbacks, domain and profile path and stores it,
        /// replacing any wrapper held before.
        /// </summary>
        public void Initialize(BradanexApiControllerWrapper.NewConnectionDelegate newConnectionCb,
            BradanexApiControllerWrapper.DeviceHealthDelegate onDeviceHealthIssueCallback, int ddsDomain, string qosProfilePath)
        {
            bradanexApiControllerWrapper = new BradanexApiControllerWrapper(newConnectionCb, onDeviceHealthIssueCallback, ddsDomain, qosProfilePath);
        }

        /// <summary>
        /// The timeout is passed on in seconds as a float, and the wrapper's ReturnCode comes back
        /// unchanged.
        /// </summary>
        public ReturnCode ClearCameraStorage(string serialNumber, float timeout_sec)
        {
            return bradanexApiControllerWrapper.ClearCameraStorage(serialNumber, timeout_sec);
        }

        public CalibrationData GetCalibrationData(string serialNumber)
        {
            return bradanexApiControllerWrapper.GetCalibrationData(serialNumber);
        }

        public List<Device> GetKnownDevices()
        {
            return bradanexApiControllerWrapper.GetKnownDevices();
        }

        /// <summary>
        /// This method and the next take an output folder, while SaveCalibration takes the path of
        /// a single output file.
        /// </summary>
        public ReturnCode Save3dZephyrCalibration(string serialNumber, string outputFolder)
        {
            return bradanexApiControllerWrapper.Save3dZephyrCalibration(serialNumber, outputFolder);
        }

        public ReturnCode SaveAgisoftCalibration(string serialNumber, string outputFolder)
        {
            return bradanexApiControllerWrapper.SaveAgisoftCalibration(serialNumber, outputFolder);
        }

        public ReturnCode SaveCalibration(string serialNumber, string outputFile)
        {
            return bradanexApiControllerWrapper.SaveCalibration(serialNumber, outputFile);
        }

        /// <summary>
        /// The request is forwarded exactly as given; this class does no merging or validation.
        /// </summary>
        public ReturnCode SendNewSettingsRequest(string serialNumber, SettingsRequest request, float timeout_sec)
        {
            return bradanexApiControllerWrapper.SendNewSettingsRequest(serialNumber, request, timeout_sec);
        }

        /// <summary>
        /// Each Set...Callback method registers a handler for one device, identified by its serial
        /// number. Because this class keeps no state besides the wrapper, the registration is held
        /// entirely by the wrapper.
        /// </summary>
        public void SetCurrentSettingsCallback(string serialNumber, BradanexApiControllerWrapper.CurrentSettingsDelegate callback)
        {
            bradanexApiControllerWrapper.SetCurrentSettingsCallback(serialNumber, callback);
        }

        public void SetImageDataCallback(string serialNumber, BradanexApiControllerWrapper.ImageDataDelegate callback)
        {
            bradanexApiControllerWrapper.SetImageDataCallback(serialNumber, callback);
        }

        public void SetImuDataCallback(string serialNumber, BradanexApiControllerWrapper.ImuDataDelegate callback)
        {
            bradanexApiControllerWrapper.SetImuDataCallback(serialNumber, callback);
        }

        public void SetMCUStatusCallback(string serialNumber, BradanexApiControllerWrapper.MCUStatusDelegate callback)
        {
            bradanexApiControllerWrapper.SetMCUStatusCallback(serialNumber, callback);
        }

        public void SetNavDataCallback(string serialNumber, BradanexApiControllerWrapper.NavDataDelegate callback)
        {
            bradanexApiControllerWrapper.SetNavDataCallback(serialNumber, callback);
        }

        public void SetRGBDImageCallback(string serialNumber, BradanexApiControllerWrapper.RGBDImageDelegate callback)
        {
            bradanexApiControllerWrapper.SetRGBDImageCallback(serialNumber, callback);
        }

        public void SetStereoImageStreamCallback(string serialNumber, BradanexApiControllerWrapper.StereoImageDelegate callback)
        {
            bradanexApiControllerWrapper.SetStereoImageStreamCallback(serialNumber, callback);
        }

        public void SetStereoStillsPreviewCallback(string serialNumber, BradanexApiControllerWrapper.StereoStillsPreviewDelegate callback)
        {
            bradanexApiControllerWrapper.SetStereoStillsPreviewCallback(serialNumber, callback);
        }

        public void SetSystemStatusCallback(string serialNumber, BradanexApiControllerWrapper.SystemStatusDelegate callback)
        {
            bradanexApiControllerWrapper.SetSystemStatusCallback(serialNumber, callback);
        }

        public void SetVideoPacketCallback(string serialNumber, BradanexApiControllerWrapper.VideoPacketDelegate callback)
        {
            bradanexApiControllerWrapper.SetVideoPacketCallback(serialNumber, callback);
        }

        /// <summary>
        /// Start and stop both forward the per-call timeout in seconds and return the wrapper's
        /// ReturnCode without retrying.
        /// </summary>
        public ReturnCode StartStreaming(string serialNumber, float timeout_sec)
        {
            return bradanexApiControllerWrapper.StartStreaming(serialNumber, timeout_sec);
        }

        public ReturnCode StopStreaming(string serialNumber, float timeout_sec)
        {
            return bradanexApiControllerWrapper.StopStreaming(serialNumber, timeout_sec);
        }

        /// <summary>
        /// The mapper owns the wrapper it created and releases it here.
        /// </summary>
        public void Dispose()
        {
            bradanexApiControllerWrapper.Dispose();
        }
    }
}

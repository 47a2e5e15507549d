/*
 * Forwards every camera operation to one native controller held in nativeApi_, converting each
 * argument to its native struct and each result back through NativeInterop. The constructor builds
 * a native delegate for every callback kind and keeps it in a field, so the function pointers
 * handed to native code stay valid as long as the wrapper lives. The Set...Callback methods store
 * the managed handler and register or clear the matching native delegate for one camera. The
 * request methods pass a serial number and a timeout and return the converted return code.
 */
using System;
using System.Collections.Generic;
using bradanex.api;
using bradanex.api.standalone;

namespace JalriNor.Api
{
    /// <summary>
    /// Creation of the native controller and the calls passed on to it. Every per-device call names
    /// the camera by its serial number.
    /// </summary>
    public partial class BradanexApiControllerWrapper
    {
        /// <summary>
        /// The native twins are made before the controller, since it reports the cameras it already
        /// sees while it is being created.
        /// </summary>
        public unsafe BradanexApiControllerWrapper(NewConnectionDelegate newConnectionCb, DeviceHealthDelegate onDeviceHealthIssueCallback, int ddsDomain, string qosProfilePath)
        {
            _newConnectionCallbackDelegate = newConnectionCb;
            _deviceHealthCallbackDelegate = onDeviceHealthIssueCallback;
            // These fields hold the only references to the native delegates; as locals, the
            // garbage collector could free them while native code still calls their pointers.
            _newConnectionCallbackNativeDelegate = newConnectionCallbackWrap;
            _deviceHealthCallbackNativeDelegate = deviceHealthCallbackWrap;
            _rgbdImageCallbackNativeDelegate = rgbdImageCallbackWrap;
            _stereoImageCallbackNativeDelegate = stereoImageStreamCallbackWrap;
            _stereoStillsPreviewCallbackNativeDelegate = stereoStillsPreviewCallbackWrap;
            _imageDataCallbackNativeDelegate = imageDataCallbackWrap;
            _imuDataCallbackNativeDelegate = imuDataCallbackWrap;
            _videoPacketCallbackNativeDelegate = videoPacketCallbackWrap;
            _systemStatusCallbackNativeDelegate = systemStatusCallbackWrap;
            _currentSettingsCallbackNativeDelegate = currentSettingsCallbackWrap;
            _mcuStatusCallbackNativeDelegate = mcuStatusCallbackWrap;
            _navDataCallbackNativeDelegate = navDataCallbackWrap;
            _logMessageCallbackNativeDelegate = logMessageCallbackWrap;
            // Only the connection and health delegates are registered here; the rest are handed
            // over later, one camera at a time, through SetNativeCallback.
            nativeApi_ = NativeInterop.CreateController(_newConnectionCallbackNativeDelegate, _deviceHealthCallbackNativeDelegate, ddsDomain, qosProfilePath);
        }

        #region Callbacks per device
        public void SetRGBDImageCallback(string serialNumber, RGBDImageDelegate callback)
        {
            // The managed handler is kept in one field shared by all cameras, so the last handler
            // set replaces any earlier one, whichever camera it was set for. A null callback
            // passes a null delegate, which FunctionPointer turns into a zero pointer for the
            // native side.
            _rgbdImageCallbackDelegate = callback;
            SetNativeCallback(serialNumber, CallbackType_e.RGBD_IMAGE, callback == null ? null : _rgbdImageCallbackNativeDelegate);
        }

        public void SetStereoImageStreamCallback(string serialNumber, StereoImageDelegate callback)
        {
            _stereoImageCallbackDelegate = callback;
            SetNativeCallback(serialNumber, CallbackType_e.STEREO_IMAGE, callback == null ? null : _stereoImageCallbackNativeDelegate);
        }

        public void SetStereoStillsPreviewCallback(string serialNumber, StereoStillsPreviewDelegate callback)
        {
            _stereoStillsPreviewCallbackDelegate = callback;
            SetNativeCallback(serialNumber, CallbackType_e.STEREO_STILLS_PREVIEW, callback == null ? null : _stereoStillsPreviewCallbackNativeDelegate);
        }

        public void SetImageDataCallback(string serialNumber, ImageDataDelegate callback)
        {
            _imageDataCallbackDelegate = callback;
            SetNativeCallback(serialNumber, CallbackType_e.IMAGE_DATA, callback == null ? null : _imageDataCallbackNativeDelegate);
        }

        public void SetImuDataCallback(string serialNumber, ImuDataDelegate callback)
        {
            _imuDataCallbackDelegate = callback;
            SetNativeCallback(serialNumber, CallbackType_e.IMU_DATA, callback == null ? null : _imuDataCallbackNativeDelegate);
        }

        public void SetVideoPacketCallback(string serialNumber, VideoPacketDelegate callback)
        {
            _videoPacketCallbackDelegate = callback;
            SetNativeCallback(serialNumber, CallbackType_e.VIDEO_PACKET, callback == null ? null : _videoPacketCallbackNativeDelegate);
        }

        public void SetSystemStatusCallback(string serialNumber, SystemStatusDelegate callback)
        {
            _systemStatusCallbackDelegate = callback;
            SetNativeCallback(serialNumber, CallbackType_e.SYSTEM_STATUS, callback == null ? null : _systemStatusCallbackNativeDelegate);
        }

        public void SetCurrentSettingsCallback(string serialNumber, CurrentSettingsDelegate callback)
        {
            _currentSettingsCallbackDelegate = callback;
            SetNativeCallback(serialNumber, CallbackType_e.CURRENT_SETTINGS, callback == null ? null : _currentSettingsCallbackNativeDelegate);
        }

        public void SetMCUStatusCallback(string serialNumber, MCUStatusDelegate callback)
        {
            _mcuStatusCallbackDelegate = callback;
            SetNativeCallback(serialNumber, CallbackType_e.MCU_STATUS, callback == null ? null : _mcuStatusCallbackNativeDelegate);
        }

        public void SetNavDataCallback(string serialNumber, NavDataDelegate callback)
        {
            _navDataCallbackDelegate = callback;
            SetNativeCallback(serialNumber, CallbackType_e.NAV_DATA, callback == null ? null : _navDataCallbackNativeDelegate);
        }

        private unsafe void SetNativeCallback(string serialNumber, CallbackType_e type, Delegate nativeCallback)
        {
            // The serial is copied into a stack struct whose address is valid only during this
            // call.
            FixedString_t serial = FixedString_t.From(serialNumber);
            BradanexApiController.setCallback(nativeApi_, &serial, type, NativeInterop.FunctionPointer(nativeCallback));
        }
        #endregion

        #region Requests per device
        public unsafe ReturnCode SendNewSettingsRequest(string serialNumber, SettingsRequest request, float timeout_sec)
        {
            FixedString_t serial = FixedString_t.From(serialNumber);
            // Sections left null in the request become native optionals with has_value false, so
            // the request does not change them.
            SettingsRequest_t nativeRequest = NativeInterop.ToNative(request);
            // timeout_sec is passed through unchanged; the native call reports its outcome in a
            // ReturnCode_t, which is copied into a managed ReturnCode with the message as a
            // string.
            ReturnCode_t returnCode = BradanexApiController.sendNewSettingsRequest(nativeApi_, &serial, &nativeRequest, timeout_sec);
            return NativeInterop.ToManaged(&returnCode);
        }

        public unsafe ReturnCode ClearCameraStorage(string serialNumber, float timeout_sec)
        {
            FixedString_t serial = FixedString_t.From(serialNumber);
            ReturnCode_t returnCode = BradanexApiController.clearCameraStorage(nativeApi_, &serial, timeout_sec);
            return NativeInterop.ToManaged(&returnCode);
        }

        public unsafe ReturnCode StartStreaming(string serialNumber, float timeout_sec)
        {
            FixedString_t serial = FixedString_t.From(serialNumber);
            // Start and stop differ only in the native entry point they reach.
            ReturnCode_t returnCode = BradanexApiController.startStreaming(nativeApi_, &serial, timeout_sec);
            return NativeInterop.ToManaged(&returnCode);
        }

        public unsafe ReturnCode StopStreaming(string serialNumber, float timeout_sec)
        {
            FixedString_t serial = FixedString_t.From(serialNumber);
            ReturnCode_t returnCode = BradanexApiController.stopStreaming(nativeApi_, &serial, timeout_sec);
            return NativeInterop.ToManaged(&returnCode);
        }

        public unsafe List<Device> GetKnownDevices()
        {
            // The first call passes no buffer and a size of zero, only to learn how many devices
            // there are.
            int count = BradanexApiController.getKnownDevices(nativeApi_, null, 0);
            Device_t* devices = stackalloc Device_t[count];
            // The second call fills the buffer, and taking the smaller count guards against the
            // list changing in between: if 3 are reported first and 5 on the fill, only the 3
            // allocated slots are read. With zero devices the loop never runs and an empty list is
            // returned.
            count = Math.Min(count, BradanexApiController.getKnownDevices(nativeApi_, devices, count));
            var result = new List<Device>();
            for (int i = 0; i < count; i++)
            {
                // Each entry is converted while the stack buffer still exists; the managed Device
                // holds its own string copy of the serial.
                result.Add(NativeInterop.ToManaged(&devices[i]));
            }
            return result;
        }

        public unsafe CalibrationData GetCalibrationData(string serialNumber)
        {
            FixedString_t serial = FixedString_t.From(serialNumber);
            // Starts zeroed, so fields the native call does not write read as zero.
            CalibrationData_t calibrationData = default(CalibrationData_t);
            BradanexApiController.getCalibrationData(nativeApi_, &serial, &calibrationData);
            return NativeInterop.ToManaged(&calibrationData);
        }

        public ReturnCode SaveCalibration(string serialNumber, string outputFile)
        {
            // The native format takes a file path, while the Agisoft and 3D Zephyr overloads below
            // pass a folder through the same parameter.
            return SaveCalibration(serialNumber, outputFile, CalibrationFormat_e.NATIVE);
        }

        public ReturnCode SaveAgisoftCalibration(string serialNumber, string outputFolder)
        {
            return SaveCalibration(serialNumber, outputFolder, CalibrationFormat_e.AGISOFT);
        }

        public ReturnCode Save3dZephyrCalibration(string serialNumber, string outputFolder)
        {
            return SaveCalibration(serialNumber, outputFolder, CalibrationFormat_e.ZEPHYR_3D);
        }

        private unsafe ReturnCode SaveCalibration(string serialNumber, string path, CalibrationFormat_e format)
        {
            FixedString_t serial = FixedString_t.From(serialNumber);
            // Both serial and path are fixed-size native strings built on the stack for this call
            // only.
            FixedString_t nativePath = FixedString_t.From(path);
            ReturnCode_t returnCode = BradanexApiController.saveCalibration(nativeApi_, &serial, &nativePath, format);
            return NativeInterop.ToManaged(&returnCode);
        }
        #endregion
    }
}

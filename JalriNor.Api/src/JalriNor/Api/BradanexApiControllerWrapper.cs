/*
 * Wraps a native controller, held as a raw pointer, and turns its callbacks into managed events.
 * Each callback kind comes as a pair of delegate types: a public one that takes a managed value,
 * and a private one that takes a pointer to the matching native struct. The fields keep one
 * delegate instance of each kind. The matching *CallbackWrap method turns the native pointer into
 * a managed value through NativeInterop.ToManaged, then passes it to the user's handler, if one is
 * set. Disposal runs ReleaseNative, which shuts down and frees the native controller once and then
 * clears the pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace JalriNor.Api
{
    public partial class BradanexApiControllerWrapper : IDisposable
    {

        // Pointer to the native C++ API class
        private unsafe bradanex.api.BradanexApiController* nativeApi_;

        #region Callbacks
        /// <summary>
        /// Each public delegate takes the converted managed value, and the private native delegate
        /// below it takes the raw struct pointer with the same payload; the wrap methods further
        /// down match the native signatures and bridge the two.
        /// </summary>
        public delegate void CurrentSettingsDelegate(SettingsRequest current_settings);
        private unsafe delegate void CurrentSettingsNativeDelegate(bradanex.api.standalone.SettingsRequest_t* current_settings);
        public delegate void DeviceHealthDelegate(Device device);
        private unsafe delegate void DeviceHealthNativeDelegate(bradanex.api.Device_t* device);
        public delegate void ImageDataDelegate(EncodedJpgImage image);
        private unsafe delegate void ImageDataNativeDelegate(bradanex.api.standalone.EncodedJpgImage_t* image);
        public delegate void ImuDataDelegate(ImuData imu_data);
        private unsafe delegate void ImuDataNativeDelegate(bradanex.api.standalone.ImuData_t* imu_data);
        public delegate void LogMessageDelegate(LogMessage log_message);
        private unsafe delegate void LogMessageNativeDelegate(bradanex.api.standalone.LogMessage_t* log_message);
        public delegate void MCUStatusDelegate(MCUStatus mcu_status);
        private unsafe delegate void MCUStatusNativeDelegate(bradanex.api.standalone.MCUStatus_t* mcu_status);
        public delegate void NavDataDelegate(NavData nav_data);
        private unsafe delegate void NavDataNativeDelegate(bradanex.api.standalone.NavData_t* nav_data);
        public delegate void NewConnectionDelegate(Device device);
        private unsafe delegate void NewConnectionNativeDelegate(bradanex.api.Device_t* device);
        public delegate void RGBDImageDelegate(RGBD_Image image);
        private unsafe delegate void RGBDImageNativeDelegate(bradanex.api.standalone.RGBD_Image_t* image);
        public delegate void StereoImageDelegate(EncodedStereoImage image);
        /// <summary>
        /// The stereo image stream and the stereo stills preview share the native type
        /// EncodedStereoImage_t and the managed type EncodedStereoImage, but each has its own
        /// delegate types and wrap method, so each can have its own handler.
        /// </summary>
        private unsafe delegate void StereoImageNativeDelegate(bradanex.api.standalone.EncodedStereoImage_t* image);
        public delegate void StereoStillsPreviewDelegate(EncodedStereoImage img);
        private unsafe delegate void StereoStillsPreviewNativeDelegate(bradanex.api.standalone.EncodedStereoImage_t* image);
        public delegate void SystemStatusDelegate(SystemStatus system_status);
        private unsafe delegate void SystemStatusNativeDelegate(bradanex.api.standalone.SystemStatus_t* system_status);
        public delegate void VideoPacketDelegate(VideoPacket video_packet);
        private unsafe delegate void VideoPacketNativeDelegate(bradanex.api.standalone.VideoPacket_t* video_packet);
        #endregion

        #region Callback delegate instances
        // Stored instances of our callbacks, so the CLR does not garbage-collect them while the native method holds a pointer to them.
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private NewConnectionDelegate _newConnectionCallbackDelegate;
        /// <summary>
        /// Fields come in pairs per callback kind: the managed field holds the user's handler,
        /// checked for null by the wrap method, and the native field has the signature of that wrap
        /// method.
        /// </summary>
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private NewConnectionNativeDelegate _newConnectionCallbackNativeDelegate;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private DeviceHealthDelegate _deviceHealthCallbackDelegate;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private DeviceHealthNativeDelegate _deviceHealthCallbackNativeDelegate;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private RGBDImageDelegate _rgbdImageCallbackDelegate;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private RGBDImageNativeDelegate _rgbdImageCallbackNativeDelegate;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private StereoImageDelegate _stereoImageCallbackDelegate;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private StereoImageNativeDelegate _stereoImageCallbackNativeDelegate;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private StereoStillsPreviewDelegate _stereoStillsPreviewCallbackDelegate;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private StereoStillsPreviewNativeDelegate _stereoStillsPreviewCallbackNativeDelegate;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private ImageDataDelegate _imageDataCallbackDelegate;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private ImageDataNativeDelegate _imageDataCallbackNativeDelegate;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private ImuDataDelegate _imuDataCallbackDelegate;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private ImuDataNativeDelegate _imuDataCallbackNativeDelegate;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private VideoPacketDelegate _videoPacketCallbackDelegate;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private VideoPacketNativeDelegate _videoPacketCallbackNativeDelegate;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private SystemStatusDelegate _systemStatusCallbackDelegate;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private SystemStatusNativeDelegate _systemStatusCallbackNativeDelegate;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private CurrentSettingsDelegate _currentSettingsCallbackDelegate;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private CurrentSettingsNativeDelegate _currentSettingsCallbackNativeDelegate;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private MCUStatusDelegate _mcuStatusCallbackDelegate;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private MCUStatusNativeDelegate _mcuStatusCallbackNativeDelegate;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private NavDataDelegate _navDataCallbackDelegate;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private NavDataNativeDelegate _navDataCallbackNativeDelegate;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private LogMessageDelegate _logMessageCallbackDelegate;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        private LogMessageNativeDelegate _logMessageCallbackNativeDelegate;
        #endregion

        #region Destructor
        /// <summary>
        /// Tears down the native controller in two steps and clears the field, so later calls see
        /// null and do nothing.
        /// </summary>
        private unsafe void ReleaseNative()
        {
            // The pointer is copied to a local, so the null check and both native calls use the
            // same address even though the field is cleared afterwards.
            bradanex.api.BradanexApiController* bradanexApiControllerPtr = nativeApi_;
            if (bradanexApiControllerPtr != null)
            {
                // DestroyController must run before the memory is freed on the next line, because
                // afterwards the pointer no longer refers to a live object.
                NativeInterop.DestroyController(bradanexApiControllerPtr);
                // Frees the controller's memory; from here on the local pointer dangles and must
                // not be passed to any native call.
                NativeInterop.delete((void*)bradanexApiControllerPtr, 184uL);
                // Clearing the field makes repeated disposal a no-op and stops a second delete of
                // the same address.
                nativeApi_ = null;
            }
            // Keeps this wrapper, and with it the delegate fields the native side may point to,
            // reachable until the teardown above has finished.
            GC.KeepAlive(this);
        }
        #endregion

    
        /// <summary>
        /// Called with a native device pointer for a new connection. When no handler is set, the
        /// pointer is never read and the call does nothing.
        /// </summary>
        private unsafe void newConnectionCallbackWrap(bradanex.api.Device_t* device)
        {
            Device managedDevice = default(Device);
            if (_newConnectionCallbackDelegate != null)
            {
                // Converts before the handler runs, so the handler receives a managed Device
                // rather than the native pointer.
                managedDevice = NativeInterop.ToManaged(device);
                _newConnectionCallbackDelegate(managedDevice);
                // Keeps the wrapper reachable until the user handler has returned, so its fields
                // are not collected while the handler runs.
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Same pattern as the new-connection wrap, and it uses the same Device_t conversion, but
        /// it reports to the device-health handler.
        /// </summary>
        private unsafe void deviceHealthCallbackWrap(bradanex.api.Device_t* device)
        {
            Device managedDevice = default(Device);
            if (_deviceHealthCallbackDelegate != null)
            {
                managedDevice = NativeInterop.ToManaged(device);
                _deviceHealthCallbackDelegate(managedDevice);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Converts an RGBD_Image_t to RGBD_Image only when an RGBD handler is set; otherwise the
        /// call is dropped.
        /// </summary>
        private unsafe void rgbdImageCallbackWrap(bradanex.api.standalone.RGBD_Image_t* image)
        {
            RGBD_Image managedImage = default(RGBD_Image);
            if (_rgbdImageCallbackDelegate != null)
            {
                managedImage = NativeInterop.ToManaged(image);
                _rgbdImageCallbackDelegate(managedImage);
                GC.KeepAlive(this);
            }
        }
        
        /// <summary>
        /// Handles frames from the stereo stream; the conversion is the same as in the
        /// stills-preview wrap below, and only the target handler differs.
        /// </summary>
        private unsafe void stereoImageStreamCallbackWrap(bradanex.api.standalone.EncodedStereoImage_t* image)
        {
            EncodedStereoImage managedImage = default(EncodedStereoImage);
            if (_stereoImageCallbackDelegate != null)
            {
                managedImage = NativeInterop.ToManaged(image);
                _stereoImageCallbackDelegate(managedImage);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Delivers stereo stills previews to their own handler, kept apart from stream frames even
        /// though the data type is the same.
        /// </summary>
        private unsafe void stereoStillsPreviewCallbackWrap(bradanex.api.standalone.EncodedStereoImage_t* image)
        {
            EncodedStereoImage managedImage = default(EncodedStereoImage);
            if (_stereoStillsPreviewCallbackDelegate != null)
            {
                managedImage = NativeInterop.ToManaged(image);
                _stereoStillsPreviewCallbackDelegate(managedImage);
                GC.KeepAlive(this);
            }
        }
        
        /// <summary>
        /// Turns an encoded JPEG image struct into EncodedJpgImage for the image-data handler.
        /// </summary>
        private unsafe void imageDataCallbackWrap(bradanex.api.standalone.EncodedJpgImage_t* image)
        {
            EncodedJpgImage managedImage = default(EncodedJpgImage);
            if (_imageDataCallbackDelegate != null)
            {
                managedImage = NativeInterop.ToManaged(image);
                _imageDataCallbackDelegate(managedImage);
                GC.KeepAlive(this);
            }
        }
        
        /// <summary>
        /// Converts an IMU sample only when the IMU handler is set. Because the conversion is
        /// skipped otherwise, unused streams cost no marshalling.
        /// </summary>
        private unsafe void imuDataCallbackWrap(bradanex.api.standalone.ImuData_t* imu_data)
        {
            ImuData managedImuData = default(ImuData);
            if (_imuDataCallbackDelegate != null)
            {
                managedImuData = NativeInterop.ToManaged(imu_data);
                _imuDataCallbackDelegate(managedImuData);
                GC.KeepAlive(this);
            }
        }
      
        /// <summary>
        /// Video packets follow the same check, convert, invoke and keep-alive order as every other
        /// wrap method.
        /// </summary>
        private unsafe void videoPacketCallbackWrap(bradanex.api.standalone.VideoPacket_t* video_packet)
        {
            VideoPacket managedVideoPacket = default(VideoPacket);
            if (_videoPacketCallbackDelegate != null)
            {
                managedVideoPacket = NativeInterop.ToManaged(video_packet);
                _videoPacketCallbackDelegate(managedVideoPacket);
                GC.KeepAlive(this);
            }
        }
     
        /// <summary>
        /// Converts a system status report for the system-status handler; with no handler the
        /// pointer is ignored.
        /// </summary>
        private unsafe void systemStatusCallbackWrap(bradanex.api.standalone.SystemStatus_t* system_status)
        {
            SystemStatus managedSystemStatus = default(SystemStatus);
            if (_systemStatusCallbackDelegate != null)
            {
                managedSystemStatus = NativeInterop.ToManaged(system_status);
                _systemStatusCallbackDelegate(managedSystemStatus);
                GC.KeepAlive(this);
            }
        }
       
        /// <summary>
        /// Forwards the current settings as a SettingsRequest value, converted from the native
        /// SettingsRequest_t.
        /// </summary>
        private unsafe void currentSettingsCallbackWrap(bradanex.api.standalone.SettingsRequest_t* current_settings)
        {
            SettingsRequest managedCurrentSettings = default(SettingsRequest);
            if (_currentSettingsCallbackDelegate != null)
            {
                managedCurrentSettings = NativeInterop.ToManaged(current_settings);
                _currentSettingsCallbackDelegate(managedCurrentSettings);
                GC.KeepAlive(this);
            }
        }
      
        /// <summary>
        /// Turns the MCU status struct into MCUStatus before it is handed to the handler.
        /// </summary>
        private unsafe void mcuStatusCallbackWrap(bradanex.api.standalone.MCUStatus_t* mcu_status)
        {
            MCUStatus managedMcuStatus = default(MCUStatus);
            if (_mcuStatusCallbackDelegate != null)
            {
                managedMcuStatus = NativeInterop.ToManaged(mcu_status);
                _mcuStatusCallbackDelegate(managedMcuStatus);
                GC.KeepAlive(this);
            }
        }
        
        /// <summary>
        /// Converts navigation data for the nav handler; the default value set before the check is
        /// replaced whenever the handler runs.
        /// </summary>
        private unsafe void navDataCallbackWrap(bradanex.api.standalone.NavData_t* nav_data)
        {
            NavData managedNavData = default(NavData);
            if (_navDataCallbackDelegate != null)
            {
                managedNavData = NativeInterop.ToManaged(nav_data);
                _navDataCallbackDelegate(managedNavData);
                GC.KeepAlive(this);
            }
        }
      
        /// <summary>
        /// Forwards native log messages as LogMessage values; with no handler set, they are dropped
        /// without being converted.
        /// </summary>
        private unsafe void logMessageCallbackWrap(bradanex.api.standalone.LogMessage_t* log_message)
        {
            LogMessage managedLogMessage = default(LogMessage);
            if (_logMessageCallbackDelegate != null)
            {
                managedLogMessage = NativeInterop.ToManaged(log_message);
                _logMessageCallbackDelegate(managedLogMessage);
                GC.KeepAlive(this);
            }
        }


        #region IDisposable Support
        // Boilerplate Code for IDisposable
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
            // Native resources are released only on the disposing path; a call with disposing
            // false frees nothing here.
            if (disposing)
            {
                ReleaseNative();
            }
        }
        /// <summary>
        /// Releases the native controller at once. A second call finds the pointer null and does
        /// nothing more.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            // Tells the runtime not to run a finalizer for this object, since the native
            // controller has already been released above.
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}

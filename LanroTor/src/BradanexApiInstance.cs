/*
 * Wraps one device, identified by its serial number, on top of an IBradanexApiControllerWrapper.
 * Start initializes the wrapper and waits for that serial to report a connection. Only after that
 * do the command methods forward to the wrapper; before it they return a NotInitialized code.
 * Callers subscribe typed handlers per BradanexCallbackTypes value, and each type has a private
 * event plus a private forwarder that is registered with the wrapper when the first handler
 * arrives and unregistered when the last one leaves. Incoming settings are range-checked before
 * delivery, and PublishTopic can push locally built values to subscribers.
 */
using System;
using JalriNor.Api;
using System.Threading;

namespace LanroTor
{
    public class BradanexApiInstance : IBradanexApiInstance, IDisposable
    {
        public string serialNumber { get; }

        /// <summary>
        /// Receives every command and registration, always keyed by serialNumber; the constructor
        /// guarantees it is non-null.
        /// </summary>
        private IBradanexApiControllerWrapper bradanexApi; 

        /// <summary>
        /// Written only by Start; StopStreaming, SendNewSettingsRequest, ClearCameraStorage,
        /// RequestSettings and CleanUpCallbacks all check it before touching the wrapper.
        /// </summary>
        private bool isStarted = false;

        /// <summary>
        /// Generic handler shape shared by every callback type; the data type T must match the
        /// event chosen by BradanexCallbackTypes.
        /// </summary>
        public delegate void CallbackDelegate<T>(T data);
        /// <summary>
        /// One private event per callback type: SetCallbacks adds handlers, RemoveCallback
        /// subtracts them and the matching onNew forwarder invokes them. A field that is null means
        /// no handlers remain.
        /// </summary>
        private event CallbackDelegate<SettingsRequest> currentSettingsCallback;
        private event CallbackDelegate<ImuData> imuDataCallback;
        private event CallbackDelegate<VideoPacket> videoPacketCallback;
        private event CallbackDelegate<SystemStatus> systemStatusCallback;
        private event CallbackDelegate<MCUStatus> mCUStatusCallback;
        private event CallbackDelegate<EncodedJpgImage> imageCallback;
        private event CallbackDelegate<EncodedStereoImage> stereoImageCallback;
        private event CallbackDelegate<EncodedStereoImage> stereoImageStillsCallback;
        private event CallbackDelegate<RGBD_Image> rGBDImageCallback;
        private event CallbackDelegate<NavData> navDataCallback;


        //'bradanexHack' is a variable used to help with the onnewconnection callback being called before the apiclient is validly initialized
        private ManualResetEvent bradanexHack = new ManualResetEvent(false);

        /// <summary>
        /// Internal, so only code in this assembly can create instances. Both arguments are checked
        /// up front because every later wrapper call passes them on.
        /// </summary>
        internal BradanexApiInstance(string serialNumber, IBradanexApiControllerWrapper bradanexApiControllerWrapper)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                throw new ArgumentNullException($"Serial number cannot be null or empty");
            }
            if (bradanexApiControllerWrapper == null)
            {
                throw new ArgumentNullException($"BradanexApiControllerWrapper cannot be null");
            }

            this.serialNumber = serialNumber;
            this.bradanexApi = bradanexApiControllerWrapper;
        }

        /// <summary>
        /// The finalizer routes through Dispose, which does nothing unless Start succeeded.
        /// </summary>
        ~BradanexApiInstance()
        {
            Dispose();
        }

        /// <summary>
        /// Starts the <see cref="BradanexApiInstance"/> and allows 
        /// the setting of callback data.
        /// </summary>
        /// <returns>
        /// True if instance was successfully started.
        /// False if instance was not started.
        /// </returns>
        public bool Start()
        {
            // Holds the result of the wait in InitializeBradanexApi. A false result keeps every
            // command returning NotInitialized, and calling Start again reruns the wrapper's
            // Initialize.
            isStarted = InitializeBradanexApi();
            return isStarted;
        }
        
        /// <summary>
        /// Every command method follows this pattern: when not started, it returns the
        /// NotInitialized code without any wrapper call; otherwise it passes the wrapper's
        /// ReturnCode through unchanged.
        /// </summary>
        public ReturnCode StopStreaming(float timeout_sec = 4f)
        {
            if (!isStarted)
            {
                return GetNotConnectedReturnCode();
            }

            return bradanexApi.StopStreaming(serialNumber, timeout_sec);
        }
        public ReturnCode SendNewSettingsRequest(SettingsRequest request, float timeout_sec = 4f)
        {
            if (!isStarted)
            {
                return GetNotConnectedReturnCode();
            }

            return bradanexApi.SendNewSettingsRequest(serialNumber, request, timeout_sec);
        }

        /// <summary>
        /// Uses a 1 second default timeout, unlike the 4 seconds of the other commands.
        /// </summary>
        public ReturnCode ClearCameraStorage(float timeout_sec = 1) 
        {
            if (!isStarted)
            {
                return GetNotConnectedReturnCode();
            }

            return bradanexApi.ClearCameraStorage(serialNumber, timeout_sec);
        }

        /// <summary>
        /// T must match the event for callbackType, for example SettingsRequest for
        /// CurrentSettingsCallback. If it does not, the as cast in SetCallbacks yields null and no
        /// handler is added. Unlike the command methods, this does not require Start to have
        /// succeeded.
        /// </summary>
        public void SetCallback<T>(BradanexCallbackTypes callbackType, CallbackDelegate<T> callbackFunction)
        {
            if(callbackFunction == null)
            {
                throw new ArgumentNullException("Argument callbackFunction cannot be null");
            }
            SetCallbacks(callbackType, callbackFunction);
        }

        /// <summary>
        /// Mirrors SetCallbacks. Subtracting a handler that is absent, or one of the wrong T,
        /// leaves the event unchanged. The wrapper registration is cleared to null only when no
        /// handlers are left. A null callbackFunction is accepted here, unlike in SetCallback.
        /// </summary>
        public void RemoveCallback<T>(BradanexCallbackTypes callbackType, CallbackDelegate<T> callbackFunction)
        {
            switch (callbackType)
            {
                case BradanexCallbackTypes.CurrentSettingsCallback:
                    currentSettingsCallback -= callbackFunction as CallbackDelegate<SettingsRequest>;
                    // When the last handler is removed the event field becomes null, and
                    // DoUnsubscribeFromBradanex detects that through its null check.
                    if (DoUnsubscribeFromBradanex(currentSettingsCallback))
                    {
                        bradanexApi.SetCurrentSettingsCallback(serialNumber, null);
                    }
                    break;
                case BradanexCallbackTypes.ImuDataCallback:
                    imuDataCallback -= callbackFunction as CallbackDelegate<ImuData>;
                    if (DoUnsubscribeFromBradanex(imuDataCallback))
                    {
                        bradanexApi.SetImuDataCallback(serialNumber, null);
                    }
                    break;
                case BradanexCallbackTypes.VideoPacketCallback:
                    videoPacketCallback -= callbackFunction as CallbackDelegate<VideoPacket>;
                    if (DoUnsubscribeFromBradanex(videoPacketCallback))
                    {
                        bradanexApi.SetVideoPacketCallback(serialNumber, null);
                    }
                    break;
                case BradanexCallbackTypes.SystemStatusCallback:
                    systemStatusCallback -= callbackFunction as CallbackDelegate<SystemStatus>;
                    if (DoUnsubscribeFromBradanex(systemStatusCallback))
                    {
                        bradanexApi.SetSystemStatusCallback(serialNumber, null);
                    }
                    break;
                case BradanexCallbackTypes.MCUStatusCallback:
                    mCUStatusCallback -= callbackFunction as CallbackDelegate<MCUStatus>;
                    if (DoUnsubscribeFromBradanex(mCUStatusCallback))
                    {
                        bradanexApi.SetMCUStatusCallback(serialNumber, null);
                    }
                    break;
                case BradanexCallbackTypes.ImageDataCallback:
                    imageCallback -= callbackFunction as CallbackDelegate<EncodedJpgImage>;
                    if (DoUnsubscribeFromBradanex(imageCallback))
                    {
                        bradanexApi.SetImageDataCallback(serialNumber, null);
                    }
                    break;
                
                case BradanexCallbackTypes.StereoImageCallback:
                    stereoImageCallback -= callbackFunction as CallbackDelegate<EncodedStereoImage>;
                    if (DoUnsubscribeFromBradanex(stereoImageCallback))
                    {
                        bradanexApi.SetStereoImageStreamCallback(serialNumber, null);
                    }
                    break;
                case BradanexCallbackTypes.StereoImageStillsCallback:
                    stereoImageStillsCallback -= callbackFunction as CallbackDelegate<EncodedStereoImage>;
                    if (DoUnsubscribeFromBradanex(stereoImageStillsCallback))
                    {
                        bradanexApi.SetStereoStillsPreviewCallback(serialNumber, null);
                    }
                    break;
                case BradanexCallbackTypes.NavDataCallback:
                    navDataCallback -= callbackFunction as CallbackDelegate<NavData>;
                    if (DoUnsubscribeFromBradanex(navDataCallback))
                    {
                        bradanexApi.SetNavDataCallback(serialNumber, null);
                    }
                    break;
                case BradanexCallbackTypes.RGBDImageCallback:
                    rGBDImageCallback -= callbackFunction as CallbackDelegate<RGBD_Image>;
                    if (DoUnsubscribeFromBradanex(rGBDImageCallback))
                    {
                        bradanexApi.SetRGBDImageCallback(serialNumber, null);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// All cleanup lives in CleanUpCallbacks, so explicit disposal and the finalizer behave the
        /// same.
        /// </summary>
        public void Dispose()
        {
            CleanUpCallbacks();
        }

        /// <summary>
        /// Exposes the private connection handler as an Action&lt;Device&gt;. Code outside can then
        /// deliver connection reports, and a report carrying this serial releases the wait in
        /// Start.
        /// </summary>
        public Action<Device> GetNewConnectionCallback()
        {
            return onNewConnectionCallback;
        }

        /// <summary>
        /// Pushes locally created data to current subscribers without contacting the device and
        /// without requiring Start. Settings subscribers get CreateDefaultSettings and status
        /// subscribers get default(SystemStatus); every other type does nothing.
        /// </summary>
        public void PublishTopic(BradanexCallbackTypes callbackType)
        {
            switch (callbackType)
            {
                case BradanexCallbackTypes.CurrentSettingsCallback:
                    currentSettingsCallback?.Invoke(CreateDefaultSettings());
                    break;
                case BradanexCallbackTypes.SystemStatusCallback:
                    systemStatusCallback?.Invoke(default(SystemStatus));
                    break;
                case BradanexCallbackTypes.RGBDImageCallback:
                case BradanexCallbackTypes.StereoImageCallback:
                case BradanexCallbackTypes.StereoImageStillsCallback:
                case BradanexCallbackTypes.ImageDataCallback:
                case BradanexCallbackTypes.ImuDataCallback:
                case BradanexCallbackTypes.VideoPacketCallback:
                case BradanexCallbackTypes.MCUStatusCallback:
                case BradanexCallbackTypes.NavDataCallback:
                default:
                    break;
            }
        }

        /// <summary>
        /// Sends an empty request with a 2 second timeout. The wrapper's ReturnCode is not
        /// inspected, so a started instance always reports Success.
        /// </summary>
        public ReturnCode RequestSettings()
        {
            if (!isStarted)
            {
                return GetNotConnectedReturnCode();
            }
            //The new 'SettingsRequest' is allowed to be empty
            SettingsRequest settings = new SettingsRequest();
            bradanexApi.SendNewSettingsRequest(serialNumber, settings, 2f);
            return GetSuccessReturnCode();
        }


        private bool InitializeBradanexApi()
        {
            // Registers onNewConnectionCallback as the connection callback; that handler sets
            // bradanexHack when the matching serial connects.
            bradanexApi.Initialize(onNewConnectionCallback, null, 42, BradanexConstHelper.BradanexQosFilePath);
            // Blocks the caller for up to 2000 ms. The event is manual-reset and is never reset,
            // so once it has been signalled, later waits return true immediately.
            return bradanexHack.WaitOne(2000);
        }

        private ReturnCode GetNotConnectedReturnCode()
        {
            return new ReturnCode() { code = RETURN_CODE.NotInitialized, message = "BradanexApiInstance not started" };
        }

        private ReturnCode GetSuccessReturnCode()
        {
            return new ReturnCode() { code = RETURN_CODE.Success, message = "Success"};
        }

        /// <summary>
        /// Reports for any other serial number are ignored, so the wait in Start ends only for this
        /// instance's own device.
        /// </summary>
        private void onNewConnectionCallback(Device device)
        {
            if (device.serialId == serialNumber)
            {
                bradanexHack.Set();
            }
        }

        /// <summary>
        /// The wrapper calls this forwarder. Settings that fail ValidateSettings are dropped
        /// silently, so subscribers never see an exposure outside 0.2 to 30 ms.
        /// </summary>
        private void onNewCurrentSettings(SettingsRequest settings)
        {
            if (ValidateSettings(settings))
            {
                currentSettingsCallback?.Invoke(settings);
            }
        }

        /// <summary>
        /// Forwarders like this are what gets registered with the wrapper. The ?. guard makes a
        /// delivery after the last handler is removed do nothing instead of throwing.
        /// </summary>
        private void onNewVideoPacket(VideoPacket videoPacket)
        {
            videoPacketCallback?.Invoke(videoPacket);
        }

        private void onNewStereoImageStream(EncodedStereoImage stereoImage)
        {
            stereoImageCallback?.Invoke(stereoImage);
        }
        private void onNewStereoImageStillsStream(EncodedStereoImage stereoImage)
        {
            stereoImageStillsCallback?.Invoke(stereoImage);
        }

        private void onNewNavData(NavData navData)
        {
            navDataCallback?.Invoke(navData);
        }

        private void onNewRGBDImage(RGBD_Image image)
        {
            rGBDImageCallback?.Invoke(image);
        }

        private void onNewImuData(ImuData imuData)
        {
            imuDataCallback?.Invoke(imuData);
        }

        private void onNewSystemStatus(SystemStatus systemStatus)
        {
            systemStatusCallback?.Invoke(systemStatus);
        }

        private void onNewMCUStatus(MCUStatus mcuStatus)
        {
            mCUStatusCallback?.Invoke(mcuStatus);
        }

        private void onNewImageData(EncodedJpgImage image)
        {
            imageCallback?.Invoke(image);
        }

        /// <summary>
        /// Adds the handler to the event for callbackType. It registers the matching forwarder with
        /// the wrapper only when the event now holds exactly one handler. Example: the first IMU
        /// handler gives a count of 1 and registers onNewImuData; a second gives 2 and makes no
        /// wrapper call.
        /// </summary>
        private void SetCallbacks<T>(BradanexCallbackTypes callbackType, CallbackDelegate<T> callbackFunction)
        {
            switch (callbackType)
            {
                case BradanexCallbackTypes.CurrentSettingsCallback:
                    currentSettingsCallback += callbackFunction as CallbackDelegate<SettingsRequest>;
                    if (DoSubscribeToBradanex(currentSettingsCallback))
                    {
                        bradanexApi.SetCurrentSettingsCallback(serialNumber, onNewCurrentSettings);
                    }
                    break;
                case BradanexCallbackTypes.ImuDataCallback:
                    imuDataCallback += callbackFunction as CallbackDelegate<ImuData>;
                    if (DoSubscribeToBradanex(imuDataCallback))
                    {
                        bradanexApi.SetImuDataCallback(serialNumber, onNewImuData);
                    }
                    break;
                case BradanexCallbackTypes.VideoPacketCallback:
                    // Only the video case skips a handler that is already subscribed, so the same
                    // method on the same target is invoked at most once per packet. In the other
                    // cases, adding a handler twice makes it run twice. If the repeated handler is
                    // the sole subscriber, the count stays 1 and the forwarder is registered
                    // again.
                    if(!CheckIfCallbackIsSet(videoPacketCallback, callbackFunction))
                    {
                        videoPacketCallback += callbackFunction as CallbackDelegate<VideoPacket>;
                    }

                    if (DoSubscribeToBradanex(videoPacketCallback))
                    {
                        bradanexApi.SetVideoPacketCallback(serialNumber, onNewVideoPacket);
                    }
                    break;
                case BradanexCallbackTypes.SystemStatusCallback:
                    systemStatusCallback += callbackFunction as CallbackDelegate<SystemStatus>;
                    if (DoSubscribeToBradanex(systemStatusCallback))
                    {
                        bradanexApi.SetSystemStatusCallback(serialNumber, onNewSystemStatus);
                    }
                    break;
                case BradanexCallbackTypes.MCUStatusCallback:
                    mCUStatusCallback += callbackFunction as CallbackDelegate<MCUStatus>;
                    if (DoSubscribeToBradanex(mCUStatusCallback))
                    {
                        bradanexApi.SetMCUStatusCallback(serialNumber, onNewMCUStatus);
                    }
                    break;
                case BradanexCallbackTypes.ImageDataCallback:
                    imageCallback += callbackFunction as CallbackDelegate<EncodedJpgImage>;
                    if (DoSubscribeToBradanex(imageCallback))
                    {
                        bradanexApi.SetImageDataCallback(serialNumber, onNewImageData);
                    }
                    break;
                case BradanexCallbackTypes.StereoImageCallback:
                    stereoImageCallback += callbackFunction as CallbackDelegate<EncodedStereoImage>;
                    if (DoSubscribeToBradanex(stereoImageCallback))
                    {
                        bradanexApi.SetStereoImageStreamCallback(serialNumber, onNewStereoImageStream);
                    }
                    break;
                case BradanexCallbackTypes.StereoImageStillsCallback:
                    stereoImageStillsCallback += callbackFunction as CallbackDelegate<EncodedStereoImage>;
                    if (DoSubscribeToBradanex(stereoImageStillsCallback))
                    {
                        bradanexApi.SetStereoStillsPreviewCallback(serialNumber, onNewStereoImageStillsStream);
                    }
                    break;
                case BradanexCallbackTypes.NavDataCallback:
                    navDataCallback += callbackFunction as CallbackDelegate<NavData>;
                    if (DoSubscribeToBradanex(navDataCallback))
                    {
                        bradanexApi.SetNavDataCallback(serialNumber, onNewNavData);
                    }
                    break;
                case BradanexCallbackTypes.RGBDImageCallback:
                    rGBDImageCallback += callbackFunction as CallbackDelegate<RGBD_Image>;
                    if (DoSubscribeToBradanex(rGBDImageCallback))
                    {
                        bradanexApi.SetRGBDImageCallback(serialNumber, onNewRGBDImage);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Walks the invocation list and compares each entry with Delegate equality, which matches
        /// on the same method and target. A null event means nothing is subscribed and yields
        /// false.
        /// </summary>
        private bool CheckIfCallbackIsSet<T>(CallbackDelegate<T> callbackDelegate, Delegate newCallbackDelegate)
        {
            if(callbackDelegate == null)
            {
                return false;
            }
            var list = callbackDelegate.GetInvocationList();

            foreach (var subscribedCallback in list)
            {
                if(subscribedCallback == newCallbackDelegate)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same search as the Delegate overload, taking a handler already typed to the event's data
        /// type.
        /// </summary>
        private bool CheckIfCallbackIsSet<T>(CallbackDelegate<T> callbackDelegate, CallbackDelegate<T> newCallbackDelegate)
        {
            if (callbackDelegate == null)
            {
                return false;
            }
            var list = callbackDelegate.GetInvocationList();

            foreach (var subscribedCallback in list)
            {
                if (subscribedCallback == newCallbackDelegate)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only when the event holds exactly one handler, meaning a handler was just added to
        /// an empty event. This is the moment the wrapper needs the forwarder. A null event, for
        /// example after a type-mismatched add to an empty event, yields false.
        /// </summary>
        private bool DoSubscribeToBradanex<T>(CallbackDelegate<T> callbackDelegate)
        {
            if (callbackDelegate == null)
            {
                return false;
            }

            if (callbackDelegate.GetInvocationList().Length == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when no handlers remain, which tells RemoveCallback to clear the wrapper's
        /// callback for this device.
        /// </summary>
        private bool DoUnsubscribeFromBradanex(Delegate callbackDelegate)
        {
            if (callbackDelegate == null)
            {
                return true;
            }

            if (callbackDelegate.GetInvocationList().Length == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing unless Start succeeded, so disposing an unstarted instance makes no wrapper
        /// calls. For each type below, the event is nulled before its wrapper registration is
        /// cleared.
        /// </summary>
        private void CleanUpCallbacks()
        {
            if (!isStarted)
            {
                    return;
            }
            currentSettingsCallback = null;
            bradanexApi.SetCurrentSettingsCallback(serialNumber, null);

            imuDataCallback = null;
            bradanexApi.SetImuDataCallback(serialNumber, null);

            videoPacketCallback = null;
            bradanexApi.SetVideoPacketCallback(serialNumber, null);

            imageCallback = null;
            bradanexApi.SetImageDataCallback(serialNumber, null);

            stereoImageCallback = null;
            bradanexApi.SetStereoImageStreamCallback(serialNumber, null);

            rGBDImageCallback = null;
            bradanexApi.SetRGBDImageCallback(serialNumber, null);
        }

        /// <summary>
        /// Only exposure is checked. Example: 0.1 ms and 31 ms are rejected, while 2 ms passes.
        /// Settings with no camera_settings, or with no exposure value, always pass.
        /// </summary>
        private bool ValidateSettings(SettingsRequest settings)
        {
            //Values are expected to be within camera hardware ranges.
            if (settings.camera_settings.HasValue)
            {
                if (settings.camera_settings.Value.exposure_time_ms.HasValue)
                {
                    if (settings.camera_settings.Value.exposure_time_ms.Value < 0.2f ||
                        settings.camera_settings.Value.exposure_time_ms.Value > 30f)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        //The BradanexApiInstance will return the default settings when SettingsRequest is called,
        //as we don't have a function in the API to request current settings
        private SettingsRequest CreateDefaultSettings()
        {
            // The 2 ms exposure lies inside the 0.2 to 30 ms window enforced by ValidateSettings,
            // and matches the auto-exposure limits given here.
            return new SettingsRequest()
            {
                led_settings = new LedSettings
                {
                    mode = StrobeOutput.GPIO,
                },
                camera_settings = new CameraSettings
                {
                    frame_rate_hz = 20,
                    exposure_time_ms = 2f,
                    gain_db = 1,
                    undistort = true,
                    auto_gain = new AutoGainSettings()
                    {
                        on = true,
                        max_gain_db = 10,
                        min_gain_db = 1,
                    },
                    auto_exposure = new AutoExposureSettings()
                    {
                        on = true,
                        max_exposure_ms = 30f,
                        min_exposure_ms = 0.2f,
                    }
                },
                streaming_settings = new StreamingSettings
                {
                    data_publishing_rate_hz = 4
                },
                device_logging_settings = new DeviceLoggingSettings
                {
                    data_saving_rate_hz = 0,
                    save_raw_img = false,
                    save_processed_img = false,
                    project_directory = ""
                }
            };
        }
    } // class BradanexApiInstance
} //namespace

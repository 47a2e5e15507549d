/*
 * Wraps one Bradanex camera API instance as a photogrammetry instrument. InitializeApi starts the
 * API and builds the helpers around it: the status monitor, video streamer, settings manager, nav
 * data provider and publisher, INS offset handler, left/right still pipeline and display pipeline
 * string. It runs from the main constructor and again after loading. Each status update records
 * the product type, which decides stereo behaviour and the uplink test, and signals the shared
 * heartbeat event. Activate and Deactivate start and stop the video, and stereo stills pass
 * through a callback into LeftRightPipeline.
 */
using System;
using System.Threading;
using static SelroNor.AutoForm;
using Alvetro.Common.ESerializer;
using NaviModel.Photogrammetry.GstreamerPipelines;
using NaviModel.Photogrammetry.Data_Handling;
using NaviModel.Photogrammetry.UI_Components;
using LanroTor;
using NaviModel.Photogrammetry.VideoStreamer;
using JalriNor.Api;
using EGstreamer;
using static SelroNor.ESelectable;
using Alvetro.Utils;
using NaviModel.Photogrammetry.NavDataProvider;
using NaviModel.Photogrammetry.Interface;
using EGstreamer.Pipelines;

namespace NaviModel.Photogrammetry.Instruments
{
    /// <summary>
    /// Instrument for a Bradanex Discovery camera. It wires one API instance to status monitoring,
    /// video streaming, settings, nav data publishing and left/right stills.
    /// </summary>
    internal class BradanexPhotogrammetryCamera : BasePhotogrammetryInstrument
    {
        /// <summary>
        /// Public field holding the one API instance that every helper built in InitializeApi
        /// shares.
        /// </summary>
        public IBradanexApiInstance bradanexApiInstance;

        private BradanexSettingsManager bradanexSettingsManager;
        private LeftRightPipeline leftRightPipeline;
        private NavDataPublisher navDataPublisher;
        private StereoSLAM stereoSLAM;
        private INavDataProvider navDataProvider;
        private IINSDataHandler insDataHandler;
        private IVideoStreamer videoStreamer;
        /// <summary>
        /// Keeps its default value until the first status update sets it from the monitor.
        /// </summary>
        private ProductType productType;
        /// <summary>
        /// Held as a reference wrapper so that Serialize can save and restore the feed view node.
        /// </summary>
        private readonly NMReference<Interface.CameraFeedViewNode> cameraFeedViewNode = new NMReference<Interface.CameraFeedViewNode>();

        public BradanexPhotogrammetryCamera(VSLAMParams parameters) : base(parameters.SerialNumber)
        {
            EModel.Name = "Bradanex Discovery Camera - " + parameters.SerialNumber;
            cameraFeedViewNode.Target = parameters.CameraFeedViewNode;

            // InitializeApi must run before SetAspectRatio169, which enqueues onto the settings
            // manager that InitializeApi creates.
            InitializeApi();
            SetName();

            // This lookup may come back null; Notify tries again on project load, and GetSettings
            // checks for null.
            stereoSLAM = GlobalSingleton.DataModel.getSelectable<StereoSLAM>();
            // Without a VSLAM license, the camera is asked for 16:9 output.
            if (!VSLAMManager.HasVSLAMLicense())
            {
                SetAspectRatio169();
            }
        }

        /// <summary>
        /// Leaves everything unset; when the object is loaded, Serialize runs InitializeApi.
        /// </summary>
        public BradanexPhotogrammetryCamera() { }

        public bool IsStereoCamera()
        {
            return productType == ProductType.DISCOVERY_STEREO;
        }

        private void InitializeApi()
        {
            // The machine name goes in front of the nav data topic, so host PC1 gives
            // "PC1/NavData".
            string machineName = Environment.MachineName;

            leftRightPipeline = new LeftRightPipeline();

            bradanexApiInstance = BradanexApiInstanceFactory.CreateBradanexApiInstance(SerialNumber);
            bradanexApiInstance.Start();

            SystemStatusMonitor = new BradanexSystemStatusMonitor(bradanexApiInstance);
            SystemStatusMonitor.SystemStatusUpdated += SystemStatusUpdated;

            videoStreamer = new BradanexApiVideoStreamer(bradanexApiInstance);
            // The display pipeline reads the intervideosrc channel named by the serial number, the
            // same channel BradanexApiVideoPipeline writes decoded video to.
            pipeline = GetImageReadPipeline();

            // SetCurrentSettings is passed in as the manager's callback.
            bradanexSettingsManager = new BradanexSettingsManager(bradanexApiInstance, SetCurrentSettings);

            navDataProvider = new BradanexNavDataProvider(bradanexApiInstance);

            navDataPublisher = new NavDataPublisher(navDataProvider, machineName + "/" + DDS_Utility.DDSUtility.NavDataTopicPrefix);

            insDataHandler = new INSOffsetGlobalDataHandler(SerialNumber, EUtil.GetProgramDataFolder(), VSLAMManager.GetLogger());
        }

        /// <summary>
        /// Runs on each status update: it takes the product type from the monitor and sets the
        /// heartbeat event held by the base class.
        /// </summary>
        private void SystemStatusUpdated(object sender, EventArgs e)
        {
            productType = SystemStatusMonitor.ProductType;
            heartbeatAutoResetEvent.Set();
        }

        private string GetImageReadPipeline()
        {
            string cameraName = SerialNumber;
            // For serial ABC this gives "intervideosrc channel=ABC ! autovideosink sync=false".
            string pipe = "intervideosrc channel=" + cameraName + " ! autovideosink sync=false";
            return pipe;
        }

        private void SetAspectRatio169()
        {
            // Only the 16:9 flag is set; the request leaves every other settings field unset.
            SettingsRequest settingsRequest = new SettingsRequest
            {
                camera_settings = new CameraSettings
                {
                    enable_169_aspect_ratio = true
                }
            };

            bradanexSettingsManager.EnqueueSettingsRequest(settingsRequest);
        }

        public override void Notify(NotificationType nEvent, object o)
        {
            base.Notify(nEvent, o);

            if (nEvent == NotificationType.OnNewProjectLoaded)
            {
                // Tries again the lookup that may have failed in the constructor, and keeps any
                // reference already found.
                if (stereoSLAM == null)
                {
                    stereoSLAM = GlobalSingleton.DataModel.getSelectable<StereoSLAM>();
                }
            }
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
        }

        public override Host GetSettings(int settings)
        {
            switch (settings)
            {
                case (int)VSLAMSetting.CameraControl:
                    return new BradanexDiscoveryCameraControlWindow(bradanexSettingsManager, videoStreamer, keyframeCopyHandler, cameraFeedViewNode.Target);
                case (int)VSLAMSetting.SensorSettings:
                    // Without a StereoSLAM there are no parameters for the sensor window, so no
                    // window is returned.
                    if (stereoSLAM == null)
                        return null;

                    return new BradanexDiscoveryCameraSettingsWindow(bradanexSettingsManager, navDataProvider, stereoSLAM.GetParameters(), insDataHandler);
                default:
                    return null;
            }
        }

        public override string Start()
        {
            // Returns a fixed string and starts nothing; the video starts in Activate.
            return "Bradanex¤";
        }

        public override void Stop()
        {
            bradanexApiInstance.StopStreaming(4f);
        }

        public override void Pause()
        {
            // Not implemented
        }

        public override void Resume()
        {
            // Not implemented
        }

        protected override void Connect()
        {
            // Connect only starts the settings request loop, and Deactivate stops it.
            bradanexSettingsManager.StartRequestLoop();
        }

        protected override void Disconnect()
        {
            //Don't need to do anything
        }

        protected override RecordPipeline CreateNewVideoRecorder()
        {
            // Records the RTP/H264 stream that BradanexApiVideoPipeline sends to local UDP port 5009.
            return VSLAMRecordPipeline.GetUDPH264RecordPipeline();
        }

        protected override bool UplinkTest(CancellationToken cancelToken)
        {
            // Only stereo units are tested, and every other product type passes at once.
            if (productType != ProductType.DISCOVERY_STEREO)
            {
                return true;
            }

            bool uplinkSuccess = false;
            // Polls every 50 ms for up to two seconds from this point, or until cancelled.
            DateTime stopTime = DateTime.Now;

            while (!cancelToken.IsCancellationRequested && (DateTime.Now - stopTime).TotalSeconds < 2)
            {
                // A publishing rate above 1 Hz counts as a live uplink; when the streaming
                // settings are null the lifted comparison is false, so polling goes on.
                if (bradanexSettingsManager.CurrentSettings.streaming_settings?.data_publishing_rate_hz > 1)
                {
                    uplinkSuccess = true;
                    break;
                }

                Thread.Sleep(50);
            }

            // False means the wait timed out or was cancelled.
            return uplinkSuccess;
        }

        public override void ToggleLeftRightImages(bool on)
        {
            if (on)
            {
                // Removing the callback first stops a repeated "on" from registering the same
                // callback twice.
                bradanexApiInstance.RemoveCallback<EncodedStereoImage>(BradanexCallbackTypes.StereoImageStillsCallback, EncodedStereoImageStillsCallback);

                bradanexApiInstance.SetCallback<EncodedStereoImage>(BradanexCallbackTypes.StereoImageStillsCallback, EncodedStereoImageStillsCallback);
            }
            else
            {
                bradanexApiInstance.RemoveCallback<EncodedStereoImage>(BradanexCallbackTypes.StereoImageStillsCallback, EncodedStereoImageStillsCallback);
            }
        }        

        private void EncodedStereoImageStillsCallback(EncodedStereoImage encodedStereoImage)
        {
            // The pipelines are built from the first still's intrinsic width and height, and later
            // stills are pushed with those same caps.
            if (!leftRightPipeline.IsInitialized)
            {
                leftRightPipeline.Initialize(SerialNumber, encodedStereoImage.meta_data.intrinsics.width, encodedStereoImage.meta_data.intrinsics.height);
            }
            leftRightPipeline.PushLeftByteArray(encodedStereoImage.left_img_data);
            leftRightPipeline.PushRightByteArray(encodedStereoImage.right_img_data);
        }

        public override void Activate()
        {
            base.Activate();
            videoStreamer.StartVideoStream();
        }

 

        public override void Deactivate()
        {
            base.Deactivate();
            videoStreamer.StopVideoStream();
            bradanexSettingsManager?.StopRequestLoop();
            // Disposes the left and right still pipelines.
            leftRightPipeline?.Dispose();
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // When loading, this reads the serial number before InitializeApi uses it below.
            ser.SerializeString(ref SerialNumber, "Serial_Number", string.Empty);
            ser.SerializeReference(cameraFeedViewNode, "CameraFeedViewNode");

            if (ser.IsLoading())
            {
                // Loading rebuilds the API and its helpers from the restored serial, then
                // activates again if the saved state was active.
                InitializeApi();
                if (isActive)
                {
                    Activate();
                }
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            bradanexApiInstance?.Dispose();
            // Unsubscribes from status updates so that the monitor no longer calls back into this
            // disposed object.
            if (SystemStatusMonitor != null) SystemStatusMonitor.SystemStatusUpdated -= SystemStatusUpdated;
            navDataProvider?.Dispose();
            navDataPublisher?.Dispose();
        }
    }
}

/*
 * Replay camera that feeds stored stereo image pairs into a LeftRightPipeline instead of reading a
 * device. Start asks the user for a folder and stores it. ToggleLeftRightImages then runs
 * ReadImages on a background task, which waits for that folder, lists the files in processed\left
 * and processed\right and pushes one left and right pair every 500 ms, looping over the set until
 * stopped. As with the simulated cameras, a fake heartbeat and default settings bring the base
 * loops to Connected, recording is disabled, and the settings windows are backed by replay
 * handlers.
 */
using System;
using System.Linq;
using static SelroNor.AutoForm;
using Alvetro.Utils;
using EGstreamer.Pipelines;
using Alvetro.Common.ESerializer;
using NaviModel.Photogrammetry.Interface;
using NaviModel.Photogrammetry.GstreamerPipelines;
using NaviModel.Photogrammetry.NavDataProvider;
using NaviModel.Photogrammetry.Replay_Flow;
using NaviModel.Photogrammetry.UI_Components;
using NaviModel.Photogrammetry.VideoStreamer;
using NaviModel.Photogrammetry.Data_Handling;
using System.Threading.Tasks;
using System.Threading;
using LanroTor;
using Alvetro.Common.Model;
using System.Drawing;
using System.IO;
using JalriNor.Api;

namespace NaviModel.Photogrammetry.Instruments
{
    class ReplayPhotogrammetryCamera : BasePhotogrammetryInstrument
    {
        private readonly LeftRightPipeline leftRightPipeline;
        private readonly ISettingsRequestHandler settingsRequestHandler;
        private readonly INavDataProvider navDataProvider;
        private readonly IVideoStreamer videoStreamer;
        private StereoSLAM stereoSLAM;
        /// <summary>
        /// A model reference, so Serialize can save and restore which feed view it points at.
        /// </summary>
        private readonly NMReference<CameraFeedViewNode> cameraFeedViewNode = new NMReference<CameraFeedViewNode>();

        private IINSDataHandler insDataHandler;
        private string pathToInputYML = null;
        private bool shouldReadingImages;
        private Task imageReaderTask;

        public ReplayPhotogrammetryCamera(VSLAMParams parameters) : base (parameters.SerialNumber)
        {
            // SetName below overwrites this with the base default name plus the serial.
            EModel.Name = "Replay Camera";
            StartFakeHeartBeat();
            CreateAndSetDefaultSettingsRequest();
            SetName();
            SystemStatusMonitor = new FakeSystemStatusMonitor();
            leftRightPipeline = new LeftRightPipeline();
            navDataProvider = new ReplayNavDataProvider();
            settingsRequestHandler = new ReplaySettingsRequestHandler();
            videoStreamer = new ReplayVideoStreamer();

            cameraFeedViewNode.Target = parameters.CameraFeedViewNode;

            // Notify builds this too when a project loads, for instances made by the parameterless
            // constructor.
            insDataHandler = new INSOffsetGlobalDataHandler(parameters.SerialNumber, EUtil.GetProgramDataFolder(), VSLAMManager.GetLogger());
            stereoSLAM = GlobalSingleton.DataModel.getSelectable<StereoSLAM>();
        }

        public ReplayPhotogrammetryCamera()
        {
            // Leaves insDataHandler, stereoSLAM and the feed view node unset; Notify fills in the
            // first two and Serialize restores the node.
            EModel.Name = "Replay Camera";
            StartFakeHeartBeat();
            CreateAndSetDefaultSettingsRequest();
            navDataProvider = new ReplayNavDataProvider();
            settingsRequestHandler = new ReplaySettingsRequestHandler();
            videoStreamer = new ReplayVideoStreamer();
            leftRightPipeline = new LeftRightPipeline();
        }

        public override void ToggleLeftRightImages(bool on)
        {
            base.ToggleLeftRightImages(on);

            if (on)
            {
                // Stop then start restarts reading from the first image pair. The old loop is
                // waited for before the new one starts.
                StopImageReaderTask();
                // Runs only after StopImageReaderTask has returned.
                StartImageReaderTask();
            }
            else
            {
                StopImageReaderTask();
            }
        }

        private void StartImageReaderTask()
        {
            // The flag is set before the task starts so the loop doesn't exit on its first check.
            shouldReadingImages = true;
            imageReaderTask = Task.Run(ReadImages);
        }

        private void StopImageReaderTask()
        {
            // Clearing the flag makes ReadImages leave after the current pair; WaitAny on the
            // single task blocks until it returns, which can include the rest of a 500 ms sleep.
            shouldReadingImages = false;
            if (imageReaderTask != null)
            {
                Task.WaitAny(imageReaderTask);
            }
        }

        void ReadImages()
        {
            String leftFolderPath = null;
            String rightFolderPath = null;

            String[] leftFileArray = null;
            String[] rightFileArray = null;

            // Initialize runs on every start of the loop, so each toggle on sets up the pipeline
            // again.
            leftRightPipeline.Initialize(SerialNumber, 2816, 2816);

            while (shouldReadingImages)
            {
                // Waits in 50 ms steps until Start has stored a folder.
                if (String.IsNullOrEmpty(pathToInputYML))
                {
                    Thread.Sleep(50);
                    continue;
                }

                // Folders are listed once per run; later passes of the outer loop replay the same
                // arrays from the first pair.
                if (leftFolderPath == null && rightFolderPath == null)
                {
                    leftFolderPath = pathToInputYML + "\\processed\\left";
                    if (!System.IO.Directory.Exists(leftFolderPath))
                    {
                        // A missing left or right folder ends the task without pushing anything.
                        return;
                    }
                    leftFileArray = System.IO.Directory.GetFiles(leftFolderPath);

                    rightFolderPath = pathToInputYML + "\\processed\\right";
                    if (!System.IO.Directory.Exists(rightFolderPath))
                    {
                        return;
                    }
                    rightFileArray = System.IO.Directory.GetFiles(rightFolderPath);
                }

                // Pairs match by index: left file i goes with right file i in the order GetFiles
                // returned them.
                for (int i = 0; i < leftFileArray.Length; i++)
                {
                    if (!shouldReadingImages)
                    {
                        break;
                    }

                    // The Image objects are disposed once both have been pushed.
                    Image leftImage = Image.FromFile(leftFileArray[i]);
                    Image rightImage = Image.FromFile(rightFileArray[i]);

                    using (MemoryStream ms = new MemoryStream())
                    {
                        // Saving in the image's RawFormat re-encodes it in its source format to
                        // get the bytes pushed into the pipeline.
                        leftImage.Save(ms, leftImage.RawFormat);
                        leftRightPipeline.PushLeftByteArray(ms.ToArray());
                    }

                    using (MemoryStream ms = new MemoryStream())
                    {
                        rightImage.Save(ms, rightImage.RawFormat);
                        leftRightPipeline.PushRightByteArray(ms.ToArray());
                    }

                    leftImage.Dispose();
                    rightImage.Dispose();

                    // One pair every 500 ms, about two pairs per second.
                    Thread.Sleep(500);
                }
            }
        }

        public override void Notify(NotificationType nEvent, object o)
        {
            base.Notify(nEvent, o);

            if (nEvent == NotificationType.OnNewProjectLoaded)
            {
                // Only built here if the constructor that takes parameters didn't build it.
                if (insDataHandler == null)
                {
                    insDataHandler = new INSOffsetGlobalDataHandler(SerialNumber, EUtil.GetProgramDataFolder(), VSLAMManager.GetLogger());
                }

                if (stereoSLAM == null)
                {
                    stereoSLAM = GlobalSingleton.DataModel.getSelectable<StereoSLAM>();
                }
            }
        }

        public override Host GetSettings(int settings)
        {
            switch ((VSLAMSetting)settings)
            {
                case VSLAMSetting.CameraControl:
                    return new BradanexDiscoveryCameraControlWindow(settingsRequestHandler, videoStreamer, keyframeCopyHandler, cameraFeedViewNode.Target);
                case VSLAMSetting.SensorSettings:
                    // No sensor window until a StereoSLAM exists to supply parameters.
                    if (stereoSLAM == null)
                    {
                        return null;
                    }
                    return new BradanexDiscoveryCameraSettingsWindow(settingsRequestHandler, navDataProvider, stereoSLAM.GetParameters(), insDataHandler);
                default:
                    return null;
            }
        }

        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
        }

        private bool ChangePassUplink(object oldVal, object newVal)
        {
            // Change callback: newVal must be a bool, and returning true accepts it. Turning it
            // off makes every later uplink test fail, leaving the state at BandwidthLimitations.
            fakePassUplink = (bool)newVal;
            return true;
        }

        private bool ChangeFakeHeartbeat(object oldVal, object newVal)
        {
            // Turning it off lets the base heartbeat wait time out after 5 s and disconnect.
            fakeHeartBeatOn = (bool)newVal;
            return true;
        }

        /// <summary>
        /// Because this does nothing, the Record(false) call in Deactivate also does nothing here.
        /// </summary>
        public override void Record(bool record)
        {
            //Do not record on this camera
        }

        public override string Start()
        {
            // Returns null when no folder comes back, leaving pathToInputYML null so ReadImages
            // keeps waiting.
            pathToInputYML = EUtil.GetUserFolder("Select folder with bradanex cache", "VSLAM", "recentvoyis", "");
            if (pathToInputYML == null)
            {
                return null;
            }
            // Example: folder F gives "Replay¤F".
            return "Replay¤" + pathToInputYML;
        }

        public override void Stop()
        {
        }

        public override void Pause()
        {
        }

        public override void Resume()
        {
        }

        protected override void Connect()
        {
        }

        protected override void Disconnect()
        {
        }

        protected override RecordPipeline CreateNewVideoRecorder()
        {
            return VSLAMRecordPipeline.GetRecordPipeline(SerialNumber + "Keyframe", "");
        }

        protected override bool UplinkTest(CancellationToken cancelToken)
        {
            if (!fakePassUplink)
            {
                return false;
            }

            SettingsRequest settingsRequest = (SettingsRequest)CurrentSettings;
            StreamingSettings streamingSettings = (StreamingSettings)settingsRequest.streaming_settings;
            // Passes at the default 4 Hz publishing rate.
            return streamingSettings.data_publishing_rate_hz > 0;
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // An absent serial number loads as an empty string.
            ser.SerializeString(ref SerialNumber, "Serial_Number", String.Empty);
            ser.SerializeReference(cameraFeedViewNode, "CameraFeedViewNode");

            if (ser.IsLoading())
            {
                // Settings are not saved, so loading resets them to defaults.
                CreateAndSetDefaultSettingsRequest();
            }
        }
    }
}

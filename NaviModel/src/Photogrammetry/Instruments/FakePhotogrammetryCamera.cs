/*
 * Simulated camera with no device: it starts the fake heartbeat and default settings, so the base
 * loops move from Disconnected through TestingConnection to Connected on their own, while Connect,
 * Disconnect and the run controls do nothing. Its uplink test passes while fakePassUplink is on
 * and the publishing rate in CurrentSettings is above zero, and its control window edits
 * CurrentSettings through SetCurrentSettings.
 */
using static SelroNor.AutoForm;
using EGstreamer.Pipelines;
using Alvetro.Common.ESerializer;
using NaviModel.Photogrammetry.Interface;
using NaviModel.Photogrammetry.GstreamerPipelines;
using NaviModel.Photogrammetry.NavDataProvider;
using NaviModel.Photogrammetry.UI_Components;
using System.Threading;
using LanroTor;
using JalriNor.Api;

namespace NaviModel.Photogrammetry.Instruments
{
    class FakePhotogrammetryCamera : BasePhotogrammetryInstrument
    {
        public FakePhotogrammetryCamera(VSLAMParams parameters) : base (parameters.SerialNumber)
        {
            InitializeApi();
            StartFakeHeartBeat();
            // Setting defaults here releases the base connection loop's first wait.
            CreateAndSetDefaultSettingsRequest();
            SetName();
        }

        public FakePhotogrammetryCamera()
        {
            // This constructor skips InitializeApi; Serialize calls it when loading.
            StartFakeHeartBeat();
            CreateAndSetDefaultSettingsRequest();
        }

        private void InitializeApi()
        {
            pipeline = GetKeyFramePipeline();
            SystemStatusMonitor = new FakeSystemStatusMonitor();
        }

        string GetKeyFramePipeline()
        {
            // Example: serial A1 gives "intervideosrc channel=A1 timeout=-1 ! autovideosink
            // sync=false", a GStreamer description that reads the inter-video channel named after
            // the serial and shows it.
            return "intervideosrc" + " " + "channel=" + SerialNumber + " " + "timeout=-1" + " " +
                "!" + " " + "autovideosink" + " " + "sync=false";
        }

        public override Host GetSettings(int settings)
        {
            switch ((VSLAMSetting)settings)
            {
                case VSLAMSetting.CameraControl:
                    return new FakeBradanexDiscoveryCameraControlWindow(CurrentSettings.Value, SetCurrentSettings);
                case VSLAMSetting.SensorSettings:
                    return new FakeBradanexDiscoverySensorSettingsWindow();
                default:
                    return null;
            }
        }

        public override string Start()
        {
            // A fixed string; nothing follows the ¤ separator.
            return "Fake¤";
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
            // The default 4 Hz passes; a rate of 0 set in the control window fails the test, and
            // the base moves to BandwidthLimitations.
            return streamingSettings.data_publishing_rate_hz > 0;
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            if (ser.IsLoading())
            {
                CreateAndSetDefaultSettingsRequest();
                // Restores the pipeline string and status monitor that the parameterless
                // constructor left unset.
                InitializeApi();
            }
        }
    }
}

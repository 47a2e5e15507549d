/*
 * Placeholder camera that does not stream: Start only returns "skip¤" followed by the YAML path
 * taken from the parameters or the saved project. A fake heartbeat and default settings bring the
 * base loops to Connected. Its uplink test behaves like the simulated camera's, and Connect,
 * Disconnect and the run controls do nothing.
 */
using System;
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
    class SkipPhotogrammetryCamera : BasePhotogrammetryInstrument
    {
        private string pathToYAML;

        public SkipPhotogrammetryCamera(VSLAMParams parameters) : base (parameters.SerialNumber)
        {
            // The other source of this path is Serialize; the parameterless constructor leaves it
            // null until a load.
            pathToYAML = parameters.PathToYAML;
            StartFakeHeartBeat();
            CreateAndSetDefaultSettingsRequest();
            SetName();
        }

        public SkipPhotogrammetryCamera()
        {
            StartFakeHeartBeat();
            // Default settings release the base connection loop's first wait.
            CreateAndSetDefaultSettingsRequest();
        }

        private void InitializeApi()
        {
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
            // A null path concatenates as empty, giving just "skip¤".
            return "skip¤" + pathToYAML;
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
            ser.SerializeString(ref SerialNumber, "Serial_Number", String.Empty);
            // Stored as Path_To_YAML and loads as an empty string when absent.
            ser.SerializeString(ref pathToYAML, "Path_To_YAML", String.Empty);

           if (ser.IsLoading())
            {
                // Settings are not saved, so loading resets them to defaults.
                CreateAndSetDefaultSettingsRequest();
            }
        }
    }
}

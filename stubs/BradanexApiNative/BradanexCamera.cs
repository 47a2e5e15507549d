// Stands for one stereo camera on the network of a DDS domain: once connected, every controller of
// its domain learns of it. It applies the settings requests it gets field by field and answers with
// the settings it now runs with, keeps its streaming mode and storage, and sends the images, IMU
// samples, status heartbeats and housing readings it is given to the callbacks set for it.
using System.Collections.Generic;
using bradanex.api.standalone;

namespace bradanex.api
{
    public unsafe class BradanexCamera
    {
        private static readonly List<BradanexCamera> network = new List<BradanexCamera>();

        public string SerialNumber { get; }
        public int DdsDomain { get; }
        public SettingsRequest_t Settings;
        public string Version = "";
        public int ProductType;
        public string[] IpAddresses = new string[0];
        public int DiskUsagePercent;
        public DataStreamingMode_e StreamingMode = DataStreamingMode_e.DATA_STREAMING_DISABLED;
        public float HousingTemperature;
        public float HousingPressurePsi;

        public BradanexCamera(string serialNumber, int ddsDomain)
        {
            SerialNumber = serialNumber;
            DdsDomain = ddsDomain;
        }

        public void Connect()
        {
            lock (network) network.Add(this);
            ControllerState.AnnounceToDomain(this);
        }

        public void Disconnect()
        {
            lock (network) network.Remove(this);
        }

        internal static List<BradanexCamera> OnNetwork(int ddsDomain)
        {
            lock (network) return network.FindAll(c => c.DdsDomain == ddsDomain);
        }

        public void SendStereoImage(byte[] left, byte[] right)
        {
            fixed (byte* l = left, r = right)
            {
                var image = new EncodedStereoImage_t
                {
                    left_img_data = l, left_img_size = (ulong)left.Length,
                    right_img_data = r, right_img_size = (ulong)right.Length
                };
                ControllerState.Deliver(this, CallbackType_e.STEREO_IMAGE, &image);
            }
        }

        public void SendImuData(ushort packetCount, float[] rotationalVelocity, float[] linearAcceleration)
        {
            var sample = new ImuData_t { packet_count = packetCount };
            for (int i = 0; i < 3; i++)
            {
                sample.rotational_velocity[i] = rotationalVelocity[i];
                sample.linear_acceleration[i] = linearAcceleration[i];
            }
            ControllerState.Deliver(this, CallbackType_e.IMU_DATA, &sample);
        }

        public void SendSystemStatus()
        {
            FixedString_t* addresses = stackalloc FixedString_t[IpAddresses.Length];
            for (int i = 0; i < IpAddresses.Length; i++) addresses[i] = FixedString_t.From(IpAddresses[i]);
            var status = new SystemStatus_t
            {
                serial_id = FixedString_t.From(SerialNumber),
                version = FixedString_t.From(Version),
                ip_addresses = addresses,
                ip_address_count = IpAddresses.Length,
                disk_usage_percent = (sbyte)DiskUsagePercent,
                product_type = ProductType,
                data_streaming_mode = (int)StreamingMode
            };
            ControllerState.Deliver(this, CallbackType_e.SYSTEM_STATUS, &status);
        }

        public void SendMcuStatus()
        {
            var status = new MCUStatus_t { housing_temperature = HousingTemperature, housing_pressure_psi = HousingPressurePsi };
            ControllerState.Deliver(this, CallbackType_e.MCU_STATUS, &status);
        }

        internal ReturnCode_t ApplySettings(SettingsRequest_t* request)
        {
            Apply(ref Settings.led_settings, request->led_settings);
            if (request->camera_settings.has_value)
            {
                Settings.camera_settings.has_value = true;
                ref CameraSettings_t current = ref Settings.camera_settings.value;
                CameraSettings_t requested = request->camera_settings.value;
                Apply(ref current.frame_rate_hz, requested.frame_rate_hz);
                Apply(ref current.exposure_time_ms, requested.exposure_time_ms);
                Apply(ref current.gain_db, requested.gain_db);
                Apply(ref current.undistort, requested.undistort);
                Apply(ref current.auto_exposure, requested.auto_exposure);
                Apply(ref current.auto_gain, requested.auto_gain);
                Apply(ref current.auto_white_balance, requested.auto_white_balance);
                Apply(ref current.enable_169_aspect_ratio, requested.enable_169_aspect_ratio);
            }
            if (request->streaming_settings.has_value)
            {
                Settings.streaming_settings.has_value = true;
                ref StreamingSettings_t current = ref Settings.streaming_settings.value;
                StreamingSettings_t requested = request->streaming_settings.value;
                Apply(ref current.max_bit_rate_Mbps, requested.max_bit_rate_Mbps);
                Apply(ref current.video_scale_factor, requested.video_scale_factor);
                Apply(ref current.data_publishing_rate_hz, requested.data_publishing_rate_hz);
            }
            if (request->device_logging_settings.has_value)
            {
                Settings.device_logging_settings.has_value = true;
                ref DeviceLoggingSettings_t current = ref Settings.device_logging_settings.value;
                DeviceLoggingSettings_t requested = request->device_logging_settings.value;
                Apply(ref current.data_saving_rate_hz, requested.data_saving_rate_hz);
                Apply(ref current.save_raw_img, requested.save_raw_img);
                Apply(ref current.save_processed_img, requested.save_processed_img);
                Apply(ref current.project_directory, requested.project_directory);
                Apply(ref current.clear_local_storage, requested.clear_local_storage);
            }
            if (request->nav_parser_settings.has_value)
            {
                Settings.nav_parser_settings.has_value = true;
                ref NavParserSettings_t current = ref Settings.nav_parser_settings.value;
                NavParserSettings_t requested = request->nav_parser_settings.value;
                Apply(ref current.input_protocol, requested.input_protocol);
                Apply(ref current.parser_type, requested.parser_type);
                Apply(ref current.enable_nav_tagging, requested.enable_nav_tagging);
            }
            // The camera answers every request, an empty one too, with the settings it now runs with.
            SettingsRequest_t now = Settings;
            ControllerState.Deliver(this, CallbackType_e.CURRENT_SETTINGS, &now);
            return ReturnCode_t.Of(ReturnCode_e.SUCCESS, "");
        }

        internal ReturnCode_t ClearStorage()
        {
            DiskUsagePercent = 0;
            return ReturnCode_t.Of(ReturnCode_e.SUCCESS, "");
        }

        /// <summary>
        /// Streaming records on the camera while its logging saves at a rate above zero.
        /// </summary>
        internal ReturnCode_t SetStreaming(bool on)
        {
            bool saving = Settings.device_logging_settings.value.data_saving_rate_hz.value > 0;
            StreamingMode = !on ? DataStreamingMode_e.DATA_STREAMING_DISABLED
                : saving ? DataStreamingMode_e.STREAMING_RECORDING : DataStreamingMode_e.DATA_STREAMING_ENABLED;
            return ReturnCode_t.Of(ReturnCode_e.SUCCESS, "");
        }

        private static void Apply<T>(ref Optional_t<T> current, Optional_t<T> requested) where T : unmanaged
        {
            if (requested.has_value) current = requested;
        }
    }
}

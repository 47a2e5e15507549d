// Stands for the plain data of the camera maker's native C++ library (bradanex::api and
// bradanex::api::standalone): fixed-size strings, optional fields, the settings request, the status
// and data messages its callbacks hand over. They are unmanaged structs, so the managed wrapper reads
// them through pointers as it reads the C++ structs; enumerations travel as int.
using System;
using System.Text;

namespace bradanex.api
{
    public unsafe struct FixedString_t
    {
        public const int Capacity = 256;
        public fixed byte chars[Capacity];

        public static FixedString_t From(string text)
        {
            var result = new FixedString_t();
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? "");
            for (int i = 0; i < bytes.Length && i < Capacity - 1; i++)
            {
                result.chars[i] = bytes[i];
            }
            return result;
        }

        public override string ToString()
        {
            fixed (byte* p = chars)
            {
                int length = 0;
                while (length < Capacity && p[length] != 0) length++;
                return Encoding.UTF8.GetString(p, length);
            }
        }
    }

    public struct Optional_t<T> where T : unmanaged
    {
        public bool has_value;
        public T value;
    }

    public enum ReturnCode_e { SUCCESS, NOT_INITIALIZED, DEVICE_NOT_FOUND, FAILURE }

    public struct ReturnCode_t
    {
        public int code;
        public FixedString_t message;

        public static ReturnCode_t Of(ReturnCode_e code, string message)
        {
            return new ReturnCode_t { code = (int)code, message = FixedString_t.From(message) };
        }
    }

    public struct Device_t
    {
        public FixedString_t serial_id;
    }
}

namespace bradanex.api.standalone
{
    public enum DataStreamingMode_e { DSM_UNKNOWN, DATA_STREAMING_DISABLED, DATA_STREAMING_ENABLED, STREAMING_RECORDING }

    public struct LedSettings_t { public int mode; }

    public struct AutoExposureSettings_t { public bool on; public float max_exposure_ms; public float min_exposure_ms; }

    public struct AutoGainSettings_t { public bool on; public sbyte max_gain_db; public sbyte min_gain_db; }

    public struct CameraSettings_t
    {
        public Optional_t<int> frame_rate_hz;
        public Optional_t<float> exposure_time_ms;
        public Optional_t<sbyte> gain_db;
        public Optional_t<bool> undistort;
        public Optional_t<AutoExposureSettings_t> auto_exposure;
        public Optional_t<AutoGainSettings_t> auto_gain;
        public Optional_t<int> auto_white_balance;
        public Optional_t<bool> enable_169_aspect_ratio;
    }

    public struct StreamingSettings_t
    {
        public Optional_t<short> max_bit_rate_Mbps;
        public Optional_t<int> video_scale_factor;
        public Optional_t<float> data_publishing_rate_hz;
    }

    public struct DeviceLoggingSettings_t
    {
        public Optional_t<float> data_saving_rate_hz;
        public Optional_t<bool> save_raw_img;
        public Optional_t<bool> save_processed_img;
        public Optional_t<FixedString_t> project_directory;
        public Optional_t<bool> clear_local_storage;
    }

    public struct InputProtocol_t { public int type; public FixedString_t ip_address; public ushort port_number; }

    public struct NavParserSettings_t
    {
        public Optional_t<InputProtocol_t> input_protocol;
        public Optional_t<FixedString_t> parser_type;
        public Optional_t<bool> enable_nav_tagging;
    }

    public struct SettingsRequest_t
    {
        public Optional_t<LedSettings_t> led_settings;
        public Optional_t<CameraSettings_t> camera_settings;
        public Optional_t<StreamingSettings_t> streaming_settings;
        public Optional_t<DeviceLoggingSettings_t> device_logging_settings;
        public Optional_t<NavParserSettings_t> nav_parser_settings;
    }

    public unsafe struct EncodedStereoImage_t
    {
        public byte* left_img_data;
        public ulong left_img_size;
        public byte* right_img_data;
        public ulong right_img_size;
    }

    public unsafe struct ImuData_t
    {
        public ushort packet_count;
        public fixed float rotational_velocity[3];
        public fixed float linear_acceleration[3];
    }

    public unsafe struct SystemStatus_t
    {
        public FixedString_t serial_id;
        public FixedString_t version;
        public FixedString_t* ip_addresses;
        public int ip_address_count;
        public sbyte disk_usage_percent;
        public int product_type;
        public int data_streaming_mode;
    }

    public struct MCUStatus_t { public float housing_temperature; public float housing_pressure_psi; }

    // Messages this stand-in never produces; they carry nothing.
    public struct EncodedJpgImage_t { }
    public struct RGBD_Image_t { }
    public struct VideoPacket_t { }
    public struct NavData_t { }
    public struct LogMessage_t { }
    public struct CalibrationData_t { }
}

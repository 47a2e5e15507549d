using System.Collections.Generic;

namespace JalriNor.Api
{
    public struct Device
    {
        public string serialId;
    }

    public struct ReturnCode
    {
        public RETURN_CODE code;
        public string message;
    }

    /// <summary>
    /// The camera's heartbeat.
    /// </summary>
    public struct SystemStatus
    {
        public string serial_id;
        public string version;
        public List<string> ip_addresses;
        public int disk_usage_percent;
        public ProductType product_type;
        public DataStreamingMode data_streaming_mode;
    }

    /// <summary>
    /// Readings of the housing's microcontroller.
    /// </summary>
    public struct MCUStatus
    {
        public float housing_temperature;
        public float housing_pressure_psi;
    }

    public struct EncodedStereoImage
    {
        public byte[] left_img_data;
        public byte[] right_img_data;
    }

    public struct ImuData
    {
        public ushort packet_count;
        public float[] rotational_velocity;
        public float[] linear_acceleration;
    }

    // Messages whose content nothing reads.
    public struct EncodedJpgImage { }
    public struct RGBD_Image { }
    public struct VideoPacket { }
    public struct NavData { }
    public struct LogMessage { }
    public struct CalibrationData { }
}

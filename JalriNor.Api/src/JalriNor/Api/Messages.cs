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
        /// <summary>State of the camera's navigation input parser (NavDataStatus numbering).</summary>
        public int nav_parser_status;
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
        public ImageMetaData meta_data;
    }

    /// <summary>What the camera tells about a stereo pair: its intrinsics.</summary>
    public struct ImageMetaData
    {
        public ImageIntrinsics intrinsics;
    }

    /// <summary>Image size in pixels.</summary>
    public struct ImageIntrinsics
    {
        public int width;
        public int height;
    }

    /// <summary>A rotation as a unit quaternion.</summary>
    public struct Quaternion
    {
        public double w;
        public double x;
        public double y;
        public double z;
    }

    /// <summary>The camera's navigation: position (degrees, metres), depth (metres) and orientation.</summary>
    public struct NavData
    {
        public double latitude;
        public double longitude;
        public double altitude;
        public double depth;
        public Quaternion orientation;
    }

    /// <summary>A piece of the camera's encoded (H.264) video stream.</summary>
    public struct VideoPacket
    {
        public byte[] data;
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
    public struct LogMessage { }
    public struct CalibrationData { }
}

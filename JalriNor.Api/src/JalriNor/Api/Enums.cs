namespace JalriNor.Api
{
    // Each managed enumeration has the values of its native twin, in the same order.
    public enum RETURN_CODE { Success, NotInitialized, DeviceNotFound, Failure }

    public enum ProductType { UNKNOWN, DISCOVERY_MONO, DISCOVERY_STEREO, Bradanex_Imaging_Underwater_Laser_Scanner }

    public enum DataStreamingMode { DSM_UNKNOWN, DATA_STREAMING_DISABLED, DATA_STREAMING_ENABLED, Streaming_Recording }

    public enum StrobeOutput { SO_UNKNOWN, DISABLED, ENABLED, CONTINUOUS, GPIO, ON_DEMAND }

    public enum WhiteBalanceMode { WB_UNKNOWN, WB_OFF, WB_DYNAMIC, WB_FIXED }

    public enum VideoScaleFactor { VSF_UNKNOWN, ONE, HALF }

    public enum InputProtocolType { COMM_UNKNOWN, UDP_UNICAST, TCP_SERVER, TCP_CLIENT }
}

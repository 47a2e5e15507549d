// Stand-in for the MAVLink message library's enumerations, which no registry serves: the values the callers
// name, numbered as in the public MAVLink message set (common.xml, ardupilotmega.xml).
public partial class MAVLink
{
    /// <summary>Message ids; the name of each is the message name its checksum (CRC extra) is built from.</summary>
    public enum MAVLINK_MSG_ID : uint
    {
        HEARTBEAT = 0,
        SYS_STATUS = 1,
        PARAM_REQUEST_READ = 20,
        PARAM_REQUEST_LIST = 21,
        PARAM_VALUE = 22,
        PARAM_SET = 23,
        RAW_IMU = 27,
        SCALED_PRESSURE = 29,
        ATTITUDE = 30,
        GLOBAL_POSITION_INT = 33,
        RC_CHANNELS = 65,
        REQUEST_DATA_STREAM = 66,
        RC_CHANNELS_OVERRIDE = 70,
        COMMAND_LONG = 76,
        SCALED_IMU2 = 116,
        SCALED_PRESSURE2 = 137,
        BATTERY_STATUS = 147,
        AHRS = 163,
        RANGEFINDER = 173,
        AHRS2 = 178,
        NAMED_VALUE_FLOAT = 251,
        STATUSTEXT = 253,
    }

    /// <summary>Both spellings are called (short names and the full MAV_PARAM_TYPE_ ones).</summary>
    public enum MAV_PARAM_TYPE : byte
    {
        UINT8 = 1, INT8 = 2, UINT16 = 3, INT16 = 4, UINT32 = 5, INT32 = 6, UINT64 = 7, INT64 = 8, REAL32 = 9, REAL64 = 10,
        MAV_PARAM_TYPE_UINT8 = 1, MAV_PARAM_TYPE_INT8 = 2, MAV_PARAM_TYPE_UINT16 = 3, MAV_PARAM_TYPE_INT16 = 4,
        MAV_PARAM_TYPE_UINT32 = 5, MAV_PARAM_TYPE_INT32 = 6, MAV_PARAM_TYPE_UINT64 = 7, MAV_PARAM_TYPE_INT64 = 8,
        MAV_PARAM_TYPE_REAL32 = 9, MAV_PARAM_TYPE_REAL64 = 10,
    }

    public enum MAV_TYPE : byte { GCS = 6 }

    public enum MAV_AUTOPILOT : byte { INVALID = 8 }

    public enum MAV_STATE : byte { ACTIVE = 4 }

    public enum MAV_CMD : ushort
    {
        DO_SET_MODE = 176,
        PREFLIGHT_REBOOT_SHUTDOWN = 246,
        COMPONENT_ARM_DISARM = 400,
    }
}

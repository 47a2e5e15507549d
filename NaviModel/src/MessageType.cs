/*
 * Message identifiers for a sensor protocol, split into ranges: administrative messages from 0 to
 * 22, generic sensor updates from 0x10000, project-specific sensor updates from 0x20000, and
 * subscription specials from 0x10000000. In each range the START marker shares its value with the
 * first real message and the END marker is one past the last. A half-open test START <= id < END
 * therefore admits exactly that range's messages.
 */
namespace NaviModel
{
    public enum MessageType
    {
        /// <summary>
        /// Zero is the invalid id, so a default or unset MessageType reads as INVALID_MSG_ID.
        /// </summary>
        INVALID_MSG_ID = 0,
        SUBSCRIBE_REQ = 1,
        SENSOR_STATUS_UPD = 2,
        SENSOR_CONNECT_STATE_REQ = 3,
        SENSOR_CONNECT_STATE_RPL = 4,
        LOG_RAW_DATA_PAYLOAD_REQ = 5,
        DEVICE_PARAMETER_SPEC_REQ = 6,
        DEVICE_PARAMETER_SPEC_RPL = 7,
        DEVICE_PARAMETER_UNKNOWN_VALUE_RPL = 8,
        DEVICE_PARAMETER_INTEGER_VALUE_UPD = 9,
        DEVICE_PARAMETER_INTEGER_VALUE_REQ = 10,
        DEVICE_PARAMETER_INTEGER_VALUE_RPL = 11,
        DEVICE_PARAMETER_UPDATE_REQ = 12,
        DEVICE_PARAMETER_UPDATE_RPL = 13,
        DEVICE_PARAMETER_FLOAT_VALUE_UPD = 14,
        DEVICE_PARAMETER_FLOAT_VALUE_REQ = 15,
        DEVICE_PARAMETER_FLOAT_VALUE_RPL = 16,
        START_NEW_SBD_FILE_REQ = 17,
        START_NEW_SBD_FILE_REP = 18,
        /// <summary>
        /// Despite the END name, this is an ordinary value, 19, and 20 to 22 follow it.
        /// </summary>
        SYSTEM_ADMINISTRATIVE_MSG_END = 19,
        SENSOR_DATA_SUBSCRIBE_REQ = 20,
        SENSOR_DATA_UNSUBSCRIBE_REQ = 21,
        UNSUBSCRIBE_REQ = 22,
        /// <summary>
        /// 0x10000 has two names here; Enum.ToString on a shared value may return either one.
        /// </summary>
        GENERIC_SENSORS_UPDATES_START = 0x10000,
        NAVIGATION_DATA_UPD = 0x10000,
        MULTIBEAM_SCAN_DATA_UPD = 0x10001,
        MULTIBEAM_SCAN_COMPRESSED_DATA_UPD = 0x10002,
        POINTCLOUD_DATA_UPD = 0x10003,
        SCALAR_DATA_UPD = 0x10004,
        NAVIGATION_DATA_V2_UPD = 0x10005,
        /// <summary>
        /// Exclusive end: 0x10006 is one past NAVIGATION_DATA_V2_UPD at 0x10005.
        /// </summary>
        GENERIC_SENSORS_UPDATES_END = 0x10006,
        PROJECT_SPECIFIC_SENSOR_UPDATES_START = 0x20000,
        METHANE_DATA_UPD = 0x20000,
        PRESSURE_RALNOTRA_UPD = 0x20001,
        SVS_RALNOTRA_UPD = 0x20002,
        DOPPLER_VT_UPD = 0x20003,
        DOPPLER_BT_UPD = 0x20004,
        DOPPLER_TEMP_UPD = 0x20005,
        /// <summary>
        /// Exclusive end, one past DOPPLER_TEMP_UPD at 0x20005.
        /// </summary>
        PROJECT_SPECIFIC_SENSOR_UPDATES_END = 0x20006,
        /// <summary>
        /// This marker shares 0x10000000 with SUBSCRIBE_SENSORS_UPDATES, and the next two
        /// subscription ids follow at +1 and +2.
        /// </summary>
        SPECIAL_MEANING_SENSORS = 0x10000000,
        SUBSCRIBE_SENSORS_UPDATES = 0x10000000,
        SUBSCRIBE_PROJECT_SENSORS_UPDATES = 0x10000001,
        SUBSCRIBE_GENERIC_SENSORS_UDPATES = 0x10000002,
    }
}

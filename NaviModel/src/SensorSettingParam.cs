/*
 * Sensor setting identifiers laid out in numeric blocks. Values 0 to 8 are general, logging,
 * latency and the six mount offsets. Each sensor kind starts at a multiple of 0x400, from GpsTime
 * at 0x400 to LaserScanner at 0x3C00, and its own settings follow at +1, +2 and so on inside that
 * block. Hardware settings add 0x10000 to the same layout.
 */
namespace NaviModel
{
    public enum SensorSettingParam
    {
        NaviSensor_General = 0,
        Logging = 1,
        Latency = 2,
        X_Mount = 3,
        Y_Mount = 4,
        Z_Mount = 5,
        Roll_Mount = 6,
        Pitch_Mount = 7,
        Heading_Mount = 8,
        GpsTime_NaviSensor = 0x400,
        RunlineControl_NaviSensor = 0x800,
        Gyro_NaviSensor = 0xC00,
        /// <summary>
        /// 0xC01 is the Gyro block 0xC00 plus 1.
        /// </summary>
        Gyro_C_Minus_O = 0xC01,
        Motion_NaviSensor = 0x1000,
        Motion_Roll_C_Minus_O = 0x1001,
        Motion_Pitch_C_Minus_O = 0x1002,
        Motion_Heave_C_Minus_O = 0x1003,
        Bathy_NaviSensor = 0x1400,
        Aux_NaviSensor = 0x1800,
        Raw_NaviSensor = 0x1C00,
        DopplerLog_NaviSensor = 0x2000,
        Position_NaviSensor = 0x2400,
        Echosounder_NaviSensor = 0x2800,
        Sidescan_NaviSensor = 0x2C00,
        PipeTracker_NaviSensor = 0x3000,
        SingleBeam_NaviSensor = 0x3400,
        SubBottom_NaviSensor = 0x3800,
        LaserScanner_NaviSensor = 0x3C00,
        Hardware_General = 0x10000,
        Hardware_Health = 0x10001,
        /// <summary>
        /// 0x12C00 is 0x10000 plus Sidescan_NaviSensor's 0x2C00, and Range at 0x12C02 is that block
        /// plus 2.
        /// </summary>
        Sidescan_Hardware = 0x12C00,
        Sidescan_Hardware_FrequenzyMode = 0x12C01,
        Sidescan_Hardware_Range = 0x12C02,
        Sidescan_Hardware_Gain = 0x12C03,
    }
}

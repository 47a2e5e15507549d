/*
 * Two settings groups, CameraControl (0) and SensorSettings (1).
 */
namespace NaviModel.Photogrammetry.Instruments
{
    public enum VSLAMSetting
    {
        CameraControl,
        SensorSettings
    }
}

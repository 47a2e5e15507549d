/*
 * Pioneer light command codes; most share their values with the Bowtech commands, and the camera
 * mode commands add 0x3A and 0x3B.
 */
namespace NaviModel.ROV_Protocols.Seatronics_Valor.Light_Protocols.Pioneer
{
    public enum PioneerCommand
    {
        ChangeAddress = 0x27,
        ChangeLightLevel = 0x28,
        LightDescription = 0x29,
        ReadVersion = 0x33,
        ReadDefaultLightLevel = 0x34,
        ReadLightLevel = 0x35,
        ReadLightSeries = 0x36,
        ReadSerialNumber = 0x38,
        ChangeDefaultLightLevel = 0x2A,
        ChangeCameraMode = 0x3A,
        ReadCameraMode = 0x3B
    }
}

/*
 * MSS device type codes, matching MSSResponseType: Thruster is 0x81 and LED is 0x83.
 */
namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    public enum DeviceType
    {
        Thruster = 0x81,
        LED = 0x83
    }
}

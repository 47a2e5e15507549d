/*
 * MSS response kinds, with codes matching DeviceType.
 */
namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    public enum MSSResponseType
    {
        Thruster = 0x81,
        LED = 0x83
    };
}

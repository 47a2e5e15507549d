/*
 * Same members and codes as MSSResponseType, but declared as a separate type.
 */
namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    public enum MSSResponseType2
    {
        Thruster = 0x81,
        LED = 0x83
    };

}

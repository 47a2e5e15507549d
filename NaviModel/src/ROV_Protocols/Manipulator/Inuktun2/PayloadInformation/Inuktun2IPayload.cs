/*
 * Inuktun2 payloads only need to serialize themselves to bytes.
 */
namespace NaviModel.ROV_Protocols.Manipulator.Inuktun2.PayloadInformation
{
    interface Inuktun2IPayload
    {
        byte[] ToByteArray();
    }
}

/*
 * Reach Alpha 5 Mini payloads: an untyped value, its byte length and its serialized bytes.
 */
namespace NaviModel.ROV_Protocols.Manipulator.BluePrintLab.ReachAlpha5Mini.Message_Information
{
    interface IReach5MiniPayload
    {
        byte Length { get; }
        object Get();
        void Set(object newPayload);
        byte[] ToByteArray();
    }
}

/*
 * Sensor listener lifecycle: initialize, clean up, and set payload identification, which returns a
 * bool.
 */
namespace NaviModel.ROV_Protocols.VideoRay_Protocol.VideoRay_Defender
{
    interface ISensorListener
    {
        void Initialize();

        void CleanUp();
        bool SetPayloadIdentification(ROV_Protocols.ROV_Frame_Information.Payload_information.SensorPayload sensorPayload);
    }
}

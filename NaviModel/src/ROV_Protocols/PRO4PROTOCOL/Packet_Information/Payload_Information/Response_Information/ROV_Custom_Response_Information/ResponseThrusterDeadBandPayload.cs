/*
 * Decodes a response holding thruster tuning limits and copies them into the shared ThrusterState.
 * The payload holds nine signed shorts in three groups: dead band, maximum limit and slew rate,
 * each given for the port, starboard and vertical thrusters in that order. Parsing runs in the
 * constructor, and ProcessResponse only publishes the stored values.
 */
using System;

namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Response_Information.ROV_Custom_Response_Information
{
    class ResponseThrusterDeadBandPayload:ResponsePayload
    {
        byte deviceType;

        short portThrusterDeadBand;
        short starboardThrusterDeadBand;
        short verticalThrusterDeadBand;

        short portThrusterMaxLimit;
        short starboardThrusterMaxLimit;
        short verticalThrusterMaxLimit;

        short portThrusterSlewRate;
        short starboardThrusterSlewRate;
        short verticalThrusterSlewRate;

        #region Constructor

        public ResponseThrusterDeadBandPayload(byte deviceType, byte[] payloadData)
        {
            this.deviceType = deviceType;
            ParsePayloadData(payloadData);
        }
        #endregion

        #region Response Parsing

        void ParsePayloadData(byte[] payloadData)
        {
            // Each group takes six bytes: dead bands at offsets 0 to 5, max limits at 6 to 11, and
            // slew rates at 12 to 17. A payload needs at least 18 bytes or this method throws.
            portThrusterDeadBand = BitConverter.ToInt16(payloadData, 0);
            starboardThrusterDeadBand = BitConverter.ToInt16(payloadData, 2);
            verticalThrusterDeadBand = BitConverter.ToInt16(payloadData, 4);

            portThrusterMaxLimit = BitConverter.ToInt16(payloadData, 6);
            starboardThrusterMaxLimit = BitConverter.ToInt16(payloadData, 8);
            verticalThrusterMaxLimit = BitConverter.ToInt16(payloadData, 10);

            portThrusterSlewRate = BitConverter.ToInt16(payloadData, 12);
            starboardThrusterSlewRate = BitConverter.ToInt16(payloadData, 14);
            verticalThrusterSlewRate = BitConverter.ToInt16(payloadData, 16);
        }
        #endregion

        #region Process Response

        public override void ProcessResponse()
        {
            // Copies all nine values without further checks, so ThrusterState holds exactly what
            // the payload carried.
            PRO4ROV.Status.ThrusterState.PortThrusterDeadBand = portThrusterDeadBand;
            PRO4ROV.Status.ThrusterState.StarboardThrusterDeadBand = starboardThrusterDeadBand;
            PRO4ROV.Status.ThrusterState.VerticalThrusterDeadBand = verticalThrusterDeadBand;
            PRO4ROV.Status.ThrusterState.PortThrusterMaxLimit = portThrusterMaxLimit;
            PRO4ROV.Status.ThrusterState.StarboardThrusterMaxLimit = starboardThrusterMaxLimit;
            PRO4ROV.Status.ThrusterState.VerticalThrusterMaxLimit = verticalThrusterMaxLimit;
            PRO4ROV.Status.ThrusterState.PortThrusterSlewRate = portThrusterSlewRate;
            PRO4ROV.Status.ThrusterState.StarboardThrusterSlewRate = starboardThrusterSlewRate;
            PRO4ROV.Status.ThrusterState.VerticalThrusterSlewRate = verticalThrusterSlewRate;
        }
        #endregion
    }
}

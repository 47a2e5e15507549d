/*
 * Adds internal temperature and humidity to the decoding inherited from ResponseAttitudePayload,
 * and publishes both after the base values are published.
 */
using System;

namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Response_Information.ROV_Device_Specific_Response_Information
{
    class ResponseHealthPayload:ResponseAttitudePayload
    {
        byte internalTemperature;
        short internalHumidity;

        #region Constructor

        public ResponseHealthPayload(byte deviceType, byte[] payloadData):base(deviceType, payloadData){}

        #endregion

        #region Payload Parsing
        /// <summary>
        /// Calls the base parser first so the inherited fields are still filled. It then reads a
        /// byte at offset 8 and a short at offsets 9 and 10, so the payload needs at least 11
        /// bytes.
        /// </summary>
        protected override void ParsePayloadData(byte[] payloadData)
        {
            base.ParsePayloadData(payloadData);

            internalTemperature = payloadData[8];
            internalHumidity = BitConverter.ToInt16(payloadData, 9); // humidity
        }
        #endregion

        #region Process Response

        public override void ProcessResponse()
        {
            // The base values are published first, and then the two health fields are written to
            // Attitude.
            base.ProcessResponse();

            PRO4ROV.Status.Attitude.InternalTemperature = internalTemperature;
            PRO4ROV.Status.Attitude.InternalHumidity = internalHumidity;

            
        }
        #endregion

    }
}

using System;

namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Response_Information.ROV_Device_Specific_Response_Information
{
    // This appears to be redundant for us as we are using Gyro also
    class ResponseAttitudeWaterTemperaturePayload : ResponseAttitudePayload
    {
        Int16 waterTemperature;
        /// <summary>
        /// Payload data is a byte array of received results (in this case a status update).
        /// </summary>
        public ResponseAttitudeWaterTemperaturePayload(byte deviceType, byte[] payloadData) : base(deviceType, payloadData)
        {
        }

        /// <summary>
        /// Needs ten bytes: the attitude fields plus water temperature at offset 8.
        /// </summary>
        protected override void ParsePayloadData(byte[] payloadData)
        {
            base.ParsePayloadData(payloadData);
            this.waterTemperature = BitConverter.ToInt16(payloadData, 8);
        }

        public override void ProcessResponse()
        {
            base.ProcessResponse();
            // Update the video ray status
            PRO4ROV.Status.Attitude.WaterTemperature = waterTemperature;
        }
    }
}

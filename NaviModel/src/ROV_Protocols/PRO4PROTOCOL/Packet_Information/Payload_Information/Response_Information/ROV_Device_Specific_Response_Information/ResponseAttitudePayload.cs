using System;

namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Response_Information.ROV_Device_Specific_Response_Information
{
    class ResponseAttitudePayload : ResponsePayload
    {
        // Attributes
        byte deviceType;
        Int16 heading;
        Int16 pitch;
        Int16 roll;
        Int16 mBar;

        /// <summary>
        /// Payload data is a byte array of received results (in this case a status update).
        /// </summary>
        public ResponseAttitudePayload(byte deviceType, byte[] payloadData)
        {
            this.deviceType = deviceType;
            // A virtual call from the base constructor, so the subclass override runs before the
            // subclass constructor body.
            this.ParsePayloadData(payloadData);
        }

        /// <summary>
        /// Needs at least eight bytes: four little-endian Int16 values at offsets 0, 2, 4 and 6. A
        /// shorter array throws ArgumentException.
        /// </summary>
        protected virtual void ParsePayloadData(byte[] payloadData)
        {
            this.heading = BitConverter.ToInt16(payloadData, 0);
            this.pitch = BitConverter.ToInt16(payloadData, 2);
            this.roll = BitConverter.ToInt16(payloadData, 4);
            this.mBar = BitConverter.ToInt16(payloadData, 6);
        }

        public override void ProcessResponse()
        {
            // Update the video ray status
            PRO4ROV.Status.Attitude.Heading = heading;
            PRO4ROV.Status.Attitude.Pitch = pitch;
            PRO4ROV.Status.Attitude.Roll = roll;
            // The same raw pressure feeds both Depth, through its conversion, and the unconverted
            // MBar.
            PRO4ROV.Status.Position.Depth = mBar;
            PRO4ROV.Status.Position.MBar = mBar;
        }
    }
}

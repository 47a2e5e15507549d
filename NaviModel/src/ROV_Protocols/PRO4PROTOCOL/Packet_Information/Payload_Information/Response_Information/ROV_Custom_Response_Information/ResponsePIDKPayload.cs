/*
 * Decodes a response holding the depth and heading PID controller P, I, D and output values, then
 * copies them into the shared PRO4ROV.Status.PIDController. Parsing happens in the constructor and
 * publishing happens in ProcessResponse, so a parse failure surfaces when the object is
 * constructed. Each value is a signed 16-bit integer widened to float.
 */
using System;

namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Response_Information.ROV_Custom_Response_Information
{
    class ResponsePIDKPayload:ResponsePayload
    {
        byte deviceType;

        float autoDepthControllerP;
		float autoDepthControllerI;
		float autoDepthControllerD;
		float autoDepthControllerOutput;
		float autoHeadingControllerP;
		float autoHeadingControllerI;
		float autoHeadingControllerD;
        float autoHeadingControllerOutput;
        
        #region Constructor

        public ResponsePIDKPayload(byte deviceType, byte[] payloadData)
        {
            this.deviceType = deviceType;
            ParsePayloadData(payloadData);
        }
        #endregion

        #region Response Parsing

        void ParsePayloadData(byte[] payloadData)
        {
            // Reads eight shorts at offsets 0 to 14, depth first and then heading. This is the
            // same order ResponseFullCSR reads from offsets 38 to 52, and a payload shorter than
            // 16 bytes throws.
            autoDepthControllerP = BitConverter.ToInt16(payloadData, 0);
            autoDepthControllerI = BitConverter.ToInt16(payloadData, 2);
            autoDepthControllerD = BitConverter.ToInt16(payloadData, 4);
            autoDepthControllerOutput = BitConverter.ToInt16(payloadData, 6);
            autoHeadingControllerP = BitConverter.ToInt16(payloadData, 8);
            autoHeadingControllerI = BitConverter.ToInt16(payloadData, 10);
            autoHeadingControllerD = BitConverter.ToInt16(payloadData, 12);
            autoHeadingControllerOutput = BitConverter.ToInt16(payloadData, 14);
        }
        #endregion

        #region Process Response

        public override void ProcessResponse()
        {
            // These overwrite the same PIDController fields that ResponseFullCSR sets, so the
            // response processed last wins.
            PRO4ROV.Status.PIDController.AutoDepthControllerP = autoDepthControllerP;
            PRO4ROV.Status.PIDController.AutoDepthControllerI = autoDepthControllerI;
            PRO4ROV.Status.PIDController.AutoDepthControllerD = autoDepthControllerD;
            PRO4ROV.Status.PIDController.AutoDepthControllerOutput = autoDepthControllerOutput;
            PRO4ROV.Status.PIDController.AutoHeadingControllerP = autoHeadingControllerP;
            PRO4ROV.Status.PIDController.AutoHeadingControllerI = autoHeadingControllerI;
            PRO4ROV.Status.PIDController.AutoHeadingControllerD = autoHeadingControllerD;
            PRO4ROV.Status.PIDController.AutoHeadingControllerOutput = autoHeadingControllerOutput;
        }
        #endregion

    }
}

/*
 * Decodes a response holding the depth and heading PID error terms and raw outputs, then copies
 * them into the shared PRO4ROV.Status.PIDController. The constructor parses at once, so the values
 * are fixed when the object is built, and ProcessResponse only publishes them. Each value is read
 * as a signed 16-bit integer and widened to float, so fractional parts cannot appear.
 */
using System;

namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Response_Information.ROV_Custom_Response_Information
{
    class ResponsePIDErrorPayload :ResponsePayload
    {
        byte deviceType;

        float autoDepthErrorP;
        float autoDepthErrorI;
        float autoDepthErrorD;
        float autoDepthRawOutput;

        float autoHeadingErrorP;
        float autoHeadingErrorI;
        float autoHeadingErrorD;
        float autoHeadingRawOutput;


        #region Constructor

        public ResponsePIDErrorPayload(byte deviceType, byte[] payloadData)
        {
            this.deviceType = deviceType;
            ParsePayloadData(payloadData);
        }
        #endregion

        

        #region Response Parsing

        void ParsePayloadData(byte[] payloadData)
        {
            // Reads eight consecutive shorts at offsets 0 to 14: depth P, I, D and raw output,
            // then the heading values in the same order. A payload shorter than 16 bytes throws
            // here, so the exception reaches the constructor's caller.
            autoDepthErrorP = BitConverter.ToInt16(payloadData, 0);
            autoDepthErrorI = BitConverter.ToInt16(payloadData, 2);
            autoDepthErrorD = BitConverter.ToInt16(payloadData, 4);
            autoDepthRawOutput = BitConverter.ToInt16(payloadData, 6);
            autoHeadingErrorP = BitConverter.ToInt16(payloadData, 8);
            autoHeadingErrorI = BitConverter.ToInt16(payloadData, 10);
            autoHeadingErrorD = BitConverter.ToInt16(payloadData, 12);
            autoHeadingRawOutput = BitConverter.ToInt16(payloadData, 14);
        }
        #endregion

        #region Process Response
        /// <summary>
        /// Process the response inside the thread
        /// </summary>
        public override void ProcessResponse()
        {
            

            // These writes go to shared status state and stay there until another response, such
            // as a full CSR read, overwrites them.
            PRO4ROV.Status.PIDController.AutoDepthErrorP = autoDepthErrorP;
            PRO4ROV.Status.PIDController.AutoDepthErrorI = autoDepthErrorI;
            PRO4ROV.Status.PIDController.AutoDepthErrorD = autoDepthErrorD;
            PRO4ROV.Status.PIDController.AutoDepthRawOutput = autoDepthRawOutput;
            PRO4ROV.Status.PIDController.AutoHeadingErrorP = autoHeadingErrorP;
            PRO4ROV.Status.PIDController.AutoHeadingErrorI = autoHeadingErrorI;
            PRO4ROV.Status.PIDController.AutoHeadingErrorD = autoHeadingErrorD;
            PRO4ROV.Status.PIDController.AutoHeadingRawOutput = autoHeadingRawOutput;
        }
        #endregion
    }
}

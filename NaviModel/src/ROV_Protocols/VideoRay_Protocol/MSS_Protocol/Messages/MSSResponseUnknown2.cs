/*
 * Holds the device id and raw bytes of a response that no parser matched or that failed to parse.
 * Depending on how MSSMessage reached it, the bytes are either the payload or the whole buffer.
 * Size reports -1 rather than a byte count.
 */
namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    internal class MSSResponseUnknown2 : IMSSResponsePayload
    {
        public byte[] Payload { get; }

        public byte DeviceId { get; }

        public MSSResponseUnknown2(byte deviceId, byte[] payload)
        {
            DeviceId = deviceId;
            Payload = payload;
        }

        private void LogUnknownResponse()
        {
            var payloadAsString = GetPayloadAsString();
            GlobalSingleton.LogError($"[Debug_MSSUnknown]\tDevice ID: {DeviceId}\tPayload: {payloadAsString}");
        }

        private string GetPayloadAsString()
        {
            string payloadAsString = "";
            foreach (var payloadByte in Payload)
            {
                // Decimal values are joined with no separator, so bytes 1 and 23 become "123".
                payloadAsString += $"{payloadByte}";
            }
            return payloadAsString;
        }

        public int Size => -1;
    }
}

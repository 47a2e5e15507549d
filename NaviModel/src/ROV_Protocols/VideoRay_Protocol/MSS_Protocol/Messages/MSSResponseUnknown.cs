/*
 * Placeholder payload for unrecognised response types, whose parsing does work only when
 * ROV.DebugMode is on.
 */
namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    internal class MSSResponseUnknown : IMSSPayload
    {
        private int internalErrorCounter;

        public void FromByteArray(byte[] payloadBytes)
        {
            if (!ROV.DebugMode)
                return;

            var payload = "";
            foreach (var b in payloadBytes)
            {
                payload += $"{b} ";
            }
            // The counter runs from 1 to 100, and the 101st call resets it to 0.
            internalErrorCounter++;
            if (internalErrorCounter > 100)
                internalErrorCounter = 0;
        }

        public byte[] ToByteArray()
        {
            return new byte[0];
        }
    }

}

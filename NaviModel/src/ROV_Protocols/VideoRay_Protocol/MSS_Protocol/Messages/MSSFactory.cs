/*
 * Turns a raw response block into an MSSPackage. The first four bytes become the header, byte 8
 * selects the payload type, and the payload bytes go to the matching parser.
 */
using System;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    internal static class MSSFactory
    {
        public static IMSSPackage ProduceResponsePackage(byte[] messageBlock)
        {
            byte[] headerBytes = new byte[4];
            Buffer.BlockCopy(messageBlock, 0, headerBytes, 0, 4);

            IMSSHeader mssHeader = new MSSHeader();
            mssHeader.FromByteArray(headerBytes);

            // Bytes 4 to 7 are skipped, and the response type sits right after them.
            byte mssResponseType = messageBlock[8];
            
            // The header length also counts the type byte, so the payload is one shorter. A length
            // of 18 gives 17 bytes copied from offset 9, the thruster layout. A length of zero
            // makes the size negative, and the allocation throws.
            byte[] payloadBytes = new byte[mssHeader.GetLength() - 1];
            Buffer.BlockCopy(messageBlock, 9, payloadBytes, 0, mssHeader.GetLength() - 1);

            IMSSPayload payload;

            switch (mssResponseType)
            {

                case (byte)MSSResponseType.Thruster:
                    payload = new MSSResponseThrusterStandard();
                    break;

                case (byte)MSSResponseType.LED:
                    payload = new MSSResponseLEDStandard();
                    break;

                // Unrecognised types still produce a package, with an MSSResponseUnknown payload.
                default:
                    payload = new MSSResponseUnknown();
                    break;
            }

            payload.FromByteArray(payloadBytes);

            MSSPackage mssPackage = new MSSPackage(mssHeader, payload);
            mssPackage.ResponseType = (MSSResponseType)mssResponseType;
            return mssPackage;
        }
    }
}

/*
 * Parses one complete response buffer in its constructor. The layout is bytes 0-3 header, 4-7
 * header checksum, byte 8 response type, then Length - 1 payload bytes, then a 4-byte payload
 * checksum at 8 + Length. With Length 18 the payload is bytes 9-25, the checksum is bytes 26-29,
 * and the buffer is 30 bytes, which is SizeExcludingPayload plus Length. Both checksums are stored
 * as read.
 */
using System;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages;

internal class MSSMessage
{
    public const int SizeExcludingPayload = 12; // 4 Bytes header, 4 Byte Header checksum, 4 Bytes payload checksum (excluding payload)(as the payload size is not known)
    public const int TotalChecksumSize = 8;
    public const int HeaderSize = 4;
    public const int HeaderChecksumSize = 4;
    public const int PayloadChecksumSize = 4;

    public IMSSResponsePayload? Payload { get; }

    public byte NetworkId { get; }
    public byte Flags { get; }
    public byte CSRAddress { get; }
    public byte Length { get; }

    public int HeaderChecksum { get; }
    public int PayloadChecksum { get; }

    public MSSResponseType2 ResponseType { get; private set; }

    public MSSMessage(byte[] buffer)
    {
        NetworkId = buffer[0];
        Flags = buffer[1];
        CSRAddress = buffer[2];
        Length = buffer[3];

        HeaderChecksum = BitConverter.ToInt32(buffer, 4);
        // Must come after Length is assigned, because CreatePayload reads it.
        Payload = CreatePayload(buffer);
        // This read is outside any try, so a buffer shorter than 12 + Length throws from the
        // constructor.
        PayloadChecksum = BitConverter.ToInt32(buffer, 8 + Length); // +8 for header and header checksum
    }

    private IMSSResponsePayload? CreatePayload(byte[] buffer)
    {
        try
        {
            var type = buffer[8];

            // With a zero length the whole buffer is kept and ResponseType stays at its default.
            if (Length == 0)
                return new MSSResponseUnknown2(type, buffer);

            ResponseType = (MSSResponseType2)type;

            var payload = new byte[Length - 1];
            Buffer.BlockCopy(buffer, 9, payload, 0, Length - 1);

            // Matches against the DeviceId constants 0x81 and 0x83. Each parser throws into the
            // catch below if its payload is shorter than its layout.
            switch (type)
            {
                case MSSResponseThrusterStandard2.DeviceId:
                    var thruster = new MSSResponseThrusterStandard2(payload);
                    return thruster;
                case MSSResponseLEDStandard2.DeviceId:
                    var led = new MSSResponseLEDStandard2(payload);
                    return led;
                default:
                    return new MSSResponseUnknown2(type, payload);
            }
        }
        catch (Exception ex)
        {
            var hexBufferString = string.Empty;
            for (int i = 0; i < buffer.Length; i++)
                hexBufferString += buffer[i].ToString("X2") + " ";

            // Any failure falls back to an unknown payload holding the whole buffer, and
            // ResponseType keeps whatever was assigned before the exception.
            return new MSSResponseUnknown2(buffer[8], buffer);
        }
    }
}

using System.Linq;

namespace Alvetro.Teledyne_Bowtech_LED_K_3200.Messages
{
    /// <summary>
    /// A frame sent to the light at Address. The frame layout is the program's own, after the
    /// Bowtech frame of the Seatronics link with a length byte added since replies carry
    /// several data bytes: address, command, data length, data, XOR of all bytes before it,
    /// CR, LF.
    /// </summary>
    public class RequestMessage
    {
        public const byte CarriageReturn = 0x0D;
        public const byte LineFeed = 0x0A;

        public byte Address { get; }
        public EMessageType Command { get; }
        public byte[] Data { get; }

        public RequestMessage(byte address, EMessageType command, params byte[] data)
        {
            Address = address;
            Command = command;
            Data = data;
        }

        public byte[] ToByteArray()
        {
            return Frame(Address, Command, Data);
        }

        public static byte[] Frame(byte address, EMessageType command, byte[] data)
        {
            byte[] head = new byte[] { address, (byte)command, (byte)data.Length }.Concat(data).ToArray();
            byte checksum = 0;
            foreach (byte b in head)
                checksum ^= b;
            return head.Concat(new byte[] { checksum, CarriageReturn, LineFeed }).ToArray();
        }
    }
}

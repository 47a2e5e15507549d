/*
 * Serialises one outgoing message: the payload bytes, then the footer bytes, then a CRC8 over
 * both, with the whole package COBS-encoded. For example, a velocity message is 4 float bytes plus
 * the footer and one CRC byte before encoding.
 */
using Alvetro.Utils.Codecs;

namespace NaviModel.ROV_Protocols.Manipulator.BluePrintLab.ReachAlpha5Mini.Message_Information
{
    internal class Reach5MiniMessage
    {
        public IReach5MiniPayload Payload;
        public Reach5MiniFooter Footer;

        public Reach5MiniMessage(Reach5MiniFooter footer, IReach5MiniPayload payload)
        {
            this.Footer = footer;
            this.Payload = payload;
        }

        public byte[] ToByteArray()
        {
            // The packet is sized to hold exactly the payload and footer
            // bytes copied below.
            byte[] footerBytes = this.Footer.ToByteArray();
            byte[] payloadBytes = this.Payload.ToByteArray();

            var packet = new byte[payloadBytes.Length + footerBytes.Length];

            System.Buffer.BlockCopy(payloadBytes, 0, packet, 0, payloadBytes.Length);
            System.Buffer.BlockCopy(footerBytes, 0, packet, payloadBytes.Length, footerBytes.Length);

            // The CRC covers the payload and footer but not itself, which matches the check the
            // state handler applies to decoded frames.
            byte crc = Utility.ComputeCRC8(packet);
            var package = new byte[packet.Length + 1];
            System.Buffer.BlockCopy(packet, 0, package, 0, packet.Length);
            package[packet.Length] = crc;
            return COBS.Encode(package);
        }
    }
}

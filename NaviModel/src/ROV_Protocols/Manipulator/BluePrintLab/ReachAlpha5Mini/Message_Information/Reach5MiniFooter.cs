/*
 * Holds the three trailing bytes of a Reach Alpha 5 Mini message (packet ID, device ID and package
 * length) and converts them to and from a byte array. The constructor derives the package length
 * from either a payload length or a whole length. The static checks test a raw byte against the
 * declared enum values.
 */
namespace NaviModel.ROV_Protocols.Manipulator.BluePrintLab.ReachAlpha5Mini.Message_Information
{
    using static Alvetro.Utils.Extensions;
    using System;

    public class Reach5MiniFooter
    {
        public byte[] ToByteArray()
        {
            // Only PackageLength is written; PayloadLength is never serialized.
            return new byte[] { (byte)PacketID, (byte)DeviceID, PackageLength };
        }

        public void FromByteArray(byte[] data)
        {
            // A short array leaves every field as it was, and FromByteArray never sets
            // PayloadLength.
            if (data.Length < 3)
            { return; }
            PacketID = (PACKET_ID)data[0];
            DeviceID = (DEVICE_ID)data[1];
            PackageLength = data[2];
        }

        public static bool LegalPacket(byte packetID)
        {
            // Scans the enum values one by one, so any byte not declared in PACKET_ID, such as
            // 0x04, is rejected.
            foreach (PACKET_ID value in Enum.GetValues(typeof(PACKET_ID)))
            {
                if ((byte)value == packetID)
                { return true; }
            }
            return false;
        }

        public static bool LegalDevice(byte deviceID)
        {
            foreach (DEVICE_ID value in Enum.GetValues(typeof(DEVICE_ID)))
            {
                if ((byte)value == deviceID)
                { return true; }
            }
            return false;
        }

        public enum PACKET_ID
        {
            MODE = 0x01,
            VELOCITY = 0x02,
            POSITION = 0x03,
            CURRENT = 0x05,
            TEMPERATURE = 0x65,
            VOLTAGE = 0x66
        }

        /// <summary>
        /// Offset by one comparing to DxL IDs.
        /// </summary>
        public enum DEVICE_ID
        {
            [FriendlyName("Gripper")]
            LINEAR = 0x01,
            [FriendlyName("Wrist")]
            ROTATE_END_EFFECTOR = 0x02,
            [FriendlyName("Elbow")]
            BEND_ELBOW = 0x03,
            [FriendlyName("Shoulder")]
            BEND_SHOULDER = 0x04,
            [FriendlyName("Base")]
            ROTATE_BASE = 0x05,
            ALL = 0xFF
        }

        /// <summary>
        /// Length off all the values (3), so align with expected payload length.
        /// 4-Byte Header,
        /// 3 Byte Footer,
        /// Xæ+0-2 Byte Payload,
        /// 2-Byte Checksum
        /// </summary>
        public const byte FOOTER_LENGTH = 4;

        public Reach5MiniFooter.PACKET_ID PacketID;
        public Reach5MiniFooter.DEVICE_ID DeviceID;
        public byte PayloadLength;
        public byte PackageLength;

        public Reach5MiniFooter(PACKET_ID packetID, DEVICE_ID deviceID, int length, bool lengthIsPayload = true)
        {
            PacketID = packetID;
            DeviceID = deviceID;
            if (lengthIsPayload)
            {
                // Example: a payload length of 2 gives PackageLength 6; the byte cast keeps only
                // the low 8 bits, so values past 255 wrap.
                PackageLength = (byte)(length + FOOTER_LENGTH);
                PayloadLength = (byte)(length);
            }
            else
            {
                PackageLength = (byte)(length);
                // Example: a whole length of 6 gives PayloadLength 2; a length below 4 wraps, so 3
                // gives 255.
                PayloadLength = (byte)(length - FOOTER_LENGTH);
            }
        }
    }
}

// Stand-in for the MAVLink message library's received-message class (MAVLink.MAVLinkMessage), which no registry
// serves. It parses one MAVLink v2 (start byte 0xFD, 10-byte header) or v1 (0xFE, 6-byte header) frame, checks
// its CRC-16 with the message's CRC extra, and unpacks the payload into the message's struct (data).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

public partial class MAVLink
{
    public class MAVLinkMessage
    {
        public readonly uint msgid;
        /// <summary>The payload as its mavlink_*_t struct; null for a message id this library does not know.</summary>
        public readonly object data;

        public MAVLinkMessage(byte[] frame)
        {
            int headerLength;
            if (frame.Length >= 12 && frame[0] == 0xFD)
            {
                headerLength = 10;
                msgid = (uint)(frame[7] | frame[8] << 8 | frame[9] << 16);
            }
            else if (frame.Length >= 8 && frame[0] == 0xFE)
            {
                headerLength = 6;
                msgid = frame[5];
            }
            else throw new InvalidDataException("Not a MAVLink frame.");
            int length = frame[1];
            if (frame.Length < headerLength + length + 2) throw new InvalidDataException("MAVLink frame is cut short.");

            Type type;
            if (!messageTypes.TryGetValue(msgid, out type)) return;
            ushort crc = MavlinkCRC.crc_calculate(frame, headerLength + length);
            crc = MavlinkCRC.crc_accumulate(CrcExtra(msgid, type), crc);
            if (crc != (ushort)(frame[headerLength + length] | frame[headerLength + length + 1] << 8))
                throw new InvalidDataException("MAVLink checksum mismatch for message " + msgid + ".");
            data = MavlinkUtil.ByteArrayToStructure(frame, headerLength, length, type);
        }

        /// <summary>Each MAVLINK_MSG_ID name N has its payload struct mavlink_n_t.</summary>
        private static readonly Dictionary<uint, Type> messageTypes = Enum.GetValues(typeof(MAVLINK_MSG_ID)).Cast<MAVLINK_MSG_ID>()
            .ToDictionary(id => (uint)id, id => typeof(MAVLink).GetNestedType("mavlink_" + id.ToString().ToLowerInvariant() + "_t"));

        private static readonly Dictionary<Type, string> wireTypeNames = new Dictionary<Type, string>
        {
            { typeof(byte), "uint8_t" }, { typeof(sbyte), "int8_t" }, { typeof(ushort), "uint16_t" }, { typeof(short), "int16_t" },
            { typeof(uint), "uint32_t" }, { typeof(int), "int32_t" }, { typeof(ulong), "uint64_t" }, { typeof(long), "int64_t" },
            { typeof(float), "float" }, { typeof(double), "double" },
        };

        /// <summary>The CRC extra of message id msgid (0 for an id this library does not know).</summary>
        public static byte GetCrcExtra(uint msgid)
        {
            Type type;
            return messageTypes.TryGetValue(msgid, out type) && type != null ? CrcExtra(msgid, type) : (byte)0;
        }

        /// <summary>The CRC extra of the MAVLink format: the CRC of "NAME " and of "type name " of each base
        /// field in wire order (an array adds its length as one byte; byte arrays are char fields here),
        /// folded to one byte.</summary>
        private static byte CrcExtra(uint msgid, Type type)
        {
            ushort crc = MavlinkCRC.crc_accumulate(((MAVLINK_MSG_ID)msgid).ToString() + " ", 0xFFFF);
            foreach (FieldInfo field in type.GetFields().OrderBy(f => Marshal.OffsetOf(type, f.Name).ToInt64()))
            {
                if (field.IsDefined(typeof(ExtensionAttribute), false)) break;
                Type fieldType = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
                string typeName = field.FieldType == typeof(byte[]) ? "char" : wireTypeNames[fieldType];
                crc = MavlinkCRC.crc_accumulate(typeName + " " + field.Name + " ", crc);
                if (field.FieldType.IsArray)
                    crc = MavlinkCRC.crc_accumulate((byte)field.GetCustomAttribute<MarshalAsAttribute>().SizeConst, crc);
            }
            return (byte)((crc & 0xFF) ^ (crc >> 8));
        }
    }
}

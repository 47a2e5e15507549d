using System;
using System.Linq;
using System.Reflection;
using System.IO;

namespace Alvetro.MGeodesy.Definitions
{
    /// <summary>
    /// Attribute to indicate nice name on enumeration
    /// </summary>
    public class EnumDisplayNameAttribute : Attribute
    {
        private string _displayName;
        /// <summary>
        /// Name For typcal viward usage
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }
    }
    /// <summary>
    /// Extension code to enable easy access to Attributes
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Get the Display name from enum value (with Attribute)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string DisplayName(this Enum value)
        {
            // Reads the attribute from the enum field named by value.ToString(). A value that
            // matches no single field, such as a combination of flags, gives no field.
            EnumDisplayNameAttribute attribute = Attribute.GetCustomAttribute(value.GetType().GetField(value.ToString()),typeof(EnumDisplayNameAttribute)) as EnumDisplayNameAttribute;
            if (attribute != null)
            {
                return attribute.DisplayName;
            }
            // An enum value without the attribute falls back to its plain name.
            return value.ToString();
        }
        /// <summary>
        /// Reads int16 from known endian safely
        /// </summary>
        /// <param name="br">Binary Reader</param>
        /// <param name="bigEndian">Is data big endian</param>
        /// <returns></returns>
        public static Int16 ReadInt16(this BinaryReader br, bool bigEndian)
        {
            // The bytes are reversed only when the requested byte order differs from the
            // machine's. Otherwise BinaryReader's native read already gives the right value. For
            // example, big-endian bytes 01 02 on a little-endian machine become 02 01, which reads
            // as 258.
            if ((bigEndian && BitConverter.IsLittleEndian) || (!bigEndian && !BitConverter.IsLittleEndian))
            { // bigEndian == BitConverter.IsLittleEndian;
                byte[] bits = br.ReadBytes(2);
                Array.Reverse(bits);
                return BitConverter.ToInt16(bits, 0);
            }
            return br.ReadInt16();
        }
        /// <summary>
        /// Reads int32 from known endian safely
        /// </summary>
        /// <param name="br">Binary Reader</param>
        /// <param name="bigEndian">Is data big endian</param>
        /// <returns></returns>
        public static Int32 ReadInt32(this BinaryReader br, bool bigEndian)
        {
            if ((bigEndian && BitConverter.IsLittleEndian) || (!bigEndian && !BitConverter.IsLittleEndian))
            { // bigEndian == BitConverter.IsLittleEndian;
                // If fewer than 4 bytes remain, ReadBytes returns a shorter array and
                // BitConverter.ToInt32 throws, while the native path throws EndOfStreamException
                // instead.
                byte[] bits = br.ReadBytes(4);
                Array.Reverse(bits);
                return BitConverter.ToInt32(bits, 0);
            }
            return br.ReadInt32();
        }
    }
}

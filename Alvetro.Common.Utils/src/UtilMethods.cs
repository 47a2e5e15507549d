using System;
using System.Text;

using System.IO;
using System.Security.Cryptography;

namespace Alvetro.Common.Utils
{
    public static class UtilMethods
    {
        /// <summary>Takes any numeric value and converts it to a float</summary>
        /// <remarks>Note: data may be lost in this conversion</remarks>
        public static float ConvertObjectToFloat(object value)
        {
            // this function is extremely important for reading point data
            // There is no point in trying to read every attribute as an integer
            // as none of the standards require it, and some even recommend against it.
            // However, some software still have limits on the size of the coordinates
            //  so for this case, we support all integer formats too.
            if (value is double)
            {
                double value_double = (double)value;
                return (float)value_double;
            }
            if (value is float)
            {
                float value_float = (float)value;
                return value_float;
            }
            if (value is ushort)
            {
                ushort value_unshort = (ushort)value;
                return value_unshort;
            }
            if (value is short)
            {
                short value_short = (short)value;
                return value_short;
            }
            if (value is int)
            {
                int value_int = (int)value;
                return value_int;
            }
            if (value is uint)
            {
                uint value_uint = (uint)value;
                return value_uint;
            }
            if (value is long)
            {
                long value_long = (long)value;
                return value_long;
            }
            if (value is ulong)
            {
                ulong value_ulong = (ulong)value;
                return value_ulong;
            }
            if (value is byte)
            {
                byte value_byte = (byte)value;
                return value_byte;
            }

            if (value is sbyte)
            {
                sbyte value_sbyte = (sbyte)value;
                return value_sbyte;
            }

            return 0.0f;
        }
        /// <summary>
        /// Converts a string to a hash value that is stable over time and space
        /// (The algorithm used is SHA256)
        /// </summary>
        /// <param name="input">string to convert</param>
        /// <returns>Hash of the string</returns>
        public static long GetUniqueHashCode(string input)
        {
            using (var sha256 = SHA256.Create())
            {
                var hashedBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(input));
                long hash =  BitConverter.ToInt64(hashedBytes, 0);
                return hash;
            }
        }
        /// <summary>
        /// Create a hashcode that returns the same value no matter how often it is called
        /// </summary>
        /// <param name="input">The string to create a hash for</param>
        /// <returns>a unique, but static hash</returns>
        public static int GetUniqueIntHashCode(string input)
        {
            int hash = 0;

            // Mix each character into the hash; overflow is intended
            foreach (char c in input)
            {
                hash ^= c;
                hash *= unchecked((int)0x811C9DC5);
            }

            return hash;
        }
    }
}

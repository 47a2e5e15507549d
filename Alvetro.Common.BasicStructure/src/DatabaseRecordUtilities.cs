/*
 * Helpers over DatabaseRecord values. It derives a 64-bit ID from a SHA-256 hash of the
 * coordinates, writes points to a comma-separated .xyz text file, and compares two record lists by
 * position and deleted flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace Alvetro.Common.BasicStructure
{
    public static partial class DatabaseRecordUtilities
    {
        public enum EditPointMethod
        {
            Default,
            RemoveAllHigherInWater,
            RemoveAllDeeperInWater
        }

        /// <summary>
        /// Shared static instance; SHA256 ComputeHash is not thread-safe, so GetUniqueID locks the
        /// instance while hashing.
        /// </summary>
        public static SHA256 sha256 = SHA256.Create();

        /// <summary>
        /// Equal coordinates always give equal IDs. The result is the first 8 bytes of the 32-byte
        /// SHA-256 digest, read as a ulong.
        /// </summary>
        public static ulong GetUniqueID(double x, double y, double z)
        {
            // convert the doubles to byte array
            byte[] bytes = ConvertDoublesToBytesUnsafe(x, y, z);

            // get the hash of the byte array
            byte[] hash;
            SHA256 hasher = sha256;
            lock (hasher)
                hash = hasher.ComputeHash(bytes);

            // Only the leading 8 hash bytes are used, read in the machine's byte order.
            return ConvertBytesToULongUnsafe(hash);
        }

        private unsafe static ulong ConvertBytesToULongUnsafe(byte[] bytes)
        {
            fixed (byte* fixed_bytes = bytes)
            {
                return *(ulong*)fixed_bytes;
            }
        }

        /// <summary>
        /// The path is dir + "\" + tag + ".xyz". Each point becomes one line "X,Y,Z" with five
        /// decimals, using the invariant culture so the decimal separator is always '.'.
        /// </summary>
        public static void SaveAsXyz(IEnumerable<DatabaseRecord> pts, string dir, string tag)
        {
            StreamWriter sw = new StreamWriter(dir + "\\" + tag + ".xyz");
            foreach (var p in pts)
            {
                string str = p.X.ToString("F5", System.Globalization.CultureInfo.InvariantCulture);
                string sty = p.Y.ToString("F5", System.Globalization.CultureInfo.InvariantCulture);
                string stz = p.Z.ToString("F5", System.Globalization.CultureInfo.InvariantCulture);
                sw.WriteLine(str + "," + sty + "," + stz);
            }
            sw.Close();
        }

        /// <summary>
        /// Two nulls are equal and exactly one null is not. Otherwise lists must match in length
        /// and pairwise in order, so the same points in another order compare unequal.
        /// </summary>
        public static bool ListsAreSame(List<DatabaseRecord> a, List<DatabaseRecord> b)
        {
            if (a == null && b == null)
                return true;
            else if (a == null || b == null)
                return false; //a is not b
            if (a.Count != b.Count)
                return false;

            for (int i = 0; i < a.Count; i++)
                if (!samepoint(a[i], b[i]))
                    return false;

            return true;
        }
        /// <summary>
        /// Only X, Y, Z and deleted are compared; attributes and other flags are ignored. A NaN
        /// coordinate never equals itself, so such points never match.
        /// </summary>
        private static bool samepoint(DatabaseRecord a, DatabaseRecord b)
        {
            bool same
                = (a.X == b.X)
                & (a.Y == b.Y)
                & (a.Z == b.Z)
                & (a.deleted == b.deleted);
            return same;
        }
    }
}

/*
 * Hash folds ints, doubles, bools and strings into one running int, each step multiplying the
 * running value by 397 and mixing the input in with XOR. BitGrabber reads little- or big-endian
 * values from a byte array at a cursor `pos` that every read moves forward. Every scalar read goes
 * through getNextBytes, which fills one shared 8-byte buffer that BitConverter or
 * Geometry.IbmFloat2float then decodes. Reads past the end of the array give zero bytes instead of
 * failing, while getBytes and getSBytes copy straight from the array.
 */
using System;




namespace Alvetro.Common.MGeometry
{
    public struct Hash
    {

        public int val;


        /// <summary>
        /// Splits k into four bytes, most significant first, and folds in each byte on its own.
        /// Starting from val = 0 with k = 1, the first step gives (0 + 17) * 397 ^ 0 = 6749, and
        /// only the last step sees the byte 1.
        /// </summary>
        public void add(int k)
        {

            var c0 = (k >> 24) & 0xff;

            var c1 = (k >> 16) & 0xff;

            var c2 = (k >> 8) & 0xff;


            var c3 = (k) & 0xff;



            val = ((val + 17) * 397) ^ c0;
            val = ((val + 17) * 397) ^ c1;
            val = ((val + 17) * 397) ^ c2;
            val = ((val + 17) * 397) ^ c3;

        }


        /// <summary>
        /// Unlike the int and bool overloads, this one does not add 17 before multiplying, so a
        /// zero running value stays zero before the XOR.
        /// </summary>
        public void add(double k)
        {
            val *= 397;
            val = val ^ (k.GetHashCode());
        }

        public void add(bool k)
        {
            val = (val + 17) * 397;
            val = val ^ (k.GetHashCode());
        }

        public void add(string k)
        {
            // A null string hashes as 0, so null does not throw.
            var v = (k == null) ? 0 : k.GetHashCode();

            val *= 397;
            val = val ^ v;
        }

        /// <summary>The running value as eight hex digits, for keys.</summary>
        public string toNiceString() => val.ToString("X8");



    }

    public class BitGrabber
    {
        /// <summary>
        /// Padding byte written for positions at or beyond the end of the array.
        /// </summary>
        readonly byte zero = 0;

        public int pos = 0;
        public byte[] a;
        public bool bigEndian;

        /// <summary>
        /// Scratch buffer shared by every scalar read and returned to callers, so its contents are
        /// overwritten by the next read.
        /// </summary>
        byte[] t = new byte[8];

        public BitGrabber(byte[] data, bool bigEndian)
        {
            a = data;
            this.bigEndian = bigEndian;
        }

        /// <summary>
        /// Copies cnt bytes from pos and always advances pos by cnt, even past the end. For
        /// big-endian data the bytes are written into the buffer in reverse order, so BitConverter
        /// receives the least significant byte first. With a null array, the buffer is returned
        /// unchanged and pos does not move.
        /// </summary>
        byte[] getNextBytes(int cnt)
        {

            if (a == null)
            {
                return t;
            }

            if (bigEndian)
            {
                for (int i = cnt - 1; i >= 0; i--)
                {
                    t[i] = (pos < a.Length) ? a[pos] : zero;
                    pos++;
                }
            }
            else
            {
                for (int i = 0; i < cnt; i++)
                {
                    t[i] = (pos < a.Length) ? a[pos] : zero;
                    pos++;
                }
            }

            return t;


        }

        /// <summary>
        /// Unlike the scalar reads, Array.Copy throws when fewer than cnt bytes remain, and nothing
        /// is padded or swapped for endianness.
        /// </summary>
        public byte[] getBytes(int cnt)
        {
            var arr = new byte[cnt];
            Array.Copy(a, pos, arr, 0, cnt);
            pos += cnt;
            return arr;
        }

        public sbyte[] getSBytes(int cnt)
        {
            var arr = new sbyte[cnt];
            // Buffer.BlockCopy copies raw bytes, so each byte is reinterpreted as a signed value
            // with the same bit pattern.
            Buffer.BlockCopy(a, pos, arr, 0, cnt);
            pos += cnt;
            return arr;
        }


        /// <summary>
        /// The index overloads move the cursor to an absolute position, and the read then advances
        /// it from there.
        /// </summary>
        public long getLong(int index)
        {
            pos = index;
            return getLong();
        }

        public long getLong()
        {
            var r = getNextBytes(8);

            return System.BitConverter.ToInt64(r, 0);
        }

        public ushort getUShort(int index)
        {
            pos = index;
            return getUShort();
        }

        public ushort getUShort()
        {
            var r = getNextBytes(2);
            return System.BitConverter.ToUInt16(r, 0);
        }

        public int getInt(int index)
        {
            pos = index;
            return getInt();
        }

        public int getInt()
        {
            var r = getNextBytes(4);
            return System.BitConverter.ToInt32(r, 0);
        }

        public uint getUInt(int index)
        {
            pos = index;
            var r = getNextBytes(4);
            return System.BitConverter.ToUInt32(r, 0);
        }

        public uint getUInt()
        {
            var r = getNextBytes(4);
            return System.BitConverter.ToUInt32(r, 0);
        }

        public short getShort(int index)
        {
            pos = index;
            return getShort();
        }

        public short getShort()
        {
            var a = getNextBytes(2);
            return System.BitConverter.ToInt16(a, 0);
        }

        public float getFloatIbm(int index)
        {
            pos = index;
            return getFloatIbm();
        }

        public float getFloatIbm()
        {

            var a = getNextBytes(4);
            // The four bytes are decoded as an IBM hexadecimal float, not IEEE 754.
            return Geometry.IbmFloat2float(a);
        }

        public float getFloat(int index)
        {
            pos = index;
            return getFloat();
        }

        public float getFloat()
        {

            var a = getNextBytes(4);
            return BitConverter.ToSingle(a, 0);
        }

        public double getDouble()
        {
            var a = getNextBytes(8);
            return BitConverter.ToDouble(a, 0);
        }

        public byte getByte()
        {
            var a = getNextBytes(1);
            return a[0];
        }

        public sbyte getSByte()
        {
            var a = getNextBytes(1);
            return (sbyte)a[0];
        }




        public void skip(int numbytes)
        {
            pos += numbytes;
        }

        public bool atEnd()
        {
            // True only when pos equals the array length exactly.
            return pos == a.Length;
        }
    }
}

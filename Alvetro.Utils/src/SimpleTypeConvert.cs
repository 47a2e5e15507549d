/*
 * Copies between byte arrays and int, short or char arrays by reinterpreting pinned memory, so
 * values keep the machine's native byte order. Each byte-to-value method has a mirror going the
 * other way, and string2Bytes uses Char2ByteArr to get a string's UTF-16 bytes before re-encoding
 * them as UTF-8.
 */
using System;
using System.Text;

namespace Alvetro.Utils
{
    public class SimpleTypeConvert
    {
        /// <summary>
        /// Copies nIntCount ints at 4 bytes each, so bArr must hold at least 4 * nIntCount bytes
        /// and iArr at least nIntCount ints; the pointer copies are not bounds-checked.
        /// </summary>
        public static unsafe void Byte2IntArr(byte[] bArr, int[] iArr, int nIntCount)
        {
            fixed (byte* pbsrc = bArr)
            fixed (int* ptdest1 = iArr)
            {
                int* psrc = (int*)pbsrc;
                int* pdest = ptdest1;
                for (int ni = 0; ni < nIntCount; ni++)
                {
                    *pdest = *psrc;
                    pdest++;
                    psrc++;
                }
            }
        }
        /// <summary>
        /// Reverse of Byte2IntArr with the same size rules: nIntCount 3 fills bytes 0 to 11 of
        /// bArr.
        /// </summary>
        public static unsafe void Int2ByteArr(byte[] bArr, int[] iArr, int nIntCount)
        {
            fixed (int* pbsrc = iArr)
            fixed (byte* ptdest1 = bArr)
            {
                int* psrc = pbsrc;
                int* pdest = (int*)ptdest1;
                for (int ni = 0; ni < nIntCount; ni++)
                {
                    *pdest = *psrc;
                    pdest++;
                    psrc++;
                }
            }
        }
        /// <summary>
        /// Short version of Byte2IntArr: nCount values of 2 bytes each, so bArr needs at least 2 *
        /// nCount bytes.
        /// </summary>
        public static unsafe void Byte2ShortArr(byte[] bArr, short[] iArr, int nCount)
        {
            fixed (byte* pbsrc = bArr)
            fixed (short* ptdest1 = iArr)
            {
                short* psrc = (short*)pbsrc;
                short* pdest = ptdest1;
                for (int ni = 0; ni < nCount; ni++)
                {
                    *pdest = *psrc;
                    pdest++;
                    psrc++;
                }
            }
        }
        public static unsafe void Short2ByteArr(byte[] bArr, short[] iArr, int nCount)
        {
            fixed (short* pbsrc = iArr)
            fixed (byte* ptdest1 = bArr)
            {
                short* psrc = pbsrc;
                short* pdest = (short*)ptdest1;
                for (int ni = 0; ni < nCount; ni++)
                {
                    *pdest = *psrc;
                    pdest++;
                    psrc++;
                }
            }
        }

        public static byte[] string2Bytes(string str)
        {
            char[] bs = str.ToCharArray();
            byte[] arr2 = new byte[bs.Length * sizeof(char)];
            SimpleTypeConvert.Char2ByteArr(arr2, bs, arr2.Length);
            // The char bytes are read as UTF-16 little-endian and re-encoded, so "A" shrinks from
            // 2 bytes to 1 while "é" stays at 2.
            arr2 = Encoding.Convert(Encoding.Unicode, Encoding.UTF8, arr2);
            return arr2;
        }

        public static unsafe void Byte2CharArr(char[] bArr, byte[] iArr, int nChars)
        {
            fixed (byte* pbsrc = iArr)
            fixed (char* ptdest1 = bArr)
            {
                char* psrc = (char*)pbsrc;
                char* pdest = ptdest1;
                // The loop steps by 2, so nChars works as a byte count: nChars 6 copies 3 chars,
                // and an odd count such as 5 also copies 3.
                for (int ni = 0; ni < nChars; ni += 2)
                {
                    *pdest = *psrc;
                    pdest++;
                    psrc++;
                }
            }
        }
        public static unsafe void Char2ByteArr(byte[] bArr, char[] iArr, int nChars)
        {
            fixed (char* pbsrc = iArr)
            fixed (byte* ptdest1 = bArr)
            {
                char* psrc = pbsrc;
                char* pdest = (char*)ptdest1;
                // Same byte-count stepping as Byte2CharArr; string2Bytes passes the byte length,
                // so it copies every char of the string.
                for (int ni = 0; ni < nChars; ni += 2)
                {
                    *pdest = *psrc;
                    pdest++;
                    psrc++;
                }
            }
        }
    }
}

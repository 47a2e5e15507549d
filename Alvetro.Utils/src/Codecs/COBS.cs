/*
 * Frames bytes with consistent overhead byte stuffing. Encode replaces every 0x00 with the
 * distance to the next zero, then adds a leading code byte and a trailing 0x00 delimiter. Decode
 * walks that chain of distances back to zeros and strips the two added bytes. ZeroIndices gives
 * Encode the zero positions in ascending order.
 */
using System;
using System.Collections.Generic;

namespace Alvetro.Utils.Codecs
{
    public static class COBS
    {
        public static byte[] Encode(byte[] input)
        {
            var extended = new byte[input.Length + 2];
            Buffer.BlockCopy(input, 0, extended, 1, input.Length);

            extended[0] = 0xFF; //add sentinel byte at start
            extended[input.Length + 1] = 0x00; //and a 0x00 byte delimiter on the end
            
            var zeroes = ZeroIndices(extended);

            // Example: input 11 00 22 becomes FF 11 00 22 00, with zeros at 2 and 4. Position 2
            // gets 4-2=2, then position 0 gets 2, giving 02 11 02 22 00.
            for (int i = 1; i < zeroes.Count; i++) //don't start at 0. 
            {
                //Replace delimiter with relative distance to the next delimiter.
                if (zeroes[i] - zeroes[i - 1] > 255)
                    throw new ArgumentException("Input contains a run of 255 or more non-zero bytes.", nameof(input));
                // Copies only the first byte of the int, which is its low byte on little-endian
                // platforms; the check above bounds the distance to 255.
                Buffer.BlockCopy(BitConverter.GetBytes(zeroes[i] - zeroes[i - 1]), 0, extended, zeroes[i - 1], 1);
            }

            if (zeroes[0] > 255)
                throw new ArgumentException("Input contains a run of 255 or more non-zero bytes.", nameof(input));
            var first = BitConverter.GetBytes(zeroes[0]);
            extended[0] = first[0];

            return extended;
        }

        public static byte[] Decode(byte[] encodedInput)
        {
            int length = encodedInput.Length;
            // Over 257 bytes means more than 255 payload bytes plus the code byte and the
            // delimiter.
            if (length > 257)
            {
                Console.WriteLine("Input Data too long");
                return null;
            }

            var extended = new byte[length];
            Buffer.BlockCopy(encodedInput, 0, extended, 0, length);

            var result = new byte[length - 2];
            int ptr = 0;
            try
            {
                // Each code byte is the offset to the next one. It is overwritten with 0x00 to
                // restore the original zero, and the walk stops at the trailing delimiter. An
                // offset past the buffer throws, which the catch turns into null.
                while (true)
                {
                    int next_ptr = extended[ptr] + ptr;
                    extended[ptr] = 0x00;
                    if (extended[next_ptr] == 0 || next_ptr > 256) break;
                    ptr = next_ptr;
                }
            }
            catch (Exception)
            {
                return null;
            }

            Buffer.BlockCopy(extended, 1, result, 0, length - 2);
            return result;
        }

        static List<int> ZeroIndices(byte[] inputData)
        {
            var result = new List<int>();
            for (int i = 0; i < inputData.Length; i++)
            {
                if (inputData[i] == 0x00)
                {
                    result.Add(i);
                }
            }
            return result;
        }
    }
}

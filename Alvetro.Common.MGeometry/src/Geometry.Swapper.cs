/*
 * Wraps a BinaryReader and, when swap is set, reads multi-byte integers with their byte order
 * reversed. Single bytes are passed through unchanged.
 */
using System;
using System.IO;

namespace Alvetro.Common.MGeometry
{
    public class Swapper
    {
        private bool swap;
        public BinaryReader br;

        public Swapper(BinaryReader br, bool swap)
        {
            this.swap = swap;
            this.br = br;
        }

        public Int32 ReadInt32()
        {
            if (!swap)
                return br.ReadInt32();

            // Assembles the value with the first byte read as the most significant, which is
            // big-endian order.
            return (((((br.ReadByte() << 8) | br.ReadByte())
                << 8) | br.ReadByte()) << 8) | br.ReadByte();
        }

        public Int16 ReadInt16()
        {

            if (!swap)
                return br.ReadInt16();

            // Reversing the two bytes before BitConverter gives the swapped order for a 16-bit
            // value.
            var b = br.ReadBytes(2);
            Array.Reverse(b);
            return BitConverter.ToInt16(b, 0);
        }

        public SByte ReadSByte()
        {
            return br.ReadSByte();
        }

        public Byte ReadByte()
        {
            return br.ReadByte();
        }
    }
}

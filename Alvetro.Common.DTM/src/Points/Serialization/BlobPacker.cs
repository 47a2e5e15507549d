/*
 * Abstract base for converting between lists of DatabaseRecord points and byte blobs. It holds the
 * attribute header that subclasses give to decoded points, the block-level and per-point flag
 * bits, and the packing of scan and beam indices into one 32-bit value.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.BasicStructure;

namespace Alvetro.Common.DTM.Points.Serialization
{
    public abstract class BlobPacker
    {
        public readonly AttributesInfo header;
        protected const ushort BLOCK_BEAM_FLAGS =  0x10;
        protected const ushort BLOCK_BEAM_NE_ID =  0x2;
        public const byte BLOCK_FLAGS_DELETED = 0x1;
        public const byte BLOCK_FLAGS_NEFILTERED = 0x2;
        public abstract byte[] points2blob(List<DatabaseRecord> pts, int N);
        public abstract List<DatabaseRecord> blob2points(byte[] data, int fileID, int blockID);
        protected BlobPacker(AttributesInfo header)
        {
            this.header = header;
        }
        /// <summary>
        /// Puts the scan index above a 14-bit beam index; e.g. scan 3, beam 5 gives (3&lt;&lt;14)|5
        /// = 49157. Beam indices must stay within 0..16383 to read back unchanged.
        /// </summary>
        protected static UInt32 scanbeammask(DatabaseRecord p)
        {
            return (UInt32)((p.scanIndex << 14) | p.beamIndex);
        }

        /// <summary>
        /// Byte size of the flag word that starts every blob, before the point records.
        /// </summary>
        protected static int FLAGS = 2;
        protected static int FORMAT = 4;
    }
}

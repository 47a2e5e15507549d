/*
 * Reads and writes the blob layout used before revision 7: a 2-byte flag word, then one fixed-size
 * record per point. Each record holds E, N and depth as 32-bit integers, then optionally a 4-byte
 * packed scan/beam ID, then optionally a 1-byte flag byte. The writer first scans the points to
 * decide which optional fields exist, so every record in a blob has the same size. The reader gets
 * the record size and the point count from the flag word alone.
 */
using Alvetro.Common.BasicStructure;
using System;
using System.Collections.Generic;


namespace Alvetro.Common.DTM.Points.Serialization
{
    /// <summary>
    /// Sends both directions to the static pre-revision-7 routines; the header goes to the reader
    /// so decoded points can share one attribute buffer.
    /// </summary>
    class BlobPackerV1 : BlobPacker
    {
        public BlobPackerV1(AttributesInfo header):base(header)
        {
        }

        public override byte[] points2blob(List<DatabaseRecord> pts, int N)
        {
            return writeToPreDB7(pts, N);
        }

        public override List<DatabaseRecord> blob2points(byte[] data, int fileID, int blockID)
        {
            return readFromPreDB7(data, fileID, blockID, header);
        }

        private unsafe static List<DatabaseRecord> readFromPreDB7(byte[] data, int fileID, int blockID, AttributesInfo header)
        {
            // A blob too short to hold the flag word yields null, not an empty list.
            if (data.Length < 2)
            {
                return null;
            }
            List<DatabaseRecord> q = null;
            fixed (byte* pdata = data)
            {
                var flags = *((ushort*)pdata);
                var dAdr = (int*)(pdata + 2);
                // Base record is three 4-byte ints; e.g. with both flags set a record is 12+1+4 =
                // 17 bytes.
                int itemsize = 12;
                if ((flags & BLOCK_BEAM_FLAGS) != 0)
                {
                    itemsize += 1;
                }
                if ((flags & BLOCK_BEAM_NE_ID) != 0)
                {
                    itemsize += 4;
                }
                // Bytes that do not fill a whole record are ignored; e.g. a 60-byte blob with
                // 17-byte records gives (60-2)/17 = 3 points.
                int count = (data.Length-2) / itemsize;
                q = new List<DatabaseRecord>(count);
                // One attribute buffer sized for the whole blob; each point refers to its slot by
                // index j.
                AttributesBuffer attBuffer = new AttributesBuffer(count, header);
                for (int j = 0; j < count; j++)
                {
                    // Stored integers are multiplied by 0.01; e.g. 12345 becomes 123.45.
                    double E_cm = (*dAdr) * 0.01;
                    dAdr++;
                    double N_cm = (*dAdr) * 0.01;
                    dAdr++;
                    double Depth_cm = (*dAdr) * 0.01;
                    dAdr++;
                    DatabaseRecord point = new DatabaseRecord(E_cm, N_cm, Depth_cm, attBuffer, j);

                    point.blobIndex = j;
                    point.sourceID = fileID;
                    point.blobID = blockID;

                    q.Add(point);
                    // Reads must follow the writer's field order (coordinates, scan/beam ID, flag
                    // byte); reading these in another order would misalign every later record.
                    if ((flags & BLOCK_BEAM_NE_ID) != 0)
                    {
                        uint t = *((uint*)(dAdr));
                        // Reverses scanbeammask: upper 18 bits give the scan, lower 14 bits the
                        // beam; e.g. 49157 gives scan 3, beam 5.
                        int scanIndex = (int)(t >> 14);
                        int beamIndex = (int)(t & 0x3fff);
                        point.scanIndex = scanIndex;
                        point.beamIndex = beamIndex;
                        dAdr++; // as long
                    }
                    if ((flags & BLOCK_BEAM_FLAGS) != 0)
                    {
                        byte bflags = *((byte*)dAdr);
                        if ((bflags & BLOCK_FLAGS_DELETED) != 0)
                        {
                            point.deleted = true;
                        }
                        if ((bflags & BLOCK_FLAGS_NEFILTERED) != 0)
                        {
                            point.ne_filtered = true;
                        }
                        // Moves the pointer by a single byte, so the following ints are read from
                        // unaligned addresses.
                        dAdr = ((int*)(((byte*)dAdr) + 1)); // as byte
                    }
                }
            }
            return q;
        }

        private unsafe static byte[] writeToPreDB7(List<DatabaseRecord> pts, int N)
        {
            // First pass over the first N points: if any one needs flags or a scan/beam ID, every
            // record in the blob gets that field.
            bool anyflags = false;
            bool anyScanBeam = false;
            for (int i = 0; i < N; i++)
            {
                var p = pts[i];
                if (p.ne_filtered || p.deleted)
                {
                    anyflags = true;
                }
                if (p.hasExternalID)
                {
                    anyScanBeam = true;
                }
            }
            int itemsize = 12;
            if (anyflags)
            {
                itemsize++;
            }
            if (anyScanBeam)
            {
                itemsize += 4;
            }
            // N records plus the flag word; e.g. N=10 with only scan/beam IDs gives 16*10+2 = 162
            // bytes. Only pts[0..N-1] are written, so N must not exceed pts.Count.
            byte[] buffer = new byte[itemsize * N + FLAGS];

            fixed (byte* pbuffer = buffer)
            {
                *((short*)pbuffer) = 0;
                // The flag word tells the reader which optional fields each record carries.
                if (anyflags)
                {
                    *((ushort*)pbuffer) |= BLOCK_BEAM_FLAGS;
                }
                if (anyScanBeam)
                {
                    *((ushort*)pbuffer) |= BLOCK_BEAM_NE_ID;
                }
                int* dAdr = (int*)(pbuffer + FLAGS);
                for (int i = 0; i < N; i++)
                {
                    DatabaseRecord p = pts[i];
                    *dAdr = p.E_cm_asInteger;
                    dAdr++;
                    *dAdr = p.N_cm_asInteger;
                    dAdr++;
                    *dAdr = p.Depth_cm_asInteger;
                    dAdr++;
                    // Once any point has an external ID, every point gets this field, filled from
                    // its own scan and beam indices.
                    if (anyScanBeam)
                    {
                        *((UInt32*)dAdr) = scanbeammask(p);
                        dAdr++;
                    }
                    if (anyflags)
                    {
                        // Bits match BLOCK_FLAGS_DELETED and BLOCK_FLAGS_NEFILTERED, which the
                        // reader tests.
                        byte v = 0;
                        if (p.deleted)
                        {
                            v |= BLOCK_FLAGS_DELETED;
                        }
                        if (p.ne_filtered)
                        {
                            v |= BLOCK_FLAGS_NEFILTERED;
                        }
                        *((byte*)dAdr) = v;
                        dAdr = (int*)( (byte*)(dAdr)+1);
                    }
                }
            }
            return buffer;
        }
    }
}

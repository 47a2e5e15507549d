/*
 * Packs a list of DatabaseRecord points into a byte array and unpacks such arrays back into
 * points. Each blob uses either a compact float layout or a full double layout. The public
 * points2blob and blob2points overrides forward to static unsafe workers and pass along the header
 * given to the constructor. When packing, the first N points are scanned for flags and external
 * IDs, and the centimetre extents of the list pick the layout. A layout-specific writer then fills
 * the point records, and afterwards the flag word and format code are written into the blob
 * header. When loading, the format code picks the float or double reader, and the flag word tells
 * that reader which optional fields each record carries, in the order coordinates, 4-byte ID,
 * 1-byte flags.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.DTM.Points.Serialization
{
    /// <summary>
    /// Blob layout: a 16-bit flag word at offset 0, an int format code at offset FLAGS, a base
    /// point in the float layout only, then fixed-size point records packed back to back with no
    /// padding. Every record in one blob has the same size, because the optional fields are
    /// switched on for the whole blob, not per point.
    /// </summary>
    public class BlobPackerV2 : BlobPacker
    {
        /// <summary>
        /// Format codes stored in the blob header. The loader compares against these same values,
        /// so changing them would make blobs written with the old values load as null.
        /// </summary>
        const int FLOAT = 0;
        const int DOUBLE = 1;
        /// <summary>
        /// Byte size of the float-layout base point (three Int32 centimetre values). It is also the
        /// size of a float record's three 4-byte coordinates, which is why it seeds pointsize in
        /// both the float writer and the float reader.
        /// </summary>
        const int BASEPOINT_INT = 12;

        public BlobPackerV2(AttributesInfo header) : base(header) { }

        /// <summary>
        /// Only the first N entries of pts are written, so N must not exceed pts.Count.
        /// </summary>
        public override byte[] points2blob(List<DatabaseRecord> pts, int N)
        {
            return unsafe_points2blob(pts, N, header);
        }

        /// <summary>
        /// fileID and blockID are not read from the blob; they are stamped onto every returned
        /// point as sourceID and blobID. Returns null when the blob is too short or its format code
        /// is neither FLOAT nor DOUBLE.
        /// </summary>
        public override List<DatabaseRecord> blob2points(byte[] data, int fileID, int blockID)
        {
            return unsafe_blob2points(data, fileID, blockID, header);
        }


        static unsafe byte[] unsafe_points2blob(List<DatabaseRecord> pts, int N, AttributesInfo header)
        {
            // These two scans look only at the first N points. If a single point is deleted,
            // ne_filtered or has an external ID, every record in the blob gets the matching
            // optional field.
            bool anyFlagNotZero = false;
            bool anyExternalID = false;

            for (int i = 0; i < N; i++)
            {
                DatabaseRecord dbr = pts[i];
                if (dbr.ne_filtered || dbr.deleted) { anyFlagNotZero = true; }
                if (dbr.hasExternalID) { anyExternalID = true; }
            }
            int Nmin, Nmax, Emin, Emax, depthMin, depthMax;
            // Extents are taken over the whole list, not only the first N points, and the depth
            // extent plays no part in the layout choice below.
            FindMaxMin(pts, out Nmax, out Nmin, out Emax, out Emin, out depthMax, out depthMin);

            int ConvertToSingle = FLOAT;
            // Spans are in whole centimetres. E values of 500.0, 500.1 and 500.2 m give
            // 50000..50020, a span of 20 ≤ 38, so floats are used. E values of 500, 501 and 502 m
            // give a span of 200, so doubles are used.
            if (Math.Max(Nmax - Nmin, Emax - Emin) <= 38)
            {
                ConvertToSingle = FLOAT;
            }
            else
            {
                ConvertToSingle = DOUBLE;
            }

            byte[] blob = null;
            if (ConvertToSingle == FLOAT)
            {
                blob = createBlobFloat(anyFlagNotZero, anyExternalID, pts, N, Emin, Nmin, depthMin, header);
            }
            if (ConvertToSingle == DOUBLE)
            {
                blob = createBlobDouble(anyFlagNotZero, anyExternalID, pts, N);
            }

            // The writers leave the header bytes zero. The flag word at offset 0 and the format
            // code at offset FLAGS are filled in here, once the blob exists.
            fixed (byte* blobPointer = blob)
            {
                *(Int16*)blobPointer = 0;
                // Bit 16 tells the reader that every record ends with a flag byte, and bit 2 that
                // every record carries a 4-byte external ID. The readers recompute the record size
                // from these two bits, so they must match what the writer actually emitted.
                if (anyFlagNotZero) *(UInt16*)blobPointer |= 0b0001_0000; //16
                if (anyExternalID) *(UInt16*)blobPointer |= 0b0000_0010; //2
                *(int*)(blobPointer + FLAGS) = ConvertToSingle;
            }
            return blob;
        }

        private static void verifyThatLoadingGetsTheSameSetOfPoints(List<DatabaseRecord> savedPoints, byte[] savedBlob, AttributesInfo header)
        {
            var savedAfterSaving = unsafe_blob2points(savedBlob, 0, 0, header);
            if (savedAfterSaving.Count != savedPoints.Count) return;
            //asserted: saves has same lenght.
            double maxDist = 0;
            for (int i = 0; i < savedAfterSaving.Count; i++)
            {
                int eDiff = savedAfterSaving[i].E_cm_asInteger - savedPoints[i].E_cm_asInteger;
                int nDiff = savedAfterSaving[i].N_cm_asInteger - savedPoints[i].N_cm_asInteger;
                if (eDiff != 0 || nDiff != 0) //eDiff/nDiff ranges between 0-99 depending on individual point's offset from base point (Emin,Nmin).
                {
                    return;
                }
                //asserted: En/Nm_cm are equal for point sets, comparing X and Y should be save now.
                EVector3D v1 = savedAfterSaving[i].ToEVector3D_m();//<- import to notice that X,Y are returned in m, not cm!
                EVector3D v2 = savedPoints[i].ToEVector3D_m();//<- import to notice that X,Y are returned in m, not cm!
                double dist = v1.SquaredDistance(v2);
                maxDist = (dist > maxDist) ? dist : maxDist;
            }
            double maxError = Temp.getDouble("saveloaderror_m2", 0);
            if (maxDist > maxError)
            {
                Temp.setDouble("saveloaderror_m2", maxDist);
            }
        }
        /// <summary>
        /// Writes a base point made from the minimum E, N and depth centimetre values, then each
        /// point as three float offsets from it, so the stored floats stay small. The size is FLAGS
        /// + FORMAT + 12 + N × (12, plus 4 with IDs, plus 1 with flags). The test expecting 69
        /// bytes for three points with both extras takes FLAGS + FORMAT as 6: 6 + 12 + 3 × 17.
        /// </summary>
        static unsafe byte[] createBlobFloat(bool flags, bool neID, List<DatabaseRecord> pts, int N, int Emin, int Nmin, int depthMin, AttributesInfo header)
        {

            // The minima are centimetre integers, so scaling by 0.01 gives metres. The base
            // point's own centimetre integers are what go into the header, and the reader scales
            // them back by 0.01.
            DatabaseRecord dummy_basepoint = new DatabaseRecord(Emin * 0.01, Nmin * 0.01, depthMin * 0.01, new AttributesBuffer(1, header), 0);
            int pointsize = BASEPOINT_INT;
            if (flags) pointsize++;
            if (neID) pointsize += 4;
            byte[] blob = new byte[BlobPacker.FLAGS + BlobPacker.FORMAT + BASEPOINT_INT + pointsize * N];
            fixed (byte* blobPointer = blob)
            {
                *(Int32*)(blobPointer + FLAGS + FORMAT) = dummy_basepoint.E_cm_asInteger;
                *(Int32*)(blobPointer + FLAGS + FORMAT + 4) = dummy_basepoint.N_cm_asInteger;
                *(Int32*)(blobPointer + FLAGS + FORMAT + 8) = dummy_basepoint.Depth_cm_asInteger;
                // Records start right after the 12-byte base point.
                float* pointPointer = (float*)(blobPointer + FLAGS + FORMAT + BASEPOINT_INT);
                for (int i = 0; i < N; i++)
                {
                    DatabaseRecord point = pts[i];
                    /* convert from double (8bytes) to single precision floating point (4 bytes)
                     * this also because Marshal.Copy only copies byte[], not single[] :-( */
                    float x = (float)(point.X - dummy_basepoint.X);
                    *pointPointer = x;
                    pointPointer++;
                    float y = (float)(point.Y - dummy_basepoint.Y);
                    *pointPointer = y;
                    pointPointer++;
                    float z = (float)(point.Z - dummy_basepoint.Z);
                    *pointPointer = z;
                    pointPointer++;
                    // The ID goes after the three coordinates and before the flag byte, which is
                    // the order the reader expects.
                    if (neID)
                    {
                        *(Int32*)pointPointer = (int)(BlobPacker.scanbeammask(point));//databaserecord.scanbeammask!
                        // Advancing a float pointer by one moves exactly the 4 bytes of the Int32
                        // just written.
                        pointPointer++;
                    }
                    if (flags)
                    {
                        // Bit 1 marks deleted and bit 2 marks ne_filtered; the readers test the
                        // same bits.
                        byte flags_as_byte = 0;
                        if (point.deleted) flags_as_byte |= 0b0000_0001;
                        if (point.ne_filtered) flags_as_byte |= 0b0000_0010;
                        *(byte*)pointPointer = flags_as_byte;
                        // Stepping by a single byte keeps records packed back to back, so later
                        // floats may start at any byte offset.
                        pointPointer = (float*)(((byte*)pointPointer) + 1); //<-dangerous thing to do let me know it you find any bugs related to writing outside boundaries etc. 
                        //The simple test of writing/reading back points and asserting (X,Y,Z) is not equal
                    }
                }
            }
            return blob;
        }

        /// <summary>
        /// Writes full double coordinates with no base point. The size is FLAGS + FORMAT + N × (24,
        /// plus 4 with IDs, plus 1 with flags), so three points with both extras take 93 bytes in
        /// the tests.
        /// </summary>
        static unsafe byte[] createBlobDouble(bool flags, bool neID, List<DatabaseRecord> pts, int N)
        {
            int pointsize = 8 * 3;
            if (flags) pointsize++;
            if (neID) pointsize += 4;
            byte[] blob = new byte[(pointsize) * N + BlobPacker.FLAGS + BlobPacker.FORMAT];
            fixed (byte* blobPointer = blob)
            {
                // Double records start right after the header fields; there is no base point in
                // this layout.
                double* pointPointer = (double*)(blobPointer + FLAGS + FORMAT);
                for (int i = 0; i < N; i++)
                {
                    DatabaseRecord point = pts[i];
                    *pointPointer = point.X;
                    pointPointer++;
                    *pointPointer = point.Y;
                    pointPointer++;
                    *pointPointer = point.Z;
                    pointPointer++;
                    if (neID)
                    {
                        *(Int32*)(pointPointer) = (point.scanIndex << 14) | point.beamIndex;
                        // The 4-byte ID is half a double, so the pointer is moved in bytes rather
                        // than by one double.
                        pointPointer = (double*)(((byte*)pointPointer) + 4); //<-dangerous thing to do let me know it you find any bugs related to writing outside boundaries etc. 
                    }
                    if (flags)
                    {
                        byte flagsasbyte = 0;
                        if (point.deleted) flagsasbyte |= 0b0000_0001;
                        if (point.ne_filtered) flagsasbyte |= 0b0000_0010;
                        *(byte*)pointPointer = flagsasbyte;
                        pointPointer = (double*)(((byte*)pointPointer) + 1); //<-dangerous thing to do let me know it you find any bugs related to writing outside boundaries etc. 
                    }
                }
            }
            return blob;
        }

        /// <summary>
        /// Each minimum starts at Int32.MaxValue and each maximum at Int32.MinValue, so the first
        /// point sets all six. For an empty list, those sentinel values come back unchanged.
        /// </summary>
        static void FindMaxMin(List<DatabaseRecord> pts, out int Nmax, out int Nmin, out int Emax, out int Emin, out int depthMax, out int depthMin)
        {
            Nmax = Int32.MinValue;
            Nmin = Int32.MaxValue;
            Emax = Int32.MinValue;
            Emin = Int32.MaxValue;
            depthMin = Int32.MaxValue;
            depthMax = Int32.MinValue;

            for (int i = 0; i < pts.Count; i++)
            {
                if (pts[i].N_cm_asInteger < Nmin) Nmin = pts[i].N_cm_asInteger;
                if (pts[i].N_cm_asInteger > Nmax) Nmax = pts[i].N_cm_asInteger;
                if (pts[i].E_cm_asInteger < Emin) Emin = pts[i].E_cm_asInteger;
                if (pts[i].E_cm_asInteger > Emax) Emax = pts[i].E_cm_asInteger;
                if (pts[i].Depth_cm_asInteger < depthMin) depthMin = pts[i].Depth_cm_asInteger;
                if (pts[i].Depth_cm_asInteger > depthMax) depthMax = pts[i].Depth_cm_asInteger;
            }
        }

        /// <summary>
        /// Reads the flag word at offset 0 and the int format code at offset FLAGS, then hands the
        /// pinned pointer and the length to the matching reader. A blob shorter than the two header
        /// fields, or one with an unknown format code, yields null.
        /// </summary>
        static unsafe List<DatabaseRecord> unsafe_blob2points(byte[] data, int fileID, int blockID, AttributesInfo header)
        {
            if (data.Length < BlobPacker.FLAGS + BlobPacker.FORMAT) return null;

            fixed (byte* startptr = data)
            {
                UInt16 flag = *(UInt16*)startptr;
                int format = *(int*)(startptr + FLAGS);
                if (format == FLOAT)
                {
                    return blob2points_float(data.Length, startptr, flag, fileID, blockID, header);
                }

                if (format == DOUBLE)
                {
                    return blob2points_double(data.Length, startptr, flag, fileID, blockID, header);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns read only (!!!) points. I.e. AttributesBuffer is read only.
        /// </summary>
        internal static unsafe List<DatabaseRecord> blob2points_float(int dataLength, byte* blob, UInt16 items, int fileID, int blockID, AttributesInfo header)
        {
            // Besides the header fields, a float blob needs the 12-byte base point; shorter input
            // returns null.
            if (dataLength < BlobPacker.FLAGS + BlobPacker.FORMAT + BASEPOINT_INT) return null;
            int E = *(Int32*)(blob + FLAGS + FORMAT);
            int N = *(Int32*)(blob + FLAGS + FORMAT + 4);
            int D = *(Int32*)(blob + FLAGS + FORMAT + 8);
            // Rebuilds the base point in metres from the stored centimetre integers, undoing the
            // writer's 0.01 scaling.
            DatabaseRecord basepoint = new DatabaseRecord((double)E * 0.01, (double)N * 0.01, (double)D * 0.01, new AttributesBuffer(1, header), 0);

            int pointsize = BASEPOINT_INT;

            // items is the header flag word: bit 2 means external IDs and bit 16 means flag bytes.
            // Each adds to the record size exactly as it did in the writer.
            bool hasNEID = (items & 0b0000_0000_0000_0010) == 0b0000_0000_0000_0010;
            bool hasDeletedFlags = (items & 0b0000_0000_0001_0000) == 0b0000_0000_0001_0000;
            if (hasDeletedFlags) pointsize++;
            if (hasNEID) pointsize += 4;
            int blockHeaderSize = BASEPOINT_INT + BlobPacker.FORMAT;
            // Integer division drops a trailing partial record. With IDs and flags a record is 17
            // bytes, so if FLAGS + FORMAT is 6, a 69-byte blob gives (69 − 6 − 12) / 17 = 3
            // points.
            int N_InBlob = (dataLength - BlobPacker.FLAGS - blockHeaderSize) / pointsize;

            List<DatabaseRecord> ptslist = new List<DatabaseRecord>(N_InBlob);

            float* pointPointer = (float*)(blob + FLAGS + FORMAT + BASEPOINT_INT);
            // One attribute buffer sized for all points is shared, and each point addresses it by
            // its index i.
            AttributesBuffer ReadOnlyBuffer = new AttributesBuffer(N_InBlob, header);

            for (int i = 0; i < N_InBlob; i++)
            {
                float pointx = *pointPointer;
                pointPointer++;
                float pointy = *pointPointer;
                pointPointer++;
                float pointz = *pointPointer;
                pointPointer++;

                // The float offsets are widened and added to the base point, so X, Y and Z come
                // back as doubles but carry only the float precision of the offset.
                double X = pointx + basepoint.X;
                double Y = pointy + basepoint.Y;
                double Z = pointz + basepoint.Z;
                DatabaseRecord point = new DatabaseRecord(X, Y, Z, ReadOnlyBuffer, i);
                // blobIndex, sourceID and blobID tie the point to its slot in this blob and to the
                // caller's file and block IDs.
                point.blobIndex = i;
                point.sourceID = fileID;
                point.blobID = blockID;

                ptslist.Add(point);

                if (hasNEID)
                {
                    uint EI = *(UInt32*)(pointPointer);
                    // The upper bits give scanIndex and the low 14 bits give beamIndex, so 665544
                    // splits into 40 and 10184.
                    int scanIndex = (int)((EI) >> 14);
                    int beamIndex = (int)(EI & 0b0000_0000_0000_0000_0011_1111_1111_1111);
                    point.scanIndex = scanIndex;
                    point.beamIndex = beamIndex;
                    //I use non unsigned data in DatabaseRecord, so store values in 32 bit (int):
                    pointPointer++; //<-dangerous thing to do let me know it you find any bugs related to writing outside boundaries etc. 
                }
                if (hasDeletedFlags)
                {
                    byte flags_as_byte = *(byte*)pointPointer;
                    // Bit 1 sets deleted and bit 2 sets ne_filtered; clear bits leave whatever
                    // values the constructor gave.
                    if ((flags_as_byte & 0b0000_0001) == 0b0000_0001) point.deleted = true;
                    if ((flags_as_byte & 0b0000_0010) == 0b0000_0010) point.ne_filtered = true;
                    pointPointer = (float*)(((byte*)pointPointer) + 1); //<-dangerous thing to do let me know it you find any bugs related to writing outside boundaries etc. 
                }
            }
            return ptslist;
        }

        /// <summary>
        /// Returns read only (!!!) points. I.e. AttributesBuffer is read only.
        /// </summary>
        internal static unsafe List<DatabaseRecord> blob2points_double(int dataLength, byte* blob, UInt16 blockFlag, int fileID, int blockID, AttributesInfo header)
        {
            // Double records have no base point, so the header is only FLAGS + FORMAT and each
            // record starts at 24 bytes.
            int pointsize = 24;

            bool hasNEID = (blockFlag & 0b0000_0000_0000_0010) == 0b0000_0000_0000_0010;
            bool hasDeletedFlags = (blockFlag & 0b0000_0000_0001_0000) == 0b0000_0000_0001_0000;
            if (hasDeletedFlags) pointsize++;
            if (hasNEID) pointsize += 4;
            int blockHeaderSize = BlobPacker.FORMAT;
            // With IDs and flags a record is 29 bytes, so a 93-byte blob holds (93 − FLAGS −
            // FORMAT) / 29 points, which is 3 if the header fields take 6 bytes.
            int N = (dataLength - BlobPacker.FLAGS - blockHeaderSize) / pointsize;

            List<DatabaseRecord> ptslist = new List<DatabaseRecord>(N);
            double* pointPointer = (double*)(blob + FLAGS + FORMAT);
            AttributesBuffer ReadOnlyBuffer = new AttributesBuffer(N, header);

            for (int i = 0; i < N; i++)
            {
                double x = *pointPointer;
                pointPointer++;
                double y = *pointPointer;
                pointPointer++;
                double z = *pointPointer;
                pointPointer++;
                DatabaseRecord point = new DatabaseRecord(x, y, z, ReadOnlyBuffer, i);
                point.blobIndex = i;
                point.sourceID = fileID;
                point.blobID = blockID;
                ptslist.Add(point);
                if (hasNEID)
                {
                    // The ID is read unsigned so the right shift brings in zeros. The pointer then
                    // moves 4 bytes, since the ID is half a double.
                    UInt32 EI = *(UInt32*)(pointPointer);
                    int scanIndex = (int)((EI) >> 14);
                    int beamIndex = (int)(EI & 0b0000_0000_0000_0000_0011_1111_1111_1111);
                    point.scanIndex = scanIndex;
                    point.beamIndex = beamIndex;
                    pointPointer = (double*)(((byte*)pointPointer) + 4);
                }
                if (hasDeletedFlags)
                {
                    byte flags_as_byte = *(byte*)pointPointer;
                    if ((flags_as_byte & 0b0000_0001) == 0b0000_0001) point.deleted = true;
                    if ((flags_as_byte & 0b0000_0010) == 0b0000_0010) point.ne_filtered = true;
                    pointPointer = (double*)(((byte*)pointPointer) + 1);
                }
            }


            return ptslist;
        }


    }
}

/*
 * Lays point records out in one byte blob and reads them back into records that share one
 * attribute buffer. GetByteSize gives the exact blob length. Serialize fills a 26-byte header and
 * then writes each record's fixed part and its float, int, double and byte attribute blocks
 * through raw pointers. Deserialize checks the header against the blob length and reconciles the
 * caller's AttributesInfo through ValidateAndUpdateHeader. It then rebuilds records in blob order,
 * each tied to the shared buffer by its index. The two methods must keep their field order in
 * step, or fields are read at wrong offsets.
 */
using System;
using System.Collections.Generic;

namespace Alvetro.Common.BasicStructure
{
    public static unsafe class DatabaseRecordBinarySerialization
    {        
        /// <summary>
        /// Format value Serialize writes as the first int of the header, right after the leading
        /// ushort.
        /// </summary>
        public const int V4 = 4;               
        /// <summary>
        /// Byte widths of the serialized primitives; each equals the C# sizeof of its type, and
        /// bool is one byte when written through a bool pointer.
        /// </summary>
        public const int SIZE_OF_BOOL = 1;
        public const int SIZE_OF_BYTE = 1;
        public const int SIZE_OF_SHORT = 2;
        public const int SIZE_OF_LONG = 8;
        public const int SIZE_OF_FLOAT = 4;
        public const int SIZE_OF_INT = 4;
        public const int SIZE_OF_DOUBLE = 8;


        /// <summary>
        /// 2 + 6 * 4 = 26 bytes: a ushort, then six ints holding the version, the point count and
        /// the int, float, double and byte attribute counts.
        /// </summary>
        private const int HEADER_SIZE = sizeof(ushort) + 6 * sizeof(int);
        /// <summary>
        /// Fixed bytes per record before any attribute: three doubles for X, Y, Z plus the deleted
        /// and ne_filtered flags, 24 + 2 = 26.
        /// </summary>
        private const int POINT_FIXED_SIZE = SIZE_OF_DOUBLE * 3 + SIZE_OF_BOOL * 2;


        /// <summary>
        /// Example: 10 points whose header reports 12 attribute bytes give 26 + (26 + 12) * 10 =
        /// 406 bytes.
        /// </summary>
        public static void GetByteSize(int numberOfPoints, AttributesInfo header, out int blobByteSize)
        {            
            blobByteSize = HEADER_SIZE + (POINT_FIXED_SIZE + header.AttributesByteSize) * numberOfPoints;
        }

        /// <summary>
        /// The blob is sized from header.AttributesByteSize, but the loop advances by the per-type
        /// counts, so the two must agree. If they disagree, the writes no longer fit the allocated
        /// length. Attribute i of each type is fetched from the record by index 0..count-1.
        /// </summary>
        public static byte[] Serialize(List<DatabaseRecord> pts, AttributesInfo header)
        {
            GetByteSize(pts.Count, header, out int size);

            byte[] blob = new byte[size];

            // Pinning keeps the array from moving while raw pointers into it are in use.
            fixed (byte* PbBlob0 = blob)
            {
                // The header stores the int count before the float count, while each record body
                // stores floats before ints; Deserialize follows both orders.
                int pos = 0;

                *(ushort*)(PbBlob0 + pos) = 0; pos += SIZE_OF_SHORT;
                *(int*)(PbBlob0 + pos) = V4; pos += SIZE_OF_INT;
                *(int*)(PbBlob0 + pos) = pts.Count; pos += SIZE_OF_INT;
                *(int*)(PbBlob0 + pos) = header.NumberOfIntAttribute; pos += SIZE_OF_INT;
                *(int*)(PbBlob0 + pos) = header.NumberOfFloatAttribute; pos += SIZE_OF_INT;
                *(int*)(PbBlob0 + pos) = header.NumberOfDoubleAttribute; pos += SIZE_OF_INT;
                *(int*)(PbBlob0 + pos) = header.NumberOfByteAttribute; pos += SIZE_OF_INT;

                // An empty list produces only the 26-byte header. Records are written back to back
                // with no padding, so every field sits at whatever byte offset pos has reached.
                foreach (var pt in pts)
                {
                    double* pd = (double*)(PbBlob0 + pos);
                    *(pd) = pt.X;
                    *(pd + 1) = pt.Y;
                    *(pd + 2) = pt.Z;
                    pos += SIZE_OF_DOUBLE * 3;

                    bool* pb = (bool*)(PbBlob0 + pos);
                    *pb = pt.deleted;
                    *(pb + 1) = pt.ne_filtered;
                    pos += SIZE_OF_BOOL * 2;

                    // Each attribute block is skipped when its count is zero, so a header with no
                    // attributes yields exactly 26 bytes per record.
                    if (header.NumberOfFloatAttribute > 0)
                    {
                        float* pf = (float*)(PbBlob0 + pos);
                        for (int iAttribute = 0; iAttribute < header.NumberOfFloatAttribute; iAttribute++)
                        {
                            *(pf + iAttribute) = pt.GetFloatValue(iAttribute);
                        }
                        pos += header.NumberOfFloatAttribute * SIZE_OF_FLOAT;
                    }

                    if (header.NumberOfIntAttribute > 0)
                    {
                        int* pi = (int*)(PbBlob0 + pos);
                        for (int iAttribute = 0; iAttribute < header.NumberOfIntAttribute; iAttribute++)
                        {
                            *(pi + iAttribute) = pt.GetIntValue(iAttribute);
                        }
                        pos += header.NumberOfIntAttribute * SIZE_OF_INT;
                    }

                    if (header.NumberOfDoubleAttribute > 0)
                    {
                        double* pdd = (double*)(PbBlob0 + pos);
                        for (int iAttribute = 0; iAttribute < header.NumberOfDoubleAttribute; iAttribute++)
                        {
                            *(pdd + iAttribute) = pt.GetDoubleValue(iAttribute);
                        }
                        pos += header.NumberOfDoubleAttribute * SIZE_OF_DOUBLE;
                    }

                    if (header.NumberOfByteAttribute > 0)
                    {
                        byte* pby = PbBlob0 + pos;
                        for (int iAttribute = 0; iAttribute < header.NumberOfByteAttribute; iAttribute++)
                        {
                            *(pby + iAttribute) = pt.GetByteValue(iAttribute);
                        }
                        pos += SIZE_OF_BYTE * header.NumberOfByteAttribute;
                    }
                }
            }

            return blob;
        }

        /// <summary>
        /// fileID and blockID are stamped on every rebuilt record. The caller's header may gain
        /// attributes before the shared buffer is sized from it.
        /// </summary>
        public static List<DatabaseRecord> Deserialize(byte[] blob, int fileID, int blockID, AttributesInfo header)
        {
            if (blob == null)
                throw new ArgumentNullException(nameof(blob));
            // Anything shorter than 26 bytes cannot hold the header the reads below assume.
            if (blob.Length < HEADER_SIZE)
                throw new ArgumentException("Blob is too short to contain a header.", nameof(blob));

            fixed (byte* PbBlob0 = blob)
            {
                int pos = 0;
                ushort swVersion = *(ushort*)(PbBlob0 + pos); pos += SIZE_OF_SHORT;
                int version = *(int*)(PbBlob0 + pos); pos += SIZE_OF_INT;
                int count = *(int*)(PbBlob0 + pos); pos += SIZE_OF_INT;
                int nbytObjectAttrInt = *(int*)(PbBlob0 + pos); pos += SIZE_OF_INT;
                int nbytObjectAttrFlt = *(int*)(PbBlob0 + pos); pos += SIZE_OF_INT;
                int nbytObjectAttrDbl = *(int*)(PbBlob0 + pos); pos += SIZE_OF_INT;
                int nbytObjectAttrBty = *(int*)(PbBlob0 + pos); pos += SIZE_OF_INT;

                // Negative counts would make the size check and the loop bounds meaningless, so
                // they are rejected before any use.
                if (count < 0 || nbytObjectAttrInt < 0 || nbytObjectAttrFlt < 0 || nbytObjectAttrDbl < 0 || nbytObjectAttrBty < 0)
                    throw new ArgumentException("Blob header contains negative counts.", nameof(blob));

                // Computed in long so that large counts read from a corrupt header cannot overflow
                // int.
                long pointByteSize = POINT_FIXED_SIZE
                    + (long)nbytObjectAttrInt * SIZE_OF_INT
                    + (long)nbytObjectAttrFlt * SIZE_OF_FLOAT
                    + (long)nbytObjectAttrDbl * SIZE_OF_DOUBLE
                    + (long)nbytObjectAttrBty * SIZE_OF_BYTE;
                // Dividing instead of multiplying avoids overflow. Example: 406 bytes and 10
                // points leave (406 - 26) / 10 = 38, so a 38-byte record passes and a 39-byte one
                // throws. With count zero the check is skipped and an empty list is returned.
                if (count > 0 && pointByteSize > (blob.Length - HEADER_SIZE) / count)
                    throw new ArgumentException("Blob is too short for the number of points it declares.", nameof(blob));

                // Runs before AttributesBuffer is built, so any attributes it pushes are included
                // in the buffer's layout.
                ValidateAndUpdateHeader(header, nbytObjectAttrInt, nbytObjectAttrFlt);

                List<DatabaseRecord> points = new List<DatabaseRecord>(count);
                // One buffer serves all count records; each record reaches its slot through the
                // index iPt passed below.
                var attributes = new AttributesBuffer(count, header);

                for (int iPt = 0; iPt < count; iPt++)
                {
                    double* pd = (double*)(PbBlob0 + pos);
                    double x = *pd;
                    double y = *(pd + 1);
                    double z = *(pd + 2);
                    pos += SIZE_OF_DOUBLE * 3;

                    bool* pb = (bool*)(PbBlob0 + pos);
                    bool deleted = *pb;
                    bool ne_filtered = *(pb + 1);
                    pos += SIZE_OF_BOOL * 2;

                    // blobIndex records the point's position inside this blob, matching the buffer
                    // index.
                    DatabaseRecord pt = new DatabaseRecord(x, y, z, attributes, iPt)
                    {
                        sourceID = fileID,
                        blobID = blockID,
                        blobIndex = iPt,
                        deleted = deleted,
                        ne_filtered = ne_filtered
                    };

                    // Attribute values are stored through the record's setters using the blob's
                    // own counts, in the same float, int, double, byte order Serialize wrote.
                    if (nbytObjectAttrFlt > 0)
                    {
                        float* pf = (float*)(PbBlob0 + pos);
                        for (int iAttribute = 0; iAttribute < nbytObjectAttrFlt; iAttribute++)
                        {
                            pt.SetFloatValue(iAttribute, *(pf + iAttribute));
                        }
                        pos += nbytObjectAttrFlt * SIZE_OF_FLOAT;
                    }

                    if (nbytObjectAttrInt > 0)
                    {
                        int* pi = (int*)(PbBlob0 + pos);
                        for (int iAttribute = 0; iAttribute < nbytObjectAttrInt; iAttribute++)
                        {
                            pt.SetIntValue(iAttribute, *(pi + iAttribute));
                        }
                        pos += nbytObjectAttrInt * SIZE_OF_INT;
                    }

                    if (nbytObjectAttrDbl > 0)
                    {
                        double* pdd = (double*)(PbBlob0 + pos);
                        for (int iAttribute = 0; iAttribute < nbytObjectAttrDbl; iAttribute++)
                        {
                            pt.SetDoubleValue(iAttribute, *(pdd + iAttribute));
                        }
                        pos += nbytObjectAttrDbl * SIZE_OF_DOUBLE;
                    }


                    if (nbytObjectAttrBty > 0)
                    {
                        byte* pby = PbBlob0 + pos;
                        for (int iAttribute = 0; iAttribute < nbytObjectAttrBty; iAttribute++)
                        {
                            pt.SetByteValue(iAttribute, *(pby + iAttribute));
                        }
                        pos += SIZE_OF_BYTE * nbytObjectAttrBty;
                    }

                    points.Add(pt);
                }

                return points;
            }
        }

        /// <summary>
        /// Ensures that header is correct.
        /// Adds the default int and float attributes when the header has none but the blob contains some
        /// </summary>
        /// <param name="header"></param>
        /// <param name="numberOfIntAttribute"></param>
        /// <param name="numberOfFloatAttribute"></param>
        private static void ValidateAndUpdateHeader(AttributesInfo header, int numberOfIntAttribute, int numberOfFloatAttribute)
        {
            // Fires when the header has no int attributes but the blob has some, or no float
            // attributes but the blob has some. In either case it pushes all six defaults: two int
            // and four float.
            if ((header.NumberOfIntAttribute == 0 && header.NumberOfIntAttribute != numberOfIntAttribute)
            || (header.NumberOfFloatAttribute == 0 && header.NumberOfFloatAttribute != numberOfFloatAttribute))
            {
                header.PushAttribute(new EAttributeInt(AttributesInfo.scanIndex), out EAttribute att);
                header.PushAttribute(new EAttributeInt(AttributesInfo.beamIndex), out att);
                header.PushAttribute(new EAttributeFloat(AttributesInfo.backscatter), out att);
                header.PushAttribute(new EAttributeFloat(AttributesInfo.quality), out att);
                header.PushAttribute(new EAttributeFloat(AttributesInfo.range_sec), out att);
                header.PushAttribute(new EAttributeFloat(AttributesInfo.angle_deg), out att);
            }
        }
    }
}

/*
 * Packs point records into V3 blobs and reads them back, also decoding float and double blobs
 * through BlobPackerV2. A V3 blob is a zero UInt16 and the Int32 flag 3, then packages of Int32
 * id, Int32 byte size and payload. Positions are always written; each optional attribute package
 * is written only when at least one point has that attribute. The reader applies attribute
 * packages to records in the order the XYZ package created them, skips unknown ids by their size
 * and returns the records read so far on error.
 */
using Alvetro.Common.BasicStructure;
using System;
using System.Collections.Generic;
using System.IO;

namespace Alvetro.Common.DTM.Points.Serialization
{
    public class BlobPackerV3 : BlobPacker
    {
        /// <summary>
        /// Format flags: FLOAT and DOUBLE select the BlobPackerV2 decoders, V3 selects
        /// blob2points_v3.
        /// </summary>
        private const int FLOAT = 0;
        private const int DOUBLE = 1;
        private const int V3 = 3;

        /// <summary>
        /// Package ids written before each payload; the reader matches on these values.
        /// </summary>
        const int XYZ_PACKAGE = 1290001;

        const int FLAG_PACKAGE = 1290002;
        const int EXTERNAL_ID_PACKAGE = 1290003;
        const int BACKSCATTER_PACKAGE = 1290004;
        const int QUALITY_PACKAGE = 1290005;
        const int RANGE_PACKAGE = 1290006;
        const int ANGLE_PACKAGE = 1290007;


        public BlobPackerV3(AttributesInfo header)
            : base(header)
        {
        }

        /// <summary>
        /// N sets only the package size fields while the loops write every element of pts, so sizes
        /// match the payloads only when N equals pts.Count.
        /// </summary>
        public override byte[] points2blob(List<DatabaseRecord> pts, int N)
        {
            return unsafe_points2blob(pts, N);
        }

        public override List<DatabaseRecord> blob2points(byte[] blob, int fileID, int blockID)
        {
            return unsafe_blob2points(blob, fileID, blockID, header);
        }


        private byte[] unsafe_points2blob(List<DatabaseRecord> pts, int N)
        {
            MemoryStream stream = new MemoryStream();

            // One pass over the points decides which optional packages to emit; once any point
            // needs a package, it is written for all points.
            bool anyMasked = false;     //filtered or deleted -> store flags
            bool hasExternalId = false;
            bool anyBackscatter = false;
            bool anyQuality = false;
            bool anyRange = false;
            bool anyAngle = false;

            foreach (DatabaseRecord p in pts)
            {
                anyMasked |= p.ne_filtered || p.deleted;
                hasExternalId |= p.hasExternalID;
                anyBackscatter |= p.hasbackscatter;
                anyQuality |= p.hasquality;
                anyRange |= p.hasrange;
                anyAngle |= p.hasangle;
            }

            BinaryWriter bw = new BinaryWriter(stream);

            // Header of a zero UInt16 and the Int32 format flag; blob2points_v3 reads past these
            // six bytes before the first package.
            bw.Write((new UInt16()));
            bw.Write(V3);                   //float/double/v3
            bw.Write(XYZ_PACKAGE);
            // Three doubles, 24 bytes, per point: 3 points give 72, and the reader recovers the
            // count as size / 24.
            bw.Write(N*24);

            foreach (DatabaseRecord p in pts)
            {
                bw.Write(p.X);
                bw.Write(p.Y);
                bw.Write(p.Z);
            }

            if (anyMasked)
            {
                bw.Write(FLAG_PACKAGE);
                bw.Write(N);
                foreach (DatabaseRecord p in pts)
                {
                    // One byte per point, bit 0 for deleted and bit 1 for ne_filtered; a point
                    // that is both gets 3.
                    byte b = 0;

                    if (p.deleted) { b |= (1 << 0); }
                    if (p.ne_filtered) { b |= (1 << 1); }

                    bw.Write(b);
                }
            }

            if (hasExternalId)
            {
                bw.Write(EXTERNAL_ID_PACKAGE);
                // Four bytes per point; the reader splits each value into a scan index from the
                // bits above 14 and a beam index from the low 14 bits.
                bw.Write(N*4);
                foreach (DatabaseRecord p in pts)
                {
                    bw.Write(scanbeammask(p));
                }
            }

            if (anyBackscatter)
            {
                bw.Write(BACKSCATTER_PACKAGE);
                // Declared as four bytes per point; the reader reads each value back as a Single.
                bw.Write(N*4);
                foreach (DatabaseRecord p in pts)
                {
                    bw.Write(p.backscatter);
                }
            }

            if (anyQuality)
            {
                bw.Write(QUALITY_PACKAGE);
                bw.Write(N*4);
                foreach (DatabaseRecord p in pts)
                {
                    bw.Write(p.quality);
                }
            }

            if (anyRange)
            {
                bw.Write(RANGE_PACKAGE);
                bw.Write(N*4);
                foreach (DatabaseRecord p in pts)
                {
                    bw.Write(p.range_sec);
                }
            }

            if (anyAngle)
            {
                bw.Write(ANGLE_PACKAGE);
                bw.Write(N*4);
                foreach (DatabaseRecord p in pts)
                {
                    bw.Write(p.angle_deg);
                }
            }

            // Position marks the end of the written data, so reading that many bytes from the
            // start yields an array of exactly the blob's length.
            int size = (int)stream.Position;
            stream.Position = 0;

            using (BinaryReader br = new BinaryReader(stream))
            {
                return br.ReadBytes(size);
            }
        }


        //This method takes the fileID and BlockID to assist in trouble shooting
        private unsafe static List<DatabaseRecord> unsafe_blob2points(
                                            byte[] data,
                                            int fileID,
                                            int blockID,
                                            AttributesInfo header)
        {
            // Arrays under two bytes yield null. The leading UInt16 is passed on only to the
            // BlobPackerV2 decoders, the Int32 at offset FLAGS picks the decoder, and any other
            // flag yields null.
            if (data.Length < 2)
                return null;

            fixed (byte* pData = data)
            {
                UInt16 numbertoskip = *((UInt16*)pData);
                int flag = *((int*)(pData + FLAGS));

                if (flag == FLOAT)
                {
                    return BlobPackerV2.blob2points_float(data.Length, pData, numbertoskip, fileID, blockID, header);
                }
                else if (flag == DOUBLE)
                {
                    return BlobPackerV2.blob2points_double(data.Length, pData, numbertoskip, fileID, blockID, header);
                }
                else if (flag == V3)
                {
                    return blob2points_v3(data, fileID, blockID, header);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Read blob data as a stream of packages
        /// </summary>
        public static List<DatabaseRecord> blob2points_v3(byte[] blob,
                                                  int fileID,
                                                  int blockID,
                                                  AttributesInfo header)
        {
            // Starts empty, so a blob with no XYZ package returns an empty list rather than null.
            List<DatabaseRecord> lpt = new List<DatabaseRecord>();

            try
            {
                using (var stream = new MemoryStream(blob))
                {
                    using (var br = new BinaryReader(stream))
                    {
                        // Remains -1 until the XYZ package is read, so an attribute package met
                        // before it assigns no values.
                        int pointCount = -1;

                        br.ReadUInt16();
                        br.ReadInt32();

                        while (br.BaseStream.Position < br.BaseStream.Length)
                        {
                            int package = br.ReadInt32();
                            int size = br.ReadInt32();

                            if (package == XYZ_PACKAGE)
                            {
                                // Example: size 72 gives 3 points. All records share one
                                // AttributesBuffer of pointCount entries, each using entry i, and
                                // carry fileID, blockID and i as their source, blob and position
                                // in the blob.
                                pointCount = size / 24;
                                lpt = new List<DatabaseRecord>(pointCount);
                                var attributes = new AttributesBuffer(pointCount, header);
                                for (int i=0; i<pointCount; i++)
                                {
                                    double x = br.ReadDouble();
                                    double y = br.ReadDouble();
                                    double z = br.ReadDouble();

                                    var pt = new DatabaseRecord(x, y, z, attributes, i);
                                    pt.sourceID = fileID;
                                    pt.blobID = blockID;
                                    pt.blobIndex = i;
                                    
                                    lpt.Add(pt);
                                }
                            }
                            else if (package == FLAG_PACKAGE)
                            {
                                // Attribute packages assign by position, relying on the XYZ
                                // package having created pointCount records in the writer's order.
                                for (int i = 0; i < pointCount; i++)
                                {
                                    byte v = br.ReadByte();
                                    lpt[i].deleted = (v & (1 << 0)) != 0;
                                    lpt[i].ne_filtered = (v & (1 << 1)) != 0;
                                }
                            }
                            else if (package == EXTERNAL_ID_PACKAGE)
                            {
                                for (int i = 0; i < pointCount; i++)
                                {
                                    uint u = br.ReadUInt32();

                                    // Example: 443322 gives scan 443322 >> 14 = 27 and beam 443322
                                    // & 0x3fff = 954, since 27 * 16384 = 442368.
                                    int o = (int)(u >> 14);
                                    int b = (int)u & 0x3fff;

                                    lpt[i].scanIndex = o;
                                    lpt[i].beamIndex = b;
                                }
                            }
                            else if (package == BACKSCATTER_PACKAGE)
                            {
                                for (int i = 0; i < pointCount; i++)
                                {
                                    lpt[i].backscatter = br.ReadSingle();
                                }
                            }
                            else if (package == QUALITY_PACKAGE)
                            {
                                for (int i = 0; i < pointCount; i++)
                                {
                                    lpt[i].quality = br.ReadSingle();
                                }
                            }
                            else if (package == RANGE_PACKAGE)
                            {
                                for (int i = 0; i < pointCount; i++)
                                {
                                    lpt[i].range_sec = br.ReadSingle();
                                }
                            }
                            else if (package == ANGLE_PACKAGE)
                            {
                                for (int i = 0; i < pointCount; i++)
                                {
                                    lpt[i].angle_deg = br.ReadSingle();
                                }
                            }
                            else
                            {
                                // Skipping by the stored size lets a blob with package ids this
                                // reader does not know still decode its known packages.
                                br.BaseStream.Seek(size, SeekOrigin.Current); //ignore unknown package
                            }
                        }
                    }
                }
                return lpt;
            }
            catch (Exception)
            {
                // A truncated or malformed blob returns the partial list: records created before
                // the failure are kept, and attributes may be set on only some of them.
                return lpt;
            }
        }

    }
}

/*
 * Packs point records through DatabaseRecordBinarySerialization and reads every format flag it
 * knows: float and double blobs go to BlobPackerV2, V3 blobs to BlobPackerV3.blob2points_v3 and V4
 * blobs to DatabaseRecordBinarySerialization.Deserialize. The reader dispatches on the Int32 at
 * offset FLAGS and returns null for arrays under two bytes or an unknown flag.
 */
using Alvetro.Common.BasicStructure;
using System;
using System.Collections.Generic;

namespace Alvetro.Common.DTM.Points.Serialization
{
    public class BlobPackerV4 : BlobPacker
    {
        private const int FLOAT = 0;
        private const int DOUBLE = 1;
        private const int V3 = 3;
        private const int V4 = 4;

        public BlobPackerV4(AttributesInfo header)
            : base(header)
        {
        }

        public override byte[] points2blob(List<DatabaseRecord> pts, int N)
        {
            // N is not passed on; the serializer receives the whole list.
            return unsafe_points2blob_v4(pts);
        }

        public override List<DatabaseRecord> blob2points(byte[] blob, int fileID, int blockID)
        {
            return unsafe_blob2points(blob, fileID, blockID, header);
        }


        private byte[] unsafe_points2blob_v4(List<DatabaseRecord> pts)
        {
            return DatabaseRecordBinarySerialization.Serialize(pts, header);
        }


        private unsafe static List<DatabaseRecord> unsafe_blob2points(byte[] data, int fileID, int blockID, AttributesInfo header)
        {
            if (data.Length < 2)
                return null;

            fixed (byte* pData = data)
            {
                // The leading UInt16 goes only to the BlobPackerV2 decoders; the V3 and V4 paths
                // take the whole array.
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
                    return BlobPackerV3.blob2points_v3(data, fileID, blockID, header);
                }
                else if (flag == V4)
                {
                    return unsafe_blob2points_v4(data, fileID, blockID, header);
                }
                else
                {
                    return null;
                }
            }
        }

        private static List<DatabaseRecord> unsafe_blob2points_v4(byte[] blob, int fileID, int blockID, AttributesInfo header)
        {
            return DatabaseRecordBinarySerialization.Deserialize(blob, fileID, blockID, header);
        }
    }
}

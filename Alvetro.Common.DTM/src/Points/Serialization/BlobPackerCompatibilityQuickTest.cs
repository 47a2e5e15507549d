/*
 * Two checks on how BlobPackerV2 and BlobPackerV3 read each other's blobs, each true only when
 * every condition holds. A V3 blob with backscatter must come back null from the V2 reader yet
 * decode fully with V3, and a V2 blob must decode with the V3 reader, which hands float and double
 * format flags to BlobPackerV2's decoders.
 */
using System.Collections.Generic;
using Alvetro.Common.BasicStructure;

namespace Alvetro.Common.DTM.Points.Serialization
{
    public class BlobPackerCompatibilityQuickTest
    {
        public static bool blob_saved_with_v3_can_not_be_loaded_by_V2()
        {
            var attrInfo = new AttributesInfo();
            var pts = new List<DatabaseRecord>();

            var p1 = new DatabaseRecord(50, 600, 700, new AttributesBuffer(1, attrInfo), 0);
            p1.backscatter = 52;

            var p2 = new DatabaseRecord(50.1, 600, 700, new AttributesBuffer(1, attrInfo), 0);
            p2.backscatter = 53;

            var p3 = new DatabaseRecord(50.2, 600, 700, new AttributesBuffer(1, attrInfo), 0);
            p3.backscatter = 54;

            pts.Add(p1);
            pts.Add(p2);
            pts.Add(p3);

            var packerV3 = new BlobPackerV3(attrInfo);
            var packerV2 = new BlobPackerV2(attrInfo);

            var blob = packerV3.points2blob(pts, pts.Count);
            // 311 and 312 are the file and block ids; the V3 reader copies them onto each record
            // as sourceID and blobID.
            var pts1 = packerV2.blob2points(blob, 311, 312);

            List<DatabaseRecord> pts2 = packerV3.blob2points(blob, 311, 312);

            // Backscatter 52, 53 and 54 must return in insertion order, showing the backscatter
            // package survives a V3 round trip.
            bool correctOperation = true
                                && pts1 == null
                                && pts2.Count == 3
                                && pts2[0].backscatter == 52
                                && pts2[1].backscatter == 53
                                && pts2[2].backscatter == 54;

            return correctOperation;
        }

        public static bool blob_saved_with_v2_can_load_with_v3()
        {
            var attrInfo = new AttributesInfo();
            var pts = new List<DatabaseRecord>();

            pts.Add(new DatabaseRecord(500, 600, 700, new AttributesBuffer(1, attrInfo), 0));
            pts.Add(new DatabaseRecord(501, 600, 700, new AttributesBuffer(1, attrInfo), 0));
            pts.Add(new DatabaseRecord(502, 600, 700, new AttributesBuffer(1, attrInfo), 0));

            var packerV3 = new BlobPackerV3(attrInfo);
            var packerV2 = new BlobPackerV2(attrInfo);
            var blob = packerV2.points2blob(pts, pts.Count);
            List<DatabaseRecord> pts2 = packerV3.blob2points(blob, 311, 312);

            // Only X differs between the records, so 500, 501 and 502 in order show positions
            // survive the cross-version read.
            return true
                && pts2.Count == 3
                && pts2[0].X == 500
                && pts2[1].X == 501
                && pts2[2].X == 502;
        }
    }
}

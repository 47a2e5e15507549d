/*
 * Chooses the point blob format from a database revision: revision 7 or higher gets BlobPackerV4,
 * and every lower value gets BlobPackerV1, including zero and negative ones. Both are built with
 * the same attribute header.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Points.Serialization;

namespace Alvetro.Common.DTM.DTM.Points.Serialization
{
    public class BlobPackerFactory : IBlobPackerFactory
    {
        public BlobPacker CreateBlobPacker(int dbrev, AttributesInfo header)
        {
            BlobPacker bp;
            if (dbrev >= 7)
            {
                bp = new BlobPackerV4(header);
            }
            else
            {
                bp = new BlobPackerV1(header);
            }
            return bp;
        }

    }
}

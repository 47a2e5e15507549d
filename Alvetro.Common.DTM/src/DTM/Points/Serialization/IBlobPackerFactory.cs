using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Points.Serialization;

namespace Alvetro.Common.DTM.DTM.Points.Serialization
{
    /// <summary>
    /// Picks the blob layout for a database revision.
    /// </summary>
    public interface IBlobPackerFactory
    {
        BlobPacker CreateBlobPacker(int dbrev, AttributesInfo header);
    }
}

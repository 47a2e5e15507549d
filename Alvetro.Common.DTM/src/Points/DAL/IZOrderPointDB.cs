using Alvetro.Common.BasicStructure;
using Alvetro.Common.BasicStructure.Helpers;
using Alvetro.Common.MGeometry;
using System.Collections.Generic;

namespace Alvetro.Common.DTM.Points.DAL
{
    /// <summary>
    /// A point store whose blobs are indexed by their z-order range (cell-interleaved E/N), so
    /// box and polygon queries read only the blobs whose range touches the query cells.
    /// </summary>
    public interface IZOrderPointDB : IPointDB
    {
        BlobIndex readBlobIndex();
        BlobList getBlobsInRange(long zl, long zh);
        /// <summary>
        /// True when any blob's z-order range touches [z0, z1] (both inclusive).
        /// </summary>
        bool rangeTouched(long z0, long z1);
        IEnumerable<List<DatabaseRecord>> iteratePoints(BlobList blockIDs, PointFilter f, progressCallback cb);
    }
}

/*
 * Point database connection contract that gives a point count and two record sequences, full with
 * attribute info or overview only, each reporting through a progress callback.
 */
using System.Collections.Generic;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;

namespace NaviModel.Pointcloud.Database
{
    public interface IConnection
    {
        long PointCount { get; }
        IEnumerable<DatabaseRecord> GetPoints(progressCallback callback, AttributesInfo attributesInfo);
        IEnumerable<DatabaseRecord> GetOverviewPoints(progressCallback callback);
    }
}

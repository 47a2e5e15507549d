/*
 * Point source for export where each point is a double array of AttributeCount values named by
 * AttributeNameList. It has a NoData value, flags to include accepted or rejected points, and a
 * filter that can be set but not read.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace NaviModel.Pointcloud.Exporters
{
    public interface IPointProvider
    {
        List<string> AttributeNameList { get; }
        long PointCount { get; }
        int AttributeCount { get; }
        IEnumerable<double[]> GetPointsInMetersWithAttributes();
        double NoData { get; }
        bool ProvideAccepted { get; set; }
        bool ProvideRejected { get; set; }
        IPointProviderFilter ProviderFilter { set; }
    }
}

/*
 * Contract for a point source used in clustering. Its points come out as DbScan points, GL
 * vectors, float arrays or raw database records. Changes are written back through CommitChange,
 * which takes an EDbGraph and an OpenClDto.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using NaviModel.EC3D;
using System.Collections.Generic;

namespace NaviModel.Clustering
{
    public interface EDbScanSource
    {
        IEnumerable<EDbScanPoint> GetDbScanPoints();
        List<EVector3D> GetGlPoints();
        float[] GetPointsForRemoval();
        OpenClDto GetPointsForRemovalDto();
        float[] PreparePointsForRemoval(OpenClDto dto);
        List<DatabaseRecord> AsDbRawPoints();
        List<EVector3D> GetManipulatedPoints(OpenClDto dto);
        void CommitChange(EDbGraph graph, OpenClDto dto);
    }
}

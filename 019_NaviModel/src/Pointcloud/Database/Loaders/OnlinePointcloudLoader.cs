using Alvetro.Common.PointCloud;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;
using Alvetro.Common.Utils;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;

namespace NaviModel.Pointcloud.Database.Loaders
{
    public class OnlinePointcloudLoader
    {
        /// <summary>
        /// Token source checked by loaders so that a running import can be stopped between lines.
        /// </summary>
        public CancellationTokenSource cancelToken;
        public Alvetro.Common.PointCloud.DatabasePipeline pcDatabase;

        /// <summary>
        /// Adds every record to the pipeline. When no pipeline is attached, nothing happens and the
        /// records are dropped.
        /// </summary>
        public void AddToPointcloud(List<DatabaseRecord> dbRawPoints, int sourceID)
        {
            if (pcDatabase == null) return;
            foreach (DatabaseRecord pRec in dbRawPoints)
                pcDatabase.AddRecords(pRec, false);
        }
    }
}

using System;
using System.Threading;

namespace NaviModel.Pointcloud.Database
{
    public partial class DatabasePointcloud : ETopping, PointSelectable, IPointcloudToolbar
    {
        public class DrawInfoNodes
        {
        }
        public DatabasePointcloud(string databaseDir, string pcName, Func<bool> databaseFinished = null, CancellationTokenSource cancelPipelineToken = null, bool createSpatialDB = false, bool createDisplayDBUnlessCreateSpatialDB = false)
        {
        }
    }
}

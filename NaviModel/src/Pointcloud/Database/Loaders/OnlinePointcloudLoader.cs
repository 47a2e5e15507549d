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
        /// Creates the point cloud pcName in the project and starts its pipeline with the given
        /// attributes; the caller adds its sources. pcDatabase stays null when the project is not
        /// saved or the database cannot be made.
        /// </summary>
        public OnlinePointcloudLoader(AttributesInfo attributesInfo, string pcName)
        {
            if (!DatabaseUtil.ProjectIsSaved()) return;
            string databaseDir = System.IO.Path.Combine(DatabaseManager.GetDatabaseDirForCreation(), pcName);
            var db = DatabaseManager.GetConverter(databaseDir, pcName, Alvetro.Common.PointCloud.DatabasePipeline.DatabaseState.newDb, out var everythingOK, Alvetro.Utils.EMessageBox.ShowWarning);
            if (!everythingOK) return;
            DatabaseUtil.AddPointCloudInProject(databaseDir, pcName, db.DatabaseFinished, db.GetCancellationToken);
            cancelToken = db.GetCancellationToken;
            db.ExecutePipeline(attributesInfo, (state, message, progress) => DatabaseManager.UpdateProgress(state, message, progress));
            pcDatabase = db;
        }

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

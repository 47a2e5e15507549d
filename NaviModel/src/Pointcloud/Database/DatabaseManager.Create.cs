using System.Collections.Generic;
using System.IO;
using Alvetro.Common.MGeometry;
using Alvetro.Common.PointCloud;

namespace NaviModel.Pointcloud.Database
{
    public static partial class DatabaseManager
    {
        /// <summary>
        /// Creates a new database cloud in the project for a data source (folder = creation folder
        /// + source name, as Load does); false when the project is not saved or the user refuses.
        /// </summary>
        private static bool PreparePointcloudDatabaseFromDataSource(IDataSource dataSource, out DatabasePipeline dbPipeline)
        {
            dbPipeline = null;
            if (!DatabaseUtil.ProjectIsSaved())
                return false;
            string databaseDir = Path.Combine(GetDatabaseDirForCreation(), dataSource.Name);
            dbPipeline = GetConverter(databaseDir, dataSource.Name, DatabasePipeline.DatabaseState.newDb, out var everythingOK, Alvetro.Utils.EMessageBox.ShowWarning);
            if (!everythingOK)
                return false;
            DatabaseUtil.AddPointCloudInProject(databaseDir, dataSource.Name, dbPipeline.DatabaseFinished, dbPipeline.GetCancellationToken);
            return true;
        }

        /// <summary>
        /// Creates a database cloud from x, y, z(, attributes...) records, in a command.
        /// </summary>
        public static void CreatePointcloud(string pcName, IEnumerable<double[]> records, List<string> attributesName = null)
        {
            if (!DatabaseUtil.ProjectIsSaved())
                return;
            string databaseDir = Path.Combine(GetDatabaseDirForCreation(), pcName);
            var pcDatabase = GetConverter(databaseDir, pcName, DatabasePipeline.DatabaseState.newDb, out var everythingOK, Alvetro.Utils.EMessageBox.ShowWarning);
            if (!everythingOK)
                return;
            DatabaseUtil.AddPointCloudInProject(databaseDir, pcName, pcDatabase.DatabaseFinished, pcDatabase.GetCancellationToken);
            GlobalSingleton.addCommand("Creating point cloud " + pcName,
                delegate (object par, progressCallback cb)
                {
                    CreatePointcloudFromPoints(pcDatabase, records, attributesName, cb);
                    pcDatabase.onDone(null);
                }, null).commandAborted = () => pcDatabase.onDone(null);
        }
    }
}

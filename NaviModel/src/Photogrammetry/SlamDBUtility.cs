using System.IO;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.PointCloud;
using NaviModel.Pointcloud.Database;

namespace NaviModel.Photogrammetry
{
    /// <summary>
    /// Makes the point-cloud databases of the SLAM landmarks in the project's database folder and
    /// adds their point clouds to the project tree.
    /// </summary>
    public class SlamDBUtility
    {
        private readonly IGlobalSingletonWrapper globalSingleton;
        private readonly ISLAMLogger logger;

        public SlamDBUtility(IGlobalSingletonWrapper globalSingleton, ISLAMLogger logger)
        {
            this.globalSingleton = globalSingleton;
            this.logger = logger;
        }

        /// <summary>
        /// Starts a new database with the attributes and adds its point cloud to the project; null
        /// (and no point cloud) when the project is not saved or the database cannot be made.
        /// </summary>
        public DatabasePipeline CreateDatabase(string name, AttributesInfo attributesInfo, out SlamDB pc)
        {
            pc = null;
            if (!DatabaseUtil.ProjectIsSaved())
            {
                logger?.LogMessage("The project must be saved before the landmark database " + name + " can be made");
                return null;
            }
            string databaseDir = Path.Combine(DatabaseManager.GetDatabaseDirForCreation(), name);
            var db = DatabaseManager.GetConverter(databaseDir, name, DatabasePipeline.DatabaseState.newDb, out var everythingOK);
            if (!everythingOK)
            {
                logger?.LogMessage("Could not make the landmark database " + databaseDir);
                return null;
            }
            var slamDB = new SlamDB(databaseDir, name, db.DatabaseFinished, db.GetCancellationToken);
            globalSingleton.Invoke(delegate
            {
                var parent = DatabaseUtil.GetPointCloudParent();
                parent.AddChild(slamDB);
                parent.Refresh();
            });
            db.ExecutePipeline(attributesInfo, (state, message, progress) => DatabaseManager.UpdateProgress(state, message, progress));
            pc = slamDB;
            return db;
        }
    }
}

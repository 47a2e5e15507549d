/*
 * Replaces the whole point cloud on each loop closure session. A Start update opens a session,
 * cancels work on the point cloud the monitor holds and creates a new numbered database. Every
 * update while a session is open adds its landmarks. An End update swaps the old point cloud out
 * of the scene tree for the new one and starts deleting the old folder in the background.
 * isLoopClosuring, lcCounter and pcName carry session state between calls, and SetNewRunParams
 * resets them for a new run.
 */
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using CaltaTec;
using IDL;
using IDL.ALVETRO.VSLAM;
using NaviModel.Pointcloud.Database;
using System.Management;
using System.Threading.Tasks;

namespace NaviModel.Photogrammetry.Update
{
    class LoopClosureReplaceWholeStrategy : ILoopClosureDatabaseStrategy
    {
        private enum SessionStatus
        {
            Start, OnGoing, End
        };

        /// <summary>
        /// The point cloud the monitor held when the current session started; it is removed from
        /// the tree when the session ends.
        /// </summary>
        private DatabasePointcloud pc;

        private readonly ISLAMLogger logger;

        private readonly IGlobalSingletonWrapper globalSingleton;

        private TF H_0_world = new TF();

        private string pcName = string.Empty;
        /// <summary>
        /// Number given to the next new database; the first session of a run uses 1, the next 2.
        /// </summary>
        private int lcCounter = 1;

        private bool isLoopClosuring;

        public LoopClosureReplaceWholeStrategy(ISLAMLogger logger = null, IGlobalSingletonWrapper globalSingleton = null)
        {
            this.logger = logger;
            // Falls back to a fresh wrapper when none is passed in.
            if (globalSingleton == null)
                this.globalSingleton = new GlobalSingletonWrapper();
            else
                this.globalSingleton = globalSingleton;

            H_0_world = new TF();
        }

        private SessionStatus GetSessionStatusFromString(string sessionStatus)
        {
            // The comparison ignores case, and any text other than start or end counts as an
            // ongoing update.
            return (sessionStatus.ToLower()) switch
            {
                "start" => SessionStatus.Start,
                "end" => SessionStatus.End,
                _ => SessionStatus.OnGoing
            };
        }

        private void DeleteOldLoopClosurePointCloudFolderTask(string pathToPointCloud)
        {
            // Runs on the thread pool so the retry sleeps do not block the caller; 60 attempts
            // 1000 ms apart allow about a minute for locked files to be released.
            Task.Run(() =>
            {
                new LoopClosureFolderDeleter(pcName, 60, 1000, logger).Delete(pathToPointCloud);
            });
        }

        private void HandleStartSessionForDatabasePointCloudMonitor(DatabasePointCloudMonitor monitor)
        {
            // Runs before CreateNewDatabase in Perform, so it captures the point cloud the monitor
            // held before the new database was made.
            pc = monitor.pc;
            pc.CancelTokens();
        }

        private void HandleEndSessionForDatabasePointCloudMonitor(DatabasePointCloudMonitor monitor, DatabasePointcloud databasePointcloud)
        {
            // Scene tree changes are made on the UI thread: from any other thread the call is
            // queued through BeginInvoke and re-enters here, and by then Perform has already
            // cleared the session flag.
            if (globalSingleton.MF_InvokeRequired)
            {
                globalSingleton.BeginInvoke(() => { HandleEndSessionForDatabasePointCloudMonitor(monitor, databasePointcloud); });
                return;
            }

            var pointCloudParent = NaviModel.Pointcloud.Database.DatabaseUtil.GetPointCloudParent();

            LogPointCloudChildren(pointCloudParent);

            logger?.LogCrashMessage("Starting to delete " + databasePointcloud.EModel.Name);
            // The old point cloud is removed before the new one is added, with the child list
            // logged before and after.
            pointCloudParent.RemoveChild(databasePointcloud, NaviModel.ENMSelectable.RemoveEvents.BeforeRemove);
            logger?.LogCrashMessage("Finished deleting " + databasePointcloud.EModel.Name);

            LogPointCloudChildren(pointCloudParent);

            // The path handed over is the monitor's current database directory; the deleter reads
            // its number and removes the sibling folder numbered one lower.
            DeleteOldLoopClosurePointCloudFolderTask(monitor.pcDatabase.DatabaseDir);

            databasePointcloud.BeforeDeleteSelectable();

            pointCloudParent.AddChild(monitor.pc);
            pointCloudParent.Refresh(monitor.pc);
        }
        private void LogPointCloudChildren(ENMSelectable parent)
        {
            logger?.LogCrashMessage($"Point cloud parent has { parent.m_Children.Count} children:");

            if (parent.m_Children.Count == 0)
                return;

            var i = 1;

            foreach (ENMSelectable child in parent.m_Children)
            {
                // Children are numbered from 1 in the log.
                logger?.LogCrashMessage($"Child #{i++}: { child.EModel.Name}");
            }
        }

        public void Perform(LoopUpdate loopUpdate, ILandmarkDatabase landmarkDatabase)
        {
            var sessionStatus = GetSessionStatusFromString(loopUpdate.session_status().to_string());

            // Session status handling.
            switch (sessionStatus)
            {
                case SessionStatus.Start:
                    logger?.LogCrashMessage("Loop closure session started.");
                    // A second Start while a session is open is logged, and the whole update,
                    // landmarks included, is dropped.
                    if (isLoopClosuring)
                    {
                        logger?.LogCrashMessage("Attempted to start a loop closure session while an existing session was already started.");
                        return;
                    }
                    isLoopClosuring = true;

                    //adding this in case other types of pointclouds are added for loop closure
                    //replacement handling
                    if (landmarkDatabase is DatabasePointCloudMonitor databasePC)
                        HandleStartSessionForDatabasePointCloudMonitor(databasePC);

                    // Post-increment: this session's database gets the current counter, and the
                    // next Start gets one more.
                    landmarkDatabase.CreateNewDatabase(pcName, lcCounter++);
                    landmarkDatabase.AddDrawingOffset(H_0_world);

                    break;
            };

            // Updates of any status that arrive with no open session are logged and dropped here.
            if (!isLoopClosuring)
            {
                logger?.LogMessage("Attempted to add loop update without starting a loop closure session.");
                return;
            }

            // Landmarks are added for Start, ongoing and End updates alike, so the End update's
            // landmarks land before the swap.
            landmarkDatabase.Add(loopUpdate.new_landmarks(), loopUpdate.id());


            if (sessionStatus == SessionStatus.End)
            {
                if (isLoopClosuring)
                {
                    //adding this in case other types of pointclouds are added for loop closure
                    //deleting old pc and adding new pc into tree
                    if (landmarkDatabase is DatabasePointCloudMonitor databasePC)
                        HandleEndSessionForDatabasePointCloudMonitor(databasePC, pc);

                    isLoopClosuring = false;
                    logger?.LogCrashMessage("Loop closure session ended.");
                }
                else
                {
                    logger?.LogMessage("Attempted to end a loop closure session that was not started.");
                }
            }
        }

        /// <summary>
        /// Resets the counter to 1 for a new run and closes any open session without a swap.
        /// </summary>
        public void SetNewRunParams(string pcName)
        {
            this.pcName = pcName;
            isLoopClosuring = false;
            lcCounter = 1;
        }

        public bool IsLoopClosureRunning()
        {
            return isLoopClosuring;
        }

        public void AddDrawingOffset(TF H_0_world)
        {
            this.H_0_world = H_0_world; 
        }
    }
}

/*
 * Provides helpers for database point clouds: converting an octree node's points into a float
 * array relative to a centre, moving and rotating bounding boxes, and creating or finding point
 * clouds in the project tree. It also merges several point clouds into a new database.
 * MergePointclouds first checks that the project has a database directory, then checks that the
 * attribute sets are compatible. It then adds the new cloud to the tree and queues a command that
 * runs Merge and then FinishedMerge. Every change to the project tree is run through
 * NMUtilities.MainInvokeAsync, and the calling thread blocks until it finishes.
 */
using SelroNor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common;
using Alvetro.Common.MGeometry;
using EOpenCL;
using System.Threading.Tasks;
using Alvetro.Utils;
using Alvetro.Common.PointCloud;
using System.Threading;
using NaviModel.ProjectTree;
using NaviModel.Pointcloud.Database;
using Alvetro.Common.BasicStructure;
using System.Collections.Concurrent;
using Alvetro.Common.Model;
using System.IO;

namespace NaviModel.Pointcloud.Database
{
    public static class DatabaseUtil
    {
        public static float[] GetGPUPoints(EVector3D center_m, OctreeLoader.OcNodeInfo nodeInfo)
        {
            var easting = nodeInfo.easting;
            var northing = nodeInfo.northing;
            var depth = nodeInfo.depth;
            // If any coordinate array is missing, an empty array is returned instead of throwing,
            // so callers always get a result they can loop over.
            if (easting is null || northing is null || depth is null)
                return new float[0];
            int length = easting.Length;
            // The result is packed as x, y, z for each point, so point i sits at indices 3i to
            // 3i+2.
            float[] res = new float[length * 3];
            for (int i = 0; i < length; i++)
            {
                double tmpEasting = easting[i] - center_m.x;
                double tmpNorthing = northing[i] - center_m.y;
                double tmpDepth = depth[i] - center_m.z;
                // for better acuracy, relativize each lidar total point by its octree node
                res[i * 3 + 0] = (float)tmpEasting * 100;
                res[i * 3 + 1] = (float)tmpNorthing * 100;
                res[i * 3 + 2] = (float)tmpDepth * 100;
            }
            return res;
        }

        public static void TransformBBox(ref EBoundingBox bbox, DatabasePointcloud.DrawInfoNodes drawInfo)
        {
            EVector3D translation = new EVector3D(drawInfo.TranslationX_cm, drawInfo.TranslationY_cm, drawInfo.TranslationZ_cm);
            // The translation is applied before the rotation, so the rotation and scale act on the
            // already moved box around Pivot_cm.
            bbox.Move(translation);
            // GetRotated returns a new box, which is why bbox is passed by ref and replaced here.
            bbox = bbox.GetRotated(drawInfo.RotationScaleMatrix, drawInfo.Pivot_cm);
        }


        public class ProfileHelper
        {
            public Task profilerTask;

            public bool ProfileTaskReadyToRun()
            {
                // IsCompleted is also true for faulted and cancelled tasks, so a new profiler task
                // may start once the previous one has ended in any way, or if none has run yet.
                if (profilerTask == null || profilerTask.IsCompleted ||
                    profilerTask.IsFaulted || profilerTask.IsCanceled)
                    return true;
                return false;
            }

            public List<double> points = new List<double>();
            public List<double> renderPoints = new List<double>();
        }


        /// <summary>
        /// This method check if the project is Saved / Create a new Directory if need it for the project
        /// </summary>
        /// <returns></returns>
        public static bool ProjectIsSaved()
        {
            // An empty or whitespace directory means the project has no database location yet.
            // Saving the project is tried once to obtain one.
            if (string.IsNullOrWhiteSpace(DatabaseManager.GetDatabaseDirForCreation()))
            {
                GlobalSingleton.DataModel.onSaveProject();
            }

            // The directory is checked again after the save attempt. The method returns false if
            // it is still empty, and callers such as MergePointclouds then stop.
            if (string.IsNullOrWhiteSpace(DatabaseManager.GetDatabaseDirForCreation()))
                return false;
            return true;
        }

        public static PointCloudManager GetPointCloudParent()
        {
            // The project tree is read and changed on the main thread, and the caller blocks until
            // the manager is returned. A PointCloudManager is created and attached on first use,
            // so the result is not null when a project exists.
            return NMUtilities.MainInvokeAsync(()=>
            {
                var project = GlobalSingleton.DataModel.getSelectable<EProject>();
                var pointCloudManager = project.getChild<PointCloudManager>();
                if (pointCloudManager == null)
                {
                    pointCloudManager = new PointCloudManager();
                    project.AddChild(pointCloudManager);
                    project.Refresh();
                }
                return pointCloudManager;
            }).GetAwaiter().GetResult();
        }

        public static bool CreateOutputDir(string databaseDir)
        {
            try
            {
                Directory.CreateDirectory(databaseDir);
            }
            catch (Exception e)
            {
                // A failure is logged and reported as false rather than thrown, so callers must
                // check the return value.
                GlobalSingleton.LogError("Failed to create directory (" + databaseDir + ") with this error message: " + e.Message);
                return false;
            }
            return true;
        }

        public static DatabasePointcloud AddPointCloudInProject(string databaseDir, string pcName, Func<bool> databaseFinished = null, CancellationTokenSource cancelPipelineToken = null)
        {
            PointCloudManager PCManager = GetPointCloudParent();
            foreach (ENMSelectable existingPc in GetPointcloudChildren(PCManager))
            {
                if (existingPc is DatabasePointcloud ePC)
                {
                    // A cloud whose name and absolute directory both match is returned as is, so
                    // calling this twice with the same arguments does not add a duplicate node.
                    if (ePC.EModel.Name == pcName && ePC.DatabaseDirAbs == databaseDir)
                        return ePC;
                }
            }
            // The finish callback and cancellation source are passed to the new cloud so that it
            // can follow the pipeline that fills it.
            DatabasePointcloud dbPointcloud = new DatabasePointcloud(databaseDir, pcName, databaseFinished, cancelPipelineToken, createSpatialDB: true, createDisplayDBUnlessCreateSpatialDB: true);

            AddPointcloudInTheTree(dbPointcloud, PCManager);
            return dbPointcloud;
        }

        private static List<ENMSelectable> GetPointcloudChildren(PointCloudManager parent)
        {
            return NMUtilities.MainInvokeAsync(() =>
            {
                return parent.getChildsOfType(typeof(DatabasePointcloud));
            }).GetAwaiter().GetResult();
        }

        private static void AddPointcloudInTheTree(DatabasePointcloud pc, PointCloudManager parent)
        {
            NMUtilities.MainInvokeAsync(() =>
            {
                parent.AddChild(pc);
                parent.Refresh();
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Merges the point clouds into a new database cloud named after them (same attribute set
        /// required), in a command; afterwards the sources are kept or removed (FinishedMerge).
        /// </summary>
        public static void MergePointclouds(List<DatabasePointcloud> pointclouds, bool keepSources)
        {
            if (!ProjectIsSaved())
                return;
            // The merged attribute info starts as a copy of the first cloud's attributes with
            // default min and max values. The loop below then merges every cloud into it, the
            // first one included. A list with no clouds fails at index 0.
            var mergedAttInfo = AttributesInfo.CopyWithDefaultMinMax(pointclouds[0].databaseViewer.attributesInfo);
            foreach (DatabasePointcloud pc in pointclouds)
            {
                if (!mergedAttInfo.MergeAttributesInfo(pc.databaseViewer.attributesInfo))
                {
                    // The check stops at the first incompatible cloud, before any directory,
                    // pipeline or tree node has been created.
                    GlobalSingleton.LogError("Pointclouds with different attributes cannot be merged: " + pc.EModel.Name);
                    return;
                }
            }
            // Source names are joined with underscores, so clouds A and B produce a cloud and a
            // subfolder named A_B.
            string pcName = string.Join("_", pointclouds.Select(pc => pc.EModel.Name));
            string databaseDir = Path.Combine(DatabaseManager.GetDatabaseDirForCreation(), pcName);
            var pcDatabase = DatabaseManager.GetConverter(databaseDir, pcName, DatabasePipeline.DatabaseState.newDb, out var everythingOK, Alvetro.Utils.EMessageBox.ShowWarning);
            if (!everythingOK)
                return;
            // The new cloud is added to the tree before the command runs, and it is linked to the
            // pipeline's finish callback and cancellation token.
            AddPointCloudInProject(databaseDir, pcName, pcDatabase.DatabaseFinished, pcDatabase.GetCancellationToken);
            // The record sequences are taken here on the calling thread and only enumerated inside
            // the command.
            var pointcloudsRecords = pointclouds.Select(pc => pc.GetRecords_IEnumerable_m()).ToList();
            GlobalSingleton.addCommand("Merging point clouds into " + pcName,
                delegate (object par, progressCallback cb)
                {
                    Merge(pcName, pointcloudsRecords, mergedAttInfo, pcDatabase, cb);
                    // FinishedMerge changes the project tree, so it runs on the main thread after
                    // all records have been written.
                    NMUtilities.MainInvokeAsync(() => FinishedMerge(pointclouds, keepSources)).GetAwaiter().GetResult();
                }, null).commandAborted = () => pcDatabase.onDone(null);
        }

        /// <summary>
        /// An action that merges the pointcloud
        /// </summary>
        /// <param name="pcName">Name of the new Pointcloud</param>
        /// <param name="pointcloudsRecords">A list of IEnumerables that contain the records of the pointcloud in the second parameter</param>
        /// <param name="mergedAttInfo">The new AttiributesInfo of the fianl PointCloud</param>
        /// <param name="pcDatabase">The DatabasePipeline to use to merge the pointclouds</param>
        private static void Merge(string pcName, List<IEnumerable<DatabaseRecord>> pointcloudsRecords, AttributesInfo mergedAttInfo, DatabasePipeline pcDatabase, progressCallback cb)
        {
            // Does nothing unless the pipeline takes records (newDb or append).
            if (pcDatabase.GetDbState is DatabasePipeline.DatabaseState.newDb or DatabasePipeline.DatabaseState.append)
            {
                // Every source sequence is registered as a provider, and the source name is stored
                // to get the sourceId that is stamped on each point below.
                pcDatabase.AddProviderSource(pointcloudsRecords);

                pcDatabase.StoreSource(pcName, out var sourceId);
                // Pipeline progress is forwarded to the command's progress callback through
                // DatabaseManager.UpdateProgress.
                pcDatabase.ExecutePipeline(mergedAttInfo, (state, message, progress) => DatabaseManager.UpdateProgress(state, message, progress, cb));
                foreach (IEnumerable<DatabaseRecord> pointcloudRecords in pointcloudsRecords)
                {
                    foreach (DatabaseRecord record in pointcloudRecords)
                    {
                        double easting = record.X;
                        double northing = record.Y;
                        double depth = record.Z;
                        // Each record is copied with the same coordinates, attribute buffer and
                        // index, but with sourceID set to the new source, so all merged points
                        // belong to one source.
                        pcDatabase.AddRecords(new DatabaseRecord(easting, northing, depth, record.AttributesBuffer, record.BufferIndex) { sourceID = sourceId }, false);
                    }
                }
                // onDone(null) ends the pipeline. The same call is made when the command is
                // aborted.
                pcDatabase.onDone(null);
            }
        }

        /// <summary>
        /// Action taht deletes the sources pointcloud from the project after finiching the merge operation
        /// </summary>
        /// <param name="pointclouds">The pointclouds to delete from the project</param>
        /// <param name="keepSources">If it is true, the sources pointcloud will be keeped</param>
        private static void FinishedMerge(List<DatabasePointcloud> pointclouds, bool keepSources)
        {
            if (keepSources)
            {
                return;
            }

            // If the project no longer has a point cloud manager, there is nothing to remove and
            // the sources stay on disk.
            var pcManager = GlobalSingleton.DataModel.getSelectable<EProject>().getChild<PointCloudManager>();
            if (pcManager == null)
            {
                return;
            }

            foreach (DatabasePointcloud pc in pointclouds)
            {
                // The directory path is read before the node is removed from the tree.
                string path = pc?.DatabaseDirAbs;
                pcManager.RemoveChild(pc, ENMSelectable.RemoveEvents.DisconnectParent);
                try
                {
                    Directory.Delete(path, true);
                }
                catch (Exception e)
                {
                    // A delete failure is only logged, so the loop goes on removing the other
                    // sources and the project is still saved.
                    GlobalSingleton.LogError("Failed to delete source pointcloud: " + path + " from disk with this error message: " + e.Message);
                }
            }
            GlobalSingleton.DataModel.onSaveProject();
        }
    }
}

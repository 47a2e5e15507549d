/*
 * Groups the project's database pointclouds under one tree node stored in the PointClouds project
 * folder, and adds two context-menu actions after the base menu. GetContextMenuItems and
 * OnContextMenuCommand must stay in step: both fetch the pointcloud children and apply the same
 * more-than-one test, so the index the base hands back maps to the same item in both. Stopping
 * halts creation only on pointclouds whose database is unfinished. Merging lets the user pick at
 * least two pointclouds and choose whether their sources are kept or deleted.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using SelroNor;
using NaviModel.Pointcloud.Database;

namespace NaviModel.ProjectTree
{
    public class PointCloudManager : ProjectTreeManager
    {
        /// <summary>
        /// Project subfolder name passed to the base constructor and to GetFolderPath, so the tree
        /// node and the folder on disk share it.
        /// </summary>
        public static string savefolder = "PointClouds";

        public static new string s_GetTypeName()
        {
            return "PointClouds";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public PointCloudManager() : base(savefolder)
        {
        }


        public static string GetFolderPath(bool create = true)
        {
            return GlobalSingleton.DataModel.GetProjectFolder(savefolder, create);
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            // The list may come back null, which the merge test below allows for.
            var pointclouds = m_Children.OfType<DatabasePointcloud>(false);

            items.Add("Stop all creations");

            if (pointclouds != null && pointclouds.Count > 1)
            {
                items.Add("Merge Pointclouds");
            }
        }

        /// <summary>
        /// The base handles its own items first and returns the index counted from the items added
        /// here. Example: a result of 1 with three pointclouds skips Stop all creations (1 becomes
        /// 0) and runs the merge.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            int commands = base.OnContextMenuCommand(nIndex);

            var pointclouds = m_Children.OfType<DatabasePointcloud>(false);

            // Stop all creations is always in the menu, so its slot is always consumed.
            if (commands-- == 0) onStopAllCreations(pointclouds);

            if (pointclouds != null && pointclouds.Count > 1)
            {
                if (commands-- == 0) onMergePointclouds(pointclouds);
            }

            return commands;
        }
        
        private void onStopAllCreations(List<DatabasePointcloud> pointclouds)
        {
            foreach (var pointcloud in pointclouds)
            {
                if (!pointcloud.DatabaseFinished())
                {
                    pointcloud.onStopPointcloudCreation();
                }
            }
        }

        private void onMergePointclouds(List<DatabasePointcloud> pointclouds)
        {
            var toMerge = GlobalSingleton.DataModel.getSelectablesFromUser<DatabasePointcloud>("Choose pointclouds", null, null, pointclouds);

            if (toMerge == null || toMerge.Count < 2) return;

            // Index 2 is the Cancel label and aborts; the merge receives true only for index 0,
            // Keep Sources.
            int input = Alvetro.Utils.EMessageBox.Show("Choose merge result", "Merging pointclouds", "Keep Sources|Delete Sources|Cancel");

            if (input == 2) return;

            DatabaseUtil.MergePointclouds(toMerge, input == 0);
        }
    }
}

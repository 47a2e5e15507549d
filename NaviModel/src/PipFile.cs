/*
 * Represents one pipetracker source file as a project tree node, taking its display name and path
 * from the PtSource. The stored path is returned as the node's associated file and, when the node
 * is deleted, used to remove that file's points from the parent manager.
 */
using SelroNor;
using static Alvetro.GeneralObject.GPipe;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using NaviModel.ProjectTree;

namespace NaviModel
{
    public class PipFile : ENMSelectable
    {
        /// <summary>
        /// Set once in the constructor; the same string is returned as the associated file and
        /// handed to RemovePoints.
        /// </summary>
        private string path;

        public PipFile(PtSource source)
        {
            EModel.Name = source.name;
            path = source.path;
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            // Both the visibility and name properties are hidden for this node.
            pf.hasVisible = false;
            pf.hasName = false;
        }

        public static string s_GetTypeName()
        {
            return "PipFile";
        }

        /// <summary>
        /// Deleting the file node removes its points from the parent manager and recalculates the
        /// ranges. This expects a PipetrackerManager parent.
        /// </summary>
        public override void OnRemoved(RemoveEvents mode)
        {
            if (mode == RemoveEvents.DeleteObject)
            {
                var parent = getParent<PipetrackerManager>();
                parent.RemovePoints(path);
                // Runs after the removal, so the recalculation sees the reduced point set.
                parent.onRecalculate();
            }
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
        }

        protected override string getFileOrFolderAssociated()
        {
            return path;
        }
    }
}

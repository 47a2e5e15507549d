/*
 * Gathers drop options for a set of file paths from a fixed series of managers, each appending to
 * one shared list, and then executes every collected option in that order. execute returns false
 * only when no manager offered an option.
 */
using System.Collections.Generic;
using NaviModel.Pointcloud.Memory;
using NaviModel.ProjectTree;

namespace NaviModel
{
    public class DropGeneration2_jek
    {
        private string[] vFiles;

        public DropGeneration2_jek(string[] vFiles)
        {
            this.vFiles = vFiles;
        }

        internal bool execute()
        {
            var opts = collectOptions();
            if (opts.Count == 0)
            {
                return false;
            }

            // Every option runs; there is no choice between options here.
            foreach (var d in opts)
            {
                d.executeOption();
            }

            return true;
        }
    
        /* must be subclassed!*/
        public class DropOption
        {
            public virtual string getDescription()
            {
                return ToString();
            }

            /// <summary>
            /// The base does nothing; a subclass overrides this to do the work for its option.
            /// </summary>
            public virtual void executeOption()
            {
            }
        }

        /// <summary>
        /// The call order below sets the order in which options are executed.
        /// </summary>
        private List<DropOption> collectOptions()
        {
            var dropOptions = new List<DropOption>();

            VideoManager.getDropOptions(vFiles, dropOptions);
            ETrackDragDrop.getDropOptions(vFiles, dropOptions);
            RunlineManager.getDropOptions(vFiles, dropOptions);
            WaypointManager.getDropOptions(vFiles, dropOptions);
            MemoryPointCloud.getDropOptions(vFiles, dropOptions);
            ScourMonitoring.getDropOptions(vFiles, dropOptions);
            LinesManager.getDropOptions(vFiles, dropOptions);

            return dropOptions;
        }


    }
}

using System.Collections.Generic;
using System.IO;
using System.Linq;
using NaviModel.Pointcloud;
using NaviModel.Pointcloud.Memory;

namespace NaviModel.Pictures
{
    /// <summary>
    /// The photo part of a project, read from the project's pictures folder (DataModel.GetProjectTree): the
    /// photo settings, the program's own edits of the pictures, the picture poses, the transform pictures
    /// are saved with and the points of the memory point clouds open when the data model was last asked
    /// for it (the intensity table a new cloud is written from).
    /// </summary>
    public class ProjectTree
    {
        public readonly PictureProject project = new PictureProject();
        public readonly PicturePropertyStore picturePropertyForComputerEdits;
        public readonly PictureAlignments alignments;
        public readonly IPosTransform pictureTransform = new ENTransform(1);
        public IEnumerable<rgbiPoint> intensitytable;
        public readonly string folder;

        public ProjectTree(string folder)
        {
            this.folder = folder;
            picturePropertyForComputerEdits = new PicturePropertyStore(folder);
            alignments = new PictureAlignments(folder);
        }

        /// <summary>Takes the memory point clouds of the model now; their points are read when the table is enumerated.</summary>
        public void TakeIntensityTable(DataModel dm)
        {
            var clouds = dm.getSelectables<MemoryPointCloud>();
            intensitytable = clouds.SelectMany(c => c.GetAllrgbiPoints());
        }

        /// <summary>The pictures of a project are kept in its "Pictures" folder (the program's own layout).</summary>
        public static string PicturesFolder(string projectFolder) => Path.Combine(projectFolder, "Pictures");
    }
}

using System.IO;
using System.Linq;
using progressCallback = Alvetro.Common.MGeometry.progressCallback;

namespace NaviModel.Pointcloud.Memory
{
    public partial class MemoryPointCloud
    {
        /// <summary>Opens the file for writing (its folder is made) without locking it against readers; false when it can't be opened.</summary>
        private static bool WriteFileStreamNoLock(string fn, out Stream stream)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fn)));
                stream = new FileStream(fn, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                return true;
            }
            catch (IOException e)
            {
                GlobalSingleton.LogError(fn + " " + e.Message);
                stream = null;
                return false;
            }
        }

        /// <summary>Loads the points of a point cloud file (the layout of SaveBinary) into this cloud.</summary>
        internal void LoadPoints(string fn, progressCallback progress)
        {
            using (var br = new BinaryReader(File.OpenRead(fn)))
                LoadBinary(br, progress, Path.GetFileNameWithoutExtension(fn));
        }

        /// <summary>The size of the cloud: the longest edge of its bounding box, in centimetres (0 without points).</summary>
        public double GetScaleCentimeters() => m_rootNode?.m_boundingBox.LongestEdge() ?? 0;

        /// <summary>
        /// Opens a point cloud file as a new memory point cloud, named after its folder, in the open project
        /// (the last project; useLastProject says so, no other project is opened here).
        /// </summary>
        internal void createPointCloudFromFile(string fn, string folder, bool useLastProject)
        {
            var pc = new MemoryPointCloud();
            pc.LoadPoints(fn, null);
            pc.EModel.Name = Path.GetFileName(folder);
            GlobalSingleton.MF_Invoke(() => GetDataModel().GetMemPointcloudManager(true).AddChild(pc));
        }
    }
}

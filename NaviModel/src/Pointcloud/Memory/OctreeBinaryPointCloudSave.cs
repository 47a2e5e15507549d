using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NaviModel.Pointcloud.Memory
{
    /// <summary>
    /// Writes points, moved by a position transform, as a memory point cloud file (the layout of
    /// MemoryPointCloud.SaveBinary, which LoadBinary reads).
    /// </summary>
    public class OctreeBinaryPointCloudSave
    {
        private readonly IPosTransform transform;
        private readonly IEnumerable<rgbiPoint> intensitytable;
        private readonly string fileName;
        private readonly double intensityfrac0, intensityfrac1;
        private List<rgbiPoint> points;

        /// <summary>Points are taken from the intensity table by <see cref="completeSave"/>.</summary>
        public OctreeBinaryPointCloudSave(IPosTransform transform, IEnumerable<rgbiPoint> intensitytable, string fileName, double intensityfrac0, double intensityfrac1)
        {
            this.transform = transform;
            this.intensitytable = intensitytable;
            this.fileName = fileName;
            this.intensityfrac0 = intensityfrac0;
            this.intensityfrac1 = intensityfrac1;
        }

        public OctreeBinaryPointCloudSave(IPosTransform transform, List<rgbiPoint> points, string fileName)
        {
            this.transform = transform;
            this.fileName = fileName;
            this.points = points.Select(p => PointCloudTransform.Apply(transform, p)).ToList();
        }

        /// <summary>Takes the points of the table whose intensity lies between the two fractions of the table's intensity range.</summary>
        public void completeSave()
        {
            var all = intensitytable.ToList();
            double min = all.Count == 0 ? 0 : all.Min(p => p.i), max = all.Count == 0 ? 0 : all.Max(p => p.i);
            double from = min + intensityfrac0 * (max - min), to = min + intensityfrac1 * (max - min);
            points = all.Where(p => p.i >= from && p.i <= to).Select(p => PointCloudTransform.Apply(transform, p)).ToList();
        }

        public void WriteOut(BinaryWriter bw)
        {
            var pc = new MemoryPointCloud(points, MemoryPointCloud.PointCloudType.rgbi);
            pc.EModel.Name = Path.GetFileNameWithoutExtension(fileName);
            var tmp = Path.GetTempFileName();
            pc.SaveBinary(tmp, false);
            bw.Write(File.ReadAllBytes(tmp));
            File.Delete(tmp);
        }
    }
}

using System;
using System.Globalization;
using Alvetro.Utils;
using NaviModel.Pointcloud;
using NaviModel.Pointcloud.Memory;

namespace NaviModel.Photogrammetry
{
    /// <summary>
    /// Shows the vertices of an OBJ file (a SLAM result) as a point cloud: "v x y z" lines, with the
    /// vertex colour "v x y z r g b" (0..1) when given, else white. As for the other SLAM point
    /// clouds, metres become centimetres and z is negated.
    /// </summary>
    public static class ObjAsPointCloud
    {
        public static MemoryPointCloud Load(string name, string objFile)
        {
            MemoryPointCloud.OcNode root;
            var pc = new MemoryPointCloud(name, MemoryPointCloud.PointCloudType.RGB, out root);
            foreach (var line in EFile.ReadAllLines(objFile))
            {
                if (!line.StartsWith("v "))
                    continue;
                var f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length < 4)
                    continue;
                double x = double.Parse(f[1], CultureInfo.InvariantCulture);
                double y = double.Parse(f[2], CultureInfo.InvariantCulture);
                double z = double.Parse(f[3], CultureInfo.InvariantCulture);
                byte r = 254, g = 254, b = 254;
                if (f.Length >= 7)
                {
                    r = ToByte(f[4]);
                    g = ToByte(f[5]);
                    b = ToByte(f[6]);
                }
                root.AddPointParallel(new rgbiPoint() { x = x * 100.0, y = y * 100.0, z = -z * 100.0, r = r, g = g, b = b, i = 1.0 });
            }
            pc.Init(root);
            GlobalSingleton.MF_BeginInvoke(() =>
            {
                MemoryPointCloud.addPointCloud(pc);
            });
            return pc;
        }

        private static byte ToByte(string colour01)
        {
            return Convert.ToByte(Math.Max(0.0, Math.Min(double.Parse(colour01, CultureInfo.InvariantCulture) * 255.0, 254.0)));
        }
    }
}

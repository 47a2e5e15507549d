using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace NaviModel.Pointcloud.Memory
{
    public partial class MemoryPointCloud
    {
        public partial class OcNode
        {
            /// <summary>
            /// Writes the points under this node as tile files into folder: a node with few enough points, at the
            /// deepest level or without children is one tile, else each child is split in turn. No file shows a
            /// tile layout; this one is the program's own: the point count (int), then per point x, y, z in
            /// centimetres (doubles), r, g, b (bytes) and intensity (double). The thread is the one the save runs
            /// on; the tiles are written on it.
            /// </summary>
            /// <returns>The tiles written.</returns>
            public List<OcTile> SaveAsBin(PCSaveSettings settings, string folder, Thread thread)
            {
                var tiles = new List<OcTile>();
                SaveAsBin(settings, folder, "r", 0, tiles);
                return tiles;
            }

            private void SaveAsBin(PCSaveSettings settings, string folder, string name, int depth, List<OcTile> tiles)
            {
                if (children != null && depth < settings.maxDepth && GetNumberOfPoints() > settings.maxPointsPerTile)
                {
                    for (int i = 0; i < children.Length; i++)
                        children[i]?.SaveAsBin(settings, folder, name + i, depth + 1, tiles);
                    return;
                }
                var points = GetAllrgbiPoints().ToList();
                using (var bw = new BinaryWriter(File.Create(Path.Combine(folder, name + ".bin"))))
                {
                    bw.Write(points.Count);
                    foreach (var p in points)
                    {
                        bw.Write(p.x);
                        bw.Write(p.y);
                        bw.Write(p.z);
                        bw.Write(p.r);
                        bw.Write(p.g);
                        bw.Write(p.b);
                        bw.Write(p.i);
                    }
                }
                tiles.Add(new OcTile { name = name, pointCount = points.Count, min = new[] { m_boundingBox.MinVector.x, m_boundingBox.MinVector.y, m_boundingBox.MinVector.z },
                                     max = new[] { m_boundingBox.MaxVector.x, m_boundingBox.MaxVector.y, m_boundingBox.MaxVector.z } });
            }
        }
    }
}

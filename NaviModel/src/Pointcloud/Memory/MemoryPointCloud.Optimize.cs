using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;

namespace NaviModel.Pointcloud.Memory
{
    /// <summary>
    /// Thinning of a memory point cloud (points closer than a distance to a kept point are dropped) and the cache
    /// nodes: nodes of size 512, 1024 and 4096 hold an even sample of their subtree's points, drawn instead of the
    /// subtree when the node is small on screen.
    /// </summary>
    public partial class MemoryPointCloud
    {
        public partial class OcNode
        {
            /// <summary>
            /// Gives this inner node an even sample (every n-th point, at most splitSize) of the points of the leaves
            /// below it, relative to its own centre.
            /// </summary>
            private void createCacheNode(OptimizeProgressHandler handler)
            {
                var leaves = new List<OcNode>();
                collectLeaves(leaves);
                int total = 0;
                foreach (var leaf in leaves)
                    total += leaf.glPoints.Length / 3;
                if (total == 0)
                    return;
                int step = (total + splitSize - 1) / splitSize;
                int count = (total + step - 1) / step;
                bool hasColors = leaves.TrueForAll(l => l.glColors != null);
                bool hasIntensities = leaves.TrueForAll(l => l.glIntensities != null);
                var points = new float[count * 3];
                var colors = hasColors ? new byte[count * 3] : null;
                var intensities = hasIntensities ? new float[count] : null;
                int n = 0, k = 0;
                foreach (var leaf in leaves)
                {
                    float dx = (float)(leaf.center.x - center.x), dy = (float)(leaf.center.y - center.y), dz = (float)(leaf.center.z - center.z);
                    for (int i = 0; i < leaf.glPoints.Length / 3; i++, k++)
                    {
                        if (k % step != 0)
                            continue;
                        points[n * 3] = leaf.glPoints[i * 3] + dx;
                        points[n * 3 + 1] = leaf.glPoints[i * 3 + 1] + dy;
                        points[n * 3 + 2] = leaf.glPoints[i * 3 + 2] + dz;
                        if (colors != null)
                            System.Array.Copy(leaf.glColors, i * 3, colors, n * 3, 3);
                        if (intensities != null)
                            intensities[n] = leaf.glIntensities[i];
                        n++;
                    }
                }
                glPoints = points;
                glColors = colors;
                glIntensities = intensities;
                glTexCoordinates = null;
                handler?.Handle(count);
            }

            private void collectLeaves(List<OcNode> leaves)
            {
                if (children == null)
                {
                    if (glPoints != null)
                        leaves.Add(this);
                    return;
                }
                foreach (var child in children)
                    child?.collectLeaves(leaves);
            }

            /// <summary>Drops for good the points that OptimizePoints moved to the end of each leaf.</summary>
            internal void ApplyOptimization()
            {
                if (children != null)
                {
                    foreach (var child in children)
                        child?.ApplyOptimization();
                    return;
                }
                if (glPoints == null || OpimizedPointsCount == 0)
                    return;
                int keep = glPoints.Length / 3 - OpimizedPointsCount;
                System.Array.Resize(ref glPoints, keep * 3);
                if (glColors != null)
                    System.Array.Resize(ref glColors, keep * 3);
                if (glIntensities != null)
                    System.Array.Resize(ref glIntensities, keep);
                glTexCoordinates = null;
                _selected = false;
                _partlySelected = false;
                _selectedIds = null;
                OpimizedPointsCount = 0;
            }
        }

        class OptimizeSettings : Host
        {
            public double distance_m = 0.01;

            public void ExposeGui(Handler v)
            {
                v.DoubleWithXYUnit("Minimum distance between points", ref distance_m);
            }
        }

        /// <summary>
        /// Thins the cloud: of points closer together than a distance the user gives, one is kept. The user then
        /// applies the result (the others are dropped) or discards it.
        /// </summary>
        public void onOptimizePointCloud()
        {
            const string task = "Optimize point cloud";
            if (m_rootNode == null)
                return;
            var s = new OptimizeSettings();
            if (!new AutoForm(s, task).ShowDialog(GlobalSingleton.MF))
                return;
            float d_cm = (float)(s.distance_m * 100);
            OptmizedPointsCount = 0;
            ProgressForm.StartBlocking(task, "Optimizing points", ti =>
            {
                _currentOptimizeHandler = new OptimizeProgressHandler(ti, m_rootNode.GetNumberOfPoints());
                m_rootNode.OptimizePoints(d_cm * d_cm, _currentOptimizeHandler);
            });
            _currentOptimizeHandler = null;
            if (new AutoForm(new OptimizeApplyForm(this), task).ShowDialog(GlobalSingleton.MF))
            {
                m_rootNode.ApplyOptimization();
                m_rootNode.UpdateBoundingBox();
                GlobalSingleton.CmdManager.Add("Optimizing PointCloud", (o, cb2) => UpdateCacheNodes(cb2, false));
            }
            OptmizedPointsCount = 0;
            Refresh();
        }

        /// <summary>Builds the cache nodes again (after the points changed); with updateRotation the node rotations first.</summary>
        private void UpdateCacheNodes(progressCallback cb, bool updateRotation)
        {
            if (m_rootNode == null)
                return;
            if (updateRotation)
                UpdateTreeRotations();
            cb?.Invoke(0, "Updating cache nodes");
            m_rootNode.UpdateCacheNodes(null);
            cb?.Invoke(1, "Updating cache nodes");
            Refresh();
        }
    }
}

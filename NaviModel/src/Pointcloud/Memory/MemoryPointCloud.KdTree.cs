using System.Collections.Generic;
using System.Linq;
using Alvetro.Utils;

namespace NaviModel.Pointcloud.Memory
{
    public partial class MemoryPointCloud
    {
        public partial class OcNode
        {
            /// <summary>What getTouchPoint found at the nearest point: its GL intensity (NaN without) and tag set (0 for none).</summary>
            internal class TouchData
            {
                public float intensity = float.NaN;
                public int tagset;
            }

            /// <summary>
            /// A node of the kd-tree that OptimizePoints builds over a leaf's points: loc is
            /// { x, y, z, index of the point in the leaf }, split on x, y and z in turn.
            /// </summary>
            internal class KdNode
            {
                public float[] loc;
                public int axis;
                public KdNode left, right;
            }

            /// <summary>
            /// Widens dmin..dmax to the heights of the points below this node (absolute, centimetres) and adds their
            /// intensities (real values) to the histogram.
            /// </summary>
            internal void FitPalette(ref double dmin, ref double dmax, AdaptiveHistogram intensities)
            {
                if (children != null)
                {
                    foreach (var child in children)
                        child?.FitPalette(ref dmin, ref dmax, intensities);
                    return;
                }
                if (glPoints == null)
                    return;
                for (int i = 0; i < glPoints.Length / 3; i++)
                {
                    double z = glPoints[i * 3 + 2] + center.z;
                    if (z < dmin) dmin = z;
                    if (z > dmax) dmax = z;
                    if (glIntensities != null)
                        intensities.add(rootCloud.GlIntensityToReal(glIntensities[i]));
                }
            }

            /// <summary>Adds, for each leaf with selected points, the offsets of those points under the leaf's key ("E{x}N{y}Z{z}", centre cut to whole centimetres).</summary>
            internal void CollectSelectedIDs(System.Collections.Concurrent.ConcurrentDictionary<string, List<int>> ids)
            {
                if (children != null)
                {
                    foreach (var child in children)
                        child?.CollectSelectedIDs(ids);
                    return;
                }
                if (glPoints == null || !(_selected || _partlySelected))
                    return;
                var selected = _partlySelected && _selectedIds != null ? new List<int>(_selectedIds) : Enumerable.Range(0, glPoints.Length / 3).Select(i => i * 3).ToList();
                ids["E" + ((int)center.x) + "N" + ((int)center.y) + "Z" + ((int)center.z)] = selected;
            }

            /// <summary>Builds a balanced kd-tree by splitting at the median of each axis in turn; null for no points.</summary>
            private static KdNode CreateKdTree(float[][] points, int depth)
            {
                if (points.Length == 0)
                    return null;
                int axis = depth % 3;
                var sorted = points.OrderBy(p => p[axis]).ToArray();
                int median = sorted.Length / 2;
                return new KdNode
                {
                    loc = sorted[median],
                    axis = axis,
                    left = CreateKdTree(sorted.Take(median).ToArray(), depth + 1),
                    right = CreateKdTree(sorted.Skip(median + 1).ToArray(), depth + 1),
                };
            }

            /// <summary>
            /// Thins the points of the tree: starting at loc and going on through the tree, each point that is kept
            /// puts every other point closer than the distance (squared) into optToBeDeleted, once each.
            /// </summary>
            private void OptimizeKdTree(KdNode tree, float[] loc, float distSquared_cm)
            {
                var deleted = new HashSet<int>();
                var order = new List<float[]> { loc };
                var nodes = new Stack<KdNode>();
                nodes.Push(tree);
                while (nodes.Count > 0)
                {
                    var n = nodes.Pop();
                    if (n == null)
                        continue;
                    if (n.loc != loc)
                        order.Add(n.loc);
                    nodes.Push(n.right);
                    nodes.Push(n.left);
                }
                foreach (var p in order)
                {
                    if (deleted.Contains((int)p[3]))
                        continue;
                    markNear(tree, p, distSquared_cm, deleted);
                }
                optToBeDeleted.AddRange(deleted);
            }

            /// <summary>Adds to deleted the index of every point of the subtree closer to p than the distance, p itself excepted.</summary>
            private static void markNear(KdNode node, float[] p, float distSquared_cm, HashSet<int> deleted)
            {
                if (node == null)
                    return;
                float dx = node.loc[0] - p[0], dy = node.loc[1] - p[1], dz = node.loc[2] - p[2];
                if (node.loc != p && dx * dx + dy * dy + dz * dz < distSquared_cm)
                    deleted.Add((int)node.loc[3]);
                float d = p[node.axis] - node.loc[node.axis];
                // The far side can only hold near points when the splitting plane itself is near.
                markNear(d < 0 ? node.left : node.right, p, distSquared_cm, deleted);
                if (d * d < distSquared_cm)
                    markNear(d < 0 ? node.right : node.left, p, distSquared_cm, deleted);
            }
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using OpenTK;

namespace NaviModel.Pointcloud.Memory
{
    public partial class MemoryPointCloud
    {
        List<PointInfo> linePointInfos;

        /// <summary>
        /// The points behind the vertices of the root's tessellation, in vertex order (the root's points leaf by
        /// leaf); made again when the vertex count has changed.
        /// </summary>
        List<PointInfo> _linePointInfos
        {
            get
            {
                if (linePointInfos == null || linePointInfos.Count != m_rootNode.nodetess.vertexCount)
                    linePointInfos = m_rootNode.CollisionPoints.SelectMany(r => r.m_points).ToList();
                return linePointInfos;
            }
        }

        /// <summary>
        /// One point as the select tool's volume tests and the colour passes take it: its position in floats (three;
        /// the octree's collision records hold it relative to DataModel.PtCloudLocRef), its intensity and colour, how the last volume test matched it (matchType,
        /// MPCSelectTool.MATCH_SELECTED inside a selection box, 0 outside), and its neighbours along a row (next) and
        /// along a column (right) when the points are laid out as a map.
        /// </summary>
        public class PointInfo
        {
            public Vector3 three;
            public double I;
            public byte R, G, B;
            public int matchType;
            public PointInfo next, right;

            /// <summary>The point with its world position (three taken relative to DataModel.PtCloudLocRef).</summary>
            public static implicit operator rgbiPoint(PointInfo p)
            {
                var reference = GlobalSingleton.DataModel.PtCloudLocRef;
                return new rgbiPoint { x = p.three.X + reference.x, y = p.three.Y + reference.y, z = p.three.Z + reference.z, i = p.I, r = p.R, g = p.G, b = p.B };
            }
        }
    }
}

/*
 * Gathers point-cloud nodes for the OpenCL noise calculation. Each Add stores a node's GL floats,
 * selection, database indices and global coordinates, and updates the node and point counts.
 * GetPts expands global coordinates into vectors, optionally keeping only selected points.
 * SetupInformationArray flattens the nodes that have info into parallel lists, with a six-int
 * header per node.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;

namespace NaviModel.EC3D
{
    public class OpenClDtoInfo
    {
        public XyzPointInfo Info;
        /// <summary>
        /// Three floats per point.
        /// </summary>
        public float[] GlPoints;
        /// <summary>
        /// Offsets of each selected point's x value in the coordinate array (k * 3). They are
        /// binary-searched, so they must be sorted ascending.
        /// </summary>
        public List<int> SelectedIds;
        public List<int> dbRawIdxs; // index back into database raw data array.
        public double[] GlobalCoordinates;
    }

    public class OpenClDto {
        public ConcurrentBag<OpenClDtoInfo> DataBag { get; } = new ConcurrentBag<OpenClDtoInfo>();

        // A list of nodePointInfo for only nodes in context when the DTO is created
        public List<XyzPointInfo> NodePointInfo { get; } = new List<XyzPointInfo>();

        /// <summary>
        /// Sum of GlPoints.Length / 3 over all added nodes, including those without info. A node
        /// with 300 floats adds 100.
        /// </summary>
        public int PointCount { get; private set; }

        public int NodeCount { get; private set; }

        public void Add(XyzPointInfo info, float[] glPoints, List<int> selectedIds, List<int> dbRawIdxs = null, double[] globalCoordinates = null, List<int> dontUseIds= null)
        {
            var dtoInfo = new OpenClDtoInfo
            {
                Info = info,
                GlPoints = glPoints,
                SelectedIds = selectedIds,
                dbRawIdxs = dbRawIdxs,
                GlobalCoordinates = globalCoordinates
            };
            DataBag.Add(dtoInfo);

            if (info != null)
                this.NodePointInfo.Add(info);
            
            NodeCount++;
            PointCount += glPoints.Length / 3;
        }

        public List<EVector3D> GetPts(bool selectedOnly = false)
        {
            var pts = new List<EVector3D>();
            foreach (var i in DataBag)
            {
                // With selectedOnly, a node without a selection contributes nothing. Nodes without
                // global coordinates are always skipped.
                if (selectedOnly && i.SelectedIds == null)
                    continue;
                if (i.GlobalCoordinates == null)
                    continue;
                for (var k = 0; k < i.GlobalCoordinates.Length / 3; k++)
                {
                    if (selectedOnly && i.SelectedIds.BinarySearch(k * 3) < 0)
                        continue;
                    var pt = new EVector3D(i.GlobalCoordinates[3 * k], i.GlobalCoordinates[3 * k + 1], i.GlobalCoordinates[3 * k + 2]);
                    pts.Add(pt);
                }
            }

            return pts;
        }

        public void SetupInformationArray(ref List<EVector3D> nodeCenterPosition, ref List<int[]> informationPoints, ref List<float[]> pointList, ref List<double[]> globalPointList)
        {
            // startIndex counts floats, not points. For nodes of 30 and 60 floats it is 0, then
            // 30.
            int startIndex = 0;
            EVector3D origin = null;
            foreach (var nodeInfo in this.DataBag)
            {
                // Nodes without Info are left out of all four lists.
                if (nodeInfo.Info != null)
                {
                    // The first node with info becomes the origin. Offsets are origin minus node
                    // position, truncated by the int cast. For origin X 1000.7 and node X 1200.2,
                    // the offset is -199.5, stored as -199.
                    if (origin == null)
                    {
                        origin = new EVector3D(nodeInfo.Info.X, nodeInfo.Info.Y, nodeInfo.Info.Z);
                    }

                    var offsetX = origin.x - nodeInfo.Info.X;
                    var offsetY = origin.y - nodeInfo.Info.Y;
                    var offsetZ = origin.z - nodeInfo.Info.Z;

                    // The header holds start, float count, size, and the x, y and z offsets.
                    informationPoints.Add(new int[] { startIndex, nodeInfo.GlPoints.Length, (int) nodeInfo.Info.Size, (int) offsetX, (int) offsetY, (int) offsetZ });
                    // Node centres are scaled by 0.01.
                    nodeCenterPosition.Add(new EVector3D(nodeInfo.Info.X * 0.01, nodeInfo.Info.Y * 0.01, nodeInfo.Info.Z * 0.01));
                    pointList.Add(nodeInfo.GlPoints);
                    globalPointList.Add(nodeInfo.GlobalCoordinates);
                    startIndex += nodeInfo.GlPoints.Length;
                }
            }
        }
    }

    public class XyzPointInfo
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double GlPointLength { get; set; }
        public double Xmax { get; set; }
        public double Xmin { get; set; }
        public double Ymax { get; set; }
        public double Ymin { get; set; }
        public double Zmax { get; set; }
        public double Zmin { get; set; }
        public double Size { get; set; }
    }
}

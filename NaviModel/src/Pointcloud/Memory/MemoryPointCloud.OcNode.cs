/*
 * Stores and serves one node of an in-memory point cloud octree: it turns gathered points into
 * center-relative float, color and intensity arrays, draws them with frustum culling and level of
 * detail, picks points under a ray, answers nearest-neighbour queries, serializes the subtree and
 * tracks selection state. Points arrive in _parrallelPoints, become glPoints in
 * PreparePointsParrallel, then feed UpdateTextureCoordinates, UpdateBoundingBox and
 * UpdateRotation, which derive per-node render data that drawgl, getTouchPoint and the selection
 * methods read. Nodes share the rootCloud settings and the camera in GlobalSingleton.glp. drawgl
 * skips any node whose RotatedBoundingBox is null, so either LoadBinary or UpdateRotation must
 * have set it before drawing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using Alvetro.Common.MGeometry;
using CaltaTec;
using static CaltaTec.ECamera;
using ZenbeDex;
using Alvetro.DBIO;
using Alvetro.Utils;
using Alvetro.Utils;
using Alvetro.Common.PointCloud;
using OpenTK.Graphics.OpenGL;


namespace NaviModel.Pointcloud.Memory
{
    public partial class MemoryPointCloud : ETopping, Importable, IManipulatable, Alvetro.Utils.EventSender.Listener, IPointcloudToolbar, IPaletteHost
    {
        #region OcNode

        public partial class OcNode
        {
            /// <summary>
            /// Consumes the gathered points, optionally in a new random order each call, into
            /// glPoints as three floats per point relative to center. It also fills glColors when
            /// the cloud type has the RGB flag and glIntensities when it has the Intensity flag,
            /// and grows m_boundingBox with the absolute coordinates. After a successful pass the
            /// buffer is dropped and pointsReady is set. A call with nothing gathered only
            /// refreshes _rotatedOcCorners.
            /// </summary>
            public void PreparePointsParrallel(bool random = true)
            {
                #region Check Children
                if (children != null)
                {
                    // A node whose eight child slots are all null is turned into a leaf, so later
                    // checks of children == null treat it as one.
                    if (children.All(x => x == null)) children = null;
                }
                #endregion

                if (_parrallelPoints != null && _parrallelPoints.Any())
                {
                    #region Random order
                    IEnumerable<rgbiPoint> d = null;
                    if (random)
                    {
                        Random rng = new Random();
                        // ToArray takes a snapshot before ordering, and OrderBy computes one
                        // random key per element. The enumeration itself is deferred until the
                        // foreach below.
                        d = _parrallelPoints.ToArray().OrderBy(_ => rng.Next());
                    }
                    else d = _parrallelPoints;
                    #endregion

                    #region Prepare Lists
                    // Array sizes come from the point count: 3 floats and 3 color bytes per point,
                    // and 1 intensity per point.
                    int c = _parrallelPoints.Count;
                    glPoints = new float[c * 3];
                    if (rootCloud._pointCloudType.HasFlag(PointCloudType.RGB))
                    {
                        glColors = new byte[c * 3];
                    }
                    if (rootCloud._pointCloudType.HasFlag(PointCloudType.Intensity))
                    {
                        glIntensities = new float[c];
                    }
                    #endregion

                    #region Set Lists

                    int pointIndex = 0;
                    foreach (var p in d)
                    {
                        // The box keeps absolute coordinates while glPoints keeps offsets. For
                        // example, point (105, 20, 3) with center (100, 0, 0) is stored as (5, 20,
                        // 3).
                        m_boundingBox.Add(p.x, p.y, p.z);
                        glPoints[pointIndex] = (float)(p.x - center.X);
                        glPoints[pointIndex + 1] = (float)(p.y - center.Y);
                        glPoints[pointIndex + 2] = (float)(p.z - center.Z);
                        if (glColors != null)
                        {
                            glColors[pointIndex] = p.r;
                            glColors[pointIndex + 1] = p.g;
                            glColors[pointIndex + 2] = p.b;
                        }
                        if (glIntensities != null)
                        {
                            // The intensity is mapped by the root cloud and clamped to [0, 1].
                            // pointIndex advances by 3 per point, so pointIndex / 3 is the point
                            // number; the third point has pointIndex 6 and goes to slot 2.
                            double gl = rootCloud.IntensityToGl(p.i);
                            if (gl > 1.0) gl = 1.0;
                            else if (gl < 0.0) gl = 0.0;
                            glIntensities[pointIndex / 3] = (float)gl;
                        }
                        pointIndex += 3;
                    }
                    #endregion

                    #region Check Finish and close

                    // Dropping the buffer makes a repeated call skip the conversion.
                    _parrallelPoints = null;
                    pointsReady = true;
                    #endregion
                }

                // This runs even when no points were converted, resetting the corners to the
                // unrotated axis-aligned box until UpdateRotation transforms them.
                _rotatedOcCorners = m_boundingBox.GetCorners();
            }

            /// <summary>
            /// Recurses into every non-null child, then gives each point of this node two texture
            /// coordinates. The first is its position inside the depth colour window and the second
            /// is a fade value from its distance to the manipulator position, capped at fadeDist.
            /// The pair for entry i of the collected point list is written at i * 2.
            /// </summary>
            internal void UpdateTextureCoordinates(double fadeDist, float depthColMax)
            {
                #region Check Children and call
                if (children != null)
                {
                    foreach (var c in children.Where(n => n != null)) c.UpdateTextureCoordinates(fadeDist, depthColMax);
                }
                #endregion

                if (glPoints != null)
                {
                    int c = glPoints.Count() / 3;
                    glTexCoordinates = new float[c * 2];

                    var viewpoint = rootCloud.GetManipulatorPosition();
                    List<EVector3D> p = new List<EVector3D>();
                    // Collects this node's points as absolute coordinates, and the loop below
                    // walks them in list order.
                    GetAllxyzPoints(p, rootCloud, null, false);
                    var fadeDistance = fadeDist;
                    // The depth window has width _depthColorRange, is centered on the cloud's
                    // Center.Z and is shifted by the offset. For example, Center.Z 100, range 50
                    // and offset 10 give the window [85, 135].
                    var depthMin = rootCloud.Center.Z - rootCloud._depthColorRange / 2;
                    var depthMax = rootCloud.Center.Z + rootCloud._depthColorRange / 2;
                    #region DepthColor
                    depthMin += rootCloud._depthColorCenterOffset;
                    depthMax += rootCloud._depthColorCenterOffset;
                    #endregion

                    for (int i = 0; i < p.Count; i++)
                    {
                        var dist = viewpoint.Distance(p[i]);
                        if (dist > fadeDistance) dist = fadeDistance;
                        if (dist < 0) dist = 0;
                        // This is a cosine ease from 0 to 1. Distance 0 gives cos 0 = 1, so u = 0.
                        // Half the fade distance gives cos(pi/2) = 0, so u = 0.5. The full fade
                        // distance gives cos pi = -1, so u = 1.
                        float u = 1f - (float)((System.Math.Cos(dist / fadeDistance * (float)System.Math.PI) + 1) / 2); //0 Bis 1

                        #region DepthColor

                        // With the window [85, 135], z = 110 maps to 25 / 50 = 0.5. Only the upper
                        // bound is clamped here, so z below depthMin yields a negative value.
                        float dc = (float)((p[i].z - depthMin) / (depthMax - depthMin));
                        if (dc > 1f) dc = 1f;
                        glTexCoordinates[i * 2] = dc;
                        #endregion

                        glTexCoordinates[(i * 2) + 1] = u;
                    }
                }
            }

            /// <summary>
            /// Works post-order: children refresh their boxes first, then this node's box is
            /// rebuilt from scratch as their union, so it can shrink as well as grow. Leaves keep
            /// the box set in PreparePointsParrallel or LoadBinary.
            /// </summary>
            public void UpdateBoundingBox()
            {
                #region Check Children and call
                if (children != null)
                {
                    m_boundingBox = new EBoundingBox();
                    foreach (var child in children.Where(n => n != null))
                    {
                        child.UpdateBoundingBox();
                        m_boundingBox.Add(child.m_boundingBox);
                    }
                }
                #endregion
            }

            /// <summary>
            /// Walks down only through nodes whose inflated box the ray hits and appends every
            /// reached node without children to v. Such leaves can include nodes with no points.
            /// </summary>
            internal void collectTouchedLeafs(EVector3D source, EVector3D rayDir, List<OcNode> v)
            {
                #region Map Coords
                // The margin grows with camera distance; a CameraDistance_cm of 5000 inflates the
                // box by 5 units on each side.
                var inflateDistance = GlobalSingleton.glp.Camera.CameraDistance_cm / 1000;

                EBoundingBox bb = new EBoundingBox(m_boundingBox);
                bb.Inflate(inflateDistance);
                if (!bb.Intersects(source, rayDir)) return;
                #endregion

                if (children == null)
                {
                    v.Add(this);
                }
                else
                {
                    foreach (var c in children)
                    {
                        if (c != null)
                            c.collectTouchedLeafs(source, rayDir, v);
                    }
                }
            }

            /// <summary>
            /// nearestp and nearestd are passed by ref so that several leaves compete for one
            /// result across calls. A point qualifies when it lies in front of pos along the ray
            /// and within the cursor tolerance of the ray line. Among those, the smallest dot
            /// product along the ray wins. td receives that point's intensity and tagset.
            /// </summary>
            internal void getTouchPoint(EVector3D pos, EVector3D ray, ref EVector3D nearestp, TouchData td, ref double nearestd, PointCloudMerger pcMerger, MemoryPointCloud parent)
            {
                if (glPoints == null) return;

                // Adding the center back to the stored offsets rebuilds absolute coordinates
                // comparable with pos.
                double cx = center.x;
                double cy = center.y;
                double cz = center.z;

                for (int pindex = 0; pindex < glPoints.Length;)
                {
                    EVector3D p = new EVector3D();
                    p.x = glPoints[pindex++] + cx;
                    p.y = glPoints[pindex++] + cy;
                    p.z = glPoints[pindex++] + cz;

                    // d is the projection of the offset onto the ray; a negative value means the
                    // point lies behind pos.
                    double d = ray.dot(p - pos);
                    if (d < 0) continue;

                    // The pixel tolerance is converted to a world size at the point's depth, so
                    // farther points get a wider tolerance. Squared distances are compared to
                    // avoid a square root.
                    var dist = GlobalSingleton.glp.Camera.LogicSizeFast_cm(GLParameters.mouseTouchDistance_px, p);
                    var underCursor = p.SquaredDistanceToLine(pos, ray) < dist * dist;
                    if (underCursor && d < nearestd)
                    {
                        // The merger filter runs only for points that already beat the current
                        // best, so its cost is paid for candidates alone.
                        if (pcMerger != null && pcMerger.HideSomePoint(parent) && !pcMerger.IsValidTarget(p.x, p.y, p.z))
                            continue;

                        nearestp = p;
                        nearestd = d;
                        // pindex has already moved past this point's three floats. After the
                        // second point pindex is 6, giving index (6 - 3) / 3 = 1.
                        int pos3Index = (pindex - 3) / 3;

                        #region TagSet
                        // The fields are reset first so that a winner without intensity or tagset
                        // does not keep values from an earlier winner. NaN marks a missing
                        // intensity.
                        td.intensity = float.NaN;
                        td.tagset = 0;
                        if (glIntensities != null)
                        {
                            td.intensity = glIntensities[pos3Index];
                        }
                        if (tagset != null)
                        {
                            td.tagset = tagset[pos3Index];
                        }
                        #endregion
                    }
                }
            }

            /// <summary>
            /// Colours the box red when fully selected, blue when partly selected and grey
            /// otherwise. The push and pop restore the enable state changed while drawing.
            /// </summary>
            private void drawBoundingBox(GLParameters Glp)
            {
                eGl.PushAttributes(eGl.AttributeMask.EnableBit);
                if (_selected) eGl.glColor(200, 20, 20);
                else if (_partlySelected) eGl.glColor(20, 20, 200);
                else eGl.glColor(200, 200, 200);
                Glp.DrawLineBoxAbs(m_boundingBox);
                eGl.PopAttributes();
            }

            private void drawRotatedBoundingBox(GLParameters Glp)
            {
                // Adds three polylines: the closed bottom loop 0-3, the closed top loop 4-7, and a
                // zigzag 0-4-5-1-2-6-7-3. The zigzag supplies the four vertical edges 0-4, 5-1,
                // 2-6 and 7-3, and repeats three edges of the two loops.
                var corners = RotatedBoundingBox.GetCorners();
                List<EVector3D> bottom = new List<EVector3D>() { corners[0], corners[1], corners[2], corners[3], corners[0] };
                List<EVector3D> top = new List<EVector3D>() { corners[4], corners[5], corners[6], corners[7], corners[4] };
                List<EVector3D> line = new List<EVector3D>() { corners[0], corners[4], corners[5], corners[1], corners[2], corners[6], corners[7], corners[3] };
                Glp.DebugLines.Add(bottom);
                Glp.DebugLines.Add(top);
                Glp.DebugLines.Add(line);
            }

            /// <summary>
            /// Draws the octree cell as a cube of edge size around center, not the data box.
            /// Colours cycle with size: 32, 256 and 2048 are green, 64, 512 and 4096 are blue, and
            /// every other size is red. A size of 512 gives a half-extent of 256.
            /// </summary>
            private void drawOcTree(GLParameters Glp)
            {
                eGl.PushAttributes(eGl.AttributeMask.EnableBit);
                if (size == 32 || size == 256 || size == 2048)
                    eGl.glColor(50, 200, 50);
                else if (size == 64 || size == 512 || size == 4096)
                    eGl.glColor(50, 50, 200);
                else eGl.glColor(200, 50, 50);
                EBoundingBox bb = new EBoundingBox();
                var sizevec = new EVector3D(size / 2, size / 2, size / 2);
                bb.Add(center + sizevec);
                bb.Add(center - sizevec);
                Glp.DrawLineBoxAbs(bb);
                eGl.PopAttributes();
            }

            /// <summary>
            /// Recurses into children first. It then transforms this node's eight box corners and
            /// its center through reverseTransformation with a homogeneous divide. It stores the
            /// transformed center, a transformed z axis for setupTexGen, an axis-aligned box around
            /// the transformed corners, and half that box's diagonal as the radius.
            /// </summary>
            public void UpdateRotation(EMatrix reverseTransformation)
            {
                #region Check Children and call
                if (children != null)
                {
                    RotatedBoundingBox = new EBoundingBox();
                    foreach (var child in children)
                    {
                        if (child != null)
                        {
                            child.UpdateRotation(reverseTransformation);
                            RotatedBoundingBox.Add(child.RotatedBoundingBox);
                        }
                    }
                }
                #endregion

                #region ROTATED OcNode
                // The center is appended as a ninth point so the same loop transforms it. It is
                // taken out again and the array is shrunk back to eight corners below.
                _rotatedOcCorners = m_boundingBox.GetCorners();
                System.Array.Resize(ref _rotatedOcCorners, _rotatedOcCorners.Length + 1);
                _rotatedOcCorners[_rotatedOcCorners.Length - 1] = new EVector3D(center);
                

                double[] newPoint = new double[4];
                foreach (var p in _rotatedOcCorners)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        // Row j of the 4x4 matrix is multiplied by (x, y, z, 1), and the first
                        // three results are divided by the fourth. With an identity matrix w is 1
                        // and the point is unchanged.
                        newPoint[j] = p.x * reverseTransformation[j, 0] + p.y * reverseTransformation[j, 1] + p.z * reverseTransformation[j, 2] + 1 * reverseTransformation[j, 3];
                    }
                    p.x = newPoint[0] / newPoint[3];
                    p.y = newPoint[1] / newPoint[3];
                    p.z = newPoint[2] / newPoint[3];
                }
                var transformationMatrix3d = new EMatrix3D(reverseTransformation.t());
                // This is the z axis multiplied by a 3x3 matrix built from the transposed
                // transformation. setupTexGen uses it as the direction of the depth gradient.
                _downVec = transformationMatrix3d * new EVector3D(0, 0, 1);
                _rotatedOcCenter = _rotatedOcCorners[_rotatedOcCorners.Length - 1];
                System.Array.Resize(ref _rotatedOcCorners, _rotatedOcCorners.Length - 1);
                RotatedBoundingBox = new EBoundingBox();
                RotatedBoundingBox.Add(_rotatedOcCorners);
                _rotatedOcRadius = RotatedBoundingBox.Diagonal() / 2;
                #endregion
            }
            /// <summary>
            /// Sets the texture coordinate generation plane so that a vertex gets the coordinate
            /// dot(downVec, v) / range + q. A vertex one full range further along downVec shifts by
            /// 1. With range 100, ocCenter.z 150 and colorCenter 100, q = 50 / 100 + 0.5 = 1.0.
            /// </summary>
            private void setupTexGen(double colorCenter)
            {
                var ocCenter = _rotatedOcCenter;
                var totalRange = rootCloud.DepthColorRange;

                var downVec = _downVec;
                var sDepthCol = downVec.x / totalRange;
                var tDepthCol = downVec.y / totalRange;
                var rDepthCol = downVec.z / totalRange;
                var qDepthCol = (ocCenter.z - colorCenter) * (1 / totalRange) + 0.5;
                eGl.TextureGenS(new double[] { sDepthCol, tDepthCol, rDepthCol, qDepthCol });

            }

            /// <summary>
            /// Only recurses; no node draws anything here. OfType already removes null entries.
            /// </summary>
            public void DrawDebugPoints()
            {
                if (children != null)
                {
                    foreach (var c in children?.OfType<OcNode>().Where(x => x != null))
                    {
                        c.DrawDebugPoints();
                    }
                }
            }

            /// <summary>
            /// Culls by the camera clip code of RotatedBoundingBox and draws nothing for a node
            /// without one. A ready leaf draws its own points. An interior node that holds points
            /// can draw them instead of its children when it is small on screen. Otherwise the
            /// children are drawn farthest first.
            /// </summary>
            internal void drawgl(GLParameters Glp, MemoryPointCloud rootCloud, bool checkClipCode = true)
            {
                if (rootCloud.DrawOcTree) drawOcTree(Glp);
                if (RotatedBoundingBox != null)
                {
                    ClipCode clipCode = (checkClipCode) ? Glp.Camera.CalculateClipCode(RotatedBoundingBox.GetCorners()) : ClipCode.Inside;
                    if (clipCode == ClipCode.Outside) return;
                    else
                    {
                        if (children == null && pointsReady)
                        {
                            drawglPoints(Glp, rootCloud, false);
                        }
                        else
                        {
                            #region LOD
                            var cp = Glp.Camera.PositionENZ_cm;
                            bool displayChildren = true;
                            // Level of detail applies only when the node has points, neither
                            // _hideOptimized nor debugBool is set, and the camera is outside the
                            // box. The node's projected size is measured at the box point closest
                            // to the camera.
                            if (glPoints != null && !rootCloud._hideOptimized && !rootCloud.debugBool && !RotatedBoundingBox.Contains(Glp.Camera.PositionENZ_cm))
                            {
                                var nc = RotatedBoundingBox.ClosestPointFast(Glp.Camera.PositionENZ_cm);
                                double screenSize = Glp.Camera.ScreenSize_px(size, nc);

                                // Sizes 4096 and 1024 stop below 40 px and size 512 below 50 px;
                                // every other size always descends. For example, a 512 node
                                // projecting to 45 px draws its own points and skips its children.
                                if ((size == 4096 && screenSize < 40) ||
                                    (size == 1024 && screenSize < 40) ||
                                    (size == 512 && screenSize < 50))
                                {
                                    displayChildren = false;

                                    #region Debug
                                    // With debugBool2 set, the shared cloud colour is tinted by
                                    // node size for this draw only and restored right after, so
                                    // the tint does not reach other nodes.
                                    Color oldC = rootCloud.m_Color;
                                    if (rootCloud.debugBool2)
                                    {
                                        if (size == 512) rootCloud.m_Color = Color.IndianRed;
                                        if (size == 1024) rootCloud.m_Color = Color.DarkOrange;
                                        if (size == 2048) rootCloud.m_Color = Color.YellowGreen;
                                        if (size == 4096) rootCloud.m_Color = Color.Green;
                                    }
                                    #endregion

                                    drawglPoints(Glp, rootCloud, false);

                                    rootCloud.m_Color = oldC;
                                }
                            }
                            // Ordering by descending squared distance from the camera draws the
                            // farthest child first.
                            if ((children != null) & displayChildren)
                            {
                                #region REGULAR LOD

                                foreach (var child in children?.Where(x => x != null).OrderByDescending(x => x.center.SquaredDistance(cp)))
                                {
                                    // A child is clip-tested only when this node was intersecting.
                                    // Once a node is fully inside, its subtree passes false, which
                                    // the code treats as Inside.
                                    child.drawgl(Glp, rootCloud, clipCode != ClipCode.Inside);
                                }
                                #endregion
                            }
                            #endregion
                        }
                    }
                }
            }

            /// <summary>
            /// At a node with points, it scans every point by brute force, seeded with curNearest
            /// when given. It then reports in closeToBorder which cell faces are closer to the
            /// query than the best distance, where a closer point could lie in a neighbour. Bits
            /// 0x01, 0x02 and 0x04 mark the max x, y and z faces, and 0x08, 0x10 and 0x20 mark the
            /// min faces. Interior nodes descend into the query's octant and then search siblings
            /// across flagged faces.
            /// </summary>
            public EVector3D NearestNeighbor(EVector3D query, out int closeToBorder, EVector3D curNearest = null)
            {
                #region Directly on Leaf Node
                if (glPoints != null)
                {
                    EVector3D curEntry = new EVector3D();
                    EVector3D nearest = null;
                    double minDist = Double.MaxValue;
                    if (curNearest != null)
                    {
                        nearest = curNearest;
                        minDist = curNearest.SquaredDistance(query);
                    }
                    for (int i = 0; i < glPoints.Length; i += 3)
                    {
                        curEntry.set(glPoints[i], glPoints[i + 1], glPoints[i + 2]);
                        curEntry += center;
                        double curDist = curEntry.SquaredDistance(query);
                        if (curDist < minDist)
                        {
                            nearest = new EVector3D(curEntry);
                            minDist = curDist;
                        }
                    }

                    #region Check if query point is close to border
                    {
                        // The cell is the cube center ± size/2, not the data box. With size 8,
                        // center 0, query x = 3.5 and best distance 1, xmax - x = 0.5 < 1, so 0x01
                        // is set.
                        double plus = size / 2.0;
                        EBoundingBox bb = new EBoundingBox();
                        var offVector = new EVector3D(plus, plus, plus);
                        bb.Add(center + offVector); bb.Add(center - offVector);
                        var distToQuery = Math.Sqrt(minDist);
                        closeToBorder = 0;
                        if (bb.xmax - query.x < distToQuery)
                        {
                            closeToBorder |= 0x01;
                        }
                        if (bb.ymax - query.y < distToQuery)
                        {
                            closeToBorder |= 0x02;
                        }
                        if (bb.zmax - query.z < distToQuery)
                        {
                            closeToBorder |= 0x04;
                        }
                        if (query.x - bb.xmin < distToQuery)
                        {
                            closeToBorder |= 0x08;
                        }

                        if (query.y - bb.ymin < distToQuery)
                        {
                            closeToBorder |= 0x10;
                        }
                        if (query.z - bb.zmin < distToQuery)
                        {
                            closeToBorder |= 0x20;
                        }
                    }
                    #endregion

                    return nearest;
                }
                #endregion
                closeToBorder = 0;
                #region Get Child to start Search
                // The octant index uses bit 0 for x ≥ center, bit 1 for y and bit 2 for z. A query
                // above the center in x and z only gives 0x05.
                int jumpIndex = 0;
                if (query.x >= center.X)
                    jumpIndex |= 0x01;
                if (query.y >= center.Y)
                    jumpIndex |= 0x02;
                if (query.z >= center.Z)
                    jumpIndex |= 0x04;
                int otherBorder = 0;

                EVector3D bestVector = null;

                if (children[jumpIndex] != null)
                {
                    bestVector = children[jumpIndex].NearestNeighbor(query, out otherBorder);
                }
                else otherBorder = 0x3f;
                // No flagged face means the sphere of the best distance lies entirely inside the
                // start child, so the answer is final.
                if (otherBorder == 0)
                {
                    return bestVector;
                }
                #endregion
                #region Check other children
                // i takes the values 1, 2, 4, 8, 16 and 32, one per face bit.
                for (int i = 1; i <= 0x20; i = 2 * i)
                {
                    CheckNeighbor(i, otherBorder, ref closeToBorder, jumpIndex, query, ref bestVector);
                }
                #endregion
                return bestVector;
            }

            /// <summary>
            /// For a max-face bit (1, 2, 4), a start child already on the high side of that axis
            /// touches this node's outer face. The bit is then passed up through closeToBorder;
            /// otherwise the sibling childIndex | side is searched. For a min-face bit, the axis
            /// bit is side &gt;&gt; 3 (8→1, 16→2, 32→4). A start child on the low side passes the
            /// bit up; otherwise the sibling with that bit cleared is searched. Example: childIndex
            /// 0x03 and side 0x10 give axis bit 2 and sibling 0x01.
            /// </summary>
            private void CheckNeighbor(int side, int border, ref int closeToBorder, int childIndex, EVector3D query, ref EVector3D res)
            {
                if (side >= 0x08)
                {
                    int xindex = side >> 0x03;
                    if ((border & side) == side)
                    {
                        if ((childIndex & xindex) == 0)
                        {
                            closeToBorder |= side;
                            return;
                        }
                        else
                        {
                            if (children[childIndex ^ xindex] != null)
                            {
                                int dummy;
                                // The sibling is seeded with the current best, so it returns
                                // either that best or a closer point. Its own border flags are
                                // discarded.
                                var nextNear = children[childIndex ^ xindex].NearestNeighbor(query, out dummy, res);
                                if (nextNear != null && !nextNear.equalTo(res))
                                {
                                    res = nextNear;
                                }
                            }
                        }
                    }
                }
                else
                {
                    if ((border & side) == side)
                    {
                        if ((childIndex & side) == side)
                        {
                            closeToBorder |= side;
                            return;
                        }
                        else
                        {
                            if (children[childIndex | side] != null)
                            {
                                int dummy;
                                var nextNear = children[childIndex | side].NearestNeighbor(query, out dummy, res);
                                if (nextNear != null && !nextNear.equalTo(res))
                                {
                                    res = nextNear;
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Writes, in order: size, center, and min and max per axis; then a points flag with
            /// the float count, the floats, and a flagged colour block with as many bytes as
            /// floats; then a flagged intensity block with one float per point; finally a children
            /// flag with eight slots.
            /// </summary>
            internal void SaveBinary(BinaryWriter bw)
            {
                bw.Write(size);
                bw.Write(center.x);
                bw.Write(center.y);
                bw.Write(center.z);
                bw.Write(m_boundingBox.xmin);
                bw.Write(m_boundingBox.xmax);
                bw.Write(m_boundingBox.ymin);
                bw.Write(m_boundingBox.ymax);
                bw.Write(m_boundingBox.zmin);
                bw.Write(m_boundingBox.zmax);
                if (glPoints != null)
                {
                    bw.Write(true);

                    bw.Write(glPoints.Length);
                    foreach (var fe in glPoints)
                    {
                        bw.Write(fe);
                    }
                    if (glColors != null)
                    {
                        bw.Write(true);
                        foreach (var fe in glColors)
                        {
                            bw.Write(fe);
                        }
                    }
                    else bw.Write(false);

                    if (glIntensities != null)
                    {
                        bw.Write(true);
                        foreach (var fe in glIntensities)
                        {
                            bw.Write(fe);
                        }
                    }
                    else bw.Write(false);

                }
                else
                {
                    bw.Write(false);
                }

                if (children != null)
                {
                    bw.Write(true);
                    foreach (var oc in children)
                    {
                        // Empty slots are written as false so the slot position, which encodes the
                        // octant, survives a reload.
                        if (oc == null) bw.Write(false);
                        else
                        {
                            bw.Write(true);
                            oc.SaveBinary(bw);
                        }
                    }
                }
                else bw.Write(false);
            }

            /// <summary>
            /// The root has no parent, so no size check applies to it.
            /// </summary>
            internal void LoadBinary(BinaryReader br, int version)
            {
                LoadBinary(br, version, null);
            }

            private void LoadBinary(BinaryReader br, int version, uint? parentSize)
            {
                size = br.ReadUInt32();
                // Each level must shrink strictly, and since size is unsigned, nesting depth in a
                // file is bounded.
                if (parentSize.HasValue && size >= parentSize.Value)
                    throw new InvalidDataException("Octree node size must be smaller than the size of its parent node.");
                center = new EVector3D();
                center.x = br.ReadDouble();
                center.y = br.ReadDouble();
                center.z = br.ReadDouble();

                EVector3D lowerCorner = new EVector3D();
                EVector3D upperCorner = new EVector3D();
                lowerCorner.x = br.ReadDouble();
                upperCorner.x = br.ReadDouble();
                lowerCorner.y = br.ReadDouble();
                upperCorner.y = br.ReadDouble();
                lowerCorner.z = br.ReadDouble();
                upperCorner.z = br.ReadDouble();
                m_boundingBox = new EBoundingBox();
                m_boundingBox.Add(lowerCorner);
                m_boundingBox.Add(upperCorner);

                bool valuesFlag = br.ReadBoolean();
                if (valuesFlag)
                {
                    children = null;
                    int nValues = br.ReadInt32();
                    // When the stream can seek, the count is rejected if it is negative or exceeds
                    // the remaining bytes / 4, before anything is allocated.
                    if (nValues < 0 || (br.BaseStream.CanSeek && nValues > (br.BaseStream.Length - br.BaseStream.Position) / sizeof(float)))
                        throw new InvalidDataException("Octree node point count does not match the stored data.");
                    glPoints = new float[nValues];
                    for (int i = 0; i < nValues; i++) glPoints[i] = br.ReadSingle();

                    if (br.ReadBoolean()) //NEW GLCOLORS
                    {
                        // Colours use three bytes per point, the same count as the coordinate
                        // floats.
                        glColors = new byte[nValues];
                        for (int i = 0; i < nValues; i++) glColors[i] = br.ReadByte();
                    }

                    if (br.ReadBoolean())// NEW GLINTENSITIES
                    {
                        glIntensities = new float[nValues / 3];
                        // Version 1 stored intensity as three bytes per point: the first is scaled
                        // by 1/255 (so 255 becomes 1.0) and the other two are skipped. Later
                        // versions store floats and widen the root cloud's intensity range.
                        if (version == 1)
                        {
                            for (int i = 0; i < nValues / 3; i++)
                            {
                                glIntensities[i] = br.ReadByte() / 255.0f;
                                br.ReadByte();
                                br.ReadByte();
                            }
                        }
                        else
                        {
                            for (int i = 0; i < nValues / 3; i++)
                            {
                                glIntensities[i] = br.ReadSingle();
                                if (glIntensities[i] < rootCloud.minIntensity) rootCloud.minIntensity = glIntensities[i];
                                if (glIntensities[i] > rootCloud.maxIntensity) rootCloud.maxIntensity = glIntensities[i];
                            }
                        }
                    }

                }

                bool nextFlag = false;
                if (version < 3)
                {
                    // Before version 3, a node had either points or children, so children follow
                    // exactly when no points were stored. Later versions store the flag
                    // explicitly.
                    nextFlag = !valuesFlag;
                }
                else
                {
                    nextFlag = br.ReadBoolean();
                }

                if (nextFlag)
                {
                    children = new OcNode[8];
                    for (int i = 0; i < 8; i++)
                    {
                        if (br.ReadBoolean())
                        {
                            // The child starts with half the size and the parent's center. The
                            // recursive load then overwrites both from the stream.
                            children[i] = new OcNode(size / 2, center, rootCloud);
                            children[i].LoadBinary(br, version, size);
                        }
                    }
                }

                #region ROTATED Oc Node
                // The rotated box starts as the axis-aligned box and pointsReady is set, so drawgl
                // can draw a loaded tree before any UpdateRotation.
                _rotatedOcCorners = m_boundingBox.GetCorners();
                RotatedBoundingBox = new EBoundingBox();
                RotatedBoundingBox.Add(_rotatedOcCorners);
                pointsReady = true;
                #endregion
            }

            #region SELECTION
            /// <summary>
            /// Keeps three states: fully selected (_selected), partly selected (_partlySelected
            /// with _selectedIds), or neither. New replaces the selection. Add merges, removes
            /// duplicates and sorts the ids, and becomes full when every point is covered. Subtract
            /// removes ids and becomes unselected when none remain. Other modes leave only
            /// _partlySelected set.
            /// </summary>
            public void SelectPoints(List<int> newIds, selectionModes action)
            {
                #region Drop others
                // Set first; each branch below overrides it as needed. Add on a node without ids
                // keeps it set together with newIds.
                _partlySelected = true;

                if (action == selectionModes.New)
                {
                    if (newIds.Count * 3 == glPoints.Length)
                    {
                        _selected = true;
                        _partlySelected = false;
                        _selectedIds = null;
                        return;
                    }
                    else
                    {
                        _selected = false;
                        _partlySelected = true;
                        _selectedIds = newIds;
                        return;
                    }
                }
                #endregion

                #region Add
                if (action == selectionModes.Add)
                {
                    if (_selected)
                    {
                        _partlySelected = false;
                        return;
                    }
                    if (_selectedIds == null)
                    {
                        _selectedIds = newIds;
                        return;
                    }
                    _selectedIds.AddRange(newIds);
                    _selectedIds = _selectedIds.Distinct().OrderBy(x => x).ToList();
                    if (_selectedIds.Count * 3 == glPoints.Length)
                    {
                        _partlySelected = false;
                        _selected = true;
                        _selectedIds = null;
                        return;
                    }
                }
                #endregion

                #region Subtract
                if (action == selectionModes.Subtract)
                {
                    if (_selected)
                    {
                        _selected = false;
                        #region Empty
                        // Subtracting every point from a full selection leaves the node
                        // unselected.
                        if (newIds.Count == glPoints.Length / 3)
                        {
                            _partlySelected = false;
                            _selectedIds = null;
                            return;
                        }
                        #endregion
                        // A full selection becomes partial: an explicit list of all entries is
                        // built and newIds is removed from it.
                        List<int> oldIds = new List<int>(); //We select all -> we have to make it type 'part'...
                        for (int i = 0; i < glPoints.Length; i += 3)
                        {
                            oldIds.Add(i);
                        }
                        _selectedIds = oldIds.Except(newIds).ToList();
                        return;
                    }
                    if (_selectedIds == null)
                    {
                        _partlySelected = false;
                        return;
                    }
                    _selectedIds = _selectedIds.Except(newIds).ToList();
                    // An empty remainder clears the partial flag while keeping the empty list.
                    if (_selectedIds == null || _selectedIds.Count == 0)
                    {
                        _partlySelected = false;
                    }
                    return;
                }
                #endregion
            }

            /// <summary>
            /// A null polygon applies no 2D restriction. A point whose screen projection is null
            /// counts as outside.
            /// </summary>
            private bool IsWithinPolygon(EPolygon2D polygon, EVector3D point)
            {
                if (polygon == null) return true;
                var p = GlobalSingleton.glp.Camera.ProjectToScreen(point);
                if (p == null) return false;
                return polygon.pointInside(p);
            }

            /// <summary>
            /// A node with points tests each point: it must be on the negative side of every plane
            /// and inside the optional polygon. Then each child box is classified against the
            /// planes. A child fully inside is selected or cleared wholesale when there is no
            /// polygon, since the polygon still needs per-point tests. Intersecting children
            /// recurse. Outside children are cleared only for New.
            /// </summary>
            public void SelectPoints(EPlane[] boundingPlanes, selectionModes action, EPolygon2D polygon = null)
            {
                #region Check if leaf node...
                // The test covers leaves and interior nodes that carry their own points.
                if (children == null || glPoints != null)
                {
                    var newIds = GetAllPointIDs(x =>
                    {
                        #region All Planes left of
                        bool leftOfPoints = boundingPlanes.All(plane => plane.DistanceToPoint(x) < 0);
                        if (!leftOfPoints) return false;
                        #endregion

                        #region Inside polygon
                        return IsWithinPolygon(polygon, x);
                        #endregion

                    });
                    SelectPoints(newIds, action);
                }
                #endregion

                #region Check Children...
                if (children != null)
                {
                    foreach (var c in children.Where(x => x != null))
                    {
                        // A child without a rotated box is skipped for this pass and a rotation
                        // update is requested instead.
                        if (c.RotatedBoundingBox == null) rootCloud.RequireRotationUpdate();
                        else
                        {
                            var clipCode = GlobalSingleton.glp.Camera.getFrustumPlanesClipCode(c.RotatedBoundingBox.GetCorners(), boundingPlanes);
                            if (clipCode == ClipCode.Inside)
                            {
                                if (polygon == null)
                                    c.SelectAllPoints(action != selectionModes.Subtract);
                                else
                                    c.SelectPoints(boundingPlanes, action, polygon);
                            }
                            else if (clipCode == ClipCode.Intersecting)
                            {
                                c.SelectPoints(boundingPlanes, action, polygon);
                            }
                            else if (action == selectionModes.New)
                            {
                                c.SelectAllPoints(false);
                            }
                        }
                    }
                }
                #endregion
            }
            /// <summary>
            /// Resets this node and every descendant to all selected or all unselected and drops
            /// any partial id list.
            /// </summary>
            public void SelectAllPoints(bool select = true)
            {
                _partlySelected = false;
                _selectedIds = null;
                _selected = select;
                if (children != null)
                {
                    foreach (var c in children?.Where(x => x != null))
                    {
                        c.SelectAllPoints(select);
                    }
                }
            }
            #endregion
        }
        #endregion
    }
}

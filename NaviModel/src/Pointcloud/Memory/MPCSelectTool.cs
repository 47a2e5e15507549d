/*
 * Holds part of the select tool: empty stubs, a colour map built from matched points, box tests
 * over the octree, collision queries, and deletion of the selection. GetOutputMap first calls
 * GetPointsInVolume, which rewrites matchType on the octree points, and then walks a grid of
 * linked points whose matchType decides what gets coloured. The selection boxes in selectItems are
 * shared by the box test and by deleteSelected. deleteSelected changes the tree, drops the root
 * tessellation, recomputes the bounding box and refreshes the cloud, in that order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Alvetro.Common.MGeometry;

namespace NaviModel.Pointcloud.Memory
{
    public partial class MemoryPointCloud
    {
        public partial class MPCSelectTool
        {
            private void CreateContextMenu()
            {
            }

            private void DestroyContextMenu()
            {
            }
        }

        public partial class MPCSelectTool
        {
            /// <summary>
            /// The body is empty, so calling this or the neighbouring stubs has no effect.
            /// </summary>
            public void saveSelecion()
            {
            }

            public void normalizeSelectionAndSaveAsXYZ(string fn)
            {
            }

            public void allowanceSurface()
            {
            }

            /// <summary>
            /// Fancy overhead height measurement. Long standing
            /// </summary>
            public void createOverheadHeightMeasure()
            {
            }
        }

        public partial class MPCSelectTool
        {
            /// <summary>
            /// Each stripe walks from firstPoint down the next links. Every point with matchType 1
            /// is appended as a sample, and once there are three or more samples, sample j is
            /// turned into a colour for column j and its blue byte is added to every row. Because
            /// the column loop runs on each point, a sample is added again for every later point in
            /// the same stripe. output must have at least mapRows by mapCols cells, each holding a
            /// list.
            /// </summary>
            private void GetOutputMap(int mapRows,
                                     int mapCols,
                                     PointInfo firstPoint,
                                     PointInfo lastPoint,
                                     List<double>[,] output)
            {
                // Besides returning the points inside the boxes, this call sets or clears
                // matchType on every point it can transform.
                eList<PointInfo> inputPoints = GetPointsInVolume();

                // The outer loop walks columns through right until lastPoint. The inner loop walks
                // rows through next.
                while (firstPoint != null) //outer loop
                {
                    PointInfo currentPoint = firstPoint;
                    List<EVector3D> stripeSamplePoints = new List<EVector3D>(); //Points to be used to generate equidistant points to surface
                    int numAddedMatch = 0; //Number of added points from current point

                    while (currentPoint != null) //Inner loop
                    {
                        if(currentPoint.matchType == 1)
                        {
                            numAddedMatch++;
                            stripeSamplePoints.Add(new EVector3D(currentPoint.three.X, currentPoint.three.Y, currentPoint.three.Z));
                        }
                        for (int j = 0; j < mapCols; j++) //Inner loop half
                        {
                            // Colours are produced only once three samples have been collected;
                            // each stripe starts a new sample list.
                            if(stripeSamplePoints.Count >= 3 && j < stripeSamplePoints.Count)
                            {
                                if (currentPoint.matchType == 1)
                                {
                                    // For example, a sample at x 3, z -4 with CenterPoint at the
                                    // origin gives 3 and 4 here, an azimuth of atan2(4, 3), about
                                    // 53.13 degrees, and with y 5 an elevation of atan(5 / 5), 45
                                    // degrees.
                                    var uncv_x = stripeSamplePoints[j].x - CenterPoint.x;
                                    var uncv_y = -stripeSamplePoints[j].z + CenterPoint.z;

                                    var x = Math.Atan2(uncv_y, uncv_x) * (180.0 / Math.PI);
                                    var y = Math.Atan(stripeSamplePoints[j].y / Math.Sqrt(uncv_x * uncv_x + uncv_y * uncv_y)) * (180.0 / Math.PI);

                                    var colorVec = new EVector2D(x, y);
                                    var color = ColorCodeMap(colorVec);

                                    for (int i = 0; i < mapRows; i++)
                                    {
                                        output[i, j].Add(color.B);
                                    }
                                }
                            }
                        }
                        currentPoint = currentPoint.next;
                    }
                    // The outer loop ends after lastPoint's stripe, or earlier if a right link is
                    // null.
                    firstPoint = (firstPoint == lastPoint) ? null : firstPoint.right;
                }
            }

            /// <summary>
            /// Red comes from the angle of the vector about CenterPoint's x and z, scaled from
            /// -π..π onto 0..255. Blue comes from atan of CenterPoint.y over the vector's length,
            /// scaled from -π/2..π/2 onto 0..255, and green is 0. For example, an angle of 0 gives
            /// red (0 + π) / 2π × 255, which truncates to 127.
            /// </summary>
            private Color ColorCodeMap(EVector2D colorVec)
            {
                var colorVec_rbf_x = Math.Atan2(colorVec.y - CenterPoint.z, colorVec.x - CenterPoint.x);
                var colorVec_rbf_y = Math.Atan(CenterPoint.y / Math.Sqrt(colorVec.x * colorVec.x + colorVec.y * colorVec.y));

                var color = Color.FromArgb((int)((colorVec_rbf_x + Math.PI) / (2 * Math.PI) * 255), 0, (int)((colorVec_rbf_y + Math.PI / 2) / Math.PI * 255));

                return color;
            }

            /// <summary>
            /// Every point in the root's children's collision records is transformed and tested
            /// against each selection box. A point inside any box is returned, and a point inside
            /// none gets matchType 0.
            /// </summary>
            private eList<PointInfo> GetPointsInVolume()
            {
                var pointsInVolume = new eList<PointInfo>(); //All points
                var pcTransform = GetDataModel().GetTransform();

                for (int i = 0; i < m_rootNode.m_Children.Length; i++)
                {
                    foreach (OcNode.CollisionRecord cr in m_rootNode.m_Children[i].CollisionPoints)
                    {
                        foreach (PointInfo pt in cr.m_points)
                        {
                            // A point is skipped and keeps its matchType when the transform does
                            // not yield an EVector3D.
                            if (pcTransform.invoke(pt.three) is EVector3D pt3d)
                            {
                                var result = -1;
                                foreach(var selectBox in selectItems)
                                {
                                    var coords = selectBox.getCornerCoordinates();
                                    // The box test compares x to the A and B corners in x, z to
                                    // their y, and y to A.z through D.z. The point and box axes
                                    // are therefore swapped.
                                    if (pt3d.x >= coords.A().x && pt3d.x <= coords.B().x &&
                                        pt3d.z >= coords.A().y && pt3d.z <= coords.B().y &&
                                        pt3d.y >= coords.A().z && pt3d.y <= coords.D().z)
                                        result = 1;

                                }

                                if (result != -1)
                                {
                                    pointsInVolume.Add(pt);
                                    // Points outside every box are reset to matchType 0, so
                                    // earlier marks do not linger.
                                    pt.matchType = MATCH_SELECTED;
                                }
                                else pt.matchType = 0;
                            }
                        }
                    }

                }
                return pointsInVolume;
            }



            /// <summary>
            /// The empty override means this tool ignores key events routed here.
            /// </summary>
            public override void HandleLocalKeyEvent(System.Windows.Forms.KeyEventArgs e, DataModel dataModel)
            {
            }

            /// <summary>
            /// Results are appended box by box in list order, and an empty box list gives an empty
            /// result.
            /// </summary>
            public eList<OcNode.CollisionRecord> constrainedCollisionFromSelectionVolume(eList<SelectionBox> boxes)
            {
                eList<OcNode.CollisionRecord> ret = new eList<OcNode.CollisionRecord>();

                foreach (SelectionBox box in boxes)
                    ret.AddRange(constrainedCollisionFromVolume(box.getCornerCoordinates()));

                return ret;
            }

            public eList<rgbiPoint> LookForPointsInCloud(MemoryPointCloud bPoint_cloud_editor)
            {
                //RAM first check
                EQuad[] testSelView = bPoint_cloud_editor.GetSelActionViewQuad(GlobalSingleton.DataModel.PtCloudLocRef);
                // The root node is queried with the quad of the given editor's selection view.
                eList<OcNode.CollisionRecord> _objectcollision = m_rootNode.constrainedCollisionFromVolume(testSelView);

                return GetPointsFromVoumeObjectCollision(bPoint_cloud_editor, _objectcollision);
            }

            /// <summary>
            /// Returns the first len stored points of each record in record order; the transform
            /// call only fills the scratch vector.
            /// </summary>
            eList<rgbiPoint> GetPointsFromVoumeObjectCollision(MemoryPointCloud bPoint_cloud_editor, eList<OcNode.CollisionRecord> _objectcollision)
            {
                eList<rgbiPoint> pointsInVolume = new eList<rgbiPoint>();
                EVector3D pt3d = new EVector3D();

                int len = _objectcollision.Count;

                for (int z = 0; z < len; z++)
                {
                    int lenlen = _objectcollision[z].len;
                    for (int i = 0; i < lenlen; i++)
                    {
                        // The transformed position goes into pt3d and is overwritten on each
                        // point. The stored point is added unchanged.
                        bPoint_cloud_editor.GetPointsTransform(_objectcollision[z].m_points[i].three, pt3d.data);

                        pointsInVolume.Add(_objectcollision[z].m_points[i]);
                    }
                }

                return pointsInVolume;
            }

            /// <summary>
            /// Points inside the selection boxes are removed from each child's collision list, and
            /// then the root tessellation is dropped for the two listed node types. Other types
            /// keep their tessellation.
            /// </summary>
            public void deleteSelected()
            {
                if (m_rootNode.m_Children != null)
                {
                    for (int z = 0; z < m_rootNode.m_Children.Length; z++)
                    {
                        // A fresh array of the boxes is made for each child.
                        m_rootNode.m_Children[z].removePointsFromCollisionList(selectItems.ToArray());
                    }
                }

                //Remove all points inside octreenodes to avoid reloading of pointcloud
                if (m_rootNode.typeString == OcNode.PCgzptype)
                {
                    if (m_rootNode.nodetess != null)
                        m_rootNode.nodetess.Dispose();
                    m_rootNode.nodetess = null;

                }
                else if (m_rootNode.typeString == OcNode.PCptype)
                {
                    if (m_rootNode.nodetess != null)
                        m_rootNode.nodetess.Dispose();

                    m_rootNode.nodetess = null;
                }

                //Update octree
                m_rootNode.UpdateBoundingBox();

                // The refresh comes last so that the cloud is redrawn from the changed tree.
                cloud.Refresh();
            }

        }
    }
}

/*
 * Renders and queries a 3D polyline whose points are stored in units of m_dPointsResolution_m.
 * Update builds a binary tree of PLDrawNode objects over index ranges of the point list, and each
 * node caches a bounding box and sphere. DrawGL uses these to cull, to choose between drawing a
 * node whole or recursing into its children, and to pick a point-thinning tolerance. A drawn node
 * shows its thinned points as a coloured line strip, a plain pipe, or a textured pipe whose
 * textures load asynchronously through PixelGetter. The same tree answers mouse-ray touches and
 * plane cuts, so Update or UpdateRange must run after the points change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using CaltaTec;

namespace CaltaTec
{
    /// <summary>
    /// Owns the point list and every per-point option (attributes, colours, diameters, symbols)
    /// that the nested PLDrawNode tree reads while drawing. The tree holds only index ranges into
    /// m_vPoints, so after the points change, Update or UpdateRange must run before the next draw
    /// or touch query.
    /// </summary>
    public class EPolyline3D
    {
        /// <summary>
        /// Signature of findAttributeStep: it takes the attribute span that one label should cover
        /// and returns a step, with the number of decimals to print passed back through the out
        /// parameter.
        /// </summary>
        public delegate R InOutReturnDelegate<I, U, R>(I input, out U output);
        /// <summary>
        /// Signature of attributeFormater: turns one tick value into its label text, using the
        /// decimal count chosen together with the step.
        /// </summary>
        public delegate string AttributeFormatMethod(double tick, int numDecimals);

        /// <summary>
        /// Supplies pipe textures for drawAsTubeTextured: a texture id to show while nothing is
        /// loaded, a way to start filling a Load request, and the largest texture edge, which sets
        /// how many power-of-two slots each TextureSegment reserves.
        /// </summary>
        public interface PixelGetter
        {
            /// <summary>
            /// Texture id drawn when no loaded size of a segment's texture exists yet.
            /// </summary>
            int getEmptyTexture();
            void startLoadTexture(PLDrawNode.TextureSegment.Load load);
            int maxResolution();
        }

        /// <summary>
        /// A candidate hit on the line. The vector itself is the hit position in cm, and CompareTo
        /// orders by m_dDistance_cm, so sorting puts the nearest candidate first.
        /// </summary>
        public class TouchPoint : EVector3D, IComparable<TouchPoint>
        {
            /// <summary>
            /// TouchAlong sets this to the squared distance from the mouse ray source, not the
            /// plain distance; it is only used for ordering.
            /// </summary>
            public double m_dDistance_cm;
            /// <summary>
            /// Position along segment m_nTouchAlongIndex: 0 at that point, 1 at the next one; point
            /// hits use 0.
            /// </summary>
            public double m_dTouchAlongFraction;
            /// <summary>
            /// Start index of the hit segment, or the point index for point hits.
            /// </summary>
            public int m_nTouchAlongIndex;

            public int CompareTo(TouchPoint other)
            {
                return this.m_dDistance_cm.CompareTo(other.m_dDistance_cm);
            }
        }

        /// <summary>
        /// One node of the drawing tree: a range m_iFirst..m_iLast of point indices, its bounding
        /// box and sphere in cm, and a cache m_vSimple of the indices kept after thinning. Children
        /// split the range in two and share the middle index, so neighbouring leaves overlap by one
        /// point and their line strips meet.
        /// </summary>
        public class PLDrawNode
        {
            /// <summary>
            /// Screen size in pixels at or above which a node with children is split further. It is
            /// also the divisor that turns a node's diameter into its thinning tolerance, so an
            /// inner node drawn at under 200 px loses detail of about one pixel.
            /// </summary>
            private const int s_nSplitSize_px = 200;

            private PLDrawNode[] m_aChildren;

            /// <summary>
            /// Frame count from the last drawLine of this node; Cleanup drops m_vSimple once it is
            /// more than 3 frames old.
            /// </summary>
            private int drawFrame;

            /// <summary>
            /// Tracks whether LightOn began lighting, so LightOff ends it exactly once.
            /// </summary>
            bool m_bLightOn = false;
            public EBoundingBox m_bb_cm;

            /// <summary>
            /// Thinning tolerance in m used by updateSimple: 0 on leaves (every distinct point is
            /// kept), diameter/200 on inner nodes, and adapted to pixel size on the root.
            /// </summary>
            private double m_dError_m = 0.0;
            private double m_dSphereDiameter_m;//in m - copy of m_BindingBox.diameter 

            /// <summary>
            /// Inclusive index range into m_Polyline3D.m_vPoints; an empty point list gives 0..-1.
            /// </summary>
            private int m_iFirst, m_iLast;
            private EPolyline3D m_Polyline3D;
            /// <summary>
            /// Centre of m_bb_cm, null until UpdateRange has filled the box; the touch and plane
            /// queries return early on null.
            /// </summary>
            public EVector3D m_Spherecenter_cm;
            //temporary rendering data
            List<int> m_vSimple;
            /// <summary>
            /// TextureSegments built from m_vSimple by drawTexturedPipe and reused until DirtyCheck
            /// reports a change.
            /// </summary>
            private List<TextureSegment> segments;

            internal PLDrawNode(EPolyline3D line, int iFirst, int iLast)
            {
                this.m_Polyline3D = line;
                this.m_iFirst = iFirst;
                this.m_iLast = iLast;
                // Ranges spanning more than 20 indices are split, so a leaf covers at most 21
                // points. For 0..100 the children are 0..50 and 50..100, then 0..25, 25..50 and so
                // on, down to leaves such as 0..12 and 12..25.
                if (this.m_iLast - this.m_iFirst > 20)
                {
                    this.m_aChildren = new PLDrawNode[2];

                    //two children
                    int first = this.m_iFirst;
                    // The shift by one halves the sum. The middle index goes to both children, so
                    // the segment that crosses between them is not lost.
                    int middle = (this.m_iFirst + this.m_iLast) >> 1;
                    int last = this.m_iLast;

                    this.m_aChildren[0] = new PLDrawNode(line, first, middle);
                    this.m_aChildren[1] = new PLDrawNode(line, middle, last);
                }
            }

            /// <summary>
            /// Adds the indices of every leaf whose bounding sphere comes within r_cm of the point
            /// c (in cm). Whole leaves are added and indices at leaf boundaries can be added twice,
            /// so callers get candidates, not exact hits.
            /// </summary>
            public void CollectCandidates(List<int> v, EVector3D c, double r_cm)
            {
                // Sphere radius in cm plus the search radius, squared on the next line so it
                // compares with SquaredDistance without a square root. A diameter of 0.4 m and
                // r_cm of 10 give (20 + 10)^2 = 900.
                double R = m_dSphereDiameter_m * 0.5 * 100 + r_cm;
                R *= R;
                if (m_Spherecenter_cm.SquaredDistance(c) < R)
                {
                    if (this.m_aChildren == null)
                    {
                        for (int i = this.m_iFirst; i <= this.m_iLast; i++)
                        {
                            v.Add(i);
                        }
                    }
                    else
                    {
                        foreach (var pldrawnode in this.m_aChildren)
                        {
                            pldrawnode.CollectCandidates(v, c, r_cm);
                        }
                    }
                }
            }

            /// <summary>
            /// Appends possible hits of the camera's mouse ray to v. Nodes whose sphere the ray
            /// misses are skipped, a node under 6 px on screen gives one hit at its middle point,
            /// and a leaf tests each of its points and segments.
            /// </summary>
            internal void CollectTouchPoints(List<TouchPoint> v, GLParameters glp, double dTouchDistance_px)
            {
                // Node bounds are not yet computed, so there is nothing to test.
                if (this.m_Spherecenter_cm == null) return;
                EVector3D origo = glp.Camera.MouseRaySource;
                EVector3D dir = glp.Camera.MouseRayDirection;

                if (glp.Camera.MouseCutsSphere(this.m_Spherecenter_cm, m_dSphereDiameter_m * 100 * 0.5))
                {
                    // Tiny nodes are not searched: the middle point represents the whole range,
                    // which bounds the work for far-away parts of the line.
                    if (glp.Camera.ScreenSize_px(m_dSphereDiameter_m * 100, m_Spherecenter_cm) < 6.0)
                    {
                        double dCenterResolution_cm = 100.0 * m_Polyline3D.m_dPointsResolution_m;
                        int i = (m_iFirst + m_iLast) / 2;
                        TouchPoint tnew = new TouchPoint();
                        // A stored point times the resolution in cm gives the hit position in cm,
                        // the unit all touch points use.
                        tnew.set(m_Polyline3D.m_vPoints[i] * dCenterResolution_cm);
                        tnew.m_nTouchAlongIndex = i;
                        tnew.m_dTouchAlongFraction = 0.0;
                        v.Add(tnew);
                    }
                    else
                    {

                        if (this.m_aChildren != null)
                        {
                            foreach (var pldrawnode in this.m_aChildren)
                            {
                                pldrawnode.CollectTouchPoints(v, glp, dTouchDistance_px);
                            }
                        }
                        else
                        {
                            collectDirectPointTouches(v, origo, dir);

                            //check if touch own line fragment
                            {
                                // A ray-to-segment gap below half the line diameter counts as a
                                // hit on the drawn line itself.
                                double dTouchDistance_cm = m_Polyline3D.m_dLineDiameter_cm * 0.5;

                                {
                                    double dResolution_cm = 100.0 * m_Polyline3D.m_dPointsResolution_m;
                                    for (int i = m_iFirst; i < m_iLast; i++)
                                    {
                                        // Stops if the point list is shorter than the node range
                                        // expects.
                                        if (i + 1 >= m_Polyline3D.m_vPoints.Count) break;
                                        EVector3D p1_cm = m_Polyline3D.m_vPoints[i] * dResolution_cm;
                                        EVector3D p2_cm = m_Polyline3D.m_vPoints[i + 1] * dResolution_cm;

                                        EVector3D A = new EVector3D();
                                        EVector3D B = new EVector3D();
                                        double a = 0.0, b = 0.0;
                                        // A and B are the closest points of the ray and of the
                                        // segment's line, and b is used as the fraction of B from
                                        // p1 (0) to p2 (1).
                                        if (EVector3D.LineLineIntersect(origo, origo + dir, p1_cm, p2_cm, A, B, ref a, ref b))
                                        {
                                            // Only closest points that lie on the segment count;
                                            // ones beyond its ends are left to the neighbouring
                                            // segments.
                                            if (0.0 <= b && b <= 1.0)
                                            {
                                                double L = A.Distance(B);
                                                if (L < dTouchDistance_cm)
                                                {
                                                    TouchPoint tnew = new TouchPoint();
                                                    tnew.set(B);
                                                    tnew.m_nTouchAlongIndex = i;
                                                    tnew.m_dTouchAlongFraction = b;
                                                    v.Add(tnew);
                                                }
                                                else
                                                {
                                                    // Otherwise the gap still counts if it looks shorter
                                                    // than dTouchDistance_px on screen, so thin or far
                                                    // lines stay pickable. For example, a 50 cm gap seen
                                                    // as 3 px passes a 5 px limit.
                                                    if (glp.Camera.ScreenSize_px(L, B) < dTouchDistance_px)
                                                    {
                                                        TouchPoint tnew = new TouchPoint();
                                                        tnew.set(B);
                                                        tnew.m_nTouchAlongIndex = i;
                                                        tnew.m_dTouchAlongFraction = b;
                                                        v.Add(tnew);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Adds a hit for each point whose squared distance to the ray is below the squared
            /// half point size; the fraction is 0 because the hit is exactly on the point.
            /// </summary>
            private void collectDirectPointTouches(List<TouchPoint> v, EVector3D pos, EVector3D ray)
            {
                double L = m_Polyline3D.m_dPointSize_m * 100 * 0.5; //must convert size from m to cm here

                if (L <= 0) return; //punktene er usynlige

                // Same cm conversion as elsewhere: stored point times 100 × resolution in m.
                double resolution = 100.0 * m_Polyline3D.m_dPointsResolution_m;
                double squaredLimit = L * L;
                // Inclusive range, so a boundary point shared with the neighbouring leaf can be
                // reported by both.
                for (int i = m_iFirst; i <= m_iLast; i++)
                {
                    EVector3D pi = m_Polyline3D.m_vPoints[i] * resolution;
                    if (pi.SquaredDistanceToLine(pos, ray) < squaredLimit)
                    {
                        TouchPoint tnew = new TouchPoint();
                        tnew.set(pi);
                        tnew.m_nTouchAlongIndex = i;
                        tnew.m_dTouchAlongFraction = 0.0;
                        v.Add(tnew);
                    }
                }
            }

            /// <summary>
            /// Culls by bounding box, then measures the node on screen. A node with children that
            /// is at least 200 px across recurses; otherwise drawThisNode draws the whole range
            /// with thinning.
            /// </summary>
            internal void DrawGL(GLParameters glp)
            {
                //do cheaper culling test first
                if (glp.Camera.CalculateClipCode(m_bb_cm) == ECamera.ClipCode.Outside) return;

                // Defaults used when the camera is inside the sphere: a pixel size of 0 gives no
                // screen-based thinning, and the huge node size forces recursion down to the
                // leaves.
                double dPixelSize_m = 0;
                double dNodeSize_px = 1e300;

                // Full sphere diameter in cm; the next line halves it for the radius.
                double R_cm = m_dSphereDiameter_m * 100;

                // Distance from the camera position to the nearest point of the sphere; a positive
                // value means the camera is outside it.
                double dMinDistSphere_cm = glp.Camera.PositionENZ_cm.Distance(m_Spherecenter_cm) - R_cm * 0.5;
                if (dMinDistSphere_cm > 0.0)
                {
                    dNodeSize_px = glp.Camera.ScreenSize_px(R_cm, m_Spherecenter_cm);
                    {
                        // Size in cm of one screen pixel at the sphere centre, converted to m for
                        // the thinning and point-size tests.
                        dPixelSize_m = glp.Camera.LogicSizeFast_cm(1.0, m_Spherecenter_cm) * 0.01;
                    }
                }


                // For example, a node 500 px wide with children recurses, while at 150 px, or as a
                // leaf, it is drawn as one unit.
                if ((this.m_aChildren == null) || (dNodeSize_px < s_nSplitSize_px))
                {
                    drawThisNode(glp, dPixelSize_m, dNodeSize_px);
                }
                else
                {
                    foreach (var p in this.m_aChildren)
                    {
                        p.DrawGL(glp);
                    }
                }
            }

            /// <summary>
            /// Debug view of the tree in 2D. Each node is a circle, red when it has no thinned
            /// cache and green when it has one, with its children drawn one row of hoyde further
            /// down. Returns the width used: 10 for a leaf and the sum of its children's widths for
            /// an inner node, so siblings sit side by side. Two leaves give 20, with the children
            /// at x 0 and 10.
            /// </summary>
            internal int DrawTreeOverview(GLParameters glp)
            {
                int bredde = 10;
                int hoyde = 10;
                if (this.m_vSimple == null)
                {
                    eGl.glColor(255, 0, 0);
                }
                else
                {
                    eGl.glColor(0, 255, 0);
                }

                glp.DrawCircle(4.0);

                if (m_aChildren != null)
                {
                    bredde = 0;

                    // Children are drawn inside a pushed matrix that is moved down one row and
                    // right by each earlier child's width, so the parent's origin is back in place
                    // for the connector lines.
                    eGl.PushMatrix();
                    eGl.glTranslate(0.0, hoyde, 0.0);
                    int[] childOffsets = new int[m_aChildren.Length];
                    int n = 0;
                    foreach (var p in m_aChildren)
                    {
                        // Records each child's x offset before translating past it; the lines
                        // below join the parent at the origin to these offsets.
                        childOffsets[n++] = bredde;
                        int childWidth = p.DrawTreeOverview(glp);
                        eGl.glTranslate(childWidth, 0.0, 0.0);
                        bredde += childWidth;
                    }
                    eGl.PopMatrix();

                    eGl.glColor(255, 255, 255);
                    eGl.BeginLines();
                    for (n = 0; n < childOffsets.Length; n++)
                    {
                        eGl.glVertex(0f, 0f, 0f);
                        eGl.glVertex((float)childOffsets[n], (float)hoyde, 0f);
                    }
                    eGl.End();
                }

                return bredde;
            }

            /// <summary>
            /// find the points where the plane cuts the tree of pure points
            /// </summary>
            /// <param name="plane"></param>
            /// <param name="v"></param>
            internal void PlaneIntersections(EPlane plane, List<EVector3D> v)
            {
                // Collects segment indices and fractions from the index version, then turns each
                // into a point in cm by linear interpolation between the two segment ends.
                var vi0 = new List<int>();
                var vi1 = new List<int>();
                var vFractions = new List<double>();

                PlaneIntersections(plane, vi0, vi1, vFractions);

                List<EVector3D> points = this.m_Polyline3D.m_vPoints;
                double dResolution_cm = 100.0 * m_Polyline3D.m_dPointsResolution_m;
                for (int i = 0; i < vi0.Count; i++)
                {
                    EVector3D a = points[vi0[i]] * dResolution_cm;
                    EVector3D b = points[vi1[i]] * dResolution_cm;

                    // Each pair straddles or touches the plane, so the signed distances of its
                    // ends have opposite signs or one of them is 0.
                    Alvetro.Utils.EUtil.Assert(plane.DistanceToPoint(a) * plane.DistanceToPoint(b) <= 0.0);

                    double f = vFractions[i];
                    // a + (b - a)·f: an f of 0.25 puts the point a quarter of the way from a to b.
                    EVector3D touchpoint = (b - a) * f + a;

                    v.Add(touchpoint);



                    Alvetro.Utils.EUtil.Assert(plane.DistanceToPoint(touchpoint) < 0.00001);
                }
            }

            /// <summary>
            /// Appends, for each crossing of the plane, the segment start index, end index and
            /// fraction along the segment. Nodes whose bounding sphere lies farther from the plane
            /// than its radius are skipped; the small relative tolerance keeps spheres that just
            /// touch the plane.
            /// </summary>
            internal void PlaneIntersections(EPlane plane, List<int> vi0, List<int> vi1, List<double> vFractions)
            {
                if (this.m_Spherecenter_cm == null) return;
                double d = Math.Abs(plane.DistanceToPoint(m_Spherecenter_cm));
                double R_cm = m_dSphereDiameter_m * 100 * 0.5;
                if (d < R_cm * (1.0 + 1e-6))
                {
                    if (m_aChildren != null)
                    {
                        foreach (var n in m_aChildren)
                        {
                            n.PlaneIntersections(plane, vi0, vi1, vFractions);
                        }
                    }
                    else
                    {
                        List<EVector3D> points = this.m_Polyline3D.m_vPoints;
                        double resolution_cm = 100.0 * m_Polyline3D.m_dPointsResolution_m;
                        for (int i = this.m_iFirst; i < this.m_iLast; i++)
                        {
                            // Signed distances of the two segment ends in cm; a sign change means
                            // the segment crosses the plane.
                            double da = plane.DistanceToPoint(points[i] * resolution_cm);
                            double db = plane.DistanceToPoint(points[i + 1] * resolution_cm);

                            // Tiny distances snap to exactly 0, so points lying on the plane go to
                            // the on-plane cases below and not to the crossing test.
                            if (Math.Abs(da) < 0.0000001) da = 0.0;
                            if (Math.Abs(db) < 0.0000001) db = 0.0;

                            if (da * db < 0.0)
                            {
                                // Crossing point by similar triangles: da = -2 and db = 6 give 2 /
                                // (2 + 6) = 0.25 from point i.
                                double fraction = Math.Abs(da) / (Math.Abs(da) + Math.Abs(db));
                                Alvetro.Utils.EUtil.Assert(0.0 <= fraction && fraction <= 1.0);
                                vi0.Add(i);
                                vi1.Add(i + 1);
                                vFractions.Add(fraction);
                            }

                            // A start point on the plane is reported with fraction 0. An end point
                            // on the plane is left to the next segment, where it is the start
                            // point, so it is not reported twice.
                            if (da == 0.0)
                            {
                                vi0.Add(i);
                                vi1.Add(i + 1);
                                vFractions.Add(0.0);
                            }

                            // The final point of the whole line has no next segment, so it is
                            // reported here with fraction 1.
                            if (db == 0.0 && i == points.Count - 2)
                            {
                                vi0.Add(i);
                                vi1.Add(i + 1);
                                vFractions.Add(1.0);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Recomputes the bounding box, sphere and tolerance for every node whose range
            /// overlaps iFirst..iLast, bottom-up: children first, then the parent's box as the
            /// union of theirs. Any cached thinning is dropped because it depended on the old
            /// points.
            /// </summary>
            internal void UpdateRange(int iFirst, int iLast)
            {
                // Nodes entirely outside the changed range keep their old bounds. With an empty
                // point list (range 0..-1) the root returns here and its box stays null.
                if ((iLast < this.m_iFirst) || (this.m_iLast < iFirst))
                {
                    return;
                }
                this.m_bb_cm = new Alvetro.Common.MGeometry.EBoundingBox();
                double resolution_cm = 100.0 * m_Polyline3D.m_dPointsResolution_m;
                if (this.m_aChildren == null)
                {
                    List<EVector3D> points = this.m_Polyline3D.m_vPoints;

                    for (int nPoint = this.m_iFirst; nPoint <= this.m_iLast; nPoint++)
                    {
                        this.m_bb_cm.Add((points)[nPoint] * resolution_cm);
                    }
                }
                else
                {
                    foreach (PLDrawNode i5 in this.m_aChildren)
                    {
                        i5.UpdateRange(iFirst, iLast);
                        this.m_bb_cm.Add(i5.m_bb_cm);
                    }
                }

                this.m_Spherecenter_cm = this.m_bb_cm.Center;
                // The diagonal in cm times 0.01 gives the sphere diameter in m; the sphere
                // encloses the box because the diagonal spans it.
                this.m_dSphereDiameter_m = this.m_bb_cm.Diagonal() * 0.01;
                if (this.m_aChildren == null)
                {
                    this.m_dError_m = 0;
                }
                else
                {
                    // Inner-node tolerance: a 4 m node gives 0.02 m, about one pixel when the node
                    // fills the 200 px split size.
                    double error = this.m_dSphereDiameter_m / s_nSplitSize_px;
                    this.m_dError_m = error;
                }
                clearSimple();
            }

            /// <summary>
            /// Releases the thinned caches of nodes not drawn for more than 3 frames, walking the
            /// whole tree; safeDrawGL calls it once per frame after drawing.
            /// </summary>
            internal void Cleanup(int currentFrame)
            {
                if (currentFrame - drawFrame > 3)
                {
                    clearSimple();
                }
                if (m_aChildren != null)
                {
                    foreach (PLDrawNode cc in m_aChildren)
                        cc.Cleanup(currentFrame);
                }
            }

            /// <summary>
            /// Thins the node's points, then draws them as a flat line or, when wide enough on
            /// screen, as a pipe. Coordinates are in m relative to the camera target, matching the
            /// scale of 100 set by drawThisNode.
            /// </summary>
            private void drawLine(GLParameters glp, double dPixelSize_m)
            {
                double dResolution_m = m_Polyline3D.m_dPointsResolution_m;
                EVector3D cam = glp.Camera.TargetENZ_cm;
                // Camera target in m, subtracted from each vertex so vertex values stay small near
                // the view.
                double cx = cam.x / 100.0;
                double cy = cam.y / 100.0;
                double cz = cam.z / 100.0;
                bool flag = true;

                updateSimple(dPixelSize_m);

                {
                    drawFrame = glp.DynamicPar.m_nFrameCount;

                    double diameter_cm = m_Polyline3D.m_dLineDiameter_cm;

                    // With per-point diameters, the widest one in the node range decides. The
                    // check on m_iFirst seeds the maximum with the first value, which overrides
                    // m_dLineDiameter_cm.
                    if (m_Polyline3D.m_aDiameter_m != null)
                    {
                        for (int i = m_iFirst; i <= m_iLast; i++)
                        {
                            double d = m_Polyline3D.m_aDiameter_m[i];
                            if (i == m_iFirst || d * 100 > diameter_cm)
                            {
                                diameter_cm = d * 100;
                            }
                        }
                    }




                    // A pipe is drawn when the diameter exceeds 1.5 pixels: a 0.01 m pixel and a 3
                    // cm diameter give 0.015 < 0.03, so a pipe. With a pixel size of 0 (camera
                    // inside the node sphere), any positive diameter gives a pipe.
                    if (diameter_cm > 0 && (dPixelSize_m * 1.5 < diameter_cm * 0.01))
                    {
                        flag = false;
                    }

                    if (flag)
                    {
                        drawAsLine(glp, dResolution_m, cx, cy, cz);
                    }
                    else
                    {
                        // Textured pipes need a PixelGetter to load their textures; without one a
                        // plain coloured pipe is drawn.
                        if (m_Polyline3D.pixelGetter != null)
                        {
                            drawAsTubeTextured(glp, dResolution_m, cx, cy, cz);
                        }
                        else
                        {
                            drawAsTube(glp, dResolution_m, cx, cy, cz);
                        }
                    }
                }

                // Adds to the per-frame count that safeDrawGL resets to 0.
                if (m_vSimple != null)
                {
                    m_Polyline3D.m_nNumPointsDrawn += m_vSimple.Count;
                }
            }




            /// <summary>
            /// Draws the thinned indices as one unlit line strip with per-point colours. Where
            /// getRedStateAtIndexFunc switches on or off, the strip repeats a vertex so that the
            /// colour change lands exactly at that point.
            /// </summary>
            private void drawAsLine(GLParameters glp, double dResolution_m, double cx, double cy, double cz)
            {

                LightOff(glp);

                int currentColor = eGl.getCurrentColorInt();

                var segmentPainter = new VertexSetter(dResolution_m, m_Polyline3D, cx, cy, cz);

                { //draw local highlights in red
                    eGl.BeginLineStrip();

                    for (int i = 0; i < m_vSimple.Count; i++)
                    {
                        int index = m_vSimple[i];
                        // Entering a red run: the colour switches first, then the previous point
                        // and this one are emitted, so the red part starts at index - 1 even if
                        // thinning skipped that point.
                        if (change_to_red(index))
                        {
                            glColorForIndex(index, ref currentColor);
                            segmentPainter.glvertex(index - 1);
                            segmentPainter.glvertex(index);
                        }
                        else if (change_to_green(index))
                        {
                            // Leaving a red run: this point is emitted in the old colour, then
                            // again in the new one, so the red part ends exactly here.
                            segmentPainter.glvertex(index);
                            glColorForIndex(index, ref currentColor);
                            segmentPainter.glvertex(index);
                        }
                        else
                        {
                            glColorForIndex(index, ref currentColor);
                            segmentPainter.glvertex(index);
                        }
                    }

                    eGl.End();
                }
            }

            /// <summary>
            /// True when the red state turns on between index - 1 and index; index 0 and indices
            /// past the last point never count.
            /// </summary>
            private bool change_to_red(int index)
            {
                if (0 < index && index < m_Polyline3D.m_vPoints.Count)
                {
                    var a = m_Polyline3D.getRedStateAtIndexFunc(index - 1);
                    var b = m_Polyline3D.getRedStateAtIndexFunc(index);
                    return !a && b;
                }

                return false;
            }
            private bool change_to_green(int index)
            {
                if (0 < index && index < m_Polyline3D.m_vPoints.Count)
                {
                    var a = m_Polyline3D.getRedStateAtIndexFunc(index - 1);
                    var b = m_Polyline3D.getRedStateAtIndexFunc(index);
                    return a && !b;
                }

                return false;
            }

            /// <summary>
            /// Issues a GL colour only when it differs from the last one sent, which is tracked
            /// through currentColor.
            /// </summary>
            private void glColorForIndex(int index, ref int currentColor)
            {
                int c = getColorAtIndex(index);

                if (c == currentColor) return;

                currentColor = c;

                eGl.glColor4(currentColor);
            }
            /// <summary>
            /// returns array of diameters in proper scale, or null if diameter is constant
            /// </summary>
            /// <param name="dResolution_m"></param>
            /// <returns></returns>
            private List<double> getDiameterArray(double dResolution_m)
            {
                // Diameters are divided by the resolution so they are in the same stored point
                // units as getPositionArray, which drawAsTube scales back with a single GL scale.
                if (m_Polyline3D.m_aDiameter_m == null) return null;

                List<double> v = new List<double>();
                for (int i = 0; i < m_vSimple.Count; i++)
                {
                    int index = m_vSimple[i];
                    v.Add(m_Polyline3D.m_aDiameter_m[index] / dResolution_m);
                }

                return v;
            }

            /// <summary>
            /// Stored, unscaled points at the thinned indices, in order.
            /// </summary>
            private List<EVector3D> getPositionArray()
            {
                List<EVector3D> v = new List<EVector3D>(m_vSimple.Count);
                for (int i = 0; i < m_vSimple.Count; i++)
                {
                    int index = m_vSimple[i];
                    v.Add(m_Polyline3D.m_vPoints[index]);
                }

                return v;
            }

            /// <summary>
            /// Untextured pipe through the thinned points. GL is scaled by the resolution so the
            /// points and the camera offset stay in stored units; the colour is the RGB of
            /// m_nLineColor, with alpha ignored.
            /// </summary>
            private void drawAsTube(GLParameters glp, double dResolution_m, double cx, double cy, double cz)
            {
                LightOn(glp);

                eGl.PushMatrix();
                eGl.Scale(dResolution_m, dResolution_m, dResolution_m);

                eGl.glColor((byte)((m_Polyline3D.m_nLineColor >> 16) & 0xff), (byte)((m_Polyline3D.m_nLineColor >> 8) & 0xff), (byte)((m_Polyline3D.m_nLineColor >> 0) & 0xff));

                EVector3D cam = new EVector3D(cx / dResolution_m, cy / dResolution_m, cz / dResolution_m);

                List<EVector3D> points = getPositionArray();
                List<double> diam = getDiameterArray(dResolution_m);

                // Constant diameter in stored units. DrawPipe gets both this value and the
                // per-point list, which is null when the diameter is constant.
                double diameter = m_Polyline3D.m_dLineDiameter_cm * 0.01 / dResolution_m;

                // A texture id of 0 means no texture on the pipe.
                int texId = m_Polyline3D.m_nPipeTexture == null ? 0 : m_Polyline3D.m_nPipeTexture.ID;

                WGle.gle.DrawPipe(eGl.newPositionArray(points, cam), points.Count, diameter, diam, null, texId, 1.0);

                eGl.PopMatrix();
            }

            private void drawAsTubeTextured(GLParameters glp, double dResolution_m, double cx, double cy, double cz)
            { //works with simple node cache
                // The attribute push restores texture, enable, line and colour state after the
                // segments change them.
                eGl.PushAttributes(new[] { eGl.AttributeMask.TextureBit, eGl.AttributeMask.EnableBit, eGl.AttributeMask.LineBit, eGl.AttributeMask.CurrentBit });
                eGl.PushMatrix();
                // Segment geometry is built in cm.
                eGl.Scale(0.01, 0.01, 0.01);

                drawTexturedPipe(glp);

                eGl.PopMatrix();
                eGl.PopAttributes();
            }

            /// <summary>
            /// Draws the node as TextureSegments. It rebuilds the segments when the thinned index
            /// list changes, draws each one, then asks the PixelGetter to load at most one missing
            /// texture: the one nearest the camera target.
            /// </summary>
            private void drawTexturedPipe(GLParameters glp)
            {
                // A pipe needs at least two rings.
                if (m_vSimple.Count < 2) return;

                // Segment geometry is rebuilt only when DirtyCheck reports a change in m_vSimple
                // for this node under the key segments.
                if (Alvetro.Common.Utils.DirtyCheck.begin(this, "segments").add(m_vSimple).isDirty())
                {
                    // Per-point diameters, attributes and cm positions are built for the whole
                    // line, because calculateSegments indexes them with the thinned indices.
                    List<double> diameters = new List<double>(m_Polyline3D.m_vPoints.Count);
                    List<double> attributes = new List<double>(m_Polyline3D.m_vPoints.Count);
                    List<EVector3D> points_cm = new List<EVector3D>(m_Polyline3D.m_vPoints.Count);
                    double resolution_cm = 100.0 * m_Polyline3D.m_dPointsResolution_m;
                    for (int i = 0; i < m_Polyline3D.m_vPoints.Count; i++)
                    {
                        diameters.Add(m_Polyline3D.getDiameterAt_cm(i));
                        attributes.Add(m_Polyline3D.getAttributeAt(i));
                        points_cm.Add(m_Polyline3D.m_vPoints[i] * resolution_cm);
                    }

                    // The segment length equals the pipe circumference (π × diameter), so a square
                    // texture wrapped round the pipe keeps its proportions. A 10 cm pipe gives
                    // 31.4 cm segments.
                    double segmentLength_cm = Math.PI * m_Polyline3D.m_dLineDiameter_cm;
                    segments = calculateSegments(points_cm, attributes, diameters, m_vSimple, segmentLength_cm, m_Polyline3D.pixelGetter);
                }

                byte alpha = 255;
                // White, so the texture's own values show unchanged.
                eGl.glColor(255, 255, 255, alpha);

                var stats = new SegmentDrawStatistics();
                foreach (var segment in segments)
                {
                    segment.drawgl(glp, stats);
                }

                // Only one load is started per call, for the requesting segment nearest the camera
                // target; the others ask again on later frames.
                if (stats.loadRequestQueue.Count > 0)
                {
                    TextureSegment.Load load = findNearestSegment(stats, glp);
                    m_Polyline3D.pixelGetter.startLoadTexture(load);
                }

                stats.writeStatistics(glp);
            }

            /// <summary>
            /// Linear search for the Load whose segment box centre is nearest the camera target by
            /// squared distance; it returns null only if the queue is empty.
            /// </summary>
            private TextureSegment.Load findNearestSegment(SegmentDrawStatistics sds, GLParameters glp)
            {
                EVector3D target = glp.Camera.TargetENZ_cm;
                double best = 1e300;
                TextureSegment.Load nearest = null;
                foreach (var load in sds.loadRequestQueue)
                {
                    double d = load.segment.m_bb.Center.SquaredDistance(target);
                    if (d < best)
                    {
                        best = d;
                        nearest = load;
                    }
                }
                return nearest;
            }

            /// <summary>
            /// A ring of points round the pipe at one position along it. It holds the points and
            /// their normals, the attribute value, the dal value that orders rings along the pipe,
            /// and edge, which marks a ring where a TextureSegment starts.
            /// </summary>
            public class circle : IComparable<circle>
            {
                public double att;
                public bool edge;
                public double dal;
                public List<EVector3D> points;
                public List<EVector3D> normals;

                public circle(bool edge)
                {
                    this.edge = edge;
                }

                public int CompareTo(circle other)
                {
                    return dal.CompareTo(other.dal);
                }
            }

            /// <summary>
            /// A piece of pipe one texture length long, made of consecutive rings, and sharing its
            /// boundary rings with its neighbours. It keeps one GL texture per power-of-two size,
            /// chooses one by its on-screen size, and loads missing sizes through a Load.
            /// </summary>
            public class TextureSegment
            {
                public double segmentLength_cm;
                /// <summary>
                /// Slot k holds the texture of size 2^k, or null. The whole list is null until
                /// initTextureSlots runs, and again after the segment is culled.
                /// </summary>
                private List<eGl.GlTextureMap> textureids = null;

                public EBoundingBox m_bb = new EBoundingBox();
                public List<circle> circles = new List<circle>();
                private PixelGetter pixelGetter;
                /// <summary>
                /// Load in progress; while it is null, getTexture queues a new request each frame
                /// the wanted texture is missing.
                /// </summary>
                public Load loading = null;

                public TextureSegment(double segLength, PixelGetter pg)
                {
                    this.segmentLength_cm = segLength;
                    this.pixelGetter = pg;
                }

                /// <summary>
                /// Adds a ring and grows the bounding box used for culling and for the screen-size
                /// estimate.
                /// </summary>
                internal void add(circle c)
                {
                    circles.Add(c);
                    m_bb.Add(c.points);
                }

                /// <summary>
                /// Culled segments drop their texture list, so their textures are requested again
                /// when visible. Visible ones get a texture sized by how large one segment length
                /// looks at the box centre.
                /// </summary>
                public void drawgl(GLParameters glp, SegmentDrawStatistics sds)
                {
                    if (glp.Camera.CalculateClipCode(m_bb) == ECamera.ClipCode.Outside)
                    {
                        textureids = null;
                        return;
                    }

                    initTextureSlots();

                    eGl.LineWidth(1.0f);

                    double segmentScreenSize_px = glp.Camera.ScreenSize_px(segmentLength_cm, m_bb.Center);

                    int texID = getTexture(segmentScreenSize_px, sds);

                    drawSurfaceQuads(glp, texID);

                    if (Alvetro.Common.Utils.Temp.getBool("DrawSegments", false))
                    {
                        drawSegmentCircleLines(glp);
                    }
                }

                /// <summary>
                /// Draws one quad for each pair of neighbouring rings and each pair of neighbouring
                /// ring points. Texture u runs from 0 to 1 round the ring; v is 1 at the first ring
                /// and falls by 1 per segment length, so a segment exactly one length long maps the
                /// whole texture once.
                /// </summary>
                private void drawSurfaceQuads(GLParameters glp, int id)
                {

                    eGl.EnableTexture2D();
                    eGl.BindTexture2D(id);
                    eGl.Texture2DMinMagFilter(glp.StaticPar.m_bLinearFiltering ? eGl.eTextureMinFilter.Linear : eGl.eTextureMinFilter.Nearest);
                    eGl.BeginQuads();
                    for (int ci = 0; ci < circles.Count - 1; ci++)
                    {
                        double base_length = circles.First().dal;
                        double c0 = (circles[ci].dal - base_length) / segmentLength_cm;
                        double c1 = (circles[ci + 1].dal - base_length) / segmentLength_cm;

                        c0 = 1.0 - c0;
                        c1 = 1.0 - c1;

                        // Ring points run from 0 to 360 degrees with the first and last at the
                        // same place, so count - 1 quads close the tube and u reaches 1 at the
                        // seam.
                        for (int vi = 0; vi < circles[ci].points.Count - 1; vi++)
                        {
                            double v0 = (double)vi / (double)(circles[ci].points.Count - 1);
                            double v1 = (double)(vi + 1) / (double)(circles[ci].points.Count - 1);

                            EVector3D n0 = circles[ci + 0].normals[vi + 0];
                            EVector3D n1 = circles[ci + 0].normals[vi + 1];
                            EVector3D n2 = circles[ci + 1].normals[vi + 1];
                            EVector3D n3 = circles[ci + 1].normals[vi + 0];
                            //textures must be maps from simple latlng coordinates  -otherwise the pattern
                            //becomes depedent on number of points in circle.
                            eGl.glNormal(n0);
                            eGl.TexCoord(v0, c0); eGl.glVertex(circles[ci + 0].points[vi + 0] - glp.Camera.TargetENZ_cm);
                            eGl.glNormal(n1);
                            eGl.TexCoord(v1, c0); eGl.glVertex(circles[ci + 0].points[vi + 1] - glp.Camera.TargetENZ_cm);
                            eGl.glNormal(n2);
                            eGl.TexCoord(v1, c1); eGl.glVertex(circles[ci + 1].points[vi + 1] - glp.Camera.TargetENZ_cm);
                            eGl.glNormal(n3);
                            eGl.TexCoord(v0, c1); eGl.glVertex(circles[ci + 1].points[vi + 0] - glp.Camera.TargetENZ_cm);
                        }
                    }
                    eGl.End();
                }

                /// <summary>
                /// Returns a texture id to draw now. The wanted size is used when loaded; otherwise
                /// a larger loaded size, then a smaller one, then the empty texture. Missing sizes
                /// are requested through stats, and a finished Load is uploaded here into its own
                /// slot, which may differ from the size wanted this frame.
                /// </summary>
                private int getTexture(double segmentScreenSize_px, SegmentDrawStatistics stats)
                {
                    int currentSegmentOptimalIndex = getOptimalIndex(segmentScreenSize_px);
                    stats.countTexture(currentSegmentOptimalIndex);
                    var v = textureids[currentSegmentOptimalIndex];
                    if (v != null)
                    {
                        return v.ID;
                    }

                    int newDisplayIndex = findTextureAfter(currentSegmentOptimalIndex);
                    // A value of 0 here means no texture was found, because findTextureAfter and
                    // findTextureBefore return 0 when all the other slots are empty.
                    if (newDisplayIndex == 0)
                        newDisplayIndex = findTextureBefore(currentSegmentOptimalIndex);
                    if (newDisplayIndex == 0)
                        newDisplayIndex = pixelGetter.getEmptyTexture();

                    if (loading == null)
                    {
                        stats.loadRequestQueue.Add(new Load(this, currentSegmentOptimalIndex));
                        return newDisplayIndex;
                    }

                    // The loader is still working, so the fallback keeps showing.
                    if (!loading.done)
                    {
                        return newDisplayIndex;
                    }

                    // The load finished without pixels; clearing it lets a new request be queued
                    // next frame.
                    if (loading.pixels == null)
                    {
                        loading = null;
                        return newDisplayIndex;
                    }

                    // Square texture with edge 2^i; the pixel array must hold size × size values.
                    int size = 1 << loading.i;

                    eGl.GlTextureMap mapid = eGl.glGenTextures();
                    textureids[loading.i] = mapid;//texi is  loading.i
                    eGl.BindTexture2D(mapid.ID);

                    // Clamp-to-edge exists only from GL 1.2, so older contexts fall back to plain
                    // clamp; either one keeps the texture from wrapping at the segment ends.
                    if (GLParameters.GLVersion < new Version(1,2))
                    {
                        eGl.Texture2DWrap(eGl.eTextureWrapMode.Clamp);
                    }
                    else
                    {
                        eGl.Texture2DWrap(eGl.eTextureWrapMode.ClampToEdge);
                    }

                    eGl.TexImage2DAlpha(size, size, loading.pixels);
                    loading = null;

                    return mapid.ID;
                }

                /// <summary>
                /// Creates one empty slot per power of two from 1 up to maxResolution; a
                /// maxResolution of 256 gives 9 slots, for sizes 1 to 256.
                /// </summary>
                private void initTextureSlots()
                {
                    if (textureids != null) return;

                    int maxResolution = pixelGetter.maxResolution();

                    textureids = new List<eGl.GlTextureMap>();

                    for (int i = 1; i <= maxResolution; i *= 2)
                    {
                        textureids.Add(null);
                    }
                }

                /// <summary>
                /// Picks the largest slot whose size is strictly below the on-screen size, or slot
                /// 0. For 100 px with slots up to 256: 256 and 128 fail, and 64 &lt; 100, so slot
                /// 6.
                /// </summary>
                private int getOptimalIndex(double size_px)
                {
                    int currentSegmentOptimalIndex = textureids.Count - 1;
                    for (; currentSegmentOptimalIndex > 0; currentSegmentOptimalIndex--)
                    {
                        int texturepixels = 1 << currentSegmentOptimalIndex;
                        if (texturepixels < size_px)
                        {
                            break;
                        }
                    }
                    return currentSegmentOptimalIndex;
                }

                /// <summary>
                /// Id of the first loaded texture larger than slot i, or 0.
                /// </summary>
                private int findTextureAfter(int i)
                {
                    for (int j = i + 1; j < textureids.Count; j++)
                    {
                        var v = textureids[j];
                        if (v != null)
                        {
                            return v.ID;
                        }
                    }
                    return 0;
                }

                private int findTextureBefore(int i)
                {
                    for (int j = i - 1; j >= 0; j--)
                    {
                        var v = textureids[j];
                        if (v != null)
                        {
                            return v.ID;
                        }
                    }
                    return 0;
                }

                /// <summary>
                /// Request to fill slot i of segment. getTexture treats done with null pixels as a
                /// failure and done with pixels as ready to upload.
                /// </summary>
                public class Load
                {
                    public TextureSegment segment;
                    public int i;
                    public bool done = false;
                    public int[] pixels = null;
                    public Load(TextureSegment segment, int textureIndex)
                    {
                        this.segment = segment;
                        this.i = textureIndex;
                    }
                }

                /// <summary>
                /// Debug outline of each ring: white for the segment's first and last rings, dark
                /// blue for the rings between.
                /// </summary>
                private void drawSegmentCircleLines(GLParameters glp)
                {
                    eGl.PushAttributes(new[] { eGl.AttributeMask.EnableBit, eGl.AttributeMask.CurrentBit });

                    eGl.DisableTexture2D();
                    eGl.DisableLighting();

                    foreach (var c in circles)
                    {
                        if (c == circles.First() || c == circles.Last())
                        {
                            eGl.glColor(255, 255, 255);
                        }
                        else
                        {
                            eGl.glColor(0, 0, 128);
                        }

                        eGl.LineWidth(3.0f);
                        eGl.BeginLineLoop();

                        foreach (var p in c.points)
                        {
                            eGl.glVertex(p - glp.Camera.TargetENZ_cm);
                        }
                        eGl.End();
                    }

                    eGl.PopAttributes();
                }
            }

            /// <summary>
            /// Per-frame counts of which texture slot each segment drew, printed as size and count
            /// from the largest size down, plus the load requests gathered during the frame.
            /// </summary>
            public class SegmentDrawStatistics
            {
                /// <summary>
                /// 64 counters, one per slot index.
                /// </summary>
                private int[] textureSizeDrawCounts = new int[64];
                public List<PLDrawNode.TextureSegment.Load> loadRequestQueue = new List<TextureSegment.Load>();

                internal void countTexture(int id)
                {
                    textureSizeDrawCounts[id]++;
                }

                public void writeStatistics(GLParameters glp)
                {
                    for (int i = textureSizeDrawCounts.Length - 1; i >= 0; i--)
                    {
                        if (textureSizeDrawCounts[i] > 0)
                        {
                            glp.AddDebugMessage((1 << i).ToString() + " " + textureSizeDrawCounts[i].ToString());
                        }
                    }
                }
            }
            /// <summary>
            /// Emits a stored point as a GL vertex in m relative to the camera target, for
            /// drawAsLine.
            /// </summary>
            private class VertexSetter
            {
                private double dResolution_m;
                private EPolyline3D m_Polyline3D;
                private double cx;
                private double cy;
                private double cz;

                public VertexSetter(double dResolution_m, EPolyline3D m_Polyline3D, double cx, double cy, double cz)
                {
                    this.dResolution_m = dResolution_m;
                    this.m_Polyline3D = m_Polyline3D;
                    this.cx = cx;
                    this.cy = cy;
                    this.cz = cz;
                }

                public void glvertex(int index)
                {
                    var ev3d = m_Polyline3D.m_vPoints[index];
                    double x = ev3d.x * dResolution_m;
                    double y = ev3d.y * dResolution_m;
                    double z = ev3d.z * dResolution_m;
                    eGl.glVertex(x - cx, y - cy, z - cz);
                }
            }

            /// <summary>
            /// Builds the TextureSegments for the thinned points. Each thinned point gets a ring,
            /// and extra rings are interpolated at every multiple of segmentLength_cm along the dal
            /// values. The rings are then sorted by dal, and each ring marked edge closes the
            /// current segment and opens the next.
            /// </summary>
            private static List<TextureSegment> calculateSegments(List<EVector3D> originalPoints, List<double> m_aAttributeArray, List<double> vdiameter, List<int> m_vSimple,
                    double segmentLength_cm, PixelGetter pg)
            {
                //initialize the simple object to the necessary arrays

                List<EVector3D> simplePositions = new List<EVector3D>(m_vSimple.Count);
                List<double> simpleAttribute = new List<double>(m_vSimple.Count);
                for (int i = 0; i < m_vSimple.Count; i++)
                {
                    int index = m_vSimple[i];
                    simplePositions.Add(originalPoints[index]);
                    simpleAttribute.Add(m_aAttributeArray[index]);
                }

                List<circle> circles = new List<circle>();

                // dal has one value per thinned point; the loop below compares it with multiples
                // of segmentLength_cm and stops at its last entry.
                var dal = Geometry.calculateDal(simplePositions);

                //calculate all  circle points properly
                for (int i = 0; i < m_vSimple.Count; i++)
                {
                    int index = m_vSimple[i];
                    // Only the first ring opens a segment this way; the interpolated rings are the
                    // other edges.
                    circle c = new circle(i == 0);
                    c.dal = dal[i];
                    c.att = m_aAttributeArray[index];
                    c.points = getPolylineJoinCircle(originalPoints, index, vdiameter[index], out c.normals);
                    circles.Add(c);
                }

                // For example, with a length of 31.4 cm and a last dal of 100, rings are added at
                // 31.4, 62.8 and 94.2, and 125.6 stops the loop.
                for (int segment = 1; ; )
                {
                    double val_cm = segment * segmentLength_cm;
                    if (val_cm >= dal[dal.Count - 1]) break;
                    int i;
                    double f;
                    // i and f locate the value between thinned points i and i + 1. Interpolated
                    // rings are appended after the originals, so circles[i] and circles[i + 1] are
                    // still the rings of those points.
                    Geometry.PointAlongLine(dal, val_cm, out i, out f);
                    segment++;

                    circle c = createInterpolatedCircle(f, circles[i + 0], circles[i + 1]);
                    circles.Add(c);
                }

                // Sorting by dal moves each interpolated ring between the two original rings it
                // came from.
                circles.Sort();

                //end of calculate all circle points properly


                List<TextureSegment> segments = new List<TextureSegment>();

                for (int i = 0; i < circles.Count; i++)
                {
                    var ci = circles[i];
                    if (ci.edge)
                    {
                        // An edge ring ends the previous segment and starts the next, so it
                        // belongs to both and the textures join without a gap.
                        if (segments.Count > 0)
                        {
                            segments.Last().add(ci);
                        }
                        segments.Add(new TextureSegment(segmentLength_cm, pg));

                    }
                    segments.Last().add(ci);
                }

                return segments;
            }

            /// <summary>
            /// Linear blend of two rings at frac (0 gives c0, 1 gives c1), point by point. Both
            /// rings must have the same point count, which getPolylineJoinCircle keeps.
            /// </summary>
            private static circle createInterpolatedCircle(double frac, circle c0, circle c1)
            {
                circle result = new circle(true);
                int n = c0.points.Count;
                result.points = new List<EVector3D>(n);
                result.normals = new List<EVector3D>(n);

                for (int i = 0; i < n; i++)
                {
                    var p = (c1.points[i] - c0.points[i]) * frac + c0.points[i];
                    var m = (c1.normals[i] - c0.normals[i]) * frac + c0.normals[i];
                    result.points.Add(p);
                    result.normals.Add(m);
                }

                result.dal = (c1.dal - c0.dal) * frac + c0.dal;
                result.att = (c1.att - c0.att) * frac + c0.att;
                return result;
            }

            private static List<EVector3D> getPolylineJoinCircle(List<EVector3D> kk, int index, double diameter_cm, out List<EVector3D> normals)
            {
                return joinCircle_ObiousMethod(kk, index, diameter_cm, out normals);
            }

            /// <summary>
            /// Ring of 33 points (32 steps of 11.25 degrees, first and last equal) with the given
            /// diameter, around the point at index and lying in the plane Geometry.getPolylinePlane
            /// returns. Each normal is the unit direction from the plane point to the ring point.
            /// </summary>
            private static List<EVector3D> joinCircle_ObiousMethod(List<EVector3D> kk, int index, double diameter_cm, out List<EVector3D> normals)
            {
                List<EVector3D> units = new List<EVector3D>();


                EPlane p = Geometry.getPolylinePlane(kk, index);
                EVector3D z = new EVector3D(0, 0, 1);

                // Two in-plane axes: t2 is the plane normal crossed with up, which makes it
                // horizontal, and t1 is the normal crossed with t2; both are made unit length
                // below.
                EVector3D t2 = p.m_N.cross(z);
                EVector3D t1 = p.m_N.cross(t2);
                t2.normalize(1);
                t1.normalize(1);

                double degrees = 360.0;
                // With 360 degrees the start angle is 0, so the ring is complete.
                double start = (360.0 - degrees) * 0.5;

                int NN = 32;

                normals = new List<EVector3D>();
                for (int i = 0; i <= NN; i++)
                {
                    double angle = start + degrees * i / NN;

                    EVector2D v = new EVector2D(0.0, -diameter_cm * 0.5);
                    v.rotateDEG(-angle);

                    EVector3D n = (t2 * v.x + t1 * v.y);
                    normals.Add(n.normalize());
                    // Ring point: the plane point plus the rotated offset, expressed along the two
                    // axes.
                    EVector3D x = p.m_P + (t2 * v.x + t1 * v.y);
                    units.Add(x);
                }

                return units;
            }

            private static List<EVector3D> joinCircle_PlaneIntersectionMethod(List<EVector3D> kk, int index, double diameter_cm)
            {
                List<EVector3D> units = new List<EVector3D>();
                EPlane p = Geometry.getPolylinePlane(kk, index);

                EVector3D dir = getSegmentDir(kk, index);

                EVector3D z = new EVector3D(0, 0, -1);

                EVector3D t2 = dir.cross(z) * -1.0;
                EVector3D t1 = dir.cross(t2);
                t2.normalize(1);
                t1.normalize(1);

                double degrees = 360.0;
                double start = (360.0 - degrees) * 0.5;

                int NN = 20;
                for (int i = 0; i <= NN; i++)
                {
                    double angle = start + degrees * i / NN;

                    EVector2D v = new EVector2D(0.0, -diameter_cm * 0.5);
                    v.rotateDEG(-angle);

                    EVector3D x = p.m_P + (t2 * v.x + t1 * v.y);
                    x = p.rayIntersection(x, dir, true);


                    units.Add(x);
                }

                return units;
            }

            private static EVector3D getSegmentDir(List<EVector3D> biglist, int segmentIndex)
            {
                //if the segment is the last one there is no next node - use the previous segment instead
                int indexNodeNext = segmentIndex + 1;
                if (indexNodeNext >= biglist.Count)
                {
                    indexNodeNext--; //use backpointer instead
                }
                int indexNodePrev = indexNodeNext - 1;
                return biglist[indexNodeNext] - biglist[indexNodePrev];
            }

            /// <summary>
            /// Places attribute labels at nice ticks across the node's range. Each tick is located
            /// by attribute along the line, converted to cm, and drawn as a stalk about 20 px long
            /// along the camera's up direction, with the text at its tip.
            /// </summary>
            private void drawAttributeLabels(GLParameters glp, double dNodeSize_px)
            {
                if (m_Polyline3D.pixelGetter != null)
                { //temp if to solve concurrency problem
                    if (!Alvetro.Common.Utils.Temp.getBool("DrawAttributes", false)) return;
                }

                double dTick, step = 0.0, end = 0.0;
                int numDecimals = 0;

                if (!getLabelTick(glp, dNodeSize_px, m_Polyline3D.m_dLabelsAcrossScreen, out dTick, out step, out end, out numDecimals))
                    return;

                EVector3D cam = glp.Camera.TargetENZ_cm;

                double s = 100.0 * m_Polyline3D.m_dPointsResolution_m;
                // Ticks run from the first multiple of step inside the range up to the range's
                // last attribute.
                while (dTick <= end)
                {
                    EVector3D v = Geometry.PointAlongLine(m_Polyline3D.m_vPoints, m_Polyline3D.m_aAttributeArray, dTick);
                    v.Scale(s);
                    eGl.PushMatrix();

                    eGl.glTranslate(v.x - cam.x, v.y - cam.y, v.z - cam.z);

                    double dp = glp.Camera.LogicSize_cm(20, v);

                    eGl.glColor(255, 255, 255, 100);
                    double d = dp * glp.Camera.GetUpDirection();
                    eGl.BeginLines();
                    eGl.glVertex(0f, 0f, 0f);
                    eGl.glVertex(0.0, 0.0, d);
                    eGl.End();

                    eGl.glTranslate(0.0, 0.0, d);

                    eGl.glColor(255, 255, 255, 255);

                    string s2 = m_Polyline3D.formatAttribute(dTick, numDecimals);

                    glp.DrawString(s2, 1, 2);

                    eGl.PopMatrix();


                    dTick += step;

                }
            }

            /// <summary>
            /// Draws a small V at each tick, pointing the way the attribute increases or the
            /// reverse when inverted, at twice the label density. The V is about 12 px long, with
            /// its tip on the tick.
            /// </summary>
            private void drawAttributeDirectionIndicators(GLParameters glp, double dNodeSize_px, bool inverted)
            {
                double dTick, step = 0.0, end = 0.0;
                int numDecimals = 0;

                if (!getLabelTick(glp, dNodeSize_px, m_Polyline3D.m_dLabelsAcrossScreen * 2, out dTick, out step, out end, out numDecimals))
                    return;

                EVector3D cam = glp.Camera.TargetENZ_cm;

                double s = 100.0 * m_Polyline3D.m_dPointsResolution_m;
                while (dTick <= end)
                {
                    EVector3D p1 = Geometry.PointAlongLine(m_Polyline3D.m_vPoints, m_Polyline3D.m_aAttributeArray, dTick);
                    // A point a little earlier along the line (1/20 of a step) gives the local
                    // direction.
                    EVector3D p0 = Geometry.PointAlongLine(m_Polyline3D.m_vPoints, m_Polyline3D.m_aAttributeArray, dTick - step / 20.0);
                    p1.Scale(s);
                    p0.Scale(s);

                    double size_cm = glp.Camera.LogicSize_cm(12, p1);
                    if (inverted)
                    {
                        p0 = (p1 - p0).normalize() * size_cm + p1;
                    }
                    else
                    {
                        p0 = (p0 - p1).normalize() * size_cm + p1;
                    }

                    EVector3D o = (p1 - p0).hatcw();

                    eGl.PushMatrix();

                    eGl.BeginLineStrip();
                    // The tip at p1 and two wing points half of o to either side of p0 form the V.
                    eGl.glVertex(p0 - o * 0.5 - cam);
                    eGl.glVertex(p1 - cam);
                    eGl.glVertex(p0 + o * 0.5 - cam);
                    eGl.End();

                    eGl.PopMatrix();

                    dTick += step;
                }
            }

            /// <summary>
            /// returns false if suitable tick could not be determined
            /// </summary>
            /// <param name="glp"></param>
            /// <param name="dNodeSize_px"></param>
            /// <param name="optimalNumLabelsAcrossScreen"></param>
            /// <param name="dTick"></param>
            /// <param name="step"></param>
            /// <param name="end"></param>
            /// <returns></returns>
            private bool getLabelTick(GLParameters glp, double dNodeSize_px, double optimalNumLabelsAcrossScreen, out double dTick, out double step, out double end, out int numberOfDecimals)
            {
                // Chooses the tick spacing so that about optimalNumLabelsAcrossScreen labels fit
                // in a screen height, scaled to the node's screen size. Example: 3 labels, a 600
                // px view and a 400 px node give 3/600·400 = 2 labels, so attributes 100 to 1100
                // ask for a step near 500. With a step of 500 the first tick is 500 and the last
                // is 1000.
                dTick = 0.0;
                end = 0.0;
                step = 0.0;
                numberOfDecimals = 0;

                List<double> ci = m_Polyline3D.m_aAttributeArray;

                // No attributes, or a range that does not increase, means no ticks.
                if (ci == null) return false;
                if (ci.Count == 0) return false;

                double firstAttribute = ci[this.m_iFirst];
                double lastAttribute = ci[this.m_iLast];

                firstAttribute = Math.Round(firstAttribute, 8); //precent float to cause trouble near borders
                lastAttribute = Math.Round(lastAttribute, 8);

                if (firstAttribute >= lastAttribute) return false;



                double dViewHeight_px = glp.Camera.m_nWindowSizeY_px; //15 laegste. Saa 20 hoejeste;
                // A floor on the window height keeps the division below bounded for tiny or zero
                // heights.
                if (dViewHeight_px < 10) dViewHeight_px = 10;

                double downLimitPixel_py = optimalNumLabelsAcrossScreen / dViewHeight_px;

                // Caps the node size so that a node far larger than the screen still gets a finite
                // label count.
                if (dNodeSize_px > 5000)
                    dNodeSize_px = 5000;

                double downLimitDistance_m = downLimitPixel_py * dNodeSize_px;


                double kilometersacrosscanton = (lastAttribute - firstAttribute) / downLimitDistance_m;

                double niceStep = m_Polyline3D.findNiceAttributeStep(kilometersacrosscanton, out numberOfDecimals);

                // Rounds down to a multiple of the step, then steps up to the first multiple that
                // is not below firstAttribute.
                dTick = Math.Floor(firstAttribute / niceStep) * niceStep;

                while (dTick < firstAttribute) dTick = dTick + niceStep;

                step = niceStep;

                end = lastAttribute;

                return true;
            }

            private void drawNodeBox(GLParameters glp)
            {
                EVector3D cam = glp.Camera.TargetENZ_cm;

                eGl.PushAttributes(new[] { eGl.AttributeMask.CurrentBit, eGl.AttributeMask.LineBit });



                eGl.LineWidth(1.0f);

                if (m_aChildren == null)
                {
                    eGl.glColor(255, 0, 0, 100);
                }
                else
                {
                    if (m_Polyline3D.m_DrawRoot == this)
                    {
                        eGl.glColor(0, 255, 255, 100);
                    }
                    else
                    {
                        eGl.glColor(255, 255, 255, 100);
                    }
                }

                eGl.PushMatrix();
                EVector3D c = m_bb_cm.Center;
                eGl.glTranslate(c.x - cam.x, c.y - cam.y, c.z - cam.z);

                glp.DrawLineBox(m_bb_cm.dx, m_bb_cm.dy, m_bb_cm.dz);
                eGl.PopMatrix();

                eGl.PopAttributes();
            }

            /// <summary>
            /// Forwards to the polyline's colour lookup.
            /// </summary>
            private int getColorAtIndex(int index)
            {
                return m_Polyline3D.getColorAtIndex(index);
            }

            /// <summary>
            /// Draws each point of the node as the chosen symbol at its position in m relative to
            /// the camera target. Adjacent leaves share a boundary point, so each node stops one
            /// short of m_iLast, except the node that ends at the line's last point.
            /// </summary>
            private void drawPoints(GLParameters glp)
            {
                List<EVector3D> v = this.m_Polyline3D.m_vPoints;
                if (this.m_iLast >= v.Count) return;
                int end = m_iLast - 1;
                if (m_iLast == v.Count - 1) end++;

                LightOn(glp);

                int currentColor = eGl.getCurrentColorInt();

                double dResolution_m = m_Polyline3D.m_dPointsResolution_m;

                EVector3D cam = glp.Camera.TargetENZ_cm;
                double cx = cam.x / 100.0;
                double cy = cam.y / 100.0;
                double cz = cam.z / 100.0;
                for (int iPoint = m_iFirst; iPoint <= end; iPoint++)
                {
                    EVector3D p = v[iPoint];
                    if (p != null)
                    {
                        double x = p.x * dResolution_m;
                        double y = p.y * dResolution_m;
                        double z = p.z * dResolution_m;
                        eGl.PushMatrix();

                        eGl.glTranslate(x - cx, y - cy, z - cz);

                        glColorForIndex(iPoint, ref currentColor);

                        // A symbol function overrides m_nListPoint for each point.
                        if (m_Polyline3D.getSymbolAtIndexFunc != null)
                        {
                            var d = m_Polyline3D.getSymbolAtIndexFunc(iPoint);
                            if (d == EPolyline3D.symbol.flag)
                            {
                                // The flag is drawn at a fixed 0.01 scale in this branch, without
                                // the point size.
                                eGl.Scale(0.01, 0.01, 0.01);
                                glp.DrawFlag();
                            }
                            if (d == EPolyline3D.symbol.sphere)
                            {
                                glp.DrawSphere(m_Polyline3D.m_dPointSize_m);
                            }
                            if (d == EPolyline3D.symbol.DIAMOND || d == EPolyline3D.symbol.DIAMOND_TILLED)
                            {
                                double r = m_Polyline3D.m_dPointSize_m;
                                if (d == EPolyline3D.symbol.DIAMOND_TILLED)
                                    eGl.BeginPolygon();
                                else
                                    eGl.BeginLineLoop();
                                eGl.glVertex(r, 0, 0);
                                eGl.glVertex(0, r, 0);
                                eGl.glVertex(-r, 0, 0);
                                eGl.glVertex(0, -r, 0);
                                eGl.End();
                            }
                        }
                        else
                        {
                            if (m_Polyline3D.m_nListPoint == EPolyline3D.DrawMode.Flag)
                            {
                                double s = m_Polyline3D.m_dPointSize_m * 0.01;
                                eGl.Scale(s, s, s);

                                // Turns the flag to face the camera; at camera X angles under 10
                                // degrees it is also stood upright with a 90 degree turn round x.
                                if (m_Polyline3D.m_bPointListDrawnTowardsCamera)
                                {
                                    eGl.Rotate(glp.Camera.ZAngle_deg, 0, 0, -1);

                                    if (glp.Camera.XAngle_deg < 10)
                                    {
                                        eGl.Rotate(90, 1, 0, 0);
                                    }
                                }

                                glp.DrawFlag();
                            }

                            else if (m_Polyline3D.m_nListPoint == EPolyline3D.DrawMode.Sphere)
                            {
                                double pointSize;
                                pointSize = m_Polyline3D.m_dPointSize_m;
                                // Per-point diameters make each sphere 1.2 times the pipe diameter
                                // at that point.
                                if (m_Polyline3D.m_aDiameter_m != null)
                                {
                                    pointSize = 1.2 * m_Polyline3D.m_aDiameter_m[iPoint];
                                }



                                glp.DrawSphere(pointSize, true);
                            }

                            else if (m_Polyline3D.m_nListPoint == EPolyline3D.DrawMode.ELLIPSE)
                            {
                                double r = m_Polyline3D.m_dPointSize_m;
                                eGl.BeginLineLoop();
                                // 36 vertices at 10 degree steps make the level circle, with the
                                // point size as radius.
                                for (int i = 0; i < 36; i++)
                                    eGl.glVertex(r * Math.Cos(i * Math.PI / 18), r * Math.Sin(i * Math.PI / 18), 0);
                                eGl.End();
                            }

                        }

                        // Labels each point with #index and, when present, its attribute to 5
                        // decimals.
                        if (m_Polyline3D.m_bDrawAttributeWhenClose)
                        {
                            var s = "#" + iPoint.ToString();
                            if (m_Polyline3D.m_aAttributeArray != null)
                                if (0 <= iPoint && iPoint < m_Polyline3D.m_aAttributeArray.Count)
                                    s += "\n" + m_Polyline3D.m_aAttributeArray[iPoint].ToString("F5");

                            glp.DrawStringPost(s);
                        }

                        eGl.PopMatrix();
                    }
                }
            }

            /// <summary>
            /// Draws the points and the line under a scale of 100, so the m coordinates used inside
            /// appear in cm. Labels and markers come after the pop and use cm directly.
            /// </summary>
            private void drawThisNode(GLParameters glp, double dPixelSize_m, double dNodeSize_px)
            {
                eGl.PushMatrix();
                eGl.Scale(100, 100, 100);

                m_bLightOn = false;
                LightOn(glp); //has to be called once, doe to bug in GL

                if (this.m_Polyline3D.m_bDrawPoints)
                {
                    // Points are drawn only when larger than minValue pixels: 8 at low detail, 4
                    // at normal, 2 at high and very high. At normal detail with 0.005 m pixels, a
                    // point must exceed 0.02 m.
                    double minValue = 1;
                    if (glp.StaticPar.Detail == CaltaTec.EStaticParameters.DetailLevel.low) { minValue = 8; }
                    if (glp.StaticPar.Detail == CaltaTec.EStaticParameters.DetailLevel.normal) { minValue = 4; }
                    if (glp.StaticPar.Detail == CaltaTec.EStaticParameters.DetailLevel.high) { minValue = 2; }
                    if (glp.StaticPar.Detail == CaltaTec.EStaticParameters.DetailLevel.very_high) { minValue = 2; }

                    if (m_Polyline3D.m_dPointSize_m > minValue * dPixelSize_m)
                    {
                        drawPoints(glp);
                    }
                }

                if (m_Polyline3D.m_bDrawLine)
                {
                    drawLine(glp, dPixelSize_m);
                }

                LightOff(glp);

                eGl.PopMatrix();


                // Attribute overlays need attributes that Geometry.IsSorted accepts, because ticks
                // are located by searching the attribute array.
                if (Geometry.IsSorted(m_Polyline3D.m_aAttributeArray, true))
                {
                    var oldWidth = eGl.getLineWidth();
                    eGl.LineWidth(1.0f);

                    if (m_Polyline3D.m_bDrawAttributes) drawAttributeLabels(glp, dNodeSize_px);
                    if (m_Polyline3D.m_bDrawAttributeDirection) drawAttributeDirectionIndicators(glp, dNodeSize_px, m_Polyline3D.inverted);
                    if (m_Polyline3D.m_bDrawSegmentsIDs) DrawSegmentIDs(glp);

                    eGl.LineWidth(oldWidth);
                }
            }

            /// <summary>
            /// Writes the index of every point of the line, not just this node's range, hanging
            /// below each point by about 20 px.
            /// </summary>
            private void DrawSegmentIDs(GLParameters glp)
            {
                EVector3D cam = glp.Camera.TargetENZ_cm;

                int id = 0;
                foreach (var p in m_Polyline3D.m_vPoints)
                {
                    // Scales to cm by applying m_dPointsResolution_m, like the other drawing
                    // paths.
                    EVector3D v = p * (100.0 * m_Polyline3D.m_dPointsResolution_m);
                    eGl.PushMatrix();

                    eGl.glTranslate(v.x - cam.x, v.y - cam.y, v.z - cam.z);

                    double dp = glp.Camera.LogicSize_cm(20, v);

                    eGl.glColor(255, 255, 255, 100);
                    double d = dp * glp.Camera.GetUpDirection();
                    eGl.BeginLines();
                    eGl.glVertex(0f, 0f, 0f);
                    eGl.glVertex(0.0, 0.0, -d);
                    eGl.End();

                    eGl.glTranslate(0.0, 0.0, -d);

                    eGl.glColor(255, 255, 255, 255);

                    glp.DrawString(id.ToString(), 1, -2);

                    eGl.PopMatrix();

                    id++;
                }
            }

            /// <summary>
            /// Ends whichever lighting LightOn began (1 for sunlight, 2 for camera light); nothing
            /// is ended when none was begun.
            /// </summary>
            private void LightOff(GLParameters glp)
            {
                if (m_bLightOn)
                {
                    if (m_Polyline3D.m_nFlagLight == 1)
                    {
                        eGl.EndSunlight();
                    }

                    if (m_Polyline3D.m_nFlagLight == 2)
                    {
                        glp.CameraLightEnd();
                    }

                    m_bLightOn = false;
                }
            }

            /// <summary>
            /// Begins lighting once per node draw; any m_nFlagLight other than 1 or 2 leaves
            /// lighting off and m_bLightOn false.
            /// </summary>
            private void LightOn(GLParameters glp)
            {
                if (!m_bLightOn)
                {
                    if (m_Polyline3D.m_nFlagLight == 1)
                    {
                        eGl.BeginSunlight();
                        m_bLightOn = true;
                    }
                    if (m_Polyline3D.m_nFlagLight == 2)
                    {
                        glp.CameraLightBeg();
                        m_bLightOn = true;
                    }
                }
            }

            /// <summary>
            /// Fills m_vSimple with the indices kept after greedy thinning and returns true, or
            /// returns false when a cache already exists. A point is kept when it is farther than
            /// the tolerance from the last kept point. The first point is always kept, and so is
            /// the last for a range of two or more points.
            /// </summary>
            private bool updateSimple(double pixelsize_m)
            {
                // Only the root adapts its tolerance to the pixel size, within a factor-of-2 band,
                // so small zoom changes do not rebuild the cache.
                if (m_Polyline3D.m_DrawRoot == this)
                {
                    if (pixelsize_m > m_dError_m * 2.0)
                    {
                        m_dError_m = pixelsize_m;
                        clearSimple();
                    }

                    if (pixelsize_m < m_dError_m / 2.0)
                    {
                        m_dError_m = pixelsize_m;
                        clearSimple();
                    }
                }



                if (m_vSimple != null) return false;

                m_vSimple = new List<int>();

                // Tolerance in stored units: 0.05 m at a resolution of 0.01 m is 5. Points at x 0,
                // 2, 4, 6, 8, 10 keep 0 and 6 (6 > 5), then the last point 10, giving indices 0,
                // 3, 5.
                double delta = m_dError_m / m_Polyline3D.m_dPointsResolution_m;
                double delta2 = delta * delta;

                int index = this.m_iFirst;
                EVector3D ev3d = m_Polyline3D.m_vPoints[index];
                m_vSimple.Add(index++);
                for (; index < m_iLast; index++)
                {
                    if (m_Polyline3D.m_vPoints[index].SquaredDistance(ev3d) > delta2)
                    {
                        m_vSimple.Add(index);
                        ev3d = m_Polyline3D.m_vPoints[index];
                    }
                }
                // The loop stops at m_iLast only when the range has more than one point, so a
                // single-point range keeps just its first index.
                if (index == m_iLast) m_vSimple.Add(index);
                return true;
            }

            private void clearSimple()
            {
                m_vSimple = null;
            }
        }

        /// <summary>
        /// How points are drawn when no symbol function is set.
        /// </summary>
        public enum DrawMode
        {
            Nothing = 0,
            Sphere = -1,
            Flag = 1,
            /// <summary>A level circle, point size in radius, round each point.</summary>
            ELLIPSE = 2
        }

        /// <summary>The mark drawn at a point: DIAMOND is a diamond's outline, DIAMOND_TILLED a filled diamond (both level, point size wide).</summary>
        public enum symbol
        {
            none,
            sphere,
            flag,
            DIAMOND,
            DIAMOND_TILLED
        }

        /// <summary>
        /// Stored point positions in units of m_dPointsResolution_m; multiply by 100 × resolution
        /// for cm. Assigning null stores an empty list.
        /// </summary>
        public List<EVector3D> m_vPoints //some next invariants should be checked - points count and attributecount and colorcount...
        {
            get => _qftrgbtr; set
            {
                if (value == null) value = new List<EVector3D>();
                _qftrgbtr = value;
            }
        }
        /// <summary>
        /// One attribute value per point, used for labels, direction marks and
        /// getPositionAtAttribute; null turns these off.
        /// </summary>
        public List<double> m_aAttributeArray;
        public Func<int, symbol> getSymbolAtIndexFunc;
        /// <summary>
        /// Per-point colour override, checked before m_aPointColors and the line colour.
        /// </summary>
        public Func<int, int> getColorAtIndexFunc;
        /// <summary>
        /// color of each line element (m_vPoints.Count elements) if it exists
        /// this color array is in effect only if color function is not set 
        /// </summary>
        public int[] m_aPointColors;
        /// <summary>
        /// Optional per-point diameters in m; when set, they override m_dLineDiameter_cm for pipes
        /// and sphere sizes.
        /// </summary>
        public double[] m_aDiameter_m;

        /// <summary>
        /// Per-point red state used by drawAsLine; the default marks nothing.
        /// </summary>
        public Func<int, bool> getRedStateAtIndexFunc = (index) => { return false; };
        /// <summary>
        /// Flips the direction indicators to point the other way.
        /// </summary>
        public bool inverted;

        public bool m_bDrawAttributeWhenClose = false;

        /// <summary>
        /// The attribute labels will have an indicator to show which way the line has been drawn  - used for vector fields.
        /// </summary>
        public bool m_bDrawAttributeDirection = false;
        public bool m_bDrawAttributes = false;
        public bool m_bDrawSegmentsIDs = false;
        private bool m_bPointListDrawnTowardsCamera = false;
        /// <summary>
        /// //true to draw line
        /// </summary>
        public bool m_bDrawLine = true;
        /// <summary>
        /// true to draw points
        /// </summary>
        public bool m_bDrawPoints = true;
        /// <summary>
        /// Target label count per screen height; direction marks use twice this value.
        /// </summary>
        public double m_dLabelsAcrossScreen = 3;
        /// <summary>
        /// Pipe diameter when m_aDiameter_m is null; 0 draws only a flat line.
        /// </summary>
        public double m_dLineDiameter_cm = 0.0;
        /// <summary>
        /// Root node - points to all data in tree
        /// </summary>
        public PLDrawNode m_DrawRoot;
        /// <summary>
        /// diameter of points in m
        /// </summary>
        public double m_dPointSize_m = 0.01;
        /// <summary>
        /// the smallest important distance from between points in the line in m
        /// </summary>
        public double m_dPointsResolution_m = 0.01;
        /// <summary>
        /// type of drawing points of the line: Flag, Sphere, Nothing
        /// </summary>
        private DrawMode m_nListPoint = DrawMode.Sphere;
        /// <summary>
        /// set to 0 for no light, 1 for light always, 2 for hazeflight
        /// </summary>
        public int m_nFlagLight = 2;

        /// <summary>
        /// color of line (ARGB)
        /// </summary>
        private uint m_nLineColor = 0xffff0000;
        /// <summary>
        /// Thinned points drawn in the last frame; reset in safeDrawGL.
        /// </summary>
        public int m_nNumPointsDrawn = 0;
        /// <summary>
        /// Texture whose id is passed to DrawPipe for the plain pipe; null passes 0.
        /// </summary>
        public eGl.GlTextureMap m_nPipeTexture = null;
        public int m_nTouchAlongIndex = -1; //index of the last line segment nearest to the touch
        /// <summary>
        /// Point index hit by Touch or snapMouse, or -1 when none.
        /// </summary>
        public int m_nTouchedIndex = -1;
        public double m_dTouchAlongFraction = 0.0; //the distance along the last segment - either furthest or nearest...

        public EVector3D m_TouchAlongPosition; //nearest point along polyline closest to touch
        public ETouchTree m_TouchTree;

        /// <summary>
        /// Optional step chooser that replaces Geometry.FindNiceStep.
        /// </summary>
        public InOutReturnDelegate<double, int, double> findAttributeStep;
        public PixelGetter pixelGetter;
        public AttributeFormatMethod attributeFormater;

        /// <summary>
        /// Backing list of m_vPoints.
        /// </summary>
        List<EVector3D> _qftrgbtr = new List<EVector3D>();


        public EPolyline3D()
        {
        }

        /// <summary>
        /// Empty line with the given point resolution; call SetPoints, or Add and then Update,
        /// before drawing.
        /// </summary>
        public EPolyline3D(double dResolution_m)
        {
            m_dPointsResolution_m = dResolution_m;
        }

        /// <summary>A polyline through the points, at the default resolution.</summary>
        public EPolyline3D(List<EVector3D> v)
        {
            SetPoints(v);
        }

        public EPolyline3D(List<EVector3D> v, double resolution_m)
        {
            SetPoints(v, resolution_m);
        }

        /// <summary>
        /// RGB view of m_nLineColor: the getter drops alpha and the setter forces it to 0xff.
        /// </summary>
        public Color lineColor
        {
            get
            {
                uint r = (m_nLineColor & 0xff0000) >> 16;
                int g = (int)((m_nLineColor & 0xff00) >> 8);
                int b = (int)(m_nLineColor & 0xff);
                return Color.FromArgb((int)r, g, b);
            }
            set
            {
                int argb = value.ToArgb();
                uint r = (uint)((argb & 0xff0000) >> 16);
                uint g = (uint)((argb & 0xff00) >> 8);
                uint b = (uint)((argb & 0xff));
                m_nLineColor = 0xff000000 + (r << 16) + (g << 8) + (b);
            }
        }

        /// <summary>
        /// Diameter at point i in cm, taken from the per-point array when it is set.
        /// </summary>
        public double getDiameterAt_cm(int i)
        {
            if (m_aDiameter_m == null)
            {
                return m_dLineDiameter_cm;
            }
            return m_aDiameter_m[i] * 100;
        }

        /// <summary>
        /// 0 for every index when there are no attributes.
        /// </summary>
        public double getAttributeAt(int i) => m_aAttributeArray == null ? 0.0 : m_aAttributeArray[i];

        /// <summary>
        /// Add a new 3D point
        /// </summary>
        /// <param name="p"></param>
        public void Add(EVector3D p)
        {
            // Only appends; the tree is unchanged until Update.
            m_vPoints.Add(p);
        }

        /// <summary>
        /// Deletes all the points from the list
        /// </summary>
        public void Clear()
        {
            // Empties the list; the old tree stays until Update.
            this.m_vPoints = new List<EVector3D>();
        }

        /// <summary>
        /// Draws the Line
        /// </summary>
        /// <param name="glp"></param>
        public void DrawGL(GLParameters glp)
        {
            // Draws inside a GL scope that is popped whether or not drawing throws. Null, index
            // and argument-range errors, such as from arrays out of step with the points, end this
            // line's drawing for the frame without reaching callers.
            SafeScopeGL stack = SafeScopeGL.push();

            try
            {
                safeDrawGL(glp);
            }
            catch (NullReferenceException)
            {
            }
            catch (IndexOutOfRangeException)
            {
            }
            catch (ArgumentOutOfRangeException)
            {
            }

            stack.pop();
        }

        private void safeDrawGL(GLParameters glp)
        {
            // Reset first, so the count stays 0 when nothing is drawn.
            m_nNumPointsDrawn = 0;
            if (m_DrawRoot == null) return;
            // An empty line leaves the root box null or invalid, so nothing is drawn.
            if (m_DrawRoot.m_bb_cm == null) return;
            if (!m_DrawRoot.m_bb_cm.IsValid) return;

            eGl.PushAttributes(new[] { eGl.AttributeMask.LightingBit, eGl.AttributeMask.CurrentBit, eGl.AttributeMask.PolygonBit, eGl.AttributeMask.LineBit, eGl.AttributeMask.TextureBit });

            eGl.DisableLighting();
            m_DrawRoot.DrawGL(glp);

            // Runs after drawing, so nodes drawn this frame have a current drawFrame.
            m_DrawRoot.Cleanup(glp.DynamicPar.m_nFrameCount);

            eGl.PopAttributes();
        }

        /// <summary>
        /// Draws the Tree onto an overview image for this line
        /// </summary>
        /// <param name="glp"></param>
        public void DrawTreeOverview(GLParameters glp)
        {
            // Draws the tree debug view in screen coordinates, starting 10 units in from the
            // corner; Update must have run so that m_DrawRoot exists.
            eGl.PushAttributes(new[] { eGl.AttributeMask.EnableBit });
            glp.OrthoBeg();

            eGl.DisableLighting();
            eGl.EnableColorMaterial();

            eGl.PushMatrix();

            eGl.glTranslate(10, 10, 0.0);

            m_DrawRoot.DrawTreeOverview(glp);

            eGl.PopMatrix();

            glp.OrthoEnd();
            eGl.PopAttributes();
        }

        public void ExpandBounds(EBoundingBox bb_cm) => m_TouchTree?.ExpandBounds(bb_cm);

        /// <summary>
        /// Sum of segment lengths in stored units, not scaled by the resolution.
        /// </summary>
        public double getLength()
        {
            double result = 0;
            for (int i = 1; i < m_vPoints.Count; i++)
            {
                EVector3D a = m_vPoints[i - 1];
                EVector3D b = m_vPoints[i];
                result += a.Distance(b);
            }

            return result;
        }

        /// <summary>
        /// The stored point at m_nTouchedIndex, or null when no point is touched.
        /// </summary>
        public EVector3D GetTouchedPoint()
        {
            EVector3D p = null;
            if (m_nTouchedIndex != -1)
            {
                p = this.m_vPoints[m_nTouchedIndex];
            }
            return p;
        }

        /// <summary>
        /// Finds where the plane cuts the line and returns the cut horizontally nearest the plane's
        /// point m_P, in stored units, with its segment start index in i0 and fraction in ff. When
        /// there is no cut it returns null with i0 = 0 and ff = 0.
        /// </summary>
        public EVector3D planeIntersection2D(EPlane plane, out int i0, out double ff)
        {
            List<int> vi0 = new List<int>();
            List<int> vi1 = new List<int>();
            List<double> vFractions = new List<double>();

            m_DrawRoot.PlaneIntersections(plane, vi0, vi1, vFractions);

            double dResolution_cm = 100.0 * m_dPointsResolution_m;
            List<EVector3D> points = new List<EVector3D>();
            for (int i = 0; i < vi0.Count; i++)
            {
                EVector3D p = (m_vPoints[vi1[i]] - m_vPoints[vi0[i]]) * vFractions[i] + m_vPoints[vi0[i]];
                p.Scale(dResolution_cm);
                points.Add(p);
            }

            i0 = 0;
            ff = 0;
            if (points.Count == 0) return null;

            double best = 1e300;
            int bestIndex = 0;
            for (int i = 0; i < points.Count; i++)
            {
                // Horizontal distance only, so cuts above or below m_P compare by map position.
                double d = points[i].squaredHorizontalDistance(plane.m_P);
                if (d < best)
                {
                    best = d;
                    bestIndex = i;
                }
            }
            i0 = vi0[bestIndex];
            ff = vFractions[bestIndex];

            return points[bestIndex] / dResolution_cm;
        }

        /// <summary>
        /// Find all the places where an arbitrate plane cuts the line.
        /// There are normally none, one or two plane cuttings.
        /// usefull to create a polygon from a polyline
        /// </summary>
        /// <param name="plane"></param>
        /// <param name="v"></param>
        public void PlaneIntersections(EPlane plane, List<EVector3D> v)
        {
            // Appends the cut points in cm, then orders them by their distance from the plane's
            // point m_P through Geometry.SortPoints.
            if (m_DrawRoot != null && plane != null && v != null)
            {
                m_DrawRoot.PlaneIntersections(plane, v);
            }

            // Zero or one cut needs no sorting.
            if (v.Count <= 1) return;

            List<double> array = new List<double>();

            for (int k = 0; k < v.Count; k++)
            {
                array.Add(v[k].Distance(plane.m_P));//distance to plane origin
            }

            Geometry.SortPoints(v, array);
        }

        /// <summary>
        /// this one is find all the places where an arbitrate plane cuts the line.
        /// There are normally none, one or two plane cuttings.
        /// </summary>
        /// <param name="plane"></param>
        /// <param name="vi0"></param>
        /// <param name="vi1"></param>
        /// <param name="vFractions"></param>
        public void PlaneIntersections(EPlane plane, List<int> vi0, List<int> vi1, List<double> vFractions)
        {
            // Index form; leaves the lists untouched when there is no tree.
            if (m_DrawRoot != null)
            {
                m_DrawRoot.PlaneIntersections(plane, vi0, vi1, vFractions);
            }
        }

        /// <summary>
        /// Sets the Color of the line
        /// </summary>
        /// <param name="color"></param>
        public void SetColor(Color color)
        {
            // ToArgb keeps the colour's own alpha.
            uint n = (uint)color.ToArgb();
            SetColor(n);
        }

        /// <summary>
        /// Sets the color of the line
        /// </summary>
        /// <param name="c"></param>
        public void SetColor(int c)
        {
            // ORs in a full top byte, so the stored colour is always opaque.
            c |= (-16777216);
            m_nLineColor = (uint)c;
        }

        /// <summary>
        /// Sets the Color of the line
        /// </summary>
        /// <param name="nColor"></param>
        public void SetColor(uint nColor)
        {
            m_nLineColor = nColor;
        }

        /// <summary>
        /// Sets how the points are drawn and the size of the points.
        /// </summary>
        /// <param name="nList"></param>
        /// <param name="dPointSize_m"></param>
        public void SetPointCallList(DrawMode nList, double dPointSize_m)
        {
            // The point size in m also sets the touch radius for points in
            // collectDirectPointTouches.
            this.m_nListPoint = nList;
            this.m_dPointSize_m = dPointSize_m;
        }

        /// <summary>Sets a new array for points, keeping the resolution.</summary>
        public void SetPoints(List<EVector3D> v) { SetPoints(v, m_dPointsResolution_m); }

        /// <summary>
        /// Sets a new array for points
        /// Must also specify the resolution of the array
        /// </summary>
        /// <param name="v"></param>
        /// <param name="dResolution_m"></param>
        public void SetPoints(List<EVector3D> v, double dResolution_m)
        {
            // Replaces the points and rebuilds the whole tree and the touch tree.
            this.m_vPoints = v;
            this.m_dPointsResolution_m = dResolution_m;
            Update();
        }

        public void SetPoints(List<EVector3D> v, double[] att, double dResolution_m)
        {
            this.m_vPoints = v;
            // Attributes are copied into a new list, one per point.
            this.m_aAttributeArray = new List<double>(att);
            this.m_dPointsResolution_m = dResolution_m;
            Update();
        }

        /// <summary>
        /// Sets the resolution to help make the bonds smaller. Smaller resolution are able to create better bonds
        /// </summary>
        /// <param name="dResolution_m"></param>
        public void SetResolution(double dResolution_m)
        {
            // Only stores the value; the tree's bounds use the old resolution until Update or
            // UpdateRange runs.
            this.m_dPointsResolution_m = dResolution_m;
        }

        /// <summary> Sets up the color array to overwrite the m_nLineColor
        /// </summary>
        /// <param name="nInitialColor"></param>
        public void SetupColorArray(int nInitialColor)
        {
            // One entry per current point, all set to nInitialColor; points added later fall back
            // to the line colour.
            m_aPointColors = new int[m_vPoints.Count];
            for (int i = 0; i < m_aPointColors.Length; i++)
            {
                m_aPointColors[i] = nInitialColor;
            }
        }

        /// <summary>
        /// find out if the mouse is IN some point of the line - ignore the edge lines segments
        /// </summary>
        /// <param name="glp"></param>
        /// <returns></returns>
        public EVector3D snapMouse(GLParameters glp, bool acceptAlong, out int snapIndex)
        {
            // Snaps the mouse to a point. The first and last points are tested first, then
            // TouchAlong finds the nearest segment and its neighbouring points are tested. When no
            // point is hit and acceptAlong is true, the nearest position along the line is
            // returned instead, with snapIndex left at -1.
            snapIndex = -1;
            m_nTouchedIndex = -1;

            var niceArray = m_vPoints;
            if (niceArray == null) return null;
            if (niceArray.Count == 0) return null;

            if (glp.sphereHit(niceArray[0]))
            {
                m_nTouchedIndex = 0;
                snapIndex = 0;
                return niceArray[0];
            }
            if (glp.sphereHit(niceArray[niceArray.Count - 1]))
            {
                m_nTouchedIndex = niceArray.Count - 1;
                snapIndex = niceArray.Count - 1;
                return niceArray[niceArray.Count - 1];
            }

            // Uses the manipulator sphere size as the touch distance, and stops when no segment is
            // that near.
            if (TouchAlong(glp, GLParameters.manipSphereSize_px) == null) return null;

            // Points i - 1, i and i + 1 around the touched segment start; indices outside the list
            // are skipped.
            int beg = m_nTouchAlongIndex - 1;
            int end = m_nTouchAlongIndex + 1;
            for (int i = beg; i <= end; i++)
            {
                if (i < 0 || i >= niceArray.Count) continue;

                if (glp.sphereHit(niceArray[i]))
                {
                    m_nTouchedIndex = i;
                    snapIndex = i;
                    return niceArray[i];
                }
            }

            if (acceptAlong)
            {
                // Runs the search again with the wider mouse distance, overwriting the touch
                // fields set above.
                return TouchAlong(glp, GLParameters.mouseTouchDistance_px);
            }
            return null;
        }

        /// <summary>
        /// Checks if the mouse is over the line - more specific is ray hit on the nearest tube segment
        /// </summary>
        /// <param name="glp">the OpenGL parameter object handling the projection</param>
        /// <param name="dRadius">The radius of the line: should always be a margin to ensure a mouse click</param>
        /// <returns>true if the touched index changed</returns>
        public bool Touch(GLParameters glp, double dRadius)
        {
            // Asks the touch tree for the point index hit by the mouse ray within dRadius; without
            // a tree the index becomes -1.
            int ta = -1;

            if (m_TouchTree != null)
            {
                ta = m_TouchTree.Touch(glp.Camera.MouseRaySource, glp.Camera.MouseRayDirection, dRadius);
            }

            if (m_nTouchedIndex != ta)
            {
                m_nTouchedIndex = ta;
                return true;
            }

            return false;
        }

        /// <summary>
        /// find the nearest position along  the polyline nearest to the ray represented by the camera mouse - MUST be calculated each time the polyline is drawn.
        /// </summary>
        /// <param name="glp"></param>
        /// <returns></returns>
        public EVector3D TouchAlong(GLParameters glp)
        {
            return TouchAlong(glp, GLParameters.mouseTouchDistance_px);
        }


        /// <summary>
        /// find the nearest position along  the polyline nearest to the ray represented by the camera mouse - MUST be calculated each time the polyline is drawn.
        /// </summary>
        /// <param name="glp"></param>
        /// <returns></returns>
        private EVector3D TouchAlong(GLParameters glp, double acceptableDistance_px)
        {
            // Clears the previous touch results, so a miss leaves the index at -1 and the position
            // null.
            if (m_DrawRoot == null) return null;
            m_nTouchAlongIndex = -1;
            m_dTouchAlongFraction = 0.0;
            m_TouchAlongPosition = null;

            EVector3D origo = glp.Camera.MouseRaySource;

            List<TouchPoint> vTouchPoints = new List<TouchPoint>();
            m_DrawRoot.CollectTouchPoints(vTouchPoints, glp, acceptableDistance_px);

            if (vTouchPoints.Count > 0)
            {
                foreach (TouchPoint tp in vTouchPoints)
                {
                    // The squared distance to the ray source is enough for sorting.
                    tp.m_dDistance_cm = tp.SquaredDistance(origo);
                }

                vTouchPoints.Sort();

                // Copy of the nearest hit, in cm.
                m_TouchAlongPosition = new EVector3D(vTouchPoints[0]);
                m_nTouchAlongIndex = vTouchPoints[0].m_nTouchAlongIndex;
                m_dTouchAlongFraction = vTouchPoints[0].m_dTouchAlongFraction;
            }

            return m_TouchAlongPosition;
        }



        /// <summary>
        /// Update the entire line using all the points. This will update in add points.
        /// must call one last time after all point has been addded
        /// </summary>
        public void Update()
        {
            // Builds a new tree over indices 0..Count-1 and fills all its bounds, then replaces
            // the root and the touch tree. With no points the root covers 0..-1 and its box stays
            // null, so drawing does nothing.
            int iPointsStart = 0;
            int iPointsEnode = this.m_vPoints.Count - 1;
            var root = new PLDrawNode(this, iPointsStart, iPointsEnode);
            root.UpdateRange(iPointsStart, iPointsEnode);
            this.m_DrawRoot = root;
            m_TouchTree = new ETouchTree(m_vPoints, m_dPointsResolution_m);
        }

        /// <summary>
        /// update the points only within this range again
        /// </summary>
        /// <param name="iFirst"></param>
        /// <param name="iLast"></param>
        public void UpdateRange(int iFirst, int iLast)
        {
            // Recomputes bounds only for nodes overlapping iFirst..iLast and rebuilds the touch
            // tree. Node ranges are fixed when the tree is built, so a change in point count needs
            // Update.
            if (m_DrawRoot == null)
            {
                Update();
                return;
            }

            m_DrawRoot.UpdateRange(iFirst, iLast);
            m_TouchTree = new ETouchTree(m_vPoints, m_dPointsResolution_m);
        }

        /// <summary>
        /// The point along the curve at a given attribute
        /// </summary>
        /// <param name="m">The current attribute</param>
        /// <returns>The 3D coordinate on the curve if it exists</returns>
        public EVector3D getPositionAtAttribute(double m)
        {
            // Interpolates the point at attribute m between the two points around it; any
            // exception, such as index0 being the last point, gives null.
            try
            {
                Geometry.PointAlongLine(m_aAttributeArray, m, out int index0, out double fraction);
                EVector3D a = m_vPoints[index0];
                EVector3D b = m_vPoints[index0 + 1];

                return (b - a) * fraction + a;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Uses the symbol function first; otherwise sphere for Sphere mode and none for the other
        /// modes.
        /// </summary>
        public symbol getSymbolAtIndex(int index) => (getSymbolAtIndexFunc != null) ? getSymbolAtIndexFunc(index) : m_nListPoint == DrawMode.Sphere ? symbol.sphere : symbol.none;

        /// <summary>
        /// Colour lookup order: function, then per-point array, then line colour. Out-of-range
        /// indices and any exception from the function give opaque grey.
        /// </summary>
        public int getColorAtIndex(int index) //default color is grey
        {
            try
            {
                if (0 <= index && index < m_vPoints.Count)
                {
                    if (getColorAtIndexFunc != null) return getColorAtIndexFunc(index);

                    if (m_aPointColors != null)
                        if (index < m_aPointColors.Length) return m_aPointColors[index];

                    return (int)m_nLineColor;
                }
            }
            catch (Exception)
            { }
            return unchecked((int)0xff808080);
        }



        /// <summary>
        /// Uses the delegate when set; otherwise Geometry picks a nice step and its decimal count.
        /// </summary>
        internal double findNiceAttributeStep(double attributeValue, out int numberOfDecimals)
        {
            double r;

            if (findAttributeStep != null)
            {
                r = findAttributeStep(attributeValue, out numberOfDecimals);
            }
            else
            {
                double d = Geometry.FindNiceStep(attributeValue);
                int n = Geometry.calcNumDecimals(d);
                numberOfDecimals = n;
                r = d;
            }

            return r;
        }

        /// <summary>
        /// Uses attributeFormater when set, otherwise EUtil.Format with the given number of
        /// decimals.
        /// </summary>
        internal string formatAttribute(double dTick, int numDecimals)
        {
            string s;
            if (attributeFormater != null)
            {
                s = attributeFormater(dTick, numDecimals);
            }
            else
            {
                s = Alvetro.Utils.EUtil.Format(dTick, "", 1.0, numDecimals);
            }

            return s;
        }
    }
}

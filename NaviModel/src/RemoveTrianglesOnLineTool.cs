/*
 * Lets the user pick a polyline over a TIN survey and marks each triangle it touches as deleted.
 * While it is the input listener, the tool is also the TIN's filter owner. getFilter turns the
 * rubber line into a LineFilter so touched triangles get their own colour, and getDirtyCode hashes
 * that same line. execute runs the same triangleTouched test on the picked points, flags hits,
 * updates the TIN and clears the points. LostInputListener removes the filter.
 */
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.Triangulator;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;


namespace NaviModel
{
    class RemoveTrianglesOnLineTool : LinePickingTool, ITinFilterOwner
    {

        /// <summary>
        /// Holds per-segment values precomputed once for the crossing test: unit direction, length,
        /// and seghat from segdir.hat(), which is dotted with vertex offsets to tell which side of
        /// the segment they lie on.
        /// </summary>
        class segment
        {
            public EVector2D P0, P1;
            public EVector2D segdir;
            public EVector2D seghat;
            public double seglen;
            public segment( EVector2D P0, EVector2D P1)
            {
                this.P0 = P0;
                this.P1 = P1;
                segdir = (P1 - P0).normalize();
                seghat = segdir.hat();
                seglen = P0.Distance(P1);
            }
        }

        class segmentlist
        {
            public List<segment> v = new List<segment>();


            public segmentlist(List<EVector3D>pts)
            {
                // With fewer than two points no segments are built, so triangleTouched finds
                // nothing.
                var ptsproj = Geometry.ConvertTo2D(pts).ToList() ;
                for(int i=1; i<ptsproj.Count; i++)
                {
                    // Each segment runs from point i back to point i-1, so P1 of segment 0 is the
                    // polyline's first point.
                    var s = new segment(ptsproj[i], ptsproj[i - 1]);
                        v.Add(s);
                }
            }
        }

        class LineFilter : ITinFilter
        {
            segmentlist line;

            public LineFilter(segmentlist line)
            {
                this.line = line;
            }

            /// <summary>
            /// Triangles touched by the current rubber line get one colour code. All others get a
            /// grey whose three byte channels are equal.
            /// </summary>
            public int getColor(tinTriangle t)
            {
                if (triangleTouched(t, line))
                    return (255 * 256 * 256);
                return 128 + 128 * 256 + 128 * 256 * 256;
            }
        }

        TinSurvey tin;

        public RemoveTrianglesOnLineTool(TinSurvey tin)
        {
            this.tin = tin;
            // Registers itself as filter owner at creation; LostInputListener clears this when the
            // tool stops receiving input.
            tin.setFilter(this);
        }

        public static void onRemoveTrianglesOnLine(TinSurvey tin)
        {
            RemoveTrianglesOnLineTool tool = new RemoveTrianglesOnLineTool(tin);
            GlobalSingleton.DataModel.SetInputListener(tool, tool, "SquareCross.cur");
        }


        public override void LostInputListener()
        {
            tin.setFilter(null);
        }
 

        public override string ToString()
        {
            return "Remove triangles";
        }


        /// <summary>
        /// Triangles are flagged rather than removed, and tin.update runs after all flags are set.
        /// Clearing the points lets the next line start empty.
        /// </summary>
        public override void execute()
        {
            var ts = tin.GetTriangulator().GetTriangles();
            segmentlist g = new segmentlist(m_vPoints_cm);


            foreach (var t in ts)
            {
                if (triangleTouched(t, g))
                {
                    t.isDeleted = true;
                }
            }
            tin.update();
            m_vPoints_cm.Clear();
        }


        public ITinFilter getFilter()
        {
            return new LineFilter(new segmentlist(getRubberLine()));
        }

        /// <summary>
        /// Derived from the same rubber line that getFilter builds its filter from.
        /// </summary>
        public int getDirtyCode()
        {
            return extensions.hash(getRubberLine());
        }

        /// <summary>
        /// A triangle counts as touched when a tested segment endpoint lies inside it or a segment
        /// crosses one of its edges between the segment's endpoints.
        /// </summary>
        private static bool triangleTouched(tinTriangle triangle, segmentlist g)
        {
            for (int i = 0; i < g.v.Count; i++)
            {
                segment s = g.v[i];
                if (i==0 && triangle.pointInside(s.P0))
                    return true;
                
                if (triangle.pointInside(s.P1))
                    return true;

                // check if either end point is inside or the line crosses the triangle within the endpoints
                foreach (var tinline in triangle.lines)
                {
                    EVector2D A = new EVector2D(tinline.A.sourcePoint);
                    EVector2D B = new EVector2D(tinline.B.sourcePoint);

                    // The product is negative only when edge ends A and B lie strictly on opposite
                    // sides of the segment's line. A vertex exactly on the line gives zero and is
                    // not counted here.
                    var temp1 = s.seghat.dot(A - s.P0);
                    var temp2 = s.seghat.dot(B - s.P0);
                    /* If both of the line's end points are
                    * to the same side of the line to triangke, then you can trivially reject.*/
                    if (temp1 * temp2 < 0)
                    {
                        EVector2D interSec = Geometry.intersect(A, B, s.P0, s.P1);
                        // d1 measures the crossing from P0 along the segment. Only 0 to seglen
                        // lies on the segment, so with seglen 10 a d1 of 12 falls past P1 and is
                        // rejected.
                        double d1 = s.segdir.dot(interSec - s.P0);
                        if ((0.0 <= d1) && (d1 <= s.seglen))
                            return true;
                    }
                }

            }
            return false;
        }


    }
}

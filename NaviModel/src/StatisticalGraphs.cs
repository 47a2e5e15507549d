/*
 * Builds profile graphs for a referenced polyline. OnTimer watches the line's vertices; when they
 * change, it stores the vertex list and a matching list of along-line positions (dal), then drops
 * every cached graph. getValueProvider rebuilds a requested graph lazily from those two lists, so
 * each graph reflects the line as of its last change. onGraphLineStatistics creates a host, asks
 * the user which graphs to show, and adds one graph view per choice under the project's views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using Utils = Alvetro.Common.Utils;

namespace NaviModel
{
    internal class StatisticalGraphs : ENMSelectable, GraphHost
    {
        public static String s_GetTypeName()
        {
            return "StatisticalGraphs";
        }

        public override String GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Reference to the line being profiled; it is saved and shown in the grid under the name
        /// Line.
        /// </summary>
        NMReference<ENMSelectable> line = new NMReference<ENMSelectable>();
        Angle angle;
        Depth depth;
        Bending bending;
        SegmentLengths segmentLengths;
        OOS oos;
        Slope slope;
        /// <summary>
        /// points and dal are parallel lists: dal[i] is the x position used for points[i] in every
        /// graph.
        /// </summary>
        List<EVector3D> points = new List<EVector3D>();
        List<double> dal = new List<double>();

        public StatisticalGraphs()
        {
        }

        public StatisticalGraphs(ENMSelectable line)
        {
            this.line.Target = line;
            EModel.Name = "Statistical Graphs";
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addCategory("Host");
            ReferenceExtensions.addSingleLine(dgc, "Line", line, "");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ReferenceExtensions.SerializeReference<ENMSelectable>(ser, line, "Line");
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            base.getPropertyFlags(pf);
            pf.hasVisible = false;
        }

        public void drawHostedGraphOverlay(GraphicsWrapper g, Transform t)
        {
        }

        /// <summary>
        /// These names are the only keys getValueProvider recognises; any other string makes it
        /// return null.
        /// </summary>
        public List<string> getAvailableGraphs()
        {
            return new List<string>() { "Angle", "Depth", "Bending", "Segment lengths", "OOS", "Slope" };
        }

        /// <summary>
        /// Each graph is built on its first request and kept until OnTimer clears it after the line
        /// changes.
        /// </summary>
        public ValueProvider getValueProvider(string datatype)
        {
            if (datatype == "Angle")
            {
                if (angle == null)
                    angle = new Angle(points, dal);
                return angle;
            }

            if (datatype == "Depth")
            {
                if (depth == null)
                    depth = new Depth(points, dal);
                return depth;
            }

            if (datatype == "Bending")
            {
                if (bending == null)
                    bending = new Bending(points, dal);
                return bending;
            }

            if (datatype == "Segment lengths")
            {
                if (segmentLengths == null)
                    segmentLengths = new SegmentLengths(points, dal);
                return segmentLengths;
            }

            if (datatype == "OOS")
            {
                if (oos == null)
                    oos = new OOS(points, dal);
                return oos;
            }

            if (datatype == "Slope")
            {
                if (slope == null)
                    slope = new Slope(points, dal);
                return slope;
            }

            return null;
        }

        public EVector3D kp2pos_m(double kp)
        {
            return Geometry.PointAlongLine(points, dal, kp);
        }

        public double pos2kp(EVector3D pos_m)
        {
            // A CurvedAxis is built from the current lists on every call. The x of the returned
            // station coordinate is the along-line position.
            CurvedAxis ca = new CurvedAxis(points, dal);
            return ca.xyz2stz(pos_m).x;
        }


        public override bool OnTimer(int ticks)
        {
            bool b = base.OnTimer(ticks);
            // Null when no line is referenced; that case becomes an empty list below, so every
            // graph comes out empty.
            var points = line.Target?.getPolylineCollectionLine();
            // Nothing is recomputed unless the vertex list differs from the one seen on an earlier
            // tick.
            if (!Utils.DirtyCheck.begin(this, "tghyt").add(points).isDirty())
                return b;
            this.points = points ?? new List<EVector3D>();
            // With a position provider in the data model, positions come from it. Otherwise the
            // values from Geometry.calculateDal are multiplied by 0.001, so 2500 becomes 2.5.
            if (GlobalSingleton.DataModel.GetKpProvider() != null)
            {
                dal = GlobalSingleton.DataModel.GetKp(this.points);
            }
            else
            {
                dal = Geometry.calculateDal(this.points);
                dal = Geometry.scale(dal, 0.001);
            }
            // Cached graphs hold values from the old lists, so they are dropped and rebuilt on the
            // next request.
            angle = null;
            depth = null;
            bending = null;
            segmentLengths = null;
            oos = null;
            slope = null;
            return true;
        }

        internal static void onGraphLineStatistics(ENMSelectable line)
        {
            StatisticalGraphs sag = new StatisticalGraphs(line);
            // A null answer means the user cancelled; the host is then never added to the project.
            var s = HostedGraphViewNode.getGraphsFromUser(sag);
            if (s is null)
                return;

            line.getParent<EProject>().GetViews().AddChild(sag);
            foreach (var t in s)
            {
                HostedGraphViewNode g = HostedGraphViewNode.createEmpty(sag);
                g.EModel.Name = t;
                if (t == "Depth")
                    g.positiveup = false;
                g.addGraphs(new List<string>(new[] { t }));
                sag.AddChild(g);
            }
        }
    }

    class Graphh : ValueProvider
    {
        /// <summary>
        /// One (x, y) pair per plotted point. Subclasses fill the list in their constructors.
        /// </summary>
        protected List<EVector2D> xy = new List<EVector2D>();

        public int getNumPoints()
        {
            return xy.Count;
        }

        public void getXY(int i, ref double x, ref double y)
        {
            x = xy[i].x;
            y = xy[i].y;
        }
    }

    internal class Depth : Graphh
    {
        /// <summary>
        /// Plots each vertex's z against its position.
        /// </summary>
        public Depth(List<EVector3D> v, List<double> xvals)
        {
            for (int i = 0; i < v.Count; ++i)
            {
                xy.Add(new EVector2D(xvals[i], v[i].z));
            }
        }
    }

    internal class Angle : Graphh
    {
        /// <summary>
        /// The two end vertices have no turn and get 0. Each inner vertex gets the angle between
        /// its incoming and outgoing segments, so 3 vertices give x0:0, x1:turn, x2:0.
        /// </summary>
        public Angle(List<EVector3D> v, List<double> xvals)
        {
            if (v.Count == 0)
                return;

            xy.Add(new EVector2D(xvals[0], 0));
            for (int i = 1; i < v.Count - 1; ++i)
            {
                EVector3D rdir = v[i] - v[i - 1];
                EVector3D ldir = v[i + 1] - v[i];
                double a = rdir.Angle(ldir);
                xy.Add(new EVector2D(xvals[i], a));
            }
            xy.Add(new EVector2D(xvals[xvals.Count - 1], 0));
        }
    }

    internal class Bending : Graphh
    {
        public Bending(List<EVector3D> v, List<double> xvals)
        {
            for (int i = 0; i < v.Count; ++i)
            {
                double b = Geometry.getBending(v, i);
                xy.Add(new EVector2D(xvals[i], b));
            }
        }
    }

    internal class SegmentLengths : Graphh
    {
        /// <summary>
        /// n vertices give n-1 values; each segment's length is plotted at the position of its
        /// start vertex.
        /// </summary>
        public SegmentLengths(List<EVector3D> v, List<double> xvals)
        {
            for (int i = 0; i < v.Count - 1; ++i)
            {
                double l = v[i + 1].Distance(v[i]);
                xy.Add(new EVector2D(xvals[i], l));
            }
        }
    }

    internal class OOS : Graphh
    {
        /// <summary>
        /// Plots how far each vertex moves when the line is smoothed with Geometry.smooth(v, 3).
        /// </summary>
        public OOS(List<EVector3D> v, List<double> xvals)
        {
            List<EVector3D> v2 = Geometry.smooth(v, 3);
            for (int i = 0; i < v2.Count; ++i)
            {
                xy.Add(new EVector2D(xvals[i], v2[i].Distance(v[i])));
            }
        }
    }

    internal class Slope : Graphh
    {
        public Slope(List<EVector3D> v, List<double> xvals)
        {
            // n flips the sign of the global positive-up scale. With a scale of 1, a rise of 1
            // over a horizontal run of 1 gives atan(-1), which is -45 degrees.
            double n = -GlobalSingleton.getPositiveUpScale();
            if (v.Count == 0)
                return;
            xy.Add(new EVector2D(xvals[0], 0));
            for (int i = 1; i < v.Count; ++i)
            {
                double a = v[i].horizontalDistance(v[i - 1]);
                // Vertically stacked vertices have no horizontal run, so the previous point,
                // including its x, is repeated instead of dividing by zero.
                if (a == 0)
                {
                    xy.Add(new EVector2D(xy.Last()));
                    continue;
                }
                double b = Math.Atan((v[i].z - v[i - 1].z) * n / a) * 180 / Math.PI;
                xy.Add(new EVector2D(xvals[i], b));
            }
        }
    }
}

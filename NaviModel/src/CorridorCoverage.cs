/*
 * Builds a corridor coverage analysis from a runline and a surveyed DTM, adds it to the project
 * and opens it as a graph. s_onCorridorCoverage asks the user for settings. calculateCoverage then
 * resamples the runline, builds a curved axis keyed by KP and runs CorridorCoverageCalculator over
 * a tile cache. It stores the trimmed result in cr. DrawGL draws cr's three edge lines, and the
 * graph-host methods expose cr.graph and map between positions and KP through curvedAxis, which
 * only calculateCoverage sets.
 */
using Alvetro.MGeodesy.Definitions;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.Runline;

namespace NaviModel
{
    class CorridorCoverage : ENMSelectable, GraphHost
    {
        private CurvedAxis curvedAxis;

        public static string s_GetTypeName() { return "CorridorCoverage"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        public static void s_onCorridorCoverage(logWindowParams parameters)
        {
            // A null result means the dialog was cancelled, so nothing is created or added.
            var s = getSettingsFromUser();
            if (s == null) return;
            var cc = new CorridorCoverage();
            cc.calculateCoverage(s);
            GlobalSingleton.DataModel.getChild<EProject>().AddChild(cc);
            cc.onGraph();
        }

        CorridorCoverageResult cr = new CorridorCoverageResult();

        private static Settings getSettingsFromUser()
        {
            var s = new Settings();
            // Preselects the first runline and survey in the data model; FirstOrDefault leaves the
            // target null when there is none.
            s.runline.Target = GlobalSingleton.DataModel.getSelectables<NMRunline>().FirstOrDefault();
            s.survey.Target = GlobalSingleton.DataModel.getSelectables<DBSurvey>().FirstOrDefault();
            var af = new AutoForm(s, "Corridor Coverage", 300, true, null, null, 600);
            // Returning null on cancel is the signal both callers use to abort.
            if (!af.ShowDialog(GlobalSingleton.MF)) return null;
            return s;
        }

        public override bool OnTimer(int ticks)
        {
            return base.OnTimer(ticks);
        }

        public override void DrawGL(CaltaTec.GLParameters Glp)
        {
            base.DrawGL(Glp);
            cr?.polyline_left?.DrawGL(Glp);
            cr?.polyline_center?.DrawGL(Glp);
            cr?.polyline_right?.DrawGL(Glp);
        }

        void onCalculate()
        {
            Settings s = getSettingsFromUser();
            if (s == null) return;
            calculateCoverage(s);
        }

        class Settings : AutoForm.Host
        {
            public NMReference<NMRunline> runline = new NMReference<NMRunline>();
            public NMReference<DBSurvey> survey = new NMReference<DBSurvey>();

            public double corridorWidth_m;

            public void ExposeGui(AutoControl.Handler v)
            {
                AutoFormObjectSelecter.Selectable<DBSurvey>(v, "DTM", survey, "DTM", true);
                AutoFormObjectSelecter.Selectable<NMRunline>(v, "Runline", runline, "runline", true);
                // The last argument is the validation message, shown only while the width is not
                // positive.
                v.DoubleWithXYUnit("Corridor width", ref corridorWidth_m, 1, corridorWidth_m <= 0 ? "Value must be > 0": null);
            }
        }

        private void calculateCoverage(Settings s)
        {
            calculateCoverage(s.survey.Target.tree.db, s.runline.Target, s.corridorWidth_m);
        }
        private void calculateCoverage(Alvetro.Common.DTM.NaviModelBaseDB db, NMRunline runline, double corridorWidth_m)
        {
            var cellsize_cm = db.cellSize;
            int subsampling = 0;
            // The sample spacing is one DTM cell converted from centimetres to metres; with
            // subsampling 0 the shift leaves the size unchanged, so a 50 cm cell gives 0.5 m.
            double pointSpacing = (cellsize_cm << subsampling) * 0.01;
            var optimalProfiles = runline.getPolylineCollectionLine();
            // Resamples the runline at that spacing so each axis station lines up with roughly one
            // DTM cell.
            var top = getSampleLine(pointSpacing, optimalProfiles);
            // Each sample's KP is taken from the runline itself, so the graph's x values match the
            // runline's chainage.
            var kps = top.Select(p => runline.PositionToKp(p)).ToList();
            var corridorAxis = new CurvedAxis(top, kps);
            this.curvedAxis = corridorAxis;
            var cache = new TileCache(db, 32, "count.map");
            // No progress callback is passed, so compute reports no progress.
            cr = new CorridorCoverageCalculator(corridorWidth_m, corridorAxis, cache).compute(null);
            GlobalSingleton.LogMessage(cr.getAnalysis());
            // Logs the analysis once for the full runline and once more after leading and trailing
            // zero-coverage samples are cut off.
            cr = cr.TrimToData();
            GlobalSingleton.LogMessage(cr.getAnalysis());
        }

        private static List<EVector3D> getSampleLine(double interval_m, List<EVector3D> vv_m)
        {
            // z is forced to 0 so the interpolation spacing is measured in plan only.
            var left = Geometry.interpolatePolyline(
                vv_m.Select(gg => new EVector3D(gg.x, gg.y, 0)).ToList(), interval_m, false, false);
            return left;
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            var c = new ContextWrap(this, items);
            c.add("Graph", onGraph);
            c.add("calculate", onCalculate);
        }

        private void onGraph()
        {
            var ging = HostedGraphViewNode.create(this, HostedGraphViewNode.axisstyle.kp);
            if (ging != null)
            {
                ging.EModel.Name = "Coverage";
                this.GetDataModel().GetViews().AddChild(ging);
            }
        }
        public List<string> getAvailableGraphs()
        {
            return new List<string>() { "Coverage" };
        }
        /// <summary>
        /// datatype is ignored; the only graph offered is the coverage graph, and null is returned
        /// when cr has none.
        /// </summary>
        public ValueProvider getValueProvider(string datatype)
        {
            var graph = cr.graph;
            if (graph == null) return null;
            return new KK(graph);
        }
        public double pos2kp(EVector3D pos_m)
        {
            // The x component of the station/offset/z triple is the station along the axis, used
            // as KP.
            return curvedAxis.xyz2stz(pos_m).x;
        }
        public EVector3D kp2pos_m(double x)
        {
            // Zero offset and zero z give the point on the axis centre line at station x.
            return curvedAxis.stz2xyz(x, 0, 0);
        }
        public void drawHostedGraphOverlay(GraphicsWrapper g, Transform t)
        {
        }

        /// <summary>
        /// Adapts the coverage list to ValueProvider: x is KP and y is the coverage percentage.
        /// </summary>
        private class KK : ValueProvider
        {
            public List<EVector2D> v;
            public KK(List<EVector2D> graph)
            {
                this.v = graph;
            }
            public int getNumPoints()
            {
                return v.Count;
            }
            public void getXY(int i, ref double x, ref double y)
            {
                x = v[i].x;
                y = v[i].y;
            }
        }
    }
}

/*
 * Smooths a cloud of height points and shows the smoothing live in the 3D view. The constructor
 * records a bounding box and starts a background task. That task triangulates the points in 2D,
 * initialises an NLTGV smoother and runs it to completion. The UI timer meanwhile publishes max
 * move and cost and redraws every view, so DrawGL shows progress as it happens. The parameter
 * fields mirror the smoother's settings. They are read from the smoother when the task starts and
 * written back only by the "Set step ex" menu item. Static test commands build instances from
 * random, regular, fixed or file point sets and add them to the project.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.MGeometry.DelaunayTriangulator;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using CaltaTec;
using Alvetro.MGeodesy;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using static Alvetro.Common.MGeometry.DelaunayTriangulator.Point;
using EBoundingBox = Alvetro.Common.MGeometry.EBoundingBox;

namespace NaviModel.Photogrammetry
{
    public class FLAMEGraphVisualizer : ENMSelectable, ILiveDataProvider
    {
        /// <summary>
        /// Shared with the smoothing task, which updates each point's state while DrawGL reads it.
        /// </summary>
        private List<Point> points = new List<Point>();
        private List<Edge> edges = new List<Edge>();
        NLTGVMeshSmoother smoother = new NLTGVMeshSmoother();
        private Task smootherTask;
        EBoundingBox bb = new EBoundingBox();

        /// <summary>
        /// Local copies of the smoother settings, bound by name to the sliders in GetDynamicGrid;
        /// the string keys there must match these field names.
        /// </summary>
        double data_factor = 1;
        double alpha_weight = 1;
        double beta_weight = 1;
        double step_x = 1e-3;
        double step_q = 125;
        bool show_optimization = true;
        bool show_tin = false;
        /// <summary>
        /// Shown in DrawGL as "Running" or "Done"; it is cleared only after smooth returns.
        /// </summary>
        bool running = true;
        /// <summary>
        /// The bounding box is built from the input positions before smoothing, and smoothing
        /// starts at once, so the caller only has to add the instance to a project.
        /// </summary>
        private FLAMEGraphVisualizer(List<Point> p) : base()
        {
            EModel.Name = "FLAMEGraphVisualizer";
            points = p;
            Alvetro.Common.MGeometry.EBoundingBox bb = new EBoundingBox();
            foreach (var point in points)
            {
                bb.Add(point.X, point.Y, point.Z);
            }
            this.bb = bb;
            start();
        }

        /// <summary>
        /// Triangulation runs on the task so construction does not block the UI. The settings are
        /// copied from the smoother first, so the sliders start at the smoother's own values. init
        /// takes edges and points by reference and may replace either list, which is why both are
        /// fields. smooth then runs until it finishes.
        /// </summary>
        private void start()
        {
            smootherTask = new Task(() =>
            {
                edges = DelaunayTriangulation2d.getEdgesForPoints(points);
                step_q = smoother.step_q;
                step_x = smoother.step_x;
                data_factor = smoother.data_factor;
                alpha_weight = smoother.alpha_weight;
                beta_weight = smoother.beta_weight;
                smoother.init(ref edges, ref points);
                running = true;
                smoother.smooth(edges, points);
                running = false;
            });
            smootherTask.Start();
        }


        /// <summary>
        /// On each tick it pushes the largest point move and the current cost to the "FLAME"
        /// live-data group, then redraws every view so the picture follows the running
        /// optimisation.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            bool ret = base.OnTimer(ticks);
            GlobalSingleton.LiveDataHandler.AddData(this, NLTGVMeshSmoother.getMaxMove(points), "MaxMove", "FLAME");
            GlobalSingleton.LiveDataHandler.AddData(this, smoother.summary.Cost, "cost", "FLAME");

            GlobalSingleton.updateAllViews();
            return ret;
        }

        /// <summary>
        /// Runs 20 fixed ADMM iterations minimising |x| + |x-5| and logs x, z, the scaled dual u
        /// and the objective after each one. proxL1 soft-thresholds toward zero, so proxL1(3, 0.9)
        /// = 2.1 and proxL1(0.5, 0.9) = 0. proxG shifts the centre to 5. First step from z=1000,
        /// u=0: x = 999.1, z = proxL1(994.1, 0.8) + 5 = 998.3, u = 0.8.
        /// </summary>
        public static void s_ontestADMM(logWindowParams parameters)
        {
            Func<double, double> f = a => Math.Abs(a);
            Func<double, double> g = a => Math.Abs(a - 5);
            Func<double, double, double> proxL1 = (a, l) => a > l ? a - l : (a < -l ? a + l : 0);
            Func<double, double, double, double> proxL1Shift = (a, l, shift) => proxL1(a + shift, l) - shift;
            Func<double, double> proxF = a => proxL1Shift(a, 0.9, 0);
            Func<double, double> proxG = a => proxL1Shift(a, 0.8, -5);

            double x = 0;
            double z = 1000;
            double u = 0;
            for (int i = 0; i < 20; i++)
            {
                x = proxF(z - u);
                z = proxG(x + u);
                u += x - z;
                GlobalSingleton.LogMessage("x=" + string.Format("{0:0.00}", x) + "; z=" + string.Format("{0:0.00}", z) + "; uk=" + string.Format("{0:0.00}", u) + "; val=" + string.Format("{0:0.00}", f(x) + g(x)));
            }
        }

        /// <summary>
        /// Takes exactly one argument, the square size, parsed with the invariant culture. A
        /// non-numeric argument throws FormatException from double.Parse, while the text "NaN"
        /// parses and is then rejected.
        /// </summary>
        public static void s_ontestFlameRandom(logWindowParams parameters)
        {
            if (parameters.Length != 1)
                return;
            double size = double.Parse(parameters[0], NumberStyles.Any, CultureInfo.InvariantCulture);
            if (double.IsNaN(size))
                return;
            FLAMEGraphVisualizer visualizer = new FLAMEGraphVisualizer(PointSource.GetPointsRandomSquare(size));
            EProject project = GlobalSingleton.DataModel.getSelectable<EProject>();
            project.AddChild(visualizer);
            project.Refresh(visualizer);
        }

        public static void s_ontestFlameRegular(logWindowParams parameters)
        {
            if (parameters.Length != 1)
                return;
            double size = double.Parse(parameters[0], NumberStyles.Any, CultureInfo.InvariantCulture);
            if (double.IsNaN(size))
                return;
            FLAMEGraphVisualizer visualizer = new FLAMEGraphVisualizer(PointSource.GetPointsRegularSquare(size));
            EProject project = GlobalSingleton.DataModel.getSelectable<EProject>();
            project.AddChild(visualizer);
            project.Refresh(visualizer);
        }

        /// <summary>
        /// Builds the visualizer from the fixed point set returned by
        /// PointSource.Get4PointsOutlier.
        /// </summary>
        public static void s_ontestFlameT(logWindowParams parameters)
        {
            if (parameters.Length != 1)
                return;
            if (double.IsNaN(double.Parse(parameters[0], NumberStyles.Any, CultureInfo.InvariantCulture)))
                return;
            FLAMEGraphVisualizer visualizer = new FLAMEGraphVisualizer(PointSource.Get4PointsOutlier());
            EProject project = GlobalSingleton.DataModel.getSelectable<EProject>();
            project.AddChild(visualizer);
            project.Refresh(visualizer);
        }

        /// <summary>
        /// If the dialog is cancelled it returns null and nothing is created.
        /// </summary>
        public static void s_ontestFlameFile(logWindowParams parameters)
        {
            string fileName = EUtil.showOpenFileDialog(null, "XYZ File", "XYZ File (*.xyz)|*.xyz");
            if (fileName == null)
                return;
            FLAMEGraphVisualizer visualizer = new FLAMEGraphVisualizer(GetPointsFromFile(fileName));
            EProject project = GlobalSingleton.DataModel.getSelectable<EProject>();
            project.AddChild(visualizer);
            project.Refresh(visualizer);
        }

        /// <summary>
        /// Reads the first three numbers of each line and multiplies them by 100, so "1.25 0.5 2"
        /// becomes (125, 50, 200). A line with fewer than three values throws
        /// ArgumentOutOfRangeException from the list indexer.
        /// </summary>
        public static List<Point> GetPointsFromFile(string fn)
        {
            List<Point> pts = new List<Point>();
            foreach (string line in EFile.ReadAllLines(fn, null, false))
            {
                List<double> values = Geometry.parseLine(line, 1);
                double x = values[0] * 100;
                double y = values[1] * 100;
                double z = values[2] * 100;
                Point point = new Point(x, y, z);
                pts.Add(point);
            }
            return pts;
        }

        public static string s_GetTypeName()
        {
            return "FLAMEGraphVisualizer";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        public override string GetLabel()
        {
            return "FLAMEGraphRegularizer";
        }
        public override bool IsAlive()
        {
            return true;
        }
        public override bool IsValidData()
        {
            return true;
        }

        /// <summary>
        /// Returns the box from construction, which does not track the smoothed heights.
        /// </summary>
        public override EBoundingBox GetBoundingBox()
        {
            return bb;
        }
        /// <summary>
        /// Draws the raw input points in grey and the smoothed points, whose height is main.x,
        /// coloured by how much each point's cost changed. It then draws the optional triangulation
        /// and active edges, and a short gradient mark at each point. Everything is shifted by the
        /// camera target.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {

            Glp.AddDebugMessage("cost:" + string.Format("{0:0.00}", smoother.summary.Cost));
            Glp.AddDebugMessage(running ? "Running" : "Done");
            Glp.AddDebugMessage("Iterations :" + string.Format("{0:0.0000}", smoother.summary.iterations));
            // The rate is the reciprocal of the mean iteration time, so 0.02 s per iteration shows
            // as 50.
            Glp.AddDebugMessage("FPS:" + string.Format("{0:0.0000}", 1 / smoother.summary.meanIterationTime));

            EVector3D offset = Glp.Camera.TargetENZ_cm;

            List<Double> r = new List<double>();
            foreach (var point in points)
            {
                r.Add(point.X);
                r.Add(point.Y);
                r.Add(point.Z);
            }
            List<double> p = new List<double>();
            // The min and max of |cost - prev_cost| over all points set the range of the colour
            // scale.
            double min = 1e6, max = 0;
            foreach (var point in points)
            {
                double v = Math.Abs(point.cost - point.prev_cost);
                if (v > max) max = v;
                if (v < min) min = v;
            }

            List<byte> colors = new List<byte>();

            // Maps the change range onto 0..200 in the red channel. max_val is at least step_x/2,
            // which keeps div above zero when every change is equal. Example: min=0, max=0.4 gives
            // div=0.002, so a change of 0.1 becomes red 50.
            double max_val = Math.Max(step_x / 2, max - min);
            double div = max_val / 200;
            foreach (var point in points)
            {
                p.Add(point.X);
                p.Add(point.Y);

                p.Add(point.main.x);
                byte color = (byte)((Math.Abs(point.cost - point.prev_cost) - min) / div);
                colors.Add(color);
                // Each point gets four colour bytes: red from the scale, then 100, 100 and 255.
                colors.Add(100);
                colors.Add(100);
                colors.Add(255);


            }

            double[] res = r.ToArray();
            byte[] col = colors.ToArray();
            eGl.PushMatrix();
            eGl.DisableLighting();
            eGl.glTranslate(new EVector3D(0, 0, 0) - offset);
            eGl.PushAttributes(new eGl.AttributeMask[] { eGl.AttributeMask.EnableBit, eGl.AttributeMask.PointBit });
            eGl.PointSize(5);
            eGl.glColor(100, 100, 100);
            // Raw input positions at size 5 in a single colour, then smoothed positions at size 10
            // with per-point colours.
            eGl.DrawVertexArray(res, null);
            eGl.PointSize(10);
            eGl.glColor(0, 0, 0);

            eGl.DrawVertexArray(p.ToArray(), col);



            // Triangulation edges are drawn at the smoothed heights, not the raw ones.
            if (show_tin)
            {
                foreach (Edge edge in edges)
                {
                    eGl.BeginLines();
                    eGl.glColor(100, 100, 100);
                    eGl.glVertex(edge.StartPoint.X, edge.StartPoint.Y, edge.StartPoint.main.x);
                    eGl.glVertex(edge.EndPoint.X, edge.EndPoint.Y, edge.EndPoint.main.x);
                    eGl.End();
                }
            }

            if (show_optimization)
            {
                // Edges between the smoother's current active points are drawn in white over the
                // mesh.
                List<Edge> active_edges = smoother.edgesFromPoints(smoother.active_points);
                foreach (var edge in active_edges)
                {
                    eGl.BeginLines();
                    eGl.glColor(255, 255, 255);
                    eGl.glVertex(edge.StartPoint.X, edge.StartPoint.Y, edge.StartPoint.main.x);
                    eGl.glVertex(edge.EndPoint.X, edge.EndPoint.Y, edge.EndPoint.main.x);
                    eGl.End();
                }
            }

            eGl.glColor(255, 255, 100);
            foreach (var point in points)
            {
                // v sums the magnitudes of the point's dz components, so the mark grows with the
                // latest update.
                double v = Math.Abs(point.dz.x) + Math.Abs(point.dz.w1) + Math.Abs(point.dz.w2);
                EMatrix g = 50 * new EMatrix(3, 1) { -v, v };
                List<EMatrix> lastpoints = new List<EMatrix>();

                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        var main_point = point.main;
                        // Each corner height follows the point's local plane. Height is main.x,
                        // with slopes w1 and w2 applied to the x and y offsets of ±50v.
                        double dz = main_point.x - g[i, 0] * main_point.w1 - g[j, 0] * main_point.w2;
                        lastpoints.Add(new EMatrix(3, 1) { point.X - g[i, 0], point.Y - g[j, 0], dz });
                    }
                }
                // The four corners go out as two separate line segments parallel to y, at x =
                // X+50v and x = X-50v.
                eGl.BeginLines();
                foreach (var item in lastpoints)
                {
                    eGl.glVertex(item[0, 0], item[1, 0], item[2, 0]);
                }
                eGl.End();
            }

            eGl.PopAttributes();
            eGl.PopMatrix();
        }

        /// <summary>
        /// Returns the smoothed positions, with main.x as height, for building the TIN.
        /// </summary>
        private List<EVector3D> GetAllxyzPoints()
        {
            List<EVector3D> pts = new List<EVector3D>();
            foreach (var point in points)
            {
                var src = new EVector3D(point.X, point.Y, point.main.x);
                pts.Add(src);
            }
            return pts;
        }

        /// <summary>
        /// The second argument of each control is the name of the field it edits.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addSlider("Data weight", "data_factor", "", 1, 0, 10);
            dgc.addSlider("Alhpa weight", "alpha_weight", "", 1, 0, 10);
            dgc.addSlider("Beta weight", "beta_weight", "", 1, 0, 10);
            dgc.addSlider("step_x", "step_x", "", 1, 0, 0.1);
            dgc.addSlider("step_q", "step_q", "", 1, 0, 1000);
            dgc.addBool("Show optimization ", "show_optimization");
            dgc.addBool("Show TIN ", "show_tin");

        }

        public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            // Saves the smoothed points in the same scaled units they were loaded in.
            items.Add("Save result").Click += (sender, e) =>
            {

                List<EVector3D> res = new List<EVector3D>();
                foreach (var point in points)
                {
                    res.Add(new EVector3D(point.X, point.Y, point.main.x));
                }
                string fileToSave = EFile.saveFileDialog("XYZ Files (*.xyz)|*.xyz|All files (*.*)|*.*", "c:\\temp", "savepointcloudfolder", null);
                EUtil.saveAsXyz(res, fileToSave);
            };

            // This is the only path from the sliders back to the smoother. Moving a slider by
            // itself changes only the local copies.
            items.Add("Set step ex").Click += (sender, e) =>
            {
                smoother.step_x = this.step_x;
                smoother.step_q = this.step_q;
                smoother.data_factor = this.data_factor;
                smoother.alpha_weight = this.alpha_weight;
                smoother.beta_weight = this.beta_weight;
            };




            // Any exception while loading the points or adding the survey shows an error box and
            // adds nothing further.
            items.Add("Create TIN").Click += (sender, e) =>
            {
                TinSurvey source = null;
                try
                {
                    var src = GetAllxyzPoints();

                    source = new TinSurvey();
                    source.LoadPoints(src);
                    GetDataModel().AddSurvey(source);
                }
                catch (Exception)
                {
                    EMessageBox.ShowError("Couldn't creat TIN model", "Create TIN Model");
                    return;
                }

            };


        }

    }

}

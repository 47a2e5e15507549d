/*
 * Compares measured soundings read from a text file with a survey's gridded reference surface and
 * reports the vertical error by beam angle. The constructor builds a dock panel with three graphs
 * and queues run. run parses the points, asks the survey tree for each reference cell's beam count
 * and then for its average depth, and keeps the points that got a depth. recalc turns those points
 * into a beam-count histogram, a mean-error-versus-angle curve with a 95% band and an error
 * histogram, and fills the shared statistics. localGetDynamicGrid shows those statistics and tests
 * them against the IHO and USACE limits, and onCreatePDF prints the grid and the three graphs onto
 * one page.
 */
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.DAL;
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using CaltaTec;
using System.Drawing;

namespace NaviModel
{
    class PerformanceTest : ENMSelectable
    {
        /// <summary>
        /// Marker written into z before each DTM lookup. A point whose z still holds it, or
        /// double.MinValue, after the average-depth lookup got no reference depth, and run drops
        /// it.
        /// </summary>
        private const double InvalidZ = -2147483648.0;

        private MultiDockPanel pan = new MultiDockPanel("Vertical Uncertainty Analysis");
        private DBSurvey survey;
        private string fn;
        /// <summary>
        /// Null until run finishes. run builds the filtered list in a local and assigns it in one
        /// step, so recalc and DrawGL see either null or a complete list.
        /// </summary>
        private List<performancePoint> dataPoints;
        private EBoundingBox bb = new EBoundingBox();
        private EGraphWindow confidenceGraph;
        private EGraphWindow errorProbabilityGraph;
        private EGraphWindow beamsProbabilityGraph;
        private GraphLines1D confidenceLine;
        private GraphLines1D confidenceField;
        private GraphLines1D errorLine;
        private GraphLines1D beamsLine;

        /// <summary>
        /// Half-width in degrees of the accepted beam angles. recalc filters by it and also scales
        /// its 200 angle buckets to it.
        /// </summary>
        public double AngleLimit = 45.0;

        /// <summary>
        /// Bin count shared by the beam-count histogram and the error histogram; recalc divides by
        /// it in both.
        /// </summary>
        public int HistogramBins = 30;

        /// <summary>
        /// Reference depths in metres, filled by recalc from points inside the angle range. Its
        /// mean, min or max can become the depth used for the IHO limits.
        /// </summary>
        private EStatistics reference = new EStatistics(false);

        /// <summary>
        /// Measured minus reference depth in metres, for the same points. Its standard deviation
        /// times 1.96 is the confidence value that every standard test compares.
        /// </summary>
        private EStatistics difference = new EStatistics(false);

        /// <summary>
        /// Measured depths in metres, read only for the Data Mean Z row.
        /// </summary>
        private EStatistics sourcedata = new EStatistics(false);

        /// <summary>
        /// Keeps the measured depth in pointZ and leaves the inherited z free for the DTM lookups.
        /// The first lookup writes the reference cell's beam count there and the second its average
        /// depth. dtmPoints stays -1 until the count lookup has run.
        /// </summary>
        private class performancePoint : EVector3D
        {
            public double angle;
            public double pointZ;
            public int dtmPoints = -1;

            /// <summary>
            /// The base z starts at InvalidZ so that a lookup which fills nothing can be recognised
            /// afterwards.
            /// </summary>
            public performancePoint(double x, double y, double z, double angle) 
                : base(x, y, InvalidZ)
            {
                this.pointZ = z;
                this.angle = angle;
            }
        }

        /// <summary>
        /// The panel is shown and attached before the graph docks are added. The file is not read
        /// here: run is handed to the command manager, which passes it a progress callback.
        /// </summary>
        public PerformanceTest(DBSurvey dBSurvey, String fileName): base("Vertical Uncertainty Analysis") 
        {
            survey = dBSurvey;
            fn = fileName;

            confidenceGraph = new EGraphWindow("Confidence Level");
            errorProbabilityGraph = new EGraphWindow("Error probability");
            beamsProbabilityGraph = new EGraphWindow("Beam count");

            confidenceGraph.painter.setWhitePaper(true);
            errorProbabilityGraph.painter.setWhitePaper(true);
            beamsProbabilityGraph.painter.setWhitePaper(true);

            // The fill is added before the mean line; if lines draw in the order they are added,
            // the mean line stays visible on top of the grey band.
            confidenceField = confidenceGraph.AddLine();
            confidenceLine = confidenceGraph.AddLine();

            errorLine = errorProbabilityGraph.AddLine();
            beamsLine = beamsProbabilityGraph.AddLine();

            errorLine.drawType = GraphPainter.GraphLine.DrawType.Bars;
            errorLine.color = Color.Gray;

            confidenceField.drawType = GraphPainter.GraphLine.DrawType.Fill;
            confidenceField.color = Color.Gray;

            beamsLine.drawType = GraphPainter.GraphLine.DrawType.Bars;
            beamsLine.color = Color.Gray;

            beamsProbabilityGraph.painter.XLabel = "Beams";
            beamsProbabilityGraph.painter.YLabel = "Probability";
            beamsProbabilityGraph.painter.Caption = "Probability vs. beams in reference cell";
            errorProbabilityGraph.painter.XLabel = "Error [m]";
            errorProbabilityGraph.painter.YLabel = "Probability";
            errorProbabilityGraph.painter.Caption = "Probability vs. error";
            confidenceGraph.painter.XLabel = "Beam Angle";
            confidenceGraph.painter.YLabel = "Error [m]";
            confidenceGraph.painter.Caption = "95% Confidence (Grey), mean error vs. angle";

            List<EDockForm> docks = new List<EDockForm>();

            docks.Add(confidenceGraph);
            docks.Add(errorProbabilityGraph);
            docks.Add(beamsProbabilityGraph);

            pan.ShowInTaskbar = false;
            pan.Show(GlobalSingleton.MF);
            base.GetDataModel().Attach(pan);
            pan.addContent(docks);

            GlobalSingleton.CmdManager.Add("Vertical Uncertainty Analysis", new simpleCommand(run));
        }

        /// <summary>
        /// Works in three progress phases: parse the file, look up the beam count per reference
        /// cell, then look up the average reference depth.
        /// </summary>
        void run(Object obj, progressCallback cb)
        {
            DBSurvey ss = survey;
            List<EVector3D> pts = new List<EVector3D>();
            int count = 0;
            StreamReader sr = EFile.readTextFile(fn, false);
            double[] ret = new double[5];

            // A null reader ends the run with dataPoints still null, so recalc and DrawGL then do
            // nothing.
            if (sr == null) return;

            while (true)
            {
                String l = sr.ReadLine();
                if (l == null) break;
                // ret is reused for every line, so clearing the angle slot keeps a line that
                // yields only x, y and z from inheriting the previous line's angle; such points
                // get angle 0.
                ret[3] = 0.0;
                if (Geometry.parseLine(l, ret, 1.0) >= 3)
                {
                    // Coordinates and depth are multiplied by 100 here. recalc divides the depths
                    // by 100 again, so its statistics return to the file's scale.
                    performancePoint p = new performancePoint(ret[0] * 100.0, ret[1] * 100.0, ret[2] * 100.0, ret[3]);
                    pts.Add(p);
                    count++;
                    // Progress is reported only every 256 points, when the low 8 bits of count are
                    // zero. It is the fraction of bytes read: position 2 MB in an 8 MB file gives
                    // 0.25.
                    if ((count & 0xff) == 0)
                    {
                        double prg = sr.BaseStream.Position;
                        prg /= sr.BaseStream.Length;
                        cb(prg, "Vertical Uncertainty Analysis, phase 1");
                    }
                }
            }
            sr.Close();
            sr.Dispose();

            // This lookup uses the count display map, and the value it leaves in z is taken below
            // as the number of beams in the point's reference cell.
            ss.tree.GetDTMZ(pts, 0, pts.Count - 1, 0, delegate(double prg)
            {
                cb(prg, "Vertical Uncertainty Analysis, phase 2");
            }, new GeoMode_CountDisplayer(ss.tree.db.m_mapInfo).GetMapFilename());

            // The count moves to dtmPoints and z goes back to InvalidZ, so that points the average
            // lookup cannot fill still carry the marker.
            foreach (EVector3D p in pts)
            {
                ((performancePoint)p).dtmPoints = (int)p.z;
                p.z = InvalidZ;
            }

            // Writes the "Average" reference depth into z.
            ss.GetDTMZ(pts, "Average", 0, pts.Count - 1, 0, delegate(double prg)
            {
                cb(prg, "Vertical Uncertainty Analysis, phase 3");
            });

            // Only points with a reference depth are kept. dtmPoints is not checked here; the beam
            // histogram in recalc skips counts of zero or less, but the angle statistics do not.
            List<performancePoint> _dataPoints = new List<performancePoint>();
            foreach (performancePoint v in pts)
            {
                if (v.z == InvalidZ || v.z == double.MinValue) continue;
                _dataPoints.Add(v);
            }
            dataPoints = _dataPoints;
            // Queues the calculation instead of running it inline.
            doRecalc();
        }

        /// <summary>
        /// Queues lockedRecalc with this object as owner. If a command for this object is already
        /// queued, a further request adds nothing, because the queued run reads the current
        /// settings when it executes.
        /// </summary>
        void doRecalc()
        {
            if (GlobalSingleton.CmdManager.SimpleCommandExist(this))
                return;

            GlobalSingleton.CmdManager.Add("Vertical Uncertainty Analysis", new simpleCommand(lockedRecalc), this);
        }

        /// <summary>
        /// Shared by lockedRecalc and RecalculateAndUpdateDynamicGrid, so only one recalc at a time
        /// rewrites the graph lines and the statistics.
        /// </summary>
        private readonly object recalcLock = new object();

        private void lockedRecalc(Object obj, progressCallback cb)
        {
            lock (recalcLock)
                recalc(obj, cb);
        }

        /// <summary>
        /// Makes three passes over dataPoints: beam-count histogram, angle buckets and error
        /// histogram. Each graph gets a new point list rather than an edited one, and the run ends
        /// by handing onFinished to MF_Invoke.
        /// </summary>
        void recalc(Object obj, progressCallback cb)
        {
            bb.Reset();
            int maxPoints = 0;
            // Until run has produced points, nothing is computed and onFinished is not called.
            if(dataPoints == null)
                return;

            foreach (performancePoint v in dataPoints)
            {
                // A point counts toward the beam histogram only with a positive count and an angle
                // within ±AngleLimit, both ends included.
                if (v.dtmPoints <= 0 || v.angle < -this.AngleLimit || v.angle > this.AngleLimit) continue;
                if (v.dtmPoints > maxPoints)
                    maxPoints = v.dtmPoints;

                bb.Add(v);
            }
            List<EVector2D> h = new List<EVector2D>();
            // s maps a count to a bin as (int)(count*s), and bin i is plotted at i/s. With 30 bins
            // and a maximum of 60 beams, s is 0.5: a cell with 7 beams lands in bin 3 at x 6, and
            // 60 gives 30, which is clamped to 29.
            double s = (double)this.HistogramBins / (double)maxPoints;
            for (int i = 0; i < this.HistogramBins; i++)
                h.Add(new EVector2D((double)i / s, 0));

            int total = 0;
            foreach (performancePoint v in dataPoints)
            {
                if (v.dtmPoints <= 0 || v.angle < -this.AngleLimit || v.angle > this.AngleLimit) continue;
                int n = (int)(v.dtmPoints * s);
                if (h.Count != 0)
                {
                    if (n < 0) n = 0;
                    if (n >= h.Count) n = h.Count - 1;
                    h[n].y++;
                    total++;
                }
            }
            for (int i = 0; i < h.Count; i++)
                h[i].y = h[i].y * 100 / total;

            beamsLine.pts = new eList<EVector2D>();
            foreach (EVector2D v in h)
                beamsLine.pts.Add(v);

            h.Clear();
            difference.Reset();
            reference.Reset();
            sourcedata.Reset();
            List<double> histogram = new List<double>();
            // meanserrors collects the error per angle bucket. The pos and neg arrays collect
            // deviations above and below each bucket's mean.
            EStatistics[] meanserrors = new EStatistics[201];
            EStatistics[] angleError_posMean = new EStatistics[201];
            EStatistics[] angleError_negMean = new EStatistics[201];

            for (int i = 0; i < 201; i++)
            {
                meanserrors[i] = new EStatistics(false);
                angleError_posMean[i] = new EStatistics(false);
                angleError_negMean[i] = new EStatistics(false);
            }

            foreach (performancePoint v in dataPoints)
            {
                // Bucket index is (int)(angle*100/AngleLimit)+99, truncated toward zero. With a
                // 45° limit, 22.5° gives 50 and index 149, while both -0.4° and 0.4° give 0 and
                // index 99. Anything giving |n| ≥ 100 is skipped, so the indices used run from 0
                // to 198.
                int n = (int)(v.angle*100.0 / this.AngleLimit);
                if (n <= -100 || n >= 100) continue;
                n += 99;
                // delta is positive when the measured depth exceeds the reference. Dividing by 100
                // undoes the scaling done in run.
                double delta = (v.pointZ - v.z) / 100;
                difference.AddValue(delta);
                reference.AddValue(v.z / 100);
                sourcedata.AddValue(v.pointZ / 100);
                meanserrors[n].AddValue(delta);
                histogram.Add(delta);
            }

            // A separate pass is needed because each deviation is taken from its bucket's mean,
            // which is only final once the first pass is complete.
            foreach (performancePoint v in dataPoints)
            {
                int n = (int)(v.angle * 100.0 / this.AngleLimit);
                if (n <= -100 || n >= 100) continue;
                n += 99;
                double delta = (v.pointZ - v.z) / 100;
                delta -= meanserrors[n].Mean();
                // Deviations above the bucket mean go into the "pos" set and those below it into
                // the "neg" set. Each set gives a one-sided RMS spread used for its own edge of
                // the band.
                if (delta > 0) angleError_posMean[n].AddValue(delta);
                if (delta < 0) angleError_negMean[n].AddValue(delta);
            }
            List<EVector2D> negPts = new List<EVector2D>();
            List<EVector2D> posPts = new List<EVector2D>();
            for (int i = 0; i < 201; i++)
            {
                if (!meanserrors[i].Valid()) continue;
                // Turns the index back into an angle: index 149 with a 45° limit gives 50 × 0.45 =
                // 22.5°.
                double angle = (double)((i - 99) * this.AngleLimit / 100.0);
                double mean = meanserrors[i].Mean();
                h.Add(new EVector2D(angle, mean));
                if (angleError_posMean[i].Valid())
                {
                    // Each band edge is the mean plus or minus 1.96 times the square root of
                    // SQmean of that side's deviations. A bucket with no deviation on one side
                    // adds no point to that edge, so the two edges can differ in length.
                    double sd = Math.Sqrt(angleError_posMean[i].SQmean());
                    posPts.Add(new EVector2D(angle, mean + 1.96 * sd));
                }

                if (angleError_negMean[i].Valid())
                {
                    double sd = Math.Sqrt(angleError_negMean[i].SQmean());
                    negPts.Add(new EVector2D(angle, mean - 1.96 * sd));
                }
            }

            // Reversing the upper edge and appending it gives a polygon that runs left to right
            // along the lower edge and back along the upper edge, which outlines the band for the
            // Fill draw type.
            posPts.Reverse();
            negPts.AddRange(posPts);

            confidenceField.pts = new eList<EVector2D>();
            foreach (EVector2D v in negPts)
                confidenceField.pts.Add(v);

            confidenceLine.pts = new eList<EVector2D>();
            foreach (EVector2D v in h)
                confidenceLine.pts.Add(v);
            
            // If histogram is empty, no bucket received a value either, so h is already empty and
            // the error graph gets an empty list.
            if (histogram.Count > 0)
            {
                histogram.Sort();
                double val = histogram[0];
                // bs is the value range divided by the bin count, and val starts at the upper edge
                // of the first bin. Each bin counts the sorted values below its edge and is
                // plotted at its centre. For deltas from -0.3 to 0.3 with 30 bins, bs is 0.02, and
                // the first bin counts values below -0.28 at x -0.29.
                double bs = (histogram[histogram.Count - 1] - histogram[0]) / (double)HistogramBins;
                val += bs;
                int lo = 0;
                h = new List<EVector2D>();
                for (int i = 0; i < HistogramBins; i++)
                {
                    int c = 0;
                    while (lo < histogram.Count && histogram[lo] < val)
                    {
                        c++; lo++;
                    }
                    h.Add(new EVector2D(val - bs / 2.0, c * 100.0 / histogram.Count));
                    val += bs;
                }
            }

            errorLine.pts = new eList<EVector2D>();
            foreach (EVector2D v in h)
                errorLine.pts.Add(v);

            // onFinished goes through GlobalSingleton.MF_Invoke rather than being called directly.
            GlobalSingleton.MF_Invoke(onFinished);
        }

        /// <summary>
        /// Rescales the three graphs to the new data and refreshes this object's display.
        /// </summary>
        void onFinished()
        {
            confidenceGraph.zoomAll();
            errorProbabilityGraph.zoomAll();
            beamsProbabilityGraph.zoomAll();
            confidenceGraph.Invalidate();
            Refresh(this);
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            // Added after the base items, which is the position OnContextMenuCommand expects.
            items.Add("Create PDF ...");
        }

        /// <summary>
        /// The base handles its own indices and returns what is left, so a remaining 0 means the
        /// PDF item. If the base used 3 items, a click on index 3 reaches here as 0, runs
        /// onCreatePDF and returns -1.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0) onCreatePDF();
            return nIndex;
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
            // The panel is closed together with the object.
            if (null != pan)
                pan.Close();
        }

        /// <summary>
        /// Stops without output if the export feature is not enabled, the dialog is cancelled or no
        /// stream is returned. A fresh grid is filled by localGetDynamicGrid, so the page lists
        /// only the settings, statistics and tests, not the base class rows.
        /// </summary>
        void onCreatePDF()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.ExportPerformanceTest))
                return;
            String pn = EFile.saveFileDialog("PDF File (*.pdf)|*.pdf", null, null, null);
            if (pn == null) return;
            dynamicGridContent g = new dynamicGridContent();
            g.currentClientObject = this;
            localGetDynamicGrid(g);
            Stream fs = EFile.writeFileStream(pn);
            if (fs == null) return;
            PdfFile f = new PdfFile(fs);
            PdfFile.PdfPage p = (PdfFile.PdfPage)f.addPage(PdfFile.pageSize.A4);
            p.setFont(f.getSimpleFont("Helvetica"), 10.0);

            p.saveState();
            // The text column starts 30 units below the top of the page. A new category adds a
            // 4-unit gap and a 12-unit line, each row takes 12 units, and names sit at x 0 with
            // values at x 90.
            double vy = p.Height - 30;
            String lastStr = "";
            for (int i = 0; i < g.Count; i++)
            {
                if (g[i].categoryAttr.Category != lastStr)
                {
                    vy -= 4;
                    lastStr = g[i].categoryAttr.Category;
                    p.writeString(0.0, vy, lastStr + ":", false);
                    vy -= 12;
                }
                p.writeString(0.0, vy, g[i].Name + ":", false);
                p.writeString(90.0, vy, g[i].val.ToString(), false);
                vy -= 12;
            }

            // Each graph is drawn at 500×400 and scaled by 0.5 to 250×200. The graphs are placed
            // at x 310 with offsets 520, 270 and 50, forming a column beside the text.
            PdfGraphicsWrapper w = new PdfGraphicsWrapper(p, f, 500, 400);

            p.saveState();
            p.translate(310, 520);
            p.scale(0.5, 0.5);
            p.cropContent(0, 0, 500, 400);
            confidenceGraph.painter.draw(w, 100.0);
            p.restoreState();

            p.saveState();
            p.translate(310, 270);
            p.scale(0.5, 0.5);
            p.cropContent(0, 0, 500, 400);
            errorProbabilityGraph.painter.draw(w, 100.0);
            p.restoreState();

            p.saveState();
            p.translate(310, 50);
            p.scale(0.5, 0.5);
            p.cropContent(0, 0, 500, 400);
            beamsProbabilityGraph.painter.draw(w, 100.0);
            p.restoreState();

            f.Close();
        }

        /// <summary>
        /// Queues a recalculation instead of running it here, then refreshes the display.
        /// </summary>
        public override void OnPropertyChanged(ref int index)
        {
            doRecalc();
            Refresh(this);
        }

        /// <summary>
        /// Selects which reference depth feeds the IHO limits.
        /// </summary>
        private enum ConfBase { Minimum, Maximum, Average, UserDefined };
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            localGetDynamicGrid(dgc);
        }

        /// <summary>
        /// userA and userB are the a and b of the user-defined limit sqrt(a² + (b·depth)²). Their
        /// defaults equal the Special limit's constants.
        /// </summary>
        private double userA = 0.25;
        private double userB = 0.0075;
        private ConfBase ConfVal = ConfBase.Average;
        /// <summary>
        /// Overwritten on every grid build with the depth actually used. In the other modes it
        /// therefore shows the chosen reference statistic, and switching to UserDefined starts from
        /// the last value shown.
        /// </summary>
        private double userdefinedDepth = 10;
        private bool useIHO = true;
        private bool useUSACE = false;
        private bool userDefinedTest = false;

        /// <summary>
        /// Builds the grid from the current fields and from the statistics left by the last recalc.
        /// The string names match this class's field names. Which rows appear depends on the flags,
        /// so a flag change needs the grid rebuilt, which RecalculateAndUpdateDynamicGrid does
        /// through Select.
        /// </summary>
        public void localGetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("Settings");
            dynamicEntry lastContent;
            lastContent = dgc.addDouble("Angle Limit", "AngleLimit", "", 1, "Only use beams with angles lower than this");
            lastContent.onChanged += RecalculateAndUpdateDynamicGrid;

            dgc.addInt("Histogram Bins", "HistogramBins", "", 1, "Number of bins in the Histograms");
            lastContent = dgc.addEnum("Limit Depth", "ConfVal", "desc");
            lastContent.onChanged += RecalculateAndUpdateDynamicGrid;
            var rp = (RefProperty)dgc.addDouble("Used Limit Depth", "userdefinedDepth", "", 1, " ");
            // Editable only in UserDefined mode; otherwise it just shows the derived depth.
            if (ConfVal != ConfBase.UserDefined)
                rp.setReadOnly(true);
            rp.onChanged += RecalculateAndUpdateDynamicGrid;

            lastContent = dgc.addBool("IHO Test", "useIHO", "Include IHO Standard Tests");
            lastContent.onChanged += RecalculateAndUpdateDynamicGrid;

            lastContent = dgc.addBool("USACE Test", "useUSACE", "Include USACE Standard Tests");
            lastContent.onChanged += RecalculateAndUpdateDynamicGrid;

            // The user-defined test is offered only while the IHO tests are on, and its a and b
            // only while it is enabled; its result is listed in the IHO category.
            if (useIHO)
            {
                lastContent = dgc.addBool("Userdefined Test", "userDefinedTest", "Include User defined Test");
                lastContent.onChanged += RecalculateAndUpdateDynamicGrid;

                if (userDefinedTest)
                {
                    lastContent = dgc.addDouble("Userdefined a", "userA", "", 1, "Confidence level < SQRT( (Depth * b)^2 + a^2)");
                    lastContent.onChanged += RecalculateAndUpdateDynamicGrid;

                    lastContent = dgc.addDouble("Userdefined b", "userB", "", 1, "Confidence level < SQRT( (Depth * b)^2 + a^2)");
                    lastContent.onChanged += RecalculateAndUpdateDynamicGrid;
                }
            }

            dgc.addCategory("General");
            dgc.add("Mean Difference", GlobalUnitScheme.GetXYValueText(difference.Mean(), 2, true, true)).setReadOnly(true).setDescription("Mean difference");
            dgc.add("Std.Dev.", GlobalUnitScheme.GetXYValueText(difference.Stddev(), 2, true, true)).setReadOnly(true).setDescription("Standard deviation");
            dgc.add("Min Difference", GlobalUnitScheme.GetXYValueText(difference.Min(), 2, true, true)).setReadOnly(true).setDescription("Minimum difference");
            dgc.add("Max Difference", GlobalUnitScheme.GetXYValueText(difference.Max(), 2, true, true)).setReadOnly(true).setDescription("Maximum difference");
            // Adds the absolute mean to 1.96 standard deviations: a mean of -0.05 and a deviation
            // of 0.1 give 0.246.
            dgc.add("Mean + 1.96*stddev", GlobalUnitScheme.GetXYValueText(Math.Abs(difference.Mean()) + difference.Stddev() * 1.96, 2, true, true)).setReadOnly(true).setDescription(" ");
            dgc.add("Data Mean Z", GlobalUnitScheme.GetZValueText(sourcedata.Mean(), 2, true, true)).setReadOnly(true).setDescription("Mean data depth");
            dgc.add("Reference Mean Z", GlobalUnitScheme.GetZValueText(reference.Mean(), 2, true, true)).setReadOnly(true).setDescription("Mean reference depth");
            dgc.add("Reference Min", GlobalUnitScheme.GetZValueText(reference.Min(), 2, true, true)).setReadOnly(true).setDescription("Maximum reference depth");
            dgc.add("Reference Max", GlobalUnitScheme.GetZValueText(reference.Max(), 2, true, true)).setReadOnly(true).setDescription("Minimum reference depth");

            // confidence is in metres here. The IHO block reads it before the USACE block rescales
            // it to feet, so the order of the two blocks matters.
            double confidence = difference.Stddev() * 1.96;
            double meandepth = 0;
            switch (ConfVal)
            {
                case ConfBase.Average: meandepth = reference.Mean(); break;
                case ConfBase.Minimum: meandepth = reference.Min(); break;
                case ConfBase.Maximum: meandepth = reference.Max(); break;
                case ConfBase.UserDefined: meandepth = userdefinedDepth; break;
            }
            userdefinedDepth = meandepth;

            // Here we can test this against standards.
            if (useIHO)
            {
                dgc.addCategory("IHO Standards");
                // Each IHO limit is sqrt(a² + (b·d)²) with a of 0.25, 0.5 and 1.0 and b of 0.0075,
                // 0.013 and 0.023. At d = 20 this gives 0.292, 0.564 and 1.101. A test passes only
                // when confidence is strictly below its limit, and squaring makes the sign of the
                // depth irrelevant.
                double val = 0.0075 * meandepth;
                double limit = Math.Sqrt(0.0625 + val * val);
                dgc.add("Special Limit", limit.ToString("F3")).setReadOnly(true).setDescription("Limit");
                dgc.add("Special Test", (confidence < limit) ? "ACCEPTED" : "FAILED").setReadOnly(true).setDescription(" ");

                val = 0.013 * meandepth;
                limit = Math.Sqrt(0.25 + val * val);
                dgc.add("Order 1 Limit", limit.ToString("F3")).setReadOnly(true).setDescription("Limit");
                dgc.add("Order 1 Test", (confidence < limit) ? "ACCEPTED" : "FAILED").setReadOnly(true).setDescription(" ");

                val = 0.023 * meandepth;
                limit = Math.Sqrt(1.0 + val * val);
                dgc.add("Order 2 Limit", limit.ToString("F3")).setReadOnly(true).setDescription("Limit");
                dgc.add("Order 2 Test", (confidence < limit) ? "ACCEPTED" : "FAILED").setReadOnly(true).setDescription(" ");

                if (userDefinedTest)
                {
                    val = userB * meandepth;
                    limit = Math.Sqrt(userA * userA + val * val);
                    dgc.add("Userdefined Limit", limit.ToString("F3")).setReadOnly(true).setDescription("Limit");
                    dgc.add("Userdefined Test", (confidence < limit) ? "ACCEPTED" : "FAILED").setReadOnly(true).setDescription(" ");
                }
            }
            if (useUSACE)
            {
                dgc.addCategory("USACE Standards (In US Survey ft)");
                double mean_depth = difference.Mean();
                // outlier is the largest absolute difference on either side of zero.
                double outlier = Math.Max(Math.Abs(difference.Min()), Math.Abs(difference.Max()));
                // The factor 3937/1200 is US survey feet per metre. All values in this block, including
                // confidence, are scaled by it.
                double feetInM = (3937.0 / 1200.0);
                outlier *= feetInM;
                mean_depth *= feetInM;
                confidence *= feetInM;
                dgc.add("Max outlier", outlier.ToString("F3")).setReadOnly(true);
                // This row shows the scaled mean difference, which is what the Difference tests
                // check.
                dgc.add("Mean difference", mean_depth.ToString("F3")).setReadOnly(true);
                dgc.add("Depth confidence", confidence.ToString("F3")).setReadOnly(true);


                // ret accumulates across checks. Hard Difference passes for a mean within ±0.1 ft,
                // and Hard Outer judges the outlier alone. Hard Bottom Test passes only if the
                // difference check, outlier ≤ 1.0 and confidence ≤ 1.0 all pass. A 0.02 m mean
                // difference is 0.066 ft and passes.
                bool ret = true;
                if (mean_depth > 0.1) ret = false;
                if (mean_depth < -0.1) ret = false;
                dgc.add("Hard Difference", ret ? "ACCEPTED" : "FAILED").setReadOnly(true);
                if (outlier > 1.0) ret = false;
                dgc.add("Hard Outer", (outlier <= 1.0) ? "ACCEPTED" : "FAILED").setReadOnly(true);
                if (confidence > 1.0) ret = false;
                dgc.add("Hard Bottom Test", ret ? "ACCEPTED" : "FAILED").setReadOnly(true);

                // The soft checks repeat the pattern with ±0.2 ft for the difference and 2.0 ft
                // for confidence, keeping the 1.0 ft outlier limit. Soft Bottom Test combines all
                // three.
                ret = true;
                if (mean_depth > 0.2) ret = false;
                if (mean_depth < -0.2) ret = false;
                dgc.add("Soft Difference", ret ? "ACCEPTED" : "FAILED").setReadOnly(true);
                if (outlier > 1.0) ret = false;
                dgc.add("Soft Outer", (outlier <= 1.0) ? "ACCEPTED" : "FAILED").setReadOnly(true);
                if (confidence > 2.0) ret = false;
                dgc.add("Soft Accuracy", (confidence <= 2.0) ? "ACCEPTED" : "FAILED").setReadOnly(true);
                dgc.add("Soft Bottom Test", ret ? "ACCEPTED" : "FAILED").setReadOnly(true);
            }
        }

        /// <summary>
        /// Runs recalc on the calling thread without progress reporting, or queues it when a
        /// recalculation is already running. Select then refreshes the
        /// grid so fields that appear or become read-only match the new settings.
        /// </summary>
        void RecalculateAndUpdateDynamicGrid()
        {
            if (System.Threading.Monitor.TryEnter(recalcLock))
            {
                try { recalc(null, null); }
                finally { System.Threading.Monitor.Exit(recalcLock); }
            }
            else
                doRecalc();
            Select(this);
        }

        /// <summary>
        /// Draws every kept point at its measured depth in red, including points outside the angle
        /// range. The points are recorded once into pl relative to the first point, which keeps
        /// vertex values small, and replayed each frame shifted by the camera target.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            List<performancePoint> pts = this.dataPoints;
            if (pts == null) return;
            if (pts.Count < 2) return;

            // Recording happens only on the first draw that finds at least two points; later
            // frames only replay the recording.
            if (!pl.isRecorded())
            {
                pl.beginRecord(new EVector3D(pts[0].x, pts[0].y, pts[0].pointZ));
                eGl.BeginPoints();
                eGl.glColor((byte)255, (byte)0, (byte)0);
                foreach (performancePoint pt in pts)
                    eGl.glVertex(pt.x - pts[0].x, pt.y - pts[0].y, pt.pointZ - pts[0].pointZ);
                eGl.End();
                pl.endRecord();
            }

            // The pushed current and enable attributes are restored by PopAttributes after the
            // replay. Point size comes from the raw point cube setting, with a minimum of 1 pixel.
            eGl.PushAttributes(eGl.AttributeMask.CurrentBit, eGl.AttributeMask.EnableBit);
            eGl.DisableTexture1D();
            double pxsize = Glp.StaticPar.m_dRawPointsCubeSize_px;
            if (pxsize < 1) pxsize = 1;
            eGl.PointSize((float)pxsize);
            pl.playTranslated(Glp.Camera.TargetENZ_cm);
            eGl.PopAttributes();
        }

        private GLPlayList pl = new GLPlayList();
    }
}

/*
 * Loads multibeam scans from the selected blocks on a background task, gathers them into a point
 * cloud and shows their backscatter intensity in a floating tool with statistics, a histogram and
 * two graphs. The loader pushes each head-0 scan into a concurrent queue. The timer drains that
 * queue into rawpc, recomputes the statistics, derives the histogram range and palette limits from
 * percentiles, and redraws only when a settings hash changes. Each GL draw passes rawpc through
 * the enabled filters in list order to produce drawpc, which the painter, labels, histogram and
 * graphs all read. Deleted beams are kept as null points, so a point's list position is its beam
 * index.
 */
using static SelroNor.AutoControl;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NaviModel.BackscatterWorkbench.Filters;
using Alvetro.Common.MGeometry;

namespace NaviModel.Equalization
{
    public class BackscatterWorkbench : FloatingTool
    {
        /// <summary>
        /// The only hand-off between the loader task, which enqueues, and the timer, which dequeues
        /// in takeNewScans.
        /// </summary>
        public ConcurrentQueue<scan> queue = new ConcurrentQueue<scan>();
        /// <summary>
        /// Replaced with a new instance on each progress callback; the GUI reads its fraction to
        /// show the loading percentage.
        /// </summary>
        private Progress progress = new Progress(0);
        /// <summary>
        /// Percentage from 0 to 100 that scales the palette width around the median in onTimer.
        /// </summary>
        private double brightness = 50;
        /// <summary>
        /// Intensities the painter maps to black and white; recomputed on every timer tick.
        /// </summary>
        private double palmin;
        private double palmax;
        /// <summary>
        /// Intensity range shown across the histogram plot, set in onTimer to twice the 1%–99%
        /// half-width on each side of their midpoint.
        /// </summary>
        private double view0;
        private double view1;
        /// <summary>
        /// Factories offered in the Add menu; the filters list below is the active chain, applied
        /// in order.
        /// </summary>
        private List<FilterHead> heads = new List<FilterHead>();
        private List<BsFilter> filters = new List<BsFilter>();
        /// <summary>
        /// When false, drawing is skipped and new scans stay in the queue until it is true again.
        /// </summary>
        private bool visible = true;
        /// <summary>
        /// Stays 0 until the camera has been zoomed to the cloud once after more than 10 scans;
        /// then 1, so the zoom happens only once.
        /// </summary>
        private int movetostate = 0;
        /// <summary>
        /// Top of the Y axis of both graphs; bottom is 0.
        /// </summary>
        private int viewmax = 20000;
        /// <summary>
        /// Set when a filter is added; the next ExposeGui pass only marks the view dirty and
        /// returns.
        /// </summary>
        private bool renewgui = false;
        /// <summary>
        /// Holds every loaded scan; drawpc is rebuilt from it on each draw and is the same object
        /// when no filter is enabled.
        /// </summary>
        private PC rawpc = new PC();
        private PC drawpc = new PC();
        /// <summary>
        /// Last combined hash seen in onTimer; any different value triggers a redraw of all views.
        /// </summary>
        private int settingshash = 6545365;
        private double pointsize_px = 2;
        /// <summary>
        /// Index of the highlighted scan, kept as a double for the GUI number field and rounded
        /// wherever it is used.
        /// </summary>
        private double current_scan = 0;
        /// <summary>
        /// Keeps its vertex and color arrays between frames.
        /// </summary>
        private PcPainter painter = new PcPainter();

        private class Progress
        {
            public double p;

            public Progress(double d)
            {
                this.p = d;
            }
        }

        /// <summary>
        /// Registers the five filter types for the Add menu and starts the chain with one
        /// CutFilter. Loading runs on a thread-pool task, so the window can open before any scan
        /// has arrived.
        /// </summary>
        public BackscatterWorkbench(List<NEBlock> blocks)
        {
            heads.Add(CutFilter.getHead());
            heads.Add(FanTvgFilter.getHead());
            heads.Add(HiPassFilter.getHead());
            heads.Add(ScanMedianFilter.getHead());
            heads.Add(ScanTvgFilter.getHead());
            filters.Add(new CutFilter());
            System.Threading.Tasks.Task.Run(() => load(blocks));
        }

        public static void onBackscatterWorkbench(NEBlock b)
        {
            start(new List<NEBlock>() { b });
        }

        public static void onBackscatterWorkbench(NEFolder folder)
        {
            // A null or empty selection makes start return without opening a window.
            start(folder.getSelectablesFromUser<NEBlock>("Backscatter workbench", null, null, null, null, null));
        }

        private static void start(List<NEBlock> blocks)
        {
            if (blocks == null || blocks.Count == 0)
            {
                return;
            }

            BackscatterWorkbench tool = new BackscatterWorkbench(blocks);
            tool.Show(getName(blocks));
        }

        /// <summary>
        /// One block gives its label; three blocks give e.g. "(3) A,B,C".
        /// </summary>
        private static string getName(List<NEBlock> blocks)
        {
            if (blocks.Count == 1)
            {
                return blocks[0].GetLabel();
            }
            return "(" + blocks.Count + ") " + string.Join(",", blocks.Select(k => k.GetLabel()));
        }

        /// <summary>
        /// Blocks are imported one after another. Each callback reports overall progress as (block
        /// index + fraction within the block) / block count; the second of four blocks at half done
        /// gives (1 + 0.5) / 4 = 0.375.
        /// </summary>
        private void load(List<NEBlock> blocks)
        {
            for (int i = 0; i < blocks.Count; i++)
            {
                Loader l = new Loader(blocks[i].getPath().asString(), queue);
                l.onProgress += (f, m) => k((i + f) / blocks.Count);
                l.Execute();
            }
        }

        private void k(double f)
        {
            progress = new Progress(f);
        }

        /// <summary>
        /// Re-runs the enabled filters on every draw, paints the result, then overlays the current
        /// scan as a polyline through its non-deleted beams.
        /// </summary>
        public override void DrawGL(GLParameters glp)
        {
            if (!visible)
            {
                return;
            }

            drawpc = rawpc;
            foreach (BsFilter f in filters)
            {
                if (f.enabled)
                {
                    drawpc = f.prepare(drawpc);
                }
            }
            painter.paint(drawpc, palmin, palmax, pointsize_px, glp);
            //draw a scan;
            var z = currentscan;
            if (z != null)
            {
                glp.DrawPolyline(z.points.Where(r=>r!=null).Select(p => new EVector3D(p.x, p.y, p.z)).ToList(), 1);
            }
        }

        /// <summary>
        /// Rebuilds the panel rows on each pass.
        /// </summary>
        public override void ExposeGui(Handler v)
        {
            // Right after a filter was added, this pass only marks the view dirty, and the next
            // pass builds rows that include the new filter.
            if (renewgui)
            {
                renewgui = false;
                v.dirty = true;
                return;
            }

            int r = 0;
            v.Check("Visible", ref visible, false, true, true);
            v.Label("SS", "Loading " + (100 * progress.p).ToString("F0") + "%");
            // Each value label gets a callback that reads drawpc when the label is drawn, so the
            // numbers follow the latest filtered cloud.
            v.KRow("R" + r++).label("Good points").label((s, i) => setval(drawpc.goodpoints, s), -1)
                .parent.KRow("R" + r++).label("Rejected (ignored)").label((s, i) => setval(drawpc.rejected, s))
                .parent.KRow("R" + r++).label("Scans").label((s, i) => setval(drawpc.scans.Count, s))
                .parent.KRow("R" + r++).label("I unique values").label((s, i) => setval(drawpc.numUniqueI, s), -1)
                .parent.KRow("R" + r++).label("I median").label((s, i) => setval(drawpc.imedian, s))
                .parent.KRow("R" + r++).label("I max").label((s, i) => setval(drawpc.imax, s))
                .parent.KRow("R" + r++).label("I min").label((s, i) => setval(drawpc.imin, s));


            // The last argument passes whether the intensities vary at all (imin < imax).
            v.Slider("Brightness", ref brightness, 0, 100, true, drawpc.good_i());
            v.Slider("Point size", ref pointsize_px, 1, 10);
            v.Buttons(null, new[] { "Move to" }, i => onmoveto());
            v.Separator("R" + r++);
            // Each filter gets a row with an enable toggle and a delete button bound through a
            // filteraction for that filter, followed by the filter's own controls.
            foreach (BsFilter f in filters)
            {
                filteraction b = new filteraction(this, f);
                v.KRow("R" + r++).label(f.getname())
                    .toggle(ref f.enabled)
                    .button("X", b.delete, null, 0, true, true);
                f.ExposeGui(v);
                v.Separator("R" + r++);
            }
            v.Button("Add", onaddfilter);
            v.Separator("R" + r++);
            v.CustomDraw("R" + r++, 80, onpainthistogram);
            v.Separator("R" + r++);
            v.Int("View max", ref viewmax);
            ((RowQ)v.JekRow("Scan"))
                .Double(ref current_scan)
                .button("-", onprevscan)
                .button("+", onnextscan)
                .button("To View", onToView);
            // The upper graph plots the median intensity of each scan; the lower one plots the
            // intensity of each beam of the current scan.
            v.CustomDraw("R" + r++, 80, (g, rect) => paintgraph(g, rect, new igetter(drawpc), viewmax, "scan", "Median intensity"));
            v.CustomDraw("R" + r++, 80, (g, rect) => paintgraph(g, rect, new scanget(currentscan), viewmax, "beam", "Intensity"));
        }

        /// <summary>
        /// Shows a menu at the cursor with one item per filter type; choosing one creates a new
        /// instance and appends it to the end of the chain.
        /// </summary>
        private void onaddfilter()
        {
            ContextMenuStrip cs = new ContextMenuStrip();
            foreach (FilterHead h in heads)
            {
                cs.Items.Add(h.getname(), null, (s, e) => addFilter(h.createInstance()));
            }
            cs.Show(Cursor.Position);
        }

        private void addFilter(BsFilter f)
        {
            filters.Add(f);
            renewgui = true;
        }

        /// <summary>
        /// Binds a delete button to one filter; the button's string argument is ignored.
        /// </summary>
        private class filteraction
        {
            private BackscatterWorkbench w;
            private BsFilter f;

            public filteraction(BackscatterWorkbench w, BsFilter f)
            {
                this.w = w;
                this.f = f;
            }

            public void delete(string s)
            {
                w.filters.Remove(f);
            }
        }

        /// <summary>
        /// Picks the scan that has a non-deleted point horizontally nearest the camera target,
        /// comparing squared distances over every point. If there are no points, the index stays
        /// -1, which currentscan treats as no scan.
        /// </summary>
        private void onToView(string obj)
        {
            double min = 1e300;
            EVector3D target = GlobalSingleton.glp.Camera.TargetENZ_cm;
            int index = -1;
            EVector2D t = new EVector2D();
            for (int i=0; i < drawpc.scans.Count; i++)
            {
                var s = drawpc.scans[i];
                foreach (var p in s.points)
                {
                    if (p != null)
                    {
                        t.x = p.x;
                        t.y = p.y;
                        double d = target.squaredHorizontalDistance(t);
                        if (d < min)
                        {
                            min = d;
                            index = i;
                        }
                    }
                }
            }
            current_scan = index;
        }

        /// <summary>
        /// Rounding after the step turns a typed fractional value into a whole index: 3.4 becomes
        /// round(2.4) = 2. There is no bounds check, and an index outside the list shows no scan.
        /// </summary>
        private void onprevscan(string obj)
        {
            current_scan = Math.Round(current_scan - 1);
        }
        private void onnextscan(string obj)
        {
            current_scan = Math.Round(current_scan + 1);
        }

        /// <summary>
        /// Rounds current_scan and returns null when the index falls outside drawpc.scans.
        /// </summary>
        private scan currentscan
        {
            get
            {
                int i = (int)Math.Round(current_scan);
                if (0 <= i && i < drawpc.scans.Count)
                {
                    return drawpc.scans[i];
                }
                return null;
            }
        }

        /// <summary>
        /// Data source for paintgraph: a record count and the value at an index.
        /// </summary>
        private interface igraphdata
        {
            int numrecords();
            float getvalueat(int i);
        }

        /// <summary>
        /// Beam intensities of one scan; NaN for a null scan, an index out of range or a deleted
        /// beam.
        /// </summary>
        private class scanget : igraphdata
        {
            private scan scan;

            public scanget(scan scan)
            {
                this.scan = scan;
            }

            public float getvalueat(int i)
            {
                if (this.scan != null)
                {
                    var s = scan.points;
                    if (0 <= i && i < s.Count)
                    {
                        if (s[i] != null)
                        {
                            return s[i].i;
                        }
                    }
                }
                return float.NaN;
            }

            public int numrecords()
            {
                return scan == null ? 0 : scan.points.Count;
            }
        }

        /// <summary>
        /// Per-scan median intensities, read from the median field that updatestats fills in.
        /// </summary>
        private class igetter : igraphdata
        {
            private PC pc;

            public igetter(PC pc)
            {
                this.pc = pc;
            }

            public float getvalueat(int i)
            {
                return pc.scans[i].median;
            }

            public int numrecords()
            {
                return pc.scans.Count;
            }
        }

        /// <summary>
        /// Each pixel column covers record indices floor(x/(w0+1)·n) through floor((x+1)/(w0+1)·n)
        /// inclusive and draws a vertical line from their minimum to their maximum. With w0 = 99
        /// and n = 1000, column 0 covers indices 0 to 10.
        /// </summary>
        private static void paintgraph(Graphics graphics, ERectangle rectangle, igraphdata data, int viewmax, string xaxisname, string yaxisname)
        {
            graphics.FillRectangle(Brushes.Black, (int)rectangle.Left, (int)rectangle.Top, (int)rectangle.Width, (int)rectangle.Height);
            int n = data.numrecords();
            if (n == 0)
            {
                return;
            }
            int x0 = (int)rectangle.Left;
            int w0 = (int)rectangle.Right - x0;
            float[] s0 = new float[w0];
            float[] s1 = new float[w0];
            int min_age = 0;
            int max_age = n;
            for (int x = 0; x < w0; x++)
            {
                double xp0 = (double)x / (w0 + 1);
                double xp1 = (double)(x + 1) / (w0 + 1);
                int i0 = (int)(xp0 * (max_age - min_age) + min_age);
                int i1 = (int)(xp1 * (max_age - min_age) + min_age);
                float min = float.MaxValue;
                float max = float.MinValue;
                // Both ends are inclusive, so neighbouring columns share their boundary record.
                for (int ii = i0; ii <= i1; ii++)
                {
                    float v = data.getvalueat(ii);
                    min = Math.Min(min, v);
                    max = Math.Max(max, v);
                }
                s0[x] = min;
                s1[x] = max;
            }
            int min_speed = 0;
            for (int x = 0; x < w0; x++)
            {
                // A NaN value propagates through Math.Min and Math.Max and makes the column NaN.
                // Columns that are NaN or still hold the sentinels are skipped.
                if (!double.IsNaN(s0[x]) && !double.IsNaN(s0[x]) && s0[x] != float.MaxValue && s1[x] != float.MinValue)
                {
                    // Values are scaled from 0 up to viewmax; with a height of 80 and viewmax
                    // 20000, a value of 5000 sits 20 px above the bottom.
                    int y0 = (int)(rectangle.Height * (s0[x] - min_speed) / (viewmax - min_speed));
                    int y1 = (int)(rectangle.Height * (s1[x] - min_speed) / (viewmax - min_speed));
                    graphics.DrawLine(Pens.Blue, x0 + x, (int)rectangle.Bottom - y0, x0 + x, (int)rectangle.Bottom - y1 - 1);
                }
            }
            var font = GlobalSingleton.MF.Font;
            var textcolor = Brushes.White;
            // The corner labels show the Y range and the axis names.
            graphics.DrawString(viewmax.ToString(), font, textcolor, (int)rectangle.Left, (int)rectangle.Top, 0, 0);
            graphics.DrawString(min_speed.ToString(), font, textcolor, (int)rectangle.Left, (int)rectangle.Bottom, 0, 2);
            graphics.DrawString(xaxisname, font, textcolor, (int)rectangle.Right, (int)rectangle.Bottom, 2, 2);
            graphics.DrawString(yaxisname, font, textcolor, (int)rectangle.Right, (int)rectangle.Top, 2, 0);
        }

        /// <summary>
        /// Formats the value right-aligned; passing good as false shows it with Information status
        /// instead of Normal.
        /// </summary>
        private void setval(int n, LabelSettings s, bool good = true)
        {
            s.text = EUtil.Format(n);
            s.alignx = 2;
            s.status = good ? LabelSettings.eStatus.Normal : LabelSettings.eStatus.Information;
        }
        private void setval(float n, LabelSettings s, bool good = true)
        {
            s.text = EUtil.Format(n);
            s.alignx = 2;
            s.status = good ? LabelSettings.eStatus.Normal : LabelSettings.eStatus.Information;
        }

        /// <summary>
        /// Zooms to a freshly computed box around every non-deleted point of the filtered cloud.
        /// </summary>
        private void onmoveto()
        {
            GlobalSingleton.glp.Camera.ZoomTo(drawpc.calcbb());
        }

        private void onpainthistogram(Graphics g, ERectangle rectangle)
        {
            painthistogram(g, drawpc.histogram, view0, view1, rectangle, palmin, palmax);
        }

        /// <summary>
        /// Reports no data, a single bucket, or an empty or NaN view range as text instead of bars.
        /// Otherwise it draws a dark band between the palette cursors and one bar per bucket.
        /// </summary>
        private static void painthistogram(Graphics g, AdaptiveHistogram histogram, double s0, double s1, ERectangle rectangle, double cursor0, double cursor1)
        {
            g.FillRectangle(Brushes.Black, (int)rectangle.Left, (int)rectangle.Top, (int)rectangle.Width, (int)rectangle.Height);

            List<AdaptiveHistogram.Bucket> buckets = histogram.getBuckets();
            if (buckets.Count == 0)
            {
                g.DrawString("No data", GlobalSingleton.MF.Font, Brushes.Red, rectangle, 1, 1);
                return;
            }
            if (buckets.Count == 1)
            {
                g.DrawString("All values are " + buckets[0].min, GlobalSingleton.MF.Font, Brushes.Red, rectangle, 1, 1);
                return;
            }
            if (s0 == s1 || double.IsNaN(s0) || double.IsNaN(s1))
            {
                g.DrawString("No view range", GlobalSingleton.MF.Font, Brushes.Red, rectangle, 1, 1);
                return;
            }
            g.SetClip(new Rectangle((int)rectangle.Left, (int)rectangle.Top, (int)rectangle.Width, (int)rectangle.Height));
            int max = buckets.Max(k => k.cnt);

            // Maps an intensity linearly from [s0, s1] to the plot width; with a view of -30..130
            // and width 160, a cursor at 30 lands 60 px from the left.
            var x0 = (int)(rectangle.Width * (cursor0 - s0) / (s1 - s0) + rectangle.Left);
            var x1 = (int)(rectangle.Width * (cursor1 - s0) / (s1 - s0) + rectangle.Left);
            g.FillRectangle(Brushes.DarkBlue, x0, (float)rectangle.Top, x1 - x0, (float)rectangle.Height);

            for (int i = 0; i < buckets.Count; i++)
            {
                x0 = (int)(rectangle.Width * (buckets[i].min - s0) / (s1 - s0) + rectangle.Left);
                x1 = (int)(rectangle.Width * (buckets[i].max - s0) / (s1 - s0) + rectangle.Left);

                // A bucket narrower than a pixel is widened to 1 px so that it stays visible.
                if (x0 == x1)
                {
                    x1++;
                }

                // Bar heights are relative to the tallest bucket and never less than 2 px.
                double h = rectangle.Height * buckets[i].cnt / max;
                if (h < 2)
                {
                    h = 2;
                }
                // Any exception while drawing one bar is ignored, and the loop goes on with the
                // next bucket.
                try
                {
                    g.FillRectangle(Brushes.Blue, x0, (float)(rectangle.Bottom - h), x1 - x0, (float)h);
                }
                catch (Exception)
                {
                }
            }
            g.ResetClip();
        }

        public override ENMSelectable getOwner()
        {
            return null;
        }

        /// <summary>
        /// Order matters: new scans are taken first, then the one-time zoom is done, then the
        /// ranges are derived from drawpc's histogram, which holds the filter output of the last
        /// draw.
        /// </summary>
        public override void onTimer()
        {
            takeNewScans();
            if (movetostate == 0 && drawpc.scans.Count > 10)
            {
                movetostate = 1;
                onmoveto();
            }

            //update range view
            double lowEnd   = drawpc.histogram.getFractil(0.01);
            double highEnd  = drawpc.histogram.getFractil(0.99);
            double median   = drawpc.histogram.getFractil(0.50);
            double view_c   = (lowEnd + highEnd) * 0.5;
            double view_w   = ( highEnd - lowEnd) * 0.5;
            view0 = view_c - view_w * 2;
            view1 = view_c + view_w * 2;
            palmin = median - view_w * brightness * 0.01;
            palmax = median + view_w * brightness * 0.01;

            // Covers every input that changes the picture: the settings of each enabled filter,
            // the palette, scan counts, point size, current scan and visibility.
            Hash h = new Hash();
            foreach (BsFilter f in filters)
            {
                if (f.enabled)
                {
                    h.add(f.getmysettingshash());
                }
            }
            h.add(palmin);
            h.add(palmax);
            h.add(drawpc.scans.Count);
            h.add(rawpc.scans.Count);
            h.add(pointsize_px);
            h.add(current_scan);
            h.add(visible);

            if (h.val != settingshash)
            {
                settingshash = h.val;
                GlobalSingleton.updateAllViews();
            }
        }

        /// <summary>
        /// Skipped while hidden, so scans wait in the queue. After draining, the statistics are
        /// recomputed over every scan in rawpc, not only the new ones.
        /// </summary>
        public void takeNewScans()
        {
            if (!queue.Any() || !visible)
            {
                return;
            }

            while (queue.TryDequeue(out scan s))
            {
                rawpc.scans.Add(s);
            }
            rawpc.updatestats();
        }

        /// <summary>
        /// Importer that forwards only addScan calls with head id 0 to the queue; laser and
        /// side-scan records are ignored.
        /// </summary>
        private class Loader : Alvetro.DBIO.BaseFileImporter
        {
            public ConcurrentQueue<scan> queue;

            public Loader(string fn, ConcurrentQueue<scan> queue)
                : base(fn, GlobalSingleton.DataModel.GetGeodesy(), null)
            {
                this.queue = queue;
            }

            public override void addLaser(int nbeams, uint time, uint headid, double[] x_cm, double[] y_cm, double[] z_cm, bool[] deleted, bool[] filtered, float[] backscatter, float[] quality, float[] range_sec, float[] angle_deg)
            {
            }

            public override void addScan(int nbeams, uint time, uint headid, double[] x_cm, double[] y_cm, double[] z_cm, bool[] deleted, bool[] filtered, float[] backscatter, float[] quality, float[] range_sec, float[] angle_deg)
            {
                if (headid == 0)
                {
                    add(nbeams, x_cm, y_cm, z_cm, deleted, range_sec, angle_deg, backscatter);
                }
            }

            public override void addSideScan(int time, int nPoints, double[] x_cm, double[] y_cm, float[] intensity, float[] range_sec, float[] angle_deg)
            {
            }

            public override void Execute()
            {
                base.Execute();
            }

            /// <summary>
            /// Builds one entry per beam, with null for a deleted beam so that positions still
            /// match beam indices, then enqueues the scan.
            /// </summary>
            internal void add(int nbeams, double[] x_cm, double[] y_cm, double[] z_cm, bool[] deleted, float[] range_sec, float[] angle_deg, float[] backscatter)
            {
                List<point> scan = new List<point>();
                for (int b=0; b < nbeams; b++)
                {
                    if (deleted[b])
                    {
                        scan.Add(null);
                    }
                    else
                    {
                        double x = x_cm[b];
                        double y = y_cm[b];
                        double z = z_cm[b];
                        float r = range_sec[b];
                        float a = angle_deg[b];
                        float bs = backscatter[b];
                        scan.Add(new point(x, y, z, r, a, bs));
                    }
                }
                queue.Enqueue(new scan(scan));
            }
        }
    }

    /// <summary>
    /// Per-beam points of one scan; null entries are deleted beams.
    /// </summary>
    public class scan
    {
        public List<point> points;
        /// <summary>
        /// Cached by PC.updatestats for the median-intensity graph.
        /// </summary>
        internal float median;

        public scan(List<point> points)
        {
            this.points = points;
        }

        /// <summary>
        /// Upper median of the non-null intensities (index 2 of 4 sorted values), or 0 when the
        /// scan has none.
        /// </summary>
        public float getMedian()
        {
            List<float> s = new List<float>();
            foreach (point p in points)
            {
                if (p != null)
                {
                    s.Add(p.i);
                }
            }
            s.Sort();
            if (s.Count == 0)
            {
                return 0;
            }
            return s[s.Count / 2];
        }
    }

    public class PC
    {
        public List<scan> scans = new List<scan>();
        public int goodpoints = 0;
        public int rejected = 0;
        /// <summary>
        /// Derived from bb, which only updatestats rebuilds.
        /// </summary>
        public EVector3D center => bb.Center;
        public EBoundingBox bb = new EBoundingBox();
        public AdaptiveHistogram histogram = new AdaptiveHistogram();
        /// <summary>
        /// Sentinels until a point is seen; good_i is false when there are no points or all
        /// intensities are equal.
        /// </summary>
        public float imin = float.MaxValue;
        public float imax = float.MinValue;
        public int numUniqueI = 0;
        public float imedian = 0;
        /// <summary>
        /// Combined hash of every point, which the painter compares to detect changed geometry.
        /// </summary>
        public int hash;

        public bool good_i()
        {
            return imin < imax;
        }

        /// <summary>
        /// Recomputes everything from scratch over all scans. imedian becomes NaN when there are no
        /// points, unlike the scan median, which is 0.
        /// </summary>
        internal void updatestats()
        {
            goodpoints = 0;
            rejected = 0;
            bb = new EBoundingBox();
            histogram = new AdaptiveHistogram();
            imin = float.MaxValue;
            imax = float.MinValue;
            List<float> ilist = new List<float>();
            Hash h = new Hash();
            foreach (scan s in scans)
            {
                s.median = s.getMedian();
                foreach (point p in s.points)
                {
                    if (p == null)
                    {
                        rejected++;
                    }
                    else
                    {
                        goodpoints++;
                        histogram.add(p.i);
                        imin = Math.Min(p.i, imin);
                        imax = Math.Max(p.i, imax);
                        bb.Add(p.x, p.y, p.z);
                        ilist.Add(p.i);
                        h.add(p.hash());
                    }
                }
            }
            ilist.Sort();
            imedian = ilist.Count == 0 ? float.NaN : ilist[ilist.Count / 2];
            numUniqueI = ilist.Distinct().Count();
            hash = h.val;
        }

        /// <summary>
        /// Builds a new box on each call and leaves the bb field as it is.
        /// </summary>
        internal EBoundingBox calcbb()
        {
            EBoundingBox ret = new EBoundingBox();
            foreach (scan s in scans)
            {
                foreach (point p in s.points)
                {
                    if (p != null)
                    {
                        ret.Add(p.x, p.y, p.z);
                    }
                }
            }
            return ret;
        }
    }

    /// <summary>
    /// The loader fills r, a and i from range_sec, angle_deg and backscatter.
    /// </summary>
    public class point
    {
        public double x;
        public double y;
        public double z;
        public float r;
        public float a;
        public float i;

        public point(double x, double y, double z, float r, float a, float i)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.r = r;
            this.a = a;
            this.i = i;
        }

        /// <summary>
        /// Hashes all six fields, so any change to a point changes PC.hash.
        /// </summary>
        public int hash()
        {
            Hash h = new Hash();
            h.add(x);
            h.add(y);
            h.add(z);
            h.add(r);
            h.add(a);
            h.add(i);
            return h.val;
        }
    }
}

/*
 * Runs the DTM gap search as a command and publishes its results. onFindGaps shows a settings
 * form, and its OK handler queues a FindGaps command. Execute calls calculateGaps, which builds a
 * cell filter from the "<X" criterion and uses the polygon path in CC or the whole-survey path in
 * DD. Execute then posts done to the main form, and done turns each cluster into a polygon event,
 * recolours the survey by density and exports, offering retries on failure. getSummary and
 * getReportFromClusters format the counts held in Gaps as text.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using NaviModel.CellClusters;
using NaviModel.Event;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using static NaviModel.CellClusters.CellClustering;
using static NaviModel.FindGapsNS.FindGapsExport;
using Alvetro.Common.Utils;


namespace NaviModel.FindGapsNS
{
    public class FindGaps : Command
    {
        /// <summary>
        /// Holds the result of one run. Good cells are those the filter does not mark as cluster
        /// cells, and gap cells lie in clusters that met the size limit. Cells of smaller, dropped
        /// clusters are in neither count, so totalNumCells leaves them out.
        /// </summary>
        public class Gaps
        {
            public List<CellCluster> clusters = new List<CellCluster>();
            public NaviModelBaseDB db;
            public int cellSize;
            public int totalNumCells { get { return totalNumGoodCells + totalNumGapCells; } }
            public int totalNumGapCells;
            public int totalNumGoodCells;

            /// <summary>
            /// Scales a grid position by cellSize with no offset, so the result is relative to the
            /// grid origin; e.g. (4, 7) with 50 cm cells gives (200, 350).
            /// </summary>
            public EVector2D image2en(ImagePos uv)
            {
                double easting = uv.x * cellSize;
                double northing = uv.y * cellSize;
                return new EVector2D(easting, northing);
            }

            /// <summary>
            /// All clusters share one TileCache over depth.map while computing their metadata.
            /// </summary>
            public void calculate_meta(NaviModelBaseDB db)
            {
                TileCache tileCache = new TileCache(db, 32, "depth.map");
                foreach (CellCluster cl in clusters)
                {
                    cl.calculate_meta(tileCache);
                }
            }

        }

        public class Settings : AutoForm.Host
        {
            public ENMSelectable boundary;
            public string clustercellcriteria = "<1";
            private string clustersize = "<1";
            /// <summary>
            /// Parses "&lt;X" from the Cells field to X. Any other text gives 0, which lets every
            /// cluster through the &gt;= size test in CC and DD.
            /// </summary>
            public int numCellsForGap
            {
                get
                {
                    int numCells;
                    if (clustersize.StartsWith("<") && int.TryParse(clustersize.Substring(1), out numCells))
                    {
                        return numCells;
                    }
                    return 0;
                }
            }
            public DBSurvey sur;
            public Event.EventType et;


            /// <summary>
            /// Each picker is given a label getter, a selection action, and a save-key getter and
            /// setter. Both Filter fields are checked by the validators below.
            /// </summary>
            public void ExposeGui(AutoControl.Handler v)
            {
                v.StringButtonsReadOnly("Survey", new[] { "..." },
                    () => ObjectSelector.getLabel(sur),
                    i => ObjectSelector.select<NaviModel.DBSurvey>(ref sur),
                    () => ObjectSelector.getSaveKey(sur),
                    s => ObjectSelector.set<NaviModel.DBSurvey>(s, ref sur));

                v.StringButtonsReadOnly("Event Type", new[] { "..." },
                () => ObjectSelector.getLabel(et),
                i => ObjectSelector.select<Event.EventType>(ref et),
                () => ObjectSelector.getSaveKey(et),
                s => ObjectSelector.set<Event.EventType>(s, ref et));

                v.StringButtonsReadOnly("Boundary", new[] { "..." },
                () => ObjectSelector.getLabel(boundary),
                i => ObjectSelector.selectBoundary(ref boundary),
                () => ObjectSelector.getSaveKey(boundary),
                s => ObjectSelector.set<ENMSelectable>(s, ref boundary));

                v.Section("Filter", false);
                v.String("Value", ref clustercellcriteria, null, true, getError);
                v.String("Cells", ref clustersize, null, true, getClustersizeError);
            }
            /// <summary>
            /// Returns null when the text is "&lt;" followed by an integer, otherwise the message
            /// to show.
            /// </summary>
            private string getError(string g)
            {
                int dummy;
                if (g.StartsWith("<") && int.TryParse(g.Substring(1), out dummy))
                {
                    return null;
                }
                return "Criteria must be of the form <X";
            }

            private string getClustersizeError(string g)
            {
                int dummy;
                if (g.StartsWith("<") && int.TryParse(g.Substring(1), out dummy))
                {
                    return null;
                }
                return "Filter must be of the form <X. Clusters less than X cells in size are not registered.";
            }
        }

        internal static readonly string task = "Identify DTM gap events";
        public Settings settings;
        public Gaps gaps;

        /// <summary>
        /// Stops if the feature is not enabled. Without a survey it falls back to the current one
        /// and only stops when the project has no surveys at all. A still-null survey with surveys
        /// present opens the form so one can be picked there.
        /// </summary>
        public static void onFindGaps(ENMSelectable boundary, DBSurvey sur)
        {
            if (!DataModel.CheckProgramFeature(false, DataModel.programFeatures.EventFindGaps))
            {
                return;
            }
            if (sur == null)
            {
                sur = GlobalSingleton.DataModel.getDbSurvey();
                if (sur == null && GlobalSingleton.DataModel.getSelectables<DBSurvey>().Count == 0)
                {
                    EMessageBox.ShowError("No DTM models in project", task);
                    return;
                }
            }
            Settings dggs = new Settings();
            dggs.boundary = boundary;
            dggs.sur = sur;
            new AutoForm(dggs, task, 400)
            {
                StartPosition = FormStartPosition.CenterScreen
            }.Show(GlobalSingleton.MF, h => onFindGapsOkClick(dggs), null);


        }

        /// <summary>
        /// The boundary may be null here, but a survey is required before the command is queued.
        /// </summary>
        private static void onFindGapsOkClick(Settings settings)
        {
            if (settings.sur == null)
            {
                EMessageBox.ShowError("No DTM model selected", task);
                return;
            }
            FindGaps cmd = new FindGaps(settings);
            GlobalSingleton.CmdManager.AddCommand(cmd);
        }

        /// <summary>
        /// A null boundary gives a null polygon, which sends calculateClusters down the
        /// whole-survey path. done is posted to the main form, so it runs on that thread after the
        /// calculation.
        /// </summary>
        public override void Execute()
        {
            NaviModelBaseDB db = settings.sur.tree.db;
            EPolygon2D polygon = settings.boundary?.getPolylineCollectionBoundary(0.01d);
            gaps = calculateGaps(db, polygon, settings.clustercellcriteria, settings.numCellsForGap, OnProgressChanged);
            GlobalSingleton.MF.BeginInvoke(new GlobalSingleton.simpleDel(done), this);
        }

        public static Gaps calculateGaps(NaviModelBaseDB db, EPolygon2D polygon, string clustercellcriteria, int numCellsForGap, progressCallback cb)
        {
            int totalValidCells = 0;
            SplitProgress sp = new SplitProgress(task, cb);
            // The first tenth of progress is reserved before clustering, and CC and DD then start
            // stages at 0.6, 0.8 and 1.0.
            sp.startStage(0.1);
            Gaps gaps = new Gaps()
            {

                db = db,
                cellSize = db.cellSize,
                clusters = calculateClusters(clustercellcriteria, polygon, sp, db, numCellsForGap, ref totalValidCells),
            };
            // Gap cells are summed from the kept clusters; good cells are the total that CC or DD
            // accumulated while collecting strips.
            gaps.totalNumGapCells = gaps.clusters.Sum(k => k.getNumCells());
            gaps.totalNumGoodCells = totalValidCells;
            gaps.calculate_meta(db);
            return gaps;
        }

        private static List<CellCluster> calculateClusters(string clustercellcriteria, EPolygon2D polygon, SplitProgress sp, NaviModelBaseDB db, int numCellsForGap, ref int totalValidCells)
        {
            // This map id is only used on the polygon path, because DD reads points directly.
            int mapdataid = db.getFileID("count.map", false);
            cellfilter f = createFilter(clustercellcriteria);
            if (polygon != null)
            {
                return CC.createClustersInPolygon(polygon, sp, db, numCellsForGap, ref totalValidCells, mapdataid, f);
            }
            return DD.createClustersNoPolygon(sp, db, numCellsForGap, ref totalValidCells, mapdataid, f);
        }

        private static cellfilter createFilter(string clustercellcriteria)
        {
            int val;
            // Only "<X" produces a filter; any other text returns null.
            if (clustercellcriteria.StartsWith("<") && int.TryParse(clustercellcriteria.Substring(1), out val))
                return new ltfilter(val);
            return null;
        }

        public void done(Object a)
        {
            FindGaps fg = a as FindGaps;
            if (fg == null) return;
            if (fg.gaps.clusters == null)
            {
                EMessageBox.ShowError("Error when finding gaps, never came through to any result", "Find Gaps");
                return;
            }

            Gaps gaps = fg.gaps;
            Settings settings = fg.settings;
            string name = settings.sur.GetLabel() + " - DTM QC";
            createEvents(gaps, name);

            int val;
            // The X used for the cell filter also sets the survey's density colour threshold.
            if (settings.clustercellcriteria.StartsWith("<") && int.TryParse(settings.clustercellcriteria.Substring(1), out val))
            {
                settings.sur.changeToDensityColorMode(val);
            }
            string columnCudeValue = settings.clustercellcriteria;
            int numInClusterValue = settings.numCellsForGap;
            double scale = GlobalUnitScheme.GetXYUnitScale();
            string path = GlobalSingleton.DataModel.ExportPath;
            string res;

            // Export is retried until it succeeds or OK (button 0) is chosen in the error box,
            // which leaves done without showing the summary.
            while (true)
            {
                try
                {
                     res = export_gaps(gaps, name, columnCudeValue, numInClusterValue, scale, path);
                }
                catch (Exception ee)
                {
                    int dr = EMessageBox.Show("Error saving gaps\n" + ee.Message, "Save gaps", "OK|Retry", MessageIcon.Error);
                    if (dr == 0)
                    {
                        return;
                    }
                    else
                    {
                        continue;
                    }
                }
                break;
            }

            // Commas in the returned text are shown as ": ", and button 1 opens the export folder.
            if (EMessageBox.Show(res.Replace(",", ": "), "Gaps", "OK|Open containing folder{folder}") == 1)
            {
                EUtil.OpenFolder(path);
            }
        }
        public FindGaps(Settings settings) : base(task)
        {
            this.settings = settings;
        }

        private EventCollection createEvents(Gaps gaps, string collectionName)
        {
            EventMaker em = new EventMaker(collectionName);
            EventType tp = em.getEventType(settings.et, "Gaps", "Gap");
            em.ec.AddDynamicValue("Annotation", "[Name]");

            // Events are numbered from 1 in cluster order, so the third cluster becomes Gap 3.
            for (int i = 0; i < gaps.clusters.Count; i++)
            {
                PolygonEvent gapevent = createEvent(gaps.clusters[i], i);
                tp.AddChild(gapevent);

                EventCollection.AddNaviModelStaticProperties(gapevent);
            }
            tp.Refresh();
            return em.ec;
        }

        private static PolygonEvent createEvent(CellCluster c, int cc)
        {
            string name = "Gap " + (cc + 1);
            EVector3D location_m = c.getPinPosEN_m();
            // Outline points in metres become centimetre offsets from the pin; e.g. point (105.2,
            // 40.0) m with pin (100, 40) m gives (520, 0, 0).
            List<EVector3D> points = c.getOutline_m().pack().Select(k => new EVector3D(k.x * 100 - location_m.x * 100, k.y * 100 - location_m.y * 100, 0)).ToList();
            PolygonEvent gapevent = new PolygonEvent(name, location_m, points)
            {
                Width = c.width_m,
                Length = c.length_m,
                Area = c.area
            };
            gapevent.AddStaticValue("Cells", c.getNumCells().ToString());
            return gapevent;
        }

        /// <summary>
        /// Builds "key,value" lines. Pass cells are total minus gap cells, which equals
        /// totalNumGoodCells, and cellSize is in cm, so 0.01 turns it into metres before
        /// formatting.
        /// </summary>
        public static string getSummary(Gaps gaps, string name, string layer, string cell_formula, string cluster_removal)
        {
            int passcells = gaps.totalNumCells - gaps.totalNumGapCells;
            int failcells = gaps.totalNumGapCells;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Name," + name);
            sb.AppendLine("Layer," + layer);
            sb.AppendLine("Cell size," + GlobalUnitScheme.GetXYValueText(gaps.cellSize * 0.01d, 2, true));
            sb.AppendLine();
            sb.AppendLine("Total cells," + gaps.totalNumCells);
            sb.AppendLine("Pass cells (count)," + passcells);
            sb.AppendLine("Pass cells (percentage)," + percentage(passcells, gaps.totalNumCells));
            sb.AppendLine("Fail cells (count)," + failcells);
            sb.AppendLine("Fail cells (percentage)," + percentage(failcells, gaps.totalNumCells));
            sb.AppendLine("Total events," + gaps.clusters.Count);
            sb.AppendLine();
            sb.AppendLine("Filter values," + cell_formula);
            sb.AppendLine("Filter cells," + cluster_removal);
            return sb.ToString();
        }

        private static string percentage(double a, double b)
        {
            // A zero total yields "NA" instead of dividing; otherwise e.g. 25 of 200 gives "12.50
            // %", formatted in invariant culture.
            if (b == 0) return "NA";
            return ((100 * a / b).ToString("F2", System.Globalization.CultureInfo.InvariantCulture)) + " %";
        }

        public static string getReportFromClusters(Gaps gaps)
        {
            // Bucket i holds clusters with at least treshold[i] cells and fewer than
            // treshold[i+1]; the last bucket has no upper bound.
            int[] treshold = new int[] { 1, 2, 3, 4, 5, 10, 20, 50, 100, 200, 500, 1000 };
            int[] distrib = new int[treshold.Length];

            for (int i = 0; i < gaps.clusters.Count; i++)
            {
                int numCells = gaps.clusters[i].getNumCells();
                int j = treshold.Length - 1;
                // Scans down to the largest threshold not above numCells; e.g. 7 cells stops at 5
                // and is counted in the 5-9 bucket.
                for (; j >= 0; j--)
                {
                    if (numCells >= treshold[j])
                    {
                        break;
                    }
                }
                distrib[j]++;
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Total cells: " + gaps.totalNumCells);
            sb.AppendLine();
           sb.AppendLine("Pass cells: " + gaps.totalNumGoodCells + " (" + (100.0 * gaps.totalNumGoodCells / gaps.totalNumCells).ToString("F2") + "%)");
            sb.AppendLine("Fail cells: " + gaps.totalNumGapCells + " (" + (100.0 * gaps.totalNumGapCells / gaps.totalNumCells).ToString("F2") + "%)");
            sb.AppendLine();
            sb.AppendLine("Total gaps: " + gaps.clusters.Count);
            sb.AppendLine();
            for (int i = 0; i < distrib.Length; i++)
            {
                if (i == distrib.Length - 1)
                {
                    sb.AppendLine(treshold[i] + " or more cells: " + distrib[i]);
                }
                else
                {
                    // A bucket covering a single size is labelled with one number, e.g. "1 cells",
                    // otherwise with a range such as "5-9 cells".
                    int tmin = treshold[i]; int tmax = treshold[i + 1] - 1;
                    if (tmin == tmax) sb.AppendLine(treshold[i] + " cells: " + distrib[i]);
                    else sb.AppendLine(treshold[i] + "-" + (treshold[i + 1] - 1) + " cells: " + distrib[i]);
                }
            }
            return sb.ToString();
        }
    }

}

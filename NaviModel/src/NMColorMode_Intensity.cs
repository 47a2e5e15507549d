/*
 * Colours sidescan tiles by intensity through a ColMode_IntensityDisplayer. The property grid
 * edits the displayer's filter, layer and combine method, while the palette range lives in the
 * ColorModeIntensity model. A docked gain panel shows the displayer's live histogram, and OnEvent
 * writes dragged cursor positions back into minI and maxI. Statistics run as a background command:
 * onCalculateStatistics asks for an area, onStatisticsSettingsOkClick queues
 * wCalculateAdjustmentLevels, and that builds one head filter per sidescan head and posts the
 * resulting GainMapFilter to calculateAdjustmentsFinished on the UI thread. The palette range can
 * also be fitted from percentiles of the live histogram or of stored tiles.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.ColorModes;
using Alvetro.Common.MGeometry;
using CaltaTec;
using System;
using System.Collections.Generic;
using Alvetro.Common.ESerializer;
using SelroNor;
using static Alvetro.Utils.EventSender;
using WeifenLuo.WinFormsUI.Docking;
using Alvetro.Common.BasicStructure;
using Alvetro.Utils;
using System.Windows.Forms;
using Alvetro.Common.Model.ColorModes;
using Alvetro.Common.Utils;

namespace NaviModel
{
    public partial class NMColorMode_Intensity : NMColorMode, Listener
    {
        /// <summary>
        /// Typed view of the base model; the cast relies on the constructor having replaced it with
        /// a ColorModeIntensity.
        /// </summary>
        public ColorModeIntensity EModel
        {
            get { return (ColorModeIntensity)base.EModel; }
            set { base.EModel = value; }
        }

        public new static string s_GetTypeName() { return "COLORMODE_INTENSITY"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        private ColMode_IntensityDisplayer displayer;
        private List<string> surveyList = new List<string>();
        private IntensityGainForm gf;

        public NMColorMode_Intensity()
        {
            // Copies the id and revision of the base model so the replacement keeps its identity;
            // the defaults 0, 1000 and fade on match the defaults in Serialize.
            EModel = new ColorModeIntensity
            {
                Id = base.EModel.Id,
                RevisionNumber = base.EModel.RevisionNumber,
                Name = "Intensity",
                minI = 0,
                maxI = 1000,
                fade = true
            };
            // The displayer gets this same model instance, so later changes to minI, maxI or fade
            // reach it without copying.
            displayer = new ColMode_IntensityDisplayer(EModel);
        }

        public override Alvetro.Common.DTM.Maps.ColorMapDisplayer getDisplayer()
        {
            return displayer;
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // Keys and defaults here stay paired with the constructor defaults, so entries missing
            // from saved data read back as the same starting state.
            ser.SerializeBool(delegate { return EModel.fade; }, delegate(bool n) { EModel.fade = n; }, "Fade", true);
            ser.SerializeInt(delegate { return EModel.minI; }, (n) => EModel.minI = n, "Min", 0);
            ser.SerializeInt(delegate { return EModel.maxI; }, (n) => EModel.maxI = n, "Max", 1000);
        }

        public override string getTouchInfoForColorValue(double colorValue)
        {
            // The value 1e300 yields no touch info; any other value is shown as the filter name,
            // an equals sign and two decimals, e.g. 3.14159 gives filter=3.14, and a null filter
            // leaves just =3.14.
            if (colorValue == 1e300)
                return null;

            string identification = displayer.currentFilter?.ToString();
            return identification + "=" + colorValue.ToString("F2");
        }

        public override bool getRange(ref string title, ref double from, ref double to, ref bool fade)
        {
            from = EModel.minI;
            to = EModel.maxI;
            title = displayer.currentFilter.ToString();
            return true;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addBool("Fade Colors", EModel, "fade", "");
            dgc.addInt("Min", EModel, "minI", "", 1, "Intensity level where the palette starts");
            dgc.addInt("Max", EModel, "maxI", "", 1, "Intensity level where the palette ends");
            // The layer choice appears only when the displayer has more than one layer, since with
            // one there is nothing to pick.
            if (displayer.LayerNumbers.Count > 1)
            {
                dynamicEntry de = dgc.addList("Layer", displayer, "_HeadString", displayer.LayerNumbers, "Select which layer to visualize.");
                de.onChanged += SetLayerNumber;
            }
            {
                dynamicEntry de = dgc.addList("Filter mode", displayer, "currentFilter", displayer.colorFilters, "Methods to filter or scale the intensity values. ");
                // Changing the filter clears the live histogram, so it is rebuilt from values
                // under the new filter.
                de.onChanged += this.ClearStatMap;
            }
            dgc.addList("Combine method", displayer, "currentRangeFilter", displayer.weightFilters,
                "Method to combine overlapping cells from different blocks.");
            dynamicEntry de2 = (dynamicEntry) dgc.addBool("Fill Void", displayer, "_bFillVoid", "Fill void areas based on neighbours value.");
            // The fill-void choice is remembered under the useScalingIntensity key each time it
            // changes.
            de2.onChanged += () => Alvetro.Utils.Recent.setBool("useScalingIntensity", displayer._bFillVoid);

            GetDynamicGrid_Colors(dgc);
        }
        /// <summary>
        /// Maps the chosen layer string to a head number one below its list position: index 0 gives
        /// -1, index 1 gives 0, and a string not found gives -2.
        /// </summary>
        void SetLayerNumber()
        {
            int index = displayer.LayerNumbers.FindIndex(a => a == displayer._HeadString);
            displayer._nHeadNumber = index - 1;
        }
        void ClearStatMap()
        {
            displayer.resetLiveHistogram();
        }

        /// <summary>
        /// Write-only hooks that set one end of the palette range and redraw at once.
        /// </summary>
        public int robotmini
        {
            set { EModel.minI = value; Refresh(); }
        }

        public int robotmaxi
        {
            set { EModel.maxI = value; Refresh(); }
        }

        public override void OnPropertyChanged(ref int index)
        {
            base.OnPropertyChanged(ref index);
        }

        public override void GetContextMenu(ActionEater m)
        {
            m.add("Gain Panel", onGainPanel);
        }

        private void onGainPanel()
        {
            // The panel is built once and kept, so the histogram listener is added only once and
            // later calls just show it again.
            if (gf == null)
            {
                gf = new IntensityGainForm(this);
                gf.histogramControlResultingIntensity.SetHistogram(displayer.resultingIntensityHistogram);
                gf.histogramControlResultingIntensity.realtimeRefresh = true;
                gf.histogramControlResultingIntensity.sender.addListener(this);
                MainForm.setDocking(gf, DockState.DockBottom);
                // Passing null fills only the gain method list and leaves the head filter list as
                // it is.
                updateGainPanel(null);
            }
            gf.Show(GlobalSingleton.MF.DockPanel);
        }

        /// <summary>
        /// Receives events from the gain panel histogram; for RangeChanged the args are two
        /// doubles, minimum then maximum, truncated to int, e.g. 412.9 becomes 412.
        /// </summary>
        public void OnEvent(string name, object args)
        {
            switch (name)
            {
                case "RangeChanged":

                    var newValue = args as Double[];

                    // The cursor not being dragged comes as NaN and keeps its value.
                    if (!double.IsNaN(newValue[0])) EModel.minI = (int)newValue[0];
                    if (!double.IsNaN(newValue[1])) EModel.maxI = (int)newValue[1];
                    break;
            }
        }

        public override bool OnTimer(TimerArguments args)
        {
            if (displayer == null) return false;

            Histogram hr = displayer.resultingIntensityHistogram;
            return false;
        }

        private void resetDTM()
        {
            // Only survey trees currently coloured by this very displayer are reset; trees using
            // another intensity displayer are left alone.
            foreach (var surv in GetDataModel().getSelectables<DBSurvey>())
            {
                var tree = surv.tree;
                if (tree != null && tree.m_currentColor != null && tree.m_currentColor is ColMode_IntensityDisplayer)
                {
                    if (tree.m_currentColor == displayer)
                        tree.Reset(GlobalSingleton.glp, false);
                }
            }
            Refresh();
        }

        protected override void setPaletteRange(double v1, double v2)
        {
            EModel.minI = (int)v1;
            EModel.maxI = (int)v2;
        }

        protected override string getDefaultPaletteName()
        {
            return "GreyScale";
        }

        /// <summary>
        /// The survey lookup is repeated when OK is pressed, so a survey that is gone by then
        /// simply ends the run.
        /// </summary>
        internal void onCalculateStatistics()
        {
            if (GetDataModel().getDbSurvey("Calculate Intensity Statistics")==null)
                return;

            new SelroNor.AutoForm(new CalculateStatisticsSettings(), "Calculate Intensity Statistics", 300, false)
                .Show(GlobalSingleton.MF, onStatisticsSettingsOkClick, null);
        }

        /// <summary>
        /// Holds the area choice for the statistics form; a null boundary means the whole DTM.
        /// </summary>
        class CalculateStatisticsSettings : AutoForm.Host
        {
            public static int nextAreaNumber = 1;
            public  ENMSelectable boundary;
            public void ExposeGui(AutoControl.Handler v)
            {
                v.StringButtonsReadOnly("Statistics Area", new string[] { "..." }, () =>
                {
                    return boundary == null ? "<ENTIRE DTM>" : boundary.GetLabel();
                }, i => ObjectSelector.selectBoundary(ref boundary));
            }
        }

        private void onStatisticsSettingsOkClick(AutoForm.Host settings)
        {
            var surv = GetDataModel().getDbSurvey("Calculate Intensity Statistics");
            if (surv == null) return;

            CalculateStatisticsSettings css = settings as CalculateStatisticsSettings;
            List<int[]> maps = null; 
            EPolygon2D poly = null; 
            string polyLabel = "Entire DTM";
            // With a boundary the tiles are the level 32 tiles touching its polygon; without one,
            // every level 32 tile is taken.
            if (css.boundary != null)
            {
                poly = css.boundary.getPolylineCollectionBoundary(0.01);
                polyLabel = css.boundary.GetLabel();
                maps = surv.tree.db.getMapsInBoundary(poly, 32);
            }
            else
                maps = surv.tree.db.getAllMapsAtLevel(32);

            // The argument order surv, maps, poly, polyLabel, finish callback must match the
            // unpacking at the start of wCalculateAdjustmentLevels.
            GlobalSingleton.CmdManager.Add("Adjustment Levels", 
                wCalculateAdjustmentLevels, 
                new object[] { surv, maps, poly, polyLabel, new GlobalSingleton.simpleDel(calculateAdjustmentsFinished) });
        }

        /// <summary>
        /// Runs as a queued command with progress reporting. For each sidescan head it pairs every
        /// intensity file with its A and R files, makes two passes over the tiles and adds one head
        /// filter to the result. When a finish callback was given, the result is posted to the UI
        /// thread together with the survey. A head with no intensity file adds nothing.
        /// </summary>
        public static void wCalculateAdjustmentLevels(object obj, progressCallback cb)
        {
            int i = 0;
            var ci = (obj as object[]);
            var surv = (obj as object[])[i++] as DBSurvey;
            var maps = ci[i++] as List<int[]>;
            var poly = ci[i++] as EPolygon2D;
            var polyLabel = ci[i++] as string;
            GlobalSingleton.simpleDel cbfinished = ci[i++] as GlobalSingleton.simpleDel;
            DTMTileInfo ti = new DTMTileInfo();
            var tree = DBSurvey.getTree(surv);
            if (tree == null) return;
            var allFilenames = tree.db.getFileNames();

            GainMapFilter gmm = new GainMapFilter();

            // Heads 0 to 9 use their digit as the file suffix, e.g. .sidescanI3, and pass 10
            // covers files ending in plain .sidescanI.
            for (int sonarCount = 0; sonarCount < 11; sonarCount++)
            {
                List<int> fileidi = new List<int>();
                List<int> fileida = new List<int>();
                List<int> fileidr = new List<int>();

                foreach (var fn in allFilenames)
                {
                    var appendix = sonarCount == 10 ? "" : sonarCount.ToString();
                    if (fn.EndsWith(".sidescanI" + appendix))
                    {
                        var baseName = fn;
                        // The A and R names come from swapping the suffix letter, so the three ID
                        // lists stay index-aligned: entry j of each belongs to the same source.
                        var fa = baseName.Replace(".sidescanI" + appendix, ".sidescanA" + appendix);
                        var fr = baseName.Replace(".sidescanI" + appendix, ".sidescanR" + appendix);

                        fileidi.Add(tree.db.getFileID(baseName));
                        fileida.Add(tree.db.getFileID(fa));
                        fileidr.Add(tree.db.getFileID(fr));
                    }
                }
                if (fileidi.Count == 0)
                    continue;

                if (maps == null)
                    maps = getStatisticsMaps(tree, fileidi);

                int cellsize = tree.db.cellSize;
                var mapsize = tree.db.m_mapInfo.mapsize;
                EBoundingBox bb = null;

                Histogram minHg = new Histogram();
                Histogram maxHg = new Histogram();
                Histogram hg = new Histogram();
                double progress = 0;
                // Both passes go over the same tiles, so progress runs from 0 to maps.Count * 2
                // across the two.
                double progressTotal = maps.Count * 2;
                for (int i1 = 0; i1 < maps.Count; i1++)
                {
                    int[] mi = maps[i1];
                    ti.tX = mi[0];
                    ti.tY = mi[1];
                    ti.level = mi[2];

                    progress++;
                    cb(progress / progressTotal, "Collect Statistics");

                    bool insidePoly = false;
                    if (poly != null)
                    {
                        bb = tree.db.getMapBoundingBox(mi);
                        // Per-cell polygon tests are done only for tiles whose bounding box
                        // touches the polygon.
                        insidePoly = poly.Touch(bb);
                    }

                    for (int j = 0; j < fileidi.Count; j++)
                    {
                        ti.mapID = fileidi[j];
                        var mapi = tree.db.loadMap(ti);
                        // A tile is used only when all three maps load; if any one is missing,
                        // that source is skipped for this tile.
                        if (mapi == null) continue;

                        ti.mapID = fileida[j];
                        var mapa = tree.db.loadMap(ti);
                        if (mapa == null) continue;

                        ti.mapID = fileidr[j];
                        var mapr = tree.db.loadMap(ti);
                        if (mapr == null)
                            continue;

                        // Tiles are square, so the side follows from the cell count, e.g. 4096
                        // values give 64 per side.
                        mapsize = (int)Math.Sqrt(mapi.Length);

                        int k = 0;
                        for (int y = 0; y < mapsize; y++)
                        {
                            for (int x = 0; x < mapsize; x++)
                            {
                                var i01 = mapi[k++];
                                // int.MinValue marks a void cell; the matching A and R cells are
                                // skipped with it.
                                if (i01 == int.MinValue) continue;

                                if (insidePoly)
                                {
                                    // Cell centre in ground units, e.g. x 3, cellsize 2 and xmin
                                    // 100 give 107.
                                    int xmeter = (int)((x + 0.5) * cellsize + bb.xmin);
                                    int ymeter = (int)((y + 0.5) * cellsize + bb.ymin);
                                    if (!poly.Contains(xmeter, ymeter))
                                        continue;
                                }

                                // Integer division by 1000, e.g. 2750 becomes 2; mapa is read at k
                                // - 1 because k has already moved past the intensity cell.
                                var v11 = mapa[k - 1] / 1000;
                                var v12 = mapr[k - 1];
                                minHg.add(i01);
                                maxHg.add(v11);
                                hg.add(v12);
                            }
                        }
                    }

                }
                // The first pass only fills the histograms that shape the filter; the second pass
                // feeds every sample into it before createScaleMap builds the scale map.
                var ff = new GainMapFilter(polyLabel, maxHg, hg, minHg);
                for (int i1 = 0; i1 < maps.Count; i1++)
                {
                    int[] mi = maps[i1];
                    ti.tX = mi[0];
                    ti.tY = mi[1];
                    ti.level = mi[2];
                    progress++;
                    cb(progress / progressTotal, "Collect Statistics");

                    bool insidePoly = false;
                    if (poly != null)
                    {
                        bb = tree.db.getMapBoundingBox(mi);
                        insidePoly = poly.Touch(bb);
                    }

                    for (int j = 0; j < fileidi.Count; j++)
                    {
                        ti.mapID = fileidi[j];
                        var mapi = tree.db.loadMap(ti);
                        if (mapi == null) continue;

                        ti.mapID = fileida[j];
                        var mapa = tree.db.loadMap(ti);
                        if (mapa == null) continue;

                        ti.mapID = fileidr[j];
                        var mapr = tree.db.loadMap(ti);
                        if (mapr == null) continue;

                        int k = 0;
                        for (int y = 0; y < mapsize; y++)
                        {
                            for (int x = 0; x < mapsize; x++)
                            {
                                var i01 = mapi[k++];
                                if (i01 == int.MinValue) continue;

                                if (insidePoly)
                                {
                                    int xmeter = (int)(x * cellsize + bb.xmin);
                                    int ymeter = (int)(y * cellsize + bb.ymin);
                                    if (!poly.Contains(xmeter, ymeter))
                                        continue;
                                }

                                var v11 = mapa[k - 1] / 1000;
                                var v12 = mapr[k - 1];
                                ff.add(v11, v12, i01);
                            }
                        }
                    }

                }
                ff.createScaleMap(cb);
                gmm.headFilters.Add(ff);
            }

            // BeginInvoke runs the callback on the main form's thread with one argument, the pair
            // of the combined filter and the survey.
            if (cbfinished != null)
                GlobalSingleton.MF.BeginInvoke(cbfinished, new object[] { new object[] {gmm, surv} });
        }

        /// <summary>
        /// Chooses the tile set for the first intensity file. Levels 10 to 32 are tried in order,
        /// and the first level with more than 200 tiles wins; failing that, level 32's list is
        /// returned however small it is.
        /// </summary>
        static List<int[]> getStatisticsMaps(DBTree tree, List<int> fileidi)
        {
            if (fileidi == null || fileidi.Count == 0)
                return new List<int[]>();

            int fileid0 = fileidi[0];
            for (int sz = 10; sz <= 32; sz++)
            {
                var maps = tree.db.getAllMaps(fileid0, sz);

                if (sz == 32)
                    return maps;

                if (maps.Count > 200)
                    return maps;
            }
            return new List<int[]>();
        }
        /// <summary>
        /// Unpacks the pair posted by wCalculateAdjustmentLevels. A result with no head filters is
        /// dropped; otherwise it becomes a selectable filter and, if the gain panel is open, is
        /// listed there and made current.
        /// </summary>
        private void calculateAdjustmentsFinished(object obj)
        {
            int i = 0;
            object[] a = obj as object[];
            var gainmapmodel = (obj as object[])[i++] as GainMapFilter;
            var surv = a[i++];

            var gainmaps = gainmapmodel.headFilters;
            if (gainmaps.Count == 0) return;

            displayer.colorFilters.Add(gainmapmodel);

            if (gf != null && gainmaps.Count > 0)
            {
                updateGainPanel(gainmaps);
                selectGainMap(gainmapmodel);
            }
        }

        /// <summary>
        /// Fills the gain panel: the gain methods the displayer offers, the one in use selected, and
        /// the head filters of a new statistics run when gainmaps is given.
        /// </summary>
        private void updateGainPanel(List<GainMapFilter> gainmaps)
        {
            gf.gainMethodCombo.Items.Clear();
            gf.gainMethodCombo.Items.AddRange(displayer.colorFilters.ToArray());
            gf.gainMethodCombo.SelectedItem = displayer.currentFilter;
            if (gainmaps == null) return;
            gf.headFilterList.Items.Clear();
            gf.headFilterList.Items.AddRange(gainmaps.ToArray());
        }

        /// <summary>
        /// Clears the live histogram, then resets every survey tree drawn by this displayer so the
        /// histogram fills again.
        /// </summary>
        internal void onResetLiveHistogram()
        {
            displayer.resetLiveHistogram();
            resetDTM();
        }

        /// <summary>
        /// Sets the palette to the 1% and 99% points of the live histogram. If either lookup
        /// returns int.MinValue there is no data and the range stays as it is. The panel cursors
        /// are updated only when the panel exists.
        /// </summary>
        internal void onAutoPalette()
        {
            if (displayer == null) return;
            if (displayer.resultingIntensityHistogram == null) return;
            int palfrom = displayer.resultingIntensityHistogram.getMedian(0.01);
            int palto = displayer.resultingIntensityHistogram.getMedian(0.99);
            if (palfrom == int.MinValue || palto == int.MinValue )
                return;
            EModel.minI = palfrom;
            EModel.maxI = palto;
            if (gf == null) return;
            gf.histogramControlResultingIntensity.setCursorRange(palfrom, palto);
            gf.histogramControlResultingIntensity.onZoomAll();
        }

        /// <summary>
        /// Writes to the gain panel combo, so the panel must be open. Picking the filter already in
        /// use does nothing; any other choice resets the live histogram and the trees.
        /// </summary>
        internal void selectGainMap(ColorFilter gm)
        {
            if (displayer.currentFilter == gm)
                return;
            displayer.currentFilter = gm;
            gf.gainMethodCombo.SelectedItem = gm;
            onResetLiveHistogram();
        }

        /// <summary>
        /// Fits the palette to stored data. For each file whose name contains .sidescanI, it reads
        /// the first level from 20 to 32 with more than four tiles, or level 32 if none qualifies.
        /// All non-void cells go into one histogram, and the range becomes its 5% and 95% points;
        /// with no cells the range is unchanged.
        /// </summary>
        public override void fitPaletteToData(Alvetro.Common.DTM.NaviModelBaseDB db)
        {
            var allfiles = db.getFileNames();
            Histogram hg = new Histogram();

            DTMTileInfo ti = new DTMTileInfo();

            foreach (var iFile in allfiles)
            {
                if (iFile.Contains(".sidescanI"))
                {
                    List<int[]> maps = null;
                    int fileid = db.getFileID(iFile, false);
                    ti.mapID = fileid;
                    for (int i = 20; i <= 32; i++)
                    {
                        maps = db.getAllMaps(fileid, i);
                        if (maps.Count > 4) break;
                    }

                    foreach (var m in maps)
                    {
                        ti.tX = m[0];
                        ti.tY = m[1];
                        ti.level = m[2];
                        int[] arr = db.loadMap(ti);
                        if (arr != null)
                        {
                            foreach (var i in arr)
                            {
                                if (i == int.MinValue) continue;
                                hg.add(i);
                            }
                        }
                    }
                }
            }
            if (hg.numValues() > 0)
            {
                EModel.minI = hg.getMedian(0.05);
                EModel.maxI = hg.getMedian(0.95);
            }
        }
    }
}

/*
 * Three project-tree managers for survey, TIN and track models, each passing its save-folder name
 * to the base class and reporting its own type name. SurveysManager adds context-menu and keyboard
 * commands for exports, DTM creation and survey visibility. Long exports are queued as commands on
 * GlobalSingleton.CmdManager rather than run directly. The manager also keeps the data model's
 * current survey in step with the tree: new children become current, and a timer hook moves the
 * current survey to a visible child when it is hidden and no commands are queued.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SelroNor;
using Alvetro.DBIO;
using Alvetro.Utils;
using Alvetro.DBIO.Filtering;
using System.IO;
using Alvetro.Common.Utils;
using NaviModel.ProjectTree;
using Alvetro.Common.MGeometry;
using static SelroNor.AutoControl;
using static Alvetro.DBIO.IndexDTMWindow;
using System.Linq;
using Alvetro.Common.DTM;

namespace NaviModel.ProjectTree
{
    public class SurveysManager : ProjectTreeManager
    {
        public static string savefolder = "DTMs";
        public static string fileExtension = ".db";
        
        /// <summary>
        /// Resolves the DTMs subfolder through the data model, creating it by default.
        /// </summary>
        public static string GetFolderPath(bool create = true)
        {
            return GlobalSingleton.DataModel.GetProjectFolder(SurveysManager.savefolder, create);
        }

        /// <summary>
        /// Hides the base class's static type-name method with "new", so each manager class reports
        /// its own tag.
        /// </summary>
        public static new string s_GetTypeName()
        {
            return "SURVEYS";
        }

        public override string GetTypeName()
        {
            return SurveysManager.s_GetTypeName();
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("DTM calculation...");
            items.Add("Export georeferenced images...");
            items.Add("Export ESRI grids...");
            items.Add("Export Mega fau...");
            // Added after the four plain items, so it is index 4 in OnContextMenuCommand's local
            // numbering.
            addItem("Invert visibility", "I", null, items);
        }

        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);

            // Shows the number of child surveys next to the tree node.
            tni.sequenceMessage = m_Children.Count.ToString();
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            // The base consumes its own menu entries and returns the index relative to the items
            // added here. Example: if it returns 2, the first two checks fail and decrement nIndex
            // to 0, so the third item, ESRI grids, runs. The value returned is the input minus 5,
            // which stays negative once an item has matched.
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0) onCreateDifferenceModel();
            if (nIndex-- == 0) onExportGeoreferencedImages();
            if (nIndex-- == 0) onExportEsriGrids();
            if (nIndex-- == 0) onExportMegaFau();
            if (nIndex-- == 0) onInvertVisibility();
            return nIndex;
        }

        void onExportMegaFau()
        {
            string header = "Export mega fau";
            // The returned value is the button position: 0 is Separate, 1 is Merge to one and 2 is
            // Cancel.
            int option = EMessageBox.Show("How to organize the fau's?", header, "Separate|Merge to one|Cancel");

            if (option == 2)
                return;

            var selected = getSelectablesFromUser<DBSurvey>(header);
            if (selected == null) return;

            var mfs = AutoForm.getFromUser<FauExport.MegaFauSettings>(header);
            if (mfs == null) return;

            if (option == 0)
            {
                foreach (var proj in selected)
                {
                    // Database, cell size and file name are read before queuing, so each queued
                    // command works on its own survey's values.
                    NaviModelBaseDB db = proj.tree.db;
                    double cellsize = mfs.cellsize_m;
                    var fn = mfs.fn.getFn(proj, ".fau");
                    GlobalSingleton.CmdManager.Add("Mega fau export", (_, cb) =>
                    {
                        FauExport.exportMegaFau(db, cellsize, fn, cb);
                    });
                }
            }
            if (option == 1)
            {
                // In merge mode every selected survey's database goes into one export, named after
                // this manager rather than after any one survey.
                var vdb = selected.Select(k => k.tree.db).ToList();

                double cellsize = mfs.cellsize_m;
                var fn = mfs.fn.getFn(this, ".fau");
                GlobalSingleton.CmdManager.Add("Mega fau export", (_, cb) =>
                {
                    mergefau(vdb, cellsize, fn, cb);
                });
            }
        }

        static void mergefau(List<NaviModelBaseDB> vdb, double cellsize, string fn, progressCallback cb)
        {
            var res = FauExport.exportMegaFau(vdb, cellsize, fn, cb);

            // The completion handler receives the export result through MF_BeginInvoke instead of
            // being called inline by the queued command.
            GlobalSingleton.MF_BeginInvoke(() => FauExport.onMegaFauDone(fn, res));
        }

        void onExportGeoreferencedImages()
        {
            var list = getSelectables<DBSurvey>(true);
            SaveGeoreferencedImages.onSaveGeoreferencesImages(list);
        }

        void onExportEsriGrids()
        {
            var list = getSelectables<DBSurvey>(true);
            AscExport.DbAscExport.onExportAsc(list);
        }

        void onCreateDifferenceModel()
        {
            var dp = GetDataModel();
            dp.onCreateDifferenceModel();
        }

        public SurveysManager()
            : base(SurveysManager.savefolder)
        {
        }

        void onInvertVisibility()
        {
            var list = getSelectables<BaseSurvey>();
            // Toggles each selected survey on its own, so a mixed selection swaps which ones are
            // shown.
            foreach (BaseSurvey b in list)
                b.m_bVisible = !b.m_bVisible;

            GlobalSingleton.updateAllViews();
        }

        public override bool OnKeyDown(KeyEventArgs e)
        {
            // KeyData also carries modifier keys, so these shortcuts match only the bare I, N and
            // P keys. The key is passed on to the base in every case, and the base's result is
            // returned.
            if (e.KeyData == Keys.I)
                onInvertVisibility();
            else if (e.KeyData == Keys.N)
                onCycleVisibility(1);
            else if (e.KeyData == Keys.P)
                onCycleVisibility(-1);
            return base.OnKeyDown(e);
        }

        void onCycleVisibility(int direction)
        {
            // Cycling needs at least two children to move between.
            if (m_Children.Count < 2)
                return;

            int visibleCount;

            int currentIndex = getVisibleIndex(out visibleCount);

            // With zero or several visible models the user may start anyway. Forward starts from
            // the last index and backward from 0, so the index passed on is Count or -1.
            // Out-of-range values can also arise in the normal case, so setVisibleSurvey's
            // handling of them decides the result.
            if (visibleCount != 1)
            {
                int option = EMessageBox.Show("Cycling visibility requires one, and only one, visible model. You have " + visibleCount + " visible model(s).",
                    "Cycle Visibility",
                    "Start Cycling|Cancel", MessageIcon.Warning);

                if (option == 1)
                    return;

                if (direction > 0)
                    currentIndex = m_Children.Count - 1;

                if (direction < 0)
                    currentIndex = 0;
            }


            setVisibleSurvey(currentIndex + direction);
        }

        public override void AddChild(ESelectable sel)
        {
            base.AddChild(sel);
            // Each added child becomes the data model's current survey; a non-survey child is
            // passed as null by the "as" cast.
            GetDataModel().SetSurvey(sel as BaseSurvey);
        }

        /// <summary>
        /// Dialog host for batch DTM creation. Settings are loaded from DtmSettings.ini when it is
        /// built, and createSeparateModels writes them back after the dialog is confirmed.
        /// </summary>
        class MultipleDTMOptions : AutoForm.Host
        {
            FolderUI ef = new FolderUI(DBSurveyFactory.getSpecialFolders(true, false));

            public string folder { get { return ef.getFolder(); } }

            public DtmSettings dtmsettings = new DtmSettings();

            public bool addModels;

            public MultipleDTMOptions()
            {
                ESettingsFile.LoadLocal("DtmSettings.ini", new DtmSettingsIni(dtmsettings));
            }

            public void ExposeGui(Handler v)
            {
                ef.ExposeGui(v);
                // Cell sizes below 0.01 are flagged with an error message.
                v.DoubleWithXYUnit("Cell Size", ref dtmsettings.cellSize_m, 1, dtmsettings.cellSize_m >= 0.01 ? null : "Cell size must be larger than 0");
                v.Button("Surfaces...", onDtm);

                v.Check("Add to project", ref addModels, false, true, true);
            }

            void onDtm()
            {
                IndexDTMWindow.onDtmSettings(dtmsettings);
            }
        }

        /// <summary>
        /// Builds one new DBSurvey per input file in the chosen folder. Each model is named after
        /// its source file and made unique by getUniqueFilename. The DTM settings, import options
        /// and scan filters come from two dialogs, and cancelling either one stops the process
        /// before any model is created.
        /// </summary>
        public void createSeparateModels(List<string> vSurveyFiles)
        {
            MultipleDTMOptions mdo = new MultipleDTMOptions();

            AutoForm af = new AutoForm(mdo, "Create Models", 300, true, null, null, 600);

            if (!af.ShowDialog(GlobalSingleton.MF)) return;

            ESettingsFile.SaveLocal("DtmSettings.ini", new DtmSettingsIni(mdo.dtmsettings));

            try
            {
                // Folder creation errors are shown and abort the batch before any model is
                // created.
                Directory.CreateDirectory(mdo.folder);
            }
            catch (Exception e)
            {
                EMessageBox.ShowError(e.Message, "Error");
                return;
            }

            var action = new OptionsAction();
            var fo = new FilterOption();
            fo.load();

            AutoForm afo = new AutoForm(new AppendSettings(new List<OptionAction>() { fo, action }), "Append", 300, false, null, null, 600);
            if (!afo.ShowDialog(GlobalSingleton.MF)) return;
            // Filters are saved only after the append dialog is confirmed.
            fo.save();
            ImportOptions o = action.options;
            List<ScanFilterBase> filters = fo.filters;

            for (int i = 0; i < vSurveyFiles.Count; i++)
            {
                string name = getFileNameFromFile(vSurveyFiles[i]);
                var file = mdo.folder + "\\" + name + ".db";
                DBSurvey dbs = DBSurveyFactory.InitNew(EUtil.getUniqueFilename(file), mdo.dtmsettings.cellSize_cm, mdo.dtmsettings.intensityCellSize_cm, mdo.dtmsettings.surfaces);
                if (dbs != null)
                {
                    List<string> sfiles = new List<string>();
                    sfiles.Add(vSurveyFiles[i]);
                    // Each model loads only its own source file.
                    dbs.LoadFiles(sfiles, o, filters, null);
                    if (mdo.addModels)
                        AddChild(dbs);
                }
            }
            Refresh();
        }
        string getFileNameFromFile(string fn)
        {
            try
            {
                if (fn.StartsWith("naviedit://"))
                {
                    var r = NEDBAccess.openBlock(fn, false);
                    return ((NaviEditEntry)r).name;
                }
                return Path.GetFileNameWithoutExtension(fn);
            }
            catch (Exception e)
            {
                GlobalSingleton.LogError("Couldn't get filename for file " + fn + ". " + e.Message);
            }
            return null;
        }
        

        /// <summary>
        /// Children can be removed only while the command queue is empty, which prevents removal
        /// during queued exports.
        /// </summary>
        public override bool CanRemoveChild(ESelectable selectedObject)
        {
            return GlobalSingleton.CmdManager.queueSize() == 0;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            DBSurvey.GetMultiProperties(dgc, this);
        }

        public override bool OnTimer(int ticks)
        {
            // Runs fixActive on every timer tick but returns the base's change flag unchanged.
            bool changed = base.OnTimer(ticks);
            fixActive();
            return changed;
        }

        /// <summary>
        /// If the current survey is hidden and no commands are queued, the first visible child
        /// becomes current. If there is no current survey, or no child is visible, nothing changes.
        /// </summary>
        void fixActive()
        {
            BaseSurvey s = GetDataModel().getSurvey(null);
            if (s == null)
                return;

            if (s.m_bVisible)
                return;
            
            if (ECmdManager.GlobalManager.queueSize() > 0)
                return;

            foreach (var child in m_Children)
            {
                BaseSurvey c = child as BaseSurvey;
                if (c != null && c.m_bVisible)
                {
                    GetDataModel().SetSurvey(c);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Manages TIN models stored under TINs with a .tin extension and adds grid exports for the
    /// selected TINs.
    /// </summary>
    public class TinManager : ProjectTreeManager
    {
        public static string s_GetTypeName()
        {
            return "TinModels";
        }

        public override string GetTypeName()
        {
            return TinManager.s_GetTypeName();
        }

        /// <summary>
        /// saveFolder is declared lower in the class, but static fields are initialized before any
        /// instance constructor runs.
        /// </summary>
        public TinManager() : base(TinManager.saveFolder) { }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            ContextWrap c = new ContextWrap(this, items);
            c.add("Export grids...", onExportGrids);
            c.add("Export ESRI grids...", onExportEsriGrids);
        }

        void onExportEsriGrids()
        {
            var list = getSelectables<TinSurvey>(true);
            AscExport.TinAscExport.onExportAsc(list);
        }

        /// <summary>
        /// Export-grid options. ii is the radio index into q, so index 1 selects geographic output.
        /// </summary>
        class ss : AutoForm.Host
        {
            public string folder;
            public double cellsize_m;

            static string[] q = new string[] { "Grid", "Geographic" };
            int ii;
            public bool geographic { get { return ii == 1; } }

            public Alvetro.MGeodesy.SimpleGeodesy geodesy;

            public void ExposeGui(Handler v)
            {
                v.Folder("Target folder", ref folder);
                v.DoubleWithXYUnit("Cell size", ref cellsize_m);
                v.Radio("Output", ref ii, q);
            }
        }

        void onExportGrids()
        {
            ss s = AutoForm.getFromUser<ss>("Export grids");
            if (s == null) return;
            // The geodesy is fetched once and shared by every queued export, along with the same
            // options object.
            s.geodesy = GlobalSingleton.DataModel.GetGeodesy();
            foreach (TinSurvey ts in getSelectables<TinSurvey>())
            {
                GlobalSingleton.CmdManager.Add("Export Grid", (o, cb) =>
                {
                    gg(ts, s, cb);
                });
            }
        }

        /// <summary>
        /// Writes one .xyz file per TIN, named after the model, into the target folder. It logs an
        /// error and stops if the file cannot be created. The cell size goes down in whole
        /// centimetres; for example, 1.234 m becomes 123.4, which rounds to 123.
        /// </summary>
        void gg(TinSurvey ts, ss s, progressCallback cb)
        {
            string fn = Path.Combine(s.folder, ts.EModel.Name + ".xyz");
            StreamWriter sw = EFile.writeFile(fn);
            if (sw == null)
            {
                GlobalSingleton.LogError("Couldn't create file " + fn);
                return;
            }

            string csmsg = EUtil.FormatWithXYUnit(s.cellsize_m);

            ts.CalculateGridAndWriteToFile(sw, (int)Math.Round(s.cellsize_m * 100), s.geographic, s.geodesy, "Export grid " + csmsg, GlobalUnitScheme.instance, cb);
        }

        public static string saveFolder = "TINs";
        public static string fileExtension = ".tin";
    }

    /// <summary>
    /// Manages track models stored under Tracks with an .etr extension, adding only its type name
    /// to the base behaviour.
    /// </summary>
    public class TrackManager : ProjectTreeManager
    {
        public static string savefolder = "Tracks";
        public static string fileExtension = ".etr";

        public static new string s_GetTypeName()
        {
            return "Tracks";
        }

        public override string GetTypeName()
        {
            return TrackManager.s_GetTypeName();
        }

        public TrackManager() : base(TrackManager.savefolder) { }
    }


}

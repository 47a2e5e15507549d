/*
 * Collects tidal graph curves from a graph painter into exportable containers, and lets the user
 * choose which curves to export and which NaviEdit folder receives them. The full constructor
 * connects to the NaviEdit database and stores the painter and time settings. It then fills three
 * parallel per-port lists of names, selection flags and positions. Finally it turns each painter
 * line into a TideExportContainer that takes the position of the port at the same index. ExposeGui
 * binds the selection flags and the folder choice to the form. Callers then read
 * TidesToExportList, GetSelectedTidalGraphsIndexList and the selected folder ID and name.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.AutoControl;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NaviModel.Tide
{
    public class TideExporterNaviEditAutoForm : SelroNor.AutoForm.Host
    {
        private List<String> tidalGraphNameList;
        private List<bool> tidalGraphNameSelectedList;
        private List<EVector2D> tidalGraphPosList;
        private NEDBAccess nedbAccess;
        private NEDBAccess.loadTree neTree;
        private String selectedNEFolderName = String.Empty;
        private int selectedNEFolderID = -1;
        private Alvetro.Utils.GraphPainter painter;
        private bool tidalGraphUseUtcTime = true;
        private TideHelper.UtcAndLocalTimeHelper utcAndLocalTimeHelper;
        private List<TideHelper.TideExportContainer> tidesToExportList = new List<TideHelper.TideExportContainer>();

        /// <summary>
        /// Puts every field in its empty state: no database access, no tree, folder ID -1 for
        /// nothing chosen, and UTC time by default; the full constructor chains here first.
        /// </summary>
        public TideExporterNaviEditAutoForm()
        {
            this.tidalGraphNameList = new List<String>();
            this.tidalGraphNameSelectedList = new List<bool>();
            this.tidalGraphPosList = new List<EVector2D>();
            this.nedbAccess = null;
            this.neTree = null;
            this.selectedNEFolderName = String.Empty;
            this.selectedNEFolderID = -1;
            this.painter = null;
            this.tidalGraphUseUtcTime = true;
            this.utcAndLocalTimeHelper = null;
            this.tidesToExportList = new List<TideHelper.TideExportContainer>();
        }

        public TideExporterNaviEditAutoForm(List<PortList> portList, Alvetro.Utils.GraphPainter painter, bool tidalGraphUseUtcTime, TideHelper.UtcAndLocalTimeHelper utcAndLocalTimeHelper)
            : this()
        {
            // If the NaviEdit connection fails, an empty tree is used so the folder selection form
            // can still open, NaviEditDbAccess stays null, and the error is logged instead of
            // thrown.
            try
            {
                NEDBAccess.DbLogin dbLogin = NEDBAccess.GetNaviEditCurrentDbLogin();
                NaviEditFolder fol = NEDBAccess.rootFolder(dbLogin.SQLServerName, dbLogin.SQLDataBase);
                this.neTree = NEDBAccess.loadEverything(fol.db);
                this.nedbAccess = fol.db;
            }
            catch (NEDBAccessException e)
            {
                this.neTree = new NEDBAccess.loadTree();
                this.nedbAccess = null;
                GlobalSingleton.LogError("Unable to write back tidal data as no connection to the NaviEdit database can be established. " + e.Message);
            }

            this.tidalGraphUseUtcTime = tidalGraphUseUtcTime;
            this.utcAndLocalTimeHelper = utcAndLocalTimeHelper;
            this.painter = painter;


            // Port lists must be filled before containers are generated, because each painter line
            // reads its position from tidalGraphPosList at its own index.
            InitializePortInfoAndSelections(portList);

            GenerateTideDataContainers();
        }

        /// <summary>
        /// Null when the database connection failed in the constructor.
        /// </summary>
        public NEDBAccess NaviEditDbAccess
        {
            get { return nedbAccess; }
        }
        String GetTimeInfoLabel()
        {
            return painter.XLabel;
        }

        /// <summary>
        /// Stays -1 until a folder is chosen in the selection dialog.
        /// </summary>
        public int GetSelectedFolderID
        {
            get
            {
                return selectedNEFolderID;
            }
        }

        public String GetSelectedFolderName
        {
            get
            {
                return selectedNEFolderName;
            }
        }

        public List<TideHelper.TideExportContainer> TidesToExportList
        {
            get
            {
                return tidesToExportList;
            }
        }

        void GenerateTideDataContainers()
        {
            // With no lines the export list stays empty.
            if (this.painter.lines.Count <= 0)
                return;

            double min = -1e300;
            double max = 1e300;

            // The painter's line list is locked while it is read, so code that also locks on it
            // cannot change it during the loop.
            lock (this.painter.lines)
            {
                int lineIndex = 0;
                foreach (Alvetro.Utils.GraphPainter.GraphLine x in this.painter.lines)
                {
                    TideHelper.TideExportContainer tideObj = new TideHelper.TideExportContainer(x.Name, tidalGraphPosList[lineIndex], this.utcAndLocalTimeHelper, tidalGraphUseUtcTime);
                    // X values are seconds counted from the date time formatter's offset; for
                    // example a point with x = 90 becomes the offset time plus 90 seconds, and its
                    // y is stored as the tide value.
                    DateTime xt = ((Alvetro.Utils.GraphPainter.dateTimeNumberFormatter)painter.xNumberFormat).off;

                    foreach (EVector2D y in x.pts)
                    {
                        // Points whose x lies outside plus or minus 1e300 are skipped.
                        if (y.x < min || y.x > max)
                            continue;
                        DateTime dtm = DateTime.MinValue;
                        // If AddSeconds throws because the result falls outside the DateTime
                        // range, the point is still added with DateTime.MinValue as its time.
                        try
                        {
                            dtm = xt.AddSeconds(y.x);
                        }
                        catch
                        {
                        }
                        tideObj.Add(dtm, y.y);
                    }
                    this.tidesToExportList.Add(tideObj);
                    lineIndex++;
                }
            }
        }

        public void ExposeGui(Handler v)
        {
            v.CheckBoxes("Tidal curves to export", ref tidalGraphNameSelectedList, tidalGraphNameList);
            // Shows N.A. until a folder ID above -1 has been chosen; this read-only text is
            // rebuilt on each exposure.
            string folder = GetFullFolderSelectedString();
            v.String("Selected NaviEdit folder: ", ref folder, null, false, null, true);
            // The dialog lists the tree loaded in the constructor; the stored name and ID change
            // only when it closes with OK.
            v.Button("Select NaviEdit folder...", () =>
            {
                NaviEditFolderSelectionForm sel = new NaviEditFolderSelectionForm(neTree);
                if (sel.ShowDialog(GlobalSingleton.MF) == DialogResult.OK)
                {
                    this.selectedNEFolderName = sel.SelectedFolderName;
                    this.selectedNEFolderID = sel.SelectedFolderId;
                }
            });
            string timemodestr = GetTimeInfoLabel();
            v.String("Time mode: ", ref timemodestr, null, false, null, true);

        }

        String GetFullFolderSelectedString()
        {
            String ff = "N.A.";
            if (this.selectedNEFolderID > -1)
            {
                ff = this.selectedNEFolderName;
            }
            return ff;
        }

        /// <summary>
        /// Clears and rebuilds the three parallel lists so that index i in each refers to the same
        /// port; every port starts selected, and its position is taken as easting, northing.
        /// </summary>
        public void InitializePortInfoAndSelections(List<PortList> portList)
        {
            this.tidalGraphNameSelectedList.Clear();
            this.tidalGraphNameList.Clear();
            this.tidalGraphPosList.Clear();

            foreach (PortList g in portList)
            {
                this.tidalGraphNameSelectedList.Add(true);
                this.tidalGraphNameList.Add(g.Name);
                this.tidalGraphPosList.Add(new EVector2D(g.Easting, g.Northing));
            }
        }

        /// <summary>
        /// Returns the indices whose check box is set; for example flags true, false, true give 0
        /// and 2.
        /// </summary>
        public List<int> GetSelectedTidalGraphsIndexList()
        {
            List<int> indexList = new List<int>();
            int idx = 0;
            foreach (bool selected in this.tidalGraphNameSelectedList)
            {
                if (selected)
                    indexList.Add(idx);
                idx++;
            }
            return indexList;
        }
    }
}

/*
 * Shows computed tidal height curves for one or more ports in a dockable graph window and exports
 * them. The list constructor builds one graph line per port through onShowGraph.
 * UpdateTidalGraphLine fills each line from the port's tide calculator over a window starting at
 * _offsetTime, with x values in seconds after the offset held by the painter's
 * dateTimeNumberFormatter. The graph's context menu adds items that change the time window
 * (CFinishedOK), show minimum, maximum and average statistics, and export to CSV, PDF or a
 * NaviEdit SQL database. Window length, resolution and the UTC/local mode are read from and
 * written back to Recent settings, and every port uses the first port's UTC offset.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using static Alvetro.Utils.GraphPainter;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using static NaviModel.Tide.TideHelper;


//________________________________________________________________________________________________
//________________________________________________________________________________________________
namespace NaviModel.Tide
{
    //____________________________________________________________________________________________
    //____________________________________________________________________________________________
    /// <summary>
    /// View for tidal graphs
    /// </summary>
    public class TideDataView : EDockForm
    {
        /// <summary>
        /// Ports shown in this view; the list constructor needs at least one, since the first entry
        /// supplies the UTC offset.
        /// </summary>
        private System.Collections.Generic.List<PortList> _tideMainCl;
        /// <summary>
        /// Converts between UTC and the first port's local time; the list constructor replaces it
        /// once that offset is known.
        /// </summary>
        UtcAndLocalTimeHelper utcAndLocalTimeHelper;
        /// <summary>
        /// Start of the computed tide window, in UTC or local time depending on the stored time
        /// mode; set in onShowGraph and replaced by CFinishedOK when the user picks a date.
        /// </summary>
        public System.DateTime _offsetTime;
        private System.ComponentModel.IContainer components;

        public static string s_GetPersistString()
        {
            return typeof(TideDataView).ToString();
        }

        /// <summary>
        /// Created by InitializeComponent, so it is null until that call in the list constructor.
        /// </summary>
        public GraphPainterControl tideGraphPainterControl;
        /// <summary>
        /// Window length, sample spacing and UTC/local mode start from Recent settings (defaults 7
        /// days, 15 minutes, UTC). CFinishedOK writes them back, so a new view opens with the last
        /// choice.
        /// </summary>
        int tidalGraphTimeSpan_days = Recent.getInt("TideGraphWindowDays", 7);
        int tidalGraphTimeResolution_min = Recent.getInt("TideGraphWindowResolutionMins", 15);
        bool tidalGraphUseUtcTime = Recent.getBool("TideGraphWindowTimeMode", true);
        /// <summary>
        /// Pairs each graph line with its port, so a changed time window can recompute every line
        /// from its port's calculator.
        /// </summary>
        List<Tuple<GraphLines1D, PortList>> graph1DTidelines = new List<Tuple<GraphLines1D, PortList>>();
        /// <summary>
        /// Shared by the axis formatter, the statistics text, the time-window dialog and the
        /// default CSV time format; always applied with the invariant culture here.
        /// </summary>
        private static string DateTimeFormat = "yyyy/MM/dd HH:mm:ss";

        /// <summary>
        /// This form leaves the helper without a port offset; the list constructor chains here and
        /// then replaces it.
        /// </summary>
        public TideDataView()
        {
            utcAndLocalTimeHelper = new UtcAndLocalTimeHelper();
        }

        /// <summary>
        /// Names the view (its window caption and the name it is docked under).
        /// </summary>
        public void SetName(string name)
        {
            Name = name;
            Text = name;
        }

        public TideDataView(List<PortList> tideMain) : this()
        {
            // First() throws on an empty list; the first port's offset is then used for all ports
            // in this view.
            var ps = tideMain.First();
            TimeSpan utcOffset = ps.UTCTimeOffset_hours;
            utcAndLocalTimeHelper = new UtcAndLocalTimeHelper(utcOffset);

            _tideMainCl = tideMain;
            // Creates tideGraphPainterControl, so it must run before the control is configured
            // below.
            InitializeComponent();
            this.Icon = Alvetro.Utils.Properties.Resources.bulletListIcon;
            tideGraphPainterControl.allowExport = false; // there is a context menu item for exporting now
            tideGraphPainterControl.customContextMenu += Tide_customContextMenu;
            tideGraphPainterControl.allowTraceLine = true;
            // onShowGraph calls UpdateTidalGraphAxis, which replaces this formatter with one based
            // on UtcTime before any line is drawn.
            tideGraphPainterControl.painter.xNumberFormat = new dateTimeNumberFormatter(utcAndLocalTimeHelper.LocalTime, DateTimeFormat);
            // Runs last, once the painter and formatter exist, to add and fill one line per port.
            onShowGraph();
        }


        /// <summary>
        /// Appends this view's items to the graph's context menu; each item opens a dialog or
        /// prompt whose handler does the actual work.
        /// </summary>
        private void Tide_customContextMenu(ToolStripItemCollection c)
        {
            c.Add(new ToolStripSeparator());
            c.Add("Set time window...", null, delegate
            {
                // The dialog gets the display format and the first port's UTC offset in hours;
                // CFinishedOK applies the chosen window on OK.
                TideTimeSelectionAutoForm i = new TideTimeSelectionAutoForm(DateTimeFormat, utcAndLocalTimeHelper.UtcOffsetTotalHours);
                AutoForm a = new AutoForm(i, "Set time window");
                a.SetHelpUrl(DataModel.GetHelpFile(), "Tide_TidalGraphsTimeWindow.htm");
                a.HideResetButton();
                a.onOkClick = (x) => { CFinishedOK(i); };
                a.ShowDialog(GlobalSingleton.MF);
            });

            c.Add("Show tide statistics...", null, delegate
            {
                ShowStatistics();
            });

            c.Add(new ToolStripSeparator());
            // Export of the content of the tidal graphs
            c.Add("Export tides to CSV...", null, delegate
            {
                // The CSV export first asks for the time-column format; AxisFinishedOK then asks
                // for the range and the file.
                XAxisTimeFormateSelection i = new XAxisTimeFormateSelection();
                AutoForm a = new AutoForm(i, "Select tide time axis format");
                a.HideResetButton();
                a.onOkClick = (x) => { AxisFinishedOK(i); };
                a.ShowDialog(GlobalSingleton.MF);
            });

            // Export of the content of the tidal graphs
            c.Add("Export tides as PDF report...", null, delegate
            {
                // The returned index follows the order of the button labels: 0 graph and table, 1
                // table only, 2 graph only, and 3 (Cancel) matches no branch, so nothing is
                // exported.
                int exportResult = EMessageBox.Show("Select content of pdf", "Select content", "Export Graph And Table|Export Table|Export Graph|Cancel");

                if (exportResult == 0)
                {
                    CreatePDF(tideGraphPainterControl, true, true);
                }
                else if (exportResult == 1)
                {
                    CreatePDF(tideGraphPainterControl, true, false);
                }
                else if (exportResult == 2)
                {
                    CreatePDF(tideGraphPainterControl, false, true);
                }
            });

            c.Add("Export tides to NaviEdit...", null, delegate
            {
                // The licence check runs before any database lookup; without the feature the
                // failure is logged and shown, and nothing is exported.
                if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.ConnectToNaviEdit))
                {
                    var props = "NaviEdit Connection Error: Unable to export tidal information to NaviEdit due to invalid licence.";
                    GlobalSingleton.LogError(props);
                    EMessageBox.ShowError(props, "NaviEdit Connection Error");
                    return;
                }

                ExportTidalInformationToNaviEdit();
            });
        }

        private void ExportTidalInformationToNaviEdit()
        {
            // A NaviEditRoot must be selectable in the data model, otherwise no exporter dialog is
            // shown.
            var root = GlobalSingleton.DataModel.getSelectable<NaviEditRoot>();
            if (root == null)
            {
                EMessageBox.ShowError("Unable to write tidal information to NaviEdit. No database connection exists.", "NaviEdit Connection Error");
                return;
            }

            // The exporter receives all ports, the painter, the current time mode and the time
            // helper, and exposes the TidesToExportList that the OK handler indexes into.
            TideExporterNaviEditAutoForm tidalExporter = new TideExporterNaviEditAutoForm(_tideMainCl, tideGraphPainterControl.painter, tidalGraphUseUtcTime, utcAndLocalTimeHelper);

            AutoForm a = new AutoForm(tidalExporter, "NaviEdit Tidal Export", 400, false);
            a.HideResetButton();
            a.onOkClick = (x) => { DoNaviEditTidalExport(tidalExporter); };
            // OnClosing validates the chosen folder before the dialog may close.
            a.onClosing = OnClosing;

            a.ShowDialog(GlobalSingleton.MF);
        }

        /// <summary>
        /// Cancels the close while the selected folder id is zero or negative, keeping the dialog
        /// open behind an error message.
        /// </summary>
        void OnClosing(AutoForm.Host h, CancelEventArgs e)
        {
            var tidalExporter = (TideExporterNaviEditAutoForm)h;

            if (tidalExporter.GetSelectedFolderID <= 0)
            {
                EMessageBox.ShowError("Please select a valid NaviEdit folder for export.", "Export Error");
                e.Cancel = true;
            }
        }


        /// <summary>
        /// Writes each selected graph as its own block. A failure for one graph is logged and
        /// shown, and the loop then goes on with the next, so one export can raise several message
        /// boxes.
        /// </summary>
        void DoNaviEditTidalExport(TideExporterNaviEditAutoForm tidalExporter)
        {
            // export the selected tidal graphs
            int folderId = tidalExporter.GetSelectedFolderID;

            // Indices are positions in TidesToExportList.
            List<int> selectedIndexList = tidalExporter.GetSelectedTidalGraphsIndexList();
            List<TideExportContainer> tidesToExportList = tidalExporter.TidesToExportList;
            foreach (int index in selectedIndexList)
            {
                TideExportContainer container = tidesToExportList[index];

                string message;
                // export
                if (WriteTideProfileToNaviEditDatabase(folderId, container, tidalExporter.NaviEditDbAccess, out message))
                {
                    var success = "Successfully exporting tide profile " + container.Name + " to NaviEdit (Folder " + tidalExporter.GetSelectedFolderName + ").";
                    GlobalSingleton.LogMessage(success);
                    EMessageBox.Show(success, "Tide successfully exported to NaviEdit");
                }
                else
                {
                    var error = "Error exporting tide profile " + container.Name + " to NaviEdit (Folder " + tidalExporter.GetSelectedFolderName + "). " + message;
                    GlobalSingleton.LogError(error);
                    EMessageBox.ShowError(error, "Error exporting tide to NaviEdit");
                }
            }
        }

        /// Description: Insert a new block in the NaviEdt database and a list of corresponding TIDE records (one optional block per selected graph)
        // NaviEdit Documentation 'Data tables' for more detailed description on the database structure.
        // No correction for time and geolocation is done.
        private bool WriteTideProfileToNaviEditDatabase(int folderId, TideExportContainer container, NEDBAccess neDbAccess, out string messageStr)
        {
            messageStr = string.Empty;
            // Without a connection object nothing is attempted, and false is returned together
            // with a message.
            if (neDbAccess == null)
            {
                messageStr = "No database connection exist. Unable to write back tidal information.";
                return false;
            }

            // connect to the Database
            SqlConnection conn = neDbAccess.GetConnection();

            // test for duplicates
            SqlCommand cmd = new SqlCommand("SELECT ID FROM Block WHERE FolderID=@folderID AND Name=@name", conn);
            // Any existing block with the same name in the target folder aborts the export; this
            // lookup runs before the transaction is opened.
            cmd.Parameters.AddWithValue("@folderID", folderId);
            cmd.Parameters.AddWithValue("@name", container.Name);
            List<int> idList = new List<int>();
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                    idList.Add((int)reader[0]);
            }
            if (idList.Count > 0)
            {
                messageStr = "Unable to add tidal data. Block " + container.Name + " does already exist in selected folder. Delete block manually from NaviEdit JobPlanner prior to export.";
                return false;
            }

            // Stays -1 unless the block insert returns an id; the tide-phase error message reports
            // it.
            int newBlockId = -1;

            ////////////////////////////////////////////////////////////////////////////
            // Create a new block
            StringBuilder sb = new StringBuilder();
            sb.Append("INSERT INTO Block ");
            sb.Append("(FolderID,Name,BlockType,StartTime,StartTimeMs,FileName,FlagsData,FlagsReading,MinEasting,MaxEasting,MinNorthing,MaxNorthing,");
            sb.Append("MinKP,MaxKP,MinFix,MaxFix,Duration,NumberOfValues,EstimatedSize,TideZoffset,TideXreference,TideYreference,FileData,");
            sb.Append("UTCStartTime,LastEditTime,LastEditApp,Revision,Status,BatchJobStatus,OpenedByUser,OpenedByWorkstation,OpenedByApp)");
            // OUTPUT INSERTED.ID makes the insert return the new block id, which ExecuteScalar
            // reads below.
            sb.AppendLine("output INSERTED.ID VALUES ");
            sb.Append("(@folderID,@name,@blockType,@startTime,@startTimeMs,@fileName,@flagsData,@flagsReading,@minEasting,@maxEasting,@minNorthing,@maxNorthing,");
            sb.Append("@minKP,@maxKP,@minFix,@maxFix,@duration,@numberOfValues,@estimatedSize,@tideZoffset,@tideXreference,@tideYreference,@fileData,");
            sb.Append("@uTCStartTime,@lastEditTime,@lastEditApp,@revision,@status,@batchJobStatus,@openedByUser,@openedByWorkstation,@openedByApp)");

            // transaction start      
            SqlTransaction transaction = conn.BeginTransaction("BlockTransaction");
            try
            {
                SqlCommand comm = new SqlCommand(sb.ToString(), conn);
                comm.Transaction = transaction;
                comm.Parameters.AddWithValue("@folderID", folderId);
                comm.Parameters.Add("@name", SqlDbType.VarChar, 252).Value = container.Name.ToString();
                comm.Parameters.AddWithValue("@blockType", NEDBAccess.blockTypes.TIDE);

                // EDIT: in NaviEdit all times are stored without reference to UTC time. Therefore the value should be preserved
                var firstTidalEntry = container.GetTidalData().First().time;
                DateTime startTime = firstTidalEntry;
                // Worked example for local data: StartTimeLocal 14:00 and StartTimeUtc 12:00
                // differ by 2 h, so a first sample at 08:00 is written as 08:00 to StartTime and
                // 06:00 to UTCStartTime.
                DateTime utcStartTime = startTime;
                // The start time is stored unchanged. Only the UTC column is converted, and only
                // when the samples are in the port's local time: the port's UTC offset is taken off.
                if (!container.TidalDataInUtc)
                    utcStartTime = startTime - (container.StartTimeLocal - container.StartTimeUtc);

                comm.Parameters.Add("@startTime", SqlDbType.DateTime).Value = startTime;
                comm.Parameters.AddWithValue("@startTimeMs", 0);
                comm.Parameters.Add("@fileName", SqlDbType.VarChar, 255).Value = "NaviModel.Export";
                comm.Parameters.AddWithValue("@flagsData", (int)NEDBAccess.blockFlags.TIDE_DATA);
                comm.Parameters.AddWithValue("@flagsReading", (int)NEDBAccess.blockFlags.NO_BLOCK_FLAGS);

                // The block is a single point: the minimum and maximum easting and northing all
                // take the container position.
                comm.Parameters.AddWithValue("@MinEasting", container.Position.x);
                comm.Parameters.AddWithValue("@maxEasting", container.Position.x);
                comm.Parameters.AddWithValue("@minNorthing", container.Position.y);
                comm.Parameters.AddWithValue("@maxNorthing", container.Position.y);

                comm.Parameters.AddWithValue("@minKP", float.MaxValue); //not used for a tide block
                comm.Parameters.AddWithValue("@maxKP", float.MinValue); //not used for a tide block
                comm.Parameters.AddWithValue("@minFix", int.MaxValue); //not used for a tide block
                comm.Parameters.AddWithValue("@maxFix", int.MinValue); //not used for a tide block

                // duration
                var lastTidalEntry = container.GetTidalData().Last().time;
                // Whole seconds between the first and the last sample, rounded by Convert.ToInt32;
                // seven days of samples gives 604800.
                int duration = Convert.ToInt32((lastTidalEntry - firstTidalEntry).TotalSeconds); // equal to time of last tidal entry

                comm.Parameters.AddWithValue("@duration", duration);
                // Sample count, matching the number of Tide rows inserted below.
                comm.Parameters.AddWithValue("@numberOfValues", container.GetTidalData().Count);
                comm.Parameters.AddWithValue("@estimatedSize", 0); // this parameter has no meaning for a tidal block
                comm.Parameters.AddWithValue("@tideZoffset", 0); // Tidal data is naturally seperated from the tidal block and must therefore be included in the calculation of spatialdata (z-postion)
                comm.Parameters.AddWithValue("@tideXreference", container.Position.x);
                comm.Parameters.AddWithValue("@tideYreference", container.Position.y);

                // No file payload is stored for a tide block; the samples go to the Tide table
                // instead.
                comm.Parameters.Add("@fileData", SqlDbType.Image).Value = DBNull.Value;

                comm.Parameters.AddWithValue("@uTCStartTime", utcStartTime);
                comm.Parameters.AddWithValue("@lastEditTime", DBNull.Value);
                comm.Parameters.Add("@lastEditApp", SqlDbType.VarChar, 32).Value = DBNull.Value;
                comm.Parameters.AddWithValue("@revision", 0);

                comm.Parameters.AddWithValue("@status", 0);
                comm.Parameters.AddWithValue("@batchJobStatus", 0);

                comm.Parameters.Add("@openedByUser", SqlDbType.VarChar, 64).Value = DBNull.Value;
                comm.Parameters.Add("@openedByWorkstation", SqlDbType.VarChar, 64).Value = DBNull.Value;
                comm.Parameters.Add("@openedByApp", SqlDbType.VarChar, 32).Value = DBNull.Value;

                // An exception from this insert or the cast rolls back before any tide row exists.
                newBlockId = (int)comm.ExecuteScalar();
                // The block row is committed together with the tide rows below, so a failure in
                // the second phase leaves no block in the folder.
            }
            catch (Exception exc)
            {
                transaction.Rollback("BlockTransaction");
                messageStr = "Unable to write tide block to NaviEdit. " + exc.Message;
                return false;
            }

            ////////////////////////////////////////////////////////////////////////////
            // Insert the tidal data          
            try
            {
                // Sample times are stored as whole seconds after the first sample, e.g. 15-minute
                // samples become 0, 900, 1800.
                DateTime firstTidalTime = container.GetTidalData().First().time;
                int count = 0;
                foreach (var dataItem in container.GetTidalData())
                {
                    // BaseTime
                    var dateTime = dataItem.time;
                    int relativeTime = Convert.ToInt32(dateTime.Subtract(firstTidalTime).TotalSeconds);

                    sb.Clear();
                    sb.Append("INSERT INTO Tide ");
                    sb.Append("(BlockID,Time,Tide)");
                    sb.Append("VALUES ");
                    sb.Append("(@blockID,@time,@tide)");

                    SqlCommand comm = new SqlCommand(sb.ToString(), conn);
                    comm.Transaction = transaction;

                    comm.Parameters.AddWithValue("@blockID", newBlockId);
                    comm.Parameters.AddWithValue("@time", relativeTime);
                    comm.Parameters.AddWithValue("@tide", dataItem.value);

                    // One parameterised INSERT per sample, all inside the same transaction.
                    comm.ExecuteScalar();
                    count++;
                }
                // Commits the block and the tide rows together after the last sample.
                transaction.Commit();
            }
            catch (Exception exc)
            {
                transaction.Rollback();
                // The message carries the block id from the first phase so the log shows which
                // insert failed.
                messageStr = "Unable to write tide data for NaviEdit Block ID=" + newBlockId.ToString() + ". " + exc.Message;
                return false;
            }

            messageStr = "";
            return true;
        }


        /// <summary>
        /// Builds the graph: sets the axis labels and formatter, chooses the window start, then
        /// adds and fills one line per port before repainting. Called once, from the list
        /// constructor.
        /// </summary>
        private void onShowGraph()
        {
            // Setup graphs for tides
            UpdateTidalGraphAxis();

            // The window start follows the time mode stored in Recent, which also initialised
            // tidalGraphUseUtcTime, so both agree at construction.
            _offsetTime = utcAndLocalTimeHelper.UtcTime;
            if (Recent.getBool("TideGraphWindowTimeMode", true) == false)
            {
                _offsetTime = utcAndLocalTimeHelper.LocalTime;
            }


            foreach (PortList p in _tideMainCl)
            {
                // Each port gets a line named and coloured after it and registered in
                // graph1DTidelines; its calculator's mean sea level and LAT are then set from the
                // port before the curve is computed.
                GraphLines1D graphLine = tideGraphPainterControl.AddLine();
                graphLine.Name = p.Name;
                graphLine.color = p.m_MarkerColor;
                graph1DTidelines.Add(new Tuple<GraphLines1D, PortList>(graphLine, p));

                // Override reference to LAT
                p.calc.meanSealevel = p.MeanSeaLevel;
                p.calc.LAT = p.LAT;

                // set line data
                UpdateTidalGraphLine(graphLine, p.calc);
            }

            tideGraphPainterControl.Update();
        }

        private void UpdateTidalGraphAxis()
        {
            // Labels and formatter for the current mode. Example: local mode with a +2 h offset
            // gives 'Local Time (UTC+2) '; the format '+#;-#;0' writes a signed whole number and 0
            // as '0'.
            double offset = tidalGraphUseUtcTime ? 0 : utcAndLocalTimeHelper.UtcOffsetTotalHours;
            string gmtStr = offset.ToString("+#;-#;" + 0, CultureInfo.InvariantCulture);
            tideGraphPainterControl.painter.XLabel = tidalGraphUseUtcTime ? "UTC Time " : "Local Time (UTC" + gmtStr + ") ";
            // Uses the current Z unit short name, the same unit the heights are scaled to in
            // UpdateTidalGraphLine.
            tideGraphPainterControl.painter.YLabel = "Tidal Height [" + GlobalUnitScheme.GetZUnitShortName() + "]";
            tideGraphPainterControl.painter.xNumberFormat = new dateTimeNumberFormatter(utcAndLocalTimeHelper.UtcTime, DateTimeFormat);

        }

        /// <summary>
        /// Recomputes one line: returns quietly for a null line, otherwise asks the calculator for
        /// points over the window and replaces the line's contents.
        /// </summary>
        public void UpdateTidalGraphLine(GraphLines1D tideGraphLine, TideCalculator calc)
        {
            if (tideGraphLine == null)
                return;

            // UTC time needed for calculation of tidal curve
            DateTime currentTimeUTC = utcAndLocalTimeHelper.UtcTime;
            if (Recent.getBool("TideGraphWindowTimeMode", true) == false)
            {
                currentTimeUTC = utcAndLocalTimeHelper.LocalTime;
            }

            TimeSpan timeSpan = _offsetTime - currentTimeUTC;

            double timeOffsetInHours = tidalGraphUseUtcTime ? 0 : utcAndLocalTimeHelper.UtcOffsetTotalHours;
            // Example: in local mode with a +2 h offset and _offsetTime 48 h after the reference
            // time, shift is 50 h and localTimeShiftHours is -2; in UTC mode the port offset drops
            // out and shift is 48 h.
            double timeOffset = timeSpan.TotalHours + timeOffsetInHours;

            List<EVector2D> l = calc.CalculateTidesAdm(_offsetTime, tidalGraphTimeSpan_days, tidalGraphTimeResolution_min, shift: timeOffset, localTimeShiftHours: (timeOffsetInHours * -1));

            // Convert height data according to selected unit
            double heightScaleFactor = GlobalUnitScheme.GetZUnitScale();
            // Heights are scaled in place to the display Z unit before the line is filled.
            foreach (EVector2D eVector2D in l)
            {
                eVector2D.y *= heightScaleFactor;
            }

            // Clearing first makes repeated calls replace the points rather than append to them.
            tideGraphLine.clear();
            tideGraphLine.addRange(l);
        }

        /// <summary>
        /// Builds a text report of the average, minimum and maximum per graph line and shows it in
        /// a read-only editor that can save it to a file.
        /// </summary>
        private void ShowStatistics()
        {
            StringBuilder statistics = new StringBuilder();
            // Walks the painter's lines under a lock on the list, as the PDF and CSV exports also
            // do.
            lock (tideGraphPainterControl.painter.lines)
            {
                foreach (GraphLine graphLine in tideGraphPainterControl.painter.lines)
                {
                    double LAT;
                    string LATTimeStr;
                    double HAT;
                    string HATTimeStr;
                    double MSL;

                    bool valid = CalculateTidalStatistics(graphLine, out LAT, out LATTimeStr, out HAT, out HATTimeStr, out MSL);
                    // A line without points adds only the blank separator, not its name.
                    if (valid)
                    {
                        statistics.AppendLine(graphLine.Name);
                        statistics.AppendLine(
                            string.Format("\n{0}\t{1}", "Average:", MSL.FormatWithZUnit(useShortUnit: true))
                        );
                        statistics.AppendLine(
                            string.Format("\n{0}\t{1}\t( {2} )", "Minimum:", LAT.FormatWithZUnit(useShortUnit: true), LATTimeStr)
                        );
                        statistics.AppendLine(
                            string.Format("\n{0}\t{1}\t( {2} )", "Maximum:", HAT.FormatWithZUnit(useShortUnit: true), HATTimeStr)
                        );
                    }

                    statistics.AppendLine(string.Empty);
                }
            }

            SimpleTextEditor dlg = new SimpleTextEditor();

            dlg.Text = "Tidal Statistics";
            dlg.ReadOnly = true;
            dlg.MultiLineSupport = true;
            dlg.MultiLineAcceptsTab = true;
            dlg.EditorText = statistics.ToString();
            dlg.CanSaveToFile = true;
            dlg.MultiLineAcceptsReturn = true;
            dlg.DefaultFileName = "TidalStatistics.txt";
            dlg.Width = 400;
            dlg.ShowDialog(this);
        }


        /// <summary>
        /// Single pass over the line's points: sums y for the mean and tracks the lowest and
        /// highest y with their times. Example: y values 1.0, 3.0, 2.0 give LAT 1.0, HAT 3.0 and
        /// MSL 2.0. Strict comparisons keep the first point on ties. Returns false for a null or
        /// empty line, leaving the starting values.
        /// </summary>
        bool CalculateTidalStatistics(GraphLine l, out double LAT, out string LATTimeStr, out double HAT, out string HATTimeStr, out double MSL)
        {
            LAT = double.MaxValue;
            LATTimeStr = string.Empty;
            DateTime LATTimeFormatted = DateTime.MinValue;
            HAT = double.MinValue;
            HATTimeStr = string.Empty;
            DateTime HATTimeFormatted = DateTime.MinValue;
            MSL = double.NaN;

            if (l == null)
                return false;
            if (l.pts.Count <= 0)
                return false;

            int nrOfMeans = 0;
            double sum = 0;

            // x values are seconds after the formatter's offset date; the cast relies on
            // xNumberFormat being a dateTimeNumberFormatter, as set by the constructor and
            // UpdateTidalGraphAxis.
            DateTime off = ((dateTimeNumberFormatter)(tideGraphPainterControl.painter.xNumberFormat)).off;
            for (int c = 0; c < l.pts.Count; c++)
            {
                sum += l.pts[c].y;
                nrOfMeans++;
                if (l.pts[c].y > HAT)
                {
                    HAT = l.pts[c].y;
                    HATTimeFormatted = off.AddSeconds(l.pts[c].x);
                }
                if (l.pts[c].y < LAT)
                {
                    LAT = l.pts[c].y;
                    LATTimeFormatted = off.AddSeconds(l.pts[c].x);
                }
            }
            HATTimeStr = HATTimeFormatted.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
            LATTimeStr = LATTimeFormatted.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
            // nrOfMeans is at least 1 here, since empty lines returned earlier.
            MSL = sum / nrOfMeans;

            return true;
        }


        /// <summary>
        /// Asks for a file, writes the report to it and reports the outcome; a cancelled dialog
        /// returns null and ends here. On failure, whether thrown or returned as false, the partly
        /// written file is deleted and an error is shown.
        /// </summary>
        private void CreatePDF(GraphPainterControl painter, bool drawTable, bool drawImage)
        {
            string filename = EFile.saveFileDialog("PDF File (*.pdf)|*.pdf");
            if (filename == null)
                return;

            bool trace = painter.allowTraceLine;
            bool success = false;
            string message = string.Empty;
            using (System.IO.Stream fs = EFile.writeFileStream(filename))
            {
                try
                {
                    // The info tool is hidden while the report is written and restored in finally,
                    // whether or not writing succeeds.
                    painter.painter.HideInfoTool();
                    success = WriteTideInformationToStream(fs, painter, drawTable, drawImage);
                }
                catch (Exception ex)
                {
                    message = ex.Message;
                    success = false;
                }
                finally
                {
                    painter.painter.ShowInfoTool();
                    fs.Close();
                    if (!success)
                    {
                        if (File.Exists(filename))
                        {
                            File.Delete(filename);
                        }
                    }
                }
            }
            if (success)
            {
                EUtil.showFileReadyMessage(filename, "Tidal report generated successfully.", false, true);
            }
            else
            {
                EMessageBox.ShowError("Error generating tidal report " + filename + ". " + message, "Error generating tidal report");
            }
        }


        /// <summary>
        /// Builds the PDF into fs: a front page, an overview page when there is more than one line,
        /// then graph and/or table pages per line, a table of contents after the front page and
        /// last the template. writeImage adds graph pages and writeFile adds table pages. Returns
        /// false when there are no lines or when a table would use a resolution below 15 minutes.
        /// </summary>
        public bool WriteTideInformationToStream(Stream fs, GraphPainterControl graphPainter, bool writeFile, bool writeImage)
        {
            if (tideGraphPainterControl.painter.lines.Count <= 0) return false;

            lock (tideGraphPainterControl.painter.lines)
            {
                //Create a new pdf
                PdfFile pdf = new PdfFile(fs, DateTime.Now);
                pdf.appName = Alvetro.Utils.AboutBox.ProductVersionInfo.Global.getHumanReadableApplicationNameAndVersion();
                pdf.title = "Tide Table";
                // The subject names only the first line.
                pdf.subject = "Tide table for port " + tideGraphPainterControl.painter.lines[0].Name;
                pdf.author = Alvetro.Utils.AboutBox.ProductVersionInfo.Global.getHumanReadableApplicationNameAndVersion();

                // Add front page
                string heading = "Tide Table Export";
                string datestr = string.Empty;
                PDFTideTable.AddFrontPage(pdf, heading, datestr);

                // Add overview page
                int pageForGraph = 1;
                // pageForGraph starts at 1; with several lines the overview page helper returns
                // the page number to continue from.
                if (tideGraphPainterControl.painter.lines.Count > 1)
                {
                    pageForGraph = PDFTideTable.AddTideGraphOverviewPage(pdf, pageForGraph, tideGraphPainterControl.painter);
                }

                // graphForMeheader becomes the 0-based index of the current line, passed so the
                // page helpers pick the matching line from the painter.
                int graphForMeheader = -1;
                int marMidPage = -1;
                // Write graphs
                foreach (GraphLine graphLine in tideGraphPainterControl.painter.lines)
                {
                    // Reset for each line; the graph page returns the value the table page
                    // continues from, and draftIncluded is shared by both pages of the same line.
                    marMidPage = 1;
                    graphForMeheader++;
                    bool draftIncluded = false;
                    string title = "Tidal information - " + graphLine.Name;
                    if (writeImage)
                    {
                        marMidPage = PDFTideTable.AddTidalGraphPage(pdf, pageForGraph, marMidPage, title, tidalGraphUseUtcTime, utcAndLocalTimeHelper, graphForMeheader, tideGraphPainterControl.painter, ref draftIncluded);
                    }
                    if (writeFile)
                    {
                        TimeSpan resolution;
                        marMidPage = PDFTideTable.AddTidalTablePage(pdf, pageForGraph, marMidPage, title, tidalGraphUseUtcTime, utcAndLocalTimeHelper, graphForMeheader, tideGraphPainterControl.painter, ref draftIncluded, out resolution);
                        // Checked after the table page is built: a 10-minute resolution, for
                        // example, shows the error and returns false, which makes CreatePDF delete
                        // the file.
                        if (resolution.TotalMinutes < 15)
                        {
                            EMessageBox.ShowError("Can currently only make tables for time resolutions of 15 min and larger.", "Time window selection");
                            return false;
                        }
                    }
                    pageForGraph++;
                }


                pdf.AddAlvetroStyleTOCPageAfter(pdf.Pages.First()); /*Add TOC, before any of the other pages*/

                pdf.ApplyAlvetroTemplate("ALVETRO tide table export"); /*Finally apply the Alvetro branded template. (should go last, after all pages have been added.)*/

                // Finalize
                pdf.Close();
            }

            return true;
        }

        /// <summary>
        /// Reads the start, end and spacing of a line from its first, second and last points. With
        /// fewer than two points the indexing throws and is swallowed, so the unset values stay at
        /// DateTime.MaxValue and tspan or delta are measured against it.
        /// </summary>
        void CalculateTimeRangeInfo(GraphLine l, out DateTime offset, out DateTime starttime, out DateTime endtime, out TimeSpan tspan, out TimeSpan delta)
        {
            offset = ((dateTimeNumberFormatter)(tideGraphPainterControl.painter.xNumberFormat)).off;

            starttime = DateTime.MaxValue;
            DateTime second = DateTime.MaxValue;
            endtime = DateTime.MaxValue;
            try
            {
                starttime = offset.AddSeconds(l.pts[0].x);
                second = offset.AddSeconds(l.pts[1].x);
                endtime = offset.AddSeconds(l.pts[l.pts.Count - 1].x);
            }
            catch { }

            tspan = endtime - starttime;
            delta = second - starttime;
        }


        /// <summary>
        /// Dialog host for the CSV time-column format; it starts with the view's display format and
        /// shows the dialog's creation time in the chosen format as a sample.
        /// </summary>
        private class XAxisTimeFormateSelection : AutoForm.Host
        {
            public string startTimeFormatString = DateTimeFormat;
            string example = "";
            DateTime startTime = DateTime.Now;

            public void ExposeGui(AutoControl.Handler v)
            {
                // checkstring runs while the GUI is built; it refreshes the example and returns
                // null for a usable format or 'invalid format', and that result is passed as the
                // third argument.
                v.String("Time format", ref startTimeFormatString, checkstring(startTimeFormatString));
                v.String("Example", ref example, null, false);
            }

            /// <summary>
            /// Formats the creation time with the given pattern under the invariant culture; a
            /// format exception leaves example unchanged and returns the error text.
            /// </summary>
            public string checkstring(string startTime)
            {
                string ret = @"invalid format";
                try
                {
                    example = this.startTime.ToString(startTime, CultureInfo.InvariantCulture);
                    ret = null;
                }
                catch { }
                return ret;
            }
        }


        /// <summary>
        /// OK handler of the CSV dialog: asks for the range (All, In View, Cancel) and a base file
        /// name, then writes one file per graph line with a header row and 'time,height' rows. Does
        /// nothing when the view has no ports.
        /// </summary>
        void AxisFinishedOK(object args)
        {
            XAxisTimeFormateSelection c = args as XAxisTimeFormateSelection;
            if (_tideMainCl.Count > 0)
            {
                string format = c.startTimeFormatString;
                // Bounds this wide let every point through when All is chosen; In View replaces
                // them with the visible x range.
                double xminExport = -1e300;
                double xmaxExport = 1e300;

                int select = EMessageBox.Show("Select export range", "Export CSV", "All|In View|Cancel");

                if (select == 2)
                    return;

                if (select == 1)
                {
                    graphCorners v = tideGraphPainterControl.painter.GetView(100);
                    xminExport = v.xmin;
                    xmaxExport = v.xmax;
                }

                string filepath = EFile.saveFileDialog("CSV File (*.csv)|*.csv");
                if (filepath == null)
                    return;
                string filename = Path.GetFileNameWithoutExtension(filepath);
                string DirectroyPath = Path.GetDirectoryName(filepath);

                // Example: base name 'tides' with two lines, the first named 'PortA' and the
                // second unnamed, gives 'tides_1_PortA.csv' and 'tides_2.csv'; a single line named
                // 'PortA' gives 'tides_PortA.csv'. Each name then passes through GetLegalFileName.
                int lineVar = 0;
                string finalString = filepath;
                lock (tideGraphPainterControl.painter.lines)
                {
                    foreach (GraphLine graphLine in tideGraphPainterControl.painter.lines)
                    {
                        lineVar++;

                        string currentFilename = filename;
                        if (tideGraphPainterControl.painter.lines.Count > 1)
                        {
                            currentFilename = currentFilename + "_" + lineVar;
                        }
                        if (!string.IsNullOrEmpty(graphLine.Name))
                        {
                            currentFilename = currentFilename + "_" + graphLine.Name;
                        }
                        currentFilename += ".csv";

                        currentFilename = EUtil.GetLegalFileName(currentFilename);
                        finalString = Path.Combine(DirectroyPath, currentFilename);

                        // If a file cannot be opened, the whole export stops here, skipping the
                        // later lines, the ready message and the line refresh.
                        StreamWriter file = EFile.writeFile(Path.Combine(DirectroyPath, currentFilename));
                        if (file == null)
                            return;

                        // Add file header
                        var timeColumn = tideGraphPainterControl.painter.XLabel;
                        var tideColumn = tideGraphPainterControl.painter.YLabel;
                        // A header row is written when either axis label is set, so it carries the
                        // time mode and the Z unit.
                        if (!string.IsNullOrEmpty(timeColumn) || !string.IsNullOrEmpty(tideColumn))
                        {
                            file.WriteLine(timeColumn + "," + tideColumn);
                        }

                        DateTime off = ((dateTimeNumberFormatter)(tideGraphPainterControl.painter.xNumberFormat)).off;
                        foreach (EVector2D v in graphLine.pts)
                        {
                            if (v.x < xminExport) continue;
                            if (v.x > xmaxExport) continue;

                            // A time outside the DateTime range leaves MinValue in the row rather
                            // than stopping the export.
                            DateTime t = DateTime.MinValue;
                            try
                            {
                                t = off.AddSeconds(v.x);
                            }
                            catch { }

                            // Heights use the invariant 'F' format with two decimals, e.g. 1.236
                            // becomes '1.24'.
                            file.WriteLine(t.ToString(format, CultureInfo.InvariantCulture) + "," + v.y.ToString("F", CultureInfo.InvariantCulture));
                        }
                        file.Close();
                        file.Dispose();
                    }
                }
                // The ready message points at the last file written.
                EUtil.showFileReadyMessage(finalString, "Tide Table CSV", true, true);

                // Update graph axis
                foreach (var t in graph1DTidelines)
                {
                    UpdateTidalGraphLine(t.Item1, t.Item2.calc);
                    tideGraphPainterControl.Refresh();
                }
            }
        }

        /// <summary>
        /// OK handler of the time-window dialog: stores span, resolution and mode in the fields and
        /// in Recent, optionally moves the window start, then resets the axis and recomputes every
        /// line. Recent is written before the lines are recomputed, because UpdateTidalGraphLine
        /// reads the time mode from Recent.
        /// </summary>
        void CFinishedOK(object args)
        {
            if (_tideMainCl.Count > 0)
            {
                TideTimeSelectionAutoForm x = args as TideTimeSelectionAutoForm;

                tidalGraphTimeSpan_days = x.fdays;
                tidalGraphTimeResolution_min = x.resolution_minuts;
                tidalGraphUseUtcTime = x.IsUtcTime;

                Recent.setInt("TideGraphWindowDays", tidalGraphTimeSpan_days);
                Recent.setInt("TideGraphWindowResolutionMins", tidalGraphTimeResolution_min);
                Recent.setBool("TideGraphWindowTimeMode", tidalGraphUseUtcTime);

                // Without a date the window keeps its current start.
                if (x.hasDate)
                {
                    _offsetTime = x.offset;
                }

                // Update graph axis
                UpdateTidalGraphAxis();

                // Update the graph lines
                foreach (var t in graph1DTidelines)
                {
                    UpdateTidalGraphLine(t.Item1, t.Item2.calc);
                }

                tideGraphPainterControl.Refresh();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tideGraphPainterControl = new SelroNor.GraphPainterControl();
            this.SuspendLayout();
            // 
            // tideGraphPainterControl
            // 
            this.tideGraphPainterControl.allowEdit = false;
            this.tideGraphPainterControl.allowExport = true;
            this.tideGraphPainterControl.allowTraceLine = false;
            this.tideGraphPainterControl.allowZoomAll = true;
            this.tideGraphPainterControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tideGraphPainterControl.Location = new System.Drawing.Point(0, 0);
            this.tideGraphPainterControl.Name = "tideGraphPainterControl";
            this.tideGraphPainterControl.Size = new System.Drawing.Size(341, 306);
            this.tideGraphPainterControl.TabIndex = 1;
            // 
            // TideDataView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(341, 306);
            this.Controls.Add(this.tideGraphPainterControl);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "TideDataView";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "TideDataView";
            this.ResumeLayout(false);

        }
        #endregion
    }
}

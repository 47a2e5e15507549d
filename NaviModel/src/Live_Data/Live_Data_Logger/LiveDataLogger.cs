/*
 * Tree node that lets the user pick live numeric values and a destination URI, and passes both to
 * a Logger. It starts with a NullLogger. When the URI is edited, a changed scheme builds a new
 * logger of the matching type, while a changed file, host or port only moves the current one. The
 * context menu selects data and pauses or resumes logging. Serialization stores the chosen columns
 * and the URI. On load it rebuilds the logger from that URI before the logger reads its own
 * settings.
 */
using System.Collections.Generic;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.AlvetroIO;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Utils.LiveData;

namespace NaviModel.Live_Data.Live_Data_Logger {
    class LiveDataLogger : ENMSelectable {
        List<LinkedDouble> liveDataToLog = new List<LinkedDouble>();

        /// <summary>
        /// Starts as a NullLogger, so calls through logger work before any URI is set.
        /// </summary>
        Logger logger = new NullLogger();
        private EUri uri = new EUri();

        /// <summary>
        /// Replaces both the URI and the columns, then builds a logger for the URI and hands it
        /// those columns.
        /// </summary>
        public void SetNewLogger(EUri uri, List<LinkedDouble> dataToLog) {
            this.uri = uri;
            this.liveDataToLog = dataToLog;
            SetNewLogger(uri);
        }

        public Logger GetLogger() => logger;

        /// <summary>
        /// The cast throws InvalidCastException when the current logger is of another type.
        /// </summary>
        public T GetLogger<T>() where T : Logger => (T)logger;

        public bool IsLogging() => logger.IsLogging;

        private void OnSelectLiveDataToLog() {
            // The current columns preselect the dialog. An empty selection is passed as null.
            List<TimeSeriesKey> selectedTimeSeriesKeys = GetSelectedItems();
            if (selectedTimeSeriesKeys.Count == 0)
                selectedTimeSeriesKeys = null;
            List<TimeSeriesKey> resultTimeSeriesKeys = GlobalSingleton.LiveDataHandler.SelectNumericDataTypes(selectedTimeSeriesKeys);
            // A null result means the dialog was cancelled, and the existing columns are kept.
            if (resultTimeSeriesKeys == null)
                return; //Cancel
            liveDataToLog = new List<LinkedDouble>();
            foreach (var countSpot in resultTimeSeriesKeys) {
                LinkedDouble createdLink = new LinkedDouble();
                // The cast throws if a selected key's provider is not an ENMSelectable.
                createdLink.setLink((ENMSelectable)countSpot.DataProvider, countSpot.DataName);
                liveDataToLog.Add(createdLink);
            }

            logger?.SetObjectsToLog(liveDataToLog);
        }

        /// <summary>
        /// Columns whose link yields no key are left out of the preselection.
        /// </summary>
        private List<TimeSeriesKey> GetSelectedItems() {
            List<TimeSeriesKey> selectedCountedSpots = new List<TimeSeriesKey>();
            foreach (var linkedDouble in liveDataToLog) {
                TimeSeriesKey countedSpot = linkedDouble.ToLiveDataType();
                if (countedSpot != null)
                    selectedCountedSpots.Add(countedSpot);
            }

            return selectedCountedSpots;
        }

        public void OnPauseLogging() => logger.PauseLogging();

        public void OnResumeLogging() => logger.ResumeLogging();

        private bool NewLoggerRequired(string oldLogger, string newLogger) => oldLogger != newLogger;

        /// <summary>
        /// A move is needed when the file, host or port differ. Scheme changes are handled before
        /// this check.
        /// </summary>
        private bool NewLogLocationRequired(EUri oldUri, EUri newUri) => oldUri.File != newUri.File || oldUri.Host != newUri.Host || oldUri.Port != newUri.Port;

        /// <summary>
        /// The old logger is cleaned up before being replaced. Logger.GetLoggerType picks the type
        /// from the URI, and the current columns are handed over.
        /// </summary>
        private void SetNewLogger(EUri uri) {
            logger?.CleanUpLogger();
            logger = Logger.GetLoggerType(uri);
            logger.SetObjectsToLog(liveDataToLog);
        }
        private void SetNewLogLocation(EUri uri) => logger.SetLogLocation(uri);

        private bool OnUriPreChanged(object oldValue, object newValue) {
            var oldUri = (EUri)oldValue;
            var newUri = (EUri)newValue;

            // A new scheme builds a new logger. A new location replaces a NullLogger with a real
            // one, and otherwise only moves the current logger. The edit is always accepted.
            if (NewLoggerRequired(oldUri.Scheme, newUri.Scheme))
                SetNewLogger(newUri);
            else if (NewLogLocationRequired(oldUri, newUri)) {
                if (logger as NullLogger != null)
                    SetNewLogger(newUri);
                else
                    SetNewLogLocation(newUri);
            }

            return true;
        }

        #region "Serialize"

        public override string GetTypeName() => s_GetTypeName();
        public static string s_GetTypeName() => "LiveDataLogger";

        public override void OnRemoved(RemoveEvents mode) {
            base.OnRemoved(mode);

            logger?.CleanUpLogger();
        }

        #endregion

        #region "Tree & grid"
        public override void GetTreeNodeInfo(TreeNodeInfo tni) {
            base.GetTreeNodeInfo(tni);
            logger.GetTreeNodeInfo(tni);
        }

        public override void GetContextMenuItems(ToolStripItemCollection items) {
            base.GetContextMenuItems(items);
            items.Add("Select data to log...");
            if (logger.IsLogging) {
                items.Add("Pause logging");
            }
            else {
                items.Add("Resume logging");
            }
        }

        /// <summary>
        /// After the base consumes its entries, index 0 is "Select data" and index 1 is pause or
        /// resume, chosen by IsLogging to match GetContextMenuItems. The leftover index is returned
        /// for further handlers.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex) {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0)
                OnSelectLiveDataToLog();
            if (logger.IsLogging) {
                if (nIndex-- == 0)
                    OnPauseLogging();
            }
            else {
                if (nIndex-- == 0)
                    OnResumeLogging();
            }

            return nIndex;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc) {
            base.GetDynamicGrid(dgc);
            // File, SAMBA1 and TCP destinations are offered. Edits go through OnUriPreChanged
            // before being applied.
            var uriDynEntry = dgc.addIOPort("Logging Path", ref uri, "Choose where the data should be logged to", SelroNor.IOselector.EIOPortSelect.Schemes.File | SelroNor.IOselector.EIOPortSelect.Schemes.SAMBA1 | SelroNor.IOselector.EIOPortSelect.Schemes.TCP);
            uriDynEntry.onPreChanged += OnUriPreChanged;
            logger.GetDynamicGrid(dgc);
        }
        #endregion

        #region "Serialize"
        /// <summary>
        /// Layout: NumberOfColumns, then C0 to Cn-1, then "uri", then the logger's own data. On
        /// load, the count read first sizes the loop. The logger is rebuilt from the URI before
        /// logger.Serialize, so its settings load into the matching logger type.
        /// </summary>
        public override void Serialize(ESerializer ser) {
            base.Serialize(ser);
            #region "Serializing manually"
            int noOfColumns = liveDataToLog.Count;
            ser.SerializeInt(ref noOfColumns, "NumberOfColumns");
            if (ser.IsSaving()) {
                for (int i = 0; i < noOfColumns; i++) {
                    ser.LinkedDouble(liveDataToLog[i], "C" + i, 0d);
                }

                // The URI is stored as text and parsed back into an EUri on load.
                string uri = this.uri.ToString();
                ser.SerializeString(ref uri, "uri");

            }
            else {
                liveDataToLog = new List<LinkedDouble>();
                for (int i = 0; i < noOfColumns; i++) {
                    LinkedDouble newCol = new LinkedDouble();
                    ser.LinkedDouble(newCol, "C" + i, 0d);
                    liveDataToLog.Add(newCol);
                }
                string purl = "";
                ser.SerializeString(ref purl, "uri");
                this.uri = new EUri(purl);
                SetNewLogger(this.uri);
            }
            logger.Serialize(ser);
            #endregion
        }


        #endregion
    }
}

/*
 * Provides the "Live Data" tree node and a settings holder for point-cloud live data entries.
 * CreateSettings keeps its own list of LivePointCloudObject copies and builds edit, remove and add
 * buttons for them through a Handler. LiveDataManager reports producer and time-series counts from
 * the global live data handler in its property grid. Its context menu, shown only when the
 * realtime data feature is enabled, opens views, creates custom monitors through the data model
 * and exports one chosen series to CSV. A log-window entry opens an info window listing each
 * producer with its number of data names.
 */
namespace NaviModel
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using SelroNor;
    using static SelroNor.AutoControl;
    using static SelroNor.AutoForm;
    using Alvetro.Utils;
    using Alvetro.Utils.LiveData;
    using JetBrains.Annotations;
    using WeifenLuo.WinFormsUI.Docking;

    /// <summary>
    /// Settings holder whose list always gets its entries built here, never shared with the
    /// caller's list.
    /// </summary>
    internal class CreateSettings : Host
    {
        public List<LivePointCloudObject> LiveDataSettings = new List<LivePointCloudObject>();

        public CreateSettings()
        {
            // Starts with one blank entry so the editor has something to show.
            this.LiveDataSettings.Add(new LivePointCloudObject());
        }

        /// <summary>
        /// Copy constructor: each entry is rebuilt from the source item, so edits here go into the
        /// new objects, not the caller's items; an empty source gives an empty list.
        /// </summary>
        public CreateSettings(List<LivePointCloudObject> liveDataSettings)
        {
            foreach (var item in liveDataSettings)
            {
                this.LiveDataSettings.Add(new LivePointCloudObject(item));
            }
        }

        /// <summary>
        /// Builds the editor as an edit block plus a "Remove Data" button per entry, followed by an
        /// "Add Data" button; the buttons change the list only when clicked.
        /// </summary>
        public void ExposeGui([NotNull] Handler handler)
        {
            for (var index = 0; index < this.LiveDataSettings.Count; index++)
            {
                this.LiveDataSettings[index].EditLiveData(handler, index);
                // A C# for loop has a single loop variable shared by every closure, so without
                // this copy each Remove button would see the final index, which equals Count.
                var index1 = index;
                handler.Button("Remove Data", () =>
                {
                    // The list may have shrunk since the button was built, so an index past the
                    // end is ignored rather than throwing.
                    if (this.LiveDataSettings.Count > index1)
                    {
                        this.LiveDataSettings.RemoveAt(index1);
                    }
                });
            }

            handler.Section("New Data");

            handler.Button("Add Data", () =>
            {
                // Re-checks at click time: no new entry is added while any entry still has no
                // Position, even if the button was enabled when it was built.
                if (this.LiveDataSettings.Any(o => o.Position == null))
                {
                    return;
                }

                this.LiveDataSettings.Add(new LivePointCloudObject());
            }, fullWidth: false, enabled: this.LiveDataSettings.All(o => o.Position != null));
        }
    }

    /// <summary>
    /// Tree node with no visible or name property. It shows global live data counts and holds the
    /// live-data context menu.
    /// </summary>
    public class LiveDataManager : ENMSelectable
    {
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("Live Data");
            dgc.addIntReadOnly( "Producers", GlobalSingleton.LiveDataHandler.numProducers(), string.Empty, 1, "Number of live data producers");
            dgc.addIntReadOnly( "Time series", GlobalSingleton.LiveDataHandler.numTimeSeries(), string.Empty, 1, "Number of live data objects");
        }

        protected override void getPropertyFlags(ENMSelectable.PropertyFlags pf)
        {
            pf.hasVisible = false;
            pf.hasName = false;
        }

        public static string s_GetTypeName()
        {
            return "LiveDataManager";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName(); ;
        }

        public override string GetLabel()
        {
            return "Live Data";
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            // All live-data menu items depend on the RealtimeData program feature; without it only
            // the base menu items appear.
            if (DataModel.CheckProgramFeature(true, DataModel.programFeatures.RealtimeData))
            {
                ToolStripMenuItem plot = new ToolStripMenuItem("Display");
                plot.DropDown.Items.Add("New Graph View", null, (sender, args) => { GetDataModel().onNewGraphView(); });
                plot.DropDown.Items.Add("New Data View", null, (sender, args) => { GetDataModel().onNewDataView(); });
                plot.DropDown.Items.Add("New Left/Right Indicator", null, (sender, args) => { GetDataModel().onNewLeftRightIndicator(); });
                items.Add(plot);

                ToolStripMenuItem custom = new ToolStripMenuItem("Custom Live Data");
                custom.DropDown.Items.Add("Difference Between Values", null, (sender, args) => { OnAddDifferenceData(); });
                custom.DropDown.Items.Add("Distance Between Positions", null, (sender, args) => { OnAddDistanceData(); });
                custom.DropDown.Items.Add("Distance To Line", null, (sender, args) => { OnAddDistanceToLineData(); });
                custom.DropDown.Items.Add("Distance To Mouse Cursor", null, (sender, args) => { OnAddDistanceToMouseCursorData(); });
                custom.DropDown.Items.Add(new ToolStripSeparator());
                custom.DropDown.Items.Add("Add Time Between Records", null, (sender, args) => { OnAddTimeBetweenRecords(); });
                items.Add(custom);

                items.Add("Export", null, (sender, args) => { OnExportLiveData(); });
            }
        }

        /// <summary>
        /// Writes the history of one series, picked by the user, to a CSV file with no header row.
        /// Each row is a time and a value.
        /// </summary>
        private void OnExportLiveData()
        {
            TimeSeriesKey lineExportKey = GlobalSingleton.LiveDataHandler.SelectLiveDataType();
            // A null key means nothing was picked, so an error is shown and no save dialog opens.
            if (lineExportKey == null)
            {
                EMessageBox.ShowError("Nothing to export","No Data");
                return;
            }

            var history = GlobalSingleton.LiveDataHandler.GetHistoryData(lineExportKey.DataProvider, lineExportKey.DataName);
            SaveFileDialog saveFileDialog = new SaveFileDialog() { AddExtension = true };
            saveFileDialog.AddFilter("CSV File", "*.CSV");
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                using (var writer = new StreamWriter(saveFileDialog.FileName))
                {
                    foreach (var record in history)
                    {
                        // Invariant culture keeps the decimal point as '.', whatever the locale.
                        // Example: a record at 13:05:07.042 with data 1.5 becomes "130507042,
                        // 1.50000". An empty history gives an empty file.
                        string line = string.Format(CultureInfo.InvariantCulture, "{0:HHmmssfff}, {1:0.00000}", record.TimeStamp, record.Data);
                        writer.WriteLine(line);
                    }
                }

                saveFileDialog.FileName.showFileReadyMessage("Export done");
            }
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            return nIndex;
        }

        private void OnAddDistanceData()
        {
            GetDataModel().onNewDistanceMonitor();
        }

        private void OnAddDistanceToLineData()
        {
            GetDataModel().onNewDistanceToLineMonitor();
        }

        private void OnAddDistanceToMouseCursorData()
        {
            GetDataModel().onNewDistanceToMouseCursorMonitor();
        }

        private void OnAddDifferenceData()
        {
            GetDataModel().onNewDifferenceMonitor();
        }

        /// <summary>
        /// The node is added as a child only when Validate passes; for the base node that means it
        /// holds at least one picker.
        /// </summary>
        private void OnAddTimeBetweenRecords()
        {
            LiveDeltaTimeProvider liveDataNode = LiveDeltaTimeProvider.GetLiveDataNode();
            if (liveDataNode.Validate())
            {
                this.AddChild(liveDataNode);
                Refresh(this);
            }
        }

        /// <summary>
        /// The attribute registers this method with the log window manager under "Live Data".
        /// </summary>
        [Alvetro.Common.DTM.System.LogManager.logWindowManager("Live Data")]
        public static void s_onLiveDataInfo(logWindowParams param)
        {
            DockContent m_logWindow = new InfoWindow(new LiveDataInfoProvider());
            // With DockPanel Suite, false makes closing the window close it instead of only hiding
            // it.
            m_logWindow.HideOnClose = false;
            m_logWindow.Show(GlobalSingleton.MF.DockPanel);
        }

        /// <summary>
        /// Fills the info window with one row per producer, sorted by label and numbered from 1.
        /// Example: "1 GPS" with value "3" when that producer has three data names.
        /// </summary>
        private class LiveDataInfoProvider : InfoWindow.Host
        {
            public void getInfo(InfoWindow.InfoWindowItems iw)
            {
                iw.addCategory("LiveData Producers");
                int i = 1;

                foreach (ILiveDataProvider item in GlobalSingleton.LiveDataHandler.GetDataProducers().OrderBy(x => x.GetLabel()).ToList())
                {
                    var producers = GlobalSingleton.LiveDataHandler.GetDataNames(item);
                    iw.addString(i + " " + item.GetLabel(), producers.Count.ToString());
                    i++;
                }
            }

            public string GetLabel()
            {
                return "LiveData";
            }
        }
    }
}

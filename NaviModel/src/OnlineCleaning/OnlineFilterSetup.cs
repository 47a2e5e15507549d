/*
 * Dialog where the user builds three lists in list editors: scan filters for the point cloud,
 * EC-3D cleaning methods, and outputs. Each editor offers every concrete matching type found in
 * the loaded assemblies. The constructor fills the editors from optional existing lists. OK reads
 * the editors back, wraps each cleaning method in an Ec3dOnlineCleaning, and publishes the results
 * through the properties. Import, drag-and-drop and export move the same three lists to and from
 * .filtersconf files through OnlineFiltersIO. The public properties stay unset until OK is
 * clicked, so callers should read them only after a DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SelroNor;
using Alvetro.DBIO.Filtering;
using Alvetro.Utils;
using NaviModel.NaviScan.Instruments;

namespace NaviModel.OnlineCleaning
{
    public partial class OnlineFilterSetup : Form
    {
        #region properties

        /// <summary>
        /// Scan Base filters, filters to be applied directly on the point cloud
        /// </summary>
        public List<ScanFilterBase> ScanFilters { get; private set; }
        /// <summary>
        /// Area Filters, filters basead on EC-3D result
        /// </summary>
        public List<FilterAreaPointsBase> AreaFilters { get; private set; }
        /// <summary>
        /// Output list taken from the output editor on OK, in the editor's order.
        /// </summary>
        public List<FilterOutputBase> OutPuts { get; private set; }

        /// <summary>
        /// True only when OK is clicked with at least one output; scan or area filters alone leave
        /// it false.
        /// </summary>
        public bool EnableFilters { get; private set; }

        #endregion properties

        #region constructor

        /// <summary>
        /// Every argument is optional, and a null list leaves its editor empty. The instrument
        /// name, when given, is appended to the title as ": name".
        /// </summary>
        public OnlineFilterSetup(List<ScanFilterBase> scanFilters = null, List<FilterAreaPointsBase> areaFilters = null, List<FilterOutputBase> outputs = null, string instrumentName = null, PointCloudInstrument pci = null)
        {
            InitializeComponent();

            // Set after InitializeComponent, so these override the designer's 534x561 client size.
            this.Width = 700;
            this.Height = 700;

            this.pntCldInstrmnt = pci;
            if (!string.IsNullOrEmpty(instrumentName))
            {
                Text = Text + ": " + instrumentName;
            }

            this.ShowInTaskbar = false;

            //Setup Tool tip
            toolTipImport.InitialDelay = 100;
            toolTipImport.SetToolTip(importButton, "Or just drag and drop configuration file");

            //Add Possible inputs
            //Scans
            Type type = typeof(ScanFilterBase);
            // Only assemblies already loaded when the dialog is built are searched, so filter
            // types in assemblies loaded later are not offered.
            IEnumerable<Type> types = AppDomain.CurrentDomain.GetAssemblies()
                                .SelectMany(s => s.GetTypesSafe())
                                .Where(p => type.IsAssignableFrom(p) && !p.IsAbstract);

            listEditorScan.AddPossibleItems(types.ToArray());

            Type type2 = typeof(EC3D.CleaningMethod);
            IEnumerable<Type> types2 = AppDomain.CurrentDomain.GetAssemblies()
                                .SelectMany(s => s.GetTypesSafe())
                                .Where(p => type2.IsAssignableFrom(p) && !p.IsAbstract && p != typeof(EC3D.DistanceToSurface));

            listEditorArea.AddPossibleItems(types2.ToArray());

            //Output
            Type type3 = typeof(FilterOutputBase);
            IEnumerable<Type> types3 = AppDomain.CurrentDomain.GetAssemblies()
                                .SelectMany(s => s.GetTypesSafe())
                                .Where(p => type3.IsAssignableFrom(p) && !p.IsAbstract);

            listEditorOutputs.AddPossibleItems(types3.ToArray());

            //Set listeditors
            if (scanFilters != null)
            {
                listEditorScan.SetItems(scanFilters);
            }

            //Filters based on EC-3D
            if (areaFilters != null)
            {
                // Existing area filters are shown as the cleaning methods they wrap, reversing the
                // wrapping done in okBtn_Click.
                listEditorArea.SetItems(
                    areaFilters
                    .Select(x => (EC3D.CleaningMethod)x.GetCleaningMethod())
                    .ToList());

            }

            if (outputs != null)
            {
                listEditorOutputs.SetItems(outputs);
            }
        }

        #endregion constructor

        #region Event Handlers

        private void okBtn_Click(object sender, EventArgs e)
        {
            var outputs = listEditorOutputs.GetItems().OfType<FilterOutputBase>().ToList();
            // Computed from the editor contents before any output setup prompts run.
            EnableFilters = outputs.Count > 0;

            //Force user add something to outputs
            foreach (FilterOutputBase o in outputs)
            {
                // An output without a reference gets its setup prompt, but OK continues whatever
                // the user does in that prompt.
                if (!o.HasReference())
                {
                    o.PromptUserSetup();
                }
            }

            var cMethods = listEditorArea.GetItems().OfType<EC3D.CleaningMethod>().ToList();
            List<FilterAreaPointsBase> liofAreaFilters = new List<FilterAreaPointsBase>();
            if (cMethods.Count > 0)
            {
                //SCAN OFF - SURFACE ON
                foreach (EC3D.CleaningMethod cm in cMethods)
                {
                    // Sets the flag on the editor's own items, so the change remains if the dialog
                    // is reopened with them or exported.
                    cm.IsSurface = true;
                    liofAreaFilters.Add(new Ec3dOnlineCleaning(cm));
                }
            }

            ScanFilters = listEditorScan.GetItems().OfType<ScanFilterBase>().ToList();
            AreaFilters = liofAreaFilters.ToList();
            OutPuts = outputs;

            // DialogResult is set before Close so that ShowDialog callers see OK.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void cancelBtn_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void OnlineFilterSetup_DragDrop(object sender, DragEventArgs e)
        {
            var droppeObject = e.Data.GetData(DataFormats.FileDrop);
            // Drops that are not a file list, such as text, are ignored.
            if (!(droppeObject is string[] files))
            {
                return;
            }

            foreach (var item in files)
            {
                // The string comparison is case-sensitive, so a file ending in ".FILTERSCONF" is
                // skipped. Each matching file is loaded in turn and may raise its own prompt.
                if (Path.GetExtension(item) == _fileExtension)
                {
                    LoadConfFile(item);
                }
            }
        }

        private void LoadConfFile(string filePath)
        {
            List<ScanFilterBase> loadedScanFilters;
            List<EC3D.CleaningMethod> loadedAreaFilters;
            List<FilterOutputBase> loadedOutputs;

            // Any exception during deserialization shows one error and returns with all three
            // editors unchanged.
            try
            {
                var loadedFilters = OnlineFiltersIO.Deserialize(filePath);
                loadedScanFilters = loadedFilters.ScanFilters;
                loadedAreaFilters = loadedFilters.AreaFilters;
                loadedOutputs = loadedFilters.Outputs;
            }
            catch (Exception)
            {
                EMessageBox.ShowError("Error loading configuration file.", "Load file error");
                return;
            }

            // Missing sections become empty lists so the counts and checks below work for partial
            // files.
            if (loadedAreaFilters == null)
            {
                loadedAreaFilters = new List<EC3D.CleaningMethod>();
            }

            if (loadedScanFilters == null)
            {
                loadedScanFilters = new List<ScanFilterBase>();
            }

            if (loadedOutputs == null)
            {
                loadedOutputs = new List<FilterOutputBase>();
            }

            bool replaceFilters = false;
            // Asks only when the scan or area editor already has items; existing outputs alone do
            // not trigger the prompt, and the count shown excludes outputs.
            if (listEditorScan.GetItems().Any() || listEditorArea.GetItems().Any())
            {
                var ans = EMessageBox.Show($"Loaded {loadedScanFilters.Count + loadedAreaFilters.Count} filters from configuration file. Do you wish to add them to the existing filters or replace them?",
                    "Configuration loaded",
                    "Add Range|Replace|Cancel");

                // Buttons are in the order Add Range, Replace, Cancel. An answer of 1 replaces, 2
                // aborts, and any other value keeps the existing items and adds the loaded ones.
                if (ans == 1)
                {
                    replaceFilters = true;
                }
                else if (ans == 2)
                {
                    return;
                }
            }

            if (replaceFilters)
            {
                // Replace clears outputs as well, even though outputs were not counted in the
                // prompt.
                listEditorScan.ClearItems();
                listEditorArea.ClearItems();
                listEditorOutputs.ClearItems();
            }

            if (loadedAreaFilters.Count > 0)
            {
                //Selective Clean
                listEditorArea.SetItems(loadedAreaFilters);
            }

            if (loadedScanFilters.Count > 0)
            {
                //Point cloud filters
                listEditorScan.SetItems(loadedScanFilters);
            }

            if (loadedOutputs.Count > 0)
            {
                //Outputs
                listEditorOutputs.SetItems(loadedOutputs);
            }

            // Checked after loading; a file that holds only outputs triggers this message even
            // when it loaded correctly.
            if (!listEditorScan.GetItems().Any() && !listEditorArea.GetItems().Any())
            {
                EMessageBox.Show("Something has gone wrong. No filters/outputs loaded. Check the configuration file.", "Error");
                return;
            }
        }

        private void OnlineFilterSetup_DragEnter(object sender, DragEventArgs e)
        {
            var droppedFiles = e.Data.GetData(DataFormats.FileDrop) as string[];
            // Only the first file's extension is checked here. If it does not match, Effect keeps
            // its default and the drop is refused. Mixed lists are filtered again in the DragDrop
            // handler.
            if (droppedFiles != null && Path.GetExtension(droppedFiles[0]) == _fileExtension)
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        private void importButton_Click(object sender, EventArgs e)
        {
            var filename = EFile.openFileDialog(_filter, null, "Load live filters");
            // An empty or null name is treated as a cancelled dialog.
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            LoadConfFile(filename);
        }

        private void exportButton_Click(object sender, EventArgs e)
        {
            var filename = EFile.saveFileDialog(_filter);
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            // Export saves the bare cleaning methods and the editors' current contents, so it
            // works without pressing OK. It skips the output prompts and the Ec3dOnlineCleaning
            // wrapping.
            var data = new OnlineFiltersSerializeObject()
            {
                ScanFilters = listEditorScan.GetItems().OfType<ScanFilterBase>().ToList(),
                AreaFilters = listEditorArea.GetItems().OfType<EC3D.CleaningMethod>().ToList(),
                Outputs = listEditorOutputs.GetItems().OfType<FilterOutputBase>().ToList(),
            };

            OnlineFiltersIO.Serialize(filename, data);
        }

        #endregion Event Handlers

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container owns the tool tip, so it is disposed here along with the
            // form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Dispose
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Points.Helpers;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using SelroNor;

namespace NaviModel.TPUTPE
{
    /// <summary>
    /// Creates a CHRT (CUBE) surface from NaviEdit blocks that have TPU values: writes each block's
    /// soundings with their uncertainties into CHRT's input folder, lists them, and hands the list to the
    /// CHRT engine through a CUBEClient (which runs at once, or after its settings dialog).
    /// The sounding files are the program's own layout: one line "easting northing depth TVU THU" (m,
    /// invariant culture) per accepted sounding, the uncertainties at 95 %; the list names one file a line.
    /// </summary>
    public class CHRTSurfaceGenerator : Form
    {
        public List<NaviEditBlock> m_Editblocks;
        /// <summary>1 when the user chose to create the surface (the form is then shown).</summary>
        public int _iDialogSelection;
        public bool m_bAutoRun = true;
        public bool m_bRunCUBESettingsDialog;
        /// <summary>Set once the input files are written; the CHRT client waits for it before starting the engine.</summary>
        public volatile bool _bReadyToRunCHRT;
        /// <summary>Set by the CHRT client when its dialog is cancelled; the form then closes.</summary>
        public volatile bool _closeForm;

        private readonly DBSurvey survey;
        private readonly List<NaviEditBlock> blocksWithTpu;
        private readonly CheckBox checkSettings = new CheckBox { Text = "Edit the CHRT settings before running", AutoSize = true, Dock = DockStyle.Top };
        private readonly Label status = new Label { Dock = DockStyle.Fill };
        private readonly Timer timer = new Timer { Interval = 200 };

        public static string getDataFolder() => TPUHelper.getCHRTInputFolder(true);

        public static string getOutputFolder() => TPUHelper.getCHRTOutputFolder(true);

        public static string getTempFolder() => TPUHelper.getCHRTTempFolder(true);

        public CHRTSurfaceGenerator(List<NaviEditBlock> blocks, DBSurvey survey)
        {
            m_Editblocks = blocks;
            this.survey = survey;
            var names = new TPUReader(false).readFromFile(blocks.Select(b => new BlockNameAndID(b.name, b.ID)).ToList(), null).Select(k => k.BlockID).ToList();
            blocksWithTpu = blocks.Where(b => names.Contains(b.ID)).ToList();
            if (blocksWithTpu.Count == 0)
            {
                EMessageBox.ShowError("No TPU values found for the blocks. Run the TPU calculation first.", "CHRT surface");
                return;
            }
            _iDialogSelection = EMessageBox.Show("TPU values found for " + blocksWithTpu.Count + " out of " + blocks.Count + " blocks.", "CHRT surface", "Cancel|Create surface");

            Text = "CHRT surface";
            Size = new Size(420, 160);
            var generate = new Button { Text = "Generate", Dock = DockStyle.Bottom };
            generate.Click += (s, e) => onGenerate(generate);
            Controls.Add(status);
            Controls.Add(checkSettings);
            Controls.Add(generate);
            status.Text = blocksWithTpu.Count + " blocks: " + string.Join(", ", blocksWithTpu.Select(b => b.name));
            timer.Tick += (s, e) =>
            {
                if (_closeForm)
                    Close();
            };
            timer.Start();
            FormClosed += (s, e) => timer.Stop();
        }

        private void onGenerate(Button generate)
        {
            generate.Enabled = false;
            m_bRunCUBESettingsDialog = checkSettings.Checked;
            m_bAutoRun = !m_bRunCUBESettingsDialog;
            NaviModelBaseDB db = survey.tree.db;
            GlobalSingleton.CmdManager.Add("CHRT input", new simpleCommand((object o, progressCallback cb) =>
            {
                string folder = getDataFolder();
                var files = new List<string>();
                for (int i = 0; i < blocksWithTpu.Count; i++)
                {
                    cb?.Invoke((double)i / blocksWithTpu.Count, "CHRT input " + blocksWithTpu[i].name);
                    string fn = writeSoundings(db, blocksWithTpu[i], folder);
                    if (fn != null)
                        files.Add(Path.GetFileName(fn));
                }
                string datalist = Path.Combine(folder, "datalist.txt");
                File.WriteAllLines(datalist, files);
                _bReadyToRunCHRT = true;
                GlobalSingleton.MF_BeginInvoke(() =>
                {
                    status.Text = files.Count + " sounding files written to " + folder;
                    var client = new CUBEClient(this, datalist, folder, files.Count, new List<DBSurvey> { survey });
                    if (m_bRunCUBESettingsDialog)
                        client.Show();
                });
            }));
        }

        /// <summary>The accepted soundings of the block's file in the survey with their TPU values; null when the survey has no file of the block.</summary>
        private static string writeSoundings(NaviModelBaseDB db, NaviEditBlock block, string folder)
        {
            string url = block.getExternalPath();
            int fileid = -1;
            for (int id = 0; id <= db.getMaxFileID(); id++)
                if (db.getExternalPath(id) == url)
                    fileid = id;
            if (fileid < 0)
                return null;
            var tpu = new TPUFromScanReader();
            tpu.readTpuValues(block.name, block.ID);
            string fn = Path.Combine(folder, "B" + block.ID + ".txt");
            using (var w = new StreamWriter(fn))
                foreach (List<DatabaseRecord> chunk in db.pointDB.iteratePoints(new[] { fileid }, null))
                    foreach (DatabaseRecord p in chunk)
                    {
                        if (p.IsRejected)
                            continue;
                        rawPointInfo info = db.getRawPointInfo(p);
                        int head = info == null ? 0 : (int)info.headIndex;
                        double tvu = tpu.getTVUValue(block.ID, p.scanIndex, p.beamIndex, head);
                        double thu = tpu.getTHUValue(block.ID, p.scanIndex, p.beamIndex, head);
                        if (tvu < 0 || thu < 0)
                            continue;
                        w.WriteLine(string.Join(" ", new[] { p.X, p.Y, p.Z, tvu / TPUReader.TPUScale, thu / TPUReader.TPUScale }.Select(v => v.ToString("R", CultureInfo.InvariantCulture))));
                    }
            return fn;
        }
    }
}

/*
 * A dialog for a TPU calculation run. It collects the blocks to process, one uncertainty per TPE
 * parameter, the three echo sounder equations, a scan step and a write-all-values flag, and it
 * remembers each input in Recent between uses. On Calculate it queues one command per checked
 * block in the global command manager, with all commands sharing one parameter set, equation
 * object and TPUReader writer. A counter updated from command completions calls the finished
 * action once, on the main form, after the last block completes. The form closes at once while the
 * commands run on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using SelroNor;

namespace NaviModel.TPUTPE
{
    /// <summary>
    /// The TPU calculation: the blocks to calculate, the uncertainty of each TPE parameter, the echo
    /// sounder's uncertainty equations and the scan thinning. Calculate writes each block's TPU file
    /// (SetupTPUBeamCalculation, one command per block) and calls the finished action when the last
    /// block is done.
    /// </summary>
    public class TPUCalculationForm : Form
    {
        private readonly List<NaviEditBlock> blocks;
        private readonly Action setFinished;
        /// <summary>
        /// Items are added in the order of blocks, and onCalculate relies on this to map checked
        /// indices back to blocks.
        /// </summary>
        private readonly CheckedListBox listBlocks = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        /// <summary>
        /// Holds one input box per TPE parameter except Total, which is not user input.
        /// </summary>
        private readonly Dictionary<VesselSetup.TPEParameters, NumericUpDown> parameterBoxes = new Dictionary<VesselSetup.TPEParameters, NumericUpDown>();
        private readonly TextBox textRangeEq = new TextBox(), textPhaseEq = new TextBox(), textAmplitudeEq = new TextBox();
        /// <summary>
        /// Minimum 1, so the scan step can never be zero.
        /// </summary>
        private readonly NumericUpDown nthScan = new NumericUpDown { Minimum = 1, Maximum = 10000 };
        private readonly CheckBox checkAllValues = new CheckBox { Text = "Write the value of each parameter", AutoSize = true };

        public TPUCalculationForm(List<NaviEditBlock> blocks, Action setFinished)
        {
            this.blocks = blocks;
            this.setFinished = setFinished;
            Text = "TPU calculation";
            Size = new Size(480, 560);
            foreach (NaviEditBlock b in blocks)
                listBlocks.Items.Add(b.name, true);

            var t = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
            t.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            t.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            foreach (VesselSetup.TPEParameters p in Enum.GetValues(typeof(VesselSetup.TPEParameters)))
            {
                // Total gets no box; onCalculate sets it to 0.
                if (p == VesselSetup.TPEParameters.Total)
                    continue;
                // Each parameter remembers its last value under "TPE_" plus its name and starts at
                // 0.1 the first time; values use three decimals.
                var box = new NumericUpDown { DecimalPlaces = 3, Increment = 0.01M, Minimum = 0, Maximum = 1000, Value = (decimal)Recent.getDouble("TPE_" + p, 0.1) };
                parameterBoxes[p] = box;
                Row(t, p.ToString(), box);
            }
            textRangeEq.Text = Recent.getString("TPE_RangeEq", "");
            textPhaseEq.Text = Recent.getString("TPE_PhaseEq", "");
            textAmplitudeEq.Text = Recent.getString("TPE_AmplitudeEq", "");
            nthScan.Value = (decimal)Recent.getDouble("TPE_NthScan", 10);
            Row(t, "Range uncertainty equation", textRangeEq);
            Row(t, "Phase angle uncertainty equation", textPhaseEq);
            Row(t, "Amplitude angle uncertainty equation", textAmplitudeEq);
            Row(t, "Every n-th scan", nthScan);
            Row(t, "", checkAllValues);

            var calculate = new Button { Text = "Calculate", Dock = DockStyle.Bottom };
            calculate.Click += (s, e) => onCalculate();
            var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            split.Panel1.Controls.Add(listBlocks);
            split.Panel2.Controls.Add(t);
            Controls.Add(split);
            Controls.Add(calculate);
        }

        private static void Row(TableLayoutPanel t, string caption, Control c)
        {
            // RowCount++ returns the old count, so each call fills the next free row.
            int row = t.RowCount++;
            t.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
            c.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            t.Controls.Add(c, 1, row);
        }

        private void onCalculate()
        {
            // Index i of the list matches index i of blocks, because the constructor added them in
            // the same order.
            List<NaviEditBlock> selected = blocks.Where((b, i) => listBlocks.GetItemChecked(i)).ToList();
            if (selected.Count == 0)
            {
                EMessageBox.ShowError("No blocks selected", Text);
                return;
            }
            var parameters = new Dictionary<VesselSetup.TPEParameters, double>();
            foreach (var p in parameterBoxes)
            {
                // Values are also written back to Recent so the next dialog starts with them.
                parameters[p.Key] = (double)p.Value.Value;
                Recent.setDouble("TPE_" + p.Key, parameters[p.Key]);
            }
            // Total is included with 0, so the dictionary covers every parameter.
            parameters[VesselSetup.TPEParameters.Total] = 0;
            var echo = new VesselSetup.EchoSounderUncertaintyCalc
            {
                m_sBeamRangeUncertaintyEq = textRangeEq.Text,
                m_sPhaseBeamAngleUncertaintyEq = textPhaseEq.Text,
                m_sAmplitudeBeamAngleUncertaintyEq = textAmplitudeEq.Text,
            };
            Recent.setString("TPE_RangeEq", textRangeEq.Text);
            Recent.setString("TPE_PhaseEq", textPhaseEq.Text);
            Recent.setString("TPE_AmplitudeEq", textAmplitudeEq.Text);
            Recent.setDouble("TPE_NthScan", (double)nthScan.Value);
            int nth = (int)nthScan.Value;
            // One writer is shared by every block's command.
            var writer = new TPUReader(checkAllValues.Checked);
            // Counts finished blocks across all commands; with 3 blocks, only the third completion
            // reaches selected.Count.
            int done = 0;
            foreach (NaviEditBlock block in selected)
            {
                // The lambda captures this iteration's block, so each command computes its own
                // block.
                Command c = GlobalSingleton.CmdManager.Add("TPU calculation " + block.name, new simpleCommand((object o, progressCallback progress) =>
                    SetupTPUBeamCalculation.CalulateTpuValuesForBlock(block, nth, parameters, echo, writer, progress)));
                c.CommandCompleted += (a, b) =>
                {
                    // Interlocked keeps the count right if completions arrive on several threads
                    // at once; the finished action is then marshalled to the main form thread.
                    if (System.Threading.Interlocked.Increment(ref done) == selected.Count && setFinished != null)
                        GlobalSingleton.MF_BeginInvoke(() => setFinished());
                };
            }
            // The dialog closes while the commands are still queued or running; only the
            // completion handlers report the end.
            Close();
        }
    }
}

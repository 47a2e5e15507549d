/*
 * Dialog that collects the settings for a cross-profile volume along a runline: which surveys to
 * use, the KP range and step, the width and the tolerance. The KP range starts from the runline,
 * and the step, width and tolerance start from values remembered by Recent. A FormClosing handler
 * checks the entries when OK is used and then copies them into the public fields, which the caller
 * reads after the dialog closes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils;

namespace NaviModel.Runline
{
    /// <summary>
    /// Settings of a cross-profile volume along a runline (NMRunline.onCalculateCrossProfileVolume):
    /// the surveys to use, the KP range and step (km), the profile width and tolerance (m). The KP
    /// range starts as the runline's; the other values are remembered between runs (Recent).
    /// </summary>
    public class XPVolumeWindow : Form
    {
        /// <summary>
        /// This list is filled only when the dialog closes with OK and valid entries; otherwise it
        /// stays empty.
        /// </summary>
        public List<BaseSurvey> selectedSurveys = new List<BaseSurvey>();
        /// <summary>
        /// These fields hold the starting values until an OK close succeeds, and the parsed entries
        /// after that.
        /// </summary>
        public double m_dStartKP;
        public double m_dEndKP;
        public double m_dDeltaKP;
        public double m_dWidth;
        public double m_dTolerance;

        readonly CheckedListBox surveys = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        /// <summary>
        /// Index i in the checked list matches all[i] because the items are added in the same
        /// order.
        /// </summary>
        readonly List<BaseSurvey> all;

        public XPVolumeWindow(List<BaseSurvey> surveyList, NMRunline runline)
        {
            all = surveyList;
            Text = "Cross Profile Volume";
            StartPosition = FormStartPosition.CenterParent;
            Width = 360;
            Height = 420;
            foreach (var s in all)
                surveys.Items.Add(s.GetLabel(), true);

            m_dStartKP = runline.GetStartKP();
            m_dEndKP = runline.GetEndKP();
            // When nothing has been remembered, the defaults are a 0.01 km step, a 20 m width and
            // a 0.5 m tolerance.
            m_dDeltaKP = Recent.getDouble("XPVolumeDeltaKP", 0.01);
            m_dWidth = Recent.getDouble("XPVolumeWidth", 20.0);
            m_dTolerance = Recent.getDouble("XPVolumeTolerance", 0.5);

            // Controls fill the two columns row by row, a label and then its text box, and OK and
            // Cancel share the last row.
            var grid = new TableLayoutPanel { Dock = DockStyle.Bottom, ColumnCount = 2, Height = 190 };
            var start = addField(grid, "Start KP (km)", m_dStartKP);
            var end = addField(grid, "End KP (km)", m_dEndKP);
            var delta = addField(grid, "KP step (km)", m_dDeltaKP);
            var width = addField(grid, "Width (m)", m_dWidth);
            var tol = addField(grid, "Tolerance (m)", m_dTolerance);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            grid.Controls.Add(ok);
            grid.Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(surveys);
            Controls.Add(grid);

            FormClosing += (s, e) =>
            {
                // Cancel and other closes skip validation and leave the fields unchanged.
                if (DialogResult != DialogResult.OK) return;
                double a, b, d, w, t;
                // Entries are rejected if they do not parse, if the step is not positive, or if
                // the end is not above the start; for example, start 2.5 and end 2.5 is rejected.
                // Width and tolerance only need to parse, so zero or negative values are accepted.
                if (!double.TryParse(start.Text, out a) || !double.TryParse(end.Text, out b) || !double.TryParse(delta.Text, out d)
                    || !double.TryParse(width.Text, out w) || !double.TryParse(tol.Text, out t) || d <= 0 || b <= a)
                {
                    EMessageBox.ShowError("Please enter a KP range (start below end), a positive KP step, width and tolerance.", "Cross Profile Volume");
                    // Cancelling the close keeps the dialog open so the user can correct the
                    // entries.
                    e.Cancel = true;
                    return;
                }
                m_dStartKP = a; m_dEndKP = b; m_dDeltaKP = d; m_dWidth = w; m_dTolerance = t;
                selectedSurveys = surveys.CheckedIndices.Cast<int>().Select(i => all[i]).ToList();
                // Only the step, width and tolerance are remembered; the KP range comes from the
                // runline again the next time the dialog opens.
                Recent.setDouble("XPVolumeDeltaKP", d);
                Recent.setDouble("XPVolumeWidth", w);
                Recent.setDouble("XPVolumeTolerance", t);
            };
        }

        static TextBox addField(TableLayoutPanel grid, string label, double value)
        {
            grid.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            // ToString and TryParse both use the current culture, so the shown values parse back
            // the same way.
            var tb = new TextBox { Text = value.ToString() };
            grid.Controls.Add(tb);
            return tb;
        }
    }
}

using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using SelroNor;

namespace NaviModel
{
    /// <summary>
    /// The VisualWorks cross-profile checker: reads a file of VisualWorks cross profiles, one profile a line
    /// as the "VisualWorks Cross Profile (dx,dz)" export column writes it ("dx;dz;dx;dz..."), lists them and
    /// draws the chosen one (dx across, dz up) to be checked. A file holding that column alone, one profile a
    /// line, is this program's own layout.
    /// </summary>
    public class XPForm : EGraphForm
    {
        readonly ListBox list = new ListBox { Dock = DockStyle.Left, Width = 160 };
        readonly List<List<EVector2D>> profiles = new List<List<EVector2D>>();

        public XPForm() : base("VisualWorks XP Checker", "dx", "dz")
        {
            var open = new Button { Dock = DockStyle.Top, Text = "Open..." };
            open.Click += (s, e) => onOpen();
            list.SelectedIndexChanged += (s, e) => showProfile(list.SelectedIndex);
            Controls.Add(list);
            Controls.Add(open);
            control.BringToFront();
        }

        private void onOpen()
        {
            string fn = EFile.openFileDialog("Cross profiles (*.txt;*.csv)|*.txt;*.csv|All files (*.*)|*.*", null, "VisualWorks XP Checker");
            if (fn == null) return;
            profiles.Clear();
            list.Items.Clear();
            foreach (string line in File.ReadAllLines(fn))
            {
                var values = new List<double>();
                foreach (string field in line.Split(';'))
                    if (double.TryParse(field.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double v))
                        values.Add(v);
                var pts = new List<EVector2D>();
                for (int i = 0; i + 1 < values.Count; i += 2)
                    pts.Add(new EVector2D(values[i], values[i + 1]));
                profiles.Add(pts);
                list.Items.Add((profiles.Count) + ": " + pts.Count + " points");
            }
            if (profiles.Count > 0) list.SelectedIndex = 0;
        }

        private void showProfile(int index)
        {
            if (index < 0) return;
            painter.lines.Clear();
            painter.addLine(new GraphPainter.GraphLine(profiles[index]) { drawType = GraphPainter.GraphLine.DrawType.SYMBOLS_LINE });
            control.zoomAll();
            control.Invalidate();
        }
    }
}

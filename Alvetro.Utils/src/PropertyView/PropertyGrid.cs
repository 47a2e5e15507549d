using System.Collections.Generic;
using System.Windows.Forms;

namespace PropertyView
{
    /// <summary>
    /// The rows of a PropertyControl: section headers and label/value rows stacked top to bottom,
    /// labels in the left half, value controls in the right half.
    /// </summary>
    public class PropertyGrid : Panel
    {
        private readonly List<Control[]> rows = new List<Control[]>();

        public PropertyGrid()
        {
            AutoScroll = true;
        }

        public void clear()
        {
            Controls.Clear();
            rows.Clear();
        }

        public void addProperty(Property p)
        {
            Control v = p.getValueControl();
            Controls.Add(p.label);
            Controls.Add(v);
            rows.Add(new Control[] { p.label, v });
        }

        public void addCategory(Section sec)
        {
            if (sec.label == null) return;
            Controls.Add(sec.label);
            rows.Add(new Control[] { sec.label });
        }

        /// <summary>Places the rows for the current width.</summary>
        public void updateLayout()
        {
            int y = 0, w = ClientSize.Width, rowh = Font.Height + 6;
            foreach (Control[] row in rows)
            {
                if (row.Length == 1) row[0].SetBounds(0, y, w, rowh);
                else
                {
                    row[0].SetBounds(0, y, w / 2, rowh);
                    row[1].SetBounds(w / 2, y, w - w / 2, rowh);
                }
                y += rowh;
            }
        }
    }

    /// <summary>Window the slider row opens: a track bar for the value.</summary>
    public class PropertySliderForm : Form
    {
        public TrackBar trackBar1 = new TrackBar() { Dock = DockStyle.Fill };

        public PropertySliderForm()
        {
            StartPosition = FormStartPosition.Manual;
            ClientSize = new System.Drawing.Size(300, 50);
            Controls.Add(trackBar1);
        }
    }
}
